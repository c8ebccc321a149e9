/*
 * Drives the rate prompt. Each Start bumps a launch counter kept in a small binary file and shows
 * RatePanel once the count falls inside a set window, then moves the stored count out of that
 * window. Three more counter methods follow the same read-increment-write shape, each with its own
 * paths, window and reset value. The remaining handlers hide the panel, open a link, or both, and
 * three of them choose between two links by the live dropdown value instead of a stored file.
 * Counters are stored as one-element int arrays through BinaryFormatter and read back by
 * ReadIntArray.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine.SceneManagement;
using TMPro;


public class RatePanelController : MonoBehaviour
{
   /// <summary>
   /// Must be assigned, because the dismiss handlers and the counter methods call SetActive on it.
   /// </summary>
   [SerializeField] public GameObject RatePanel;

    /// <summary>
    /// Read directly by the language-dependent link handlers: 0 and 1 each pick a link, and other
    /// values open none.
    /// </summary>
    public Dropdown Langvich;
    /// <summary>
    /// Counts one launch each time this component starts, so every scene load that includes it
    /// advances the counter.
    /// </summary>
    private void Start()
    {
        UpdateRatePromptCount();
    }

    /// <summary>
    /// Same byte-level parser as in the other controllers. It rejects any file whose bytes do not
    /// match a BinaryFormatter int array.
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
        if (reader.ReadByte() != 8 || length < 0 || length > stream.Length / 4)
            throw new SerializationException();
        var values = new int[length];
        for (int i = 0; i < length; i++)
            values[i] = reader.ReadInt32();
        return values;
    }
    /// <summary>
    /// Each Dismiss handler hides the panel first and then opens its own link. The four differ only
    /// in the link accessor.
    /// </summary>
    public void DismissRatePanelAndOpenRateLink()
    {

        RatePanel.SetActive(false);
        Application.OpenURL(AppText.LabelStrings.cqf());
    }

    public void DismissRatePanelAndOpenShareLink()
    {

        RatePanel.SetActive(false);
        Application.OpenURL(AppText.LabelStrings.cqg());
    }

    public void DismissRatePanelAndOpenReviewLink()
    {
        RatePanel.SetActive(false);
        Application.OpenURL(AppText.LabelStrings.cqh());
    }

    public void DismissRatePanelAndOpenFeedbackLink()
    {
        RatePanel.SetActive(false);
        Application.OpenURL(AppText.LabelStrings.cqi());
    }




    /// <summary>
    /// Uses the same read-increment-write pattern as UpdateRatePromptCount, but the existence
    /// check, the read, the write and the first-time creation each use their own accessor (cpx,
    /// cpy, cpz, cqa).
    /// </summary>
    public void UpdateRatePromptCountFromSecondFile()
    {
        if (File.Exists(Application.persistentDataPath + AppText.LabelStrings.cpx()))
        {
            int[] Userind_counter0 = new int[1];
            FileStream userind_file0 = new FileStream(Application.persistentDataPath + AppText.LabelStrings.cpy(), FileMode.Open);

            Userind_counter0 = ReadIntArray(userind_file0);



            int userind_var0 = Userind_counter0[0] + 1;

            userind_file0.Close();

            if (userind_var0 > 5 && userind_var0 < -94)
            {
                RatePanel.SetActive(true);
                userind_var0 = -54;
            }

            int[] Userind_counter1 = new int[1];


            Userind_counter1[0] = userind_var0;

            BinaryFormatter userind_bf = new BinaryFormatter();
            FileStream userind_file = new FileStream(Application.persistentDataPath + AppText.LabelStrings.cpz(), FileMode.Open);

            userind_bf.Serialize(userind_file, Userind_counter1);
            userind_file.Close();
        }

        else
        {
            int[] Userind_counter = new int[1];

            Userind_counter[0] = 1;

            BinaryFormatter bf = new BinaryFormatter();
            FileStream file = new FileStream(Application.persistentDataPath + AppText.LabelStrings.cqa(), FileMode.Create);

            bf.Serialize(file, Userind_counter);
            file.Close();
        }

    }

    /// <summary>
    /// Shows the panel when the incremented count is between 6 and 77, then stores -89. When the
    /// file read back holds that -89, another 95 calls pass before the count reaches 6 and the
    /// panel returns.
    /// </summary>
    public void UpdateRatePromptCountFromThirdFile()
    {
        if (File.Exists(Application.persistentDataPath + AppText.LabelStrings.cqb()))
        {
            int[] Printer_counter0 = new int[1];
            FileStream file0 = new FileStream(Application.persistentDataPath + AppText.LabelStrings.cqc(), FileMode.Open);

            Printer_counter0 = ReadIntArray(file0);



            int var0 = Printer_counter0[0] + 1;

            file0.Close();


            if (var0 > 5 && var0 < 78)
            {
                RatePanel.SetActive(true);
                var0 = -89;
            }

            int[] Printer_counter1 = new int[1];


            Printer_counter1[0] = var0;

            BinaryFormatter bf = new BinaryFormatter();
            FileStream file = new FileStream(Application.persistentDataPath + AppText.LabelStrings.cqd(), FileMode.Open);

            bf.Serialize(file, Printer_counter1);
            file.Close();
        }
        else
        {
            // The first call with no file starts the count at 1 and does not show the panel.
            int[] Printer_counter = new int[1];
            Printer_counter[0] = 1;

            BinaryFormatter bf = new BinaryFormatter();
            FileStream file = new FileStream(Application.persistentDataPath + AppText.LabelStrings.cqe(), FileMode.Create);

            bf.Serialize(file, Printer_counter);
            file.Close();
        }

    }

    /// <summary>
    /// Opens a link without touching the panel. OpenPromoLink below does the same with its own
    /// link.
    /// </summary>
    public void OpenLaterLink()
    {
        Application.OpenURL(AppText.LabelStrings.cqk());
    }


    public void OpenPromoLink()
    {
        Application.OpenURL(AppText.LabelStrings.cqj());

    }

    /// <summary>
    /// CloseRatePanel, CancelRatePanel and HideRatePanel all only hide the panel, so each can be
    /// wired to a different button.
    /// </summary>
    public void CloseRatePanel()
    {
        RatePanel.SetActive(false);
    }
    public void CancelRatePanel()
    {
        RatePanel.SetActive(false);
    }
    /// <summary>
    /// Opens the same link as OpenLaterLink but also hides the panel.
    /// </summary>
    public void DismissRatePanelAndOpenLaterLink()
    {
        RatePanel.SetActive(false);
        Application.OpenURL(AppText.LabelStrings.cqk());
    }
    public void HideRatePanel()
    {
        RatePanel.SetActive(false);
    }
    public void OpenPrivacyLink()
    {
        Application.OpenURL(AppText.LabelStrings.cpn());
    }
    /// <summary>
    /// Uses the dropdown's current value, not a saved file: 0 opens cpt() and 1 opens cpu().
    /// </summary>
    public void OpenLinkByLanguageSelection()
    {
        if (Langvich.value == 0)
        {
            Application.OpenURL(AppText.LabelStrings.cpt());
        }
        if (Langvich.value == 1)
        {
            Application.OpenURL(AppText.LabelStrings.cpu());
        }
    }
    public void OpenLinkForLanguage()
    {
        if (Langvich.value == 0)
        {
            Application.OpenURL(AppText.LabelStrings.cpl());
        }
        if (Langvich.value == 1)
        {
            Application.OpenURL(AppText.LabelStrings.cpm());
        }
    }
    /// <summary>
    /// Unlike MenuController.HelpButton, this picks the link from the live dropdown rather than
    /// from the stored language index.
    /// </summary>
    public void HelpButton()
    {
        if (Langvich.value == 0)
        {
            Application.OpenURL(AppText.LabelStrings.cpv());
        }
        if (Langvich.value == 1)
        {
            Application.OpenURL(AppText.LabelStrings.cpw());
        }
    }
    /// <summary>
    /// Starts the count at 1 when the file is missing. Otherwise it reads the count and adds one;
    /// for results from 6 to 99 it shows the panel and stores 101 instead, so later increments stay
    /// at 102 and above and the panel does not show again. Traced from no file: launches one to
    /// five store 1 through 5, and the sixth reads 5, gets 6, shows the panel and stores 101.
    /// </summary>
    public void UpdateRatePromptCount()
    {
        if (File.Exists(Application.persistentDataPath + AppText.LabelStrings.cps()))
        {
            int[] Counter = new int[1];
            FileStream file1 = new FileStream(Application.persistentDataPath + AppText.LabelStrings.cps(), FileMode.Open);

            Counter = ReadIntArray(file1);

            int var = Counter[0] + 1;

            // The read stream is closed before the same path is reopened for writing. Both streams
            // ask for read-write access, so a second open while the first is still held would fail
            // with a sharing error.
            file1.Close();

            if (var > 5 && var < 100)
            {
                RatePanel.SetActive(true);
                var = 101;
            }

            int[] Counter1 = new int[1];


            Counter1[0] = var;

            BinaryFormatter bf = new BinaryFormatter();
            FileStream file = new FileStream(Application.persistentDataPath + AppText.LabelStrings.cps(), FileMode.Open);

            bf.Serialize(file, Counter1);
            file.Close();
        }
        else
        {
            int[] Counter = new int[1];
            Counter[0] = 1;

            BinaryFormatter bf = new BinaryFormatter();
            FileStream file = new FileStream(Application.persistentDataPath + AppText.LabelStrings.cps(), FileMode.Create);

            bf.Serialize(file, Counter);
            file.Close();
        }

    }
    /// <summary>
    /// The window is 6 to 60 and the reset value is -54. When the file read back holds -54, another
    /// 60 calls bring the count to 6 again. As in the second-file variant, the check, read, write
    /// and creation use separate accessors (cpo, cpp, cpq, cpr).
    /// </summary>
    public void UpdateRatePromptCountFromFile()
    {
        if (File.Exists(Application.persistentDataPath + AppText.LabelStrings.cpo()))
        {
            int[] Userscene_counter1 = new int[1];
            FileStream Userfile0 = new FileStream(Application.persistentDataPath + AppText.LabelStrings.cpp(), FileMode.Open);

            Userscene_counter1 = ReadIntArray(Userfile0);



            int Uservar = Userscene_counter1[0] + 1;

            Userfile0.Close();

            if (Uservar > 5 && Uservar < 61)
            {
                RatePanel.SetActive(true);
                Uservar = -54;
            }

            int[] Userscene_counter = new int[1];


            Userscene_counter[0] = Uservar;

            BinaryFormatter Userbf = new BinaryFormatter();
            FileStream Userfile = new FileStream(Application.persistentDataPath + AppText.LabelStrings.cpq(), FileMode.Open);

            Userbf.Serialize(Userfile, Userscene_counter);
            Userfile.Close();
        }

        else
        {
            int[] Userscene_counter = new int[1];

            Userscene_counter[0] = 1;

            BinaryFormatter bf = new BinaryFormatter();
            FileStream file = new FileStream(Application.persistentDataPath + AppText.LabelStrings.cpr(), FileMode.Create);

            bf.Serialize(file, Userscene_counter);
            file.Close();
        }

    }
}
