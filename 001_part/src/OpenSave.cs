using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.ProBuilder;
using UnityEngine.ProBuilder.MeshOperations;

/// <summary>
/// Builds model elements from their stored parameters (floors from outline points, pylons from
/// their 13 values) and picks files for the importers.
/// </summary>
public class OpenSave : MonoBehaviour
{
    public Material CombineMat;
    public Material WallMat;
    public Material WallArchMat;

    /// <summary>
    /// A floor slab through the given points: their outline at their own height, hanging down by
    /// thickness (in metres), on the slab layer 11 with a collider on its mesh, as SurfaceBuilder
    /// draws it. The caller adds the record child. Destroyed points are skipped.
    /// </summary>
    public GameObject MakeFloat(List<GameObject> points, float thickness, string name)
    {
        GameObject floor = new GameObject(name);
        List<Vector3> outline = points.Where(p => p != null).Select(p => p.transform.position).ToList();
        ProBuilderMesh shape = floor.AddComponent<ProBuilderMesh>();
        AppendElements.CreateShapeFromPolygon(shape, outline, -thickness, false);
        floor.AddComponent<MeshCollider>();
        floor.GetComponent<MeshRenderer>().material = CombineMat;
        floor.layer = 11;
        return floor;
    }

    /// <summary>
    /// A pylon as PylonDesigner lays it out: a holder named name at the base point (x, y, z) in
    /// metres, turned by angle degrees about Y, with the body (width along its X, length along its
    /// Z, height up) as child 0 and the record child 1: "name;x;z;y;width;length;height;cover;angle;
    /// bars;bar diameter;tie diameter;tie step;force", lengths in millimetres.
    /// </summary>
    public GameObject cmk(string name, float x, float z, float y, float width, float length, float height, float cover, float angle, float bars, float barDiameter, float tieDiameter, float tieStep, float force)
    {
        GameObject pylon = new GameObject(name);
        pylon.layer = 14;

        GameObject body = GameObject.CreatePrimitive(PrimitiveType.Cube);
        DestroyImmediate(body.GetComponent<Collider>());
        body.GetComponent<MeshRenderer>().material = CombineMat;
        body.layer = 14;
        body.transform.SetParent(pylon.transform, false);
        body.transform.localPosition = new Vector3(0f, height / 2f, 0f);
        body.transform.localScale = new Vector3(width, height, length);

        // Один коллайдер на держателе отвечает на клики по всему пилону.
        BoxCollider box = pylon.AddComponent<BoxCollider>();
        box.center = new Vector3(0f, height / 2f, 0f);
        box.size = new Vector3(width, height, length);
        pylon.transform.position = new Vector3(x, y, z);
        pylon.transform.rotation = Quaternion.Euler(0f, angle, 0f);

        string sep = AppText.LabelStrings.ux();
        GameObject record = new GameObject(name + sep + string.Join(sep, new[] {
            Mm(x), Mm(z), Mm(y), Mm(width), Mm(length), Mm(height), Mm(cover), angle.ToString(), bars.ToString(),
            Mm(barDiameter), Mm(tieDiameter), Mm(tieStep), force.ToString() }));
        record.transform.SetParent(pylon.transform, false);
        return pylon;
    }

    static string Mm(float metres)
    {
        return Math.Round(metres * 1000f).ToString();
    }

    /// <summary>
    /// Asks the user for a file of the given extensions (such as "csv" or "csv;txt"): the pick is one
    /// line of standard input, as RequestFetcher takes it. Gives the chosen path, or "" when the pick
    /// is cancelled (an empty line or the end of the input).
    /// </summary>
    public static string OpenFileWithExtensions(string extensions)
    {
        Console.WriteLine("Pick a file (" + extensions + "):");
        string path = Console.In.ReadLine();
        return string.IsNullOrWhiteSpace(path) ? "" : path.Trim();
    }
}
