// Stand-in for the Unity engine (not Unity itself): Instantiate of an object under a parent, and a
// copy of a mesh asset (its vertices, triangles and colours).
namespace UnityEngine
{
    public partial class Object
    {
        public static T Instantiate<T>(T original) where T : Object
        {
            if (original is Mesh mesh)
            {
                var copy = new Mesh { vertices = (Vector3[])mesh.vertices.Clone(), triangles = (int[])mesh.triangles.Clone(), colors = (Color[])mesh.colors.Clone(), indexFormat = mesh.indexFormat };
                copy.name = mesh.name + "(Clone)";
                copy.RecalculateBounds();
                return (T)(object)copy;
            }
            var source = original as GameObject ?? ((Component)(object)original).gameObject;
            return Instantiate(original, source.transform.position, source.transform.rotation);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var copy = Instantiate(original);
            var go = copy as GameObject ?? ((Component)(object)copy).gameObject;
            go.transform.SetParent(parent, false);
            return copy;
        }
    }
}
