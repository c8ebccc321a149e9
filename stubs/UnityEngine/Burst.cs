// Stand-in for Unity's Burst package (not Unity itself): the namespace that FemRebarViewer names in
// a using directive and takes nothing from; compiled jobs run as plain C# here.
namespace Unity.Burst
{
    public class BurstCompileAttribute : System.Attribute { }
}
