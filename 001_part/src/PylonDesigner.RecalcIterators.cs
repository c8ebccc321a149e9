/*
 * Runs two pylon recalculations spread across frames, as explicit iterator state machines that
 * yield a zero-second wait after each pylon so a coroutine driver can update the UI between solver
 * runs. Both read the percent range and sub-iteration count from the designer's input fields, copy
 * a pylon's stored parameters into those fields, run CalculateWithLimits, and log before and after
 * snapshots through PylonService. A pylon that solves is destroyed and one that fails stays in the
 * scene. RecalcRoutineState walks a flat list of name-matched scene objects, with limits taken
 * from each pylon's own size. PylonSweepIterator walks position groups and carries the size of a
 * group's solved pylon down to later entries. Each keeps its list enumerator in a field so Dispose
 * can release it if iteration stops midway.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public partial class PylonDesigner : MonoBehaviour
{
	private sealed partial class RecalcRoutineState : IEnumerator<object>, IEnumerator, IDisposable
	{
		/// <summary>
		/// State 0 runs setup, -3 means the enumerator is live, 1 means suspended after a pylon, 2
		/// means the final wait was yielded, and -1 means running or finished; any other value ends
		/// iteration at once.
		/// </summary>
		bool IEnumerator.MoveNext()
		{
			bool ck = false;
			try
			{
				int num = hki;
				PylonDesigner designer = Owner;
				switch (num)
				{
				case 0:
				{
					hki = -1;
					// A failed TryParse leaves hkl at 0, so this line and the next both fall back
					// to 0; swapping commas for dots lets "12,5" parse as 12.5 under the invariant
					// culture.
					float.TryParse(designer.MinProcArm.text?.Replace(',', '.'), NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out hkl);
					hkm = ((!float.TryParse(designer.MaxProcArm.text?.Replace(',', '.'), NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var result3)) ? 0f : result3);
					// int.Parse throws on empty or non-numeric text; the state is already -1, so
					// the finally block's Dispose releases nothing.
					hkn = int.Parse(designer.NumSubPylonIter.text.Trim());
					List<GameObject> list = new List<GameObject>();
					List<float> list2 = new List<float>();
					GameObject[] array = UnityEngine.Object.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
					for (int i = 0; i < array.Length; i++)
					{
						GameObject gameObject = array[i];
						// Keeps active objects whose name is 13 to 34 characters long and whose
						// first 12 characters equal AppText.LabelStrings.ui().
						if (gameObject.name.Length > 12 && gameObject.name.Length < 35 && gameObject.name.Substring(0, 12) == AppText.LabelStrings.ui())
						{
							list.Add(gameObject);
							list2.Add(gameObject.transform.position.y);
						}
					}
					// When UseDelay is set the list is narrowed by FilterBySelection; otherwise
					// every match is processed.
					if (UseDelay)
					{
						list = designer.FilterBySelection(list);
					}
					hko = list.Count();
					hkp = 0;
					hkq = list.GetEnumerator();
					hki = -3;
					break;
				}
				case 1:
					hki = -3;
					break;
				case 2:
					hki = -1;
					ck = true;
					return false;
				default:
					ck = true;
					return false;
				}
				// Each pass solves one object and returns true, so one pylon is handled per
				// resumption; destroyed entries are skipped without yielding.
				while (hkq.MoveNext())
				{
					GameObject current = hkq.Current;
					if (!current)
					{
						continue;
					}

					designer.namePylon.GetComponent<TextMeshProUGUI>().text = current.name;

					int num3 = 0;
					try
					{
						// The second child's name holds semicolon-separated parameters, and parts
						// 3 to 13 go into the input fields; a name with fewer than 14 parts throws
						// here and reaches the outer catch, which recolors the pylon but logs no
						// result.
						List<string> list3 = current.transform.GetChild(1).name.Split(';', StringSplitOptions.None).ToList();
						designer.ZcoordPilon.text = list3[3];
						designer.widthPilon.text = list3[4];
						designer.lengthPilon.text = list3[5];
						designer.hightPilon.text = list3[6];
						designer.thiknesPilon.text = list3[7];
						designer.angleOfRotation.text = list3[8];
						designer.numRebarX.text = list3[9];
						designer.DiamRebarX.text = list3[10];
						designer.DiamRebarTrans1.text = list3[11];
						designer.StepTransRein1.text = list3[12];
						designer.NormalForce.text = list3[13];
						// The text is divided by 1000, so "400" becomes 0.4; non-numeric text also
						// reaches the outer catch.
						float widthMeters = float.Parse(list3[4].Trim()) / 1000f;
						float lenMeters = float.Parse(list3[5].Trim()) / 1000f;
						PylonReport.PylonSnapshot szCaptureBefore = designer.BuildCalculatorSnapshot();
						try
						{
							// The same length fills both length slots and the same width fills
							// both width slots; SnapTolerance goes where the sweep passes 0.
							designer.CalculateWithLimits(hkn, hkl, hkm, designer.SnapTolerance, 0.75f, lenMeters, lenMeters, widthMeters, widthMeters, 0);
							PylonReport.PylonSnapshot szCaptureAfter = designer.BuildCalculatorSnapshot();
							designer.PylonService.AddResult(current, szCaptureBefore, szCaptureAfter, true, AppText.LabelStrings.fro(), AppText.LabelStrings.frp(), designer.heights, AppText.LabelStrings.jt());
							designer.ApplyPylonParameters();
							num3 = 1;
						}
						catch (Exception ex)
						{
							// A failure is logged with no after-snapshot, and designer.lastError
							// is used instead of the exception message when it has text.
							designer.PylonService.AddResult(current, szCaptureBefore, null, false, AppText.LabelStrings.fro(), AppText.LabelStrings.frq(), designer.heights, string.IsNullOrWhiteSpace(designer.lastError) ? ex.Message : designer.lastError);
							current.transform.GetChild(0).gameObject.GetComponent<MeshRenderer>().material = designer.NoOptimalMat;
							num3 = 0;
						}
					}
					catch
					{
						current.transform.GetChild(0).gameObject.GetComponent<MeshRenderer>().material = designer.NoOptimalMat;
						num3 = 0;
					}
					// Only a solved pylon is destroyed; failed ones keep the NoOptimalMat
					// material.
					if (num3 == 1)
					{
						UnityEngine.Object.Destroy(current);
						num3 = 0;
					}
					// Progress uses the count before it is incremented, so four pylons report 0,
					// 0.25, 0.5 and 0.75.
					designer.ProgressSlider.SetWarningLevels(0f, (float)hkp / (float)hko);
					hkp++;
					hkj = new WaitForSeconds(0f);
					hki = 1;
					ck = true;
					return true;
				}
				// Once every object is done, the enumerator is released, SolverFon is hidden and
				// one last wait is yielded; state 2 then ends iteration.
				ReleaseEnumerator();
				hkq = default(List<GameObject>.Enumerator);
				designer.SolverFon.SetActive(false);
				hkj = new WaitForSeconds(0f);
				hki = 2;
				ck = true;
				return true;
			}
			finally
			{
				// Disposes only when an exception escapes, because every return sets ck first.
				if (!ck)
				{
					((IDisposable)this).Dispose();
				}
			}
		}

		private void ReleaseEnumerator()
		{
			// Setting -1 first keeps a later Dispose from releasing the enumerator a second time.
			hki = -1;
			hkq.Dispose();
		}

		object IEnumerator.Current
		{
			[DebuggerHidden]
			get
			{
				return hkj;
			}
		}

		[DebuggerHidden]
		void IEnumerator.Reset()
		{
			throw new NotSupportedException();
		}

		object IEnumerator<object>.Current
		{
			[DebuggerHidden]
			get
			{
				return hkj;
			}
		}

		[DebuggerHidden]
		void IDisposable.Dispose()
		{
			// Releases the enumerator only in states -3 and 1, the states in which it is live.
			int num = hki;
			if (num == -3 || num == 1)
			{
				try
				{
				}
				finally
				{
					ReleaseEnumerator();
				}
			}
		}
	}

	private sealed class PylonSweepIterator : IEnumerator<object>, IEnumerator, IDisposable
	{
		private int state;

		private object current;

		public PylonDesigner owner;

		private float minPercent;

		private float maxPercent;

		private int subIterations;

		/// <summary>
		/// Floor indices, compared with PylonEntry.Index, whose entries get a full recalculation
		/// even after the group has a reference size.
		/// </summary>
		private HashSet<int> recalcFloors;

		private int total;

		private int processed;

		private List<PylonGroup>.Enumerator groupEnumerator;

		private PylonGroup currentGroup;

		/// <summary>
		/// Width and length read back after the group's last full recalculation; the light path
		/// uses them as fixed limits.
		/// </summary>
		private float lastWidth;

		private float lastLength;

		/// <summary>
		/// False until a full calculation in the current group succeeds; it is reset for each
		/// group.
		/// </summary>
		private bool hasReference;

		/// <summary>
		/// Held in a field so a resumed MoveNext continues within the same group.
		/// </summary>
		private int entryIndex;

		object IEnumerator<object>.Current
		{
			[DebuggerHidden]
			get
			{
				return current;
			}
		}

		private void ReleaseEnumerator()
		{
			state = -1;
			groupEnumerator.Dispose();
		}

		[DebuggerHidden]
		void IDisposable.Dispose()
		{
			int num = state;
			if (num == -3 || num == 1)
			{
				try
				{
				}
				finally
				{
					ReleaseEnumerator();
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

		[DebuggerHidden]
		void IEnumerator.Reset()
		{
			throw new NotSupportedException();
		}

		bool IEnumerator.MoveNext()
		{
			bool dw = false;
			try
			{
				int num = state;
				PylonDesigner designer = owner;
				switch (num)
				{
				case 0:
				{
					state = -1;
					minPercent = ((!float.TryParse(designer.MinProcArm.text?.Replace(',', '.'), NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var result3)) ? 0f : result3);
					maxPercent = ((!float.TryParse(designer.MaxProcArm.text?.Replace(',', '.'), NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var result5)) ? 0f : result5);
					subIterations = int.Parse(designer.NumSubPylonIter.text.Trim());
					List<GameObject> list = designer.FindPylonObjects();
					List<GameObject> list2 = designer.FilterBySelection(list);
					// With nothing selected, the overlay is hidden and iteration ends without
					// yielding.
					if (list2.Count == 0)
					{
						designer.SolverFon.SetActive(false);
						dw = true;
						return false;
					}
					// Level heights come from all pylons, so the count passed to ParseRecalcFloors
					// does not depend on the selection.
					List<float> list3 = designer.GetLevelHeights(list);
					recalcFloors = designer.ParseRecalcFloors(list3.Count);
					List<PylonGroup> list4 = designer.GroupPylonsByPosition(list2, list3);
					total = list2.Count;
					processed = 0;
					groupEnumerator = list4.GetEnumerator();
					state = -3;
					break;
				}
				case 1:
					state = -3;
					break;
				case 2:
					state = -1;
					dw = true;
					return false;
				default:
					dw = true;
					return false;
				}
				// On resume the loop skips MoveNext and increments entryIndex, because the yield
				// returned before the for loop's own increment ran; after yielding at entry 2, the
				// next call continues at entry 3.
				bool resuming = num == 1;
				while (resuming || groupEnumerator.MoveNext())
				{
					if (resuming)
					{
						resuming = false;
						entryIndex++;
					}
					else
					{
						currentGroup = groupEnumerator.Current;
						lastWidth = 0f;
						lastLength = 0f;
						hasReference = false;
						entryIndex = 0;
					}
					for (; entryIndex < currentGroup.Records.Count; entryIndex++)
					{
						PylonEntry entry = currentGroup.Records[entryIndex];
						GameObject pylon = entry.Pylon;
						// Destroyed entries count toward progress but yield nothing.
						if (!pylon)
						{
							processed++;
							continue;
						}
						bool flag = false;
						try
						{
							designer.namePylon.GetComponent<TextMeshProUGUI>().text = pylon.name;
							designer.ReadPylonNameIntoFields(pylon);
							// A full calculation runs for the group's pylons until one succeeds,
							// and for any entry whose Index is in recalcFloors; other entries take
							// the light path.
							bool flag2 = ((!hasReference) ? true : recalcFloors.Contains(entry.Index));
							if (flag2)
							{
								float num8 = designer.ReadMetersField(designer.lengthPilon);
								// A non-positive length falls back to 0.2 before any reference,
								// and to the last solved length after one.
								if (num8 <= 0f)
								{
									num8 = ((!hasReference) ? 0.2f : lastLength);
								}
								// Length is capped by the reference length, and the upper width
								// limit is 3 before a reference and lastWidth after; the lower
								// width limit is 0.2 but never above the upper one, so a lastWidth
								// of 0.15 gives 0.15 for both.
								float num7 = ((!hasReference) ? num8 : Mathf.Min(num8, lastLength));
								float num6 = ((!hasReference) ? 3f : lastWidth);
								float num9 = 0.2f;
								if (num6 < num9)
								{
									num9 = num6;
								}
								PylonReport.PylonSnapshot szCaptureBefore = designer.BuildCalculatorSnapshot();
								try
								{
									designer.CalculateWithLimits(subIterations, minPercent, maxPercent, 0f, 0.75f, num7, num7, num9, num6, 1);
									PylonReport.PylonSnapshot szCaptureAfter = designer.BuildCalculatorSnapshot();
									designer.PylonService.AddResult(pylon, szCaptureBefore, szCaptureAfter, true, AppText.LabelStrings.frr(), AppText.LabelStrings.frs(), designer.heights, AppText.LabelStrings.jt());
									designer.ApplyPylonParameters();
								}
								catch (Exception ex)
								{
									designer.PylonService.AddResult(pylon, szCaptureBefore, null, false, AppText.LabelStrings.frr(), AppText.LabelStrings.frt(), designer.heights, string.IsNullOrWhiteSpace(designer.lastError) ? ex.Message : designer.lastError);
									// Rethrown so the outer catch marks the pylon; hasReference is
									// left unchanged.
									throw;
								}
								// Sizes are read after ApplyPylonParameters, so later entries are
								// bounded by the solved pylon.
								lastWidth = designer.ReadMetersField(designer.widthPilon);
								lastLength = designer.ReadMetersField(designer.lengthPilon);
								hasReference = true;
								flag = true;
							}
							else
							{
								// 0.05 takes the place of minPercent, and the reference length and
								// width fill both slots of each pair.
								float lightLengthMeters = 0.05f;
								PylonReport.PylonSnapshot szCaptureBefore2 = designer.BuildCalculatorSnapshot();
								try
								{
									designer.CalculateWithLimits(subIterations, lightLengthMeters, maxPercent, 0f, 0.75f, lastLength, lastLength, lastWidth, lastWidth, 0);
									PylonReport.PylonSnapshot szCaptureAfter2 = designer.BuildCalculatorSnapshot();
									designer.PylonService.AddResult(pylon, szCaptureBefore2, szCaptureAfter2, true, AppText.LabelStrings.fro(), AppText.LabelStrings.fru(), designer.heights, AppText.LabelStrings.jt());
									designer.ApplyPylonParameters();
									flag = true;
								}
								catch (Exception ex2)
								{
									designer.PylonService.AddResult(pylon, szCaptureBefore2, null, false, AppText.LabelStrings.fro(), AppText.LabelStrings.frq(), designer.heights, string.IsNullOrWhiteSpace(designer.lastError) ? ex2.Message : designer.lastError);
									throw;
								}
							}
						}
						catch
						{
							designer.MarkAsNotOptimal(pylon);
							// ApplyFromIndex runs only when a failure happens before any pylon in the
							// group has succeeded. It gets the index of the next entry.
							if (!hasReference)
							{
								designer.ApplyFromIndex(currentGroup, entryIndex + 1);
							}
						}
						// Every non-null entry yields once, whether it solved or failed.
						if (flag)
						{
							UnityEngine.Object.Destroy(pylon);
						}
						processed++;
						designer.ProgressSlider.SetWarningLevels(0f, (float)processed / (float)total);
						current = new WaitForSeconds(0f);
						state = 1;
						dw = true;
						return true;
					}
					currentGroup = null;
				}
				ReleaseEnumerator();
				groupEnumerator = default(List<PylonGroup>.Enumerator);
				// Forced to 1 because entries skipped as destroyed raise processed without
				// updating the slider.
				designer.ProgressSlider.SetWarningLevels(0f, 1f);
				designer.SolverFon.SetActive(false);
				current = new WaitForSeconds(0f);
				state = 2;
				dw = true;
				return true;
			}
			finally
			{
				if (!dw)
				{
					((IDisposable)this).Dispose();
				}
			}
		}

		[DebuggerHidden]
		public PylonSweepIterator(int initialState)
		{
			state = initialState;
		}
	}
}
