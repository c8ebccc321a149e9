/*
 * Circles the camera horizontally around a target at a fixed distance, facing it, and shows a
 * frame-rate label.
 */
using UnityEngine;

public class OrbitCamera : MonoBehaviour
{
    public Transform target;
    public float distance = 10f;
    public float speed = 2f;
    private float orbitAngle = 0f;

    void OnGUI ()
    {
        int fps = Mathf.RoundToInt(1.0f / smoothedDeltaTime);
        GUI.Label(new Rect(10, 10, 100, 20), AppText.LabelStrings.clo() + fps);
    }
    void LateUpdate()
    {

        Vector3 ROT = new Vector3(0f, 0f, -distance);
        Quaternion EK = Quaternion.Euler(0, orbitAngle, 0);
        transform.position = target.position + EK * ROT;
        transform.LookAt(target);
        orbitAngle += speed * Time.deltaTime;
    }
    private float smoothedDeltaTime = 0.500f;
    void Update()
    {
        // frames per second
        smoothedDeltaTime += (Time.deltaTime - smoothedDeltaTime) * 0.010f;
    }
}
