/*
 * Lets the user double-click a single selected object whose name matches a label prefix, turns the
 * number list in its first child's name into an editable closed outline of spheres and a line, and
 * writes the edited outline back as a new object when editing ends. Each frame while editing,
 * Update moves the insertion marker to the nearest edge, copies the sphere positions into points
 * and redraws the line. Escape restores the snapshot taken when editing began, and Return saves.
 * The points list and the pointObjects list are kept index-aligned, one sphere per point.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using System.Linq;

public class PathEditor : MonoBehaviour
{
    public SelectionManager2 selectionManager;
    public Material lineMaterial;
    public Material pointMaterial;
    public Material tempPointMaterial;
    public OpenSave SaveManager;
    public TMP_InputField Hplita;
    public float pointSize = 0.1f;
    /// <summary>
    /// World-space distance from the cursor to an edge within which a new point can be inserted
    /// there.
    /// </summary>
    private const float insertionSnapDistance = 0.05f;
    private const float clickTimeThreshold = 0.3f;
    private List<Vector3> points = new List<Vector3>();
    /// <summary>
    /// Snapshot of the outline taken when editing starts; Escape restores it.
    /// </summary>
    private List<Vector3> previousPoints = new List<Vector3>();
    private List<GameObject> pointObjects = new List<GameObject>();
    private LineRenderer lineRenderer;
    public Vector3 delta = Vector3.zero; // Смещение
    private float pointY = 0;
    public bool isEditing = false;
    private GameObject selectedObject;
    private float lastClickTime = 0f;
    /// <summary>
    /// Edge index from the last cursor check, where edge i runs from point i to point i+1; -1 means
    /// no edge is close enough.
    /// </summary>
    private int insertionIndex = -1;
    private Vector3 insertionPoint = Vector3.zero;
    private GameObject tempPointCube;

    private void Start()
    {
        // The line renderer is created hidden and only shown while an outline is being edited.
        lineRenderer = gameObject.AddComponent<LineRenderer>();
        lineRenderer.material = lineMaterial;
        lineRenderer.startWidth = 0.02f;
        lineRenderer.endWidth = 0.02f;
        lineRenderer.enabled = false;
    }

    private void LoadPointsFromSelection()
    {
        // The name is read as ';'-separated numbers in thousandths: index 1 gives the plane
        // height, index 2 goes to the height field, and pairs from index 3 are x and z.
        string[] parts = selectedObject.transform.GetChild(0).gameObject.name.Split(';').Select(x => x.Trim()).ToList().ToArray();
        pointY = float.Parse(parts[1]) / 1000f;
        Hplita.text = float.Parse(parts[2]).ToString();
        // Stopping at Length - 1 drops an unpaired last entry. For "A;200;30;1000;2000;" the empty
        // last part is skipped, giving one point (1 + delta.x, 0.2, 2 + delta.z).
        for (int i = 3; i < parts.Length - 1; i += 2)
        {
            float x = float.Parse(parts[i]) / 1000f + delta.x;
            float z = float.Parse(parts[i + 1]) / 1000f + delta.z;
            points.Add(new Vector3(x, pointY, z));
        }
    }

    private void Update()
    {
        if (isEditing)
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                CancelEditing();
                return;
            }
            else if (Input.GetKeyDown(KeyCode.Return))
            {
                // A failed save keeps the edit open, so the height can be corrected and saved again.
                if (SavePath())
                    FinishEditing();
                return;
            }
            if (selectionManager.isDeletionCompleted)
            {
                StartCoroutine(RefreshAfterDeletion());

            }
            // The marker is placed before points are copied from the spheres, so it uses last
            // frame's positions.
            CheckInsertPoint();

            for (int i = 0; i < pointObjects.Count; i++)
            {
                // Destroyed spheres are skipped here; RemoveDeletedPoints removes them from both
                // lists later.
                if (pointObjects[i] == null) continue;
                if (i < points.Count)
                    points[i] = pointObjects[i].transform.position;
            }
            UpdateLine();
        }

        // A second press within clickTimeThreshold counts as a double-click. It returns before
        // lastClickTime is updated, so the time of the first press is kept.
        if (Input.GetMouseButtonDown(0))
        {
            float currentTime = Time.time;
            if (currentTime - lastClickTime < clickTimeThreshold)
            {
                SelectPointsToEdit();
                return;
            }
            lastClickTime = currentTime;
        }
    }

    private void SelectPointsToEdit()
    {
        // While editing, a double-click only inserts a point, and only if the cursor is currently
        // near an edge.
        if (isEditing)
        {
            if (insertionIndex != -1)
            {
                InsertChosenPoint();
            }
            return;
        }

        if (selectionManager.ChoiseObject.Count == 1 && selectionManager.ChoiseObject[0].name.StartsWith(AppText.LabelStrings.th()))
        {
            selectedObject = selectionManager.ChoiseObject[0];
            // points is cleared before loading so the new outline replaces whatever the last edit
            // left behind.
            points.Clear();
            LoadPointsFromSelection();
            UpdatePoints();
            lineRenderer.enabled = true;
            previousPoints = new List<Vector3>(points);
            isEditing = true;
        }
        else
        {
            Debug.Log(AppText.LabelStrings.jgc());
        }
    }


    /// <summary>
    /// Проверяет позицию курсора и, если он находится рядом с ребром многоугольника,
    /// отображает временный маркер в этом месте. Иначе – скрывает его.
    /// </summary>
    private void CheckInsertPoint()
    {
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        Vector3? hitPointNullable = GetMouseWorldPosition(ray, pointY);
        if (hitPointNullable.HasValue)
        {
            Vector3 mouseWorldPos = hitPointNullable.Value;
            int index;
            Vector3 closestPointOnEdge;
            float dist = GetMinDistanceToEdges(mouseWorldPos, out index, out closestPointOnEdge);

            if (dist <= insertionSnapDistance)
            {
                insertionIndex = index;
                insertionPoint = closestPointOnEdge;
                ShowTempCubeAtPosition(insertionPoint);
            }
            else
            {
                insertionIndex = -1;
                HideTempCube();
            }
        }
        else
        {
            insertionIndex = -1;
            HideTempCube();
        }
    }

    /// <summary>
    /// Вставляет новую точку в полигон – после ребра с найденным insertionIndex.
    /// Обновляет визуальное представление (маркеры и линию), а также pointObjects.
    /// </summary>
    private void InsertChosenPoint()
    {
        // Inserting at (i + 1) % Count places the new point between the ends of edge i. With 4
        // points and edge 3 (point 3 to point 0), it goes in at index 0, which on the closed loop
        // still lies between the old last and first points.
        if (insertionIndex < 0 || insertionIndex >= points.Count) return;
        int index = (insertionIndex + 1) % points.Count;
        points.Insert(index, insertionPoint);
        // Every sphere is recreated so that pointObjects stays index-aligned with the new points
        // list.
        UpdatePoints();
    }

    /// <summary>
    /// Обновляет визуальные объекты (сфера для каждой точки полигона) и линию,
    /// отображающую границу полигона.
    /// </summary>
    private void UpdatePoints()
    {
        // Old spheres are destroyed first; without this each rebuild would leave duplicates
        // behind.
        ClearPoints();

        foreach (Vector3 point in points)
        {
            GameObject pointObj = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            pointObj.transform.position = point;
            pointObj.transform.localScale = Vector3.one * pointSize;
            pointObj.layer = LayerMask.NameToLayer(AppText.LabelStrings.jgl());
            pointObj.tag = AppText.LabelStrings.jfx();
            if (pointMaterial != null)
            {
                Renderer renderer = pointObj.GetComponent<Renderer>();
                if (renderer != null)
                {
                    renderer.material = pointMaterial;
                }
            }
            pointObjects.Add(pointObj);
        }

        UpdateLine();
    }

    /// <summary>
    /// Обновляет линию LineRenderer для отображения полигона.
    /// Линия замыкается (последняя точка является первой).
    /// </summary>
    private void UpdateLine()
    {
        if (lineRenderer == null) return;
        if (points.Count > 0)
        {
            // One extra position closes the loop: 3 points give 4 positions, the last one equal to
            // the first.
            lineRenderer.positionCount = points.Count + 1;
            List<Vector3> linePoints = new List<Vector3>(points);
            linePoints.Add(points[0]);
            lineRenderer.SetPositions(linePoints.ToArray());
        }
        else
        {
            lineRenderer.positionCount = 0;
        }
    }

    private bool SavePath()
    {
        try
        {
            // A timestamp plus a random number keeps the new object's name apart from the one it
            // replaces.
            string objectName = AppText.LabelStrings.th() + System.DateTime.Now.ToString(AppText.LabelStrings.rx()) + Random.Range(1, 9999).ToString();
            string[] parts = selectedObject.transform.GetChild(0).gameObject.name.Split(';').Select(x => x.Trim()).ToList().ToArray();
            float width = float.Parse(parts[1]) / 1000f;
            float height = float.Parse(Hplita.text) / 1000f;

            // The sphere objects, not the points list, are passed on, so the outline is saved with
            // the positions the spheres currently have.
            GameObject wl = SaveManager.MakeFloat(pointObjects, height, objectName);
            GameObject polygonData = new GameObject();
            string name = objectName + AppText.LabelStrings.ux() + System.Math.Round((double)(width * 1000)).ToString().Trim() + AppText.LabelStrings.ux() + System.Math.Round((double)(height * 1000)).ToString().Trim() + AppText.LabelStrings.ux();
            for (int i = 0; i < pointObjects.Count; i++)
            {
                if (pointObjects[i] != null)
                {
                    // The load step is reversed here: delta is subtracted and the result is scaled
                    // to thousandths and rounded, so x = 1.2 with zero delta is written as 1200.
                    float x1 = pointObjects[i].transform.position.x - delta.x;
                    float z1 = pointObjects[i].transform.position.z - delta.z;
                    name += System.Math.Round((double)(x1 * 1000)).ToString().Trim() + AppText.LabelStrings.ux() + System.Math.Round((double)(z1 * 1000)).ToString().Trim() + AppText.LabelStrings.ux();
                }
            }
            polygonData.name = name;
            polygonData.transform.parent = wl.transform;

            selectionManager.ClearSelection();
            // The source object is destroyed only after the new object has been built; any
            // exception before this leaves it in place.
            Destroy(selectedObject);
            return true;
        }
        catch (System.Exception ex)
        {
            Debug.LogWarning(AppText.LabelStrings.jgm() + ex.Message);
            return false;
        }
    }

    private IEnumerator RefreshAfterDeletion()
    {
        // The short wait gives the deletion time to finish before the tagged spheres are searched
        // for.
        yield return new WaitForSeconds(0.2f);
        RemoveDeletedPoints();
        selectionManager.isDeletionCompleted = false; // Сбрасываем флаг
    }

    private void RemoveDeletedPoints()
    {
        List<GameObject> existing = new List<GameObject>(GameObject.FindGameObjectsWithTag(AppText.LabelStrings.jfx()));
        // The loop runs backwards so that RemoveAt never shifts an index not yet visited. The same
        // index is removed from points because the two lists are aligned.
        for (int i = pointObjects.Count - 1; i >= 0; i--)
        {
            GameObject pointObj = pointObjects[i];
            // A sphere counts as deleted if Unity reports it as destroyed or it no longer turns up
            // in the tag search.
            if (pointObj == null || !existing.Contains(pointObj))
            {
                pointObjects.RemoveAt(i);
                points.RemoveAt(i);
            }
        }
        UpdatePoints();
    }

    private void CancelEditing()
    {
        // The snapshot is copied, so a later edit does not change previousPoints. The spheres
        // rebuilt by UpdatePoints are removed by ClearPoints at the end.
        points = new List<Vector3>(previousPoints);
        UpdatePoints();
        isEditing = false;
        lineRenderer.enabled = false;

        if (tempPointCube != null)
        {
            Destroy(tempPointCube);
            tempPointCube = null;
        }
        ClearPoints();
    }

    private void FinishEditing()
    {
        isEditing = false;
        lineRenderer.enabled = false;
        // The snapshot is updated to the saved outline.
        previousPoints = new List<Vector3>(points);

        if (tempPointCube != null)
        {
            Destroy(tempPointCube);
            tempPointCube = null;
        }
        ClearPoints();
    }

    private void ClearPoints()
    {
        foreach (var point in pointObjects)
        {
            if (point != null)
            {
                Destroy(point);
            }
        }
        pointObjects.Clear();
    }

    private Vector3? GetMouseWorldPosition(Ray ray, float y)
    {
        Plane plane = new Plane(Vector3.up, new Vector3(0, y, 0));
        // Raycast fails when the ray is parallel to the horizontal plane or the plane lies behind
        // the camera; the caller then treats the cursor as not near any edge.
        if (plane.Raycast(ray, out float distance))
        {
            return ray.GetPoint(distance);
        }
        return null;
    }

    private void ShowTempCubeAtPosition(Vector3 pos)
    {
        if (tempPointCube == null)
        {
            tempPointCube = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            tempPointCube.transform.localScale = Vector3.one * (pointSize * 1.2f);
            tempPointCube.layer = LayerMask.NameToLayer(AppText.LabelStrings.eqt());
            Collider col = tempPointCube.GetComponent<Collider>();
            // The marker's collider is removed so it takes no part in physics raycasts or
            // collisions.
            if (col != null) Destroy(col);
            if (tempPointMaterial != null)
            {
                tempPointCube.GetComponent<Renderer>().material = tempPointMaterial;
            }
        }
        tempPointCube.transform.position = pos;
        tempPointCube.SetActive(true);
    }

    private void HideTempCube()
    {
        if (tempPointCube != null)
        {
            tempPointCube.SetActive(false);
        }
    }

    private float GetMinDistanceToEdges(Vector3 point, out int index, out Vector3 closestPoint)
    {
        float minDist = float.MaxValue;
        index = -1;
        closestPoint = Vector3.zero;

        // The modulo adds the closing edge from the last point back to the first. With no points
        // the loop does not run, so MaxValue and index -1 are returned and no insertion is
        // offered.
        for (int i = 0; i < points.Count; i++)
        {
            int nextIdx = (i + 1) % points.Count;
            Vector3 a = points[i];
            Vector3 b = points[nextIdx];

            Vector3 pOnLine = ClosestPointOnSegment(a, b, point);
            float dist = Vector3.Distance(point, pOnLine);
            if (dist < minDist)
            {
                minDist = dist;
                index = i;
                closestPoint = pOnLine;
            }
        }
        return minDist;
    }

    private Vector3 ClosestPointOnSegment(Vector3 a, Vector3 b, Vector3 p)
    {
        Vector3 ab = b - a;
        float sqrLen = ab.sqrMagnitude;
        if (sqrLen < Mathf.Epsilon) return a;
        // t is the projection of p onto the segment as a fraction of its length, clamped to the
        // ends. For a = (0,0,0), b = (2,0,0) and p = (3,0,1), t = 6 / 4 = 1.5, clamped to 1, which
        // gives b.
        float t = Vector3.Dot(p - a, ab) / sqrLen;
        t = Mathf.Clamp01(t);
        return a + ab * t;
    }
}
