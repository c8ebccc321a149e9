/*
 * Destroys this object's parent, and this object with it, when it is clicked.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ClickDestroyParent : MonoBehaviour
{
    float coordZ;

    void OnMouseDown()
    {
        coordZ = Camera.main.WorldToScreenPoint(gameObject.transform.position).z;

        Destroy(gameObject.transform.parent.gameObject);
    }
}
