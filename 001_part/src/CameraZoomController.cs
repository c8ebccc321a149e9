/*
 * Changes the camera's zoom from an input axis and keeps Camera.orthographic in step with
 * OrthoToggle: Start sets it from the toggle and then listens for changes. Update acts only while
 * the toggle is on and the axis reads above a tiny threshold. In orthographic mode it changes
 * orthographicSize; otherwise it places the camera on the line through the world origin along its
 * forward axis, at a clamped distance.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Camera))]
public class CameraZoomController : MonoBehaviour
{
    public float zoomSensitivity = 1f;
    public float fastZoomSensitivity = 5f;

    public float minOrthoSize = 1f;
    public float maxOrthoSize = 100f;
    public float minDistance = 1f;
    public float maxDistance = 1000f;

    public Toggle OrthoToggle;
    private Camera cam;
    private bool isFastZooming;

    void Start()
    {
        cam = GetComponent<Camera>();
        cam.orthographic = OrthoToggle.isOn;
        OrthoToggle.onValueChanged.AddListener(OnToggleChanged);
    }

    void OnToggleChanged(bool isOrtho)
    {
        cam.orthographic = isOrtho;
    }

    void Update()
    {
        if (OrthoToggle.isOn == false)
        {
            return;
        }

        float scrollInput = Input.GetAxis(AppText.LabelStrings.tp());

        if (Mathf.Abs(scrollInput) < 0.0001f)
        {
            return; // No scroll detected, exit function
        }
        float sensitivity = isFastZooming ? fastZoomSensitivity : zoomSensitivity;

        if (cam.orthographic)
        {
            // Positive input shrinks the size: size 10, input 0.1 and sensitivity 1 give 9.9,
            // which is then clamped to the min/max range.
            cam.orthographicSize = Mathf.Clamp(
                cam.orthographicSize - scrollInput * sensitivity,
                minOrthoSize,
                maxOrthoSize);
        }
        else
        {
            Vector3 direction = transform.forward;
            float newDistance = Mathf.Clamp(
                Vector3.Distance(transform.position, Vector3.zero) - scrollInput * sensitivity,
                minDistance,
                maxDistance);

            transform.position = Vector3.zero - direction * newDistance;
        }
    }
}
