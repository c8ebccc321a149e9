/*
 * Exports the current Unity scene to DXF drawings with netDxf, finding source objects by name and
 * writing files under persistentDataPath/DXF3dTopoPlan. ExportMeshFaces turns box-shaped meshes
 * into six Face3d quads each, plus text labels, and asks CreateColoredLayer for a named, colored
 * layer from each box child's numeric name. ExportDxf writes a topo plan whose contents depend on
 * four toggles: relief triangles, ramp lines, pylon circles and text. Both exporters map a Unity
 * point (x, y, z) to DXF (x, z, y), so Unity's up axis becomes the drawing's Z. CreateLabel spawns
 * objects named "TextMesh", which is the name prefix ExportDxf's text pass looks for.
 */
using netDxf;
using netDxf.Entities;
using netDxf.Header;
using netDxf.Tables;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Vector3 = UnityEngine.Vector3;

public partial class DxfExporter2 : MonoBehaviour
{
    /// <summary>
    /// The output name is AIexport's text, then fileName, then "Rendering.dxf": text "site_" and
    /// fileName "A" give site_ARendering.dxf. Any exception thrown inside the scan leaves before
    /// doc.Save, so no file is written at all.
    /// </summary>
    public void ExportMeshFaces(string fileName)
    {
        //Путь к файлу-main
        string path_Text = AIexport.text;
        // The folder has to exist before doc.Save writes into it at the end.
        if (!System.IO.Directory.Exists(Application.persistentDataPath + "/DXF3dTopoPlan/"))
        {
            System.IO.Directory.CreateDirectory(Application.persistentDataPath + "/DXF3dTopoPlan/");
        }
        string path =Application.persistentDataPath+"/DXF3dTopoPlan/" +path_Text+ fileName + "Rendering" + ".dxf";

        DxfDocument doc = new DxfDocument();

        // Unity's FindObjectsOfType returns only active objects, so inactive boxes and labels are
        // not exported.
        foreach (GameObject obj in GameObject.FindObjectsOfType(typeof(GameObject)))
        {
            // The length check keeps Substring(0, 11) from throwing; names shorter than eleven
            // characters are skipped.
            if (obj.name.Length > 10 && obj.name.Substring(0, 11) == "BufferPoint")
            {
                foreach (Transform child in obj.transform)
                {
                    // Each non-label child needs a MeshFilter with at least eight vertices, a
                    // Renderer, and a name that int.Parse accepts in CreateColoredLayer; otherwise
                    // an exception stops the whole export.
                    if (child.name != "Root_For_Text")
                    {
                        GameObject gameObjectChild = child.gameObject;
                        Vector3[] vertices = gameObjectChild.GetComponent<MeshFilter>().mesh.vertices;

                        List<netDxf.Vector3> trueVertices = new List<netDxf.Vector3>();

                        for (int i = 0; i < vertices.Length; i++)
                        {
                            // TransformPoint applies the child's position, rotation and scale,
                            // then Y and Z swap: Unity (1, 2, 3) becomes DXF (1, 3, 2).
                            Vector3 vertexInWorld = gameObjectChild.transform.TransformPoint(vertices[i]);
                            trueVertices.Add(new netDxf.Vector3(vertexInWorld.x, vertexInWorld.z, vertexInWorld.y));
                        }

                        // The reordering places mesh vertices 7, 6, 0, 1 at positions 0 to 3 (one
                        // ring) and 5, 4, 2, 3 at positions 4 to 7 (the matching ring). The six
                        // faces below are built only from these eight positions.
                        List<netDxf.Vector3> vertices3DFace = new List<netDxf.Vector3>();

                        vertices3DFace.Add(trueVertices[7]);
                        vertices3DFace.Add(trueVertices[6]);
                        vertices3DFace.Add(trueVertices[0]);
                        vertices3DFace.Add(trueVertices[1]);
                        vertices3DFace.Add(trueVertices[5]);
                        vertices3DFace.Add(trueVertices[4]);
                        vertices3DFace.Add(trueVertices[2]);
                        vertices3DFace.Add(trueVertices[3]);

                        Color colorPolygon = child.gameObject.GetComponent<Renderer>().material.color;

                        // face0 closes the ring at positions 0 to 3, listed in reverse (0, 3, 2,
                        // 1), while face4 lists the opposite ring 4, 5, 6, 7 forward.
                        var face0 = new Face3d(new netDxf.Vector3(vertices3DFace[0].X, vertices3DFace[0].Y, vertices3DFace[0].Z),
                                                        new netDxf.Vector3(vertices3DFace[3].X, vertices3DFace[3].Y, vertices3DFace[3].Z),
                                                        new netDxf.Vector3(vertices3DFace[2].X, vertices3DFace[2].Y, vertices3DFace[2].Z),
                                                        new netDxf.Vector3(vertices3DFace[1].X, vertices3DFace[1].Y, vertices3DFace[1].Z));

                        // CreateColoredLayer runs once per face, so each of the six faces gets its
                        // own Layer object with the same name and color.
                        face0.Layer = CreateColoredLayer(child.name);

                        doc.AddEntity(face0);

                        // The four side faces each join one edge of the first ring to the matching
                        // edge of the second. For example, face2 uses positions 2, 3, 7, 6, which
                        // are mesh vertices 0, 1, 3, 2.
                        var face5 = new Face3d(new netDxf.Vector3(vertices3DFace[0].X, vertices3DFace[0].Y, vertices3DFace[0].Z),
                                                            new netDxf.Vector3(vertices3DFace[1].X, vertices3DFace[1].Y, vertices3DFace[1].Z),
                                                            new netDxf.Vector3(vertices3DFace[5].X, vertices3DFace[5].Y, vertices3DFace[5].Z),
                                                            new netDxf.Vector3(vertices3DFace[4].X, vertices3DFace[4].Y, vertices3DFace[4].Z));
                        face5.Layer = CreateColoredLayer(child.name);
                        doc.AddEntity(face5);

                        var face1 = new Face3d(new netDxf.Vector3(vertices3DFace[1].X, vertices3DFace[1].Y, vertices3DFace[1].Z),
                                                            new netDxf.Vector3(vertices3DFace[2].X, vertices3DFace[2].Y, vertices3DFace[2].Z),
                                                            new netDxf.Vector3(vertices3DFace[6].X, vertices3DFace[6].Y, vertices3DFace[6].Z),
                                                            new netDxf.Vector3(vertices3DFace[5].X, vertices3DFace[5].Y, vertices3DFace[5].Z));
                        face1.Layer = CreateColoredLayer(child.name);
                        doc.AddEntity(face1);

                        var face2 = new Face3d(new netDxf.Vector3(vertices3DFace[2].X, vertices3DFace[2].Y, vertices3DFace[2].Z),
                                                            new netDxf.Vector3(vertices3DFace[3].X, vertices3DFace[3].Y, vertices3DFace[3].Z),
                                                            new netDxf.Vector3(vertices3DFace[7].X, vertices3DFace[7].Y, vertices3DFace[7].Z),
                                                            new netDxf.Vector3(vertices3DFace[6].X, vertices3DFace[6].Y, vertices3DFace[6].Z));
                        face2.Layer = CreateColoredLayer(child.name);
                        doc.AddEntity(face2);

                        var face3 = new Face3d(new netDxf.Vector3(vertices3DFace[0].X, vertices3DFace[0].Y, vertices3DFace[0].Z),
                                                            new netDxf.Vector3(vertices3DFace[4].X, vertices3DFace[4].Y, vertices3DFace[4].Z),
                                                            new netDxf.Vector3(vertices3DFace[7].X, vertices3DFace[7].Y, vertices3DFace[7].Z),
                                                            new netDxf.Vector3(vertices3DFace[3].X, vertices3DFace[3].Y, vertices3DFace[3].Z));
                        face3.Layer = CreateColoredLayer(child.name); ;
                        doc.AddEntity(face3);

                        var face4 = new Face3d(new netDxf.Vector3(vertices3DFace[4].X, vertices3DFace[4].Y, vertices3DFace[4].Z),
                                                            new netDxf.Vector3(vertices3DFace[5].X, vertices3DFace[5].Y, vertices3DFace[5].Z),
                                                            new netDxf.Vector3(vertices3DFace[6].X, vertices3DFace[6].Y, vertices3DFace[6].Z),
                                                            new netDxf.Vector3(vertices3DFace[7].X, vertices3DFace[7].Y, vertices3DFace[7].Z));
                        face4.Layer = CreateColoredLayer(child.name); ; ;
                        doc.AddEntity(face4);
                    }

                    // This is a separate if rather than an else. A label child is still handled
                    // here after being skipped by the mesh branch above.
                    if (child.name == "Root_For_Text")
                    {
                        // Transform.rotation is a Quaternion, so z is its quaternion component,
                        // not an angle in degrees. Only the exact values 0 and 0.5 produce text,
                        // and a label with any other rotation writes nothing.
                        if (child.rotation.z == 0)
                        {
                            // An unrotated label sits at DXF X = world x and Y = world z + 0.1, at
                            // a fixed elevation of 30 and a height of 0.05. Its Text_Layer gets no
                            // color here.
                            var text = new netDxf.Entities.Text(child.GetComponent<TextMesh>().text, new netDxf.Vector3(child.position.x, child.position.z + 0.1, 30), 0.05);   
                            text.Layer = new netDxf.Tables.Layer("Text_Layer");                                                                                                    
                            doc.AddEntity(text);
                        }

                        if (child.rotation.z == 0.5)
                        {
                            var text = new netDxf.Entities.Text(child.GetComponent<TextMesh>().text,
                                                                                                        new netDxf.Vector3(child.position.x - 0.1, child.position.z, 30),
                                                                                                        0.05);
                            text.Layer = new netDxf.Tables.Layer("Text_Layer");
                            // Compared with the unrotated case, the offset moves from +0.1 in Y to
                            // -0.1 in X, and the text is turned 90 degrees.
                            text.Rotation = 90;
                            doc.AddEntity(text);
                        }
                    }
                }
            }

            // Platform's InnerPart children get the same world transform, axis swap, vertex
            // reordering and face layout as the boxes above. Their layer has a fixed name and no
            // color.
            if (obj.name == "Platform")
            {
                foreach (Transform child in obj.transform)
                {
                    if (child.name == "InnerPart")

                    {
                        GameObject gameObjectChild = child.gameObject;
                        Vector3[] vertices = gameObjectChild.GetComponent<MeshFilter>().mesh.vertices;

                        List<netDxf.Vector3> trueVertices = new List<netDxf.Vector3>();

                        for (int i = 0; i < vertices.Length; i++)
                        {
                            Vector3 vertexInWorld = gameObjectChild.transform.TransformPoint(vertices[i]);
                            trueVertices.Add(new netDxf.Vector3(vertexInWorld.x, vertexInWorld.z, vertexInWorld.y));
                        }

                        List<netDxf.Vector3> vertices3DFace = new List<netDxf.Vector3>();

                        vertices3DFace.Add(trueVertices[7]);
                        vertices3DFace.Add(trueVertices[6]);
                        vertices3DFace.Add(trueVertices[0]);
                        vertices3DFace.Add(trueVertices[1]);
                        vertices3DFace.Add(trueVertices[5]);
                        vertices3DFace.Add(trueVertices[4]);
                        vertices3DFace.Add(trueVertices[2]);
                        vertices3DFace.Add(trueVertices[3]);

                        Color colorPolygon = child.gameObject.GetComponent<Renderer>().material.color;

                        var face0 = new Face3d(new netDxf.Vector3(vertices3DFace[0].X, vertices3DFace[0].Y, vertices3DFace[0].Z),
                                                        new netDxf.Vector3(vertices3DFace[3].X, vertices3DFace[3].Y, vertices3DFace[3].Z),
                                                        new netDxf.Vector3(vertices3DFace[2].X, vertices3DFace[2].Y, vertices3DFace[2].Z),
                                                        new netDxf.Vector3(vertices3DFace[1].X, vertices3DFace[1].Y, vertices3DFace[1].Z));

                        face0.Layer =new netDxf.Tables.Layer ("Controur_Platform");
                        doc.AddEntity(face0);

                        var face5 = new Face3d(new netDxf.Vector3(vertices3DFace[0].X, vertices3DFace[0].Y, vertices3DFace[0].Z),
                                                            new netDxf.Vector3(vertices3DFace[1].X, vertices3DFace[1].Y, vertices3DFace[1].Z),
                                                            new netDxf.Vector3(vertices3DFace[5].X, vertices3DFace[5].Y, vertices3DFace[5].Z),
                                                            new netDxf.Vector3(vertices3DFace[4].X, vertices3DFace[4].Y, vertices3DFace[4].Z));
                        face5.Layer = new netDxf.Tables.Layer("Controur_Platform"); ;
                        doc.AddEntity(face5);

                        var face1 = new Face3d(new netDxf.Vector3(vertices3DFace[1].X, vertices3DFace[1].Y, vertices3DFace[1].Z),
                                                            new netDxf.Vector3(vertices3DFace[2].X, vertices3DFace[2].Y, vertices3DFace[2].Z),
                                                            new netDxf.Vector3(vertices3DFace[6].X, vertices3DFace[6].Y, vertices3DFace[6].Z),
                                                            new netDxf.Vector3(vertices3DFace[5].X, vertices3DFace[5].Y, vertices3DFace[5].Z));
                        face1.Layer = new netDxf.Tables.Layer("Controur_Platform");
                        doc.AddEntity(face1);

                        var face2 = new Face3d(new netDxf.Vector3(vertices3DFace[2].X, vertices3DFace[2].Y, vertices3DFace[2].Z),
                                                            new netDxf.Vector3(vertices3DFace[3].X, vertices3DFace[3].Y, vertices3DFace[3].Z),
                                                            new netDxf.Vector3(vertices3DFace[7].X, vertices3DFace[7].Y, vertices3DFace[7].Z),
                                                            new netDxf.Vector3(vertices3DFace[6].X, vertices3DFace[6].Y, vertices3DFace[6].Z));
                        face2.Layer = new netDxf.Tables.Layer("Controur_Platform"); ;
                        doc.AddEntity(face2);

                        var face3 = new Face3d(new netDxf.Vector3(vertices3DFace[0].X, vertices3DFace[0].Y, vertices3DFace[0].Z),
                                                            new netDxf.Vector3(vertices3DFace[4].X, vertices3DFace[4].Y, vertices3DFace[4].Z),
                                                            new netDxf.Vector3(vertices3DFace[7].X, vertices3DFace[7].Y, vertices3DFace[7].Z),
                                                            new netDxf.Vector3(vertices3DFace[3].X, vertices3DFace[3].Y, vertices3DFace[3].Z));
                        face3.Layer = new netDxf.Tables.Layer("Controur_Platform"); ;
                        doc.AddEntity(face3);

                        var face4 = new Face3d(new netDxf.Vector3(vertices3DFace[4].X, vertices3DFace[4].Y, vertices3DFace[4].Z),
                                                            new netDxf.Vector3(vertices3DFace[5].X, vertices3DFace[5].Y, vertices3DFace[5].Z),
                                                            new netDxf.Vector3(vertices3DFace[6].X, vertices3DFace[6].Y, vertices3DFace[6].Z),
                                                            new netDxf.Vector3(vertices3DFace[7].X, vertices3DFace[7].Y, vertices3DFace[7].Z));
                        face4.Layer = new netDxf.Tables.Layer("Controur_Platform"); ;
                        doc.AddEntity(face4);
                    }
                }
            }
        }
        // The document is saved only once, after every object has been scanned. The next line
        // reads the saved file back to get its DXF version into a local.
        doc.Save(path);
        DxfVersion dxfVersion = DxfDocument.CheckDxfFileVersion(path, out _);
    }

    /// <summary>
    /// Maps a numeric child name to a layer name and a true color. Each check is a separate if on a
    /// distinct value, so at most one of them matches.
    /// </summary>
    public netDxf.Tables.Layer CreateColoredLayer(string nameColor)
    {

        // int.Parse throws FormatException for a name like "Cube" and OverflowException for values
        // outside the int range.
        int colorRGB = int.Parse(nameColor);
        netDxf.AciColor cc = new netDxf.AciColor();
        // A code of 5 or less that matches no check keeps this "default" layer, with no color
        // assigned; for example "3" or "-10".
        netDxf.Tables.Layer layer = new netDxf.Tables.Layer("default");


        // Worked examples: "-90" gives Layer_Exist_Infrastructure, "2" gives Layer_CaarysRoad, and
        // "12" matches none of these checks and goes to the fallback below.
        if (colorRGB == 6) { layer = new netDxf.Tables.Layer("Layer_Build") { Color = new netDxf.AciColor(211, 244, 194) }; }
        if (colorRGB == 8) { layer = new netDxf.Tables.Layer("Layer_Capital_Build") { Color = new netDxf.AciColor(253, 253, 160) }; }
        if (colorRGB == 9) { layer = new netDxf.Tables.Layer("Layer_Auto_Cars_Parking_Lots") { Color = new netDxf.AciColor(66, 0, 40) }; }
        if (colorRGB == -90) { layer = new netDxf.Tables.Layer("Layer_Exist_Infrastructure") { Color = new netDxf.AciColor(68, 199, 186) }; }
        if (colorRGB == 15) { layer = new netDxf.Tables.Layer("Layer_Exist_Point_Power") { Color = new netDxf.AciColor(231, 180, 232) }; }
        if (colorRGB == -83) { layer = new netDxf.Tables.Layer("Layer_Exist_Point_Water") { Color = new netDxf.AciColor(53, 66, 0) }; }
        if (colorRGB == -95) { layer = new netDxf.Tables.Layer("Layer_New_Exist_Infrastructure") { Color = new netDxf.AciColor(212, 162, 232) }; }
        if (colorRGB == 33) { layer = new netDxf.Tables.Layer("Layer_New_Point_Power") { Color = new netDxf.AciColor(0, 235, 67) }; }
        if (colorRGB == -38) { layer = new netDxf.Tables.Layer("Layer_New_Point_Water") { Color = new netDxf.AciColor(236, 180, 79) }; }
        if (colorRGB == -85) { layer = new netDxf.Tables.Layer("Layer_New_Road_Transport") { Color = new netDxf.AciColor(73, 165, 162) }; }
        if (colorRGB == -48) { layer = new netDxf.Tables.Layer("Layer_Obj_Ecology") { Color = new netDxf.AciColor(54, 161, 192) }; }
        if (colorRGB == 35) { layer = new netDxf.Tables.Layer("Layer_Reconstruction") { Color = new netDxf.AciColor(215, 58, 221) }; }
        if (colorRGB == -43) { layer = new netDxf.Tables.Layer("Layer_Pit") { Color = new netDxf.AciColor(64, 245, 59) }; }
        if (colorRGB == 2) { layer = new netDxf.Tables.Layer("Layer_CaarysRoad") { Color = new netDxf.AciColor(245, 59, 235) }; }
        // This check runs last and only applies to codes above 5 that matched no check above, so
        // 6, 8, 9, 15, 33 and 35 keep the layer set above.
        if (colorRGB > 5 && layer.Name == "default") { layer = new netDxf.Tables.Layer("Layer_External_Builds") { Color = new netDxf.AciColor(64, 71, 166) }; } 


        return layer;
    }
    /// <summary>
    /// Writes SaveText's text + "TopoPlan.dxf" to the same folder. Each enabled toggle adds one
    /// kind of entity; with all four off, an empty document is still saved.
    /// </summary>
    public void ExportDxf()
    {

        //Путь к файлу
        string path_Text = SaveText.GetComponent<UnityEngine.UI.Text>().text;

        if (!Directory.Exists(Application.persistentDataPath + "/DXF3dTopoPlan/"))
        {
            Directory.CreateDirectory(Application.persistentDataPath + "/DXF3dTopoPlan/");
        }

        string path = Application.persistentDataPath + "/DXF3dTopoPlan/" + path_Text + "TopoPlan" + ".dxf";

        DxfDocument doc = new DxfDocument();
        // idxLayer counts only exported relief meshes, so their layers are named LayerRelief0,
        // LayerRelief1 and so on, in the order FindObjectsOfType returns them.
        int idxLayer = 0;
        if (Triangle.isOn)
        {
            foreach (GameObject obj in GameObject.FindObjectsOfType(typeof(GameObject)))
            {

                // A length above 7 lets a name that is exactly "THR_mesh" match, as well as longer
                // names.
                if (obj.name.Length > 7 && obj.name.Substring(0, 8) == "THR_mesh")
                {
                    // Only vertices 0 to 2 are read, giving one triangle per mesh; a mesh with
                    // fewer than three vertices throws. The points stay in mesh-local coordinates
                    // with no TransformPoint, and only Y and Z are swapped.
                    UnityEngine.Mesh mesh = obj.GetComponent<MeshFilter>().mesh;
                    Vector3[] vertices = mesh.vertices;
                    int[] triangles = mesh.triangles;

                    Face3d face3Da = new Face3d(new netDxf.Vector3(vertices[0].x, vertices[0].z, vertices[0].y),
                                                new netDxf.Vector3(vertices[1].x, vertices[1].z, vertices[1].y),
                                                new netDxf.Vector3(vertices[2].x, vertices[2].z, vertices[2].y));

                    face3Da.Layer = new netDxf.Tables.Layer("LayerRelief" + idxLayer.ToString());
                    // Unity keeps color channels in the 0–1 range, and they are passed to AciColor
                    // as doubles.
                    Color colorHeightMap = obj.GetComponent<Renderer>().material.color;
                    //Cоздание слоя по карте высот


                    face3Da.Layer.Color = new netDxf.AciColor(colorHeightMap.r, colorHeightMap.g, colorHeightMap.b);



                    doc.AddEntity(face3Da);
                    idxLayer++;
                }

            }
        }

        if (Countur.isOn)
        {
            foreach (GameObject obj in GameObject.FindObjectsOfType(typeof(GameObject)))
            {
                // The length must exceed 8, so a name needs at least one character after
                // "RampLine".
                if (obj.name.Length > 8 && obj.name.Substring(0, 8) == "RampLine")
                {
                    LineRenderer lr = obj.GetComponent<LineRenderer>();
                    // Only positions 0 and 1 are read, so the LineRenderer must hold at least two
                    // points. Any later points are left out of the two-vertex polyline.
                    netDxf.Vector3 revers1 = new netDxf.Vector3(lr.GetPosition(0).x, lr.GetPosition(0).z, lr.GetPosition(0).y);
                    netDxf.Vector3 revers2 = new netDxf.Vector3(lr.GetPosition(1).x, lr.GetPosition(1).z, lr.GetPosition(1).y);

                    var line3D = new Polyline(new List<netDxf.Vector3>() { revers1, revers2 });
                    // Each ramp line gets its own Layer instance named Contur_RampLine, colored
                    // dark gray.
                    line3D.Layer = new netDxf.Tables.Layer("Contur_RampLine");

                    line3D.Layer.Color = netDxf.AciColor.DarkGray;
                    doc.AddEntity(line3D);

                }
            }
        }

        if (PilonsPoints.isOn)
        {
            foreach (GameObject obj in GameObject.FindObjectsOfType(typeof(GameObject)))
            {
                // The prefix is seven characters, but the length must exceed 8, so a name such as
                // "Pilones01" matches while "Pilones" and "Pilones1" do not.
                if (obj.name.Length > 8 && obj.name.Substring(0, 7) == "Pilones")
                {
                    // Pylons are drawn flat at elevation 0, at world x and z, as blue circles of
                    // radius 0.2 drawing units.
                    netDxf.Vector3 Findpoint = new netDxf.Vector3(obj.transform.position.x, obj.transform.position.z, 0);
                    double radius = 0.2;

                    Circle circle = new Circle(Findpoint, radius);
                    circle.Layer = new netDxf.Tables.Layer("Pilones_Points");
                    circle.Layer.Color = netDxf.AciColor.Blue;


                    doc.AddEntity(circle);

                }
            }
        }

        if(Text.isOn)
        {
            foreach (GameObject obj in GameObject.FindObjectsOfType(typeof(GameObject)))
            {
                // This matches "TextMesh" exactly, which is the name CreateLabel gives its
                // objects, so labels made there are exported here.
                if (obj.name.Length >7 && obj.name.Substring(0, 8) == "TextMesh")
                {
                        string text = obj.GetComponent<TextMesh>().text;
                        // A Vector2 position places the text in the drawing's XY plane from world
                        // x and z. The height is the float 0.15 widened to double.
                        netDxf.Vector2 Findpoint = new netDxf.Vector2(obj.transform.position.x, obj.transform.position.z);
                        double size = 0.15000000596046448;

                        netDxf.Entities.Text textDxf = new netDxf.Entities.Text(text, Findpoint, size);
                        textDxf.Layer = new netDxf.Tables.Layer("Text_Layer");
                        textDxf.Layer.Color = netDxf.AciColor.DarkGray;


                        doc.AddEntity(textDxf);

                }
            }
        }

        doc.Save(path);

        // As in ExportMeshFaces, the saved file is read back for its DXF version.
        DxfVersion dxfVersion = DxfDocument.CheckDxfFileVersion(path, out _);
    }

    /// <summary>
    /// Creates a scene label that ExportDxf's text pass can later export. The label's Y rotation is
    /// the negation of YAngle.
    /// </summary>
    public void CreateLabel(Vector3 FindPoint, string nameText, float Size, float YAngle)
    {


        GameObject finalRootText = new GameObject("TextMesh")
        {
            transform =
            {
                localScale = new Vector3(-8315f, 9856f, 3820f),
                eulerAngles = new Vector3(6920f, -YAngle, -8904f),
                position = FindPoint
            }
        };


        finalRootText.AddComponent<TextMesh>();
        // The cast truncates toward zero: a Size of 12.7 becomes font size 12. MiddleLeft
        // anchoring puts FindPoint at the vertical middle of the text's left edge.
        finalRootText.GetComponent<TextMesh>().fontSize = (int)Size;
        finalRootText.GetComponent<TextMesh>().anchor = TextAnchor.MiddleLeft;
        finalRootText.GetComponent<TextMesh>().color = new Color(-6562f, -4551f, -1792f, -7179f);
        finalRootText.GetComponent<TextMesh>().text = nameText;


    }
}
