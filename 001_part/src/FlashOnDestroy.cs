using UnityEngine;

/// <summary>
/// The flash of a destroyed object: a light that starts at startIntensity, startRange and startColor,
/// fades to nothing over fadeDuration seconds and then removes its object. The values are set right
/// after the component is added, so the light is made in Start.
/// </summary>
public class FlashOnDestroy : MonoBehaviour
{
    public float fadeDuration = 1f;
    public float startIntensity = 1f;
    public float startRange = 5f;
    public Color startColor = Color.white;

    private Light flash;
    private float elapsed;

    void Start()
    {
        flash = gameObject.AddComponent<Light>();
        flash.color = startColor;
        flash.intensity = startIntensity;
        flash.range = startRange;
    }

    void Update()
    {
        elapsed += Time.deltaTime;
        float left = fadeDuration > 0f ? 1f - elapsed / fadeDuration : 0f;
        flash.intensity = startIntensity * Mathf.Clamp01(left);
        flash.range = startRange * Mathf.Clamp01(left);
        if (left <= 0f)
        {
            Destroy(gameObject);
        }
    }
}
