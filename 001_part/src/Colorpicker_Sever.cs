/*
 * Declares an empty MonoBehaviour, plus UnityEvent types carrying a Color or three floats.
 */
using UnityEngine;
using UnityEngine.Events;


public class IdleBehaviour : MonoBehaviour{}

[System.Serializable] public class ColorChangedEvent : UnityEvent<Color>{} // 颜色选择器总面板
public class HSVChangedEvent : UnityEvent<float, float, float>{} // 色相明暗个图部分
