/*
 * Runs the calculation as a Unity coroutine spread over frames, together with a batch driver and a
 * camera helper. CalculateRoutine clears the scene and fixes the camera. It assigns the weight and
 * bias arrays from FemNetEngine to fields of this class, reads the UI inputs and analyses each
 * support group in turn. It then runs SavePylonMasks, MergeWallGroups and GenerateRebarCages, each
 * in its own try block. PoehaliPosle repeats that pipeline several times. The nested DelegateCache
 * holds comparers and per-group sort-and-accumulate workers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using Debug = UnityEngine.Debug;

public partial class CityWallBuilder : MonoBehaviour
{
    private sealed partial class DelegateCache
    {
        /// <summary>
        /// Orders tuples by Item1, then by Item2 on ties; Item3 never affects the order, so (1,2,9)
        /// and (1,2,0) compare equal and (1,3,0) sorts after (1,2,9).
        /// </summary>
        internal int CompareByFirstThenSecond((float, float, float) a, (float, float, float) b)
        {
            int result = a.Item1.CompareTo(b.Item1);
            if (result != 0)
            {
                return result;
            }
            return a.Item2.CompareTo(b.Item2);
        }

        /// <summary>
        /// Compares only Item1; Item2 and Item3 are ignored, so ties on Item1 are equal.
        /// </summary>
        internal int CompareFirst((float, float, float) a, (float, float, float) b)
        {
            return a.Item1.CompareTo(b.Item1);
        }

        internal int CompareSecond((float, float, float) a, (float, float, float) b)
        {
            return a.Item2.CompareTo(b.Item2);
        }

        internal float Identity(float value)
        {
            return value;
        }

        /// <summary>
        /// Sorts the group by Height from highest to lowest, then turns each Load into a running
        /// total. Loads 1, 2, 3 in sorted order become 1, 3, 6, so each record ends up with its own
        /// load plus all loads above it. The signature fits a Parallel.ForEach body, and the group
        /// is changed in place.
        /// </summary>
        internal void SortAndAccumulateAscending(List<PilonRecord> group, ParallelLoopState state, long index)
        {
            // The comparison delegate is created on first use and stored in CompareSegmentsA, so
            // later calls reuse it.
            group.Sort(CompareSegmentsA ?? (CompareSegmentsA = Instance.CompareByKeyDescending));
            double total = 0d;
            foreach (PilonRecord record in group)
            {
                double load = record.Load + total;
                record.Load = load;
                total = load;
            }
        }

        internal int CompareByKeyDescending(PilonRecord a, PilonRecord b)
        {
            return b.Height.CompareTo(a.Height);
        }

        /// <summary>
        /// Does the same work as SortAndAccumulateAscending with its own cached comparer; both
        /// comparers order by Height descending.
        /// </summary>
        internal void SortAndAccumulateDescending(List<PilonRecord> group, ParallelLoopState state, long index)
        {
            group.Sort(CompareSegmentsB ?? (CompareSegmentsB = Instance.CompareByKeyDescendingOrder));
            double total = 0d;
            foreach (PilonRecord record in group)
            {
                double load = record.Load + total;
                record.Load = load;
                total = load;
            }
        }

        internal int CompareByKeyDescendingOrder(PilonRecord a, PilonRecord b)
        {
            return b.Height.CompareTo(a.Height);
        }

        internal bool HasPrefixedName(GameObject obj)
        {
            return obj.name.StartsWith("");
        }
    }

    private struct CellIn { public float x; public float z; public float As; }// Ячейки
    private struct Zone { public float xStart; public float xEnd; public float zStart; public float zEnd; public float maxAs; public float sumAs; }
    private struct ResultData { public float value; public float x; public float z; }
    private struct MomentData { public float value; public float x; public float z; }
    private struct CrackData { public float mask; public float x; public float z; }

    /// <summary>
    /// Each yield return null hands control back for one frame, so the cleared scene and the camera
    /// move are drawn before the heavy work starts.
    /// </summary>
    IEnumerator CalculateRoutine()
    {
        ClearSnartCity();
        yield return null;
        // The camera is placed at a fixed height and angle for the run; the end of the routine
        // puts it back from SavedCameraPosition and SavedCameraRotation.
        Camera.main.transform.position = new Vector3(0, 1000, 0);
        Camera.main.transform.rotation = Quaternion.Euler(-90f, 0, 0);
        yield return null;
        // The start time is taken after the two setup frames, so the reported duration covers only
        // the calculation.
        TimerStartTime = DateTime.UtcNow;

        // These fields are assigned once here, before any group is analysed, so every group in
        // this run works from the same values.
        BaseMatrix1 = FemNetEngine.weights1;
        BaseMatrix2 = FemNetEngine.weights2;
        BaseMatrix3 = FemNetEngine.weights3;
        BaseMatrix4 = FemNetEngine.weights4;
        bias1 = FemNetEngine.bias1;
        bias2 = FemNetEngine.bias2;
        bias3 = FemNetEngine.bias3;
        bias4 = FemNetEngine.bias4;
        FemDisplacementX = FemNetEngine.weights1Mx;
        FemDisplacementY = FemNetEngine.weights2Mx;
        FemReactionX = FemNetEngine.weights3Mx;
        FemReactionY = FemNetEngine.weights4Mx;
        bias1Mx = FemNetEngine.bias1Mx;
        bias2Mx = FemNetEngine.bias2Mx;
        bias3Mx = FemNetEngine.bias3Mx;
        bias4Mx = FemNetEngine.bias4Mx;
        FemMomentX = FemNetEngine.weights1My;
        FemMomentY = FemNetEngine.weights2My;
        FemShearX = FemNetEngine.weights3My;
        FemShearY = FemNetEngine.weights4My;
        bias1My = FemNetEngine.bias1My;
        bias2My = FemNetEngine.bias2My;
        bias3My = FemNetEngine.bias3My;
        bias4My = FemNetEngine.bias4My;

        //Фоновая арматура
        WallThicknessScale = float.Parse(CoverInputField.text) / 1000f;
        // These float.Parse calls use the current culture and sit outside any try block, so a text
        // that does not parse throws and ends the coroutine before any group is analysed; dividing
        // by 1000 scales entered values, e.g. 20 becomes 0.02.
        SectionHeightA = float.Parse(TreshinaDiam.options[TreshinaDiam.value].text.Trim()) / 1000f;
        SectionHeightB = float.Parse(ReserveFactorDropdown.options[ReserveFactorDropdown.value].text.Trim());
        CrackLimitA = GetCrackGapFactor();
        CrackLimitB = GetSectionValues(BetonPlate.options[BetonPlate.value].text.Trim())[1];
        //Для опалубки
        BarDepth = float.Parse(FEMsize.options[FEMsize.value].text.Trim()) / 1000f;
        //Длина и ширина опалубки
        ZoneLength = float.Parse(Shirina.options[Shirina.value].text.Trim()) / 1000f;
        BarSpacing = float.Parse(ShagDop.options[ShagDop.value].text.Trim()) / 1000f;
        RebarDiameter = float.Parse(DiamFona.options[DiamFona.value].text.Trim()) / 1000f;
        RebarSpacingValue = float.Parse(ShagFon.options[ShagFon.value].text.Trim()) / 1000f;
        // Each inner list is analysed as one unit below; empty lists are skipped but still count
        // toward progress.
        List<List<GameObject>> groups = slabSupportFinder.crbPost(400f);

        for (int groupIndex = 0; groupIndex < groups.Count; groupIndex++)
        {
            List<GameObject> group = groups[groupIndex];
            if (group.Count > 0)
            {
                // A failure in one group is logged and the loop moves on, so one bad group does
                // not stop the rest; unloading assets and forcing a full collection after each
                // group frees memory before the next group starts.
                try
                {
                    RunAnalysis(group);
                    Resources.UnloadUnusedAssets();
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
                catch
                {
                    Debug.Log("ошибка с РЕШЕНИЕМ ПЛИТЫ!!!");
                }
            }
            // Progress is reported as groups done over total, e.g. 1/3, 2/3, 3/3 for three groups,
            // and a frame is then yielded so the UI can redraw.
            UpdateProgress(groupIndex + 1, groups.Count);
            yield return null;
        }
        yield return null;

        // The three stages run in this order and each has its own try, so an exception in one is
        // logged and the next still runs.
        try
        {
            SavePylonMasks();
        }
        catch
        {
            Debug.Log("ошибка с РЕШЕНИЕМ ФУНДАМЕНТА!!!");
        }
        yield return null;

        try
        {
            MergeWallGroups();
        }
        catch
        {
            Debug.Log("ошибка с РЕШЕНИЕМ ФОНОВОГО АРМИРОВАНИЯ!!!");
        }
        yield return null;

        try
        {
            GenerateRebarCages();
        }
        catch
        {
            Debug.Log("");
        }

        ClearButton.interactable = true;
        PereklychenieIpyr();
        // The iteration count is shown and then reset, so the next run counts from zero.
        NumFEM.text = NumFEMiter.ToString();
        NumFEMiter = 0;

        DateTime end = DateTime.UtcNow;
        // The text joins whole elapsed seconds, a dot and ProgressStep, so 12.8 s with
        // ProgressStep 3 gives "12.3c"; ProgressStep is then reset for the next run.
        timer.text = (((int)(end - TimerStartTime).TotalSeconds).ToString() + "." + ProgressStep.ToString() + "c");
        ProgressStep = 0;
        yield return null;
        Camera.main.transform.position = SavedCameraPosition;
        Camera.main.transform.rotation = SavedCameraRotation;
        SolveFon.SetActive(false);
    }

    /// <summary>
    /// Runs the full pipeline floor(Npost/10) times. With 35 entered it runs 3 times and writes 0,
    /// 10 and 20 back into Npost before each calculation. Each yield return StartCoroutine waits
    /// for that coroutine to finish, so within one pass CalculateRoutine, cex, CalculateModel and
    /// the screenshot follow each other in order.
    /// </summary>
    public IEnumerator PoehaliPosle()
    {
        float limit = float.Parse(Npost.text.Trim());
        for (int n = 0; n < (int)(limit / 10f); n++)
        {
            yield return new WaitForSeconds(0.5f);
            Npost.text = (n * 10).ToString();

            SolveFon.SetActive(true);

            yield return StartCoroutine(CalculateRoutine());

            SolveFon.SetActive(false);
            yield return new WaitForSeconds(0.5f);
            yield return StartCoroutine(GroundReinforcementPlanner.cex());
            yield return new WaitForSeconds(0.1f);
            SpcfCalculator.CalculateModel();

            Speca.SetActive(true);
            SmartCityManager.ClearSelection();
            yield return new WaitForSeconds(0.5f);
            PanerControl.CaptureScreenShot();

        }
    }

    public IEnumerator GoToTop(GameObject gameObject)
    {

        yield return new WaitForSeconds(0.5f);
        // After half a second the first child's name is split on ';', and it must have at least
        // two fields.
        List<string> kirk = gameObject.transform.GetChild(0).name.Split(';').ToList();

        // Commas become dots and the invariant culture is used, so "12,5" and "12.5" both give
        // 12.5 whatever the machine locale; the second field is passed first to ClearPlaceholder.
        float NUMV = float.Parse(kirk[0].Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture.NumberFormat);


        float rot = float.Parse(kirk[1].Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
        ClearPlaceholder(rot, NUMV);
    }
}
