/*
 * Removes and draws marker objects that are found by name prefix among the active scene objects.
 * Each Destroy method destroys every active object whose name starts with one string from
 * AppText.LabelStrings. Each Draw method collects the positions of objects with a given prefix. It
 * joins them into a closed loop of LineRenderer segments under a newly created parent object.
 */
using System.Collections.Generic;
using UnityEngine;

public class SceneObjectManager : MonoBehaviour
{
    public void DestroyStartMarkers()
    {
        // Only active objects are listed. Destroy takes effect at the end of the frame, so
        // destroyed objects still exist until then.
        GameObject[] objectsInScene = GameObject.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
        foreach (GameObject go in objectsInScene)
        {
            if (go.name.StartsWith(AppText.LabelStrings.l()))
            {
                // Destroying a parent also removes its children, so a matched group object goes
                // with all its segments.
                Destroy(go);
            }
        }
    }

    public void DestroyEndMarkers()
    {
        GameObject[] objectsInScene = GameObject.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
        foreach (GameObject go in objectsInScene)
        {
            if (go.name.StartsWith(AppText.LabelStrings.m()))
            {
                Destroy(go);
            }
        }
    }

    public void DestroyGuideObjects()
    {
        GameObject[] objectsInScene = GameObject.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
        foreach (GameObject go in objectsInScene)
        {
            if (go.name.StartsWith(AppText.LabelStrings.n()))
            {
                Destroy(go);
            }
        }
    }

    /// <summary>
    /// Example: three matched points A, B and C give the segments A–B, B–C and C–A. One point gives
    /// a zero-length segment from it to itself, and no points leave only the empty parent object.
    /// </summary>
    public void DrawLoopLines()
    {
        GameObject parent = new GameObject(AppText.LabelStrings.o());
        List<Vector3> points = new List<Vector3>();
        // Points are collected in instance-ID order, not by position, so that order sets the shape
        // of the loop.
        GameObject[] objectsInScene = GameObject.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
        foreach (GameObject go in objectsInScene)
        {
            if (go.name.StartsWith(AppText.LabelStrings.p()))
            {
                points.Add(go.transform.position);
            }
        }
        for (int i = 0; i < points.Count; i++)
        {
            Vector3 start = default(Vector3);
            Vector3 end = default(Vector3);
            // The two tests never both hold; the second one closes the loop by joining the last
            // point back to the first.
            if (i < points.Count - 1)
            {
                start = points[i];
                end = points[i + 1];
            }
            if (i == points.Count - 1)
            {
                start = points[i];
                end = points[0];
            }
            GameObject lineObject = new GameObject();
            lineObject.name = AppText.LabelStrings.q();
            lineObject.transform.position = start;
            // A new LineRenderer has two positions by default, so setting indices 0 and 1 is
            // enough.
            lineObject.AddComponent<LineRenderer>();
            LineRenderer line = lineObject.GetComponent<LineRenderer>();
            line.startWidth = 0.5f;
            line.endWidth = 0.5f;
            // Each segment gets its own Material, built from the shader found by name.
            line.material = new Material(Shader.Find(AppText.LabelStrings.r()));
            line.material.color = new Color(0f, 1f, 0f, 1f);
            line.SetPosition(0, start);
            line.SetPosition(1, end);
            // SetParent keeps world positions, and the line's points are world coordinates, so
            // parenting does not move the segment.
            line.transform.SetParent(parent.transform);
        }
    }

    public void DestroyBoundaryMarkers()
    {
        GameObject[] objectsInScene = GameObject.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
        foreach (GameObject go in objectsInScene)
        {
            if (go.name.StartsWith(AppText.LabelStrings.s()))
            {
                Destroy(go);
            }
        }
    }

    public void DestroyTargetMarkers()
    {
        GameObject[] objectsInScene = GameObject.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
        foreach (GameObject go in objectsInScene)
        {
            if (go.name.StartsWith(AppText.LabelStrings.t()))
            {
                Destroy(go);
            }
        }
    }

    public void DestroyPathMarkers()
    {
        GameObject[] objectsInScene = GameObject.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
        foreach (GameObject go in objectsInScene)
        {
            if (go.name.StartsWith(AppText.LabelStrings.u()))
            {
                Destroy(go);
            }
        }
    }

    public void DestroyLabelMarkers()
    {
        GameObject[] objectsInScene = GameObject.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
        foreach (GameObject go in objectsInScene)
        {
            if (go.name.StartsWith(AppText.LabelStrings.v()))
            {
                Destroy(go);
            }
        }
    }

    /// <summary>
    /// Same loop as DrawLoopLines, but drawn thinner at 0.2, in translucent red, with a different
    /// shader and different prefixes.
    /// </summary>
    public void DrawRedLoopLines()
    {
        // The parent takes the prefix that DestroyStartMarkers matches, so that call removes the
        // whole red loop.
        GameObject parent = new GameObject(AppText.LabelStrings.l());
        List<Vector3> points = new List<Vector3>();
        GameObject[] objectsInScene = GameObject.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
        foreach (GameObject go in objectsInScene)
        {
            if (go.name.StartsWith(AppText.LabelStrings.w()))
            {
                points.Add(go.transform.position);
            }
        }
        for (int i = 0; i < points.Count; i++)
        {
            Vector3 start = default(Vector3);
            Vector3 end = default(Vector3);
            if (i < points.Count - 1)
            {
                start = points[i];
                end = points[i + 1];
            }
            if (i == points.Count - 1)
            {
                start = points[i];
                end = points[0];
            }
            GameObject lineObject = new GameObject();
            // Segments take the prefix that DestroyTargetMarkers matches, so they can also be
            // destroyed without their parent.
            lineObject.name = AppText.LabelStrings.t();
            lineObject.transform.position = start;
            lineObject.AddComponent<LineRenderer>();
            LineRenderer line = lineObject.GetComponent<LineRenderer>();
            line.startWidth = 0.2f;
            line.endWidth = 0.2f;
            line.material = new Material(Shader.Find(AppText.LabelStrings.x()));
            line.material.color = new Color(1f, 0f, 0f, 0.7f);
            line.SetPosition(0, start);
            line.SetPosition(1, end);
            line.transform.SetParent(parent.transform);
        }
    }
}
