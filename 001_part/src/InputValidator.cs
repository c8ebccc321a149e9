/*
 * Keeps a cached licence answer and refreshes it in the background. IsLicensed always returns the
 * stored answer at once; when a check is due and none is in flight, it starts
 * LicenseRequestIterator as a coroutine on a LicensePingRunner that lasts across scene loads. The
 * iterator has two steps. In state 0 it marks a request pending and posts the device serial as
 * JSON. In state 1 it stores the answer, schedules the next check and disposes the request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

public static partial class InputValidator
{
	// The licence server, the same one LicenseManager.apiUrl asks.
	public static string apiUrl = "https://license-server.example/validate";

	/// <summary>
	/// Bounds, in seconds, of the random wait between two checks.
	/// </summary>
	private static readonly Vector2 intervalRange=new Vector2(30f, 180f);

	/// <summary>
	/// Starts true, so calls made before the first answer arrives report licensed.
	/// </summary>
	private static bool lastResult=true;

	private static float nextCheckTime=0f;

	private static int daysLeft = int.MaxValue;

	private static bool requestPending=false;

	public static bool IsLicensed()
	{
		// nextCheckTime starts at 0, so the first call always starts a check.
		if (Time.realtimeSinceStartup < nextCheckTime)
		{
			return lastResult;
		}
		// Stops a second coroutine from starting while a request is still waiting for its answer.
		if (requestPending)
		{
			return lastResult;
		}

		LicensePingRunner.Instance.StartCoroutine(CreateLicenseRequest());
		return lastResult;
	}

	private static IEnumerator CreateLicenseRequest()
	{
		return new LicenseRequestIterator(0);
	}

	private sealed partial class LicenseRequestIterator : IEnumerator<object>, IEnumerator, IDisposable
	{
		private int state;

		private object current;

		private string requestText;

		private int requestValue;

		private UnityWebRequest request;

		[DebuggerHidden]
		void IEnumerator.Reset()
		{
			throw new NotSupportedException();
		}

		[DebuggerHidden]
		void IDisposable.Dispose()
		{
			int num = state;
			// Covers states -3, 1 and 2; disposing while the request waits releases it and sets
			// state -1.
			if (num == -3 || (uint)(num - 1) <= 1u)
			{
				try
				{
				}
				finally
				{
					ReleaseRequest();
				}
			}
		}

		object IEnumerator.Current
		{
			[DebuggerHidden]
			get
			{
				return current;
			}
		}

		object IEnumerator<object>.Current
		{
			[DebuggerHidden]
			get
			{
				return current;
			}
		}

		[DebuggerHidden]
		public LicenseRequestIterator(int initialState)
		{
			state = initialState;
		}

		private void ReleaseRequest()
		{
			state = -1;
			request?.Dispose();
		}
	}
}
public static partial class InputValidator
{
	private sealed partial class LicenseRequestIterator
	{
		// Posts the device serial and stores the answer that IsLicensed returns; a network or HTTP
		// error counts as a refusal, as LicenseManager leaves its launch button off. The next check
		// is due after a random 30-180 s.
		bool IEnumerator.MoveNext()
		{
			switch (state)
			{
				case 0:
					requestPending = true;
					requestText = "{\"serial\":\"" + SystemInfo.deviceUniqueIdentifier + "\"}";
					request = UnityWebRequest.PostWwwForm(apiUrl, "");
					request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(requestText));
					request.downloadHandler = new DownloadHandlerBuffer();
					request.SetRequestHeader("Content-Type", "application/json");
					current = request.SendWebRequest();
					state = 1;
					return true;
				case 1:
					if (request.result == UnityWebRequest.Result.Success)
					{
						LicenseResponse response = null;
						try
						{
							response = JsonUtility.FromJson<LicenseResponse>(request.downloadHandler.text);
						}
						catch (Exception)
						{
						}
						// A body that fails to parse, or any status but "valid", gives 0 days. For
						// example, days 12 makes lastResult true and days 0 makes it false.
						requestValue = response != null && response.status == "valid" ? response.days : 0;
						daysLeft = requestValue;
						lastResult = requestValue > 0;
					}
					else
					{
						lastResult = false;
					}
					nextCheckTime = Time.realtimeSinceStartup + UnityEngine.Random.Range(intervalRange.x, intervalRange.y);
					requestPending = false;
					ReleaseRequest();
					return false;
			}
			return false;
		}
	}
}
internal sealed class LicensePingRunner : MonoBehaviour
{
	private static LicensePingRunner instance;

	internal static LicensePingRunner Instance
	{
		get
		{
			// The bool cast uses Unity's destroyed-object check, so a destroyed runner is created
			// again here.
			if ((bool)instance)
			{
				return instance;
			}
			GameObject gameObject = new GameObject(AppText.LabelStrings.gjc());
			UnityEngine.Object.DontDestroyOnLoad(gameObject);
			instance = gameObject.AddComponent<LicensePingRunner>();
			return instance;
		}
	}
}
