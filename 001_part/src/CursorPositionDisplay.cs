/*
 * Shows in a text field the world point under the mouse, found by a raycast from the main camera,
 * rewriting the text only when a coordinate moves more than threshold.
 */
using UnityEngine;
using TMPro;

public class CursorPositionDisplay : MonoBehaviour
{
    Vector3 oldPos;
    public float threshold = 0.01f;

    public TextMeshProUGUI cursorPositionText;

    void Start()
    {

        oldPos = GetMouseWorldPosition();
        UpdateCursorPositionText(oldPos);

    }

    void Update()
    {
        Vector3 newPos = GetMouseWorldPosition();
        if (Mathf.Abs(newPos.x - oldPos.x) > threshold || Mathf.Abs(newPos.z - oldPos.z) > threshold || Mathf.Abs(newPos.y - oldPos.y) > threshold)
        {
            oldPos = newPos;
            UpdateCursorPositionText(newPos);
        }
    }

    void UpdateCursorPositionText(Vector3 position)
    {
        // The arguments go to the format string in the order x, z, y.
        cursorPositionText.text = string.Format(AppText.LabelStrings.tx(), position.x, position.z, position.y);
    }

    Vector3 GetMouseWorldPosition()
    {
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        if (Physics.Raycast(ray, out RaycastHit hit))
        {
            return hit.point;
        }
        // On a miss the last shown position comes back, so the text stays unchanged.
        return oldPos;
    }

}
