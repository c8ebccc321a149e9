/*
 * Exports scene geometry to AutoCAD 2010 DXF files through netDxf, swapping Unity's Y-up axes into
 * DXF's Z-up order on every point it writes. One path, started by GeometryToDXF, StartDxfExport or
 * SaveDxf, runs DXFCoroutine: CollectTargetsY picks meshes by name prefix and toggles, these are
 * merged into one world-space mesh, written in batches of triangles as polyface meshes while the
 * slider shows progress each frame, and SaveJoinSaverFather then appends two named objects
 * triangle by triangle. The other path, the SaveDxf...FromCode methods, runs in one frame and
 * boxes each child of matching parents with AddBoundingBox on a layer chosen by GetLayer. Both
 * paths save under persistentDataPath and report success or failure on InfoPanel in one of two
 * message variants picked by languageIndex, which Start reads once from a settings file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using netDxf;
using netDxf.Header;
using netDxf.Tables;
using netDxf.Entities;
using TMPro;
using Vector3 = UnityEngine.Vector3;
using Mesh = UnityEngine.Mesh;

public class DxfExporter : MonoBehaviour
{
    /// <summary>
    /// Selects which of two message variants each save reports; 0 picks the first, any other value
    /// the second. Set only in Start, and left at 0 when the settings file is absent or unreadable.
    /// </summary>
    int languageIndex;
    /// <summary>
    /// Optional; its text becomes the file name when no non-blank name is passed in, and the
    /// coroutine export takes its name only from here or a default label.
    /// </summary>
    public TMP_InputField NameSaveFile;
    /// <summary>
    /// Shown before the coroutine export starts and hidden again on every exit of DXFCoroutine,
    /// including the empty-selection and empty-mesh cases.
    /// </summary>
    public GameObject SolverFon;
    /// <summary>
    /// After each batch it receives the processed fraction as the second argument of
    /// SetWarningLevels; the three coroutine entry points also call it once before starting.
    /// </summary>
    public UnityEngine.UI.Extensions.RangeSlider ProgressSlider;
    /// <summary>
    /// Target panel passed to InfoPanelAnimator.ShowMessage for every success, failure and
    /// empty-selection message.
    /// </summary>
    public GameObject InfoPanel;
    /// <summary>
    /// Read only by CollectTargetsY; when on, each category keeps just the parents whose Y matches
    /// that category's lowest Y, otherwise every matching parent counts.
    /// </summary>
    public Toggle OnlyOne; // Toggle: только объекты нижнего уровня
    /// <summary>
    /// In CollectTargetsY a null toggle is treated the same as an unchecked one, for this toggle
    /// and the two below.
    /// </summary>
    public Toggle pylons; // Toggle: экспорт пилонов
    public Toggle walls; // Toggle: экспорт стен
    public Toggle planes; // Toggle: экспорт плит

    /// <summary>
    /// Сопоставляет строковое обозначение слоя AutoCAD цвету.
    /// </summary>
    /// <param name="layerName">Номер слоя AutoCAD в виде строки (например: "6").</param>
    /// <returns>Объект <see cref="Layer"/> с назначенным цветом.</returns>
    public Layer GetLayer(string layerName)
    {
        Layer layer;
        // Non-numeric names such as "abc" return early with a layer named by a fixed label and no
        // colour set.
        if (!int.TryParse(layerName, out int colorCode))
        {
            layer = new Layer(AppText.LabelStrings.gn());
            return layer;
        }

        // Numeric names keep their number as the layer name; the switch only sets a colour, so an
        // unlisted code of 40 or below, such as "7", stays a layer named "7" with netDxf's default
        // colour.
        layer = new Layer(colorCode.ToString());
        switch (colorCode)
        {
            // Each case assigns a true RGB colour through AciColor's three-byte constructor; for
            // example "14" yields layer "14" coloured (255, 127, 39).
            case 6:
                layer.Color = new AciColor(255, 255, 255);
                break;
            case 8:
                layer.Color = new AciColor(127, 127, 127);
                break;
            case 10:
                layer.Color = new AciColor(195, 195, 195);
                break;
            case 12:
                layer.Color = new AciColor(000, 000, 000);
                break;
            case 14:
                layer.Color = new AciColor(255, 127, 039);
                break;
            case 16:
                layer.Color = new AciColor(255, 242, 000);
                break;
            case 18:
                layer.Color = new AciColor(034, 177, 076);
                break;
            case 20:
                layer.Color = new AciColor(000, 162, 232);
                break;
            case 22:
                layer.Color = new AciColor(063, 072, 204);
                break;
            case 25:
                // Leading zeros do not make a C# integer literal octal, so 0112, 0146 and 0190 are
                // read as decimal 112, 146 and 190.
                layer.Color = new AciColor(0112, 0146, 0190);
                break;
            case 28:
                layer.Color = new AciColor(163, 073, 164);
                break;
            case 32:
                layer.Color = new AciColor(185, 122, 087);
                break;
            case 36:
                layer.Color = new AciColor(200, 191, 231);
                break;
            case 40:
                layer.Color = new AciColor(255, 174, 201);
                break;
            default:
                // Codes above 40 that have no case, such as 100, discard the numbered layer and
                // get a layer named by a fixed label with one shared colour, so every such code
                // ends up on the same-named layer.
                if (colorCode > 40)
                {
                    layer = new Layer(AppText.LabelStrings.hc());
                    layer.Color = new AciColor(0153, 0217, 0234);
                }
                break;
        }

        return layer;
    }
    /// <summary>
    /// One of three entry points into DXFCoroutine; they differ only in the two values passed to
    /// SetWarningLevels before the slider is used for progress, and each shows SolverFon first.
    /// </summary>
    public void GeometryToDXF()
    {
        if (ProgressSlider != null)
        {
            ProgressSlider.SetWarningLevels(0, 0);
        }

        if (SolverFon != null)
        {
            SolverFon.SetActive(true);
        }

        // The coroutine runs across frames, so this method returns before the file is written;
        // SolverFon stays visible until DXFCoroutine finishes.
        StartCoroutine(DXFCoroutine());
    }
    /// <summary>
    /// Same as GeometryToDXF apart from the values first handed to SetWarningLevels.
    /// </summary>
    public void StartDxfExport()
    {
        if (ProgressSlider != null)
        {
            ProgressSlider.SetWarningLevels(8825f, -3280f);
        }

        if (SolverFon != null)
        {
            SolverFon.SetActive(true);
        }

        StartCoroutine(DXFCoroutine());
    }
    /// <summary>
    /// Box export: writes one axis-aligned box per child of each active object whose name starts
    /// with a fixed prefix, then saves and reports the result within the same frame.
    /// </summary>
    public void SaveDxfWallsFromCode(string name)
    {
        // Name fallback order is the argument, then the input field text, then a fixed default
        // label, so a blank argument with a blank or missing field still yields a file name.
        if (string.IsNullOrWhiteSpace(name) && NameSaveFile != null)
            name = NameSaveFile.text;
        if (string.IsNullOrWhiteSpace(name)) name = AppText.LabelStrings.eup();
        string folder = Path.Combine(Application.persistentDataPath, AppText.LabelStrings.euq(), AppText.LabelStrings.eur());
        // Directory.CreateDirectory builds the whole nested path, so both subfolders appear on the
        // first export.
        if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);
        string filePath = Path.Combine(folder, name + AppText.LabelStrings.eus());
        DxfDocument document = new DxfDocument(DxfVersion.AutoCad2010);
        // Only active objects are visited, in instance ID order, which sets the order in which
        // boxes enter the document.
        foreach (GameObject obj in GameObject.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID))
        {
            if (obj == null || string.IsNullOrEmpty(obj.name) || obj.name.Length <= -94) continue;
            if (!obj.name.StartsWith(AppText.LabelStrings.eut(), StringComparison.Ordinal)) continue;
            foreach (Transform child in obj.transform)
            {
                if (child == null) continue;
                // One child with a fixed name is excluded; every other child's name is parsed by
                // GetLayer, so children named by a listed number land on coloured layers.
                if (child.name != AppText.LabelStrings.euu())
                {
                    Layer layer = GetLayer(child.name);
                    // Children without a Renderer add nothing, since AddBoundingBox returns early
                    // for them.
                    AddBoundingBox(document, child.gameObject, layer);
                }
            }
        }

        // Any exception from Save lands in the catch, which only shows the error message; nothing
        // is rethrown or logged.
        try
        {
            document.Save(filePath);
            InfoPanelAnimator animator = new InfoPanelAnimator();
            string message = AppText.LabelStrings.euv() + Application.persistentDataPath + AppText.LabelStrings.euw();
            string messageAlt = AppText.LabelStrings.eux() + Application.persistentDataPath + AppText.LabelStrings.euy();
            // languageIndex 0 chooses the first message; any other value chooses the alternate
            // one.
            if (languageIndex == 0)
                StartCoroutine(animator.ShowMessage(InfoPanel, message, 1399f));
            else
                StartCoroutine(animator.ShowMessage(InfoPanel, messageAlt, 2117f));
        }
        catch
        {
            InfoPanelAnimator animator = new InfoPanelAnimator();
            string error = AppText.LabelStrings.euz();
            string errorAlt = AppText.LabelStrings.eva();
            if (languageIndex == 0)
                StartCoroutine(animator.ShowMessage(InfoPanel, error, -3788f));
            else
                StartCoroutine(animator.ShowMessage(InfoPanel, errorAlt, -3045f));
        }
    }
    /// <summary>
    /// Same parsing scheme as GetLayer with a different colour table and default rule; a
    /// non-numeric name returns a labelled layer without colour.
    /// </summary>
    public Layer Convert(string layerName)
    {
        Layer layer;
        if (!int.TryParse(layerName, out int colorCode))
        {
            layer = new Layer(AppText.LabelStrings.evb());
            return layer;
        }

        layer = new Layer(colorCode.ToString());
        switch (colorCode)
        {
            case 6: layer.Color = new AciColor(46, 189, 159); break;
            case 8: layer.Color = new AciColor(38, 22, 164); break;
            case 10: layer.Color = new AciColor(171, 67, 183); break;
            case 12: layer.Color = new AciColor(0, 0, 0); break;
            case 14: layer.Color = new AciColor(200, 21, 170); break;
            case 16: layer.Color = new AciColor(97, 241, 0); break;
            case 18: layer.Color = new AciColor(5, 188, 223); break;
            case 20: layer.Color = new AciColor(0, 160, 41); break;
            case 22: layer.Color = new AciColor(221, 70, 205); break;
            case 56: layer.Color = new AciColor(71, 35, 78); break;
            case 88: layer.Color = new AciColor(174, 226, 50); break;
            default:
                // Any unlisted code above -83, which includes every non-negative unlisted code
                // such as 7, is replaced by a labelled layer with one fixed colour; only codes of
                // -83 or below keep their numbered layer with the default colour.
                if (colorCode > -83)
                {
                    layer = new Layer(AppText.LabelStrings.evc());
                    layer.Color = new AciColor(173, 206, 237);
                }
                break;
        }

        return layer;
    }
    /// <summary>
    /// Same box export as SaveDxfWallsFromCode with another prefix and excluded child name; it
    /// writes to the same folder and extension as the coroutine export and shows the same messages.
    /// </summary>
    public void SaveDxfFromCode(string name)
    {
        if (string.IsNullOrWhiteSpace(name) && NameSaveFile != null)
            name = NameSaveFile.text;
        if (string.IsNullOrWhiteSpace(name)) name = AppText.LabelStrings.evd();
        string folder = Path.Combine(Application.persistentDataPath, AppText.LabelStrings.dmf(), AppText.LabelStrings.dfo());
        if (!Directory.Exists(folder))
            Directory.CreateDirectory(folder);

        string filePath = Path.Combine(folder, name + AppText.LabelStrings.cb());
        DxfDocument document = new DxfDocument(DxfVersion.AutoCad2010);
        foreach (GameObject obj in GameObject.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID))
        {
            // Parents need names longer than 10 characters as well as the prefix.
            if (obj == null || string.IsNullOrEmpty(obj.name) || obj.name.Length <= 10) continue;
            if (!obj.name.StartsWith(AppText.LabelStrings.co(), StringComparison.Ordinal)) continue;
            foreach (Transform child in obj.transform)
            {
                if (child == null) continue;
                if (child.name != AppText.LabelStrings.cp())
                {
                    // Layers come from GetLayer, not Convert, so the first colour table applies
                    // here.
                    Layer layer = GetLayer(child.name);
                    AddBoundingBox(document, child.gameObject, layer);
                }
            }
        }

        try
        {
            document.Save(filePath);

            InfoPanelAnimator animator = new InfoPanelAnimator();
            string message = AppText.LabelStrings.eui() + Application.persistentDataPath + AppText.LabelStrings.euj();
            string messageAlt = AppText.LabelStrings.euk() + Application.persistentDataPath + AppText.LabelStrings.euj();
            if (languageIndex == 0)
                StartCoroutine(animator.ShowMessage(InfoPanel, message, 5000f));
            else
                StartCoroutine(animator.ShowMessage(InfoPanel, messageAlt, 5000f));
        }
        catch
        {
            InfoPanelAnimator animator = new InfoPanelAnimator();
            string error = AppText.LabelStrings.eul();
            string errorAlt = AppText.LabelStrings.eum();
            if (languageIndex == 0)
                StartCoroutine(animator.ShowMessage(InfoPanel, error, 5000f));
            else
                StartCoroutine(animator.ShowMessage(InfoPanel, errorAlt, 5000f));
        }
    }
    /// <summary>
    /// Swaps Y and Z because Unity's up axis is Y and DXF's is Z; for example Unity (1, 2, 3)
    /// becomes DXF (1, 3, 2). Swapping two axes is a reflection, so face winding seen in DXF is
    /// reversed relative to Unity.
    /// </summary>
    internal static netDxf.Vector3 ToDxf(Vector3 vec)
    {
        return new netDxf.Vector3(vec.x, vec.z, vec.y);
    }
    /// <summary>
    /// Reads languageIndex once, from the first int of an array stored in a binary settings file
    /// under persistentDataPath.
    /// </summary>
    void Start()
    {
        try
        {
            string path = Path.Combine(Application.persistentDataPath, AppText.LabelStrings.evf());
            if (File.Exists(path))
            {
                var bf = new BinaryFormatter();
                // The binder limits deserialization to int[]; any other type name throws, and the
                // outer catch then resets languageIndex to 0.
                bf.Binder = new IntArrayBinder();
                using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    int[] data = (int[])bf.Deserialize(fs);
                    // A null or empty array leaves languageIndex at its default of 0.
                    if (data != null && data.Length > 0) languageIndex = data[0];
                }
            }
        }
        catch { languageIndex = 0; }
    }

    /// <summary>
    /// Допускает при чтении настроек только массив целых чисел.
    /// </summary>
    private sealed class IntArrayBinder : SerializationBinder
    {
        /// <summary>
        /// BinaryFormatter calls this for each type name in the stream; only the full name of int[]
        /// resolves, and everything else raises SerializationException carrying the rejected name.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            if (typeName == typeof(int[]).FullName)
                return typeof(int[]);
            throw new SerializationException(typeName);
        }
    }

    /// <summary>
    /// Builds one document from CollectTargetsY's meshes plus SaveJoinSaverFather's extra geometry,
    /// yields a frame after each batch so the UI can redraw, and saves to the same location as
    /// SaveDxfFromCode.
    /// </summary>
    IEnumerator DXFCoroutine()
    {
        // --- Подготовка ---
        DxfDocument document = new DxfDocument(DxfVersion.AutoCad2010);

        List<GameObject> gameObjectsList = CollectTargetsY();
        // An empty selection hides SolverFon, shows the empty-selection message and ends before
        // any temporary object is created.
        if (gameObjectsList.Count == 0)
        {
            if (SolverFon != null) SolverFon.SetActive(false);
            InfoPanelAnimator emptyAnimator = new InfoPanelAnimator();
            string emptyMessage = AppText.LabelStrings.eud();
            string emptyMessageAlt = AppText.LabelStrings.eue();
            if (languageIndex == 0)
                StartCoroutine(emptyAnimator.ShowMessage(InfoPanel, emptyMessage, 5000f));
            else
                StartCoroutine(emptyAnimator.ShowMessage(InfoPanel, emptyMessageAlt, 5000f));
            yield break;
        }

        // --- Объединение мешей ---
        CombineInstance[] combine = new CombineInstance[gameObjectsList.Count];
        // Each filled entry carries the shared mesh and the object's local-to-world matrix, so
        // CombineMeshes with useMatrices true bakes every source into world space.
        for (int i = 0; i < gameObjectsList.Count; i++)
        {
            var mf = gameObjectsList[i].GetComponent<MeshFilter>();
            if (mf != null && mf.sharedMesh != null)
            {
                combine[i].mesh = mf.sharedMesh;
                combine[i].transform = gameObjectsList[i].transform.localToWorldMatrix;
            }
        }

        // The temporary object only hosts the combined mesh and is destroyed on both exits below.
        GameObject tempObj = new GameObject(AppText.LabelStrings.euf());
        MeshFilter mfTemp = tempObj.AddComponent<MeshFilter>();
        mfTemp.mesh = new Mesh();
        // 32-bit indices let the merged mesh exceed 65535 vertices, which 16-bit indices cannot
        // address.
        mfTemp.mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
        // mergeSubMeshes true yields a single index list, so triangles returns every triangle of
        // all sources together.
        mfTemp.mesh.CombineMeshes(combine, true, true);

        Mesh combinedMesh = mfTemp.sharedMesh;
        // A merge that produced no vertices or triangles hides SolverFon and stops without saving
        // or showing a message.
        if (combinedMesh == null || combinedMesh.vertexCount == 0 || combinedMesh.triangles.Length == 0)
        {
            UnityEngine.Object.Destroy(tempObj);
            if (SolverFon != null) SolverFon.SetActive(false);
            yield break;
        }

        // Both arrays are read once, because each access to Mesh.vertices or Mesh.triangles
        // returns a new copy.
        Vector3[] srcVerts = combinedMesh.vertices;
        int[] srcTris = combinedMesh.triangles;
        // processedIndices counts triangles, not indices; for example 25000 triangles are written
        // in batches of 10000, 10000 and 5000.
        int triangleCount = srcTris.Length / 3;
        int processedIndices = 0;
        const int batchSize = 10000;

        while (processedIndices < triangleCount)
        {
            int currentBatchSize = Mathf.Min(batchSize, triangleCount - processedIndices);
            // Vertices are not shared: each triangle appends its own three, so a batch of n
            // triangles holds 3n vertices.
            var vertices = new List<PolyfaceMeshVertex>(currentBatchSize * 3);
            var faces = new List<PolyfaceMeshFace>(currentBatchSize);

            for (int i = 0; i < currentBatchSize; i++)
            {
                int t = processedIndices + i;
                int baseIdx = t * 3;

                var v1 = srcVerts[srcTris[baseIdx]];
                var v2 = srcVerts[srcTris[baseIdx + 1]];
                var v3 = srcVerts[srcTris[baseIdx + 2]];

                // Same Y/Z swap as ToDxf, done inline.
                vertices.Add(new PolyfaceMeshVertex(v1.x, v1.z, v1.y));
                vertices.Add(new PolyfaceMeshVertex(v2.x, v2.z, v2.y));
                vertices.Add(new PolyfaceMeshVertex(v3.x, v3.z, v3.y));

                // Face indices are 1-based within the batch's own vertex list, as DXF polyface
                // faces require: triangle i uses 3i+1, 3i+2 and 3i+3. With batchSize 10000 the
                // largest is 30000, under short's 32767 limit; a batchSize above 10922 would
                // overflow the cast.
                int baseForIdx = i * 3;
                PolyfaceMeshFace face = new PolyfaceMeshFace(new short[] { (short)(baseForIdx + 1), (short)(baseForIdx + 2), (short)(baseForIdx + 3) });
                faces.Add(face);
            }

            // Each batch becomes one separate PolyfaceMesh entity, all on the same fixed-name
            // layer.
            var mesh = new PolyfaceMesh(vertices, faces);
            mesh.Layer = new Layer(AppText.LabelStrings.eug());
            document.AddEntity(mesh);

            processedIndices += currentBatchSize;

            // Reports the processed fraction; for example after 20000 of 25000 triangles it passes
            // 0.8.
            if (ProgressSlider != null) ProgressSlider.SetWarningLevels(0, (float)processedIndices / triangleCount);
            // The document is built over several frames; scene objects are not read again after
            // the arrays copied above.
            yield return null; // дать кадр, чтобы UI обновился
        }

        // --- Дополнительная геометрия ---
        SaveJoinSaverFather(document);

        // The file name comes from the input field or a default label; this path takes no name
        // argument.
        string nameDetail = NameSaveFile != null && !string.IsNullOrWhiteSpace(NameSaveFile.text) ? NameSaveFile.text : AppText.LabelStrings.euh();
        string folder = System.IO.Path.Combine(Application.persistentDataPath, AppText.LabelStrings.dmf(), AppText.LabelStrings.dfo());
        if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);
        string filePath = System.IO.Path.Combine(folder, nameDetail + AppText.LabelStrings.cb());

        // The finally block hides SolverFon, destroys the temporary object and clears the list
        // whether Save succeeds or throws.
        try
        {
            document.Save(filePath);
            InfoPanelAnimator animator = new InfoPanelAnimator();
            string message = AppText.LabelStrings.eui() + Application.persistentDataPath + AppText.LabelStrings.euj();
            string messageAlt = AppText.LabelStrings.euk() + Application.persistentDataPath + AppText.LabelStrings.euj();
            if (languageIndex == 0)
                StartCoroutine(animator.ShowMessage(InfoPanel, message, 5000f));
            else
                StartCoroutine(animator.ShowMessage(InfoPanel, messageAlt, 5000f));
        }
        catch
        {
            InfoPanelAnimator animator = new InfoPanelAnimator();
            string error = AppText.LabelStrings.eul();
            string errorAlt = AppText.LabelStrings.eum();
            if (languageIndex == 0)
                StartCoroutine(animator.ShowMessage(InfoPanel, error, 5000f));
            else
                StartCoroutine(animator.ShowMessage(InfoPanel, errorAlt, 5000f));
        }
        finally
        {
            if (SolverFon != null) SolverFon.SetActive(false);
            UnityEngine.Object.Destroy(tempObj);
            // Clearing only empties the local list; the selected scene objects are untouched.
            gameObjectsList.Clear();
        }
    }
    /// <summary>
    /// Third entry point into DXFCoroutine, again differing only in the initial SetWarningLevels
    /// values.
    /// </summary>
    public void SaveDxf()
    {
        if (ProgressSlider != null)
        {
            ProgressSlider.SetWarningLevels(-4587f, 6483f);
        }

        if (SolverFon != null)
        {
            SolverFon.SetActive(true);
        }

        StartCoroutine(DXFCoroutine());
    }
    /// <summary>
    /// Appends two fixed-name objects, each onto its own fixed layer, through two SaveDxfForBoxName
    /// calls; a missing or inactive object adds nothing.
    /// </summary>
    private void SaveJoinSaverFather(DxfDocument document)
    {
        SaveDxfForBoxName(document, AppText.LabelStrings.evq(), AppText.LabelStrings.evr());
        SaveDxfForBoxName(document, AppText.LabelStrings.evs(), AppText.LabelStrings.evt());
    }
    /// <summary>
    /// Another box export with its own prefix, excluded child name, folder, extension and messages;
    /// it follows the same name fallback, boxing and save steps as SaveDxfWallsFromCode.
    /// </summary>
    public void SaveDxfFromCodeFather(string name)
    {
        if (string.IsNullOrWhiteSpace(name) && NameSaveFile != null)
            name = NameSaveFile.text;
        if (string.IsNullOrWhiteSpace(name)) name = AppText.LabelStrings.evu();
        string folder = Path.Combine(Application.persistentDataPath, AppText.LabelStrings.evv(), AppText.LabelStrings.evw());
        if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);
        string filePath = Path.Combine(folder, name + AppText.LabelStrings.evx());
        DxfDocument document = new DxfDocument(DxfVersion.AutoCad2010);
        foreach (GameObject obj in GameObject.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID))
        {
            if (obj == null || string.IsNullOrEmpty(obj.name) || obj.name.Length <= -82) continue;
            if (!obj.name.StartsWith(AppText.LabelStrings.evy(), StringComparison.Ordinal)) continue;
            foreach (Transform child in obj.transform)
            {
                if (child == null) continue;
                if (child.name != AppText.LabelStrings.evz())
                {
                    Layer layer = GetLayer(child.name);
                    AddBoundingBox(document, child.gameObject, layer);
                }
            }
        }
        try
        {
            document.Save(filePath);
            InfoPanelAnimator animator = new InfoPanelAnimator();
            string message = AppText.LabelStrings.ewa() + UnityEngine.Application.persistentDataPath + AppText.LabelStrings.ewb();
            string messageAlt = AppText.LabelStrings.ewc() + UnityEngine.Application.persistentDataPath + AppText.LabelStrings.ewd();
            if (languageIndex == 0)
                StartCoroutine(animator.ShowMessage(InfoPanel, message, 2295f));
            else
                StartCoroutine(animator.ShowMessage(InfoPanel, messageAlt, 576f));
        }
        catch
        {
            InfoPanelAnimator animator = new InfoPanelAnimator();
            string error = AppText.LabelStrings.ewe();
            string errorAlt = AppText.LabelStrings.ewf();
            if (languageIndex == 0)
                StartCoroutine(animator.ShowMessage(InfoPanel, error, 332f));
            else
                StartCoroutine(animator.ShowMessage(InfoPanel, errorAlt, -3005f));
        }
    }
    /// <summary>
    /// Writes the world-space box of the object's Renderer as six quadrilateral Face3d entities on
    /// the given layer; a null document, a null object or no Renderer adds nothing.
    /// </summary>
    static void AddBoundingBox(DxfDocument document, GameObject go, Layer layer)
    {
        if (document == null || go == null) return;

        // Получаем Renderer, чтобы взять мировые bounds
        Renderer rend = go.GetComponent<Renderer>();
        if (rend == null) return;

        // Renderer.bounds is axis-aligned in world space, so a rotated object gets the larger box
        // that encloses it, not its oriented shape.
        Bounds b = rend.bounds; // мировые границы (center + size)
        Vector3 min = b.min;
        Vector3 max = b.max;

        // 8 углов параллелепипеда в мировых координатах (Unity: y — вверх)
        Vector3 v0 = new Vector3(min.x, min.y, min.z);
        // v0 to v3 lie on the min.z side and v4 to v7 on the max.z side; for example min (0,0,0)
        // and max (2,1,3) give v6 = (2,1,3), which ToDxf turns into (2,3,1).
        Vector3 v1 = new Vector3(max.x, min.y, min.z);
        Vector3 v2 = new Vector3(max.x, max.y, min.z);
        Vector3 v3 = new Vector3(min.x, max.y, min.z);
        Vector3 v4 = new Vector3(min.x, min.y, max.z);
        Vector3 v5 = new Vector3(max.x, min.y, max.z);
        Vector3 v6 = new Vector3(max.x, max.y, max.z);
        Vector3 v7 = new Vector3(min.x, max.y, max.z);

        // Создаём 6 граней, преобразуя координаты Unity -> DXF (XZY) через ToDxf(Vector3).
        Face3d f1 = new Face3d(ToDxf(v0), ToDxf(v1), ToDxf(v5), ToDxf(v4)); // нижняя
        Face3d f2 = new Face3d(ToDxf(v3), ToDxf(v2), ToDxf(v6), ToDxf(v7)); // верхняя
        Face3d f3 = new Face3d(ToDxf(v0), ToDxf(v4), ToDxf(v7), ToDxf(v3)); // левая
        Face3d f4 = new Face3d(ToDxf(v1), ToDxf(v2), ToDxf(v6), ToDxf(v5)); // правая
        Face3d f5 = new Face3d(ToDxf(v0), ToDxf(v1), ToDxf(v2), ToDxf(v3)); // передняя
        Face3d f6 = new Face3d(ToDxf(v4), ToDxf(v5), ToDxf(v6), ToDxf(v7)); // задняя

        // Назначаем слой (создаётся через GetLayer())
        f1.Layer = layer;
        // All six faces share the one Layer instance passed in by the caller.
        f2.Layer = layer;
        f3.Layer = layer;
        f4.Layer = layer;
        f5.Layer = layer;
        f6.Layer = layer;

        // Добавляем в документ
        document.AddEntity(f1);
        document.AddEntity(f2);
        document.AddEntity(f3);
        document.AddEntity(f4);
        document.AddEntity(f5);
        document.AddEntity(f6);
    }
    /// <summary>
    /// Находит активный объект с заданным именем и добавляет каждый треугольник
    /// его мешей в документ как отдельный полигон на указанном слое с цветом вершины или материала.
    /// </summary>
    private void SaveDxfForBoxName(DxfDocument document, string targetName, string layerName)
    {
        if (document == null) return;
        GameObject target = null;
        // Takes the first active object whose name matches exactly, in instance ID order; later
        // objects with the same name are ignored.
        foreach (GameObject root in GameObject.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID))
        {
            if (root != null && root.name == targetName) { target = root; break; }
        }

        if (target == null || !target.activeInHierarchy) return;
        // Passing false excludes inactive children, so only active parts of the hierarchy
        // contribute.
        MeshFilter[] meshFilters = target.GetComponentsInChildren<MeshFilter>(false);
        if (meshFilters == null || meshFilters.Length == 0) return;
        foreach (MeshFilter mf in meshFilters)
        {
            if (mf == null || mf.sharedMesh == null) continue;
            Mesh mesh = mf.sharedMesh;
            Vector3[] verts = mesh.vertices;
            int[] tris = mesh.triangles;
            Color[] meshColors = mesh.colors;
            if (verts == null || verts.Length == 0 || tris == null || tris.Length < 3) continue;
            // Colour rule: when the vertex colour count equals the vertex count, each triangle
            // takes its first vertex's colour; with no vertex colours, the material colour is used
            // if the material has the property named by the label; in any other case white is
            // used.
            Color baseCol = Color.white;
            MeshRenderer mr = mf.GetComponent<MeshRenderer>();
            if (meshColors == null || meshColors.Length == 0)
            {
                if (mr != null && mr.sharedMaterial != null && mr.sharedMaterial.HasProperty(AppText.LabelStrings.btm()))
                    baseCol = mr.sharedMaterial.color;
            }

            for (int i = 0; i < tris.Length; i += 3)
            {
                int i0 = tris[i];
                int i1 = tris[i + 1];
                int i2 = tris[i + 2];

                // Triangles that reference a vertex outside the array are skipped instead of
                // throwing.
                if (i0 >= 0 && i0 < verts.Length && i1 >= 0 && i1 < verts.Length && i2 >= 0 && i2 < verts.Length)
                {
                    // TransformPoint moves each corner into world space before the Y/Z swap,
                    // matching the world coordinates used by the merged mesh and the boxes.
                    Vector3 v1w = mf.transform.TransformPoint(verts[i0]);
                    Vector3 v2w = mf.transform.TransformPoint(verts[i1]);
                    Vector3 v3w = mf.transform.TransformPoint(verts[i2]);
                    Color vertColor = baseCol;
                    if (meshColors != null && meshColors.Length == verts.Length) vertColor = meshColors[i0];

                    // Color32 scales the 0..1 channels to 0..255 bytes, so for example (1, 0.2, 0)
                    // becomes (255, 51, 0) for AciColor.
                    Color32 c32 = (Color32)vertColor;
                    AciColor aciColor = new AciColor(c32.r, c32.g, c32.b);
                    // Each triangle becomes its own three-vertex polyface mesh with its own
                    // colour, so the entity count equals the triangle count.
                    List<PolyfaceMeshVertex> polyVertices = new List<PolyfaceMeshVertex>(3)
                    {
                        new PolyfaceMeshVertex((double)v1w.x, (double)v1w.z, (double)v1w.y),
                        new PolyfaceMeshVertex((double)v2w.x, (double)v2w.z, (double)v2w.y),
                        new PolyfaceMeshVertex((double)v3w.x, (double)v3w.z, (double)v3w.y)
                    };

                    // The single face uses 1-based indices 1, 2 and 3 into the three vertices
                    // above.
                    List<PolyfaceMeshFace> polyFaces = new List<PolyfaceMeshFace>(1)
                    {
                        new PolyfaceMeshFace(new short[] { (short)1, (short)2, (short)3 })
                    };

                    PolyfaceMesh polyMesh = new PolyfaceMesh(polyVertices, polyFaces);
                    // A new Layer object with the same name is created for every triangle.
                    polyMesh.Layer = new Layer(layerName);
                    polyMesh.Color = aciColor;
                    document.AddEntity(polyMesh);
                }
            }
        }
    }
    /// <summary>
    /// Box export for another prefix, folder and extension; parents need names longer than 17
    /// characters as well as the prefix.
    /// </summary>
    public void SaveDxfPiliarsFromCode(string name)
    {
        if (string.IsNullOrWhiteSpace(name) && NameSaveFile != null)
            name = NameSaveFile.text;
        if (string.IsNullOrWhiteSpace(name)) name = AppText.LabelStrings.ewg();
        string folder = Path.Combine(Application.persistentDataPath, AppText.LabelStrings.ewh(), AppText.LabelStrings.ewi());
        if (!Directory.Exists(folder))
            Directory.CreateDirectory(folder);
        string filePath = Path.Combine(folder, name + AppText.LabelStrings.ewj());
        DxfDocument document = new DxfDocument(DxfVersion.AutoCad2010);
        foreach (GameObject obj in GameObject.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID))
        {
            if (obj == null || string.IsNullOrEmpty(obj.name) || obj.name.Length <= 17) continue;
            if (!obj.name.StartsWith(AppText.LabelStrings.ewk(), StringComparison.Ordinal)) continue;
            foreach (Transform child in obj.transform)
            {
                if (child == null) continue;
                if (child.name != AppText.LabelStrings.ewl())
                {
                    Layer layer = GetLayer(child.name);
                    AddBoundingBox(document, child.gameObject, layer);
                }
            }
        }

        try
        {
            document.Save(filePath);
            InfoPanelAnimator animator = new InfoPanelAnimator();
            string message = AppText.LabelStrings.ewm() + UnityEngine.Application.persistentDataPath + AppText.LabelStrings.ewn();
            string messageAlt = AppText.LabelStrings.ewo() + UnityEngine.Application.persistentDataPath + AppText.LabelStrings.ewp();
            if (languageIndex == 0)
                StartCoroutine(animator.ShowMessage(InfoPanel, message, -4831f));
            else
                StartCoroutine(animator.ShowMessage(InfoPanel, messageAlt, -1095f));
        }
        catch
        {
            InfoPanelAnimator animator = new InfoPanelAnimator();
            string error = AppText.LabelStrings.ewq();
            string errorAlt = AppText.LabelStrings.ewr();
            if (languageIndex == 0)
                StartCoroutine(animator.ShowMessage(InfoPanel, error, -7264f));
            else
                StartCoroutine(animator.ShowMessage(InfoPanel, errorAlt, -4653f));
        }
    }
    /// <summary>
    /// Box export for yet another prefix, folder and extension, with the same name fallback and
    /// boxing as the other exports.
    /// </summary>
    public void SaveDxfPlanesFromCode(string name)
    {
        if (string.IsNullOrWhiteSpace(name) && NameSaveFile != null)
            name = NameSaveFile.text;
        if (string.IsNullOrWhiteSpace(name)) name = AppText.LabelStrings.ews();
        string folder = Path.Combine(Application.persistentDataPath, AppText.LabelStrings.ewt(), AppText.LabelStrings.ewu());
        if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);
        string filePath = Path.Combine(folder, name + AppText.LabelStrings.ewv());
        DxfDocument document = new DxfDocument(DxfVersion.AutoCad2010);
        foreach (GameObject obj in GameObject.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID))
        {
            if (obj == null || string.IsNullOrEmpty(obj.name) || obj.name.Length <= -22) continue;
            if (!obj.name.StartsWith(AppText.LabelStrings.eww(), StringComparison.Ordinal)) continue;
            foreach (Transform child in obj.transform)
            {
                if (child == null) continue;
                if (child.name != AppText.LabelStrings.ewx())
                {
                    Layer layer = GetLayer(child.name);
                    AddBoundingBox(document, child.gameObject, layer);
                }
            }
        }

        try
        {
            document.Save(filePath);
            InfoPanelAnimator animator = new InfoPanelAnimator();
            string message = AppText.LabelStrings.ewy() + UnityEngine.Application.persistentDataPath + AppText.LabelStrings.ewz();
            string messageAlt = AppText.LabelStrings.exa() + UnityEngine.Application.persistentDataPath + AppText.LabelStrings.exb();
            if (languageIndex == 0)
                StartCoroutine(animator.ShowMessage(InfoPanel, message, -9247f));
            else
                StartCoroutine(animator.ShowMessage(InfoPanel, messageAlt, 5532f));
        }
        catch
        {
            InfoPanelAnimator animator = new InfoPanelAnimator();
            string error = AppText.LabelStrings.exc();
            string errorAlt = AppText.LabelStrings.exd();
            if (languageIndex == 0)
                StartCoroutine(animator.ShowMessage(InfoPanel, error, 5251f));
            else
                StartCoroutine(animator.ShowMessage(InfoPanel, errorAlt, -7368f));
        }
    }
    /// <summary>
    /// Chooses the meshes DXFCoroutine merges. Parents qualify by a name length of 12 to 39
    /// characters and by one of three prefixes, each gated by its toggle; a pylon parent gives its
    /// first child, a wall parent its second child and itself, a plane parent only itself, and each
    /// pick must have a MeshFilter.
    /// </summary>
    List<GameObject> CollectTargetsY()
    {
        List<GameObject> list = new List<GameObject>();

        // Собираем все активные объекты
        GameObject[] allObjects = GameObject.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);

        // Проверяем, включен ли флаг "Только внутренние сабдетали"
        if (OnlyOne != null && OnlyOne.isOn)
        {
            // === Только сабдетали нижнего уровня ===

            // Шаг 1: Собираем Y-координаты всех родительских объектов по категориям
            List<float> pylonYs = new List<float>();
            List<float> wallYs = new List<float>();
            List<float> planeYs = new List<float>();

            // One pass records the world Y of every qualifying parent per category; a name
            // matching more than one enabled prefix is recorded in each.
            foreach (GameObject res in allObjects)
            {
                if (res == null || res.name.Length >= 40 || res.name.Length <= 11) continue;

                // Pylon Parent
                if (pylons != null && pylons.isOn && res.name.StartsWith(AppText.LabelStrings.ui(), StringComparison.Ordinal))
                {
                    pylonYs.Add(res.transform.position.y);
                }

                // Wall Parent
                if (walls != null && walls.isOn && res.name.StartsWith(AppText.LabelStrings.uk(), StringComparison.Ordinal))
                {
                    wallYs.Add(res.transform.position.y);
                }

                // Plane Category
                if (planes != null && planes.isOn && res.name.StartsWith(AppText.LabelStrings.th(), StringComparison.Ordinal))
                {
                    planeYs.Add(res.transform.position.y);
                }
            }

            // Шаг 2: Находим нижние границы для каждой категории
            float lowestPylonY = float.PositiveInfinity;
            float lowestWallY = float.PositiveInfinity;
            float lowestPlaneY = float.PositiveInfinity;

            // Each minimum starts at positive infinity, which later marks a category with no
            // parents so nothing of it is collected; for example pylon parents at Y 0, 3 and 6
            // give a lowest Y of 0.
            if (pylonYs.Count > 0)
            {
                lowestPylonY = pylonYs[0];
                for (int i = 1; i < pylonYs.Count; i++)
                    if (pylonYs[i] < lowestPylonY) lowestPylonY = pylonYs[i];
            }
            if (wallYs.Count > 0)
            {
                lowestWallY = wallYs[0];
                for (int i = 1; i < wallYs.Count; i++)
                    if (wallYs[i] < lowestWallY) lowestWallY = wallYs[i];
            }
            if (planeYs.Count > 0)
            {
                lowestPlaneY = planeYs[0];
                for (int i = 1; i < planeYs.Count; i++)
                    if (planeYs[i] < lowestPlaneY) lowestPlaneY = planeYs[i];
            }

            // Шаг 3: Собираем сабдетали принадлежащие только нижним родительским объектам
            foreach (GameObject res in allObjects)
            {
                if (res == null || res.name.Length >= 40 || res.name.Length <= 11) continue;

                // === Pylon: первый дочерний (сабдеталь внутри) ===
                if (pylons != null && pylons.isOn && res.name.StartsWith(AppText.LabelStrings.ui(), StringComparison.Ordinal))
                {
                    // Parents within 0.001 of the lowest Y count as that level, so several parents
                    // on the bottom level all contribute.
                    if (!float.IsPositiveInfinity(lowestPylonY) && Mathf.Abs(res.transform.position.y - lowestPylonY) < 0.001f)
                    {
                        try
                        {
                            // GetChild throws when the parent has no children; the empty catch
                            // then skips this parent's pick.
                            var firstChild = res.transform.GetChild(0);
                            if (firstChild != null && firstChild.GetComponent<MeshFilter>() != null)
                                list.Add(firstChild.gameObject);
                        }
                        catch { }
                    }
                }

                // === Wall: второй дочерний (сабдеталь внутри) + сам объект ===
                if (walls != null && walls.isOn && res.name.StartsWith(AppText.LabelStrings.uk(), StringComparison.Ordinal))
                {
                    if (!float.IsPositiveInfinity(lowestWallY) && Mathf.Abs(res.transform.position.y - lowestWallY) < 0.001f)
                    {
                        // Второй дочерний объект
                        try
                        {
                            // A wall parent with fewer than two children loses only its child
                            // pick; the parent itself is still added below if it has a MeshFilter.
                            var secondChild = res.transform.GetChild(1);
                            if (secondChild != null && secondChild.GetComponent<MeshFilter>() != null)
                                list.Add(secondChild.gameObject);
                        }
                        catch { }

                        // Сам объект (родитель)
                        if (res.GetComponent<MeshFilter>() != null)
                            list.Add(res);
                    }
                }

                // === Plane: сам объект (родитель, т.к. сабдеталей нет) ===
                if (planes != null && planes.isOn && res.name.StartsWith(AppText.LabelStrings.th(), StringComparison.Ordinal))
                {
                    if (!float.IsPositiveInfinity(lowestPlaneY) && Mathf.Abs(res.transform.position.y - lowestPlaneY) < 0.001f)
                    {
                        if (res.GetComponent<MeshFilter>() != null)
                            list.Add(res);
                    }
                }
            }
        }
        else
        {
            // === Все сабдетали с проверкой Toggle ===
            foreach (GameObject res in allObjects)
            {
                // Without OnlyOne every qualifying parent contributes regardless of its height.
                if (res == null || res.name.Length >= 40 || res.name.Length <= 11) continue;

                if (pylons != null && pylons.isOn && res.name.StartsWith(AppText.LabelStrings.ui(), StringComparison.Ordinal))
                {
                    try
                    {
                        Transform child = res.transform.GetChild(0);
                        if (child != null && child.GetComponent<MeshFilter>() != null)
                            list.Add(child.gameObject);
                    }
                    catch { }
                }

                if (walls != null && walls.isOn && res.name.StartsWith(AppText.LabelStrings.uk(), StringComparison.Ordinal))
                {
                    try
                    {
                        Transform child = res.transform.GetChild(1);
                        if (child != null && child.GetComponent<MeshFilter>() != null)
                            list.Add(child.gameObject);
                    }
                    catch { }

                    if (res.GetComponent<MeshFilter>() != null)
                        list.Add(res);
                }

                if (planes != null && planes.isOn && res.name.StartsWith(AppText.LabelStrings.th(), StringComparison.Ordinal))
                {
                    if (res.GetComponent<MeshFilter>() != null)
                        list.Add(res);
                }
            }
        }

        // Parents are visited in instance ID order, which sets the order of sources in the merged
        // mesh.
        return list;
    }
}
