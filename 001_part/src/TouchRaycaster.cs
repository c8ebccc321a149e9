/*
 * For every touch that starts this frame, casts a ray from the main camera through the touch
 * point, limited by rayLength and layerMask, and logs the hit collider's position and the hit
 * point.
 */
using UnityEngine;

public class TouchRaycaster : MonoBehaviour
{
    public float rayLength;
    public LayerMask layerMask;

    void Update()
    {
        for(int i = 0; i < Input.touchCount; i++)
        {
            // Only the Began phase counts, so a held or moving finger casts once.
            if(Input.GetTouch(i).phase == TouchPhase.Began)
            {
                RaycastHit hit = new RaycastHit();
                if(Physics.Raycast(Camera.main.ScreenPointToRay(Input.GetTouch(i).position), out hit, rayLength, layerMask))
                {
                    UnityEngine.Debug.Log(hit.collider.transform.position);
                    UnityEngine.Debug.Log(hit.point);
                }
            }
        }
    }

}
