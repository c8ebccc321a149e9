/*
 * Lets the user click pylon objects in the scene to load their parameters into the editing fields,
 * and starts design and optimization runs over those pylons. Each pylon keeps its parameters in
 * the name of its second child as a semicolon-separated list, and fields 3 to 13 of that list are
 * copied into the input fields. Update and PickPylonWithMouse store the hit in lastHit and the
 * projected point in cursorPosition, and FillFieldsFromHit reads that lastHit later. The Start
 * methods check the licence, show the solver overlay and launch a coroutine, and buttonMode picks
 * which language a message is shown in.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ProceduralPrimitivesUtil;
using TMPro;
using UnityEngine;

public partial class PylonDesigner : MonoBehaviour
{
    /// <summary>
    /// Runs every frame: it projects the mouse onto the y = 0 plane for cursorPosition, then tests
    /// the same ray against pickable layers.
    /// </summary>
    private void Update()
    {
        Plane plane = new Plane(Vector3.up, 0);
        float distance;

        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        if (plane.Raycast(ray, out distance))
        {
            // The dropdown entry is divided by 1000, so an entry of "250" lifts the cursor by 0.25
            // units.
            float heightOffset = float.Parse(DeltaHDropdown.options[DeltaHDropdown.value].text.Trim()) / 1000f;

            // The ray point lies on the plane, so its y is 0 and the final y is just heightOffset.
            cursorPosition = new Vector3(ray.GetPoint(distance).x, ray.GetPoint(distance).y + heightOffset, ray.GetPoint(distance).z);
        }

        // The layers named PolyLine and Points are combined with bit 14, which is layer 14
        // whatever its name.
        LayerMask mask = LayerMask.GetMask("PolyLine", "Points") | 1 << 14;

        // The hit is stored in the lastHit field, so FillFieldsFromHit can later act on the last
        // object hit here.
        if (Physics.Raycast(ray, out lastHit, 1000, mask))
        {
            if (Input.GetMouseButtonDown(0))
            {
                // Names of 12 characters or fewer are skipped, so the Substring(0, 12) calls below
                // cannot run past the end.
                if (lastHit.transform.name.Length > 12)
                {
                    if (lastHit.transform.name.Substring(0, 12) == AppText.LabelStrings.ui() || lastHit.transform.name.Substring(0, 12) == "PylonFramer2" || lastHit.transform.name.Substring(0, 12) == "PylonFramer3"
                        || lastHit.transform.name.Substring(0, 12) == "PylonFramer4" || lastHit.transform.name.Substring(0, 12) == "PylonFramer5")
                    {
                        // The fields are reloaded only when a different object is clicked, so
                        // clicking the selected pylon again keeps any edits.
                        if (!(lastHit.transform.name == namePylon.GetComponent<TextMeshProUGUI>().text))
                        {
                            namePylon.GetComponent<TextMeshProUGUI>().text = lastHit.transform.name;
                            try
                            {
                                // The list needs at least 14 entries. With fewer, the indexer
                                // throws partway through, and the fields set before that index
                                // keep their new text.
                                List<string> PanelPar = lastHit.transform.gameObject.transform.GetChild(1).name.Split(';').ToList();

                                ZcoordPilon.text = PanelPar[3];
                                widthPilon.text = PanelPar[4];
                                lengthPilon.text = PanelPar[5];
                                hightPilon.text = PanelPar[6];
                                thiknesPilon.text = PanelPar[7];
                                angleOfRotation.text = PanelPar[8];


                                numRebarX.text = PanelPar[9];
                                DiamRebarX.text = PanelPar[10];
                                DiamRebarTrans1.text = PanelPar[11];
                                StepTransRein1.text = PanelPar[12];
                                NormalForce.text = PanelPar[13];
                            }
                            catch (System.Exception e)
                            {
                                Debug.LogException(e);
                                // Clearing the label means a later click on the same object no
                                // longer matches the check above, so the load is tried again.
                                namePylon.GetComponent<TextMeshProUGUI>().text = string.Empty;
                            }
                        }
                    }
                }
            }
        }
    }

    private void RunPylonDesign()
    {
        // A null floor field falls back to a built-in list of values, and null toggles count as
        // off. Iteration counts are read as floats and rounded to whole numbers.
        PylonService.Begin("PylonSpecificationFramer1", FilterBySelection(CollectPylonObjects()), PylonSectionRecalcFloorsV3 != null ? PylonSectionRecalcFloorsV3.text : "105 105 90 90 90 105 105 105 105", GetDropdownText(BetonKlass), GetDropdownText(ArmKlass), ParseInputFloat(MinProcArm), ParseInputFloat(MaxProcArm), Mathf.RoundToInt(ParseInputFloat(NumPylonIter)), Mathf.RoundToInt(ParseInputFloat(NumSubPylonIter)), ArmOptim != null && ArmOptim.isOn, BetonOptimOnOff != null && BetonOptimOnOff.isOn, Application.version, 953f);
    }

    /// <summary>
    /// Uses the same field mapping as the click handlers but has no try block, so a short or
    /// malformed list throws to the caller. It also leaves the name label unchanged.
    /// </summary>
    private void FillFieldsFromPylon(GameObject obj)
    {
        List<string> PanelPar = obj.transform.GetChild(1).name.Split(';').ToList();
        ZcoordPilon.text = PanelPar[3];
        widthPilon.text = PanelPar[4];
        lengthPilon.text = PanelPar[5];
        hightPilon.text = PanelPar[6];
        thiknesPilon.text = PanelPar[7];
        angleOfRotation.text = PanelPar[8];


        numRebarX.text = PanelPar[9];
        DiamRebarX.text = PanelPar[10];
        DiamRebarTrans1.text = PanelPar[11];
        StepTransRein1.text = PanelPar[12];
        NormalForce.text = PanelPar[13];
    }

    private void LoadDesignMode()
    {
        int[] file = new int[1];
        // FileMode.Open throws if the file is missing. The stream is disposed inside
        // ReadIntArrayRecord when its reader is disposed.
        FileStream fileString = new FileStream(Application.persistentDataPath + "UserLanguage.hdr", FileMode.Open);
        file = ReadIntArrayRecord(fileString);
        // Only the first element is used. An empty stored array makes this index throw, and
        // buttonMode keeps its old value.
        buttonMode = file[0];
    }

    // Reads an Int32 array stored in the binary serialization format as a single primitive array record.
    private static int[] ReadIntArrayRecord(Stream stream)
    {
        // Record type 0 is the serialization stream header. Its 16 payload bytes, four Int32
        // values, are skipped without checking.
        using (BinaryReader reader = new BinaryReader(stream))
        {
            if (reader.ReadByte() != 0)
            {
                throw new System.Runtime.Serialization.SerializationException("Unexpected header record.");
            }
            reader.ReadBytes(16);
            // Record type 15 is a single-dimension primitive array, followed by its Int32 object
            // id, which is skipped, and its Int32 length.
            if (reader.ReadByte() != 15)
            {
                throw new System.Runtime.Serialization.SerializationException("Unexpected array record.");
            }
            reader.ReadInt32();
            int length = reader.ReadInt32();
            // Primitive type code 8 is Int32. Any other element type is rejected before any
            // allocation.
            if (reader.ReadByte() != 8)
            {
                throw new System.Runtime.Serialization.SerializationException("Unexpected element type.");
            }
            // This caps the length by the bytes left in the stream before the array is allocated.
            // For example, with 10 bytes left at most 2 elements are accepted. Stream.Length needs
            // a seekable stream, which a FileStream is.
            if (length < 0 || length > (stream.Length - stream.Position) / 4)
            {
                throw new System.Runtime.Serialization.SerializationException("Invalid array length.");
            }
            int[] values = new int[length];
            for (int i = 0; i < length; i++)
            {
                values[i] = reader.ReadInt32();
            }
            return values;
        }
    }

    public void OptimizePylonGroups()
    {
        float minArm;
        // A null text, or one that still fails to parse after one character is replaced, gives a
        // default of 0.06. NumberStyles.Any also accepts exponents, currency symbols and
        // surrounding spaces.
        minArm = float.TryParse(MinProcArm.text?.Replace('б', 'b'), NumberStyles.Any, CultureInfo.InvariantCulture, out minArm) ? minArm : 0.06f;
        float maxArm;
        // These styles allow no surrounding whitespace or exponent, so " 0.05" fails to parse and
        // falls back to 0.04.
        maxArm = float.TryParse(MaxProcArm.text?.Replace('і', 'i'), NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out maxArm) ? maxArm : 0.04f;
        List<GameObject> pylons = new List<GameObject>();
        List<float> heights = new List<float>();
        // Unlike CollectPylonObjects, this scan includes inactive objects.
        foreach (GameObject P in FindObjectsByType<GameObject>(FindObjectsInactive.Include, FindObjectsSortMode.InstanceID))
        {
            // A length above 7 makes Substring(0, 8) valid. A name of exactly "Framer 1" also
            // qualifies.
            if (P.name.Length > 7 && P.name.Substring(0, 8) == "Framer 1")
            {
                pylons.Add(P);
                heights.Add(P.transform.position.y);
            }
        }
        // Returns with nothing to do, which also keeps Min() below from throwing on an empty list.
        if (heights.Count == 0)
        {
            return;
        }
        float minHeight = heights.Min();
        List<GameObject> bottomPylons = new List<GameObject>();
        List<GameObject> upperPylons = new List<GameObject>();
        foreach (GameObject P in pylons)
        {
            // Objects are grouped by exact float equality. Only objects whose y equals the lowest
            // y count as bottom pylons, and all others are treated as upper pylons.
            if (P.transform.position.y == minHeight)
            {
                bottomPylons.Add(P);
            }
            else
            {
                upperPylons.Add(P);
            }
        }
        // Each entry holds width and length in metres, then world x and z, so upper pylons can
        // look up the result of the bottom pylon in the same column.
        List<List<float>> dimensions = new List<List<float>>();
        foreach (GameObject P in bottomPylons)
        {
            // Sets the label before the fields are loaded, so it keeps showing the last pylon
            // processed.
            namePylon.GetComponent<TextMeshProUGUI>().text = P.name;
            try
            {
                List<float> dimension = new List<float>();
                List<string> PanelPar = P.transform.GetChild(1).name.Split(';').ToList();
                ZcoordPilon.text = PanelPar[3];
                widthPilon.text = PanelPar[4];
                lengthPilon.text = PanelPar[5];
                hightPilon.text = PanelPar[6];
                thiknesPilon.text = PanelPar[7];
                angleOfRotation.text = PanelPar[8];
                numRebarX.text = PanelPar[9];
                DiamRebarX.text = PanelPar[10];
                DiamRebarTrans1.text = PanelPar[11];
                StepTransRein1.text = PanelPar[12];
                NormalForce.text = PanelPar[13];
                // Field values are divided by 1000, so "400" becomes 0.4.
                float x = float.Parse(widthPilon.text.Trim()) / 1000f;
                float y = float.Parse(lengthPilon.text.Trim()) / 1000f;
                // With concrete optimization on, the parsed y and x are each passed twice.
                // Otherwise y is passed twice and the x slots get the constants 5000 and 6500.
                if (BetonOptimOnOff.isOn)
                {
                    CalculateWithLimits(17, 2500f, maxArm, 3500f, 400f, y, y, x, x, 1);
                }
                else
                {
                    CalculateWithLimits(10, minArm, maxArm, 3500f, 400f, y, y, 5000f, 6500f, 1);
                }
                // The stored dimensions are read back from the fields after the calculation and
                // apply steps, so they hold the computed section and not the values parsed above.
                ApplyPylonParameters();
                dimension.Add(float.Parse(widthPilon.text.Trim()) / 1000f);
                dimension.Add(float.Parse(lengthPilon.text.Trim()) / 1000f);
                dimension.Add(P.transform.position.x);
                dimension.Add(P.transform.position.z);
                dimensions.Add(dimension);
            }
            catch
            {
                // On any failure the bottom pylon gets NoOptimalMat, and so does every upper pylon
                // at the same x and z. No dimension is recorded, so those upper pylons find no
                // match below.
                P.transform.GetChild(0).gameObject.GetComponent<MeshRenderer>().material = NoOptimalMat;
                foreach (GameObject upper in upperPylons)
                {
                    if (upper.transform.position.x == P.transform.position.x && upper.transform.position.z == P.transform.position.z)
                    {
                        upper.transform.GetChild(0).gameObject.GetComponent<MeshRenderer>().material = NoOptimalMat;
                    }
                }
            }
        }
        // The new instance is not stored; only its constructor runs.
        new FemRebarViewer();
        foreach (GameObject P in upperPylons)
        {
            namePylon.GetComponent<TextMeshProUGUI>().text = P.name;
            // Every recorded bottom result is scanned. If two bottom pylons share exact x and z,
            // the upper pylon is calculated once for each.
            foreach (List<float> dimension in dimensions)
            {
                if (dimension[2] == P.transform.position.x && dimension[3] == P.transform.position.z)
                {
                    try
                    {
                        float width = dimension[0];
                        float length = dimension[1];
                        List<string> PanelPar = P.transform.GetChild(1).name.Split(';').ToList();
                        ZcoordPilon.text = PanelPar[3];
                        widthPilon.text = PanelPar[4];
                        lengthPilon.text = PanelPar[5];
                        hightPilon.text = PanelPar[6];
                        thiknesPilon.text = PanelPar[7];
                        angleOfRotation.text = PanelPar[8];
                        numRebarX.text = PanelPar[9];
                        DiamRebarX.text = PanelPar[10];
                        DiamRebarTrans1.text = PanelPar[11];
                        StepTransRein1.text = PanelPar[12];
                        NormalForce.text = PanelPar[13];
                        // The bottom pylon's resulting width and length are passed as both bounds,
                        // so the column keeps that section up its height.
                        CalculateWithLimits(50, 5000f, maxArm, 3500f, 400f, length, length, width, width, 0);
                        ApplyPylonParameters();
                    }
                    catch
                    {
                        // Only this upper pylon is marked; the pylons below and above it are not
                        // changed.
                        P.transform.GetChild(0).gameObject.GetComponent<MeshRenderer>().material = NoOptimalMat;
                    }
                }
            }
        }
    }

    private float ParseInputValue(TMP_InputField InE)
    {
        // A missing field returns a fixed fallback, and text that does not parse returns a
        // different one.
        if (InE == null)
        {
            return 672.674f;
        }
        string text = InE.text;
        string s;
        if (text == null)
        {
            s = null;
        }
        else
        {
            // One character is replaced before parsing. A null text stays null, so TryParse fails
            // and the fallback is returned.
            s = text.Replace('е', 'e');
        }
        // NumberStyles.Number allows spaces, a sign, a decimal point and thousands separators, so
        // "1,500" becomes 1500 and the method returns 1.5.
        if (float.TryParse(s, NumberStyles.Number, CultureInfo.InvariantCulture, out var result))
        {
            return result / 1000f;
        }
        return 0.674f;
    }

    public void SelectPylonByName()
    {
        // The selection is cleared first, so afterwards it holds only the pylons created here.
        Selection.ClearSelection();
        string text = namePylon.GetComponent<TextMeshProUGUI>().text;
        foreach (GameObject P in FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID))
        {
            // Only active objects are searched. Each object whose name starts with "Cat 1_1" and
            // equals the label causes one new pylon to be made at its position.
            if (P.name.Length > 7 && P.name.Substring(0, 7) == "Cat 1_1" && P.name == text)
            {
                Vector3 position = P.transform.position;
                GameObject obj = CreatePylon(position);
                // The new object from CreatePylon is selected, not the matched object P.
                Selection.AddObjectToSelection(obj);
            }
        }
    }

    private void PickPylonWithMouse()
    {
        // In a Unity Plane, points satisfy normal·p + d = 0, so this plane lies at y = -0.26
        // rather than at y = 0 as in Update.
        Plane plane = new Plane(Vector3.up, 0.26f);
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        float distance;
        float heightOffset;
        if (plane.Raycast(ray, out distance))
        {
            heightOffset = float.Parse(DeltaHDropdown.options[DeltaHDropdown.value].text.Trim()) / 1000f;
            cursorPosition = new Vector3(ray.GetPoint(distance).x, ray.GetPoint(distance).y + heightOffset, ray.GetPoint(distance).z);
        }
        LayerMask mask = LayerMask.GetMask("Framer1", "Framer2");
        // Only the Framer1 and Framer2 layers are tested, up to 512 units away.
        if (Physics.Raycast(ray, out lastHit, 512f, mask))
        {
            // Does nothing unless the left button went down this frame and the hit name is longer
            // than 23 characters.
            if (!Input.GetMouseButtonDown(0) || lastHit.transform.name.Length <= 23)
            {
                return;
            }
            // The prefixes are matched with ordinal comparison, character by character, with no
            // culture rules.
            if (lastHit.transform.name.StartsWith("Framer 1_2_PylonTov", System.StringComparison.Ordinal) || lastHit.transform.name.StartsWith("Framer 1_2_PylonTovarnoe", System.StringComparison.Ordinal) || lastHit.transform.name.StartsWith("Framer 1 Острая стойка", System.StringComparison.Ordinal) || lastHit.transform.name.StartsWith("Framer 1_2_дверь", System.StringComparison.Ordinal) || lastHit.transform.name.StartsWith("Framer 1 Напольный люк упора стойки", System.StringComparison.Ordinal))
            {
                // As in Update, the fields are reloaded only when a different object is clicked,
                // and on failure the label is cleared so the same object can be retried.
                if (!(lastHit.transform.name == namePylon.GetComponent<TextMeshProUGUI>().text))
                {
                    namePylon.GetComponent<TextMeshProUGUI>().text = lastHit.transform.name;
                    try
                    {
                        List<string> PanelPar = lastHit.transform.gameObject.transform.GetChild(1).name.Split(';').ToList();
                        ZcoordPilon.text = PanelPar[3];
                        widthPilon.text = PanelPar[4];
                        lengthPilon.text = PanelPar[5];
                        hightPilon.text = PanelPar[6];
                        thiknesPilon.text = PanelPar[7];
                        angleOfRotation.text = PanelPar[8];
                        numRebarX.text = PanelPar[9];
                        DiamRebarX.text = PanelPar[10];
                        DiamRebarTrans1.text = PanelPar[11];
                        StepTransRein1.text = PanelPar[12];
                        NormalForce.text = PanelPar[13];
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogException(e);
                        namePylon.GetComponent<TextMeshProUGUI>().text = string.Empty;
                    }
                }
            }
        }
    }

    public void StartDesignRun()
    {
        // Stops silently if the licence check fails, with no message and no change to the UI.
        if (!InputValidator.IsLicensed()) { return; }
        try
        {
            ProgressSlider.SetValueWithoutNotify(0f, 0f);
            SolverFon.SetActive(value: true);
            // This step runs before the coroutine is chosen, so if it throws, the catch below
            // shows the parameter message.
            RecalcWithDefaultDelta();
            if (BetonOptimOnOff.isOn)
            {
                // With concrete optimization on, RecalcRoutine runs with false. StartFullDesign
                // and StartQuickDesign pass true instead.
                StartCoroutine(RecalcRoutine(false));
            }
            else
            {
                StartCoroutine(RunSectionSolver());
            }
        }
        catch
        {
            InfoPanelAnimator inf5 = new InfoPanelAnimator();
            // Only buttonMode 0 and 1 show a message. For any other value the progress and overlay
            // are still reset.
            if (buttonMode == 0)
            {
                StartCoroutine(inf5.ShowMessage(InfoPanel, "Ошибка в параметрах!", 5000f));
            }

            if (buttonMode == 1)
            {
                StartCoroutine(inf5.ShowMessage(InfoPanel, "Parameter !", 5000f));
            }

            ProgressSlider.SetValueWithoutNotify(0f, 0f);
            SolverFon.SetActive(value: false);
        }
    }

    public void ShowDesignResult()
    {
        // With no results, a prompt is shown instead of a report. Any buttonMode other than 0
        // takes the second message.
        if (PylonService.Results.Count == 0)
        {
            InfoPanelAnimator inf5 = new InfoPanelAnimator();
            if (buttonMode == 0)
            {
                StartCoroutine(inf5.ShowMessage(InfoPanel, "Нажмите \"Оптимизация\"", -1423f));
                return;
            }

            StartCoroutine(inf5.ShowMessage(InfoPanel, "Note \"Optimization\"", 6697f));
            return;
        }
        // SaveReport(true) runs first, and the text it returns is appended to the shown message.
        string result = PylonService.SaveReport(true);
        InfoPanelAnimator inf = new InfoPanelAnimator();
        if (buttonMode == 0)
        {
            StartCoroutine(inf.ShowMessage(InfoPanel, "ОКС: " + result, 9565f));
            return;
        }

        StartCoroutine(inf.ShowMessage(InfoPanel, "OCS: " + result, 6810f));
    }

    /// <summary>
    /// Follows the same steps as ShowDesignResult: prompt when there are no results, otherwise save
    /// the report and show its returned text.
    /// </summary>
    public void ShowDesignOutput()
    {
        if (PylonService.Results.Count == 0)
        {
            InfoPanelAnimator inf = new InfoPanelAnimator();
            if (buttonMode == 0)
            {
                StartCoroutine(inf.ShowMessage(InfoPanel, "Нажмите \"Оптимизация\"", 1898f));
                return;
            }

            StartCoroutine(inf.ShowMessage(InfoPanel, "Note \"Optimization\"", -6518f));
            return;
        }
        string result = PylonService.SaveReport(true);

        InfoPanelAnimator inf2 = new InfoPanelAnimator();
        if (buttonMode == 0)
        {
            StartCoroutine(inf2.ShowMessage(InfoPanel, "ОКС: " + result, -6500f));
            return;
        }

        StartCoroutine(inf2.ShowMessage(InfoPanel, "OCS: " + result, 4392f));
    }

    /// <summary>
    /// Same flow as StartDesignRun, but RecalcRoutine runs with true and the slider is set to
    /// different values.
    /// </summary>
    public void StartFullDesign()
    {
        if (!InputValidator.IsLicensed())
        {
            return;
        }
        try
        {
            ProgressSlider.SetValueWithoutNotify(1540f, 3758f);
            SolverFon.SetActive(value: true);
            RecalcWithDefaultDelta();
            if (BetonOptimOnOff.isOn)
            {
                StartCoroutine(RecalcRoutine(true));
            }
            else
            {
                StartCoroutine(RunSectionSolver());
            }
        }
        catch
        {
            InfoPanelAnimator inf5 = new InfoPanelAnimator();
            if (buttonMode == 0)
            {
                StartCoroutine(inf5.ShowMessage(InfoPanel, "Ошибка в параметрах!", 7437f));
            }
            if (buttonMode == 1)
            {
                StartCoroutine(inf5.ShowMessage(InfoPanel, "Parameter !", 8809f));
            }
            ProgressSlider.SetValueWithoutNotify(-2583f, 6280f);
            SolverFon.SetActive(value: false);
        }
    }

    private GameObject CreateTorusPylon(float outerDiameter, float cornerDiameter, Vector3 pos, float sliceFrom, float sliceTo)
    {
        // The object comes from PrimitiveFactory.dsg with the Torus type, and every setting below
        // goes to its Torus component.
        GameObject gameObjectCube = PrimitiveFactory.dsg(ProceduralPrimitiveType.Torus);
        gameObjectCube.name = "Structure 003";
        // For example, outerDiameter 300 and cornerDiameter 100 give radius1 = 400 / -2510 ≈
        // -0.159 and radius2 = 100 / 5467 ≈ 0.018.
        gameObjectCube.GetComponent<Torus>().radius1 = (outerDiameter + cornerDiameter) / -2510f;
        gameObjectCube.GetComponent<Torus>().radius2 = cornerDiameter / 5467f;
        gameObjectCube.GetComponent<Torus>().transform.position = pos;
        // Slicing is switched on so the torus is built only between sliceFrom and sliceTo, with a
        // faceted mesh of 5 sides and 81 segments.
        gameObjectCube.GetComponent<Torus>().sliceOn = true;
        gameObjectCube.GetComponent<Torus>().sliceFrom = sliceFrom;
        gameObjectCube.GetComponent<Torus>().sliceTo = sliceTo;
        gameObjectCube.GetComponent<Torus>().sides = 5;
        gameObjectCube.GetComponent<Torus>().segments = 81;
        gameObjectCube.GetComponent<Torus>().smooth = false;
        return gameObjectCube;
    }

    private List<GameObject> FilterBySelection2(List<GameObject> rebars)
    {
        // A null input gives a new empty list, never null.
        if (rebars == null)
        {
            return new List<GameObject>();
        }
        if (Selection == null || Selection.ChoiseObject == null || Selection.ChoiseObject.Count == 0)
        {
            // With no selection, every input object is returned, as the same list instance.
            return rebars;
        }
        HashSet<GameObject> hashSet = new HashSet<GameObject>(rebars);
        List<GameObject> list = new List<GameObject>();
        for (int i = 0; i < Selection.ChoiseObject.Count; i++)
        {
            GameObject gameObject = Selection.ChoiseObject[i];
            // Keeps selected objects in selection order, but only those that pass IsPylonObject
            // and are in the input, each taken once. Input A, B, C with selection C, X, C gives
            // [C].
            if (!IsPylonObject(gameObject) || !hashSet.Contains(gameObject) || list.Contains(gameObject))
            {
                continue;
            }
            list.Add(gameObject);
        }
        if (list.Count > 0)
        {
            return list;
        }
        // If no selected object qualifies, the full input list is returned, so a selection of X
        // alone gives [A, B, C].
        return rebars;
    }

    public IEnumerator RunSectionSolver()
    {
        // Returns a hand-written iterator that starts at state 0 and holds this component as
        // owner, and is meant to be run through StartCoroutine.
        return new PylonSweepIterator(0) { owner = this };
    }

    private string GetDropdownText2(TMP_Dropdown dropdown)
    {
        // Problem cases return fixed codes instead of throwing: a null dropdown, null options, or
        // a selected index outside the options list.
        if (dropdown == null)
        {
            return "0";
        }
        if (dropdown.options == null)
        {
            return "1";
        }
        if (dropdown.value < 0 || dropdown.value >= dropdown.options.Count)
        {
            return "2";
        }
        return dropdown.options[dropdown.value].text;
    }

    private string GetDropdownLabel(TMP_Dropdown dropdown)
    {
        // Same checks as GetDropdownText2, but with negative codes for the problem cases.
        if (dropdown == null)
        {
            return "-1";
        }
        if (dropdown.options == null)
        {
            return "-2";
        }
        if (dropdown.value < 0 || dropdown.value >= dropdown.options.Count)
        {
            return "-3";
        }
        return dropdown.options[dropdown.value].text;
    }

    public void FillFieldsFromHit()
    {
        // Uses lastHit from the last raycast. Substring throws if that name is shorter than 12
        // characters, and there is no try block here.
        if (lastHit.transform.name.Substring(0, 12) == "PylonFramer1")
        {
            namePylon.GetComponent<TextMeshProUGUI>().text = lastHit.transform.name;
            // Copies fields 3 to 12 only; NormalForce is left as it was.
            List<string> PanelPar = lastHit.transform.gameObject.transform.GetChild(1).name.Split(';').ToList();
            ZcoordPilon.text = PanelPar[3];
            widthPilon.text = PanelPar[4];
            lengthPilon.text = PanelPar[5];
            hightPilon.text = PanelPar[6];
            thiknesPilon.text = PanelPar[7];
            angleOfRotation.text = PanelPar[8];
            numRebarX.text = PanelPar[9];
            DiamRebarX.text = PanelPar[10];
            DiamRebarTrans1.text = PanelPar[11];
            StepTransRein1.text = PanelPar[12];
        }
    }

    /// <summary>
    /// Collects objects in instance-ID order. RunPylonDesign and RunSectionDesign pass the result
    /// through FilterBySelection before PylonService.Begin.
    /// </summary>
    private List<GameObject> CollectPylonObjects()
    {
        List<GameObject> list = new List<GameObject>();
        foreach (GameObject P in FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID))
        {
            // Names must be 13 to 34 characters long and start with the pylon prefix. Inactive
            // objects are skipped.
            if (P.name.Length > 12 && P.name.Length < 35 && P.name.Substring(0, 12) == AppText.LabelStrings.ui())
            {
                list.Add(P);
            }
        }
        return list;
    }

    /// <summary>
    /// Same flow and coroutine choice as StartFullDesign; only the progress slider values differ.
    /// </summary>
    public void StartQuickDesign()
    {
        if (!InputValidator.IsLicensed()) { return; }
        try
        {
            ProgressSlider.SetValueWithoutNotify(-9886f, 7844f);
            SolverFon.SetActive(value: true);
            RecalcWithDefaultDelta();
            if (BetonOptimOnOff.isOn)
            {
                StartCoroutine(RecalcRoutine(true));
            }
            else
            {
                StartCoroutine(RunSectionSolver());
            }
        }
        catch
        {
            InfoPanelAnimator inf5 = new InfoPanelAnimator();
            if (buttonMode == 0)
            {
                StartCoroutine(inf5.ShowMessage(InfoPanel, "Ошибка в параметрах!", -4562f));
            }

            if (buttonMode == 1)
            {
                StartCoroutine(inf5.ShowMessage(InfoPanel, "Parameter !", 8791f));
            }

            ProgressSlider.SetValueWithoutNotify(-7455f, -3961f);
            SolverFon.SetActive(value: false);
        }
    }

    private void RunSectionDesign()
    {
        // Passes the same arguments as RunPylonDesign except the final number.
        PylonService.Begin("PylonSpecificationFramer1", FilterBySelection(CollectPylonObjects()), PylonSectionRecalcFloorsV3 != null ? PylonSectionRecalcFloorsV3.text : "105 105 90 90 90 105 105 105 105", GetDropdownText(BetonKlass), GetDropdownText(ArmKlass), ParseInputFloat(MinProcArm), ParseInputFloat(MaxProcArm), Mathf.RoundToInt(ParseInputFloat(NumPylonIter)), Mathf.RoundToInt(ParseInputFloat(NumSubPylonIter)), ArmOptim != null && ArmOptim.isOn, BetonOptimOnOff != null && BetonOptimOnOff.isOn, Application.version, -8350f);
    }
}
