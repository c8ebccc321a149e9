using UnityEngine;
using System.Collections;
using UnityEngine.Events;

/// <summary>
/// A double middle-click frames all top-level objects from above; clicks during the move are
/// ignored.
/// </summary>
public class CameraFramer : MonoBehaviour
{
    float lastClickTime;
    public float doubleClickDelay = 0.25f;
    public float smoothTime = 0.5f; // Time it takes to smooth the camera transition

    Vector3 currentVelocity = Vector3.zero;
    public float heightMultiplier = 1.5f; // Adjust this value to control how high the camera is placed
    public float minimumHeightOffset = 10f; // Minimum height above the highest object
    public LayerMask layersToConsider; // Layers to consider for the bounding box calculation
    bool moving;

    void Update()
    {
        if (Input.GetMouseButtonDown(2)) // Middle mouse button
        {
            if (!moving)
            {
                // A click counts as the second only within doubleClickDelay seconds of the
                // previous one.
                if (Time.time - lastClickTime <= doubleClickDelay)
                {
                    FrameAllObjects();
                }
                lastClickTime = Time.time;
            }
        }
    }

    public void FrameAllObjects()
    {
        // Find all active GameObjects at runtime
        GameObject[] rootObjects = FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);

        float minX = float.MaxValue, maxX = float.MinValue;
        float minZ = float.MaxValue, maxZ = float.MinValue;
        float minY = float.MaxValue, maxY = float.MinValue;

        foreach (GameObject obj in rootObjects)
        {
            // Only root objects on layersToConsider count, and only by pivot position, so renderer
            // extents are not included.
            if (((1 << obj.layer) & layersToConsider) != 0) // Check if the object is on the desired layer
            {
                if (obj.transform.parent == null) // Check if the object is a root-level object
                {
                    Vector3 pos = obj.transform.position;
                    if (pos.x < minX) minX = pos.x;
                    if (pos.x > maxX) maxX = pos.x;
                    if (pos.z < minZ) minZ = pos.z;
                    if (pos.z > maxZ) maxZ = pos.z;
                    if (pos.y < minY) minY = pos.y;
                    if (pos.y > maxY) maxY = pos.y;
                }
            }

        }

        // With no matching object the minima remain at float.MaxValue, and framing is skipped.
        if (minX == float.MaxValue || minZ == float.MaxValue)
        {
            return; // No objects found
        }

        Vector3 center = new Vector3((minX + maxX) / 2, (minY + maxY) / 2, (minZ + maxZ) / 2);

        float width = maxX - minX;
        float depth = maxZ - minZ;
        // Depth weighs 1.5 times width: a 20 by 10 spread gives max(20, 15) * 1.5 = 30.
        float height = Mathf.Max(width, depth * 1.5f) * heightMultiplier;

        // Ensure the height is appropriate for the top view
        height = Mathf.Max(height, maxY + minimumHeightOffset);

        // Position the camera directly above the center of the bounding box
        Vector3 desiredPosition = new Vector3(center.x, height, center.z);

        StartCoroutine(SmoothMove(desiredPosition, new Vector3(90, 0, 0)));
    }

    /// <summary>
    /// The rotation lerp uses smoothTime as a fixed per-frame fraction, so it converges by frame
    /// count rather than time.
    /// </summary>
    private IEnumerator SmoothMove(Vector3 targetPosition, Vector3 targetRotation)
    {
        moving = true;
        // Ends once both position and rotation are within 0.01, then snaps exactly to the target.
        while (Vector3.Distance(Camera.main.transform.position, targetPosition) > 0.01f ||
               Quaternion.Angle(Camera.main.transform.rotation, Quaternion.Euler(targetRotation)) > 0.01f)
        {
            Camera.main.transform.position = Vector3.SmoothDamp(Camera.main.transform.position, targetPosition, ref currentVelocity, smoothTime);
            Camera.main.transform.rotation = Quaternion.Lerp(Camera.main.transform.rotation, Quaternion.Euler(targetRotation), smoothTime);

            yield return null; // Wait until the next frame
        }

        Camera.main.transform.position = targetPosition;
        Camera.main.transform.rotation = Quaternion.Euler(targetRotation);
        moving = false;

    }
}
