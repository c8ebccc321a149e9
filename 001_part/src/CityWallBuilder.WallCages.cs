/*
 * Builds reinforcement cages for wall objects and runs supporting calculations: two builders size
 * the vertical bar diameter from an axial load held in the wall's first child name, lay out front
 * and back grids of vertical and horizontal bars, and merge them under the wall. ComputeSteelAreas
 * sends moment fields through a compute shader and reads back steel results. RunFemAnalysis and
 * UpdatePierLabels turn zone areas into pier loads written back into child names. MergeWallGroups
 * regroups walls by position. Most inputs are read from UI controls, and names split on ';' carry
 * data between these steps.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

public partial class CityWallBuilder : MonoBehaviour
{
    /// <summary>
    /// Scans every active scene object and rebuilds a merged bar cage under each matching wall. The
    /// wall is temporarily set to zero local rotation, so the bars are laid out along world axes.
    /// The wall's first child must have at least 13 ';'-separated tokens, with a parsable number at
    /// index 12. All input fields and dropdowns must also parse, or an exception stops the scan
    /// partway.
    /// </summary>
    public void GenerateRebarCages()
    {
        // Находим все объекты сцены
        GameObject[] allObjects = GameObject.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);

        foreach (GameObject foundObject in allObjects)
        {
            // The check for a length greater than 11 is what makes Substring(0, 12) safe. A name
            // of 12 to 39 characters whose first 12 characters equal uk() is treated as a wall.
            if (foundObject.name.Length < 40 && foundObject.name.Length > 11 &&
                foundObject.name.Substring(0, 12) == AppText.LabelStrings.uk())
            {
                // Token 12 of this list is the wall's axial value. It is scaled by 1.3 below.
                List<string> ListLimits = foundObject.transform.GetChild(0).name.Split(';').ToList();
                Quaternion rotCache = foundObject.transform.localRotation;
                Vector3 ppp = foundObject.transform.position;

                // float.Parse uses the current culture here. A token written with a different
                // decimal separator can throw or misread.
                float dihKN = float.Parse(ListLimits[12])*1.3f;

                int Optimizer = 0;
                PrimitiveType Primitive = PrimitiveType.Cylinder;
                // Both branches run as a pair, so Optimizer is always 1 or 2. Unity's primitive
                // cube is 1 unit tall and its cylinder 2 units. Dividing the Y scale by Optimizer
                // therefore gives the same bar length for either shape.
                if (wallArmOptim.isOn)
                {
                    Primitive = PrimitiveType.Cube;   //Куб
                    Optimizer = 1;
                }
                if (!wallArmOptim.isOn)
                {
                    Primitive = PrimitiveType.Cylinder;    //Цилиндр
                    Optimizer = 2;
                }

                float X = foundObject.transform.localScale.x;
                float Y = foundObject.transform.localScale.y;
                float Z = foundObject.transform.localScale.z;

                float st = 0.2f;
                float stY = 0.2f;

                // These are truncated bar counts at a nominal 0.2 m step. For example, X = 1.1
                // gives (int)5.5 = 5 intermediate vertical bars per face, and one end bar is added
                // separately.
                int n1 = (int)((X) / st);
                int n2 = (int)((Y) / stY);

                // The cover is entered in millimetres and converted to metres. The same value sets
                // the horizontal offset (ZahitHoriz) and the offset from the face (f).
                float ZahitHoriz = float.Parse(CoverInputField.text) / 1000f;
                float f = ZahitHoriz;
                
                float h = GetMaterialModulus();
                float ro = GetBetonStrength();

                float S = X*Z;

                // M0 is positive only when the scaled axial value exceeds what the section area S
                // times ro covers. Its magnitude, divided by the wall length and by 2 (one per
                // face), becomes the required area As for each face.
                float M0 = 10000 * (System.Math.Abs(dihKN)*0.85f - S * ro) / h;

                // The dropdown captions must be plain integers. int.Parse throws on anything else.
                float dVert = int.Parse(wallDminVert.options[wallDminVert.value].text.Trim());
                float dHoriz = int.Parse(wallDminHor.options[wallDminHor.value].text.Trim());                

                float dmin = 0f;

                // The diameter is chosen from the area through GetBarDiameterForArea, but it never
                // falls below the dropdown minimum dVert.
                if (M0 >= 0)
                {
                    float As = M0 / X / 2f;
                    dmin = GetBarDiameterForArea(As);
                    if (dmin < dVert)
                    {
                        dmin = dVert;
                    }
                }

                // When the section needs no extra steel, the minimum vertical diameter is used as
                // is.
                if (M0 < 0)
                {
                    dmin = dVert;
                }
                

                List<GameObject> tmp = new List<GameObject>();
                // The rotation is zeroed so that world-space bar positions line up with the wall's
                // own axes. It is restored once the cage has been merged and parented.
                foundObject.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);

                // Lpril is the extra length added to each vertical bar, 40 diameters times 1.2.
                // For a 12 mm bar that is 0.012 × 40 × 1.2 = 0.576 m. Half of it lifts the bar and
                // half extends its scale.
                float Lpril = dmin / 1000f * 40f * 1.2f;

                float Yn = X;
                // Zn is the wall height plus 40 diameters, and it goes into each vertical bar's
                // name. For Y = 3 m and a 12 mm bar, Zn = 3.48.
                float Zn = Y + dmin / 1000f * 40f;

                for (int i = 0; i < n1; i++)
                {
                    GameObject cylinder = GameObject.CreatePrimitive(Primitive);   // Создание цилиндра
                    cylinder.name = ((int)dmin).ToString() + AppText.LabelStrings.wt() + Zn.ToString();
                    // The first group lies on the −Z face. Bars start at the left edge plus cover
                    // and step 0.2 m along X.
                    cylinder.transform.position = new Vector3(ppp.x - X / 2 + ZahitHoriz + st * i, ppp.y + Lpril / 2, ppp.z - Z / 2 + f);
                    // Thickness is the diameter in metres. The height term becomes Y + Lpril/2
                    // metres of bar, whichever primitive is used.
                    cylinder.transform.localScale = new Vector3(dmin / 1000, Y / Optimizer + Lpril / 2, dmin / 1000);            // Размер
                    cylinder.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);      // Поворот
                    cylinder.GetComponent<Renderer>().material = RebarMat;               // Материал
                    cylinder.GetComponent<Renderer>().material.color = GetRebarColor((int)dmin);
                    tmp.Add(cylinder);  // Добавление в список
                    cylinder.transform.SetParent(foundObject.transform);
                }
                // 2.
                GameObject cylinder1 = GameObject.CreatePrimitive(Primitive);   // Создание цилиндра
                cylinder1.name = ((int)dmin).ToString() + AppText.LabelStrings.wt() + Zn.ToString();
                // This is the closing vertical bar at the right edge minus cover on the −Z face.
                // It sits at the true end, because the 0.2 m steps usually stop short of it.
                cylinder1.transform.position = new Vector3(ppp.x + X / 2 - ZahitHoriz, ppp.y + Lpril / 2, ppp.z - Z / 2 + f);
                cylinder1.transform.localScale = new Vector3(dmin / 1000, Y / Optimizer + Lpril / 2, dmin / 1000);            // Размер
                cylinder1.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);      // Поворот
                cylinder1.GetComponent<Renderer>().material = RebarMat;               // Материал
                cylinder1.GetComponent<Renderer>().material.color = GetRebarColor((int)dmin);
                tmp.Add(cylinder1);  // Добавление в список
                cylinder1.transform.SetParent(foundObject.transform);

                // 3.
                for (int i = 0; i < n1; i++)
                {
                    GameObject cylinder = GameObject.CreatePrimitive(Primitive);   // Создание цилиндра
                    cylinder.name = ((int)dmin).ToString() + AppText.LabelStrings.wt() + Zn.ToString();
                    // Groups 3 and 4 repeat the vertical layout on the +Z face, at Z/2 − cover.
                    cylinder.transform.position = new Vector3(ppp.x - X / 2 + ZahitHoriz + st * i, ppp.y + Lpril / 2, ppp.z + Z / 2 - f);
                    cylinder.transform.localScale = new Vector3(dmin / 1000, Y / Optimizer + Lpril / 2, dmin / 1000);            // Размер
                    cylinder.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);      // Поворот
                    cylinder.GetComponent<Renderer>().material = RebarMat;               // Материал
                    cylinder.GetComponent<Renderer>().material.color = GetRebarColor((int)dmin);
                    tmp.Add(cylinder);  // Добавление в список
                    cylinder.transform.SetParent(foundObject.transform);
                }
                // 4.
                GameObject cylinder11 = GameObject.CreatePrimitive(Primitive);   // Создание цилиндра
                cylinder11.name = ((int)dmin).ToString() + AppText.LabelStrings.wt() + Zn.ToString();
                cylinder11.transform.position = new Vector3(ppp.x + X / 2 - ZahitHoriz, ppp.y + Lpril / 2, ppp.z + Z / 2 - f);
                cylinder11.transform.localScale = new Vector3(dmin / 1000, Y / Optimizer + Lpril / 2, dmin / 1000);            // Размер
                cylinder11.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);      // Поворот
                cylinder11.GetComponent<Renderer>().material = RebarMat;               // Материал
                cylinder11.GetComponent<Renderer>().material.color = GetRebarColor((int)dmin);
                tmp.Add(cylinder11);  // Добавление в список
                cylinder11.transform.SetParent(foundObject.transform);


                // The horizontal spacing is recomputed as Y divided by the truncated count, so the
                // bars spread evenly over the height. For example, Y = 3.1 gives n2 = 15 and stY ≈
                // 0.2067 m.
                stY = Y / n2;
                float fY = float.Parse(CoverInputField.text) / 1000f;
                float fZ = float.Parse(CoverInputField.text) / 1000f;
                float dVN = dHoriz;

                // Горизонтальные стержни 
                for (int i = 0; i < n2; i++)
                {
                    GameObject cylinder = GameObject.CreatePrimitive(Primitive);   // Создание цилиндра
                    cylinder.name = ((int)dVN).ToString() + AppText.LabelStrings.wt() + X.ToString();

                    // The primitive has no parent yet, so localPosition is a world position here.
                    // The Z offset of one horizontal diameter moves these bars from the vertical
                    // bars' plane toward the +Z face.
                    cylinder.transform.localPosition = new Vector3(ppp.x, ppp.y - Y / 2 + fY + stY * i, ppp.z + Z / 2 - fZ + dVN / 1000);
                    // A 90° turn about Z lays the primitive along X. Its length X/Optimizer
                    // therefore spans the full wall length.
                    cylinder.transform.localScale = new Vector3(dVN / 1000, X / (Optimizer), dVN / 1000);            // Размер
                    cylinder.transform.localRotation = Quaternion.Euler(0f, 0f, 90f);        // Поворот
                    cylinder.GetComponent<Renderer>().material = RebarMat;                 // Материал
                    cylinder.GetComponent<Renderer>().material.color = GetRebarColor((int)dVN);

                    tmp.Add(cylinder);
                    cylinder.transform.SetParent(foundObject.transform);
                }
                GameObject cylinder111 = GameObject.CreatePrimitive(Primitive);   // Создание цилиндра
                cylinder111.name = ((int)dVN).ToString() + AppText.LabelStrings.wt() + X.ToString(); ;

                // This extra bar closes the top at Y/2 − cover. The loop's last bar stops one step
                // below it.
                cylinder111.transform.localPosition = new Vector3(ppp.x, ppp.y + Y / 2 - fY, ppp.z + Z / 2 - fZ + dVN / 1000);
                cylinder111.transform.localScale = new Vector3(dVN / 1000, X / (Optimizer), dVN / 1000);            // Размер
                cylinder111.transform.localRotation = Quaternion.Euler(0f, 0f, 90f);        // Поворот
                cylinder111.GetComponent<Renderer>().material = RebarMat;                 // Материал
                cylinder111.GetComponent<Renderer>().material.color = GetRebarColor((int)dVN);

                tmp.Add(cylinder111);
                cylinder111.transform.SetParent(foundObject.transform);

                // горизонт стержни вторая группа
                for (int i = 0; i < n2; i++)
                {
                    GameObject cylinder = GameObject.CreatePrimitive(Primitive);   // Создание цилиндра
                    cylinder.name = ((int)dVN).ToString() + AppText.LabelStrings.wt() + X.ToString();

                    // The second horizontal group mirrors the first on the −Z face, offset one
                    // diameter toward that face.
                    cylinder.transform.localPosition = new Vector3(ppp.x, ppp.y - Y / 2 + fY + stY * i, ppp.z - Z / 2 + fZ - dVN / 1000);
                    cylinder.transform.localScale = new Vector3(dVN / 1000, X / (Optimizer), dVN / 1000);            // Размер
                    cylinder.transform.localRotation = Quaternion.Euler(0f, 0f, 90f);        // Поворот
                    cylinder.GetComponent<Renderer>().material = RebarMat;                 // Материал
                    cylinder.GetComponent<Renderer>().material.color = GetRebarColor((int)dVN);

                    tmp.Add(cylinder);
                    cylinder.transform.SetParent(foundObject.transform);
                }
                GameObject cylinder1111 = GameObject.CreatePrimitive(Primitive);   // Создание цилиндра
                cylinder1111.name = ((int)dVN).ToString() + AppText.LabelStrings.wt() + X.ToString(); ;

                cylinder1111.transform.localPosition = new Vector3(ppp.x, ppp.y + Y / 2 - fY, ppp.z - Z / 2 + fZ - dVN / 1000);
                cylinder1111.transform.localScale = new Vector3(dVN / 1000, X / (Optimizer), dVN / 1000);            // Размер
                cylinder1111.transform.localRotation = Quaternion.Euler(0f, 0f, 90f);        // Поворот
                cylinder1111.GetComponent<Renderer>().material = RebarMat;                 // Материал
                cylinder1111.GetComponent<Renderer>().material.color = GetRebarColor((int)dVN);

                tmp.Add(cylinder1111);
                cylinder1111.transform.SetParent(foundObject.transform);

                // Lengths in the name are vertical Zn × (n1 + 1) bars × 2 faces and horizontal X ×
                // (n2 + 1) × 2 faces, as built above, with diameters in metres. The merged object
                // carries this as its name.
                string limits = (dmin / 1000).ToString() + AppText.LabelStrings.wt() + (Zn * (n1 + 1) * 2).ToString() + AppText.LabelStrings.cfh() + (dVN / 1000).ToString() + AppText.LabelStrings.wt() + (X * (n2 + 1) * 2).ToString();

                // Объединяем цилиндры

                CombineInstance[] combine = new CombineInstance[tmp.Count];
                List<Color> cols = new List<Color>();
                cols.Add(new Color(0.3f, 0.3f, 0.9f));
                cols.Add(new Color(1f, 0.0f, 0.0f));

                for (int i = 0; i < tmp.Count; i++)
                {
                    MeshFilter meshFilter = tmp[i].GetComponent<MeshFilter>();
                    Matrix4x4 matrix = tmp[i].transform.localToWorldMatrix;
                    // Every vertex gets the bar's material colour. Once the bars are merged under
                    // one RebarMat material, the per-diameter colours survive only as vertex
                    // colours.
                    Color[] kol = new Color[meshFilter.mesh.vertices.Length];
                    for (int j = 0; j < meshFilter.mesh.vertices.Length; j++)
                    {
                        kol[j] = tmp[i].GetComponent<Renderer>().material.color;
                    }
                    // Reading MeshFilter.mesh gives each primitive its own mesh instance. Setting
                    // colors on it therefore does not alter Unity's shared primitive mesh.
                    combine[i].mesh = meshFilter.mesh;
                    combine[i].transform = meshFilter.transform.localToWorldMatrix;
                    combine[i].mesh.colors = kol;
                }
                // Создаем новый объект с объединенным мешем
                GameObject combine1 = new GameObject(limits); // Создаем новый объект с объединенным мешем
                bool isFlagsExc = combine1.isStatic;
                MeshRenderer meshRendererCombine = combine1.AddComponent<MeshRenderer>();
                meshRendererCombine.material = RebarMat;
                Renderer rendererCombine = combine1.GetComponent<Renderer>();
                MeshFilter meshFilterCombine = combine1.AddComponent(typeof(MeshFilter)) as MeshFilter;
                meshFilterCombine.mesh = new Mesh();
                // 32-bit indices let the merged cage exceed the 65535-vertex limit of 16-bit index
                // buffers. Many bars can easily reach that limit.
                meshFilterCombine.mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
                // CombineMeshes bakes each entry's world matrix into the vertices. The merged mesh
                // is therefore in world space for the wall's zeroed rotation.
                meshFilterCombine.mesh.CombineMeshes(combine);
                combine1.layer = 18;
                // The BoxCollider is added after the mesh is assigned, so it sizes itself to the
                // combined geometry. The object is also placed on layer 18.
                combine1.AddComponent<BoxCollider>();
                // SetParent keeps the child's world pose. Restoring the wall's rotation on the
                // next step then turns the cage together with the wall.
                combine1.transform.SetParent(foundObject.transform);

                foundObject.transform.localRotation = rotCache;
                foreach (GameObject cylender in tmp)
                {
                    // Destroy is deferred to the end of the frame. The temporary primitives exist
                    // only to feed CombineMeshes and are removed here.
                    Destroy(cylender);
                }

            }
        }

    }
    /// <summary>
    /// This is the bounds-based variant of the cage builder, used by both rebuild methods. Bars are
    /// created through CreateRebarBar into context.tmp and handed to wallMeshCombiner at the end.
    /// </summary>
    void BuildWallRebarGrid(GameObject wall)
    {
        // The context is passed by ref to CreateRebarBar, so whatever it changes (including the
        // bar list) is still visible when the merge runs.
        WallBuildContext context = default;
        context.Owner = this;
        context.wall = wall;
        Quaternion rc = wall.transform.localRotation;
        // Renderer.bounds is a world-space axis-aligned box. Zeroing the rotation first makes its
        // size match the wall's own X, Y and Z extents.
        wall.transform.localRotation = Quaternion.identity;

        Renderer rend = wall.GetComponent<Renderer>();
        if (rend == null) { Debug.LogWarning(AppText.LabelStrings.kbn()); return; }

        Bounds wb = rend.bounds;
        Vector3 c = wb.center;
        Vector3 scl = wb.size;

        // The cover is clamped to at least 1 mm before the conversion to metres, so an empty or
        // zero field still yields 0.001 m.
        float cover = Mathf.Max(1f, ParseFloatOrDefault(wallZahitniy.text)) / 1000f;
        int vDmin = int.Parse(wallDminVert.options[wallDminVert.value].text);
        int hDmin = int.Parse(wallDminHor.options[wallDminHor.value].text);

        float dihKN = 0f;
        // If the wall has no child, or the child name has fewer than 13 tokens, dihKN stays 0. A
        // failed TryParse also leaves it 0.
        if (wall.transform.childCount > 0)
        {
            string nm = wall.transform.GetChild(0).name;
            var tk = nm.Split(';');
            if (tk.Length >= 13) float.TryParse(tk[12], out dihKN);
        }

        float h = GetMaterialModulus();
        float ro = GetBetonStrength();
        float S = scl.x * scl.z;
        // This is the same expression as in GenerateRebarCages, except that dihKN has no 1.3
        // factor.
        float M0 = 10000f * (Mathf.Abs(dihKN) * 0.85f - S * ro) / h;
        // When M0 is negative, the dropdown minimum is used. Otherwise the diameter for area
        // M0/length/2 is used, raised to that minimum if smaller.
        float dVert = (M0 >= 0f) ? Mathf.Max(GetBarDiameterForArea(M0 / scl.x / 2f), vDmin) : vDmin;

        // Unlike GenerateRebarCages, the counts are at least 1 even for walls shorter than 0.2 m.
        // The spacing stays fixed at 0.2 m in both directions.
        int nX = Mathf.Max(1, Mathf.FloorToInt(scl.x / 0.2f)),
            nZ = Mathf.Max(1, Mathf.FloorToInt(scl.y / 0.2f));
        context.prim = wallArmOptim.isOn ? PrimitiveType.Cube : PrimitiveType.Cylinder;
        int opt = wallArmOptim.isOn ? 1 : 2;
        // vyl is 40 diameters times 1.2 for the chosen vertical diameter. The bar is lifted by
        // half of it and its length extended by half of it.
        float vyl = dVert / 1000f * 40f * 1.2f;
        context.tmp = new List<GameObject>();

        Quaternion noR = Quaternion.identity,
                   rZ90 = Quaternion.Euler(0, 0, 90);
        Vector3 half = scl * 0.5f, center = c;

        // Each pass places one vertical bar on the −Z face and one on the +Z face at the same X.
        // The right-edge pair is added after the loop.
        for (int i = 0; i < nX; i++)
        {
            float lx = -half.x + cover + i * 0.2f;

            CreateRebarBar(dVert,
                    scl.y / opt + vyl * 0.5f,
                    center + Vector3.right * lx + Vector3.up * (vyl * 0.5f) + Vector3.forward * (-half.z + cover),
                    noR, ref context);              // ←  ПЕРЕДАЁМ

            CreateRebarBar(dVert,
                    scl.y / opt + vyl * 0.5f,
                    center + Vector3.right * lx + Vector3.up * (vyl * 0.5f) + Vector3.forward * (half.z - cover),
                    noR, ref context);              // ←  ПЕРЕДАЁМ
        }

        // — правый и левый столбик
        CreateRebarBar(dVert,
                scl.y / opt + vyl * 0.5f,
                center + Vector3.right * (half.x - cover) + Vector3.up * (vyl * 0.5f) + Vector3.forward * (-half.z + cover),
                noR, ref context);
        CreateRebarBar(dVert,
                scl.y / opt + vyl * 0.5f,
                center + Vector3.right * (half.x - cover) + Vector3.up * (vyl * 0.5f) + Vector3.forward * (half.z - cover),
                noR, ref context);

        // ----------- поперечные ---------------------------------------
        for (int j = 0; j < nZ; j++)
        {
            // Horizontal bars start at the bottom plus cover and step 0.2 m. Their diameter is the
            // dropdown value hDmin, with no load-based sizing.
            float ly = -half.y + cover + j * 0.2f;

            // The offset of one horizontal diameter moves each horizontal bar outward from its
            // face's vertical bars.
            CreateRebarBar(hDmin,
                    scl.x / opt,
                    center + Vector3.up * ly + Vector3.forward * (half.z - cover + hDmin / 1000f),
                    rZ90, ref context);             // ←  ПЕРЕДАЁМ

            CreateRebarBar(hDmin,
                    scl.x / opt,
                    center + Vector3.up * ly + Vector3.forward * (-half.z + cover - hDmin / 1000f),
                    rZ90, ref context);             // ←  ПЕРЕДАЁМ
        }

        // — верх / низ
        CreateRebarBar(hDmin,
                scl.x / opt,
                center + Vector3.up * (half.y - cover) + Vector3.forward * (half.z - cover + hDmin / 1000f),
                rZ90, ref context);
        CreateRebarBar(hDmin,
                scl.x / opt,
                center + Vector3.up * (half.y - cover) + Vector3.forward * (-half.z + cover - hDmin / 1000f),
                rZ90, ref context);

        // --- 2.6. Завершающие операции ------------------------
        context.wall.transform.localRotation = rc;
        // The wall's rotation is already restored when the merge runs. The merger receives the
        // bars, the wall position and the wall itself.
        this.wallMeshCombiner.MergeWallMeshes(context.tmp, context.wall.transform.position, context.wall);
    }

    /// <summary>
    /// The max &gt; 0 guard avoids dividing by zero. With cur = 3 and max = 12 the slider field
    /// receives 0.25.
    /// </summary>
    void UpdateProgress(int cur, int max)
    {
        if (this.loadProgressSlider != null && max > 0)
        {
            // Вычисляем нормализованное значение для слайдера
            float normValue = (float)cur / max;

            this.loadProgressSlider.v2 = normValue;
        }
    }

    /// <summary>
    /// Takes two moment arrays of equal length, one entry per element. It runs one compute kernel
    /// over them and returns five jagged arrays decoded from the GPU results. The kernel, buffer
    /// and parameter names all come from AppText strings.
    /// </summary>
    public (double[][] x, double[][] xi, double[][] eta, double[][] As, double[][] Crack)
        ComputeSteelAreas(double[][] mxx,
            double[][] myy,
            float Ec, float Es, float nu,
            float h, float derSpace, float cht, float dRebar, float Ore,
            float FctmArmJ, float Ec28, float vtr,
            float FctkOore, float sBetw, float rBetw,
            float extraParam1, float extraParam2)
    {
        // Null arrays, or arrays of different lengths, are rejected before any GPU buffer is
        // allocated.
        if (mxx == null || myy == null || mxx.Length != myy.Length)
            throw new System.ArgumentException(AppText.LabelStrings.kbo());

        int count = mxx.Length;
        ComputeBuffer mxxBuffer = CreateMomentBuffer(mxx);
        ComputeBuffer myyBuffer = CreateMomentBuffer(myy);
        // Each output buffer holds count entries of three floats. That stride must match the
        // ResultData and CrackData layouts read back below.
        ComputeBuffer xBuf = new ComputeBuffer(count, sizeof(float) * 3);
        ComputeBuffer xiBuf = new ComputeBuffer(count, sizeof(float) * 3);
        ComputeBuffer etaBuf = new ComputeBuffer(count, sizeof(float) * 3);
        ComputeBuffer asBuf = new ComputeBuffer(count, sizeof(float) * 3);
        ComputeBuffer CrackBuf = new ComputeBuffer(count, sizeof(float) * 3);
        int kernel = momentToAsComputeShader.FindKernel(AppText.LabelStrings.biq());
        momentToAsComputeShader.SetBuffer(kernel, AppText.LabelStrings.kbp(), mxxBuffer);
        momentToAsComputeShader.SetBuffer(kernel, AppText.LabelStrings.kbq(), myyBuffer);
        momentToAsComputeShader.SetBuffer(kernel, AppText.LabelStrings.kbr(), xBuf);
        momentToAsComputeShader.SetBuffer(kernel, AppText.LabelStrings.kbs(), xiBuf);
        momentToAsComputeShader.SetBuffer(kernel, AppText.LabelStrings.kbt(), etaBuf);
        momentToAsComputeShader.SetBuffer(kernel, AppText.LabelStrings.kbu(), asBuf);
        momentToAsComputeShader.SetBuffer(kernel, AppText.LabelStrings.kbv(), CrackBuf);
        momentToAsComputeShader.SetFloat(AppText.LabelStrings.kbw(), Ec);
        momentToAsComputeShader.SetFloat(AppText.LabelStrings.kbx(), Es);
        momentToAsComputeShader.SetFloat(AppText.LabelStrings.kby(), nu);
        momentToAsComputeShader.SetFloat(AppText.LabelStrings.kbz(), h);
        momentToAsComputeShader.SetFloat(AppText.LabelStrings.kca(), derSpace);
        momentToAsComputeShader.SetFloat(AppText.LabelStrings.kcb(), cht);
        momentToAsComputeShader.SetFloat(AppText.LabelStrings.kcc(), dRebar);
        momentToAsComputeShader.SetFloat(AppText.LabelStrings.kcd(), Ore);
        momentToAsComputeShader.SetFloat(AppText.LabelStrings.kce(), FctmArmJ);
        momentToAsComputeShader.SetFloat(AppText.LabelStrings.kcf(), Ec28);
        momentToAsComputeShader.SetFloat(AppText.LabelStrings.kcg(), vtr);
        momentToAsComputeShader.SetFloat(AppText.LabelStrings.kch(), FctkOore);
        momentToAsComputeShader.SetFloat(AppText.LabelStrings.kci(), sBetw);
        momentToAsComputeShader.SetFloat(AppText.LabelStrings.kcj(), rBetw);
        momentToAsComputeShader.SetFloat(AppText.LabelStrings.kck(), extraParam1);
        momentToAsComputeShader.SetFloat(AppText.LabelStrings.kcl(), extraParam2);
        // The dispatch size is rounded up. For example, 1000 elements with a group size of 64 give
        // 16 groups, which is 1024 threads.
        momentToAsComputeShader.GetKernelThreadGroupSizes(kernel, out uint threadGroupSize, out _, out _);
        int dispatchX = Mathf.CeilToInt(count / (float)threadGroupSize);
        momentToAsComputeShader.Dispatch(kernel, dispatchX, 1, 1);
        ResultData[] xArray = new ResultData[count];
        ResultData[] xiArray = new ResultData[count];
        ResultData[] etaArray = new ResultData[count];
        ResultData[] asArray = new ResultData[count];
        CrackData[] CrackArray = new CrackData[count];
        // GetData is a synchronous readback and waits until the GPU dispatch has finished.
        xBuf.GetData(xArray);
        xiBuf.GetData(xiArray);
        etaBuf.GetData(etaArray);
        asBuf.GetData(asArray);
        CrackBuf.GetData(CrackArray);
        // All seven buffers are released once their data is in managed arrays. Each call allocates
        // fresh buffers, so nothing is kept between calls.
        mxxBuffer.Release();
        myyBuffer.Release();
        xBuf.Release();
        xiBuf.Release();
        etaBuf.Release();
        asBuf.Release();
        CrackBuf.Release();
        // ConvertResultsToArray turns the four result buffers into jagged double arrays.
        // ToMaskMatrix does the same for the crack data.
        double[][] xUnserialized = ConvertResultsToArray(xArray);
        double[][] xiUnserialized = ConvertResultsToArray(xiArray);
        double[][] etaUnserialized = ConvertResultsToArray(etaArray);
        double[][] asUnserialized = ConvertResultsToArray(asArray);
        double[][] CrackWres = ToMaskMatrix(CrackArray);
        return (xUnserialized, xiUnserialized, etaUnserialized, asUnserialized, CrackWres);
    }

    /// <summary>
    /// Selects active objects whose name starts with uk() and whose tag matches cea(). It rebuilds
    /// each one with BuildWallRebarGrid and logs the count before and after.
    /// </summary>
    public void RebuildAllWallRebar()
    {
        UnityEngine.Debug.Log(AppText.LabelStrings.kcm());
        GameObject[] allObjects = FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
        GameObject[] walls = allObjects.Where(go => go.name.StartsWith(AppText.LabelStrings.uk()) && go.CompareTag(AppText.LabelStrings.cea())).ToArray();
        Debug.Log(string.Format(AppText.LabelStrings.kcn(), (object)walls.Length));
        foreach (var wall in walls)
        {
            BuildWallRebarGrid(wall);
        }
        UnityEngine.Debug.Log(AppText.LabelStrings.kco());
    }
    /// <summary>
    /// The body is the same as RebuildAllWallRebar. Only the three logged strings differ.
    /// </summary>
    public void RebuildAllWallRebarVariant()
    {
        UnityEngine.Debug.Log(AppText.LabelStrings.kcp());
        GameObject[] allObjects = FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
        GameObject[] walls = allObjects.Where(go => go.name.StartsWith(AppText.LabelStrings.uk()) && go.CompareTag(AppText.LabelStrings.cea())).ToArray();
        Debug.Log(string.Format(AppText.LabelStrings.kcq(), (object)walls.Length));
        foreach (var wall in walls)
        {
            BuildWallRebarGrid(wall);
        }
        UnityEngine.Debug.Log(AppText.LabelStrings.kcr());
    }

    List<float> ParseLengthInput()
    {
        List<float> result = new List<float>();

        // если строка пустая – возвращаем пустой список
        if (InputLength == null || string.IsNullOrWhiteSpace(InputLength.text))
            return result;

        // делим по ЛЮБОМУ разделителю
        foreach (string tok in InputLength.text.Split(new char[] { ',', ';', ' ', '\n', '\r', '\t' },
                                                           System.StringSplitOptions.RemoveEmptyEntries))
        {
            // A comma is a separator, so a token never contains one. For example, "12,5" becomes
            // 12 and 5 rather than 12.5.
            string s = tok.Trim();

            // пробуем InvariantCulture, потом заданную культуру
            if (float.TryParse(s,
                               System.Globalization.NumberStyles.Float,
                               System.Globalization.CultureInfo.InvariantCulture,
                               out float val) ||
                float.TryParse(s,
                               System.Globalization.NumberStyles.Float,
                               System.Globalization.CultureInfo.GetCultureInfo(AppText.LabelStrings.cei()),
                               out val))
            {
                // Zero, negative and unparsable tokens are dropped. For example, "500; 250 500 -3"
                // gives 0.25 and 0.5, because duplicates are removed and the list is sorted
                // ascending on return.
                if (val > 0f)
                    result.Add(val / 1000f);              // мм → м
            }
        }

        // убираем дубликаты и сортируем
        return result.Distinct().OrderBy(x => x).ToList();
    }
    /// <summary>
    /// The diameter is in millimetres. Each check is an exact match, so at most one listed size
    /// applies.
    /// </summary>
    public Color GetRebarColor(int diameter)  // Цвета арматуры
    {
        // Any unlisted diameter up to 40, such as 7 or 30, keeps this white default.
        Color color = new Color(1.0f, 1.0f, 1.0f);
        if (diameter == 6)
        {
            color = new Color(1.0f, 1.0f, 1.0f);  // White
        }
        if (diameter == 8)
        {
            color = new Color(0.49803922f, 0.49803922f, 0.49803922f);  // Grey
        }
        if (diameter == 10)
        {
            color = new Color(0.53333336f, 0.0f, 0.08235294f);  // Maroon
        }
        if (diameter == 12)
        {
            color = new Color(0.92941177f, 0.10980392f, 0.14117648f);  // Red
        }
        if (diameter == 14)
        {
            color = new Color(1.0f, 0.49803922f, 0.15294118f);  // Orange
        }
        if (diameter == 16)
        {
            color = new Color(1.0f, 0.9490196f, 0.0f);  // Yellow
        }
        if (diameter == 18)
        {
            color = new Color(0.13333334f, 0.69411767f, 0.29803923f);  // Green
        }
        if (diameter == 20)
        {
            color = new Color(0.0f, 0.63529414f, 0.9098039f);
        }
        if (diameter == 22)
        {
            color = new Color(0.24705882f, 0.28235295f, 0.8f);  // Blue
        }
        if (diameter == 25)
        {
            color = new Color(0.4392157f, 0.57254905f, 0.74509805f);  // Slate
        }
        if (diameter == 28)
        {
            color = new Color(0.6392157f, 0.28627452f, 0.6431373f);  // Purple
        }
        if (diameter == 32)
        {
            color = new Color(0.7254902f, 0.47843137f, 0.34117648f);  // Brown
        }
        if (diameter == 36)
        {
            color = new Color(0.78431374f, 0.7490196f, 0.90588236f);  // Lavender
        }
        if (diameter == 40)
        {
            color = new Color(1.0f, 0.68235296f, 0.7882353f);  // Pink
        }
        // Every diameter above 40 shares one colour.
        if (diameter > 40)
        {
            color = new Color(0.6f, 0.8509804f, 0.91764706f);
        }
        return color;
    }

    /// <summary>
    /// Runs the slab's zone analysis in a fixed order. Grid points are collected under the first
    /// pylon's parent, then pylons are created and counted into NumFEM, then zones are built and
    /// zone areas stored. Finally the pier and wall loads are labelled. The pilons list must be
    /// non-empty, and both dropdown captions must parse as numbers.
    /// </summary>
    public void RunFemAnalysis(GameObject slab, List<GameObject> pilons, float thickness, float levelY)
    {

        float g = float.Parse(FEMsize.options[FEMsize.value].text.Trim()) / (-7328f);
        // pilons[0].transform.parent must exist. Its GameObject is the root searched for grid
        // points.
        CollectGridPointsAtBottom((pilons[0].transform.parent).gameObject, g);
        CreateRotatedWallPylons(pilons, thickness);
        CreatePylonsAlongSpan(pilons, thickness);

        NumFEM.text = GridPoints.Count.ToString();
        float resolution = float.Parse(resCSM.options[resCSM.value].text.Trim());

        ZoneVoronoiVisualizer visualizer = new ZoneVoronoiVisualizer();

        // The visualizer receives the wall and pylon positions parsed from the slab, the stored
        // walls and pylons list, the dropdown resolution and a Y level derived from levelY and the
        // thickness.
        visualizer.ListPoint = ParseWallPilonPositions(slab);
        visualizer.ListWallsPilons = ListWallsPilons;

        visualizer.ResolutionScale = resolution;
        visualizer.PointYCoordinate = levelY + thickness / 7492f + (-1079f);
        visualizer.SCMshader = SCMshader;

        // RefreshZones must run before visPlane and the area lists are read, because they are
        // taken from the visualizer afterwards.
        visualizer.RefreshZones();
        visPlane = visualizer.visPlane;
        allZoneAreas = new List<float>();
        allZoneAreas = visualizer.AreasText;
        // Max and Min throw on an empty sequence, so a run that produces no zones stops here,
        // before any labels are updated.
        float maxArea = visualizer.allZoneAreas.Max();
        float minArea = visualizer.allZoneAreas.Min();

        // An empty object carries the area range in its name. It is parented under CsmDiagram
        // together with the visualization plane.
        GameObject rangeLabel = new GameObject(minArea.ToString() + AppText.LabelStrings.kcs() + maxArea.ToString());
        rangeLabel.transform.SetParent(CsmDiagram.transform);
        visualizer.visPlane.transform.SetParent(CsmDiagram.transform);
        visualizer.visPlane.transform.SetParent(CsmDiagram.transform);
        // Each label update is caught on its own. A failure in the pier pass is logged and does
        // not stop the wall pass.
        try
        {
            UpdatePierLabels(thickness);
        }
        catch
        {
            Debug.Log(AppText.LabelStrings.kct());
        }
        try
        {
            UpdateWallLabels(thickness);
        }
        catch
        {
            Debug.Log(AppText.LabelStrings.kcu());
        }

    }

    /// <summary>
    /// Computes each pier's load from its zone area plus its own weight and appends that load to
    /// its second child's name. allZoneAreas[i] must correspond to PilonObjects[i]. Each call also
    /// adds every pier to ListAllPilons.
    /// </summary>
    void UpdatePierLabels(float thickness)
    {
        float nTemporary = float.Parse(Nvremen.text.Trim());
        float nPermanent = float.Parse(Npost.text.Trim());
        float kTemporary = float.Parse(Kvremen.options[Kvremen.value].text.Trim());
        float kPermanent = float.Parse(Kpost.options[Kpost.value].text.Trim());
        // This is the load per unit area. For example, thickness 0.2 with temporary 150 and
        // permanent 300 gives (0.2 × 2500 × 1.1 + 150 + 300) / 1000 = 1.0.
        float areaLoad = (thickness * 1f * 1f * 2500 * 1.1f + nTemporary + nPermanent) / 1000;
        List<GameObject> listPilons = PilonObjects.AsEnumerable().Reverse().ToList();
        List<string> loadLabels = new List<string>();
        
        for (int i = 0; i < PilonObjects.Count; i++)
        {
            ListAllPilons.Add(PilonObjects[i]);
            // The second child's name must have at least 13 tokens. Indices 4 to 6 are dimensions
            // in millimetres, converted here to metres.
            List<string> parts = PilonObjects[i].transform.GetChild(1).name.Split(';').ToList();
            string first = parts[0];
            float h = float.Parse(parts[4].Trim()) / 1000;
            float w = float.Parse(parts[5].Trim()) / 1000;
            float d = float.Parse(parts[6].Trim()) / 1000;
            double v = h * w * d;
            // For example, area 10 with dimensions 3000 × 400 × 400 (v = 0.48) gives 1.0 × 10 +
            // 0.48 × 2.75 = 11.32. That is rounded to one decimal and negated to −11.3.
            double load = -1 * System.Math.Round(areaLoad * allZoneAreas[i] + v * 2.5 * 1.1f, 1);
            loadLabels.Add(load.ToString() + AppText.LabelStrings.wa());
            // Tokens 0 to 12 are rejoined with the ux() separator and the load is appended.
            // Anything after index 12 in the old name is replaced rather than kept.
            PilonObjects[i].transform.GetChild(1).name = parts[0] + AppText.LabelStrings.ux() + parts[1] + AppText.LabelStrings.ux() + parts[2] + AppText.LabelStrings.ux() + parts[3] + AppText.LabelStrings.ux() + parts[4] + AppText.LabelStrings.ux() + parts[5] + AppText.LabelStrings.ux() + parts[6] + AppText.LabelStrings.ux() + parts[7] + AppText.LabelStrings.ux() + parts[8] + AppText.LabelStrings.ux() + parts[9] + AppText.LabelStrings.ux() + parts[10] + AppText.LabelStrings.ux() + parts[11] + AppText.LabelStrings.ux() + parts[12] + AppText.LabelStrings.ux() + load.ToString();
        }

    }
    /// <summary>
    /// Reads an int array from a file under persistentDataPath and keeps its first element as
    /// SelectedModeIndex. FileMode.Open throws if the file does not exist.
    /// </summary>
    void Start()
    {
        // Чтение сиквенции 
        int[] values = new int[1];
        FileStream stream = new FileStream(Application.persistentDataPath + AppText.LabelStrings.jg(), FileMode.Open);
        var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
        formatter.Binder = new PrimitiveArrayOnlyBinder();
        // The cast requires the stored object to be an int array. values[0] then requires that
        // array to be non-empty.
        values = (int[])formatter.Deserialize(stream);
        stream.Close();
        SelectedModeIndex = values[0];
    }

    /// <summary>
    /// Assigned as the formatter's Binder. Every type lookup routed through it fails with a
    /// SerializationException naming the type.
    /// </summary>
    private sealed class PrimitiveArrayOnlyBinder : System.Runtime.Serialization.SerializationBinder
    {
        public override System.Type BindToType(string assemblyName, string typeName)
        {
            throw new System.Runtime.Serialization.SerializationException(typeName);
        }
    }

    // Основная функция обработки
    public void MergeWallGroups()
    {
        // Reads each wall's position and its token-12 value into records and groups the records by
        // tolerance. Each group is processed in parallel by SortAndAccumulateDescending, and every
        // record's Load is written back into token 12 of its wall's first child name.
        List<PilonRecord> records = new List<PilonRecord>();

        // 1. Сбор данных со стен
        for (int i = 0; i < ListAllWalls.Count; i++)
        {
            string[] data = ListAllWalls[i].transform.GetChild(0).name.Split(';');
            // Walls whose first child name has fewer than 13 tokens are left out of grouping and
            // write-back. A failed TryParse below stores a Load of 0.
            if (data.Length < 13) continue;

            float x = ListAllWalls[i].transform.position.x;
            // Height takes the world Y position and Depth takes the world Z position. The local
            // variable names y and z hold them the other way round.
            float y = ListAllWalls[i].transform.position.z;
            float z = ListAllWalls[i].transform.position.y;
            double.TryParse(data[12], out double value);

            records.Add(new PilonRecord
            {
                Index = i,
                Piece = ListAllWalls[i],
                Width = x,
                Height = z,
                Depth = y,
                Load = value
            });
        }

        // 2. Группируем стены по связности
        List<List<PilonRecord>> groups = GroupPilonsByTolerance(records, tolerance);

        // 4. Обрабатываем каждую группу параллельно
        Parallel.ForEach(groups, DelegateCache.Instance.SortAndAccumulateDescending);

        // 5. Запись результатов
        foreach (PilonRecord wall in records)
        {
            // This runs after Parallel.ForEach has returned. Load is read from each record at that
            // point and replaces token 12, and the name is rejoined with the ux() separator.
            List<string> data = wall.Piece.transform.GetChild(0).name.Split(';').ToList();
            if (data.Count <= 12) continue;

            double value = wall.Load;
            data[12] = value.ToString();
            string newName = string.Join(AppText.LabelStrings.ux(), data);
            wall.Piece.transform.GetChild(0).name = newName;
        }
    }
}
