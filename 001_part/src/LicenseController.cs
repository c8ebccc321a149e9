/*
 * Checks whether this machine is licensed by reading spreadsheet files that coroutines download
 * into Application.persistentDataPath. Start fills the identity fields, deletes any leftover main
 * file and starts the downloads. Update then polls for that main file every frame and, once it
 * exists, ApplyDownloadedLicense reads it with ExcelDataReader, updates the labels and run button,
 * and deletes it so the check runs once per download. The row-matching methods all share one rule:
 * a row belongs to this machine when column 5 equals the device unique identifier or a domain/user
 * key, and it is valid while its day allowance exceeds the days elapsed since its start date.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using ExcelDataReader;

public class LicenseController : MonoBehaviour
{
    /// <summary>
    /// Its value indexes every two-entry text list below, so it must be 0 or 1; any other index
    /// makes List indexing throw ArgumentOutOfRangeException.
    /// </summary>
    public Dropdown Langvich;
    public GameObject ButtomRun;
    public TMP_InputField serialID;
    public GameObject RunBIM;
    public GameObject InfoDate;
    public GameObject Infotech;
    public GameObject ButtonLic;
    public GameObject TextButton;
    public GameObject StatusConnect;
    public TMP_InputField UserDomainInput;
    public TMP_InputField UserNameInput;
    public TMP_InputField MachineNameInput;
    public TextMeshProUGUI test;

    /// <summary>
    /// Each list holds one text per language option, picked with Langvich.value wherever a label is
    /// set.
    /// </summary>
    List<String> connecthattext = new List<String>{"Connection appears to be offline. To activate, connect to internet.", "Соединение не установлено. Для активации подключитесь к интернету."};
    List<String> connectblue = new List<String>{"Online activation", "Online активация"};
    List<String> dayss = new List<String>{" дней", " days"};
    List<String> minbim = new List<String>{"Запустить BIM-Sinergy", "Run BIM-Sinergy"};

    List<String> wrlbim = new List<String>{"Отсутствует действующая", "There is no valid"};
    List<String> netlice = new List<String>{" НЕТ АКТИВАЦИИ", " NO ACTIVATION"};
    List<String> newlice = new List<String>{"Новосиб", "New"};


    /// <summary>
    /// Only the existence of this file is tested here; the spreadsheet that is actually read is
    /// chosen inside ApplyDownloadedLicense.
    /// </summary>
    void CheckPrimaryLicenseFile()
    {
        if (File.Exists(Application.persistentDataPath + "/bimlic.txt"))
        {
            ApplyDownloadedLicense();
        }
    }

    
    //Функция проверки соответствия устройства
    int CheckDeviceLicense(string path)
    {

        // Preset to the no-license text so that a file with no matching row leaves this label
        // showing it.
        InfoDate.GetComponent<TextMeshProUGUI>().text = wrlbim[Langvich.value];

        int var = 0;
        // File.Open throws if the path is absent, so callers must only pass a file that already
        // exists.
        FileInfo fileInfo = new FileInfo(path);
        using (var fileStream = File.Open(path, FileMode.Open, FileAccess.Read))
        {
            using (var reader = ExcelReaderFactory.CreateReader(fileStream))
            {
                // The do/while with NextResult walks every sheet in the workbook, and Read walks
                // every row of each sheet, so all rows in all sheets are tested.
                do
                {
                    while (reader.Read())
                    {
                        // Column 5 holds the machine key; column 3 holds the start date and column
                        // 4 the number of allowed days.
                        var name = reader.GetValue(5).ToString();
                        // Key form for a machine without a matching device identifier: domain
                        // "DOM" and user "user" give "DOM-pro-user".
                        string name2 = Environment.UserDomainName + "-pro-" + Environment.UserName;
                        // Every matching row overwrites the result and labels, so when several
                        // rows match, the last one read decides the outcome.
                        if (name == SystemInfo.deviceUniqueIdentifier.ToString() || name == name2)
                        {

                            // DateTime.Parse uses the current culture, so a date cell in a format
                            // that culture cannot read throws FormatException and stops the check.
                            DateTime datecom = DateTime.Parse(reader.GetValue(3).ToString());
                            // Whole days since the start date, counted from today's midnight; a
                            // start ten days ago gives 10.
                            double datenow = (DateTime.Today - datecom).TotalDays;
                            double datel = Convert.ToDouble(reader.GetValue(4).ToString());

                            // Worked case: 10 days elapsed and an allowance of 30 gives 30 > 10,
                            // so the label shows "20" plus the day suffix; an allowance of exactly
                            // 10 falls into the expired branch below.
                            if (datel > datenow)
                            {
                                var = 1;
                                InfoDate.GetComponent<TextMeshProUGUI>().text = (datel - datenow).ToString() + dayss[Langvich.value];
                                Infotech.GetComponent<TextMeshProUGUI>().text = "BIM-Synergy";
                                ButtonLic.GetComponent<Image>().color = Color.green;
                                TextButton.GetComponent<TextMeshProUGUI>().text = minbim[Langvich.value];
                            }
                            if (datel <= datenow)
                            {
                                var = 0;
                                InfoDate.GetComponent<TextMeshProUGUI>().text = netlice[Langvich.value];
                                Infotech.GetComponent<TextMeshProUGUI>().text = newlice[Langvich.value];
                            }


                        }
                    }
                } while (reader.NextResult());
            }
        }

       

        // Runs when no row matched as well as when the last match had expired, so both cases end
        // with the same product label.
        if (var == 0) {Infotech.GetComponent<TextMeshProUGUI>().text = newlice[Langvich.value]; }

        return var;
    }

    //Получение ответа сервера по актуальности активации
    IEnumerator LicenseDownloadRoutine()
    {
        // This is the same file that Update polls for, so finishing this download is what triggers
        // ApplyDownloadedLicense.
        string path2 = Application.persistentDataPath + "/bim31032022.txt";
        UnityWebRequest wwwRequestlicence = new UnityWebRequest("https://licenses.example/fn2/bim.txt");
        wwwRequestlicence.method = "GET";
        DownloadHandlerFile fileHandler = new DownloadHandlerFile(path2);
        // When the request is aborted, the partly written file is removed instead of being left
        // for Update to find.
        fileHandler.removeFileOnAbort = true;
        wwwRequestlicence.downloadHandler = fileHandler;
        // The coroutine simply ends once the request completes; the result is never inspected
        // here, because success shows up only as the file appearing on disk.
        yield return wwwRequestlicence.SendWebRequest();
    }

    //Нажатие активации
    public void ApplyServerLicense()
    {
        // Shows the identifier that column 5 must contain for this device to match.
        serialID.text = SystemInfo.deviceUniqueIdentifier;
        InfoDate.GetComponent<TextMeshProUGUI>().text = wrlbim[Langvich.value];
        int telic = CheckDeviceLicense(Application.persistentDataPath + "/b17012022.txt");
        // The status is set to the online text whether or not a row matched.
        StatusConnect.GetComponent<TextMeshProUGUI>().text = connectblue[Langvich.value];
        // The run button is only ever enabled by a valid match; nothing here disables it again.
        if (telic == 1) { RunBIM.GetComponent<Button>().interactable = true; }


        

        if (File.Exists(Application.persistentDataPath + "/bim16062023.txt"))
        {
            File.Delete(Application.persistentDataPath + "/bim16062023.txt"); 
        }

    }

    void CheckUpdatedLicenseFile()
    {
        if (File.Exists(Application.persistentDataPath + "/b16062023.txt"))
        {
            ApplyDownloadedLicense();
        }
    }

    /// <summary>
    /// Follows the same steps as ApplyServerLicense, using its own spreadsheet path and the
    /// dash-separated key check.
    /// </summary>
    public void ApplyAltDownloadedLicense()
    {
        serialID.text = SystemInfo.deviceUniqueIdentifier;
        InfoDate.GetComponent<TextMeshProUGUI>().text = wrlbim[Langvich.value];
        int telic = CheckDeviceLicense(Application.persistentDataPath + "/b21072023.txt");
        StatusConnect.GetComponent<TextMeshProUGUI>().text = connectblue[Langvich.value];
        if (telic == 1) { RunBIM.GetComponent<Button>().interactable = true; }




        if (File.Exists(Application.persistentDataPath + "/b21072023.txt"))
        {
            File.Delete(Application.persistentDataPath + "/bim21072023.txt");
        }


    }

    /// <summary>
    /// Shows the domain/user key in the test label, built exactly as the dash-separated row check
    /// builds it.
    /// </summary>
    public void ShowDomainUser()
    {
        string name2 = Environment.UserDomainName + "-pro-" + Environment.UserName;
        test.text = name2;
    }

    public void ShowDomainUserName()
    {
        string name2 = Environment.UserDomainName + "-pro-" + Environment.UserName;
        test.text = name2;
    }

    /// <summary>
    /// Polls every frame. Because ApplyDownloadedLicense deletes the file after reading it, one
    /// download is applied once; if reading throws, the file is never deleted and the check repeats
    /// on the next frame.
    /// </summary>
    void Update()
    {
        if (File.Exists(Application.persistentDataPath + "/bim31032022.txt"))
        {
            ApplyDownloadedLicense();
        }
    }

    /// <summary>
    /// Reports connectivity only. A connection or protocol error sets the offline text with a "1"
    /// suffix, and any other result sets the online text.
    /// </summary>
    IEnumerator ConnectivityCheckRoutine()
    {
        UnityWebRequest wwwRequestlicence = new UnityWebRequest("https://apps.example/");
        yield return wwwRequestlicence.SendWebRequest();
        if (wwwRequestlicence.result == UnityWebRequest.Result.ConnectionError || wwwRequestlicence.result == UnityWebRequest.Result.ProtocolError)
        {
            StatusConnect.GetComponent<TextMeshProUGUI>().text = connecthattext[Langvich.value] + "1";
        }
        else
        {
            StatusConnect.GetComponent<TextMeshProUGUI>().text = connectblue[Langvich.value];
        }
    }


    public void ShowDomainUserTag()
    {
        string name2 = Environment.UserDomainName + "-pro-" + Environment.UserName;
        test.text = name2;
    }

    /// <summary>
    /// Shows the offline text first; the online text replaces it only when a downloaded file is
    /// applied through Update.
    /// </summary>
    public void StartConnectionCheck()
    {
        StatusConnect.GetComponent<TextMeshProUGUI>().text = connecthattext[Langvich.value] + "OULT";
        StartCoroutine(LicenseDownloadRoutine());
    }

    /// <summary>
    /// Same sequence as StartConnectionCheck, differing only in the suffix appended to the status
    /// text.
    /// </summary>
    public void BeginStatusCheck()
    {
        StatusConnect.GetComponent<TextMeshProUGUI>().text = connecthattext[Langvich.value] + "4";
        StartCoroutine(LicenseDownloadRoutine());
    }

    /// <summary>
    /// Same sequence again, using the "1" suffix that Start also uses.
    /// </summary>
    public void ResetStatusAndDownload()
    {
        StatusConnect.GetComponent<TextMeshProUGUI>().text = connecthattext[Langvich.value] + "1";
        StartCoroutine(LicenseDownloadRoutine());
    }




        /// <summary>
        /// Unity calls this once before the first Update, so the deletion below runs before any
        /// poll can see a file left from an earlier session.
        /// </summary>
        void Start()
    {

        string text = string.Empty;

        // Fills the identity fields from the running machine so they can be compared with the key
        // column of the spreadsheet.
        serialID.text = SystemInfo.deviceUniqueIdentifier;
        Debug.Log(SystemInfo.operatingSystem);
        UserDomainInput.text = Environment.UserDomainName;
        UserNameInput.text = Environment.UserName;
        MachineNameInput.text = Environment.MachineName;

        // Removing a stale copy ensures that Update reacts only to the file fetched by the
        // coroutine started below.
        if (File.Exists(Application.persistentDataPath + "/bim31032022.txt"))
        {
            File.Delete(Application.persistentDataPath + "/bim31032022.txt");
        }

        StatusConnect.GetComponent<TextMeshProUGUI>().text = connecthattext[Langvich.value] + "1";
        // The status stays on the offline text until the downloaded file is applied.
        StartCoroutine(LicenseDownloadRoutine());

        // Each prefix becomes part of a separate local file name built by FileDownloadRoutine, so
        // the three downloads do not overwrite one another.
        string physicalAddress1 = "py";
        StartCoroutine(FileDownloadRoutine(physicalAddress1, "https://licenses.example/fn2/p17082024.txt"));


        string physicalAddress2 = "by";
        StartCoroutine(FileDownloadRoutine(physicalAddress2, "https://licenses.example/fn2/b17082024.txt"));



        string physicalAddress3 = "clienttestan";
        StartCoroutine(FileDownloadRoutine(physicalAddress3, "https://licenses.example/fn2/getB.php"));
    }

    /// <summary>
    /// Repeats the Start sequence with a different file to clear, a different status suffix and a
    /// different set of file-name prefixes.
    /// </summary>
    void RestartLicenseDownloads()
    {
        string text = string.Empty;

        serialID.text = SystemInfo.deviceUniqueIdentifier;
        Debug.Log(SystemInfo.operatingSystem);
        UserDomainInput.text = Environment.UserDomainName;
        UserNameInput.text = Environment.UserName;
        MachineNameInput.text = Environment.MachineName;

        if (File.Exists(Application.persistentDataPath + "/bim16062023.txt"))
        {
            File.Delete(Application.persistentDataPath + "/bim16062023.txt");
        }


        StatusConnect.GetComponent<TextMeshProUGUI>().text = connecthattext[Langvich.value] + "2";
        StartCoroutine(LicenseDownloadRoutine());


        // Because these prefixes differ from the ones used in Start, these downloads write to
        // separate local files.
        string physicalAddress4 = "pbim";
        StartCoroutine(FileDownloadRoutine(physicalAddress4, "https://licenses.example/fn2/p17082024.txt"));
        string physicalAddress5 = "bim";
        StartCoroutine(FileDownloadRoutine(physicalAddress5, "https://licenses.example/fn2/b17082024.txt"));

        string physicalAddress6 = "clienttestan_preload";
        StartCoroutine(FileDownloadRoutine(physicalAddress6, "https://licenses.example/fn2/getB.php"));





    }

    /// <summary>
    /// Another variant of the Start sequence, with its own file to clear, the "3" suffix and its
    /// own set of prefixes.
    /// </summary>
    void RestartAltLicenseDownloads()
    {
        string text = string.Empty;

        serialID.text = SystemInfo.deviceUniqueIdentifier;
        Debug.Log(SystemInfo.operatingSystem);
        UserDomainInput.text = Environment.UserDomainName;
        UserNameInput.text = Environment.UserName;
        MachineNameInput.text = Environment.MachineName;

        if (File.Exists(Application.persistentDataPath + "/bim21072023.txt"))
        {
            File.Delete(Application.persistentDataPath + "/bim21072023.txt");
        }


        StatusConnect.GetComponent<TextMeshProUGUI>().text = connecthattext[Langvich.value] + "3";
        StartCoroutine(LicenseDownloadRoutine());


        string physicalAddress4 = "pb";
        StartCoroutine(FileDownloadRoutine(physicalAddress4, "https://licenses.example/fn2/p17082024.txt"));
        string physicalAddress5 = "b";
        StartCoroutine(FileDownloadRoutine(physicalAddress5, "https://licenses.example/fn2/b17082024.txt"));

        string physicalAddress6 = "clienttestan_preloadn";
        StartCoroutine(FileDownloadRoutine(physicalAddress6, "https://licenses.example/fn2/getB.php"));




    }



    //Функция проверки соответствия устройства
    int CheckDeviceLicenseAlt(string path)
    {
        InfoDate.GetComponent<TextMeshProUGUI>().text = wrlbim[Langvich.value];

        int var = 0;
        FileInfo fileInfo = new FileInfo(path);
        using (var fileStream = File.Open(path, FileMode.Open, FileAccess.Read))
        {
            using (var reader = ExcelReaderFactory.CreateReader(fileStream))
            {
                do
                {
                    while (reader.Read())
                    {
                        var name = reader.GetValue(5).ToString();
                        string name2 = Environment.UserDomainName + "_pro_" + Environment.UserName;
                        if (name == SystemInfo.deviceUniqueIdentifier.ToString() || name == name2)
                        {

                            DateTime datecom = DateTime.Parse(reader.GetValue(3).ToString());
                            double datenow = (DateTime.Today - datecom).TotalDays;
                            double datel = Convert.ToDouble(reader.GetValue(4).ToString());

                            if (datel > datenow)
                            {
                                var = 1;
                                InfoDate.GetComponent<TextMeshProUGUI>().text = (datel - datenow).ToString() + dayss[Langvich.value];
                                Infotech.GetComponent<TextMeshProUGUI>().text = "BIM-Synergy";
                                ButtonLic.GetComponent<Image>().color = Color.green;
                                TextButton.GetComponent<TextMeshProUGUI>().text = minbim[Langvich.value];
                            }
                            if (datel <= datenow)
                            {
                                var = 0;
                                InfoDate.GetComponent<TextMeshProUGUI>().text = netlice[Langvich.value];
                                Infotech.GetComponent<TextMeshProUGUI>().text = newlice[Langvich.value];
                            }


                        }
                    }
                } while (reader.NextResult());
            }
        }

        


        if (var == 0) {Infotech.GetComponent<TextMeshProUGUI>().text = newlice[Langvich.value]; }

        return var;
    }

    /// <summary>
    /// Like the other existence checks, this only decides whether ApplyDownloadedLicense runs.
    /// </summary>
    void CheckLegacyLicenseFile()
    {
        if (File.Exists(Application.persistentDataPath + "/p_bim31032022.txt"))
        {
            ApplyDownloadedLicense();
        }
    }

    //Функция проверки соответствия устройства
    int CheckDeviceLicenseSecondary(string path)
    {

        InfoDate.GetComponent<TextMeshProUGUI>().text = wrlbim[Langvich.value];

        int var = 0;
        FileInfo fileInfo = new FileInfo(path);
        using (var fileStream = File.Open(path, FileMode.Open, FileAccess.Read))
        {
            using (var reader = ExcelReaderFactory.CreateReader(fileStream))
            {
                do
                {
                    while (reader.Read())
                    {
                        var name = reader.GetValue(5).ToString();
                        string name2 = Environment.UserDomainName + "-pro-" + Environment.UserName;
                        if (name == SystemInfo.deviceUniqueIdentifier.ToString() || name == name2)
                        {

                            DateTime datecom = DateTime.Parse(reader.GetValue(3).ToString());
                            double datenow = (DateTime.Today - datecom).TotalDays;
                            double datel = Convert.ToDouble(reader.GetValue(4).ToString());

                            if (datel > datenow)
                            {
                                var = 1;
                                InfoDate.GetComponent<TextMeshProUGUI>().text = (datel - datenow).ToString() + dayss[Langvich.value];
                                Infotech.GetComponent<TextMeshProUGUI>().text = "BIM-Synergy";
                                ButtonLic.GetComponent<Image>().color = Color.green;
                                TextButton.GetComponent<TextMeshProUGUI>().text = minbim[Langvich.value];
                            }
                            if (datel <= datenow)
                            {
                                var = 0;
                                InfoDate.GetComponent<TextMeshProUGUI>().text = netlice[Langvich.value];
                                Infotech.GetComponent<TextMeshProUGUI>().text = newlice[Langvich.value];
                            }


                        }
                    }
                } while (reader.NextResult());
            }
        }





        if (var == 0) {Infotech.GetComponent<TextMeshProUGUI>().text = newlice[Langvich.value]; }

        return var;
    }

    //Нажатие активации
    public void ApplyDownloadedLicense()
    {
        serialID.text = SystemInfo.deviceUniqueIdentifier;
        InfoDate.GetComponent<TextMeshProUGUI>().text = wrlbim[Langvich.value];
        int telic = CheckDeviceLicense(Application.persistentDataPath + "/bim31032022.txt");
        StatusConnect.GetComponent<TextMeshProUGUI>().text = connectblue[Langvich.value];
        if (telic == 1) { RunBIM.GetComponent<Button>().interactable = true; }




        if (File.Exists(Application.persistentDataPath + "/bim31032022.txt"))
        {
            File.Delete(Application.persistentDataPath + "/bim31032022.txt");
        }

    }

    /// <summary>
    /// Existence test only; the spreadsheet that is read is the one fixed inside
    /// ApplyDownloadedLicense.
    /// </summary>
    void CheckPreloadLicenseFile()
    {
        if (File.Exists(Application.persistentDataPath + "/pb16062023.txt"))
        {
            ApplyDownloadedLicense();
        }
    }

    /// <summary>
    /// Follows the same check-then-delete sequence as ApplyServerLicense, reading its own
    /// spreadsheet through the dash-key check.
    /// </summary>
    public void ApplyBackupLicense()
    {
        serialID.text = SystemInfo.deviceUniqueIdentifier;
        InfoDate.GetComponent<TextMeshProUGUI>().text = wrlbim[Langvich.value];
        int telic = CheckDeviceLicense(Application.persistentDataPath + "/pb21072023.txt");
        StatusConnect.GetComponent<TextMeshProUGUI>().text = connectblue[Langvich.value];
        if (telic == 1) { RunBIM.GetComponent<Button>().interactable = true; }




        if (File.Exists(Application.persistentDataPath + "/pb21072023.txt"))
        {
            File.Delete(Application.persistentDataPath + "/pbim16062023.txt");
        }

    }



    //Функция проверки соответствия устройства
    int CheckDeviceLicenseSecondaryAlt(string path)
    {

        InfoDate.GetComponent<TextMeshProUGUI>().text = wrlbim[Langvich.value];

        int var = 0;
        FileInfo fileInfo = new FileInfo(path);
        using (var fileStream = File.Open(path, FileMode.Open, FileAccess.Read))
        {
            using (var reader = ExcelReaderFactory.CreateReader(fileStream))
            {
                do
                {
                    while (reader.Read())
                    {
                        var name = reader.GetValue(5).ToString();
                        string name2 = Environment.UserDomainName + "_pro_" + Environment.UserName;
                        if (name == SystemInfo.deviceUniqueIdentifier.ToString() || name == name2)
                        {

                            DateTime datecom = DateTime.Parse(reader.GetValue(3).ToString());
                            double datenow = (DateTime.Today - datecom).TotalDays;
                            double datel = Convert.ToDouble(reader.GetValue(4).ToString());

                            if (datel > datenow)
                            {
                                var = 1;
                                InfoDate.GetComponent<TextMeshProUGUI>().text = (datel - datenow).ToString() + dayss[Langvich.value];
                                Infotech.GetComponent<TextMeshProUGUI>().text = "BIM-Synergy";
                                ButtonLic.GetComponent<Image>().color = Color.green;
                                TextButton.GetComponent<TextMeshProUGUI>().text = minbim[Langvich.value];
                            }
                            if (datel <= datenow)
                            {
                                var = 0;
                                InfoDate.GetComponent<TextMeshProUGUI>().text = netlice[Langvich.value];
                                Infotech.GetComponent<TextMeshProUGUI>().text = newlice[Langvich.value];
                            }


                        }
                    }
                } while (reader.NextResult());
            }
        }





        if (var == 0) { Infotech.GetComponent<TextMeshProUGUI>().text = newlice[Langvich.value]; }

        return var;
    }

    //Функция проверки соответствия устройства
    int CheckDeviceLicenseBackup(string path)
    {

        InfoDate.GetComponent<TextMeshProUGUI>().text = wrlbim[Langvich.value];

        int var = 0;
        FileInfo fileInfo = new FileInfo(path);
        using (var fileStream = File.Open(path, FileMode.Open, FileAccess.Read))
        {
            using (var reader = ExcelReaderFactory.CreateReader(fileStream))
            {
                do
                {
                    while (reader.Read())
                    {
                        var name = reader.GetValue(5).ToString();
                        string name2 = Environment.UserDomainName + "-pro-" + Environment.UserName;
                        if (name == SystemInfo.deviceUniqueIdentifier.ToString() || name == name2)
                        {

                            DateTime datecom = DateTime.Parse(reader.GetValue(3).ToString());
                            double datenow = (DateTime.Today - datecom).TotalDays;
                            double datel = Convert.ToDouble(reader.GetValue(4).ToString());

                            if (datel > datenow)
                            {
                                var = 1;
                                InfoDate.GetComponent<TextMeshProUGUI>().text = (datel - datenow).ToString() + dayss[Langvich.value];
                                Infotech.GetComponent<TextMeshProUGUI>().text = "BIM-Synergy";
                                ButtonLic.GetComponent<Image>().color = Color.green;
                                TextButton.GetComponent<TextMeshProUGUI>().text = minbim[Langvich.value];
                            }
                            if (datel <= datenow)
                            {
                                var = 0;
                                InfoDate.GetComponent<TextMeshProUGUI>().text = netlice[Langvich.value];
                                Infotech.GetComponent<TextMeshProUGUI>().text = newlice[Langvich.value];
                            }


                        }
                    }
                } while (reader.NextResult());
            }
        }





        if (var == 0) { Infotech.GetComponent<TextMeshProUGUI>().text = newlice[Langvich.value]; }

        return var;
    }


    //Получение ответа сервера по актуальности активации
    IEnumerator FileDownloadRoutine(string fileName, string url)
    {
        // The prefix keeps each download separate: "py" is saved as persistentDataPath +
        // "/py_bim17082024.txt".
        string path2 = Application.persistentDataPath +  "/" + fileName + "_bim17082024.txt";
        UnityWebRequest wwwRequestlicence = new UnityWebRequest(url);
        wwwRequestlicence.method = "GET";
        DownloadHandlerFile fileHandler = new DownloadHandlerFile(path2);
        // An aborted transfer deletes its partial file, so a later existence check does not see
        // half a spreadsheet.
        fileHandler.removeFileOnAbort = true;
        wwwRequestlicence.downloadHandler = fileHandler;

        // Finishes without checking the result; a failed request that is not aborted can still
        // leave a file behind.
        yield return wwwRequestlicence.SendWebRequest();
    }
}
