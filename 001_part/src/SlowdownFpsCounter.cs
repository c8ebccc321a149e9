/*
 * Eases the game's time scale down after a start delay and shows a measured frame rate on screen.
 * Update counts real time through unscaledDeltaTime, so the delay and the ramp are not slowed by
 * the time scale they change. Once delayBeforeSlowdown has passed, it resets its clock, lerps
 * timeScale from 1 to targetTimeScale over slowdownDuration, and then holds it there.
 * fixedDeltaTime is scaled together with it, so physics steps keep the same rate per real second.
 */
using UnityEngine;

public class SlowdownFpsCounter : MonoBehaviour
{
    public float targetTimeScale = 0.3f;

    public float delayBeforeSlowdown = 2f;

    public float slowdownDuration = 3f;

    public bool showFPS = true;

    public float fpsUpdateInterval = 0.5f;

    /// <summary>
    /// The physics step is captured once in Awake, and every later fixedDeltaTime is this value
    /// times the current scale; for example, a 0.02 step at scale 0.3 becomes 0.006.
    /// </summary>
    private float fixedStep;
    private float elapsedTime;
    private bool hasStartedSlowdown = false;

    // Для подсчёта FPS
    private float timeSinceLastFpsUpdate;
    private int frameCountForFps;
    private int currentFps;

    void Awake()
    {
        // Запоминаем исходный шаг физики
        fixedStep = Time.fixedDeltaTime;
        // Начинаем в обычной скорости
        Time.timeScale = 1.0f;
        Time.fixedDeltaTime = fixedStep;
    }

    void Update()
    {
        // --- ЛОГИКА ЗАМЕДЛЕНИЯ ---
        elapsedTime += Time.unscaledDeltaTime;
        if (!hasStartedSlowdown && elapsedTime >= delayBeforeSlowdown)
        {
            hasStartedSlowdown = true;
            elapsedTime = 0f;
        }

        if (hasStartedSlowdown && elapsedTime <= slowdownDuration)
        {
            // For example, 1.5 s into a 3 s ramp gives progress 0.5 and a scale of Lerp(1, 0.3,
            // 0.5) = 0.65.
            float progress = elapsedTime / slowdownDuration;
            float newTimeScale = Mathf.Lerp(1f, targetTimeScale, progress);
            Time.timeScale = newTimeScale;
            Time.fixedDeltaTime = fixedStep * newTimeScale;
        }
        else if (hasStartedSlowdown && elapsedTime > slowdownDuration)
        {
            Time.timeScale = targetTimeScale;
            Time.fixedDeltaTime = fixedStep * targetTimeScale;
        }

        // --- ЛОГИКА ПОДСЧЕТА FPS ---
        timeSinceLastFpsUpdate += Time.unscaledDeltaTime;
        frameCountForFps++;

        if (timeSinceLastFpsUpdate >= fpsUpdateInterval)
        {
            // This is the average over the window, and the cast truncates it: 31 frames in 0.5 s
            // gives 62.
            currentFps = (int)(frameCountForFps / timeSinceLastFpsUpdate);
            frameCountForFps = 0;
            timeSinceLastFpsUpdate = 0;
        }
    }

    void OnGUI()
    {
        if (!showFPS) return;

        // Создаем стиль для текста FPS
        GUIStyle style = new GUIStyle(GUI.skin.label);
        style.fontSize = 12;
        style.normal.textColor = Color.green;

        // Рисуем FPS в левом верхнем углу экрана
        GUI.Label(new Rect(10, 10, 150, 30), $"FPS: {currentFps}", style);
    }
}
