using UnityEngine;

public class CursorFollower : MonoBehaviour
{
    //обьект на который будем нажимать
    public GameObject somethingToTest;

    //библиотека для управления мышью
    [System.Runtime.InteropServices.DllImport("user32.dll")]
    public static extern bool SetCursorPos(int X, int Y);

    public void CenterCursorOnTarget()
    {
        // Преобразуем координаты объекта из мирового пространства в экранные координаты
        Vector3 screenPos = Camera.main.WorldToScreenPoint(somethingToTest.transform.position);
        // The Y value is flipped because WorldToScreenPoint counts from the bottom while
        // SetCursorPos counts from the top, e.g. screen height 1080 and y 300 give 780; fractions
        // are truncated and no window offset is added.
        SetCursorPos((int)screenPos.x, (int)(Screen.height - screenPos.y));
    }

    public void CenterCursorAgain()
    {
        // Преобразуем координаты объекта из мирового пространства в экранные координаты
        Vector3 screenPos = Camera.main.WorldToScreenPoint(somethingToTest.transform.position);
        SetCursorPos((int)screenPos.x, (int)(Screen.height - screenPos.y));
    }

    public void CenterCursorToObject()
    {
        // Преобразуем координаты объекта из мирового пространства в экранные координаты
        Vector3 screenPos = Camera.main.WorldToScreenPoint(somethingToTest.transform.position);
        SetCursorPos((int)screenPos.x, (int)(Screen.height - screenPos.y));
    }
}
