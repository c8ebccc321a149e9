using Builder.Csg;
using UnityEngine;

/// <summary>
/// Boolean operations on the meshes of two objects, in world space, through BSP trees.
/// </summary>
internal static class MeshBoolean
{
    // Вычитание: объём target без объёма cutter. Исходные объекты не меняются.
    public static BooleanResult dpz(GameObject target, GameObject cutter)
    {
        BspNode a = new BspNode(new BooleanResult(target).ToPolygons());
        BspNode b = new BspNode(new BooleanResult(cutter).ToPolygons());
        return new BooleanResult(BspNode.Subtract(a, b).AllPolygons());
    }
}
