/*
 * Moves the selected scene objects along one world axis using a three-arrow gizmo. Each frame
 * Update builds or removes the gizmo to match the selection and places it at the bottom centre of
 * the selection's combined renderer bounds. PressPress then turns hover, press and hold into a
 * drag once the button has been down over an arrow for holdThreshold seconds. During the drag only
 * a translucent box sized to the selection follows the cursor, snapped to moveSnap. On release the
 * real objects are shifted by the box's offset, and ProcessDroppedObjectC rewrites the
 * semicolon-separated records kept in child object names, filling kanb with objects to reselect
 * and pody with originals to destroy.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Random = UnityEngine.Random;

public class AxisTransformTool : MonoBehaviour
{
    /// <summary>
    /// Read by GetSelectedObjects; a null manager counts as an empty selection, which makes Update
    /// remove the gizmo.
    /// </summary>
    public SelectionManager2 selectionManager;

    /// <summary>
    /// Grid step in world units that SnapPosition applies to all three coordinates of the dragged
    /// box; zero or less turns snapping off.
    /// </summary>
    public float moveSnap = 0.01f;
    /// <summary>
    /// Seconds the left button must stay down over an arrow before a drag starts; a shorter press
    /// only highlights.
    /// </summary>
    public float holdThreshold = 0.2f;

    public GameObject axisPrefab;

    [Tooltip("Прозрачность упрощённой модели (куба).")]
    public float simplifiedModelAlpha = 0.3f;
    [Tooltip("Минимальная дистанция, на которой стрелки не уменьшаются.")]
    public float minScaleDistance = 1f;
    [Tooltip("Максимальная дистанция, на которой стрелки не увеличиваются.")]
    public float maxScaleDistance = 20f;
    [Tooltip("Базовый множитель размера стрелок (чем больше, тем крупнее оси).")]
    public float arrowSize = 0.1f;

    [Tooltip("Укажите слой для осей, чтобы игнорировать другие объекты.")]
    public LayerMask axesLayerMask;

    public OpenSave SaveSystem;

    private GameObject axisInstance;
    private GameObject xAxis;
    private GameObject yAxis;
    private GameObject zAxis;
    private GameObject simplifiedModel;
    /// <summary>
    /// Receives the reselection after a drop through ClearSelection and AddObjectToSelection, while
    /// the objects being moved are read through selectionManager.
    /// </summary>
    public SelectionManager2 Selection;

    private Color redColor = Color.red;
    private Color greenColor = Color.green;
    private Color blueColor = Color.blue;

    private Color highlightRed = new Color(1f, 0.4f, 0.4f);
    private Color highlightGreen = new Color(0.4f, 1f, 0.4f);
    private Color highlightBlue = new Color(0.4f, 0.4f, 1f);

    /// <summary>
    /// Objects to reselect after a drop, filled by ProcessDroppedObjectC; PressPress clears it at
    /// the end of every call, so entries live within one frame.
    /// </summary>
    List<GameObject> kanb = new List<GameObject>();
    /// <summary>
    /// Originals that ProcessDroppedObjectC replaced with a rebuilt object; PressPress calls
    /// Destroy on each entry at the end of every call.
    /// </summary>
    List<GameObject> pody = new List<GameObject>();
    bool dragging = false;
    /// <summary>
    /// Seconds the left button has been down, reset on press and on release.
    /// </summary>
    float pressTimer = 0f;
    /// <summary>
    /// True while the cursor ray hits one of the arrows and no drag is running.
    /// </summary>
    bool isHeld = false;
    Transform hoveredAxis = null;
    /// <summary>
    /// Cursor point on the drag plane when the drag started; UpdateDragging measures movement from
    /// it.
    /// </summary>
    Vector3 initialAxisWorldPos;
    /// <summary>
    /// Box centre when the drag began; the drop offset is the box's final position minus this.
    /// </summary>
    Vector3 originalSimplifiedModelPos;
    Camera cam;

    /// <summary>
    /// A missing manager yields a fresh empty list, so callers never get null from here.
    /// </summary>
    List<GameObject> GetSelectedObjects() =>
        selectionManager != null ? selectionManager.ChoiseObject : new List<GameObject>();

    /// <summary>
    /// The object's name prefix picks one of four record layouts, each read from a child's name
    /// split on ';' and trimmed, with lengths stored multiplied by 1000. The caller has already
    /// moved the transform by delta. Each branch swallows every exception, so a malformed record
    /// leaves the object out of kanb and it is not reselected after the drop.
    /// </summary>
    public void ProcessDroppedObjectC(GameObject objInstance, Vector3 oldPos, Vector3 delta)
    {
        if (objInstance.name.StartsWith(AppText.LabelStrings.ui()))
        {
            // The new name is the pylon prefix, the weekday name and an integer from 1 to 9998, so
            // repeated names are possible. The rename happens before the try block, so it stays
            // even if parsing the record fails.
            objInstance.name = AppText.LabelStrings.ui() + System.DateTime.Now.ToString("dddd") + Random.Range(1, 9999).ToString();
            try
            {
                // Child 1 holds the record. Fields 1 to 3 are replaced below by the current
                // transform position, so delta is not added here; the others are divided and
                // multiplied back, e.g. "250" becomes 0.25 and then 250.
                List<string> data = objInstance.transform.GetChild(1).gameObject.name.Split(';').Select(s => s.Trim()).ToList();
                string name = objInstance.name;
                objInstance.transform.GetChild(0).gameObject.GetComponent<MeshRenderer>().material = SaveSystem.CombineMat;

                float sizeX = float.Parse(data[1]) / 1000;
                float sizeY = float.Parse(data[2]) / 1000;
                float sizeZ = float.Parse(data[3]) / 1000;
                float sizeW = float.Parse(data[4]) / 1000;
                float sizeR = float.Parse(data[5]) / 1000;
                float sizeH = float.Parse(data[6]) / 1000;
                float sizeT = float.Parse(data[7]) / 1000;
                float sizeS = float.Parse(data[8]);
                float sizeN = float.Parse(data[9]);
                float sizeF = float.Parse(data[10]) / 1000;
                float sizeQ = float.Parse(data[11]) / 1000;
                float sizeY2 = float.Parse(data[12]) / 1000;
                float sizeS2 = float.Parse(data[13]);
                GameObject buho = objInstance.transform.GetChild(1).gameObject;
                // Position is written as x, z, y in that order, each rounded to whole thousandths:
                // x 1.2346 gives 1235. Size fields go back unrounded, and field 0 becomes the new
                // name.
                buho.name = name + ";" + Math.Round(objInstance.transform.position.x * 1000).ToString().Trim() + ";" + Math.Round(objInstance.transform.position.z * 1000).ToString().Trim() + ";" + Math.Round(objInstance.transform.position.y * 1000).ToString().Trim() + ";" + (sizeW * 1000).ToString().Trim() + ";" + (sizeR * 1000).ToString().Trim() + ";" + (sizeH * 1000).ToString().Trim() + ";" + (sizeT * 1000).ToString().Trim() + ";" + sizeS.ToString().Trim() + ";" + sizeN.ToString().Trim() + ";" + (sizeF * 1000).ToString().Trim() + ";" + (sizeQ * 1000).ToString().Trim() + ";" + (sizeY2 * 1000).ToString().Trim() + ";" + sizeS2.ToString().Trim();
                // Reached only when every parse succeeded.
                kanb.Add(objInstance);
            }
            catch { }
        }
        if (objInstance.name.StartsWith(AppText.LabelStrings.th()))
        {
            // objInstance keeps its name here; the fresh name goes to the object that MakeFloat
            // builds.
            string name = AppText.LabelStrings.th() + System.DateTime.Now.ToString("dddd") + Random.Range(1, 9999).ToString();
            try
            {
                Vector3 pos = delta;
                List<string> data = objInstance.transform.GetChild(0).gameObject.name.Split(';').Select(s => s.Trim()).ToList();
                // Height gets delta.y and each point gets delta.x and delta.z, matching the offset
                // the caller applied to the transform.
                float i = float.Parse(data[1]) / 1000 + pos.y;
                float distance = float.Parse(data[2]) / 1000;
                List<GameObject> pointObjects = new List<GameObject>();
                int index = 3;
                // Reads x,z pairs from field 3 on; stopping before Count - 1 keeps index + 1 in
                // range and skips the empty field a trailing ';' leaves.
                // "n;h;d;1000;2000;3000;4000;" splits into 8 fields, giving pairs at 3 and 5 and
                // stopping at 7.
                while (index < data.Count - 1)
                {
                    float px = float.Parse(data[index]) / 1000 + pos.x;
                    float pz = float.Parse(data[index + 1]) / 1000 + pos.z;
                    index += 2;

                    // The spheres only carry positions for MakeFloat and the loop below; Unity's
                    // Destroy takes effect after the current update, so their transforms are still
                    // readable in this call.
                    GameObject pointObj = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                    pointObj.transform.position = new Vector3(px, i, pz);
                    Destroy(pointObj);
                    pointObjects.Add(pointObj);
                }

                GameObject flat = SaveSystem.MakeFloat(pointObjects, distance, name);
                string lilie = "";
                // Same layout as the record read: name, height, distance, then x;z per point with
                // a trailing ';', all rounded to thousandths.
                lilie = name + ";" + Math.Round(i * 1000).ToString().Trim() + ";" + Math.Round(distance * 1000).ToString().Trim() + ";";
                for (int k = 0; k < pointObjects.Count; k++)
                {
                    lilie += Math.Round(pointObjects[k].transform.position.x * 1000).ToString().Trim() + ";" + Math.Round(pointObjects[k].transform.position.z * 1000).ToString().Trim() + ";";
                }

                // The record is kept as the name of an empty child of the new object; the new
                // object is queued for reselection and the original for destruction.
                GameObject Holar = new GameObject();
                Holar.name = lilie;
                Holar.transform.parent = flat.transform;
                kanb.Add(flat);
                pody.Add(objInstance);
            }
            catch { }
        }
        if (objInstance.name.StartsWith(AppText.LabelStrings.uk()))
        {
            string name = AppText.LabelStrings.uk() + System.DateTime.Now.ToString("dddd") + Random.Range(1, 9999).ToString();
            try
            {
                objInstance.name = name;
                // Fields 1 and 2 are heights; fields 4 to 7 are two x/z points that receive the
                // drag offset.
                List<string> data = objInstance.transform.GetChild(0).gameObject.name.Split(';').Select(s => s.Trim()).ToList();
                objInstance.GetComponent<MeshRenderer>().material = SaveSystem.WallMat;
                float h = float.Parse(data[1]) / 1000 + delta.y;
                float hWall = float.Parse(data[2]) / 1000;
                float thick = float.Parse(data[3]) / 1000;
                float x1 = float.Parse(data[4]) / 1000 + delta.x;
                float z1 = float.Parse(data[5]) / 1000 + delta.z;
                float x2 = float.Parse(data[6]) / 1000 + delta.x;
                float z2 = float.Parse(data[7]) / 1000 + delta.z;
                GameObject buho = objInstance.transform.GetChild(0).gameObject;
                // Fields 3 and 8 to 12 are copied as text. Heights are rounded while the four
                // coordinates are not: data[4] "1500" with delta.x 0.25 gives 1.75, written as
                // 1750.
                buho.name = name + ";" + Math.Round(h * 1000).ToString().Trim() + ";" + Math.Round(hWall * 1000).ToString().Trim() + ";" + data[3] + ";" + (x1 * 1000).ToString().Trim() + ";" + (z1 * 1000).ToString().Trim() + ";" + (x2 * 1000).ToString().Trim() + ";" + (z2 * 1000).ToString().Trim() + ";" + data[8] + ";" + data[9] + ";" + data[10] + ";" + data[11] + ";" + data[12];
                kanb.Add(objInstance);
            }
            catch { }
        }
        // Same record handling as the previous branch, with WallArchMat as material.
        if (objInstance.name.StartsWith("WallArchitec"))
        {
            string name = "WallArchitec" + System.DateTime.Now.ToString("dddd") + Random.Range(1, 9999).ToString();
            try
            {
                objInstance.name = name;
                List<string> data = objInstance.transform.GetChild(0).gameObject.name.Split(';').Select(s => s.Trim()).ToList();
                objInstance.GetComponent<MeshRenderer>().material = SaveSystem.WallArchMat;
                float h = float.Parse(data[1]) / 1000 + delta.y;
                float hWall = float.Parse(data[2]) / 1000;
                float thick = float.Parse(data[3]) / 1000;
                float x1 = float.Parse(data[4]) / 1000 + delta.x;
                float z1 = float.Parse(data[5]) / 1000 + delta.z;
                float x2 = float.Parse(data[6]) / 1000 + delta.x;
                float z2 = float.Parse(data[7]) / 1000 + delta.z;
                GameObject buho = objInstance.transform.GetChild(0).gameObject;
                buho.name = name + ";" + Math.Round(h * 1000).ToString().Trim() + ";" + Math.Round(hWall * 1000).ToString().Trim() + ";" + data[3] + ";" + (x1 * 1000).ToString().Trim() + ";" + (z1 * 1000).ToString().Trim() + ";" + (x2 * 1000).ToString().Trim() + ";" + (z2 * 1000).ToString().Trim() + ";" + data[8] + ";" + data[9] + ";" + data[10] + ";" + data[11] + ";" + data[12];
                kanb.Add(objInstance);
            }
            catch { }
        }
    }

    /// <summary>
    /// The widget must exist and be placed before PressPress raycasts against its arrows, and
    /// UpdateDragging runs after PressPress so the frame a drag starts already moves the box.
    /// </summary>
    void Update()
    {
        // An empty selection tears down the gizmo and box, which also ends a drag in progress.
        if (GetSelectedObjects().Count == 0)
        {
            DestroyWidgets();
            return;
        }

        if (axisInstance == null) CreateAxisWidget();
        UpdateAxisWidgetPosition();
        PressPress();

        if (dragging)
        {
            UpdateDragging();
        }
    }

    /// <summary>
    /// Hover state changes only while no drag runs, so the chosen axis stays fixed even if the
    /// cursor leaves the arrow mid-drag.
    /// </summary>
    void PressPress()
    {
        Ray ray = cam.ScreenPointToRay(Input.mousePosition);
        if (Physics.Raycast(ray, out RaycastHit hit, 99999f, axesLayerMask))
        {
            Transform t = hit.transform;
            if (!dragging)
            {
                if (t == xAxis.transform || t.IsChildOf(xAxis.transform))
                {
                    isHeld = true;
                    hoveredAxis = xAxis.transform;
                    HighlightAxis(xAxis.transform);
                }
                else if (t == yAxis.transform || t.IsChildOf(yAxis.transform))
                {
                    isHeld = true;
                    hoveredAxis = yAxis.transform;
                    HighlightAxis(yAxis.transform);
                }
                else if (t == zAxis.transform || t.IsChildOf(zAxis.transform))
                {
                    isHeld = true;
                    hoveredAxis = zAxis.transform;
                    HighlightAxis(zAxis.transform);
                }
                else
                {
                    isHeld = false;
                    hoveredAxis = null;
                    ResetAxisColors();
                }
            }
        }
        else
        {
            if (!dragging)
            {
                isHeld = false;
                hoveredAxis = null;
                ResetAxisColors();
            }
        }

        if (Input.GetMouseButtonDown(0)) pressTimer = 0f;

        if (Input.GetMouseButton(0))
        {
            pressTimer += Time.deltaTime;
            // isHeld is recomputed every frame from the raycast, so sliding onto an arrow with the
            // button already down also starts a drag once the timer passes holdThreshold.
            if (!dragging && isHeld && pressTimer >= holdThreshold)
            {
                dragging = true;
                Bounds dragBounds = GetCombinedBounds(GetSelectedObjects());
                // The box is placed on the current bounds before projecting the cursor, because
                // the projection plane passes through the box's position.
                simplifiedModel.transform.position = dragBounds.center;
                simplifiedModel.transform.localScale = dragBounds.size;
                initialAxisWorldPos = GetMousePositionProjectedOnAxis(hoveredAxis);
                simplifiedModel.SetActive(true);
                originalSimplifiedModelPos = simplifiedModel.transform.position;
            }
        }

        if (Input.GetMouseButtonUp(0))
        {
            if (dragging)
            {
                dragging = false;
                simplifiedModel.SetActive(false);
                // Can include small shifts on the other two axes, since SnapPosition rounds every
                // coordinate of the box.
                Vector3 simplifieddelte = simplifiedModel.transform.position - originalSimplifiedModelPos;
                foreach (var obj in GetSelectedObjects())
                {
                    obj.transform.position += simplifieddelte;
                    ProcessDroppedObjectC(obj, originalSimplifiedModelPos, simplifieddelte);
                }
                // The selection becomes what ProcessDroppedObjectC queued in kanb; objects whose
                // record failed to parse or whose name matched no prefix are left out.
                Selection.ClearSelection();
                foreach (var item in kanb)
                {
                    Selection.AddObjectToSelection(item);
                }
            }

            pressTimer = 0f;
            isHeld = false;
            hoveredAxis = null;
            ResetAxisColors();
        }
        // Originals replaced during a drop are destroyed here, after the selection has moved to
        // their replacements.
        foreach (GameObject a in pody)
        {
            Destroy(a);
        }
        kanb.Clear();
    }

    /// <summary>
    /// Without a prefab it returns before axisInstance is set, so Update retries and logs every
    /// frame. Transform.Find with a plain name looks only at direct children.
    /// </summary>
    void CreateAxisWidget()
    {
        if (axisPrefab == null)
        {
            Debug.LogError("Не задан префаб осей!");
            return;
        }

        axisInstance = Instantiate(axisPrefab);
        axisInstance.name = "AxisWidget";

        Transform xTr = axisInstance.transform.Find("X_Axis");
        Transform yTr = axisInstance.transform.Find("Y_Axis");
        Transform zTr = axisInstance.transform.Find("Z_Axis");

        if (xTr == null || yTr == null || zTr == null)
        {
            Debug.LogError("Не найдены объекты X_Axis, Y_Axis или Z_Axis в префабе!");
            return;
        }

        xAxis = xTr.gameObject;
        yAxis = yTr.gameObject;
        zAxis = zTr.gameObject;

        SetupAxisMaterial(xAxis, redColor);
        SetupAxisMaterial(yAxis, greenColor);
        SetupAxisMaterial(zAxis, blueColor);
        Bounds totalBounds = GetCombinedBounds(GetSelectedObjects());
        // x and z come from the bounds centre and y from its lowest point.
        Vector3 axisPos = new Vector3(totalBounds.center.x, totalBounds.min.y, totalBounds.center.z);
        axisInstance.transform.position = axisPos;

        simplifiedModel = GameObject.CreatePrimitive(PrimitiveType.Cube);
        simplifiedModel.name = "SimplifiedModel";

        Shader shader = Shader.Find("Universal Render Pipeline/Unlit");
        if (shader == null)
        {
            Debug.LogWarning("Unlit shader не найден, пробуем Standard");
            shader = Shader.Find("Standard");
        }

        Material mat = new Material(shader);
        Color c = Color.green;
        c.a = simplifiedModelAlpha;
        mat.color = c;
        // The blend settings use the colour's alpha. Render queue 5000 is drawn after the
        // arrows' 4000.
        mat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
        mat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
        mat.renderQueue = 5000;

        simplifiedModel.GetComponent<Renderer>().material = mat;

        simplifiedModel.transform.position = totalBounds.center;
        simplifiedModel.transform.localScale = totalBounds.size;

        simplifiedModel.SetActive(false);
    }

    /// <summary>
    /// The plane contains the axis direction and passes through the box; its normal is camera
    /// forward with the part along the axis removed, so it faces the camera as far as it can.
    /// Camera forward (0,0,1) with the x axis gives normal (0,0,1). Looking straight along the axis
    /// or missing the plane returns the box position, which holds the box still for that frame. The
    /// caller keeps only the axis component.
    /// </summary>
    Vector3 GetMousePositionProjectedOnAxis(Transform axis)
    {
        if (axis == null || simplifiedModel == null)
            return Vector3.zero;

        Ray ray = cam.ScreenPointToRay(Input.mousePosition);
        Vector3 axisDir = axis == xAxis.transform ? Vector3.right :
                          axis == yAxis.transform ? Vector3.up : Vector3.forward;

        Vector3 planeNormal = cam.transform.forward - Vector3.Dot(cam.transform.forward, axisDir) * axisDir;
        if (planeNormal.sqrMagnitude < 0.000001f)
            return simplifiedModel.transform.position;

        Plane plane = new Plane(planeNormal.normalized, simplifiedModel.transform.position);

        if (!plane.Raycast(ray, out float enter))
            return simplifiedModel.transform.position;

        Vector3 worldPoint = ray.GetPoint(enter);
        return worldPoint;
    }

    void Awake()
    {
        // PressPress and the projection use this cached camera.
        cam = Camera.main;
    }

    /// <summary>
    /// Follows the selection every frame, also during a drag, since the real objects move only on
    /// release. Distance 50 clamps to 20, times arrowSize 0.1 gives scale 2; distance 0.5 clamps to
    /// 1, giving 0.1.
    /// </summary>
    void UpdateAxisWidgetPosition()
    {
        if (axisInstance == null) return;

        Bounds totalBounds = GetCombinedBounds(GetSelectedObjects());
        Vector3 axisPos = new Vector3(totalBounds.center.x, totalBounds.min.y, totalBounds.center.z);
        axisInstance.transform.position = axisPos;

        float dist = Vector3.Distance(cam.transform.position, axisPos);
        float scale = Mathf.Clamp(dist, minScaleDistance, maxScaleDistance) * arrowSize;
        axisInstance.transform.localScale = Vector3.one * scale;

        if (simplifiedModel != null && simplifiedModel.activeSelf && !dragging)
        {
            simplifiedModel.transform.localScale = totalBounds.size;
            simplifiedModel.transform.position = totalBounds.center;
        }
    }

    /// <summary>
    /// rend.material gives this renderer its own material instance, so colour changes stay off the
    /// prefab's shared material.
    /// </summary>
    void SetupAxisMaterial(GameObject obj, Color color)
    {
        Renderer rend = obj.GetComponent<Renderer>();
        if (rend == null) return;

        Material mat = rend.material;
        mat.color = color;

        mat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusDstAlpha);
        mat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
        mat.renderQueue = 4000;
    }

    /// <summary>
    /// Uses the start position plus total cursor movement rather than adding per-frame steps. Start
    /// x 1.234 with cursor movement 0.0567 gives 1.2907, snapped with 0.01 to 1.29.
    /// </summary>
    void UpdateDragging()
    {
        if (hoveredAxis == null || simplifiedModel == null) return;

        Vector3 currentMouseWorldPos = GetMousePositionProjectedOnAxis(hoveredAxis);
        Vector3 deltaMove = currentMouseWorldPos - initialAxisWorldPos;

        Vector3 newPos = originalSimplifiedModelPos;

        if (hoveredAxis == xAxis.transform)
            newPos.x = originalSimplifiedModelPos.x + deltaMove.x;
        else if (hoveredAxis == yAxis.transform)
            newPos.y = originalSimplifiedModelPos.y + deltaMove.y;
        else if (hoveredAxis == zAxis.transform)
            newPos.z = originalSimplifiedModelPos.z + deltaMove.z;

        newPos = SnapPosition(newPos, moveSnap);
        simplifiedModel.transform.position = newPos;
    }

    /// <summary>
    /// References are nulled so Update builds a new gizmo the next time anything is selected.
    /// </summary>
    void DestroyWidgets()
    {
        if (axisInstance != null) Destroy(axisInstance);
        if (simplifiedModel != null) Destroy(simplifiedModel);

        axisInstance = null;
        xAxis = null;
        yAxis = null;
        zAxis = null;
        simplifiedModel = null;
        dragging = false;
    }

    /// <summary>
    /// Rounds each coordinate to the nearest multiple of snapValue: 0.503 with 0.01 becomes 0.5.
    /// </summary>
    Vector3 SnapPosition(Vector3 pos, float snapValue)
    {
        if (snapValue <= 0) return pos;
        float x = Mathf.Round(pos.x / snapValue) * snapValue;
        float y = Mathf.Round(pos.y / snapValue) * snapValue;
        float z = Mathf.Round(pos.z / snapValue) * snapValue;
        return new Vector3(x, y, z);
    }

    /// <summary>
    /// Child renderers count too. Seeding from the first object's bounds, or its position with zero
    /// size, rather than a default Bounds keeps the world origin out of the result. An empty or
    /// all-null list gives a zero-size box at the origin.
    /// </summary>
    Bounds GetCombinedBounds(List<GameObject> objects)
    {
        if (objects == null || objects.Count == 0)
            return new Bounds(Vector3.zero, Vector3.zero);

        List<GameObject> valid = objects.Where(o => o != null).ToList();
        if (valid.Count == 0)
            return new Bounds(Vector3.zero, Vector3.zero);

        Renderer first = valid[0].GetComponentInChildren<Renderer>();
        Bounds bounds;
        if (first != null)
            bounds = new Bounds(first.bounds.center, first.bounds.size);
        else
            bounds = new Bounds(valid[0].transform.position, Vector3.zero);

        foreach (GameObject obj in valid)
        {
            if (obj == null) continue;
            foreach (Renderer rend in obj.GetComponentsInChildren<Renderer>())
            {
                bounds.Encapsulate(rend.bounds);
            }
        }
        return bounds;
    }

    void ResetAxisColors()
    {
        SetAxisColor(xAxis, redColor);
        SetAxisColor(yAxis, greenColor);
        SetAxisColor(zAxis, blueColor);
    }

    /// <summary>
    /// All three are reset first so only one arrow is lit.
    /// </summary>
    void HighlightAxis(Transform axis)
    {
        ResetAxisColors();
        if (axis == xAxis.transform) SetAxisColor(xAxis, highlightRed);
        else if (axis == yAxis.transform) SetAxisColor(yAxis, highlightGreen);
        else if (axis == zAxis.transform) SetAxisColor(zAxis, highlightBlue);
    }

    /// <summary>
    /// Unity's bool test also treats destroyed objects as false, so calls after DestroyWidgets
    /// return quietly.
    /// </summary>
    void SetAxisColor(GameObject obj, Color color)
    {
        if (!obj) return;
        Renderer rend = obj.GetComponent<Renderer>();
        if (!rend) return;
        rend.material.color = color;
    }
}
