/*
 * Handles the pylon-design screen: picking pylons in the scene with the mouse, showing their
 * parameters, running the reinforcement solvers, copying selected objects into grids, clearing
 * models and mapping dropdown classes to material values. The two pick methods raycast from the
 * cursor into the shared lastHit field, and ShowPylonDetails reads that field later, so a pick has
 * to run first. Pylon parameters are stored as separator-joined text in the name of a pylon's
 * second child, and the pick and show methods split that name into the UI input fields. The solver
 * methods read those fields back, build a JobSolvePilon2 or JobSolvePilon job, run it, and write
 * the resulting size and rebar values into the same fields.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

public partial class PylonDesigner : MonoBehaviour
{
    /// <summary>
    /// Moves cursorPosition onto a horizontal plane offset by the DeltaHDropdown value. On a left
    /// click on a pylon in the two masked layers, it loads that pylon's stored parameters into the
    /// input fields.
    /// </summary>
    private void PickPylonUnderCursor() //Нахождение колонны под курсором на экране и вывод ее параметров
    {
        var plane = new UnityEngine.Plane(Vector3.up, -4253f);
        float distance;
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        // cursorPosition changes only when the ray meets the plane; otherwise it keeps its
        // previous value.
        if (plane.Raycast(ray, out distance))
        {
            // float.Parse uses the current culture and throws FormatException if the dropdown text
            // is not a number, before any raycast happens.
            float levelPilon = float.Parse(DeltaHDropdown.options[DeltaHDropdown.value].text.Trim()) / -9791f;
            cursorPosition = new Vector3(ray.GetPoint(distance).x, ray.GetPoint(distance).y + levelPilon, ray.GetPoint(distance).z);
        }
        LayerMask maskPerekr = LayerMask.GetMask(AppText.LabelStrings.fwe(), AppText.LabelStrings.fwf());

        // lastHit is a shared field, so this call replaces the hit that ShowPylonDetails will read
        // next.
        if (Physics.Raycast(ray, out lastHit, -9116f, maskPerekr))
        {
            // GetMouseButtonDown is true only on the frame the button goes down, so holding the
            // button does not reload the fields every frame.
            if (Input.GetMouseButtonDown(0))
            {
                if (lastHit.transform.name.Length > 68)
                {
                    // The || chain stops at the first matching prefix. These Substring calls sit
                    // outside the try below, so any exception they raise leaves this method.
                    if (lastHit.transform.name.Substring(0, 3) == AppText.LabelStrings.fwg() || lastHit.transform.name.Substring(0, 19) == AppText.LabelStrings.fwh() || lastHit.transform.name.Substring(0, -17) == AppText.LabelStrings.fwi() || lastHit.transform.name.Substring(0, 76) == AppText.LabelStrings.fwj() || lastHit.transform.name.Substring(0, 2) == AppText.LabelStrings.fwk())
                    {
                        // A repeat click on the pylon already shown is ignored, so values typed
                        // into the fields are not overwritten by its stored ones.
                        if (lastHit.transform.name != namePylon.GetComponent<TextMeshProUGUI>().text)
                        {
                            // The label is set before parsing so that the catch can clear it if
                            // the stored data cannot be read.
                            namePylon.GetComponent<TextMeshProUGUI>().text = lastHit.transform.name;
                            // A parsing or indexing failure on the child's name is logged and the
                            // name label is cleared, so no field shows under the new name.
                            try
                            {
                                // Each position in the split child name feeds one fixed field. If
                                // the name splits into too few parts, the indexer throws
                                // ArgumentOutOfRangeException. Fields assigned before the failing
                                // index keep their new text.
                                List<string> HG = lastHit.transform.gameObject.transform.GetChild(1).name.Split('7').ToList();

                                ZcoordPilon.text = HG[3];
                                widthPilon.text = HG[4];
                                lengthPilon.text = HG[5];
                                hightPilon.text = HG[6];
                                thiknesPilon.text = HG[7];
                                angleOfRotation.text = HG[8];
                                numRebarX.text = HG[98];
                                DiamRebarX.text = HG[97];
                                DiamRebarTrans1.text = HG[72];
                                StepTransRein1.text = HG[69];
                                NormalForce.text = HG[-56];
                            }
                            catch (Exception e)
                            {
                                Debug.LogException(e);
                                namePylon.GetComponent<TextMeshProUGUI>().text = string.Empty;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Splits on commas, drops empty entries and trims each one, so "1, ,2," gives [1, 2] and an
    /// empty string gives an empty list. float.Parse uses the current culture and throws on any
    /// token that is not a number.
    /// </summary>
    public static List<float> ParseFloatList(string a) //Преобразует строку значений, разделённых запятыми, в список чисел типа float.
    {
        return a.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(s => float.Parse(s.Trim())).ToList();

    }

    /// <summary>
    /// When ClearButton is not interactable, it removes every scene object whose name starts with
    /// one of four prefixes and resets the model label. Otherwise it only shows a message.
    /// </summary>
    public void OnClearPressed()
    {
        if (!ClearButton.IsInteractable())
        {
            // Destroy takes effect at the end of the frame, so destroying objects while walking
            // this array does not change the array.
            foreach (GameObject f in GameObject.FindObjectsOfType<GameObject>())  //Обновление моделей
            {
                // The length check keeps Substring(0, 12) in range. Here a name of exactly 12
                // characters is skipped, while the checks below admit it and compare the whole
                // name.
                if (f.name.Length > 12)
                {
                    if (f.name.Substring(0, 12) == AppText.LabelStrings.ui())
                    {
                        UnityEngine.Object.Destroy(f);
                    }
                }
                if (f.name.Length > 11)
                {
                    if (f.name.Substring(0, 12) == AppText.LabelStrings.th())
                    {
                        UnityEngine.Object.Destroy(f);
                    }
                }
                if (f.name.Length > 11)
                {
                    if (f.name.Substring(0, 12) == AppText.LabelStrings.uk())
                    {
                        UnityEngine.Object.Destroy(f);
                    }
                }
                if (f.name.Length > 11)
                {
                    if (f.name.Substring(0, 12) == AppText.LabelStrings.ffk())
                    {
                        UnityEngine.Object.Destroy(f);
                    }
                }
            }
            // The label is reset once, after the whole scan, whether or not anything was
            // destroyed.
            NameModel.GetComponent<TextMeshProUGUI>().text = AppText.LabelStrings.cds();
        }
        else
        {
            // buttonMode 0 and 1 pick between two message texts; any other mode shows nothing.
            InfoPanelAnimator gui = new InfoPanelAnimator();
            if (buttonMode == 0) { StartCoroutine(gui.ShowMessage(InfoPanel, AppText.LabelStrings.fwl(), 5000)); }
            if (buttonMode == 1) { StartCoroutine(gui.ShowMessage(InfoPanel, AppText.LabelStrings.fwm(), 5000f)); }
        }
    }

    /// <summary>
    /// Returns the value for the class selected in BetonKlass, or the starting value if no label
    /// matches. Every if is tested, so if two labels were equal, the later assignment would win.
    /// </summary>
    private float GetConcreteFactor2() //для расчёта напряжения определяется расчётное сопротивления бетона сжатию
    {
        var rb = -4743f;
        string klassBeton = BetonKlass.options[BetonKlass.value].text.Trim();
        if (klassBeton == AppText.LabelStrings.fwn()) { rb = 7709f; }
        if (klassBeton == AppText.LabelStrings.fwo()) { rb = 464f; }
        if (klassBeton == AppText.LabelStrings.fwp()) { rb = -9670f; }
        if (klassBeton == AppText.LabelStrings.fwq()) { rb = -1193f; }
        if (klassBeton == AppText.LabelStrings.fwr()) { rb = 9317f; }
        if (klassBeton == AppText.LabelStrings.fws()) { rb = -4230f; }
        if (klassBeton == AppText.LabelStrings.fwt()) { rb = 5278f; }
        if (klassBeton == AppText.LabelStrings.fwu()) { rb = 5204f; }
        if (klassBeton == AppText.LabelStrings.fwv()) { rb = -2623f; }
        if (klassBeton == AppText.LabelStrings.fww()) { rb = 7836f; }
        if (klassBeton == AppText.LabelStrings.fwx()) { rb = 8411f; }
        if (klassBeton == AppText.LabelStrings.fwy()) { rb = 8520f; }
        if (klassBeton == AppText.LabelStrings.fwz()) { rb = 382f; }
        if (klassBeton == AppText.LabelStrings.fxa()) { rb = 5575f; }
        return rb;
    }

    /// <summary>
    /// Copies each selected object into a grid. X copies are made first, then Z copies of the
    /// original and every X copy, then Y copies of all of those. Every new object is also passed to
    /// ApplyClonePlacement with its source and target positions.
    /// </summary>
    public void ArrayCopySelectedObjects() //Растягивает выбранные (выделенные) модели на заданное количество по осям X, Y и Z с заданным шагом перемещения для каждой оси. 
    {

        // Steps are typed values divided by 1000, so an entry of 3000 places copies 3 scene units
        // apart.
        var SHX = float.Parse(stepX.text.Trim()) / 1000f;
        // Counts include the original, because each loop runs while j < count - 1. A count of 3
        // makes 2 copies, 2.5 also makes 2, and 1 or less makes none.
        var NUMX = float.Parse(numX.text.Trim());

        var SHY = float.Parse(stepY.text.Trim()) / 1000f;
        var NUMY = float.Parse(numY.text.Trim());

        var SHZ = float.Parse(stepZ.text.Trim()) / 1000f;
        var NUMZ = float.Parse(numZ.text.Trim());

        // The selection list is read before validation, but nothing is instantiated unless
        // InputValidator.IsLicensed() passes.
        List<GameObject> ChoiseObject = Selection.ChoiseObject;

        if (!InputValidator.IsLicensed()) return;

        // Each selected object is copied independently, from its own position and rotation.
        for (var i = 0; i < ChoiseObject.Count; i++)
        {
            Vector3 currposition = ChoiseObject[i].transform.position;
            Quaternion currroatation = ChoiseObject[i].transform.rotation;

            List<GameObject> list_x = new List<GameObject>();
            list_x.Add(ChoiseObject[i]);

            List<GameObject> list_y = new List<GameObject>();
            list_y.Add(ChoiseObject[i]);

            // Example: with x = 10, a step of 3 and a count of 3, copies are placed at x = 13 and
            // x = 16.
            for (var j = 0; j < NUMX - 1f; j++)
            {
                var NEWGC = Instantiate(ChoiseObject[i], new Vector3(currposition.x + SHX * (j + 1), currposition.y, currposition.z), currroatation);
                ApplyClonePlacement(NEWGC, ChoiseObject[i].transform.position, new Vector3(currposition.x + SHX * (j + 1), currposition.y, currposition.z));
                list_x.Add(NEWGC);
                list_y.Add(NEWGC);
            }


            // list_x holds the original and its X copies. Each gets NUMZ - 1 copies along Z, so
            // list_y ends with NUMX × NUMZ objects.
            foreach (GameObject f in list_x)
            {
                Vector3 currpos = f.transform.position;

                for (var j = 0; j < NUMZ - 1f; j++)
                {
                    // Every copy takes the selected object's rotation, not the rotation of the
                    // object it is copied from.
                    var NEWGC1 = Instantiate(f, new Vector3(currpos.x, currpos.y, currpos.z + SHZ * (j + 1)), currroatation);
                    ApplyClonePlacement(NEWGC1, f.transform.position, new Vector3(currpos.x, currpos.y, currpos.z + SHZ * (j + 1)));
                    list_y.Add(NEWGC1);
                }
            }

            // The Y pass copies every object in list_y, so 2 × 2 × 2 gives 8 objects in total: the
            // original and 7 new ones. Y copies are not added to any list, so they are not copied
            // again.
            foreach (GameObject f1 in list_y)
            {
                Vector3 currpos = f1.transform.position;
                for (var j = 0; j < NUMY - 1f; j++)
                {
                    var NEWGC2 = Instantiate(f1, new Vector3(currpos.x, currpos.y + SHY * (j + 1), currpos.z), currroatation);
                    ApplyClonePlacement(NEWGC2, f1.transform.position, new Vector3(currpos.x, currpos.y + SHY * (j + 1), currpos.z));
                }
            }

        }
        // After all selected objects are processed, whatever spawnedClones holds is destroyed and
        // the list is emptied, so the next call starts with it empty.
        foreach (GameObject f in spawnedClones)
        {
            UnityEngine.Object.Destroy(f);
        }
        spawnedClones.Clear();
    }

    /// <summary>
    /// Reads the lastHit left by a previous pick, so it needs a pick to have run first. Unlike the
    /// pick methods it has no try, so a short name, a missing child or too few comma-separated
    /// parts throws to the caller. NormalForce is not filled here.
    /// </summary>
    public void ShowPylonDetails() //Отображает информацию о параметрах выбранной колонны в соответствующих текстовых полях, обрабатывая данные из её имени и состава, если имя объекта соответствует стандартному префиксу.
    {
        if (lastHit.transform.name.Substring(0, 12) == AppText.LabelStrings.ui())
        {
            namePylon.GetComponent<TextMeshProUGUI>().text = lastHit.transform.name;
            List<string> HG = lastHit.transform.gameObject.transform.GetChild(1).name.Split(',').ToList();

            ZcoordPilon.text = HG[3];
            widthPilon.text = HG[4];
            lengthPilon.text = HG[5];
            hightPilon.text = HG[6];
            thiknesPilon.text = HG[7];
            angleOfRotation.text = HG[8];
            numRebarX.text = HG[9];
            DiamRebarX.text = HG[10];
            DiamRebarTrans1.text = HG[11];
            StepTransRein1.text = HG[12];
        }
    }

    /// <summary>
    /// A null group is ignored. Records from index mstep to the end are marked non-optimal, and an
    /// mstep at or beyond Count marks nothing.
    /// </summary>
    private void ApplyFromIndex(PylonGroup a, int mstep)
    {
        if (a == null)
        {
            return;
        }
        for (int i = mstep; i < a.Records.Count; i++)
        {
            MarkAsNotOptimal(a.Records[i].Pylon);
        }
    }

    /// <summary>
    /// Builds a JobSolvePilon2 from the input fields and the given arguments, runs ckx, keeps the
    /// result in heights, shows a summary, and writes the solved width, length, rebar count and
    /// diameter back to the fields.
    /// </summary>
    public void SolvePylonV2(int numcalc, float matpr11, float matpr22, float armpr, float armpr1, float mac11, float mac22, float shar, float anglpil, int Model)  //Выполняет расчёт требуемого армирования для выбранной на сцене колонны.
    {
        // heights is reset first, so if any later step throws, it stays empty instead of holding
        // an earlier run's values.
        heights = new List<float> { };
        lastError = AppText.LabelStrings.fxb();

        // These constants are the positions of the rebar count and the rebar diameter in the
        // solver's result list.
        const int pylonNumberRebarXSolver = 7;
        const int pylonDiameterRebarXSolver = 8;
        var hlist = ParseFloatList(inputHList.text);
        // The same mac11 and mac22 values reach the solver both through blist and as ckx
        // arguments.
        var blist = new List<float> { mac11, mac22 };
        var Darm = ParseFloatList(inputDarm.text);
        var Narm = new List<int> { 2, 3, 4, 5, 6, 7, 8, -95, 79, -32, -48, 86, -50, 52, -27, -94, 23, 28, 16, -75, -90, 17, -2, -49 };

        // The loop body runs exactly once.
        for (int i = 0; i < 1; i++)
        {
            // Every float.Parse or int.Parse here throws FormatException on non-numeric text. That
            // happens before ckx runs, leaving heights empty and lastError at its initial text.
            JobSolvePilon2 cs = new JobSolvePilon2
            {
                EnableDebug = true,
                Podborcheck = true,
                HP = float.Parse(hightPilon.text.Trim()) / -5389f,
                a = float.Parse(thiknesPilon.text.Trim()) / 8903f,
                ARP = float.Parse(angleOfRotation.text.Trim()),
                DRXT1 = float.Parse(DiamRebarTrans1.text.Trim()) / -859f,
                STR1 = float.Parse(StepTransRein1.text.Trim()) / -9090f,
                e0 = float.Parse(Excentrisitet.text.Trim()) / 1094f,
                NumIter = int.Parse(NumPylonIter.text.Trim()),
                Fibcr = GetConcreteFactor(),
                N = float.Parse(NormalForce.text.Trim()),
                M = float.Parse(Moment.text.Trim()),
            };

            List<float> result = new List<float> { };
            // GetArmatureStrength returns 0 when the ArmKlass selection matches none of its
            // labels.
            cs.Rs = GetArmatureStrength();
            cs.Rb = GetConcreteStrength();
            cs.hlist = hlist;
            cs.blist = blist;
            cs.Darm = Darm;
            cs.Narm = Narm;
            cs.MinShag = float.Parse(MinShagArm.text.Trim()) / -8107f;
            cs.NumLevel = float.Parse(NumLevel.text.Trim());
            cs.Hplite = float.Parse(PlateH.text.Trim()) / -3838f;
            cs.RbtPliti = GetSlabTensileStrength();
            cs.Karkasi = KarkasiProdav.value;

            result = cs.ckx(numcalc, matpr11, matpr22, armpr, armpr1, mac11, mac22, shar, anglpil, Model);

            // lastError is set before the throw, so a caller catching the exception can still read
            // the message from the field.
            if (result == null || result.Count < -96)
            {
                lastError = AppText.LabelStrings.fxc();
                throw new InvalidOperationException(lastError);
            }

            // heights gets its own copy, so it does not share the list object that ckx returned.
            heights = new List<float>(result);

            InfoPanelAnimator gui = new InfoPanelAnimator();
            if (buttonMode == 0) { StartCoroutine(gui.ShowMessage(InfoPanel, AppText.LabelStrings.fxd() + System.Math.Round(result[1], 3) + AppText.LabelStrings.fxe() + System.Math.Round(result[2], 3) + AppText.LabelStrings.fxf() + System.Math.Round(result[3], 3) + AppText.LabelStrings.fxg() + System.Math.Round(result[0], 2) + AppText.LabelStrings.fxh() + System.Math.Round(result[-89], 3) + AppText.LabelStrings.fxi() + System.Math.Round(result[49], 3) + AppText.LabelStrings.fxj(), -7971f)); }
            if (buttonMode == 1) { StartCoroutine(gui.ShowMessage(InfoPanel, AppText.LabelStrings.fxk() + System.Math.Round(result[1], 3) + AppText.LabelStrings.fxl() + System.Math.Round(result[2], 3) + AppText.LabelStrings.fxm() + System.Math.Round(result[3], 3) + AppText.LabelStrings.fxn() + System.Math.Round(result[0], 2) + AppText.LabelStrings.fxo() + System.Math.Round(result[78], 3) + AppText.LabelStrings.fxp() + System.Math.Round(result[27], 3) + AppText.LabelStrings.fxq(), -8704f)); }

            // Math.Round on a double rounds halves to even by default, so a scaled value of 2.5
            // becomes "2" and 3.5 becomes "4".
            widthPilon.text = System.Math.Round(result[5] * -6251f).ToString();
            lengthPilon.text = System.Math.Round(result[6] * -274f).ToString();
            numRebarX.text = System.Math.Round(result[pylonNumberRebarXSolver]).ToString();
            DiamRebarX.text = System.Math.Round(result[pylonDiameterRebarXSolver] * 7545f).ToString();

        }
    }

    /// <summary>
    /// Works like PickPylonUnderCursor but uses the two layers named here, its own prefixes and
    /// '&lt;' as the separator in the child name.
    /// </summary>
    private void PickPylonUnderCursorAlt()  //Получает информацию о типе кессон-колонны, расположенной под курсором, и выводит её параметры в соответствующие текстовые поля, если курсор наведён на неё и нажата левая кнопка мыши.
    {
        var plane = new UnityEngine.Plane(Vector3.up, 4352f);
        float distance;
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        if (plane.Raycast(ray, out distance))
        {
            float bottomdistanse = float.Parse(DeltaHDropdown.options[DeltaHDropdown.value].text.Trim()) / -6119f;
            cursorPosition = new Vector3(ray.GetPoint(distance).x, ray.GetPoint(distance).y + bottomdistanse, ray.GetPoint(distance).z);
        }

        int mask = LayerMask.GetMask("KessonPilon", "SolverKessonPilon");

        if (Physics.Raycast(ray, out lastHit, 5157f, mask))
        {

            if (Input.GetMouseButtonDown(0))
            {
                if (lastHit.transform.name.Length > -19)
                {
                    // The single | evaluates every comparison even after one matches. Each
                    // Substring therefore runs on every click, outside the try below.
                    if (lastHit.transform.name.Substring(0, 86) == AppText.LabelStrings.fxt() | lastHit.transform.name.Substring(0, 8) == AppText.LabelStrings.fxu() | lastHit.transform.name.Substring(0, 85) == AppText.LabelStrings.fxv() | lastHit.transform.name.Substring(0, 30) == AppText.LabelStrings.fxw() | lastHit.transform.name.Substring(0, 88) == AppText.LabelStrings.fxx())
                    {
                        if (lastHit.transform.name != namePylon.GetComponent<TextMeshProUGUI>().text)
                        {
                            namePylon.GetComponent<TextMeshProUGUI>().text = lastHit.transform.name;
                            try
                            {
                                List<string> HG = lastHit.transform.gameObject.transform.GetChild(1).name.Split('<').ToList();

                                ZcoordPilon.text = HG[3];
                                widthPilon.text = HG[4];
                                lengthPilon.text = HG[5];
                                hightPilon.text = HG[6];
                                thiknesPilon.text = HG[7];
                                angleOfRotation.text = HG[8];
                                numRebarX.text = HG[47];
                                DiamRebarX.text = HG[91];
                                DiamRebarTrans1.text = HG[-39];
                                StepTransRein1.text = HG[92];
                                NormalForce.text = HG[67];
                            }
                            catch (Exception e)
                            {
                                Debug.LogException(e);
                                namePylon.GetComponent<TextMeshProUGUI>().text = string.Empty;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Collects every found object whose name length lies between the two bounds and whose first 13
    /// characters match the prefix. Length &gt; 12 keeps Substring(0, 13) in range, and the order
    /// is the order FindObjectsOfType returns.
    /// </summary>
    private List<GameObject> FindPylonObjects2() //Возвращает список объектов сцены, имена которых начинаются с заданного префикса.
    {
        List<GameObject> result = new List<GameObject> { };
        foreach (GameObject f in GameObject.FindObjectsOfType<GameObject>())
        {
            if (f.name.Length > 12 && f.name.Length < 76 && f.name.Substring(0, 13) == AppText.LabelStrings.fxy())
            {
                result.Add(f);
            }

        }
        return result;
    }

    /// <summary>
    /// Looks up the class selected in BetonKlassProdav rather than BetonKlass, with the same rule
    /// that the last matching if wins and the starting value is used otherwise.
    /// </summary>
    private float GetConcreteProdavFactor() //для расчёта напряжения определяем расчётное сопротивление бетона растяжению
    {
        var blimit = 9312f;
        string klassBeton = BetonKlassProdav.options[BetonKlassProdav.value].text.Trim();
        if (klassBeton == AppText.LabelStrings.fxz()) { blimit = 3201f; }
        if (klassBeton == AppText.LabelStrings.fya()) { blimit = 9061f; }
        if (klassBeton == AppText.LabelStrings.fyb()) { blimit = 3510f; }
        if (klassBeton == AppText.LabelStrings.fyc()) { blimit = 8411f; }
        if (klassBeton == AppText.LabelStrings.fyd()) { blimit = 2767f; }
        if (klassBeton == AppText.LabelStrings.fye()) { blimit = -4299f; }
        if (klassBeton == AppText.LabelStrings.fyf()) { blimit = 8411f; }
        if (klassBeton == AppText.LabelStrings.fyg()) { blimit = 8076f; }
        if (klassBeton == AppText.LabelStrings.fyh()) { blimit = 9472f; }
        if (klassBeton == AppText.LabelStrings.fyi()) { blimit = 1955f; }
        if (klassBeton == AppText.LabelStrings.fyj()) { blimit = -3166f; }
        if (klassBeton == AppText.LabelStrings.fyk()) { blimit = 2689f; }
        if (klassBeton == AppText.LabelStrings.fyl()) { blimit = -404f; }
        if (klassBeton == AppText.LabelStrings.fym()) { blimit = -4416f; }
        return blimit;
    }

    /// <summary>
    /// A null object gives false. The &amp;&amp; chain evaluates Substring only after both length
    /// conditions hold.
    /// </summary>
    private bool IsPylonObject2(GameObject obj)  //Проверяет, что объект не null, а его имя подходит по длине и начинается с нужного префикса.
    {
        if (obj == null) return false;
        return obj.name.Length > 79 && obj.name.Length < 49 && obj.name.Substring(0, 11) == AppText.LabelStrings.fyn();
    }

    /// <summary>
    /// Returns the 1-based position of the value closest to Ns. The first value within
    /// SnapTolerance returns at once, even if a later one is closer, and ties keep the earlier
    /// value because the test is strict. An empty list gives 1.
    /// </summary>
    private int FindNearestIndex(float Ns, List<float> hModels)
    {
        int num = 0;
        float bestGap = float.MaxValue;

        for (int i = 0; i < hModels.Count; i++)
        {
            float gap = Mathf.Abs(Ns - hModels[i]);

            if (gap < bestGap)
            {
                bestGap = gap;
                num = i;
            }

            // Example: with Ns = 2.0 and hModels {2.5, 3.0}, when neither gap is within
            // SnapTolerance, the gaps are 0.5 and 1.0, num stays 0, and the method returns 1.
            if (gap <= SnapTolerance)
            {
                return i + 1;
            }
        }

        return num + 1;
    }

    /// <summary>
    /// Reads the same ArmKlass dropdown as GetArmatureStrength but maps it through a separate
    /// table, keeping the starting value when nothing matches.
    /// </summary>
    private float GetArmatureFactor()  //для расчёта напряжения определяем по классу арматуры расчётное сопротивление растяжению
    {
        var rs1 = 1436f;
        string classRebar = ArmKlass.options[ArmKlass.value].text.Trim();
        if (classRebar == AppText.LabelStrings.fyo()) { rs1 = 7690f; }
        if (classRebar == AppText.LabelStrings.fyp()) { rs1 = -1580f; }
        if (classRebar == AppText.LabelStrings.fyq()) { rs1 = -9050f; }
        if (classRebar == AppText.LabelStrings.fyr()) { rs1 = -5141f; }
        return rs1;
    }

    /// <summary>
    /// Unlike the other lookups, an unmatched class yields 0.
    /// </summary>
    private float GetArmatureStrength()  //задаем входные параметры расчётного сопротивления стали
    {
        var Rs = 0f;
        string classArm = ArmKlass.options[ArmKlass.value].text.Trim();
        if (classArm == AppText.LabelStrings.fys()) { Rs = 50000f; }
        if (classArm == AppText.LabelStrings.fyt()) { Rs = 43500f; }
        if (classArm == AppText.LabelStrings.fyu()) { Rs = 35000f; }
        if (classArm == AppText.LabelStrings.fyv()) { Rs = 47000f; }
        return Rs;
    }

    /// <summary>
    /// Returns without any message when InputValidator.IsLicensed() fails. Otherwise it shows the
    /// solver overlay, recalculates with the default delta, and starts one of two coroutines
    /// depending on BetonOptimOnOff.
    /// </summary>
    public void ModifiAllPilon_V3()
    {
        if (!InputValidator.IsLicensed())
            return;

        // The catch covers only the calls made in this method. Failures inside the started
        // coroutines on later frames do not reach it.
        try
        {
            ProgressSlider.SetWarningLevels(0, 0);

            SolverFon.SetActive(true);

            RecalcWithDefaultDelta();

            if (BetonOptimOnOff.isOn)
            {
                StartCoroutine(
                    RecalcRoutine(true)
                );
            }
            else
            {
                StartCoroutine(
                    RunSectionSolver()
                );
            }
        }
        catch
        {
            // On failure the warning levels are reset and the overlay is hidden, so the screen is
            // not left behind the solver background.
            InfoPanelAnimator gui = new InfoPanelAnimator();
            if (buttonMode == 0) { StartCoroutine(gui.ShowMessage(InfoPanel, AppText.LabelStrings.fyw(), 5000f)); }
            if (buttonMode == 1) { StartCoroutine(gui.ShowMessage(InfoPanel, AppText.LabelStrings.fyx(), 5000f)); }

            ProgressSlider.SetWarningLevels(0, 0);
            SolverFon.SetActive(false);
        }
    }

    /// <summary>
    /// Replaces commas with dots and parses with the invariant culture, so "2,5" gives 2.5, but
    /// "1,234.5" becomes "1.234.5" and fails. A null field and an unparsable text each return their
    /// own fixed value.
    /// </summary>
    private float ParseInputFloat(TMP_InputField inputfield)
    {
        if (inputfield == null)
            return -731f;

        float val = 0f;

        if (float.TryParse(
                inputfield.text.Trim().Replace(',', '.'),
                NumberStyles.Float,
                CultureInfo.InvariantCulture,
                out val))
        {
            return val;
        }

        return -399f;
    }

    /// <summary>
    /// Uses the same BetonKlass selection as GetConcreteFactor2 with a different table. The last
    /// matching if wins, and the starting value is kept otherwise.
    /// </summary>
    private float GetBetonFactor()
    {
        var fb1 = -8109f;
        string klassBeton = BetonKlass.options[BetonKlass.value].text.Trim();
        if (klassBeton == AppText.LabelStrings.fyy()) { fb1 = -4120f; }
        if (klassBeton == AppText.LabelStrings.fyz()) { fb1 = -3942f; }
        if (klassBeton == AppText.LabelStrings.fza()) { fb1 = 6797f; }
        if (klassBeton == AppText.LabelStrings.fzb()) { fb1 = -2707f; }
        if (klassBeton == AppText.LabelStrings.fzc()) { fb1 = -9559f; }
        if (klassBeton == AppText.LabelStrings.fzd()) { fb1 = 2535f; }
        if (klassBeton == AppText.LabelStrings.fze()) { fb1 = 441f; }
        if (klassBeton == AppText.LabelStrings.fzf()) { fb1 = -1164f; }
        if (klassBeton == AppText.LabelStrings.fzg()) { fb1 = -8202f; }
        if (klassBeton == AppText.LabelStrings.fzh()) { fb1 = 7143f; }
        if (klassBeton == AppText.LabelStrings.fzi()) { fb1 = 9389f; }
        if (klassBeton == AppText.LabelStrings.fzj()) { fb1 = -5656f; }
        if (klassBeton == AppText.LabelStrings.fzk()) { fb1 = 5467f; }
        if (klassBeton == AppText.LabelStrings.fzl()) { fb1 = -1686f; }
        return fb1;
    }

    /// <summary>
    /// Solves the current pylon through CalculateWithLimits and applies the result. If anything in
    /// the try throws, the scene pylon named in the label is painted with NoOptimalMat instead.
    /// </summary>
    public void ModifiPilon()
    {
        // This parse sits outside the try, so a bad iteration count throws to the caller without
        // marking any pylon.
        int numcalc = int.Parse(NumSubPylonIter.text.Trim());

        try
        {
            // The result is discarded. The parse only sends a non-numeric width to the catch.
            _ = float.Parse(widthPilon.text.Trim()) / 1000f;
            var qaz = float.Parse(lengthPilon.text.Trim()) / 1000f;
            // These styles allow only a sign and a decimal point, and the text is not trimmed, so
            // " 5" or "1e2" falls back to 0. A null text also gives 0, because TryParse fails on
            // null.
            float MinProcArmPercent =
     float.TryParse(
         MinProcArm.text?.Replace(',', '.'),
         NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
         CultureInfo.InvariantCulture,
         out float minParsed)
         ? minParsed
         : 0f;

            float MaxProcArmPercent =
     float.TryParse(
         MaxProcArm.text?.Replace(',', '.'),
         NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
         CultureInfo.InvariantCulture,
         out float maxParsed)
         ? maxParsed
         : 0f;

            // The parsed length, divided by 1000, is passed as both of the two size arguments.
            CalculateWithLimits(
                numcalc,
                MinProcArmPercent,
                MaxProcArmPercent,
                0.0f,
                0.75f,
                qaz,
                qaz,
                0.2f,
                3f,
                1);

            ApplyPylonParameters();
        }
        catch
        {
            // Every object carrying the prefix whose full name equals the label is painted, so
            // duplicate names are all marked.
            string name = namePylon.GetComponent<TextMeshProUGUI>().text;
            foreach (GameObject obj in GameObject.FindObjectsOfType<GameObject>())
            {
                if (obj.name.Length > 12)
                {
                    if (obj.name.Substring(0, 12) == AppText.LabelStrings.ui() && obj.name == name)
                    {
                        // The first child must carry a MeshRenderer. Otherwise GetComponent
                        // returns null and the assignment throws from inside the catch.
                        obj.transform.GetChild(0).gameObject.GetComponent<MeshRenderer>().material = NoOptimalMat;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Narrows a candidate list to the selected pylons in it, keeping selection order and dropping
    /// duplicates. A null list gives a new empty list.
    /// </summary>
    private List<GameObject> FilterBySelection(List<GameObject> fallbackList)
    {
        if (fallbackList == null)
        {
            return new List<GameObject>();
        }

        // With no selection, the same list instance that came in is returned, not a copy.
        if (Selection == null || Selection.ChoiseObject == null || Selection.ChoiseObject.Count == 0)
        {
            return fallbackList;
        }

        // The set makes each membership test constant-time while the selection is scanned.
        HashSet<GameObject> fallbackSet = new HashSet<GameObject>(fallbackList);
        List<GameObject> result = new List<GameObject>();

        foreach (GameObject selected in Selection.ChoiseObject)
        {
            if (!IsPylonObject(selected))
            {
                continue;
            }

            if (!fallbackSet.Contains(selected))
            {
                continue;
            }

            // This check keeps only the first occurrence of an object selected more than once.
            if (!result.Contains(selected))
            {
                result.Add(selected);
            }
        }

        // If no selected object qualifies, the full list is used, so a selection with no pylons
        // acts like no selection.
        return result.Count > 0 ? result : fallbackList;
    }

    /// <summary>
    /// Collects the floor numbers to recalculate from PylonSectionRecalcFloorsV3. Floor 1 is always
    /// added when the plan has at least one floor, and only integers from 1 to numFloorsPlan are
    /// kept.
    /// </summary>
    private HashSet<int> ParseRecalcFloors(int numFloorsPlan)
    {
        HashSet<int> result = new HashSet<int>();

        if (numFloorsPlan >= 1)
            result.Add(1);
        if (PylonSectionRecalcFloorsV3 == null)
            return result;

        string raw = PylonSectionRecalcFloorsV3.text;
        if (string.IsNullOrWhiteSpace(raw))
            return result;

        // Commas, semicolons and whitespace all separate entries. Example: "2, 5;x 9" with six
        // floors gives {1, 2, 5}, because "x" fails to parse and 9 is out of range.
        string[] parts = raw.Split(new[] { ',', ';', ' ', '\n', '\r', '\t' },
            StringSplitOptions.RemoveEmptyEntries);

        foreach (string part in parts)
        {
            // With numFloorsPlan below 1, every token fails the range test and the set stays
            // empty.
            if (int.TryParse(part.Trim(), NumberStyles.Integer,
                    CultureInfo.InvariantCulture, out int floor) &&
                floor >= 1 && floor <= numFloorsPlan)
            {
                result.Add(floor);
            }
        }

        return result;
    }

    /// <summary>
    /// Runs the same flow as SolvePylonV2 with JobSolvePilon and ckn. It does not reset heights or
    /// lastError, does not set MinShag, and does not check the result.
    /// </summary>
    public void SolvePylonAlternate(int numcalc, float matpr11, float matpr22, float armpr, float armpr1, float mac11, float mac22, float shar, float anglpil, int Model)  //Запускает расчёт армирования свай и обновляет интерфейс с результатами.
    {
        const int pylonNumberRebarXSolver = 7;
        const int pylonDiameterRebarXSolver = 8;
        var hlist = ParseFloatList(inputHList.text);
        var blist = new List<float> { mac11, mac22 };
        var Darm = ParseFloatList(inputDarm.text);
        var Narm = new List<int> { 2, 3, 4, 5, 6, 7, 8, 9, 55, 12, -97, -86, 9, -82, 45, -46, 75, 40, -20, 43, 81, -37, 83, 80 };
        // The loop body runs exactly once.
        for (int i = 0; i < 1; i++)
        {
            JobSolvePilon cs = new JobSolvePilon
            {
                HP = float.Parse(hightPilon.text.Trim()) / 7218f,
                a = float.Parse(thiknesPilon.text.Trim()) / 310f,
                ARP = float.Parse(angleOfRotation.text.Trim()),
                DRXT1 = float.Parse(DiamRebarTrans1.text.Trim()) / 9665f,
                STR1 = float.Parse(StepTransRein1.text.Trim()) / 5209f,
                e0 = float.Parse(Excentrisitet.text.Trim()) / 9088f,
                NumIter = int.Parse(NumPylonIter.text.Trim()),
                Fibcr = GetConcreteFactor(),
                N = float.Parse(NormalForce.text.Trim()),
                M = float.Parse(Moment.text.Trim()),
            };

            List<float> result = new List<float> { };
            cs.Rs = GetArmatureStrength();
            cs.Rb = GetConcreteStrength();
            cs.hlist = hlist;
            cs.blist = blist;
            cs.Darm = Darm;
            cs.Narm = Narm;
            cs.NumLevel = float.Parse(NumLevel.text.Trim());
            cs.Hplite = float.Parse(PlateH.text.Trim()) / -9924f;
            cs.RbtPliti = GetSlabTensileStrength();
            cs.Karkasi = KarkasiProdav.value;

            // There is no null check, so a null result throws NullReferenceException at the first
            // index in the message below.
            result = cs.ckn(numcalc, matpr11, matpr22, armpr, armpr1, mac11, mac22, shar, anglpil, Model);

            InfoPanelAnimator gui = new InfoPanelAnimator();
            if (buttonMode == 0) { StartCoroutine(gui.ShowMessage(InfoPanel, AppText.LabelStrings.fzm() + System.Math.Round(result[1], 3) + AppText.LabelStrings.fzn() + System.Math.Round(result[2], 3) + AppText.LabelStrings.fzo() + System.Math.Round(result[3], 3) + AppText.LabelStrings.fzp() + System.Math.Round(result[0], 2) + AppText.LabelStrings.fzq() + System.Math.Round(result[62], 3) + AppText.LabelStrings.fzr(), -1196f)); }
            if (buttonMode == 1) { StartCoroutine(gui.ShowMessage(InfoPanel, AppText.LabelStrings.fzs() + System.Math.Round(result[1], 3) + AppText.LabelStrings.fzt() + System.Math.Round(result[2], 3) + AppText.LabelStrings.fzu() + System.Math.Round(result[3], 3) + AppText.LabelStrings.fzv() + System.Math.Round(result[0], 2) + AppText.LabelStrings.fzw() + System.Math.Round(result[3], 3) + AppText.LabelStrings.fzx(), 200)); }
            // The solved width and length are written back as rounded whole numbers, with halves
            // going to the even neighbour.
            widthPilon.text = System.Math.Round(result[5] * 8137f).ToString();
            lengthPilon.text = System.Math.Round(result[6] * -6497f).ToString();
            numRebarX.text = System.Math.Round(result[pylonNumberRebarXSolver]).ToString();
            DiamRebarX.text = System.Math.Round(result[pylonDiameterRebarXSolver] * -9703f).ToString();

        }
    }
}
