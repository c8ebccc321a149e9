/*
 * Lets the user draw straight distance measurements on a horizontal plane while measuring mode is
 * on, with the plane height taken from a dropdown. A first left click fixes the start point and
 * creates a blue line and a text label. After that, the end point follows the mouse each frame
 * until a second click fixes it. Lines and labels are kept in two parallel lists that are added to
 * and removed from together, so the last entry of each belongs to the newest measurement;
 * UpdateCurrentLine and CancelCurrentMeasurement rely on this. Escape discards an unfinished
 * measurement and leaves measuring mode.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class MeasurementTool : MonoBehaviour
{
    public TMP_Dropdown heightDropdown;
    private List<LineRenderer> lines = new List<LineRenderer>();
    private List<TextMesh> distanceTexts = new List<TextMesh>();
    /// <summary>
    /// True between the first and second click of a measurement.
    /// </summary>
    private bool isDrawing = false;

    /// <summary>
    /// Height of the measuring plane: the dropdown number divided by 1000.
    /// </summary>
    private float measureHeight;
    private Vector3 startPoint;
    private Vector3 endPoint;
    private bool isMeasuring = false;

    private void Update()
    {
        if (!isMeasuring) return;

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            CancelCurrentMeasurement();
            isMeasuring = false;
            return;
        }

        // On the first click, the isDrawing block below also runs in the same frame, so the new
        // line starts with zero length at the start point.
        if (Input.GetMouseButtonDown(0))
        {
            if (!isDrawing)
            {
                startPoint = GetMousePointOnPlane();
                isDrawing = true;
                CreateMeasurementObjects();
            }
            else
            {
                endPoint = GetMousePointOnPlane();
                isDrawing = false;
                UpdateCurrentLine();
            }
        }

        if (isDrawing)
        {
            endPoint = GetMousePointOnPlane();
            UpdateCurrentLine();
        }
    }

    private void OnHeightChanged(int index)
    {
        UpdateMeasureHeight();
    }

    private void UpdateMeasureHeight()
    {
        // The selected option text must be a whole number of millimetres, so "500" gives 0.5.
        // int.Parse throws on any other text.
        measureHeight = int.Parse(heightDropdown.options[heightDropdown.value].text) / 1000f;
    }

    private void UpdateCurrentLine()
    {
        // There is nothing to update until CreateMeasurementObjects has made a line.
        if (lines.Count == 0) return;

        LineRenderer lr = lines[lines.Count - 1];
        lr.SetPosition(0, startPoint);
        lr.SetPosition(1, endPoint);

        TextMesh textMesh = distanceTexts[distanceTexts.Count - 1];
        UpdateDistanceText(textMesh, startPoint, endPoint);
    }

    private void UpdateDistanceText(TextMesh textMesh, Vector3 start, Vector3 end)
    {
        // The distance times 1000 is shown in millimetres, rounded to the nearest 10. For example,
        // 0.1234 gives 123.4, which becomes 12.34, rounds to 12 and is shown as 120 mm.
        float distance = Mathf.Round(Vector3.Distance(start, end) * 1000f / 10f) * 10f;

        textMesh.text = distance.ToString("F0") + " mm";

        Vector3 midPoint = (start + end) / 2f;
        // Shifts the label 0.1 units sideways, perpendicular to the line in the horizontal plane,
        // so it does not sit on top of the line.
        Vector3 offset = Vector3.Cross((end - start).normalized, Vector3.up) * 0.1f;
        midPoint += offset;

        textMesh.transform.position = midPoint;
        Quaternion lookRotation = Quaternion.LookRotation(end - start, Vector3.up);
        // Orients the label from the line's direction, with a fixed extra turn applied on top, so
        // the label turns as the line turns.
        textMesh.transform.rotation = lookRotation * Quaternion.Euler(90f, 0f, 90f);
    }

    public void ToggleMeasuring()
    {
        isMeasuring = !isMeasuring;
        // Turning measuring off only stops drawing; a line in progress keeps its objects in the
        // lists.
        if (!isMeasuring)
        {
            isDrawing = false;
        }
    }

    private void Start()
    {
        // Reads the starting height once here, because the listener only fires on later changes.
        heightDropdown.onValueChanged.AddListener(OnHeightChanged);
        UpdateMeasureHeight();
    }

    private void CancelCurrentMeasurement()
    {
        // Only an unfinished measurement is removed; completed ones stay until a clear.
        if (isDrawing)
        {
            // 最後のラインと距離テキストを削除
            if (lines.Count > 0)
            {
                Destroy(lines[lines.Count - 1].gameObject);
                lines.RemoveAt(lines.Count - 1);
            }
            if (distanceTexts.Count > 0)
            {
                Destroy(distanceTexts[distanceTexts.Count - 1].gameObject);
                distanceTexts.RemoveAt(distanceTexts.Count - 1);
            }
            isDrawing = false;
        }
    }

    public void ClearMeasurements()
    {
        // Destroys every line and label object and empties both lists, so later measurements start
        // again from empty lists.
        foreach (var lr in lines)
        {
            Destroy(lr.gameObject);
        }
        lines.Clear();

        foreach (var textMesh in distanceTexts)
        {
            Destroy(textMesh.gameObject);
        }
        distanceTexts.Clear();
    }

    private Vector3 GetMousePointOnPlane()
    {
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        Plane plane = new Plane(Vector3.up, new Vector3(0, measureHeight, 0));
        float distance;
        // Raycast fails when the ray is parallel to the plane or the plane lies behind the camera;
        // the point then falls back to the world origin.
        if (plane.Raycast(ray, out distance))
        {
            return ray.GetPoint(distance);
        }
        return Vector3.zero;
    }

    private void CreateMeasurementObjects()
    {
        GameObject go = new GameObject("MeasurementLine");
        LineRenderer lr = go.AddComponent<LineRenderer>();
        lr.startWidth = 0.02f;
        lr.endWidth = 0.02f;
        lr.positionCount = 2;
        // Each line gets its own new material with the built-in Sprites/Default shader, which
        // shows the line colours set below.
        lr.material = new Material(Shader.Find("Sprites/Default"));
        lr.startColor = Color.blue;
        lr.endColor = Color.blue;
        lines.Add(lr);

        GameObject textGO = new GameObject("MeasurementText");
        TextMesh textMesh = textGO.AddComponent<TextMesh>();
        textMesh.fontSize = 128;
        textMesh.color = Color.blue;
        textMesh.anchor = TextAnchor.MiddleCenter;
        textMesh.alignment = TextAlignment.Center;
        textMesh.characterSize = 0.1f; // 文字のサイズを調整
        textMesh.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f); // テキストの拡大率を調整
        distanceTexts.Add(textMesh);
    }

    public void ClearAll()
    {
        // Does the same work as ClearMeasurements: it destroys all line and label objects and
        // empties both lists.
        foreach (var lr in lines)
        {
            Destroy(lr.gameObject);
        }
        lines.Clear();

        foreach (var textMesh in distanceTexts)
        {
            Destroy(textMesh.gameObject);
        }
        distanceTexts.Clear();
    }
}
