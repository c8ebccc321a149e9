/*
 * These tests cover the menu screens. The language screen stores its dropdown choice in a file and
 * restores it, and MenuController reads the same choice to pick which link to open. The main
 * menu's buttons load scenes and create folders; the building settings panel steps values and
 * keeps a 24-byte default save; the level configurator builds a list of levels from four heights.
 * A full start run through the host is also checked. Tests build components with Create or RunHost
 * and check files under persistentDataPath, active scene names and the log.
 */
using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class LanguageTests : Scene
{
    LanguageInfoController Language(int dropdownValue)
    {
        // The dropdown value set here is the one Start sees on the first frame, before any stored
        // choice is read.
        return Create<LanguageInfoController>(c =>
        {
            c.Langvich = Ui<Dropdown>("Langvich");
            c.Langvich.value = dropdownValue;
            c.text1 = Ui<TextMeshProUGUI>("t1"); c.text2 = Ui<TextMeshProUGUI>("t2"); c.text3 = Ui<TextMeshProUGUI>("t3");
            c.InfoDate = Ui<TextMeshProUGUI>("InfoDate").gameObject;
            c.Telegram = new GameObject("Telegram"); c.Linkedin = new GameObject("Linkedin");
        });
    }

    [Fact]
    public void FirstStartWritesTheChoiceAndLaterStartsRestoreIt()
    {
        var first = Language(1);
        // On this first Start there is no stored choice yet, so the file is written.
        EngineLoop.Frame();
        Assert.True(File.Exists(Application.persistentDataPath + AppText.LabelStrings.jg()));

        var second = Language(0);
        EngineLoop.Frame();
        // The second instance is wired with 0 but restores 1 from the file, so the stored choice
        // wins; choice 1 also sets the texts and shows only one of the two link objects.
        Assert.Equal(1, second.Langvich.value);
        Assert.Equal(AppText.LabelStrings.cqx(), second.text1.text);
        Assert.True(second.Linkedin.activeSelf);
        Assert.False(second.Telegram.activeSelf);
    }

    [Fact]
    public void RecordedAndSavedChoicesAreReadByTheMenu()
    {
        var language = Language(0);
        EngineLoop.Frame();
        var menu = Create<MenuController>();

        language.Langvich.value = 1;
        // The menu opens the help link from the recorded value 1, then after
        // SaveLanguageChoiceToFile opens the support link for the saved value 0.
        language.RecordLangVal();
        menu.HelpButton();
        Assert.Contains("OpenURL: " + AppText.LabelStrings.cml(), Log);

        language.Langvich.value = 0;
        language.SaveLanguageChoiceToFile();
        menu.OpenSupportLink();
        Assert.Contains("OpenURL: " + AppText.LabelStrings.cnq(), Log);
    }
}

public class MenuTests : Scene
{
    [Fact]
    public void SceneButtonsLoadTheirScenes()
    {
        var menu = Create<MenuController>();
        menu.LoadSettingsScene();
        Assert.Equal(AppText.LabelStrings.cmj(), SceneManager.GetActiveScene().name);
        // RunMenu loads a different scene from the settings button; both names come from the
        // string table.
        menu.RunMenu();
        Assert.Equal(AppText.LabelStrings.cpk(), SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void TheOptionalSaveIsDeletedOnlyWhenSaveOptionsIsOff()
    {
        var menu = Create<MenuController>(m => m.SaveOptions = Ui<Toggle>("SaveOptions"));
        string save = Path.Combine(Application.persistentDataPath, AppText.LabelStrings.cmf());
        File.WriteAllText(save, "model");

        menu.SaveOptions.isOn = true;
        // With the toggle on, the file survives and the scene still loads; only the deletion
        // depends on the toggle.
        menu.ClearOptionalSaveAndLoadScene();
        Assert.True(File.Exists(save));
        Assert.Equal(AppText.LabelStrings.cmg(), SceneManager.GetActiveScene().name);

        menu.SaveOptions.isOn = false;
        menu.ClearOptionalSaveAndLoadScene();
        Assert.False(File.Exists(save));
    }

    [Fact]
    public void FolderButtonsCreateTheFoldersTheyCheck()
    {
        var menu = Create<MenuController>();
        menu.CreateCacheFolders();
        menu.CreateStorageFolders();
        // Together the three calls must create all five folders that are checked below under
        // persistentDataPath.
        menu.CreatFolders();
        string root = Application.persistentDataPath;
        foreach (var checkedFolder in new[] { AppText.LabelStrings.cmn(), AppText.LabelStrings.cnj(), AppText.LabelStrings.cnu(), AppText.LabelStrings.coy(), AppText.LabelStrings.bbq() })
            Assert.True(Directory.Exists(root + checkedFolder), checkedFolder);
    }
}

public class BuildingSettingsPanelTests : Scene
{
    BuildingSettingsPanel Panel()
    {
        return Create<BuildingSettingsPanel>(p =>
        {
            // Each field is a legacy Text whose string holds the value the panel reads and writes.
            GameObject Field(string name, string value) { var t = Ui<Text>(name); t.text = value; return t.gameObject; }
            p.NumFloors = Field("NumFloors", "2"); p.Height = Field("Height", "300"); p.FloorH = Field("FloorH", "20");
            p.Load1 = Field("Load1", "10"); p.Load2 = Field("Load2", "30");
            p.slider = Ui<Slider>("slider"); p.slider.value = 0.5f;
        });
    }

    static string Value(GameObject field) { return field.GetComponent<Text>().text; }

    [Fact]
    public void StepButtonsChangeTheValuesAndStopAtTheirFloors()
    {
        var p = Panel();
        // Floors start at 2, and two decrements stop at 1.
        p.DecrementFloorCount(); p.DecrementFloorCount();
        Assert.Equal("1", Value(p.NumFloors));
        // The height goes from 300 to 400, and three clamps then bring it to 100.
        p.IncreaseHeightBy100(); p.ClampHeightToHundred(); p.ClampHeightToHundred(); p.ClampHeightToHundred();
        Assert.Equal("100", Value(p.Height));
        // The primary load starts at 10 and is unchanged by the clamp.
        p.ClampPrimaryLoad();
        Assert.Equal("10", Value(p.Load1));
        // The secondary load starts at 30 and is back at 30 after the adjust and the +10.
        p.AdjustSecondaryLoad(); p.IncreaseSecondaryLoadBy10();
        Assert.Equal("30", Value(p.Load2));
    }

    [Fact]
    public void StartCreatesTheSaveAndOverwriteAndLoadRoundTrip()
    {
        var p = Panel();
        EngineLoop.Frame();
        string path = Application.persistentDataPath + AppText.LabelStrings.rg();
        // Start writes the default save on the first frame, and it is 24 bytes long.
        Assert.Equal(24, new FileInfo(path).Length);

        // Floors go 2 → 3, floor height 20 → 30 and the slider to 0.75; after the save the fields
        // are scrambled, and loading restores all three.
        p.IncrementFloorCountTwo(); p.IncreaseFloorHeightBy10(); p.slider.value = 0.75f;
        p.OverwriteDefaultSave();
        p.NumFloors.GetComponent<Text>().text = "9"; p.slider.value = 0f;
        p.LoadDefaultSave();
        Assert.Equal("3", Value(p.NumFloors));
        Assert.Equal("30", Value(p.FloorH));
        Assert.Equal(0.75f, p.slider.value);
    }
}

public class LevelConfiguratorTests : Scene
{
    [Fact]
    public void HeightsFillTheLevelListLabelsAndGround()
    {
        var c = Create<LevelConfigurator>(l =>
        {
            TMP_InputField Input(string value) { var f = Ui<TMP_InputField>("in"); f.text = value; return f; }
            l.FirstInput = Input("0"); l.SecondInput = Input("1000"); l.ThirdInput = Input("3000"); l.FourthInput = Input("6000");
            l.HeightInput = Input("400");
            l.DifferenceLabel1 = Ui<TextMeshProUGUI>("d1").gameObject; l.DifferenceLabel2 = Ui<TextMeshProUGUI>("d2").gameObject;
            l.DifferenceLabel3 = Ui<TextMeshProUGUI>("d3").gameObject;
            l.OptionsDropdown = Ui<TMP_Dropdown>("levels"); l.PlaneGround = new GameObject("PlaneGround");
        });
        EngineLoop.Frame();
        // The list has 13 levels: the second input, then the first, third and fourth, and then
        // repeats of the last step, so 6000 + 3000 gives 9000.
        c.ReloadListLevel();
        Assert.Equal(13, c.OptionsDropdown.options.Count);
        Assert.Equal(new[] { "1000", "0", "3000", "6000", "9000" }, c.OptionsDropdown.options.Take(5).Select(o => o.text));
        Assert.Equal(0.6f, c.PlaneGround.transform.position.y, 4);

        c.FourthInput.text = "7000";
        c.Changer1();
        c.ReloadListLevel();
        // The differences are 1000 − 0 = 1000 and 7000 − 3000 = 4000; the last option is 7000 + 9
        // × 4000 = 43000.
        Assert.Equal("1000", c.DifferenceLabel1.GetComponent<TextMeshProUGUI>().text);
        Assert.Equal("4000", c.DifferenceLabel3.GetComponent<TextMeshProUGUI>().text);
        Assert.Equal("43000", c.OptionsDropdown.options[12].text);
    }
}

public class StartRunTests : Scene
{
    [Fact]
    public void TheShippedStartRunIsRefusedTheLicenceAndOpensTheMenu()
    {
        // A stored licence file is placed under DataPath so the run can be seen deleting it when
        // access is refused.
        string config = Path.Combine(DataPath, "AppData", "LocalLow", "FemnNet", "License", "config.bin");
        Directory.CreateDirectory(Path.GetDirectoryName(config));
        File.WriteAllText(config, "stored licence");
        // RunHost runs the lines of the shipped start script and returns everything it printed.
        string output = RunHost(File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "start.run")));
        Assert.Contains("InfoDate: at (0.00, 0.00, 0.00), Text \"Доступ закрыт", output);
        Assert.False(File.Exists(config));
        Assert.Contains("LoadScene: " + AppText.LabelStrings.cpk(), output);
        Assert.True(File.Exists(Application.persistentDataPath + AppText.LabelStrings.jg()));
        Assert.DoesNotContain("Exception", output);
    }
}
