/*
 * Sets the frame-rate cap from two input fields, with vsync turned off so the cap takes effect.
 * Any held key applies the max value. After 30 seconds with no key held, the min value applies.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class FrameRateLimiter : MonoBehaviour
{
	float sec;

	public TMP_InputField MaxFPS;
	public TMP_InputField MinFPS;

	float targetMax, targetMin;

    void Start()
    {
		if (float.TryParse(MaxFPS.text.Trim(), out float max)) targetMax = max;
		if (float.TryParse(MinFPS.text.Trim(), out float min)) targetMin = min;
    }

	void Update()
	{
		if (Input.anyKey)
		{
			sec = 0f;
			QualitySettings.vSyncCount = 0;
			// The cast truncates, so 59.9 becomes a cap of 59.
			Application.targetFrameRate = (int)targetMax;
		}
		else
		{
			sec += Time.deltaTime;
			if (sec >= 30f)
			{
				QualitySettings.vSyncCount = 0;
				Application.targetFrameRate = (int)targetMin;
			}

			if (sec >= 0.5f)
			{
				// After half a second idle, both fields are reread each frame; non-numeric text
				// keeps the previous value.
				if (float.TryParse(MaxFPS.text.Trim(), out float max)) targetMax = max;
				if (float.TryParse(MinFPS.text.Trim(), out float min)) targetMin = min;
			}
		}
	}
}
