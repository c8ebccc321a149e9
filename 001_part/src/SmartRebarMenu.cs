/*
 * Runs the main menu of a Unity scene, all through public handlers wired to UI events. Nineteen
 * tool panels work as one group: each toggle handler asks InputValidator.IsLicensed, then either
 * hides its own panel or shows it and hides the other eighteen. Other handlers act on the scene.
 * They delete or recolour objects chosen by name prefixes from AppText.LabelStrings, parse input
 * fields into related fields or the ground position, refresh slider labels, and open help pages or
 * folders. Start must run first: it reads the language value that InfoSaveCaptures uses, and the
 * isDoing flag is shared between the delete handlers and ChangeMatPlane.
 */
using System;
using System.IO;
using System.Collections;
using System.Globalization;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using TMPro;

/// <summary>
/// The handlers use these Inspector references directly, so any field left unassigned makes the
/// handler that touches it throw.
/// </summary>
public class SmartRebarMenu : MonoBehaviour
{
    /// <summary>
    /// Set once in Start from the first int of the language file. InfoSaveCaptures shows the
    /// English text for 0 and the Russian text for 1; any other value shows nothing.
    /// </summary>
    private int language;
    /// <summary>
    /// Target of the InfoSaveCaptures message. It is a different field from the lowercase infoPanel
    /// below, which only HideInfoPanel uses.
    /// </summary>
    public GameObject InfoPanel;
    /// <summary>
    /// OpenEditPylonPanel copies the text of the selected option into ZcoordPilon on every licensed
    /// click.
    /// </summary>
    public TMP_Dropdown PylonDropdown;

    public TMP_InputField ZcoordPilon;

    /// <summary>
    /// This panel and the panels declared after it, except EditLevelPos, OptionsPanel, ExitPanel
    /// and infoPanel, form the group of nineteen tool panels. Opening one through its handler
    /// switches off the other eighteen. Opening a tool panel never touches the four panels outside
    /// the group.
    /// </summary>
    public GameObject EditPylonPanel;

    public GameObject ArrayPanel;

    public GameObject PlanePanel;
    public GameObject HolePlanePanel;
    public GameObject AreaArm;

    public GameObject PipePanel;
    public GameObject WallPanel;

    public GameObject OsiPanel;
    /// <summary>
    /// Shown by OpenEditLevelPos, which has no toggle. In this class only CloseEditLevelPos
    /// switches it off, and that call also hides all nineteen tool panels.
    /// </summary>
    public GameObject EditLevelPos;
    public GameObject CADpanel;
    public GameObject SaveOpenPanel;
    public GameObject BuildingSolverPanel;
    public GameObject infoPanel;
    public GameObject SpecificationPanel;
    public GameObject OptionsPanel;
    public GameObject MoveObjectsPanel;

    public GameObject ExitPanel;
    public GameObject CombinePanel;
    public GameObject FEMnetPanel;
    public GameObject SmartPylonPanel;
    public GameObject SmartCityPanel;
    public GameObject SmartSoilNetPanel;
    public GameObject DeletePanel;
    /// <summary>
    /// OpenSvaiSubPanel and OpenFoundamentSubPanel swap this panel and FundamentSubPanel, so one is
    /// shown and the other hidden. Neither handler checks the license.
    /// </summary>
    public GameObject SvaiSubPanel;
    public GameObject FundamentSubPanel;
    /// <summary>
    /// OnOffSglagivanieARM makes the Slider on sliderARM interactable exactly while this toggle is
    /// on.
    /// </summary>
    public Toggle TglArmSglagivanie;
    public GameObject sliderARM;
    /// <summary>
    /// ChangedPilonLenth rewrites this text as a multiple of 10, or as the Min/Max length text when
    /// the value falls outside 140..800.
    /// </summary>
    public TMP_InputField PilonLenth;
    /// <summary>
    /// ChangedNumLevel and ChangedNumLevelFEMnet both copy their parsed values into
    /// NumLevelCreatePylon, so whichever of the two changed last decides its text.
    /// </summary>
    public TMP_InputField NumLevelBuildingSolver;
    public TMP_InputField NumLevelCreatePylon;
    public TMP_InputField NumLevelFEMnet;
    /// <summary>
    /// Only XMin and YMin are read, by UpdateBoxColider1, which writes them into the two coordinate
    /// labels.
    /// </summary>
    public BoxSlider ColliderBoxSlider;
    public TextMeshProUGUI CoordXLabel;
    public TextMeshProUGUI CoordYLabel;
    /// <summary>
    /// Each slider is paired with the label after it. UpdateNumIterAndProc writes into six of these
    /// labels and UdnateScale writes into the PNG scale label.
    /// </summary>
    public Slider SliderNumIter;
    public TextMeshProUGUI NumIter;
    public Slider SliderMaxProcDelete;
    public TextMeshProUGUI NumProc;
    public Slider SliderIterSolver;
    public TextMeshProUGUI NumIterSolver;
    public Slider SliderShagCvay;
    public TextMeshProUGUI NumShagCvay;
    public Slider SliderWclay;
    public TextMeshProUGUI NumWclay;
    public Slider SliderRelax;
    public TextMeshProUGUI NumRelax;
    public Slider SliderScalePNG;
    public TextMeshProUGUI NumScalePNG;
    /// <summary>
    /// DeffaultOptionsPylon resets these four fields to their default texts.
    /// </summary>
    public TMP_InputField inputLenth;
    public TMP_InputField inputDarm;
    public TMP_InputField inputNumIter;
    public TMP_InputField inputNumSubIter;
    /// <summary>
    /// Sync keeps these two toggles equal without firing their change events.
    /// </summary>
    public Toggle toggle1;
    public Toggle toggle2;
    /// <summary>
    /// Must carry a Light component. OnOffShadow switches its shadows between Hard and None.
    /// </summary>
    public GameObject lightShadow;
    /// <summary>
    /// ChangeMatPlane puts transparentMaterial on all slab slots when isDoing becomes true, and
    /// normalMaterial when it becomes false.
    /// </summary>
    public Material normalMaterial;
    public Material transparentMaterial;
    /// <summary>
    /// Flipped by each delete handler and by ChangeMatPlane. A delete made between two
    /// ChangeMatPlane calls therefore changes which material the next call picks.
    /// </summary>
    bool isDoing;
    /// <summary>
    /// Re-entry guard for Sync: true only while Sync is updating the two toggles.
    /// </summary>
    bool isDoing2;
    /// <summary>
    /// ChangeGroundPos moves this object vertically. It reads PosGound and Hfound as numbers
    /// divided by 1000.
    /// </summary>
    public GameObject Ground;
    public TMP_InputField PosGound;
    public TMP_InputField Hfound;

    /// <summary>
    /// Shows SvaiSubPanel and hides FundamentSubPanel; OpenFoundamentSubPanel does the reverse. No
    /// license check runs here.
    /// </summary>
    public void OpenSvaiSubPanel()
    {
        SvaiSubPanel.SetActive(true);
        FundamentSubPanel.SetActive(false);
    }

    // Оъединение объектов
    public void OpenCombinePanel()
    {
        // The panel state is read before the license check, so a click without a license changes
        // nothing. activeInHierarchy is false while a parent is inactive, so a panel under a
        // hidden parent counts as closed and the click activates it. a always ends as 1 (shown) or
        // 2 (hidden); it never stays 0.
        int a = 0;
        if (CombinePanel.activeInHierarchy)
        {
            a = 1;
        }
        if (!CombinePanel.activeInHierarchy)
        {
            a = 2;
        }

        bool r;
        r = InputValidator.IsLicensed();

        if (!r)
        {
            return;
        }

        if (a == 1)
        { // закрываем панель
            // Closing changes only this panel; the other tool panels keep whatever state they
            // have.
            CombinePanel.SetActive(false);
        }
        if (a == 2)
        { // показываем панель
            // Opening hides the other eighteen tool panels. For example, clicking this while
            // WallPanel is open leaves only CombinePanel shown.
            CombinePanel.SetActive(true);
            SmartCityPanel.SetActive(false);
            MoveObjectsPanel.SetActive(false);
            SpecificationPanel.SetActive(false);
            BuildingSolverPanel.SetActive(false);
            SaveOpenPanel.SetActive(false);
            CADpanel.SetActive(false);
            OsiPanel.SetActive(false);
            WallPanel.SetActive(false);
            PipePanel.SetActive(false);
            AreaArm.SetActive(false);
            HolePlanePanel.SetActive(false);
            PlanePanel.SetActive(false);
            ArrayPanel.SetActive(false);
            EditPylonPanel.SetActive(false);
            FEMnetPanel.SetActive(false);
            SmartPylonPanel.SetActive(false);
            SmartSoilNetPanel.SetActive(false);
            DeletePanel.SetActive(false);

        }

    }

    // открываем панель AreaArm
    public void OpenAreaArm()
    {
        // Same toggle pattern as OpenCombinePanel: read the state, gate on the license, then
        // either hide AreaArm or show it and hide the other eighteen.
        int a = 0;
        if ((AreaArm.activeInHierarchy))
        {
            a = 1;
        }
        if ((!AreaArm.activeInHierarchy))
        {
            a = 2;
        }

        bool r;
        r = InputValidator.IsLicensed();

        if (!r)
        {
            return;
        }

        if (a == 1)
        { // открыта панель, закрываем
            AreaArm.SetActive(false);
        }
        if (a == 2)
        { // закрыта панель, открываем
            OsiPanel.SetActive(false);
            AreaArm.SetActive(true);
            CombinePanel.SetActive(false);
            MoveObjectsPanel.SetActive(false);
            SpecificationPanel.SetActive(false);
            BuildingSolverPanel.SetActive(false);
            PipePanel.SetActive(false);
            HolePlanePanel.SetActive(false);
            PlanePanel.SetActive(false);
            ArrayPanel.SetActive(false);
            EditPylonPanel.SetActive(false);
            WallPanel.SetActive(false);
            CADpanel.SetActive(false);
            SaveOpenPanel.SetActive(false);
            FEMnetPanel.SetActive(false);
            SmartPylonPanel.SetActive(false);
            SmartCityPanel.SetActive(false);
            SmartSoilNetPanel.SetActive(false);
            DeletePanel.SetActive(false);

        }

    }

    // задать цвет фона сцены
    public void backgroundBlack()
    {
        // Color32(30, 30, 30, 255) is an opaque dark grey. Camera.main is the camera tagged
        // MainCamera, and the colour is visible only where that camera clears to a solid colour.
        Camera.main.backgroundColor = new Color32(30, 30, 30, 255);
    }

    // задать цвет фона сцены
    public void backgroundWhite()
    {
        // Pure white background for the same main camera.
        Camera.main.backgroundColor = Color.white;
    }

    // открыть панель настроек программы
    public void OpenOptionsPanel()
    {
        // No license gate, and the tool panels stay as they are; CloseOptionsPanel hides it again.
        OptionsPanel.SetActive(true);
    }

    // удалить только RC_WALL-объекты
    public void DeleteConcrWall()
    {
        // Flips the shared isDoing flag, so the next ChangeMatPlane call picks the other material
        // even though nothing here changes materials.
        isDoing = !isDoing;
        // Inactive objects are not returned, so walls under hidden parents survive. Sorting by
        // instance ID only fixes the visit order.
        GameObject[] ObjectsInScene = FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
        foreach (GameObject mesh in ObjectsInScene)
        {
            // Names shorter than 12 characters are skipped before the prefix test. A matching
            // object is removed by Destroy at the end of the current frame, together with its
            // children.
            if (mesh.name.Length >= 12)
            {
                if (mesh.name.StartsWith(AppText.LabelStrings.ConcreteWallPrefix()))
                {
                    Destroy(mesh);
                }
            }
        }
    }

    // удалить архитектурные стены
    public void DeleteArchWall()
    {
        // Same as DeleteConcrWall, including the isDoing flip, but with ArchWallPrefix as the name
        // test.
        isDoing = !isDoing;
        GameObject[] ObjectsInScene = FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
        foreach (GameObject mesh in ObjectsInScene)
        {
            // With &&, the length test runs first and short names never reach StartsWith.
            if (mesh.name.Length >= 12 && mesh.name.StartsWith(AppText.LabelStrings.ArchWallPrefix()))
            {
                Destroy(mesh);
            }
        }
    }

    //открыть панель перемещений
    public void OpenMoveObjectsPanel()
    {
        // Same toggle pattern: the state is read first, the license is checked, then
        // MoveObjectsPanel is hidden, or shown with the other eighteen hidden.
        int a = 0;
        if ((MoveObjectsPanel.activeInHierarchy))
        {
            a = 1;
        }
        if ((!MoveObjectsPanel.activeInHierarchy))
        {
            a = 2;
        }

        bool r;
        r = InputValidator.IsLicensed();//проверяем условие

        if (!r)
        {
            return;
        }

        if (a == 1)
        { // закрываем панель
            MoveObjectsPanel.SetActive(false);
        }
        if (a == 2)
        { // показываем панель
            MoveObjectsPanel.SetActive(true);
            SmartCityPanel.SetActive(false);
            CombinePanel.SetActive(false);
            SpecificationPanel.SetActive(false);
            BuildingSolverPanel.SetActive(false);
            SaveOpenPanel.SetActive(false);
            CADpanel.SetActive(false);
            OsiPanel.SetActive(false);
            WallPanel.SetActive(false);
            PipePanel.SetActive(false);
            AreaArm.SetActive(false);
            HolePlanePanel.SetActive(false);
            PlanePanel.SetActive(false);
            ArrayPanel.SetActive(false);
            EditPylonPanel.SetActive(false);
            FEMnetPanel.SetActive(false);
            SmartPylonPanel.SetActive(false);
            SmartSoilNetPanel.SetActive(false);
            DeletePanel.SetActive(false);
        }
    }

    // открыть через кнопку панель Specification
    public void OpenSpecificationPanelPanel()
    {
        // Same toggle pattern for SpecificationPanel. Opening it hides the other eighteen tool
        // panels.
        int a = 0;
        if ((SpecificationPanel.activeInHierarchy))
        {
            a = 1;
        }
        if ((!SpecificationPanel.activeInHierarchy))
        {
            a = 2;
        }

        bool r;
        r = InputValidator.IsLicensed();

        if (!r)
        {
            return;
        }


        if (a == 1)
        { // закрываем панель
            SpecificationPanel.SetActive(false);
        }
        if (a == 2)
        { // показываем панель
            SpecificationPanel.SetActive(true);
            SmartCityPanel.SetActive(false);
            CombinePanel.SetActive(false);
            MoveObjectsPanel.SetActive(false);
            BuildingSolverPanel.SetActive(false);
            SaveOpenPanel.SetActive(false);
            CADpanel.SetActive(false);
            OsiPanel.SetActive(false);
            WallPanel.SetActive(false);
            PipePanel.SetActive(false);
            AreaArm.SetActive(false);
            HolePlanePanel.SetActive(false);
            PlanePanel.SetActive(false);
            ArrayPanel.SetActive(false);
            EditPylonPanel.SetActive(false);
            FEMnetPanel.SetActive(false);
            SmartPylonPanel.SetActive(false);
            SmartSoilNetPanel.SetActive(false);
            DeletePanel.SetActive(false);
        }
    }


    // убрать все сваи
    public void DeletePylons()
    {
        // Removes active objects whose names have at least 12 characters and start with
        // PylonPrefix; it also flips isDoing.
        isDoing = !isDoing;
        GameObject[] ObjectsInScene = FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
        foreach (GameObject mesh in ObjectsInScene)
        {
            if (mesh.name.Length >= 12)
            {
                if (mesh.name.StartsWith(AppText.LabelStrings.PylonPrefix()))
                {
                    Destroy(mesh);
                }
            }
        }
    }

    //открыть параметры стен
    public void OpenWallPanel()
    {
        // Same toggle pattern for WallPanel. Opening it hides the other eighteen tool panels.
        int a = 0;
        if ((WallPanel.activeInHierarchy))
        {
            a = 1;
        }
        if ((!WallPanel.activeInHierarchy))
        {
            a = 2;
        }

        bool r;
        r = InputValidator.IsLicensed();

        if (!r)
        {
            return;
        }


        if (a == 1)
        { // закрываем панель
            WallPanel.SetActive(false);
        }
        if (a == 2)
        { // показываем панель
            OsiPanel.SetActive(false);
            BuildingSolverPanel.SetActive(false);
            WallPanel.SetActive(true);
            CombinePanel.SetActive(false);
            MoveObjectsPanel.SetActive(false);
            SpecificationPanel.SetActive(false);
            PipePanel.SetActive(false);
            AreaArm.SetActive(false);
            HolePlanePanel.SetActive(false);
            PlanePanel.SetActive(false);
            ArrayPanel.SetActive(false);
            EditPylonPanel.SetActive(false);
            CADpanel.SetActive(false);
            SaveOpenPanel.SetActive(false);
            FEMnetPanel.SetActive(false);
            SmartPylonPanel.SetActive(false);
            SmartCityPanel.SetActive(false);
            SmartSoilNetPanel.SetActive(false);
            DeletePanel.SetActive(false);
        }
    }

    // открыть панель труб
    public void OpenPipePanel()
    {
        // Here the license is checked before the panel state is read. Because closing returns at
        // once, the outcome matches the handlers that use the a flag.
        bool r;
        r = InputValidator.IsLicensed();

        if (!r)
        {
            return;
        }

        // A PipePanel that is active itself but under a hidden parent is treated as closed, and
        // the click sets it active again.
        if (PipePanel.activeInHierarchy)
        { // закрываем панель
            PipePanel.SetActive(false);
            return;
        }

        // показываем панель
        OsiPanel.SetActive(false);
        PipePanel.SetActive(true);
        CombinePanel.SetActive(false);
        MoveObjectsPanel.SetActive(false);
        SpecificationPanel.SetActive(false);
        BuildingSolverPanel.SetActive(false);
        AreaArm.SetActive(false);
        HolePlanePanel.SetActive(false);
        PlanePanel.SetActive(false);
        ArrayPanel.SetActive(false);
        EditPylonPanel.SetActive(false);
        WallPanel.SetActive(false);
        CADpanel.SetActive(false);
        SaveOpenPanel.SetActive(false);
        FEMnetPanel.SetActive(false);
        SmartPylonPanel.SetActive(false);
        SmartCityPanel.SetActive(false);
        SmartSoilNetPanel.SetActive(false);
        DeletePanel.SetActive(false);
    }

    // открыть через кнопку панель CAD-параметров объекта
    public void OpenCADPanel()
    {
        // Same toggle pattern for CADpanel. Opening it hides the other eighteen tool panels.
        int a = 0;
        if ((CADpanel.activeInHierarchy))
        {
            a = 1;
        }
        if ((!CADpanel.activeInHierarchy))
        {
            a = 2;
        }

        bool r;
        r = InputValidator.IsLicensed();

        if (!r)
        {
            return;
        }


        if (a == 1)
        { // закрываем панель
            CADpanel.SetActive(false);
        }
        if (a == 2)
        { // показываем панель
            CADpanel.SetActive(true);
            SmartCityPanel.SetActive(false);
            CombinePanel.SetActive(false);
            MoveObjectsPanel.SetActive(false);
            SpecificationPanel.SetActive(false);
            BuildingSolverPanel.SetActive(false);
            OsiPanel.SetActive(false);
            WallPanel.SetActive(false);
            PipePanel.SetActive(false);
            AreaArm.SetActive(false);
            HolePlanePanel.SetActive(false);
            PlanePanel.SetActive(false);
            ArrayPanel.SetActive(false);
            EditPylonPanel.SetActive(false);
            SaveOpenPanel.SetActive(false);
            FEMnetPanel.SetActive(false);
            SmartPylonPanel.SetActive(false);
            SmartSoilNetPanel.SetActive(false);
            DeletePanel.SetActive(false);

        }
    }

    // сделать скриншот
    public void CaptureScreenShot()
    {
        // DateTime.Now is local time, formatted with the current culture by the pattern
        // ScreenshotTimeFormat returns. The result becomes part of the file name.
        string CurrentDateTime = DateTime.Now.ToString(AppText.LabelStrings.ScreenshotTimeFormat());
        // The folder is made before the capture is requested; CreateDirectory returns without
        // error when the folder already exists.
        if (!Directory.Exists(Application.persistentDataPath + AppText.LabelStrings.ScreenshotDirectory()))
        {
            Directory.CreateDirectory(Application.persistentDataPath + AppText.LabelStrings.ScreenshotDirectory());
        }
        Directory.CreateDirectory(Application.persistentDataPath + AppText.LabelStrings.ScreenshotDirectory());
        // The path joins persistentDataPath, ScreenshotFilePrefix, the timestamp and PngExtension
        // with no separator added, so any folder part has to come from the prefix text. Unity
        // writes the image after the frame renders, not during this call.
        ScreenCapture.CaptureScreenshot(Application.persistentDataPath + AppText.LabelStrings.ScreenshotFilePrefix() + CurrentDateTime + AppText.LabelStrings.PngExtension());
    }

    // открыть справку SmartRebar
    public void HelpSmartRebar()
    {
        // Application.OpenURL hands the manual string to the system handler for that kind of
        // address.
        Application.OpenURL(AppText.LabelStrings.SmartRebarManual());
    }

    // спрятать инфопанель
    public void HideInfoPanel()
    {
        // Hides the lowercase infoPanel field, not InfoPanel, which InfoSaveCaptures uses.
        infoPanel.SetActive(false);
    }

    // закрыть панель
    public void CloseEditLevelPos()
    {
        // Besides EditLevelPos, this switches off all nineteen tool panels, with no license check.
        SmartCityPanel.SetActive(false);
        SpecificationPanel.SetActive(false);
        CombinePanel.SetActive(false);
        MoveObjectsPanel.SetActive(false);
        BuildingSolverPanel.SetActive(false);
        EditLevelPos.SetActive(false);
        CADpanel.SetActive(false);
        OsiPanel.SetActive(false);
        WallPanel.SetActive(false);
        PipePanel.SetActive(false);
        AreaArm.SetActive(false);
        HolePlanePanel.SetActive(false);
        PlanePanel.SetActive(false);
        ArrayPanel.SetActive(false);
        EditPylonPanel.SetActive(false);
        SaveOpenPanel.SetActive(false);
        FEMnetPanel.SetActive(false);
        SmartPylonPanel.SetActive(false);
        SmartSoilNetPanel.SetActive(false);
        DeletePanel.SetActive(false);
    }

    // Динамическое ограничение длины сваи
    public void ChangedPilonLenth()
    {
        // Integer division drops the last digit before multiplying back. "347" becomes 340 and
        // stays. "905" becomes 900, which is above 800, so the Max text replaces it. "95" becomes
        // 90, which is below 140, so the Min text replaces it. "-15" gives -10 and also gets the
        // Min text. Empty or non-numeric text makes int.Parse throw FormatException, and the field
        // is left as typed.
        int result = int.Parse(PilonLenth.text.Trim()) / 10 * 10;
        PilonLenth.text = result.ToString();
        // ограничиваем допустимый диапазон
        if (result > 800)
        {
            // The clamp writes the fixed Max/Min texts over the rounded number written just above.
            // Both tests run, so for any result only one branch applies.
            PilonLenth.text = AppText.LabelStrings.MaxPilonLength();
        }
        if (result < 140)
        {
            PilonLenth.text = AppText.LabelStrings.MinPilonLength();
        }
    }

    // значения по умолчанию для параметров сваи
    public void DeffaultOptionsPylon()
    {
        // Restores the four pylon inputs from the default texts; the values are not validated
        // here.
        inputLenth.text = AppText.LabelStrings.DefaultPylonLength();
        inputDarm.text = AppText.LabelStrings.DefaultRebarDiameter();
        inputNumIter.text = AppText.LabelStrings.DefaultIterations();
        inputNumSubIter.text = AppText.LabelStrings.DefaultSubIterations();
    }

    /// <summary>
    /// Runs once before the first frame. language must be loaded here before InfoSaveCaptures can
    /// choose its message.
    /// </summary>
    void Start()
    {
        // загружаем из файла выбранный язык { 0 (англ), 1 (рус) }
        int[] m = new int[1];
        // FileMode.Open throws when the language file is missing. Start then stops with language
        // still 0 and the process priority unchanged.
        FileStream fs = new FileStream(Application.persistentDataPath + AppText.LabelStrings.LanguageFile(), FileMode.Open);
        BinaryFormatter formatter = new BinaryFormatter();
        // The binder lets Deserialize build only int[]; any other type named in the stream raises
        // SerializationException.
        formatter.Binder = new IntArrayBinder();
        m = (int[])formatter.Deserialize(fs);
        fs.Close();

        // The placeholder array allocated above is replaced by the deserialized one, so this reads
        // the file's first value. A stored empty array makes this index throw.
        language = m[0];
        // Raises the priority class of the whole application process, not only this script.
        System.Diagnostics.Process.GetCurrentProcess().PriorityClass = System.Diagnostics.ProcessPriorityClass.High;
    }

    // открыть справку по созданию свай
    public void HelpPylons()
    {
        // Opens the pylon-creation help string with the system handler.
        Application.OpenURL(AppText.LabelStrings.hochCreatePylons());
    }

    // открыть через кнопку панель PlugHole
    public void OpenHolePlanePanel()
    {
        // Same toggle pattern for HolePlanePanel. Opening it hides the other eighteen tool panels.
        int a = 0;
        if ((HolePlanePanel.activeInHierarchy))
        {
            a = 1;
        }
        if ((!HolePlanePanel.activeInHierarchy))
        {
            a = 2;
        }

        bool r;
        r = InputValidator.IsLicensed();

        if (!r)
        {
            return;
        }


        if (a == 1)
        { // закрываем панель
            HolePlanePanel.SetActive(false);
        }
        if (a == 2)
        { // показываем панель
            OsiPanel.SetActive(false);
            HolePlanePanel.SetActive(true);
            CombinePanel.SetActive(false);
            MoveObjectsPanel.SetActive(false);
            SpecificationPanel.SetActive(false);
            BuildingSolverPanel.SetActive(false);
            PipePanel.SetActive(false);
            PlanePanel.SetActive(false);
            ArrayPanel.SetActive(false);
            EditPylonPanel.SetActive(false);
            AreaArm.SetActive(false);
            WallPanel.SetActive(false);
            CADpanel.SetActive(false);
            SaveOpenPanel.SetActive(false);
            FEMnetPanel.SetActive(false);
            SmartPylonPanel.SetActive(false);
            SmartCityPanel.SetActive(false);
            SmartSoilNetPanel.SetActive(false);
            DeletePanel.SetActive(false);

        }
    }

    // открыть панель редактирования плит
    public void OpenEditPlanePanel()
    {
        // Checks the license first and returns right after closing, so the result matches the
        // a-flag handlers. Opening hides the other eighteen tool panels.
        bool r;
        r = InputValidator.IsLicensed();

        if (!r)
        {
            return;
        }

        if (PlanePanel.activeInHierarchy)
        { // закрываем панель
            PlanePanel.SetActive(false);
            return;
        }

        // показываем панель
        OsiPanel.SetActive(false);
        PlanePanel.SetActive(true);
        CombinePanel.SetActive(false);
        MoveObjectsPanel.SetActive(false);
        SpecificationPanel.SetActive(false);
        BuildingSolverPanel.SetActive(false);
        PipePanel.SetActive(false);
        ArrayPanel.SetActive(false);
        EditPylonPanel.SetActive(false);
        HolePlanePanel.SetActive(false);
        AreaArm.SetActive(false);
        WallPanel.SetActive(false);
        CADpanel.SetActive(false);
        SaveOpenPanel.SetActive(false);
        FEMnetPanel.SetActive(false);
        SmartPylonPanel.SetActive(false);
        SmartCityPanel.SetActive(false);
        SmartSoilNetPanel.SetActive(false);
        DeletePanel.SetActive(false);
    }

    // открыть через кнопку панель SmartPylon
    public void OpenSmartPylonPanel()
    {
        // Same toggle pattern for SmartPylonPanel. Opening it hides the other eighteen tool
        // panels.
        int a = 0;
        if ((SmartPylonPanel.activeInHierarchy))
        {
            a = 1;
        }
        if ((!SmartPylonPanel.activeInHierarchy))
        {
            a = 2;
        }

        bool r;
        r = InputValidator.IsLicensed();

        if (!r)
        {
            return;
        }


        if (a == 1)
        { // закрываем панель
            SmartPylonPanel.SetActive(false);
        }
        if (a == 2)
        { // показываем панель
            SmartPylonPanel.SetActive(true);
            SmartCityPanel.SetActive(false);
            FEMnetPanel.SetActive(false);
            CombinePanel.SetActive(false);
            MoveObjectsPanel.SetActive(false);
            SpecificationPanel.SetActive(false);
            BuildingSolverPanel.SetActive(false);
            SaveOpenPanel.SetActive(false);
            CADpanel.SetActive(false);
            OsiPanel.SetActive(false);
            WallPanel.SetActive(false);
            PipePanel.SetActive(false);
            AreaArm.SetActive(false);
            HolePlanePanel.SetActive(false);
            PlanePanel.SetActive(false);
            ArrayPanel.SetActive(false);
            EditPylonPanel.SetActive(false);
            SmartSoilNetPanel.SetActive(false);
            DeletePanel.SetActive(false);
        }
    }

    // обновить box-slider
    public void UpdateBoxColider1()
    {
        // Math.Round to one decimal uses round-half-to-even. An XMin of 2.25 shows as 2.2 and 2.35
        // as 2.4. The number is appended with the current culture's decimal separator.
        CoordXLabel.text = AppText.LabelStrings.CoordXPrefix() + Math.Round(ColliderBoxSlider.XMin, 1);
        CoordYLabel.text = AppText.LabelStrings.CoordYPrefix() + Math.Round(ColliderBoxSlider.YMin, 1);
    }

    // открыть подпанель фундаментов
    public void OpenFoundamentSubPanel()
    {
        // Shows FundamentSubPanel and hides SvaiSubPanel, the reverse of OpenSvaiSubPanel.
        FundamentSubPanel.SetActive(true);
        SvaiSubPanel.SetActive(false);
    }



    // открыть через кнопку панель SmartSoilNet
    public void OpenSmartSoilNetPanel()
    {
        // Same toggle pattern for SmartSoilNetPanel. Opening it hides the other eighteen tool
        // panels.
        int a = 0;
        if ((SmartSoilNetPanel.activeInHierarchy))
        {
            a = 1;
        }
        if ((!SmartSoilNetPanel.activeInHierarchy))
        {
            a = 2;
        }

        bool r;
        r = InputValidator.IsLicensed();

        if (!r)
        {
            return;
        }

        if (a == 1)
        { // закрываем панель
            SmartSoilNetPanel.SetActive(false);
        }
        if (a == 2)
        { // показываем панель
            SmartSoilNetPanel.SetActive(true);
            SmartCityPanel.SetActive(false);
            SmartPylonPanel.SetActive(false);
            FEMnetPanel.SetActive(false);
            CombinePanel.SetActive(false);
            MoveObjectsPanel.SetActive(false);
            SpecificationPanel.SetActive(false);
            BuildingSolverPanel.SetActive(false);
            SaveOpenPanel.SetActive(false);
            CADpanel.SetActive(false);
            OsiPanel.SetActive(false);
            WallPanel.SetActive(false);
            PipePanel.SetActive(false);
            AreaArm.SetActive(false);
            HolePlanePanel.SetActive(false);
            PlanePanel.SetActive(false);
            ArrayPanel.SetActive(false);
            EditPylonPanel.SetActive(false);
            DeletePanel.SetActive(false);
        }

    }

    /// <summary>
    /// Refreshes six labels in one call, so one method can serve several slider change events. The
    /// first four labels use the current culture; the last two force a dot separator.
    /// </summary>
    public void UpdateNumIterAndProc()
    {
        NumIter.text = SliderNumIter.value.ToString();
        NumProc.text = SliderMaxProcDelete.value.ToString();
        // The slider value is shown multiplied by 100. For example, 0.5 is displayed as "50".
        NumShagCvay.text = (SliderShagCvay.value * 100).ToString();
        NumIterSolver.text = SliderIterSolver.value.ToString();
        NumRelax.text = SliderRelax.value.ToString(AppText.LabelStrings.TwoDecimalsFormat(), CultureInfo.InvariantCulture); //чтобы был разделитель - точка
        NumWclay.text = SliderWclay.value.ToString(AppText.LabelStrings.TwoDecimalsFormat(), CultureInfo.InvariantCulture); //чтобы был разделитель - точка
    }

    // обновить подпись масштаба PNG
    public void UdnateScale()
    {
        // Two-decimal text with a dot separator. For example, 1.5 shows as "1.50" when the format
        // string is the usual two-decimal pattern.
        NumScalePNG.text = SliderScalePNG.value.ToString(AppText.LabelStrings.TwoDecimalsFormat(), CultureInfo.InvariantCulture);
    }


    // открыть справку по сваям
    public void HelpSmartPile()
    {
        // Opens the pile help string with the system handler.
        Application.OpenURL(AppText.LabelStrings.SmartRebar());
    }

    // открыть справку SmartPylon
    public void HelpSmartPylon()
    {
        // Opens the SmartPylon manual string with the system handler.
        Application.OpenURL(AppText.LabelStrings.SmartPylonManual());
    }

    // открыть через кнопку панель массивов
    public void OpenArrayPanel()
    {
        // Same toggle pattern for ArrayPanel. Opening it hides the other eighteen tool panels.
        int a = 0;
        if ((ArrayPanel.activeInHierarchy))
        {
            a = 1;
        }
        if ((!ArrayPanel.activeInHierarchy))
        {
            a = 2;
        }

        bool r;
        r = InputValidator.IsLicensed();

        if (!r)
        {
            return;
        }


        if (a == 1)
        { // закрываем панель
            ArrayPanel.SetActive(false);
        }
        if (a == 2)
        { // показываем панель
            OsiPanel.SetActive(false);
            ArrayPanel.SetActive(true);
            CombinePanel.SetActive(false);
            MoveObjectsPanel.SetActive(false);
            SpecificationPanel.SetActive(false);
            BuildingSolverPanel.SetActive(false);
            PipePanel.SetActive(false);
            EditPylonPanel.SetActive(false);
            PlanePanel.SetActive(false);
            HolePlanePanel.SetActive(false);
            AreaArm.SetActive(false);
            WallPanel.SetActive(false);
            CADpanel.SetActive(false);
            SaveOpenPanel.SetActive(false);
            FEMnetPanel.SetActive(false);
            SmartPylonPanel.SetActive(false);
            SmartCityPanel.SetActive(false);
            SmartSoilNetPanel.SetActive(false);
            DeletePanel.SetActive(false);
        }
    }

    // открыть панель осей
    public void OpenOsiPanel()
    {
        // Checks the license first and returns right after closing. Opening OsiPanel hides the
        // other eighteen tool panels.
        bool r;
        r = InputValidator.IsLicensed();

        if (!r)
        {
            return;
        }

        if (OsiPanel.activeInHierarchy)
        { // закрываем панель
            OsiPanel.SetActive(false);
            return;
        }

        // показываем панель
        OsiPanel.SetActive(true);
        SmartCityPanel.SetActive(false);
        CombinePanel.SetActive(false);
        MoveObjectsPanel.SetActive(false);
        SpecificationPanel.SetActive(false);
        BuildingSolverPanel.SetActive(false);
        WallPanel.SetActive(false);
        PipePanel.SetActive(false);
        AreaArm.SetActive(false);
        HolePlanePanel.SetActive(false);
        PlanePanel.SetActive(false);
        ArrayPanel.SetActive(false);
        EditPylonPanel.SetActive(false);
        CADpanel.SetActive(false);
        SaveOpenPanel.SetActive(false);
        FEMnetPanel.SetActive(false);
        SmartPylonPanel.SetActive(false);
        SmartSoilNetPanel.SetActive(false);
        DeletePanel.SetActive(false);
    }

    // открыть панель расчёта здания
    public void OpenBuildingSolverPanel()
    {
        // Checks the license first and returns right after closing. Opening BuildingSolverPanel
        // hides the other eighteen tool panels.
        bool r;
        r = InputValidator.IsLicensed();

        if (!r)
        {
            return;
        }

        if (BuildingSolverPanel.activeInHierarchy)
        { // закрываем панель
            BuildingSolverPanel.SetActive(false);
            return;
        }

        // показываем панель
        MoveObjectsPanel.SetActive(false);
        SmartCityPanel.SetActive(false);
        CombinePanel.SetActive(false);
        BuildingSolverPanel.SetActive(true);
        SpecificationPanel.SetActive(false);
        SaveOpenPanel.SetActive(false);
        CADpanel.SetActive(false);
        OsiPanel.SetActive(false);
        WallPanel.SetActive(false);
        PipePanel.SetActive(false);
        AreaArm.SetActive(false);
        HolePlanePanel.SetActive(false);
        PlanePanel.SetActive(false);
        ArrayPanel.SetActive(false);
        EditPylonPanel.SetActive(false);
        FEMnetPanel.SetActive(false);
        SmartPylonPanel.SetActive(false);
        SmartSoilNetPanel.SetActive(false);
        DeletePanel.SetActive(false);
    }

    // закрыть панель
    public void CloseOptionsPanel()
    {
        // Counterpart of OpenOptionsPanel; the tool panels are not touched.
        OptionsPanel.SetActive(false);
    }

    // открыть через кнопку панель SaveOpenCAD
    public void OpenSaveOpenPanel()
    {
        // Same toggle pattern for SaveOpenPanel. Opening it hides the other eighteen tool panels.
        int a = 0;
        if ((SaveOpenPanel.activeInHierarchy))
        {
            a = 1;
        }
        if ((!SaveOpenPanel.activeInHierarchy))
        {
            a = 2;
        }

        bool r;
        r = InputValidator.IsLicensed();

        if (!r)
        {
            return;
        }


        if (a == 1)
        { // закрываем панель
            SaveOpenPanel.SetActive(false);
        }
        if (a == 2)
        { // показываем панель
            SaveOpenPanel.SetActive(true);
            SmartCityPanel.SetActive(false);
            CombinePanel.SetActive(false);
            MoveObjectsPanel.SetActive(false);
            SpecificationPanel.SetActive(false);
            BuildingSolverPanel.SetActive(false);
            CADpanel.SetActive(false);
            OsiPanel.SetActive(false);
            WallPanel.SetActive(false);
            PipePanel.SetActive(false);
            AreaArm.SetActive(false);
            HolePlanePanel.SetActive(false);
            PlanePanel.SetActive(false);
            ArrayPanel.SetActive(false);
            EditPylonPanel.SetActive(false);
            FEMnetPanel.SetActive(false);
            SmartPylonPanel.SetActive(false);
            SmartSoilNetPanel.SetActive(false);
            DeletePanel.SetActive(false);
        }
    }

    // открыть панель выхода
    public void OpenExitPanel()
    {
        // Shows the exit panel with no license check and without hiding other panels.
        ExitPanel.SetActive(true);
    }

    // закрыть панель
    public void CloseExitPanel()
    {
        // Hides the exit panel only.
        ExitPanel.SetActive(false);
    }

    // синхронизировать два переключателя
    public void Sync(bool value)
    {
        // While isDoing2 is set, a nested Sync call returns at once. SetIsOnWithoutNotify changes
        // each toggle without firing onValueChanged, so wiring both toggles to Sync does not loop.
        if (isDoing2)
        {
            return;
        }
        isDoing2 = true;
        toggle1.SetIsOnWithoutNotify(value);
        toggle2.SetIsOnWithoutNotify(value);
        isDoing2 = false;
    }


    // включить/выключить слайдер сглаживания арматуры
    public void OnOffSglagivanieARM()
    {
        // The two ifs cover both states of isOn. sliderARM must carry a Slider, or GetComponent
        // returns null and the property set throws.
        if (TglArmSglagivanie.isOn == false)
        {
            sliderARM.GetComponent<Slider>().interactable = false;
        }
        if (TglArmSglagivanie.isOn)
        {
            sliderARM.GetComponent<Slider>().interactable = true;
        }
    }


    // передать номер этажа в панель создания свай
    public void ChangedNumLevel()
    {
        // Parsing and printing back normalizes the text: " 007" becomes "7". Empty or non-numeric
        // input throws FormatException and leaves NumLevelCreatePylon unchanged.
        int result = int.Parse(NumLevelBuildingSolver.text.Trim());
        NumLevelCreatePylon.text = result.ToString();
    }

    /// <summary>
    /// Same copy as ChangedNumLevel, but from NumLevelFEMnet. Whichever of the two fired last sets
    /// NumLevelCreatePylon.
    /// </summary>
    public void ChangedNumLevelFEMnet()
    {
        int result = int.Parse(NumLevelFEMnet.text.Trim());
        NumLevelCreatePylon.text = result.ToString();
    }

    // показать подсказку о сохранении снимков
    public void InfoSaveCaptures()
    {
        // The coroutine runs on this MonoBehaviour and stops if its GameObject is deactivated or
        // destroyed. The 5000 argument goes to ShowMessage unchanged.
        InfoPanelAnimator r = new InfoPanelAnimator();
        if (language == 0)
        {
            StartCoroutine(r.ShowMessage(InfoPanel, AppText.LabelStrings.EngmetSaveCaptures(), 5000));
        }
        if (language == 1)
        {
            StartCoroutine(r.ShowMessage(InfoPanel, AppText.LabelStrings.RusSaveCaptures(), 5000));
        }
    }

    // включить/выключить тени
    public void OnOffShadow()
    {
        // Only Hard and None are handled. A light set to Soft leaves a at 0 and nothing changes.
        int a = 0;
        if (lightShadow.GetComponent<Light>().shadows == LightShadows.Hard)
        {
            a = 1;
        }
        if (lightShadow.GetComponent<Light>().shadows == LightShadows.None)
        {
            a = 2;
        }

        if (a == 1)
        { // тени были включены, выключаем
            lightShadow.GetComponent<Light>().shadows = LightShadows.None;
        }
        if (a == 2)
        { // тени были выключены, включаем
            lightShadow.GetComponent<Light>().shadows = LightShadows.Hard;
        }
    }

    // убрать все плиты
    public void DeletePlane()
    {
        // Removes active objects whose names have at least 12 characters and start with
        // SlabPrefix; it also flips isDoing.
        isDoing = !isDoing;
        GameObject[] ObjectsInScene = FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
        foreach (GameObject mesh in ObjectsInScene)
        {
            if (mesh.name.Length >= 12)
            {
                if (mesh.name.StartsWith(AppText.LabelStrings.SlabPrefix()))
                {
                    Destroy(mesh);
                }
            }
        }
    }

    //изменение цвета всех плит
    public void ChangeMatPlane()
    {
        // isDoing is flipped before it is read, so the first call after start picks
        // transparentMaterial and the next one normalMaterial, unless a delete handler flipped it
        // in between.
        isDoing = !isDoing;
        GameObject[] allObjects = FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);

        foreach (GameObject obj in allObjects)
        {
            if (obj.name.Length >= 12 && obj.name.StartsWith(AppText.LabelStrings.SlabPrefix()))
            {
                Renderer renderer = obj.GetComponent<Renderer>();
                if (renderer != null)
                {
                    // The new array matches the length of sharedMaterials, so every sub-mesh slot
                    // gets the target. Assigning sharedMaterials does not create a material copy
                    // per renderer.
                    Material targetMaterial = isDoing ? transparentMaterial : normalMaterial;
                    Material[] materials = new Material[renderer.sharedMaterials.Length];
                    for (int i = 0; i < materials.Length; i++)
                    {
                        materials[i] = targetMaterial;
                    }
                    renderer.sharedMaterials = materials;
                }
            }
        }
    }

    // удалить пустые плиты
    public void PlaneCleaner()
    {
        // Starts the cleanup as a coroutine on this MonoBehaviour.
        StartCoroutine(CleanupEmptySlabs());
    }

    /// <summary>
    /// All checks and Destroy calls run in the coroutine's first step, before its single yield; the
    /// short wait only delays when the coroutine finishes.
    /// </summary>
    private IEnumerator CleanupEmptySlabs()
    {
        GameObject[] ObjectsInScene = FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
        // Only names 12 to 39 characters long are examined. The Substring(0, 12) test passes only
        // when SlabPrefix() equals exactly those first 12 characters.
        foreach (GameObject mesh in ObjectsInScene)
        {
            // отбираем объекты по длине имени
            if (mesh.name.Length < 40 && mesh.name.Length >= 0 + 12)
            {
                // и по префиксу плиты
                if (mesh.name.Substring(0, 12) == AppText.LabelStrings.SlabPrefix())
                {
                    MeshFilter meshFilter = mesh.GetComponent<MeshFilter>();
                    MeshCollider meshCollider = mesh.GetComponent<MeshCollider>();
                    // A MeshFilter that holds a mesh decides on its own. The collider is consulted
                    // only when the filter or its mesh is missing.
                    if (meshFilter != null && meshFilter.sharedMesh != null)
                    {
                        Mesh m = meshFilter.sharedMesh;

                        // A mesh with no triangle indices counts as empty. For example, a mesh
                        // that has vertices but zero triangles is removed.
                        if (m.triangles == null || m.triangles.Length == 0)
                        {
                            Destroy(mesh);
                            Debug.Log(AppText.LabelStrings.LogRemovedByMeshFilter());
                        }
                    }
                    else if (meshCollider != null && meshCollider.sharedMesh != null)
                    {
                        Mesh m = meshCollider.sharedMesh;

                        if (m.triangles == null || m.triangles.Length == 0)
                        {
                            Destroy(mesh);
                            Debug.Log(AppText.LabelStrings.LogRemovedByMeshCollider());
                        }
                    }
                    else // иначе удаляем объект сцены
                    {
                        // A slab-named object with neither a filter mesh nor a collider mesh is
                        // removed too.
                        Destroy(mesh);
                        Debug.Log(AppText.LabelStrings.LogRemovedInvalid());
                    }
                }
            }
        }
        // The coroutine's only yield, after all deletions have been requested.
        yield return new WaitForSeconds(0.000001f);
    }

    /// <summary>
    /// Toggles EditPylonPanel like the other tool panels. It also fills ZcoordPilon from the pylon
    /// dropdown after the license check.
    /// </summary>
    public void OpenEditPylonPanel()
    {
        int a = 0;
        if ((EditPylonPanel.activeInHierarchy))
        {
            a = 1;
        }
        if ((!EditPylonPanel.activeInHierarchy))
        {
            a = 2;
        }

        bool r;
        r = InputValidator.IsLicensed();

        if (!r)
        {
            return;
        }

        // подставляем высоту выбранного этажа
        string drop;
        // The selected option's text is copied even when the click closes the panel. An empty
        // options list makes the indexer throw before any panel changes.
        drop = PylonDropdown.options[PylonDropdown.value].text;
        ZcoordPilon.text = drop.ToString();

        if (a == 1)
        { // открыта панель, закрываем
            EditPylonPanel.SetActive(false);
        }
        if (a == 2)
        { // закрыта панель, открываем
            OsiPanel.SetActive(false);
            EditPylonPanel.SetActive(true);
            CombinePanel.SetActive(false);
            MoveObjectsPanel.SetActive(false);
            SpecificationPanel.SetActive(false);
            BuildingSolverPanel.SetActive(false);
            PipePanel.SetActive(false);
            ArrayPanel.SetActive(false);
            PlanePanel.SetActive(false);
            HolePlanePanel.SetActive(false);
            AreaArm.SetActive(false);
            WallPanel.SetActive(false);
            CADpanel.SetActive(false);
            SaveOpenPanel.SetActive(false);
            FEMnetPanel.SetActive(false);
            SmartPylonPanel.SetActive(false);
            SmartCityPanel.SetActive(false);
            SmartSoilNetPanel.SetActive(false);
            DeletePanel.SetActive(false);
        }

    }

    // задать положение грунта по отметке и высоте фундамента
    public void ChangeGroundPos()
    {
        // Both fields are divided by 1000, and float.Parse uses the current culture's decimal
        // separator. For example, "1500" gives 1.5; empty text throws before the ground moves.
        float PV = float.Parse(PosGound.text.Trim()) / 1000;
        float DH = float.Parse(Hfound.text.Trim()) / 1000;

        Vector3 GroundPosition = Ground.transform.position;
        // Y becomes PV − DH, with X and Z unchanged. Example: PV 1.5 and DH 0.3 give (x, 1.2, z).
        Ground.transform.position = new Vector3(GroundPosition.x, PV - DH, GroundPosition.z);

    }

    // открыть через кнопку панель EditLevelPos
    public void OpenEditLevelPos()
    {
        // Only opens: a second click leaves EditLevelPos shown and hides the nineteen tool panels
        // again.
        bool r;
        r = InputValidator.IsLicensed();

        if (!r)
        {
            return;
        }

        EditLevelPos.SetActive(true);
        SmartCityPanel.SetActive(false);
        CombinePanel.SetActive(false);
        MoveObjectsPanel.SetActive(false);
        SpecificationPanel.SetActive(false);
        BuildingSolverPanel.SetActive(false);
        CADpanel.SetActive(false);
        OsiPanel.SetActive(false);
        WallPanel.SetActive(false);
        PipePanel.SetActive(false);
        AreaArm.SetActive(false);
        HolePlanePanel.SetActive(false);
        PlanePanel.SetActive(false);
        ArrayPanel.SetActive(false);
        EditPylonPanel.SetActive(false);
        SaveOpenPanel.SetActive(false);
        FEMnetPanel.SetActive(false);
        SmartPylonPanel.SetActive(false);
        SmartSoilNetPanel.SetActive(false);
        DeletePanel.SetActive(false);
    }


    // открыть через кнопку панель DeletePanel
    public void OpenDeletePanel()
    {
        // Same toggle pattern for DeletePanel. Opening it hides the other eighteen tool panels.
        int a = 0;
        if ((DeletePanel.activeInHierarchy))
        {
            a = 1;
        }
        if ((!DeletePanel.activeInHierarchy))
        {
            a = 2;
        }

        bool r;
        r = InputValidator.IsLicensed();

        if (!r)
        {
            return;
        }


        if (a == 1)
        { // закрываем панель
            DeletePanel.SetActive(false);
        }
        if (a == 2)
        { // показываем панель
            DeletePanel.SetActive(true);
            SmartSoilNetPanel.SetActive(false);
            SmartCityPanel.SetActive(false);
            SmartPylonPanel.SetActive(false);
            FEMnetPanel.SetActive(false);
            CombinePanel.SetActive(false);
            MoveObjectsPanel.SetActive(false);
            SpecificationPanel.SetActive(false);
            BuildingSolverPanel.SetActive(false);
            SaveOpenPanel.SetActive(false);
            CADpanel.SetActive(false);
            OsiPanel.SetActive(false);
            WallPanel.SetActive(false);
            PipePanel.SetActive(false);
            AreaArm.SetActive(false);
            HolePlanePanel.SetActive(false);
            PlanePanel.SetActive(false);
            ArrayPanel.SetActive(false);
            EditPylonPanel.SetActive(false);
        }
    }

    // открыть через кнопку панель FEM.net
    public void OpenFEMnetPanel()
    {
        // Same toggle pattern for FEMnetPanel. Opening it hides the other eighteen tool panels.
        int a = 0;
        if ((FEMnetPanel.activeInHierarchy))
        {
            a = 1;
        }
        if ((!FEMnetPanel.activeInHierarchy))
        {
            a = 2;
        }

        bool r;
        r = InputValidator.IsLicensed();

        if (!r)
        {
            return;
        }


        if (a == 1)
        { // закрываем панель
            FEMnetPanel.SetActive(false);
        }
        if (a == 2)
        { // показываем панель
            FEMnetPanel.SetActive(true);
            SmartCityPanel.SetActive(false);
            CombinePanel.SetActive(false);
            MoveObjectsPanel.SetActive(false);
            SpecificationPanel.SetActive(false);
            BuildingSolverPanel.SetActive(false);
            SaveOpenPanel.SetActive(false);
            CADpanel.SetActive(false);
            OsiPanel.SetActive(false);
            WallPanel.SetActive(false);
            PipePanel.SetActive(false);
            AreaArm.SetActive(false);
            HolePlanePanel.SetActive(false);
            PlanePanel.SetActive(false);
            ArrayPanel.SetActive(false);
            EditPylonPanel.SetActive(false);
            SmartPylonPanel.SetActive(false);
            SmartSoilNetPanel.SetActive(false);
            DeletePanel.SetActive(false);
        }
    }

    // открыть через кнопку панель SmartCity
    public void OpenSmartCityPanel()
    {
        // Same toggle pattern for SmartCityPanel. Opening it hides the other eighteen tool panels.
        int a = 0;
        if ((SmartCityPanel.activeInHierarchy))
        {
            a = 1;
        }
        if ((!SmartCityPanel.activeInHierarchy))
        {
            a = 2;
        }

        bool r;
        r = InputValidator.IsLicensed();

        if (!r)
        {
            return;
        }


        if (a == 1)
        { // закрываем панель
            SmartCityPanel.SetActive(false);
        }
        if (a == 2)
        { // показываем панель

            SmartCityPanel.SetActive(true);
            SmartPylonPanel.SetActive(false);
            FEMnetPanel.SetActive(false);
            CombinePanel.SetActive(false);
            MoveObjectsPanel.SetActive(false);
            SpecificationPanel.SetActive(false);
            BuildingSolverPanel.SetActive(false);
            SaveOpenPanel.SetActive(false);
            CADpanel.SetActive(false);
            OsiPanel.SetActive(false);
            WallPanel.SetActive(false);
            PipePanel.SetActive(false);
            AreaArm.SetActive(false);
            HolePlanePanel.SetActive(false);
            PlanePanel.SetActive(false);
            ArrayPanel.SetActive(false);
            EditPylonPanel.SetActive(false);
            SmartSoilNetPanel.SetActive(false);
            DeletePanel.SetActive(false);
        }
    }

    // открыть папку экспорта в проводнике
    public void OpenExportFolder()
    {
        // Builds the folder path under the user profile from six segments in AppText.LabelStrings.
        // No license check runs here.
        string path = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
            AppText.LabelStrings.AppFolderLevel1(), AppText.LabelStrings.AppFolderLevel2(),
            AppText.LabelStrings.AppFolderLevel3(), AppText.LabelStrings.AppFolderLevel4(),
            AppText.LabelStrings.StatisticsFolder(), AppText.LabelStrings.SpecificationsFolder());

        // GetFullPath resolves any relative parts. CreateDirectory then makes the whole chain of
        // folders, so the shell always has an existing folder to open.
        path = Path.GetFullPath(path);
        Directory.CreateDirectory(path);

        Debug.Log(AppText.LabelStrings.OpenFolderLog() + path);

        try
        {
            // With UseShellExecute, the OS shell opens the folder in its default file browser. If
            // that throws, the catch starts ExplorerExe with the path in the quote texts; a
            // failure there propagates to the caller.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = path,
                UseShellExecute = true
            });
        }
        catch (Exception)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = AppText.LabelStrings.ExplorerExe(),
                Arguments = AppText.LabelStrings.QuoteOpen() + path + AppText.LabelStrings.QuoteClose(),
                UseShellExecute = true
            });
        }
    }

    // открыть папку JSON-файлов в проводнике
    public void OpenJSONfolder()
    {
        // Same steps as OpenExportFolder, ending in the JSON input folder instead of the
        // specifications folder.
        string path = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
            AppText.LabelStrings.AppFolderLevel1(), AppText.LabelStrings.AppFolderLevel2(),
            AppText.LabelStrings.AppFolderLevel3(), AppText.LabelStrings.AppFolderLevel4(),
            AppText.LabelStrings.JsonFolder(), AppText.LabelStrings.JsonInputFolder());

        // Resolves the path and makes the folder chain before the shell is asked to open it.
        path = Path.GetFullPath(path);
        Directory.CreateDirectory(path);

        Debug.Log(AppText.LabelStrings.OpenFolderLog() + path);

        try
        {
            // On an exception from the shell, the fallback passes the quoted path to ExplorerExe.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = path,
                UseShellExecute = true
            });
        }
        catch (Exception)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = AppText.LabelStrings.ExplorerExe(),
                Arguments = AppText.LabelStrings.QuoteOpen() + path + AppText.LabelStrings.QuoteClose(),
                UseShellExecute = true
            });
        }
    }

    // открыть справку SmartCity
    public void HelpSmartCity()
    {
        // Opens the SmartCity manual string with the system handler.
        Application.OpenURL(AppText.LabelStrings.SmartcityManual());
    }



    // открыть справку FEM.net
    public void HelpFEMnet()
    {
        // Opens the FEM.net help string with the system handler.
        Application.OpenURL(AppText.LabelStrings.RusFEMnet());
    }

    // допускаем при чтении файла языка только массив чисел
    private sealed class IntArrayBinder : SerializationBinder
    {
        /// <summary>
        /// Called for each type named in the stream. Only the full name of int[] is accepted,
        /// whatever the assembly name. Any other type throws SerializationException carrying that
        /// type name, which aborts Deserialize in Start.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            if (typeName == typeof(int[]).FullName)
            {
                return typeof(int[]);
            }
            throw new SerializationException(typeName);
        }
    }
}
