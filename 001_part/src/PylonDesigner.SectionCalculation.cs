/*
 * Reads a pylon section from UI text fields, converts millimetre values to metres by dividing by
 * 1000, runs a JobSolvePilon2 solve and shows the returned figures in InfoPanel. Other members
 * find scene objects by name prefix and name length, read section data from the ';'-separated name
 * of an object's child 1 back into the same fields, group objects by position and height, build
 * rebar torus primitives and export a report from PylonService results. buttonMode is shared
 * state: LoadSavedMode fills it from a saved file, and the message methods pick Russian text for 0
 * and English for 1. CalculateWithLimits writes the section it picks back into the fields, so a
 * later CalculatePylon or CheckPilonV2 checks that section.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using ProceduralPrimitivesUtil;
using TMPro;
using UnityEngine;

public partial class PylonDesigner : MonoBehaviour
{
    /// <summary>
    /// Checks the one section typed into the fields. hlist, blist, Darm and Narm each hold a single
    /// value, so the solver gets one candidate. float.Parse and int.Parse throw on text they cannot
    /// read, so one bad field stops the method before any solve.
    /// </summary>
    public void CalculatePylon()
    {
        int.Parse(NumSubPylonIter.text.Trim());
        float.TryParse(MinProcArm.text.Replace('.', ','), NumberStyles.Any, CultureInfo.InvariantCulture, out var result);
        float.TryParse(MaxProcArm.text.Replace('.', ','), NumberStyles.Any, CultureInfo.InvariantCulture, out var result2);
        // hlist takes the width and blist the length. For example, a width of "400" becomes 0.4f.
        List<float> hlist = new List<float> { float.Parse(widthPilon.text.Trim()) / 1000f };
        List<float> blist = new List<float> { float.Parse(lengthPilon.text.Trim()) / 1000f };
        List<float> darm = new List<float> { float.Parse(DiamRebarX.text.Trim()) / 1000f };
        List<int> narm = new List<int> { int.Parse(numRebarX.text.Trim()) };
        // Length and width in metres fill the two pairs of Solve arguments where
        // CalculateWithLimits passes halfDImaxX, halfDImaxZ, divW and divL.
        float hdistpList = float.Parse(lengthPilon.text.Trim()) / 1000f;
        float Wdist = float.Parse(widthPilon.text.Trim()) / 1000f;
        // ARP, NumIter, N and M are passed as typed, with no division by 1000. Podborcheck is
        // false here and true in CalculateWithLimits.
        JobSolvePilon2 jobSolvePilon = new JobSolvePilon2
        {
            EnableDebug = true,
            Podborcheck = false,
            HP = float.Parse(hightPilon.text.Trim()) / 1000f,
            a = float.Parse(thiknesPilon.text.Trim()) / 1000f,
            ARP = float.Parse(angleOfRotation.text.Trim()),
            DRXT1 = float.Parse(DiamRebarTrans1.text.Trim()) / 1000f,
            STR1 = float.Parse(StepTransRein1.text.Trim()) / 1000f,
            e0 = float.Parse(Excentrisitet.text.Trim()) / 1000f,
            NumIter = int.Parse(NumPylonIter.text.Trim()),
            Fibcr = GetConcreteFactor(),
            N = float.Parse(NormalForce.text.Trim()),
            M = float.Parse(Moment.text.Trim())
        };
        List<float> list = new List<float>();
        jobSolvePilon.Rs = GetArmatureStrength();
        jobSolvePilon.Rb = GetConcreteStrength();
        jobSolvePilon.hlist = hlist;
        jobSolvePilon.blist = blist;
        jobSolvePilon.Darm = darm;
        jobSolvePilon.Narm = narm;
        jobSolvePilon.MinShag = float.Parse(MinShagArm.text.Trim()) / 1000f;
        jobSolvePilon.NumLevel = float.Parse(NumLevel.text.Trim());
        jobSolvePilon.Hplite = float.Parse(PlateH.text.Trim()) / 1000f;
        jobSolvePilon.RbtPliti = GetSlabTensileStrength();
        jobSolvePilon.Karkasi = KarkasiProdav.value;
        // Solve's fixed arguments are 1, 0, 1e8, 0, 1e11 and HR = 1. These are the positions where
        // CalculateWithLimits passes plitn, n, m, q, divn and HR.
        list = jobSolvePilon.Solve(1, 0f, 100000000f, 0f, 100000000000f, hdistpList, hdistpList, Wdist, Wdist, 1);
        // An empty result only writes to the Unity log. InfoPanel is not touched, so the user sees
        // no message.
        if (list.Count == 0)
        {
            Debug.Log("Подходящих сечений не найдено! Необходимо сгруппировать конструкцию.");
            return;
        }
        InfoPanelAnimator animator = new InfoPanelAnimator();
        // The message uses result entries 0, 1, 2, 3, 9 and 10 and shows for 4000. A buttonMode
        // other than 0 or 1 shows nothing.
        if (buttonMode == 0)
        {
            StartCoroutine(animator.ShowMessage(InfoPanel, "коэффициент использования ПЫЛОНА: " + Math.Round(list[1], 3) + "  " + "<===" + " " + Math.Round(list[2], 3) + "  " + "прочность по полным напряжениям" + " " + Math.Round(list[3], 3) + "  " + "прочность НЕ заполнено " + Math.Round(list[0], 2) + "  " + "жесткость(от общей устойчивости): прогиб(см)= " + Math.Round(list[9], 3) + "  " + "| НДС: (Scrack)= " + Math.Round(list[10], 3) + "мм.", 4000f));
        }
        if (buttonMode == 1)
        {
            StartCoroutine(animator.ShowMessage(InfoPanel, "PYLON usage factor:   " + Math.Round(list[1], 3) + "  " + "<===" + " " + Math.Round(list[2], 3) + "  " + "durability at full stresses" + "   " + Math.Round(list[3], 3) + "  " + "durability NOT filled " + Math.Round(list[0], 2) + "  " + "stiffness(from general stability): deflection(cm)= " + Math.Round(list[9], 3) + "  " + "| STRESS-STRAIN: (Scrack)= " + Math.Round(list[10], 3) + "mm.", 4000f));
        }
    }

    /// <summary>
    /// Sets up and runs the same single-candidate solve as CalculatePylon. The differences are the
    /// parsing of MinProcArm and MaxProcArm (a comma becomes a dot, with a narrower NumberStyles),
    /// the log text on an empty result and a message duration of 5000.
    /// </summary>
    public void CheckPilonV2()
    {
        int.Parse(NumSubPylonIter.text.Trim());
        float.TryParse(MinProcArm.text?.Replace(',', '.'), NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var result);
        float.TryParse(MaxProcArm.text?.Replace(',', '.'), NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var result2);
        List<float> hlist = new List<float> { float.Parse(widthPilon.text.Trim()) / 1000f };
        List<float> blist = new List<float> { float.Parse(lengthPilon.text.Trim()) / 1000f };
        List<float> darm = new List<float> { float.Parse(DiamRebarX.text.Trim()) / 1000f };
        List<int> narm = new List<int> { int.Parse(numRebarX.text.Trim()) };
        float hdistpList = float.Parse(lengthPilon.text.Trim()) / 1000f;
        float Wdist = float.Parse(widthPilon.text.Trim()) / 1000f;
        JobSolvePilon2 jobSolvePilon = new JobSolvePilon2
        {
            EnableDebug = true,
            Podborcheck = false,
            HP = float.Parse(hightPilon.text.Trim()) / 1000f,
            a = float.Parse(thiknesPilon.text.Trim()) / 1000f,
            ARP = float.Parse(angleOfRotation.text.Trim()),
            DRXT1 = float.Parse(DiamRebarTrans1.text.Trim()) / 1000f,
            STR1 = float.Parse(StepTransRein1.text.Trim()) / 1000f,
            e0 = float.Parse(Excentrisitet.text.Trim()) / 1000f,
            NumIter = int.Parse(NumPylonIter.text.Trim()),
            Fibcr = GetConcreteFactor(),
            N = float.Parse(NormalForce.text.Trim()),
            M = float.Parse(Moment.text.Trim())
        };
        List<float> list = new List<float>();
        jobSolvePilon.Rs = GetArmatureStrength();
        jobSolvePilon.Rb = GetConcreteStrength();
        jobSolvePilon.hlist = hlist;
        jobSolvePilon.blist = blist;
        jobSolvePilon.Darm = darm;
        jobSolvePilon.Narm = narm;
        jobSolvePilon.MinShag = float.Parse(MinShagArm.text.Trim()) / 1000f;
        jobSolvePilon.NumLevel = float.Parse(NumLevel.text.Trim());
        jobSolvePilon.Hplite = float.Parse(PlateH.text.Trim()) / 1000f;
        jobSolvePilon.RbtPliti = GetSlabTensileStrength();
        jobSolvePilon.Karkasi = KarkasiProdav.value;
        list = jobSolvePilon.Solve(1, 0f, 100000000f, 0f, 100000000000f, hdistpList, hdistpList, Wdist, Wdist, 1);
        if (list.Count == 0)
        {
            Debug.Log("Не надежное сечение!");
            return;
        }
        InfoPanelAnimator animator = new InfoPanelAnimator();
        if (buttonMode == 0)
        {
            StartCoroutine(animator.ShowMessage(InfoPanel, "коэффициент использования ПЫЛОНА: " + Math.Round(list[1], 3) + "  " + "<===" + " " + Math.Round(list[2], 3) + "  " + "прочность по полным напряжениям" + " " + Math.Round(list[3], 3) + "  " + "прочность НЕ заполнено " + Math.Round(list[0], 2) + "  " + "жесткость(от общей устойчивости): прогиб(см)= " + Math.Round(list[9], 3) + "  " + "| НДС: (Scrack)= " + Math.Round(list[10], 3) + "мм.", 5000f));
        }
        if (buttonMode == 1)
        {
            StartCoroutine(animator.ShowMessage(InfoPanel, "PYLON usage factor:   " + Math.Round(list[1], 3) + "  " + "<===" + " " + Math.Round(list[2], 3) + "  " + "durability at full stresses" + "   " + Math.Round(list[3], 3) + "  " + "durability NOT filled " + Math.Round(list[0], 2) + "  " + "stiffness(from general stability): deflection(cm)= " + Math.Round(list[9], 3) + "  " + "| STRESS-STRAIN: (Scrack)= " + Math.Round(list[10], 3) + "mm.", 5000f));
        }
    }

    /// <summary>
    /// Sets buttonMode from the first element of the int array stored in infoDesign.dat under
    /// Application.persistentDataPath. FileMode.Open throws if the file does not exist, and an
    /// empty array throws when index 0 is read.
    /// </summary>
    private void LoadSavedMode()
    {
        int[] array = new int[1];
        FileStream serializationStream = new FileStream(Application.persistentDataPath + "/infoDesign.dat", FileMode.Open);
        // With this binder, any stored type other than int[] raises a SerializationException
        // instead of being built.
        array = (int[])new BinaryFormatter { Binder = new SavedModeBinder() }.Deserialize(serializationStream);
        serializationStream.Close();
        buttonMode = array[0];
    }

    /// <summary>
    /// BindToType compares only the type name, ignoring assemblyName. It resolves just the full
    /// name of int[] ("System.Int32[]") and throws for every other name.
    /// </summary>
    private sealed class SavedModeBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            if (typeName == typeof(int[]).FullName)
            {
                return typeof(int[]);
            }
            throw new SerializationException("Unexpected type in saved settings: " + typeName);
        }
    }

    /// <summary>
    /// Returns false for a null object.
    /// </summary>
    private bool IsPylonObject(GameObject ptl)
    {
        if (ptl == null)
        {
            return false;
        }
        // Checking the length first keeps Substring(0, 12) from throwing. Names must be strictly
        // 13 to 34 characters long, so a bare pylon prefix (12 characters) is rejected.
        if (ptl.name.Length <= 12)
        {
            return false;
        }
        if (ptl.name.Length >= 35)
        {
            return false;
        }
        // The comparison is an ordinal string equality against the value returned by
        // AppText.LabelStrings.ui().
        return ptl.name.Substring(0, 12) == AppText.LabelStrings.ui();
    }

    /// <summary>
    /// Passes the thirteen section and load input fields to PylonService.CreateSnapshotFromInputs.
    /// BuildCurrentSnapshot passes the same fields in the same order.
    /// </summary>
    private PylonReport.PylonSnapshot BuildSnapshot()
    {
        return PylonService.CreateSnapshotFromInputs(widthPilon, lengthPilon, hightPilon, thiknesPilon, angleOfRotation, numRebarX, DiamRebarX, DiamRebarTrans1, StepTransRein1, NormalForce, Moment, ShearForce, Excentrisitet);
    }

    /// <summary>
    /// Accepts only names of 11 to 47 characters that begin with "ModelPylon". The bare
    /// 10-character "ModelPylon" fails the first length check.
    /// </summary>
    private bool IsSupportObject(GameObject ptl)
    {
        if (ptl == null)
        {
            return false;
        }
        if (ptl.name.Length <= 10)
        {
            return false;
        }
        if (ptl.name.Length >= 48)
        {
            return false;
        }
        return ptl.name.Substring(0, 10) == "ModelPylon";
    }

    /// <summary>
    /// Moves cursorPosition onto a horizontal plane, and on a left click loads the section of the
    /// clicked object into the input fields.
    /// </summary>
    private void PickPylonUnderCursor2()
    {
        // The plane's distance argument is the selected dropdown value divided by 500, so a value
        // of 100 gives 0.2.
        Plane plane = new Plane(Vector3.up, float.Parse(DeltaHDropdown.options[DeltaHDropdown.value].text.Trim()) / 500f);
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        if (plane.Raycast(ray, out var enter))
        {
            // The cursor is raised by the dropdown value divided by 20 above the hit point: 5 for
            // a value of 100. If the ray misses the plane, cursorPosition keeps its old value.
            float num = float.Parse(DeltaHDropdown.options[DeltaHDropdown.value].text.Trim()) / 20f;
            cursorPosition = new Vector3(ray.GetPoint(enter).x, ray.GetPoint(enter).y + num, ray.GetPoint(enter).z);
        }
        LayerMask mask = LayerMask.GetMask("ModelPylon02", "ModelPylon");
        // All of these must hold: the ray hits the ModelPylon02 or ModelPylon layer within 15000,
        // the left button went down this frame, the name has one of the listed prefixes, and the
        // name differs from the current label. Clicking the object already shown therefore reloads
        // nothing.
        if (Physics.Raycast(ray, out lastHit, 15000f, mask) && Input.GetMouseButtonDown(0) && lastHit.transform.name.Length > 0 && (lastHit.transform.name.StartsWith("EP_Pref_N", StringComparison.Ordinal) || lastHit.transform.name.StartsWith("EP_Pref_N_top_p", StringComparison.Ordinal) || lastHit.transform.name.StartsWith("EP_Pref_N_0", StringComparison.Ordinal) || lastHit.transform.name.StartsWith("EP_Pref_Z", StringComparison.Ordinal) || lastHit.transform.name.StartsWith("Pylon_", StringComparison.Ordinal)) && lastHit.transform.name != namePylon.GetComponent<TextMeshProUGUI>().text)
        {
            namePylon.GetComponent<TextMeshProUGUI>().text = lastHit.transform.name;
            // A failure, such as a missing child 1 or fewer than 14 parts, is logged and the name
            // label is cleared, so a partly updated panel shows under no column's name.
            try
            {
                // Child 1's name carries the section data as ';'-separated parts, as CreatePylon
                // writes them, read from index 3 up to 13.
                List<string> list = lastHit.transform.gameObject.transform.GetChild(1).name.Split(';').ToList();
                ZcoordPilon.text = list[3];
                widthPilon.text = list[4];
                lengthPilon.text = list[5];
                hightPilon.text = list[6];
                thiknesPilon.text = list[7];
                angleOfRotation.text = list[8];
                numRebarX.text = list[9];
                DiamRebarX.text = list[10];
                DiamRebarTrans1.text = list[11];
                StepTransRein1.text = list[12];
                NormalForce.text = list[13];
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                namePylon.GetComponent<TextMeshProUGUI>().text = string.Empty;
            }
        }
    }

    /// <summary>
    /// Clears the selection, then looks through active objects for names that begin with "Pref" and
    /// equal the label text exactly. For each match it builds a new object with CreatePylon at that
    /// position and selects the new object, not the match. An empty label matches nothing, because
    /// names must be longer than 4 characters.
    /// </summary>
    public void SelectMatchingPylons()
    {
        Selection.ClearSelection();
        string name = namePylon.GetComponent<TextMeshProUGUI>().text;
        GameObject[] array = UnityEngine.Object.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
        for (int i = 0; i < array.Length; i++)
        {
            if (array[i].name.Length > 4 && array[i].name.Substring(0, 4) == "Pref" && array[i].name == name)
            {
                Vector3 position = array[i].transform.position;
                GameObject boxToUrlR = CreatePylon(position);
                Selection.AddObjectToSelection(boxToUrlR);
            }
        }
    }

    /// <summary>
    /// Uses the same part-to-field mapping as the click handler but has no catch. A missing child
    /// 1, or fewer than 14 ';'-separated parts, throws to the caller with some fields already
    /// overwritten.
    /// </summary>
    private void FillFieldsFromName(GameObject prefab)
    {
        List<string> list = prefab.transform.GetChild(1).name.Split(';').ToList();
        ZcoordPilon.text = list[3];
        widthPilon.text = list[4];
        lengthPilon.text = list[5];
        hightPilon.text = list[6];
        thiknesPilon.text = list[7];
        angleOfRotation.text = list[8];
        numRebarX.text = list[9];
        DiamRebarX.text = list[10];
        DiamRebarTrans1.text = list[11];
        StepTransRein1.text = list[12];
        NormalForce.text = list[13];
    }

    /// <summary>
    /// Sorts the y positions and keeps a height only if it is more than 1.2 above the last kept
    /// height. It compares against the last kept height, not the previous one, so 0, 1.0, 2.5, 3.0
    /// gives 0, 2.5, and 0, 1, 2 gives 0, 2. An empty list returns empty.
    /// </summary>
    private List<float> GetUniqueHeights(List<GameObject> ptl)
    {
        List<float> list = ptl.Select((GameObject p) => p.transform.position.y).OrderBy((float x) => x).ToList();
        List<float> list2 = new List<float>();
        foreach (float num in list)
        {
            if (list2.Count == 0)
            {
                list2.Add(num);
            }
            else
            {
                float num2 = list2[list2.Count - 1];
                if (Mathf.Abs(num - num2) > 1.2f)
                {
                    list2.Add(num);
                }
            }
        }
        return list2;
    }

    /// <summary>
    /// Searches for a section instead of checking one. Heights come from inputHList, the two limits
    /// halfDImaxX and halfDImaxZ form blist, diameters come from inputDarm and bar counts from the
    /// fixed list, with Podborcheck on. On success it shows the result and writes the chosen
    /// section into the fields.
    /// </summary>
    public void CalculateWithLimits(int plitn, float n, float m, float q, float divn, float halfDImaxX, float halfDImaxZ, float divW, float divL, int HR)
    {
        // heights and lastError are reset first, so after a failed search heights is empty and
        // lastError holds the message.
        heights = new List<float>();
        lastError = "";
        List<float> list = ParseFloatList(inputHList.text);
        // The same two limits are used as the blist candidates and are also passed to Solve below.
        List<float> item = new List<float>() { halfDImaxX, halfDImaxZ };
        List<float> list2 = ParseFloatList(inputDarm.text);
        List<int> list3 = new List<int>()
        {
            2, 3, 4, 5, 6, 7, 8, 10, 12, 14,
            16, 18, 20, 22, 25, 28, 32, 36, 40, 50,
            60, 80, 100, 200
        };
        // The loop runs exactly once (i = 0).
        for (int i = 0; i < 1; i++)
        {
            JobSolvePilon2 jobSolvePilon = new JobSolvePilon2
            {
                EnableDebug = true,
                Podborcheck = true,
                HP = float.Parse(hightPilon.text.Trim()) / 1000f,
                a = float.Parse(thiknesPilon.text.Trim()) / 1000f,
                ARP = float.Parse(angleOfRotation.text.Trim()),
                DRXT1 = float.Parse(DiamRebarTrans1.text.Trim()) / 1000f,
                STR1 = float.Parse(StepTransRein1.text.Trim()) / 1000f,
                e0 = float.Parse(Excentrisitet.text.Trim()) / 1000f,
                NumIter = int.Parse(NumPylonIter.text.Trim()),
                Fibcr = GetConcreteFactor(),
                N = float.Parse(NormalForce.text.Trim()),
                M = float.Parse(Moment.text.Trim())
            };
            List<float> list4 = new List<float>();
            jobSolvePilon.Rs = GetArmatureStrength();
            jobSolvePilon.Rb = GetConcreteStrength();
            jobSolvePilon.hlist = list;
            jobSolvePilon.blist = item;
            jobSolvePilon.Darm = list2;
            jobSolvePilon.Narm = list3;
            jobSolvePilon.MinShag = float.Parse(MinShagArm.text.Trim()) / 1000f;
            jobSolvePilon.NumLevel = float.Parse(NumLevel.text.Trim());
            jobSolvePilon.Hplite = float.Parse(PlateH.text.Trim()) / 1000f;
            jobSolvePilon.RbtPliti = GetSlabTensileStrength();
            jobSolvePilon.Karkasi = KarkasiProdav.value;
            list4 = jobSolvePilon.Solve(plitn, n, m, q, divn, halfDImaxX, halfDImaxZ, divW, divL, HR);
            // Entries up to 15 are used for the message and 5 to 8 for the write-back. A null
            // result or one with fewer than 37 entries sets lastError and throws
            // InvalidOperationException to the caller.
            if (list4 == null || list4.Count < 37)
            {
                lastError = "Ошибка: не найдены подходящие варианты для заданных входных параметров.";
                throw new InvalidOperationException(lastError);
            }
            // heights receives a new list holding every entry of the result.
            heights = new List<float>(list4);
            InfoPanelAnimator animator = new InfoPanelAnimator();
            if (buttonMode == 0)
            {
                // This message reports entry 15 as an angle of rotation, where the pylon checks
                // report entry 10.
                StartCoroutine(animator.ShowMessage(InfoPanel, "коэффициент использования ПЛИТЫ: " + Math.Round(list4[1], 3) + "  " + "<===" + " " + Math.Round(list4[2], 3) + "  " + "прочность по полным напряжениям" + " " + Math.Round(list4[3], 3) + "  " + "прочность НЕ заполнено " + Math.Round(list4[0], 2) + "  " + "жесткость(от общей устойчивости): прогиб(см)= " + Math.Round(list4[9], 3) + "  " + "| жесткость(от непрерывности): угол поворота: " + Math.Round(list4[15], 3) + "рад.", 4000f));
            }
            if (buttonMode == 1)
            {
                StartCoroutine(animator.ShowMessage(InfoPanel, "SLAB usage factor: " + Math.Round(list4[1], 3) + "  " + "<===" + " " + Math.Round(list4[2], 3) + "  " + "durability at full stresses" + " " + Math.Round(list4[3], 3) + "  " + "durability NOT filled " + Math.Round(list4[0], 2) + "  " + "stiffness(from general stability): deflection(cm)= " + Math.Round(list4[9], 3) + "  " + "| stiffness (from continuity): angle of rotation: " + Math.Round(list4[15], 3) + "rad.", 4000f));
            }
            // Entries 5 and 6 are in metres and are turned back into whole millimetres, so 0.45
            // becomes "450". Entry 7 is rounded as a bar count and entry 8 is converted to
            // millimetres.
            widthPilon.text = Math.Round(list4[5] * 1000f).ToString();
            lengthPilon.text = Math.Round(list4[6] * 1000f).ToString();
            numRebarX.text = Math.Round(list4[7]).ToString();
            DiamRebarX.text = Math.Round(list4[8] * 1000f).ToString();
        }
    }

    private List<GameObject> FindPylonObjects()
    {
        List<GameObject> list = new List<GameObject>();
        // FindObjectsByType skips inactive objects and returns the rest ordered by instance ID.
        GameObject[] array = UnityEngine.Object.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
        foreach (GameObject ptl in array)
        {
            // This uses the same name rule as IsPylonObject: the pylon prefix and a length of
            // 13 to 34.
            if (ptl.name.Length > 12 && ptl.name.Length < 35 && ptl.name.Substring(0, 12) == AppText.LabelStrings.ui())
            {
                list.Add(ptl);
            }
        }
        return list;
    }

    /// <summary>
    /// Uses the same merge as GetUniqueHeights but with a 0.01 tolerance, so only heights that are
    /// practically equal collapse into one level.
    /// </summary>
    private List<float> GetLevelHeights(List<GameObject> ptl)
    {
        List<float> list = ptl.Select((GameObject p) => p.transform.position.y).OrderBy((float x) => x).ToList();
        List<float> list2 = new List<float>();
        foreach (float num in list)
        {
            if (list2.Count == 0)
            {
                list2.Add(num);
            }
            else
            {
                float num2 = list2[list2.Count - 1];
                if (Mathf.Abs(num - num2) > 0.01f)
                {
                    list2.Add(num);
                }
            }
        }
        return list2;
    }

    private PylonReport.PylonSnapshot BuildCurrentSnapshot()
    {
        return PylonService.CreateSnapshotFromInputs(widthPilon, lengthPilon, hightPilon, thiknesPilon, angleOfRotation, numRebarX, DiamRebarX, DiamRebarTrans1, StepTransRein1, NormalForce, Moment, ShearForce, Excentrisitet);
    }

    /// <summary>
    /// Puts objects in the same group when x is within 0.01 of the group's MinOffset and z is
    /// within 0.01 of its MaxOffset. These two fields hold the x and z of the group's first member
    /// and are never updated. Groups keep the order in which they first appear.
    /// </summary>
    private List<PylonGroup> GroupPylonsByPosition(List<GameObject> ptl, List<float> hhdis)
    {
        List<PylonGroup> list = new List<PylonGroup>();
        foreach (GameObject item in ptl)
        {
            float x = item.transform.position.x;
            float z = item.transform.position.z;
            PylonGroup group = null;
            foreach (PylonGroup item2 in list)
            {
                if (Mathf.Abs(item2.MinOffset - x) <= 0.01f && Mathf.Abs(item2.MaxOffset - z) <= 0.01f)
                {
                    group = item2;
                    break;
                }
            }
            if (group == null)
            {
                group = new PylonGroup
                {
                    MinOffset = x,
                    MaxOffset = z
                };
                list.Add(group);
            }
            // Each entry stores its y as Offset and the index FindNearestIndex returns for that y
            // within hhdis.
            PylonEntry item3 = new PylonEntry
            {
                Pylon = item,
                Offset = item.transform.position.y,
                Index = FindNearestIndex(item.transform.position.y, hhdis)
            };
            group.Records.Add(item3);
        }
        foreach (PylonGroup item4 in list)
        {
            // Records in each group are reordered by ascending y, bottom to top.
            item4.Records = item4.Records.OrderBy((PylonEntry p) => p.Offset).ToList();
        }
        return list;
    }

    /// <summary>
    /// Collects active objects whose names are 8 to 64 characters long and begin with "Pylon_S".
    /// </summary>
    private List<GameObject> FindPylonFrames()
    {
        List<GameObject> list = new List<GameObject>();
        GameObject[] array = UnityEngine.Object.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
        foreach (GameObject ptl in array)
        {
            if (ptl.name.Length > 7 && ptl.name.Length < 65 && ptl.name.Substring(0, 7) == "Pylon_S")
            {
                list.Add(ptl);
            }
        }
        return list;
    }

    private void FillFieldsFromPartName(GameObject prefab)
    {
        List<string> list = prefab.transform.GetChild(1).name.Split(';').ToList();
        ZcoordPilon.text = list[3];
        widthPilon.text = list[4];
        lengthPilon.text = list[5];
        hightPilon.text = list[6];
        thiknesPilon.text = list[7];
        angleOfRotation.text = list[8];
        numRebarX.text = list[9];
        DiamRebarX.text = list[10];
        DiamRebarTrans1.text = list[11];
        StepTransRein1.text = list[12];
        NormalForce.text = list[13];
    }

    /// <summary>
    /// Collects active objects whose names are 8 to 59 characters long and begin with "EP_Pref".
    /// </summary>
    private List<GameObject> FindReinforcementObjects()
    {
        List<GameObject> list = new List<GameObject>();
        GameObject[] array = UnityEngine.Object.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
        foreach (GameObject ptl in array)
        {
            if (ptl.name.Length > 7 && ptl.name.Length < 60 && ptl.name.Substring(0, 7) == "EP_Pref")
            {
                list.Add(ptl);
            }
        }
        return list;
    }

    /// <summary>
    /// Builds a partial torus named "BarReinf" centred at cntr and sliced from fl to sl. It has 5
    /// sides, 10 segments and no smoothing. With rep 0.1 and rpr 0.02, radius1 is 0.06 and radius2
    /// is 0.01.
    /// </summary>
    private GameObject CreateRebarTorus(float rep, float rpr, Vector3 cntr, float fl, float sl)
    {
        GameObject gameObject = PrimitiveFactory.CreatePrimitive(ProceduralPrimitivesUtil.ProceduralPrimitiveType.Torus);
        gameObject.name = "BarReinf";
        gameObject.GetComponent<ProceduralPrimitivesUtil.Torus>().radius1 = (rep + rpr) / 2f;
        gameObject.GetComponent<ProceduralPrimitivesUtil.Torus>().radius2 = rpr / 2f;
        gameObject.GetComponent<ProceduralPrimitivesUtil.Torus>().transform.position = cntr;
        gameObject.GetComponent<ProceduralPrimitivesUtil.Torus>().sliceOn = true;
        gameObject.GetComponent<ProceduralPrimitivesUtil.Torus>().sliceFrom = fl;
        gameObject.GetComponent<ProceduralPrimitivesUtil.Torus>().sliceTo = sl;
        gameObject.GetComponent<ProceduralPrimitivesUtil.Torus>().sides = 5;
        gameObject.GetComponent<ProceduralPrimitivesUtil.Torus>().segments = 10;
        gameObject.GetComponent<ProceduralPrimitivesUtil.Torus>().smooth = false;
        return gameObject;
    }

    /// <summary>
    /// With no PylonService results it shows a hint. Otherwise it shows the text returned by
    /// SaveReport(true). Any buttonMode other than 0 gets the English text here.
    /// </summary>
    public void ExportPylonReport()
    {
        if (PylonService.Results.Count == 0)
        {
            InfoPanelAnimator animator = new InfoPanelAnimator();
            if (buttonMode == 0)
            {
                StartCoroutine(animator.ShowMessage(InfoPanel, "Сначала выполните расчет пилонов с расчетом плит!", 4000f));
            }
            else
            {
                StartCoroutine(animator.ShowMessage(InfoPanel, "First, perform the calculation of pylons with the calculation of slabs!", 4000f));
            }
        }
        else
        {
            string texts = PylonService.SaveReport(true);
            InfoPanelAnimator animator2 = new InfoPanelAnimator();
            if (buttonMode == 0)
            {
                StartCoroutine(animator2.ShowMessage(InfoPanel, "Скопируйте отчет и вставьте куда нужно с помощью shift + insert:\n\n\n" + texts, 4000f));
            }
            else
            {
                StartCoroutine(animator2.ShowMessage(InfoPanel, "Copy the report and paste it where you need it using shift + insert:\n\n\n" + texts, 4000f));
            }
        }
    }

    /// <summary>
    /// Runs the same results check and the same SaveReport(true) call as ExportPylonReport, but
    /// returns early on the empty case and shows its messages for 5000.
    /// </summary>
    public void ExportPylonDesignReportHtml_V3()
    {
        if (PylonService.Results.Count == 0)
        {
            InfoPanelAnimator animator = new InfoPanelAnimator();
            if (buttonMode == 0)
            {
                StartCoroutine(animator.ShowMessage(InfoPanel, "ÐŸÐµÑ€ÐµÐ´ ÑÐ¾Ñ…Ñ€Ð°Ð½ÐµÐ½Ð¸ÐµÐ¼ ÑÐ´ÐµÐ»Ð°Ð¹Ñ‚Ðµ Ñ€Ð°ÑÑ‡ÐµÑ‚ Ñ Ñ€Ð°ÑÑ‡ÐµÑ‚Ð¾Ð¼ Ð¿Ð»Ð¸Ñ‚!", 4000f));
            }
            else
            {
                StartCoroutine(animator.ShowMessage(InfoPanel, "Do the calculation with slabs calculation before saving!", 4000f));
            }
            return;
        }
        string texts = PylonService.SaveReport(true);
        InfoPanelAnimator animator2 = new InfoPanelAnimator();
        if (buttonMode == 0)
        {
            StartCoroutine(animator2.ShowMessage(InfoPanel, "ÐžÑ‚Ñ‡Ñ‘Ñ‚ Ð³Ð¾Ñ‚Ð¾Ð²: ÑÐµÐ»ÐµÐºÑ‚Ð¸Ð²Ð½Ñ‹Ð¹ outlier-filter v3 (Ñ€ÐµÐ·ÐµÑ€Ð² Ð²ÐµÑ€Ñ…Ð½ÐµÐ¹ Ñ‚Ð¾Ñ‡ÐºÐ¸). Ð¡ÐºÐ¾Ð¿Ð¸Ñ€ÑƒÐ¹Ñ‚Ðµ Ñ‚ÐµÐºÑÑ‚ Ð¸Ð»Ð¸ Ð»ÐµÐ²Ñ‹Ð¹ Ñ„Ñ€Ð°Ð³Ð¼ÐµÐ½Ñ‚ Ñ‚Ð°Ð±Ð»Ð¸Ñ†Ñ‹ ÑÐµÐ»ÐµÐºÑ‚Ð¸Ð²Ð½Ð¾Ð³Ð¾ Ñ€ÐµÐ·ÑƒÐ»ÑŒÑ‚Ð°Ñ‚Ð° Ñ Ð¿Ð¾Ð¼Ð¾Ñ‰ÑŒÑŽ ctrl + c.\n\n" + texts, 5000f));
        }
        else
        {
            StartCoroutine(animator2.ShowMessage(InfoPanel, "Report ready: selective outlier-filter v3 (top point reserve). Copy the text or left selective result table fragment using ctrl + c.\n\n" + texts, 5000f));
        }
    }

    /// <summary>
    /// Same torus as CreateRebarTorus, but both radii are divided by 26 instead of 2. With rep 2.4
    /// and rpr 0.2, radius1 is 0.1 and radius2 is about 0.0077.
    /// </summary>
    private GameObject CreateScaledTorus(float rep, float rpr, Vector3 cntr, float fl, float sl)
    {
        GameObject gameObject = PrimitiveFactory.CreatePrimitive(ProceduralPrimitivesUtil.ProceduralPrimitiveType.Torus);
        gameObject.name = "BarReinf";
        gameObject.GetComponent<ProceduralPrimitivesUtil.Torus>().radius1 = (rep + rpr) / 26f;
        gameObject.GetComponent<ProceduralPrimitivesUtil.Torus>().radius2 = rpr / 26f;
        gameObject.GetComponent<ProceduralPrimitivesUtil.Torus>().transform.position = cntr;
        gameObject.GetComponent<ProceduralPrimitivesUtil.Torus>().sliceOn = true;
        gameObject.GetComponent<ProceduralPrimitivesUtil.Torus>().sliceFrom = fl;
        gameObject.GetComponent<ProceduralPrimitivesUtil.Torus>().sliceTo = sl;
        gameObject.GetComponent<ProceduralPrimitivesUtil.Torus>().sides = 5;
        gameObject.GetComponent<ProceduralPrimitivesUtil.Torus>().segments = 10;
        gameObject.GetComponent<ProceduralPrimitivesUtil.Torus>().smooth = false;
        return gameObject;
    }

    /// <summary>
    /// Returns "" for a null dropdown, a null options list or a value outside the options range
    /// (for example -1). Otherwise it returns the selected option's text.
    /// </summary>
    private string GetDropdownText(TMP_Dropdown metOptimiz)
    {
        if (metOptimiz == null)
        {
            return "";
        }
        if (metOptimiz.options == null)
        {
            return "";
        }
        if (metOptimiz.value < 0 || metOptimiz.value >= metOptimiz.options.Count)
        {
            return "";
        }
        return metOptimiz.options[metOptimiz.value].text;
    }
}
