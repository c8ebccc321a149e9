/*
 * Handles the menu's buttons: some switch scenes, some create folders under
 * Application.persistentDataPath, and some read a saved index to choose which of two links to
 * open. The scene handlers tied to the SaveOptions toggle first delete one stored file when the
 * toggle is off. The link handlers open a small binary file with FileMode.Open, parse its one-int
 * array with ReadIntArray and open the link for index 0 or 1, so those files must already exist.
 * HelpButton, Instruction and telegramLoading read the same jg() path that LanguageInfoController
 * writes. Every path and scene name comes from an AppText.LabelStrings accessor.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine.SceneManagement;
public class MenuController : MonoBehaviour
{
    public Dropdown Langvich;
    /// <summary>
    /// Holds the index read by the most recent link handler. Each handler overwrites it before
    /// branching, so no value carries over between calls.
    /// </summary>
    int LangLakal;
    /// <summary>
    /// When the toggle is off, the save-clearing scene handlers delete their file before loading
    /// the scene. When it is on, the file is kept.
    /// </summary>
    public Toggle SaveOptions;


    /// <summary>
    /// Deletes the file named by cmf() only when SaveOptions is off, and loads the cmg() scene in
    /// every case. The file path is joined with Path.Combine, while the link handlers concatenate
    /// their paths.
    /// </summary>
    public void ClearOptionalSaveAndLoadScene()
    {
        if (SaveOptions.isOn == false)
        {
            var filePath = Path.Combine(Application.persistentDataPath, AppText.LabelStrings.cmf());
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }

        }
        SceneManager.LoadScene(AppText.LabelStrings.cmg());
    }
    /// <summary>
    /// These one-line handlers only load the named scene and save nothing first.
    /// </summary>
    public void LoadLevelSelectScene()
    {
        SceneManager.LoadScene(AppText.LabelStrings.cmh());
    }
    public void LoadLanguageScene()
    {
        SceneManager.LoadScene(AppText.LabelStrings.cmi());
    }

    public void LoadSettingsScene()
    {
        SceneManager.LoadScene(AppText.LabelStrings.cmj());
    }

    /// <summary>
    /// Opens the help link for the language saved by LanguageInfoController: index 0 opens cmk(),
    /// index 1 opens cml(), and any other stored value opens nothing. A missing file makes the
    /// FileStream constructor throw FileNotFoundException before any link opens.
    /// </summary>
    public void HelpButton()
    {
        int[] amount_coins = new int[1];

        FileStream file2 = new FileStream(Application.persistentDataPath + AppText.LabelStrings.jg(), FileMode.Open);

        // The placeholder array is replaced by whatever ReadIntArray returns, so its initial size
        // does not matter. A stored empty array makes the [0] read below throw.
        amount_coins = ReadIntArray(file2);
        file2.Close();

        LangLakal = amount_coins[0];


        // These are two separate ifs. Because the value cannot be both 0 and 1, at most one link
        // opens.
        if (LangLakal == 0)
        {
            Application.OpenURL(AppText.LabelStrings.cmk());
        }
        if (LangLakal == 1)
        {
            Application.OpenURL(AppText.LabelStrings.cml());
        }
    }

    public void LoadWarningsScene()
    {
        SceneManager.LoadScene(AppText.LabelStrings.cmm());
    }
    /// <summary>
    /// Makes up to twelve folders under persistentDataPath. Each block tests the path from one
    /// accessor and creates the path from the next one, so the folder tested and the folder created
    /// can differ. Directory.CreateDirectory also builds missing parent folders and does nothing
    /// for a folder that already exists.
    /// </summary>
    public void CreateCacheFolders()
    {
        if (!Directory.Exists(Application.persistentDataPath + AppText.LabelStrings.cmn()))
        {
            Directory.CreateDirectory(Application.persistentDataPath + AppText.LabelStrings.cmo());
        }

        if (!Directory.Exists(Application.persistentDataPath + AppText.LabelStrings.cmp()))
        {
            Directory.CreateDirectory(Application.persistentDataPath + AppText.LabelStrings.cmq());
        }

        if (!Directory.Exists(Application.persistentDataPath + AppText.LabelStrings.cmr()))
        {
            Directory.CreateDirectory(Application.persistentDataPath + AppText.LabelStrings.cms());
        }

        if (!Directory.Exists(Application.persistentDataPath + AppText.LabelStrings.cmt()))
        {
            Directory.CreateDirectory(Application.persistentDataPath + AppText.LabelStrings.cmu());
        }

        if (!Directory.Exists(Application.persistentDataPath + AppText.LabelStrings.cmv()))
        {
            Directory.CreateDirectory(Application.persistentDataPath + AppText.LabelStrings.cmw());
        }

        if (!Directory.Exists(Application.persistentDataPath + AppText.LabelStrings.cmx()))
        {
            Directory.CreateDirectory(Application.persistentDataPath + AppText.LabelStrings.cmy());
        }

        if (!Directory.Exists(Application.persistentDataPath + AppText.LabelStrings.cmz()))
        {
            Directory.CreateDirectory(Application.persistentDataPath + AppText.LabelStrings.cna());
        }

        if (!Directory.Exists(Application.persistentDataPath + AppText.LabelStrings.cnb()))
        {
            Directory.CreateDirectory(Application.persistentDataPath + AppText.LabelStrings.cnc());
        }

        if (!Directory.Exists(Application.persistentDataPath + AppText.LabelStrings.cnd()))
        {
            Directory.CreateDirectory(Application.persistentDataPath + AppText.LabelStrings.cne());
        }

        if (!Directory.Exists(Application.persistentDataPath + AppText.LabelStrings.cnf()))
        {
            Directory.CreateDirectory(Application.persistentDataPath + AppText.LabelStrings.cng());
        }

        if (!Directory.Exists(Application.persistentDataPath + AppText.LabelStrings.cnh()))
        {
            Directory.CreateDirectory(Application.persistentDataPath + AppText.LabelStrings.cni());
        }
        if (!Directory.Exists(Application.persistentDataPath + AppText.LabelStrings.cnj()))
        {
            Directory.CreateDirectory(Application.persistentDataPath + AppText.LabelStrings.cnk());
        }
    }

    /// <summary>
    /// Reads the saved index the same way HelpButton does, but indices 0 and 1 both open the cnl()
    /// link. Any other value opens nothing.
    /// </summary>
    public void Instruction()
    {
        int[] amount_coins = new int[1];

        FileStream file2 = new FileStream(Application.persistentDataPath + AppText.LabelStrings.jg(), FileMode.Open);

        amount_coins = ReadIntArray(file2);
        file2.Close();

        LangLakal = amount_coins[0];


        if (LangLakal == 0)
        {
            Application.OpenURL(AppText.LabelStrings.cnl());
        }
        if (LangLakal == 1)
        {
            Application.OpenURL(AppText.LabelStrings.cnl());
        }
    }
    /// <summary>
    /// Same read-and-branch pattern as HelpButton, but the index comes from the cnm() path and the
    /// links are cnn() for 0 and cno() for 1.
    /// </summary>
    public void OpenSavedLanguageLink()
    {
        int[] amount_coins = new int[1];

        FileStream file2 = new FileStream(Application.persistentDataPath + AppText.LabelStrings.cnm(), FileMode.Open);

        amount_coins = ReadIntArray(file2);
        file2.Close();

        LangLakal = amount_coins[0];


        if (LangLakal == 0)
        {
            Application.OpenURL(AppText.LabelStrings.cnn());
        }
        if (LangLakal == 1)
        {
            Application.OpenURL(AppText.LabelStrings.cno());
        }
    }

    /// <summary>
    /// The index comes from the cnp() path: 0 opens cnq() and 1 opens cnr(). That file must exist,
    /// or opening it throws.
    /// </summary>
    public void OpenSupportLink()
    {
        int[] amount_coins = new int[1];

        FileStream file2 = new FileStream(Application.persistentDataPath + AppText.LabelStrings.cnp(), FileMode.Open);

        amount_coins = ReadIntArray(file2);
        file2.Close();

        LangLakal = amount_coins[0];


        if (LangLakal == 0)
        {
            Application.OpenURL(AppText.LabelStrings.cnq());
        }
        if (LangLakal == 1)
        {
            Application.OpenURL(AppText.LabelStrings.cnr());
        }
    }

    /// <summary>
    /// Follows the same SaveOptions rule as ClearOptionalSaveAndLoadScene, with the file from cns()
    /// and the scene from cnt().
    /// </summary>
    public void RunEdotor()
    {
        if (SaveOptions.isOn == false)
        {
            var filePath = Path.Combine(Application.persistentDataPath, AppText.LabelStrings.cns());
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }
        SceneManager.LoadScene(AppText.LabelStrings.cnt());
    }

    /// <summary>
    /// Twelve more test-then-create blocks in the same shape as CreateCacheFolders. Each pairs one
    /// accessor for the existence check with the next one for the creation.
    /// </summary>
    public void CreateStorageFolders()
    {
        if (!Directory.Exists(Application.persistentDataPath + AppText.LabelStrings.cnu()))
        {
            Directory.CreateDirectory(Application.persistentDataPath + AppText.LabelStrings.cnv());
        }

        if (!Directory.Exists(Application.persistentDataPath + AppText.LabelStrings.cnw()))
        {
            Directory.CreateDirectory(Application.persistentDataPath + AppText.LabelStrings.cnx());
        }

        if (!Directory.Exists(Application.persistentDataPath + AppText.LabelStrings.cny()))
        {
            Directory.CreateDirectory(Application.persistentDataPath + AppText.LabelStrings.cnz());
        }

        if (!Directory.Exists(Application.persistentDataPath + AppText.LabelStrings.coa()))
        {
            Directory.CreateDirectory(Application.persistentDataPath + AppText.LabelStrings.cob());
        }

        if (!Directory.Exists(Application.persistentDataPath + AppText.LabelStrings.coc()))
        {
            Directory.CreateDirectory(Application.persistentDataPath + AppText.LabelStrings.cod());
        }

        if (!Directory.Exists(Application.persistentDataPath + AppText.LabelStrings.coe()))
        {
            Directory.CreateDirectory(Application.persistentDataPath + AppText.LabelStrings.cof());
        }

        if (!Directory.Exists(Application.persistentDataPath + AppText.LabelStrings.cog()))
        {
            Directory.CreateDirectory(Application.persistentDataPath + AppText.LabelStrings.coh());
        }

        if (!Directory.Exists(Application.persistentDataPath + AppText.LabelStrings.coi()))
        {
            Directory.CreateDirectory(Application.persistentDataPath + AppText.LabelStrings.coj());
        }

        if (!Directory.Exists(Application.persistentDataPath + AppText.LabelStrings.cok()))
        {
            Directory.CreateDirectory(Application.persistentDataPath + AppText.LabelStrings.col());
        }

        if (!Directory.Exists(Application.persistentDataPath + AppText.LabelStrings.com()))
        {
            Directory.CreateDirectory(Application.persistentDataPath + AppText.LabelStrings.con());
        }

        if (!Directory.Exists(Application.persistentDataPath + AppText.LabelStrings.coo()))
        {
            Directory.CreateDirectory(Application.persistentDataPath + AppText.LabelStrings.cop());
        }
        if (!Directory.Exists(Application.persistentDataPath + AppText.LabelStrings.coq()))
        {
            Directory.CreateDirectory(Application.persistentDataPath + AppText.LabelStrings.cor());
        }
    }

    /// <summary>
    /// The index comes from the cos() path: 0 opens cot() and 1 opens cou(). Other values open
    /// nothing.
    /// </summary>
    public void OpenGuideLink()
    {
        int[] amount_coins = new int[1];

        FileStream file2 = new FileStream(Application.persistentDataPath + AppText.LabelStrings.cos(), FileMode.Open);

        amount_coins = ReadIntArray(file2);
        file2.Close();

        LangLakal = amount_coins[0];


        if (LangLakal == 0)
        {
            Application.OpenURL(AppText.LabelStrings.cot());
        }
        if (LangLakal == 1)
        {
            Application.OpenURL(AppText.LabelStrings.cou());
        }
    }

    public void LoadInfoScene()
    {
        SceneManager.LoadScene(AppText.LabelStrings.cov());
    }

    /// <summary>
    /// Unlike the other two folder methods, most blocks here test and create the same path. One
    /// block tests coy() but creates lc(). Repeated calls only create folders that are still
    /// missing.
    /// </summary>
    public void CreatFolders()
    {
        if (!Directory.Exists(Application.persistentDataPath + AppText.LabelStrings.cow()))
        {
            Directory.CreateDirectory(Application.persistentDataPath + AppText.LabelStrings.cow());
        }

        if (!Directory.Exists(Application.persistentDataPath + AppText.LabelStrings.cox()))
        {
            Directory.CreateDirectory(Application.persistentDataPath + AppText.LabelStrings.cox());
        }

        if (!Directory.Exists(Application.persistentDataPath + AppText.LabelStrings.kw()))
        {
            Directory.CreateDirectory(Application.persistentDataPath + AppText.LabelStrings.kw());
        }

        if (!Directory.Exists(Application.persistentDataPath + AppText.LabelStrings.coy()))
        {
            Directory.CreateDirectory(Application.persistentDataPath + AppText.LabelStrings.lc());
        }

        if (!Directory.Exists(Application.persistentDataPath + AppText.LabelStrings.coz()))
        {
            Directory.CreateDirectory(Application.persistentDataPath + AppText.LabelStrings.coz());
        }

        if (!Directory.Exists(Application.persistentDataPath + AppText.LabelStrings.ca()))
        {
            Directory.CreateDirectory(Application.persistentDataPath + AppText.LabelStrings.ca());
        }

        if (!Directory.Exists(Application.persistentDataPath + AppText.LabelStrings.cpa()))
        {
            Directory.CreateDirectory(Application.persistentDataPath + AppText.LabelStrings.cpa());
        }

        if (!Directory.Exists(Application.persistentDataPath + AppText.LabelStrings.cpb()))
        {
            Directory.CreateDirectory(Application.persistentDataPath + AppText.LabelStrings.cpb());
        }

        if (!Directory.Exists(Application.persistentDataPath + AppText.LabelStrings.um()))
        {
            Directory.CreateDirectory(Application.persistentDataPath + AppText.LabelStrings.um());
        }

        if (!Directory.Exists(Application.persistentDataPath + AppText.LabelStrings.bbd()))
        {
            Directory.CreateDirectory(Application.persistentDataPath + AppText.LabelStrings.bbd());
        }

        if (!Directory.Exists(Application.persistentDataPath + AppText.LabelStrings.cpc()))
        {
            Directory.CreateDirectory(Application.persistentDataPath + AppText.LabelStrings.cpc());
        }
        if (!Directory.Exists(Application.persistentDataPath + AppText.LabelStrings.bbq()))
        {
            Directory.CreateDirectory(Application.persistentDataPath + AppText.LabelStrings.bbq());
        }
    }

    /// <summary>
    /// Deletes the cpd() file when SaveOptions is off, then always loads the cpe() scene.
    /// </summary>
    public void ClearOptionalSaveAndOpenScene()
    {
        if (SaveOptions.isOn == false)
        {
            var filePath = Path.Combine(Application.persistentDataPath, AppText.LabelStrings.cpd());
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }
        SceneManager.LoadScene(AppText.LabelStrings.cpe());
    }

    /// <summary>
    /// Reads the same saved-language file as HelpButton: 0 opens cpf() and 1 opens cpg().
    /// </summary>
    public void telegramLoading()
    {
        int[] amount_coins = new int[1];

        FileStream file2 = new FileStream(Application.persistentDataPath + AppText.LabelStrings.jg(), FileMode.Open);

        amount_coins = ReadIntArray(file2);
        file2.Close();

        LangLakal = amount_coins[0];


        if (LangLakal == 0)
        {
            Application.OpenURL(AppText.LabelStrings.cpf());
        }
        if (LangLakal == 1)
        {
            Application.OpenURL(AppText.LabelStrings.cpg());
        }
    }

    public void LoadHomeScene()
    {
        SceneManager.LoadScene(AppText.LabelStrings.cph());
    }

    /// <summary>
    /// Clears the cpi() file when SaveOptions is off, then loads the cpj() scene.
    /// </summary>
    public void ClearOptionalSaveAndOpenMenu()
    {
        if (SaveOptions.isOn == false)
        {
            var filePath = Path.Combine(Application.persistentDataPath, AppText.LabelStrings.cpi());
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }
        SceneManager.LoadScene(AppText.LabelStrings.cpj());
    }

    public void RunMenu()
    {
        SceneManager.LoadScene(AppText.LabelStrings.cpk());
    }

    /// <summary>
    /// Same parser as in LanguageInfoController. It checks the fixed bytes that BinaryFormatter
    /// writes around a one-dimensional int array, returns the values and throws
    /// SerializationException on any mismatch.
    /// </summary>
    private static int[] ReadIntArray(Stream stream)
    {
        var reader = new BinaryReader(stream);
        if (reader.ReadByte() != 0)
            throw new SerializationException();
        reader.ReadBytes(16);
        if (reader.ReadByte() != 15)
            throw new SerializationException();
        reader.ReadInt32();
        int length = reader.ReadInt32();
        // The count must lie between 0 and the file length divided by 4. A 28-byte file, for
        // example, allows at most 7 values.
        if (reader.ReadByte() != 8 || length < 0 || length > stream.Length / 4)
            throw new SerializationException();
        var values = new int[length];
        for (int i = 0; i < length; i++)
            values[i] = reader.ReadInt32();
        return values;
    }
}
