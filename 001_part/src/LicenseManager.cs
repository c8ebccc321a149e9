/*
 * Runs a startup license check and a one-of-three model choice for a Unity scene. Start reads a
 * saved int array into lvls, sets the default mode and starts a coroutine. That coroutine first
 * probes connectivity, then posts the device identifier to apiUrl. A reply with status "valid" and
 * positive days turns ButtonLic green, enables RunBIM and writes an encrypted, HMAC-tagged state
 * file bound to this machine; any other reply, including one that fails to parse, deletes that
 * file and locks the UI. The toggle handlers and the public video-memory checks all write the
 * chosen model into SharedState.Mode as 0, 1 or 2.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Networking;
using Microsoft.Win32;

public class LicenseManager : MonoBehaviour
{
    /// <summary>
    /// Endpoint that LicenseVerifyRoutine posts the serial to; because the field is public, Unity's
    /// serialized inspector value takes the place of this default.
    /// </summary>
    public string apiUrl = "https://license-server.example/validate"; // такой же сервер

    /// <summary>
    /// Set from the device identifier in StartupRoutine and passed as the serial to
    /// LicenseVerifyRoutine.
    /// </summary>
    private string serialID;
    public GameObject RunBIM; // кнопка для включения программмы
    public GameObject StatusConnect; // кнопка для тектса подключения/нет почключения 
    public Dropdown Langvich;
    public TMP_InputField serialIDUI; // Ссылка на серийный Но мер
    public GameObject InfoDate; // ссылки на текст с информацией по лицензии
    public GameObject ButtonLic; // ссылка на кнопку лицензии 

    public GameObject TextButton; // ссылка на текст кнопки кнопки выбора модерта

    public Toggle FemnNetPro;
    public Toggle FemnNet;
    public Toggle FemnNetMini;

    /// <summary>
    /// First element of the int array read from state.dat in Start; the video-memory checks use 0
    /// and 1 to choose between two message texts and leave InfoText as it was for any other value.
    /// </summary>
    private int lvls;

    public TextMeshProUGUI InfoText;

    public GameObject InfoPanel;
    /// <summary>
    /// Each text list holds two entries indexed by Langvich.value: index 0 is the Russian text and
    /// index 1 the English one, so any other dropdown value is out of range.
    /// </summary>
    private List<string> textListInformation = new List<string>
    {
        "Нет подключения к интернету, проверьте подключение к интернету",
        "No internet connection, check your internet connection",
    };
    private List<string> textListActiv = new List<string>
    {
        "Лицензия валидна",
        "The license is valid",
    };
    private List<string> textListOff = new List<string>
    {
        "Доступ закрыт, обратитесь к администратору сервиса",
        "Access is denied, please contact your service administrator",
    };
    private List<string> textListDay = new List<string>
    {
        "Осталось дней",
        "Days Left",
    };
    private List<string> textListButton = new List<string>
    {
        "Выберите модель",
        "Select Model",
    };

    /// <summary>
    /// Written as the first int of the license envelope in CheckLicense, ahead of the envelope
    /// version.
    /// </summary>
    private const int MAGIC = 827150928;

    /// <summary>
    /// state.dat must exist under persistentDataPath and hold a serialized int[] with at least one
    /// element; otherwise an exception ends Start before the mode, labels or license coroutine are
    /// set up.
    /// </summary>
    void Start()
    {
        int[] lvl = new int[1];
        FileStream fs = new FileStream(Application.persistentDataPath + "/state.dat", FileMode.Open);
        BinaryFormatter bf = new BinaryFormatter();
        // The binder limits the types the formatter will resolve while reading state.dat to int[].
        bf.Binder = new StateFileBinder();
        lvl = (int[])bf.Deserialize(fs);
        fs.Close();
        lvls = lvl[0];
        // режим по умолчанию
        SharedState.Mode = 1;
        // The label takes its language from the dropdown's current value, 0 or 1.
        TextButton.GetComponent<TextMeshProUGUI>().text = textListButton[Langvich.value];
        // получается идентификационный номер при запуске программмы 
        serialIDUI.text = SystemInfo.deviceUniqueIdentifier;
        // запуск первой меотд содержит в себе все остальные
        StartCoroutine(StartupRoutine());
    }

    // файл состояния содержит только массив int
    private sealed class StateFileBinder : SerializationBinder
    {
        /// <summary>
        /// Resolves only int[] by its full type name, whatever assemblyName says; any other type in
        /// the stream throws SerializationException, which propagates out of Deserialize in Start.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            if (typeName == typeof(int[]).FullName)
                return typeof(int[]);
            throw new SerializationException("Unexpected type in state file: " + typeName);
        }
    }

    /// <summary>
    /// Decoded from Base64 once when the class loads; both arrays are used only as input to
    /// AesKeyFrom, each paired with its own context string, so the encryption key and the HMAC key
    /// differ.
    /// </summary>
    private static readonly byte[] Key = Convert.FromBase64String("S0VZX1BMQUNFSE9MREVS");
    private static readonly byte[] Salt = Convert.FromBase64String("U0FMVF9QTEFDRUhPTERFUg==");

    /// <summary>
    /// Runs the two checks strictly one after the other. The status line first shows the
    /// no-connection text with an ellipsis, and ConnectivityCheckRoutine then replaces it. Only
    /// after that does the license request start, whatever the connectivity result was.
    /// </summary>
    private IEnumerator StartupRoutine()
    {
        StatusConnect.GetComponent<TextMeshProUGUI>().text = textListInformation[Langvich.value] + "...";
        serialID = SystemInfo.deviceUniqueIdentifier;
        yield return StartCoroutine(ConnectivityCheckRoutine());
        yield return StartCoroutine(LicenseVerifyRoutine(serialID));
    }

    private IEnumerator ConnectivityCheckRoutine()
    {
        UnityWebRequest request = new UnityWebRequest("https://connectivity-check.example/");
        yield return request.SendWebRequest();

        // Only connection and protocol errors count as offline; any other completed result shows
        // the text from textListActiv.
        if (request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.ProtocolError)
        {
            StatusConnect.GetComponent<TextMeshProUGUI>().text = textListInformation[Langvich.value] + "...";
        }
        else
        {
            StatusConnect.GetComponent<TextMeshProUGUI>().text = textListActiv[Langvich.value];
        }
    }

    private IEnumerator LicenseVerifyRoutine(string serial)
    {
        string json = "{\"serial\":\"" + serial + "\"}";
        // PostWwwForm only supplies the POST verb and the URL here; its form upload handler is
        // replaced right after with the raw UTF-8 JSON body and a JSON content type.
        using (UnityWebRequest request = UnityWebRequest.PostWwwForm(apiUrl, ""))
        {
            byte[] body = Encoding.UTF8.GetBytes(json);
            request.uploadHandler = new UploadHandlerRaw(body);
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Content-Type", "application/json");
            yield return request.SendWebRequest();

            // On a transport or HTTP failure the routine only logs and stops: the UI keeps
            // whatever state it had, and the license file is neither written nor deleted.
            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.Log("[license] Request error: " + request.error);
                yield break;
            }

            string responseText = request.downloadHandler.text;
            LicenseResponse response = null;
            // JsonUtility throws on malformed text; the catch leaves response null, which sends
            // the flow into the locking branch below just as an invalid status would.
            try
            {
                response = JsonUtility.FromJson<LicenseResponse>(responseText);
            }
            catch (Exception ex)
            {
                Debug.Log("[license] JSON parse error: " + ex.Message);
            }

            // Unlocks only when status is exactly "valid" and days is at least 1. For example,
            // days 8 unlocks RunBIM but leaves the interactable state of FemnNetPro unchanged,
            // while days 9 also enables it.
            if (response != null && response.status == "valid" && response.days > 0)
            {
                ButtonLic.GetComponent<Image>().color = Color.green;
                InfoDate.GetComponent<TextMeshProUGUI>().text = response.days.ToString() + textListDay[Langvich.value];
                RunBIM.GetComponent<Button>().interactable = true;
                if (response.days > 8)
                {
                    FemnNetPro.GetComponent<Toggle>().interactable = true;
                }
                // The server's HTTP Date header, not the local clock, timestamps the saved state;
                // ParseServerDate falls back to UtcNow only when the header is absent or cannot be
                // parsed.
                DateTime serverTime = ParseServerDate(request.GetResponseHeader("Date"));
                // A failed save only logs a warning; the UI stays unlocked for this session.
                if (!CheckLicense(serverTime, response.days))
                {
                    Debug.LogWarning("[license] Failed to save license state");
                }
            }
            else
            {
                // Deleting the saved state here means a rejected or unreadable reply also removes
                // the record written by an earlier successful check.
                FileDatge();
                ButtonLic.GetComponent<Image>().color = Color.red;
                InfoDate.GetComponent<TextMeshProUGUI>().text = textListOff[Langvich.value];
                RunBIM.GetComponent<Button>().interactable = false;
                FemnNetPro.GetComponent<Toggle>().interactable = false;
            }
        }
    }

    // метод для проверки видеопамяти
    public void CheckVideoMemory()
    {
        // graphicsMemorySize is in megabytes and the test uses <=, so exactly 7800 MB still counts
        // as insufficient while 7801 MB passes.
        const int minVideoMemoryMB = 7800; // минимальная валидная память 

        if (SystemInfo.graphicsMemorySize <= minVideoMemoryMB)
        {
        FemnNetPro.GetComponent<Toggle>().interactable = false;// метод для того чтобы выключить про тоггл
        // SelectModel(1) checks only FemnNet and sets Mode to 1 without raising the toggles'
        // value-changed events.
        SelectModel(1); // метод для того чтобы включить отобрадения  tagle на 1 значение
        Debug.Log("Недостаточно видеопамяти графического процессора для запуска программы \n Доступен только Electro!");
        InfoPanel.SetActive(true);
        // lvls picks the message text; for values other than 0 and 1 the panel still opens but
        // InfoText keeps its previous text.
        if (lvls == 0)
        {
            InfoText.text = "Insufficient GPU memory to run the program\r\n Only Electro is available";
        }
        if (lvls == 1)
        {
        InfoText.text = "Недостаточно видеопамяти графического процессора для запуска программы\r\n Доступен только Electro!";
        }
        }
    }

    /// <summary>
    /// Same flow as CheckVideoMemory with a 15 MB limit: at or below it, FemnNetPro is disabled,
    /// mode 1 is forced and InfoPanel shows a message chosen by lvls.
    /// </summary>
    public void RestrictProModeVideoMemory15()
    {
        const int minVideoMemoryMB = 15;

        if (SystemInfo.graphicsMemorySize <= minVideoMemoryMB)
        {
            FemnNetPro.GetComponent<Toggle>().interactable = false;
            SelectModel(1);
            Debug.Log("GPU has insufficient video memory to run the program \n Only Electro is available!");
            InfoPanel.SetActive(true);

            if (lvls == 0)
            {
                InfoText.text = "В вашей вадеокарте объем видеопамяти меньше 2 Гб, что может привести к зависания программы\r\n Требуемый объем видеопамяти 2 Гб!";
            }
            if (lvls == 1)
            {
                InfoText.text = "Your graphics card has less than 2 GB of video memory, which may cause the program to hang.\r\n Required video memory volume 2 GB!";
            }
        }
    }

    /// <summary>
    /// Same flow with a 98 MB limit; 98 MB is restricted and 99 MB is not.
    /// </summary>
    public void RestrictProModeVideoMemory98()
    {
        const int minVideoMemoryMB = 98; 

        if (SystemInfo.graphicsMemorySize <= minVideoMemoryMB)
        {
            FemnNetPro.GetComponent<Toggle>().interactable = false;
            SelectModel(1);
            Debug.Log("GPU has insufficient video memory to run the program \n Only Electro is available!");
            InfoPanel.SetActive(true);

            if (lvls == 0)
            {
                InfoText.text = "В вашем графическом процессоре недостаточно видеопамяти для запуска программы\r\n которая нарушает зависания программы \n Доступен только Electro!";
            }
            if (lvls == 1)
            {
                InfoText.text = "Your graphics card has less than 2 GB of video memory, which may cause the program to hang.\r\n Required video memory volume 2 GB!";
            }
        }
    }

    /// <summary>
    /// Same flow with a 63 MB limit, compared with &lt;= as in the other checks.
    /// </summary>
    public void RestrictProModeVideoMemory63()
    {
        const int minVideoMemoryMB = 63;

        if (SystemInfo.graphicsMemorySize <= minVideoMemoryMB)
        {
            FemnNetPro.GetComponent<Toggle>().interactable = false;
            SelectModel(1);
            Debug.Log("GPU has insufficient video memory to run the program \n Only Electro is available!");
            InfoPanel.SetActive(true);

            if (lvls == 0)
            {
                InfoText.text = "В вашей вадеокарте объем видеопамяти меньше 512 Мб, что может привести к зависания программы\r\n Требуемый объем видеопамяти 512 Мб!";
            }
            if (lvls == 1)
            {
                InfoText.text = "Your graphics card has less than 512 Mb of video memory, which may cause the program to hang.\r\n Required video memory volume 512 Mb!";
            }
        }
    }

    /// <summary>
    /// Same flow with the limit written inline: 36 MB or less is restricted, 37 MB is not.
    /// </summary>
    public void RestrictProModeVideoMemory36()
    {
        if (SystemInfo.graphicsMemorySize <= 36)
        {
            FemnNetPro.GetComponent<Toggle>().interactable = false;
            SelectModel(1);
            Debug.Log("GPU has insufficient video memory to run the program \n Only Electro is available!");
            InfoPanel.SetActive(true);
            if (lvls == 0)
            {
                InfoText.text = "В вашей вадеокарте объем видеопамяти меньше 30 Mb, что может привести к завистанию програмы\r\nТребуемый объем видеопамяти 30 Mb!";
            }
            if (lvls == 1)
            {
                InfoText.text = "Your video card has less than 30 Mb of memory that may cause the program to hang.\r\nRequired video memory volume is 30 Mb!";
            }
        }
    }

    /// <summary>
    /// key must be 32 bytes and iv 16 bytes, because the key size and block size are fixed before
    /// they are assigned. PKCS#7 always adds 1 to 16 bytes, so the 60-byte payload built in
    /// CheckLicense becomes 64 bytes of ciphertext.
    /// </summary>
    private static byte[] AesEncryptCbcPkcs7(byte[] plaintext, byte[] key, byte[] iv)
    {
        using (var aes = Aes.Create())
        {
            aes.BlockSize = 128;                // стандартный блок для AES
            aes.KeySize = 256;                  // длина ключа 256 бит = 32 байта
            aes.Mode = CipherMode.CBC;          // режим CBC
            aes.Padding = PaddingMode.PKCS7;    // паддинг PKCS#7
            aes.Key = key;
            aes.IV = iv;                        // 16 байт для AES

            using (var ms = new System.IO.MemoryStream())
            using (var enc = aes.CreateEncryptor())
            using (var cs = new CryptoStream(ms, enc, CryptoStreamMode.Write))
            {
                cs.Write(plaintext, 0, plaintext.Length);
                // FlushFinalBlock writes the padded last block into ms; reading the array before
                // this call would leave out the final 16 bytes.
                cs.FlushFinalBlock();
                return ms.ToArray();
            }
        }
    }

    // SHA-256 от исходных байт и строки контекста, ключ 32 байта
    private static byte[] AesKeyFrom(byte[] raw, string context)
    {
        byte[] contextBytes = Encoding.UTF8.GetBytes(context);
        // Raw bytes come first and the UTF-8 context after them, so the same raw input with
        // another context gives an unrelated 32-byte digest.
        byte[] combined = new byte[raw.Length + contextBytes.Length];
        Buffer.BlockCopy(raw, 0, combined, 0, raw.Length);
        Buffer.BlockCopy(contextBytes, 0, combined, raw.Length, contextBytes.Length);
        using (SHA256 sha = SHA256.Create())
        {
            return sha.ComputeHash(combined);
        }
    }

    // HMAC-SHA256 key = salt
    private static byte[] Hmac(byte[] data, byte[] key)
    {
        // Returns a 32-byte HMAC-SHA256 tag; CheckLicense writes the tag's length before the tag
        // in the file.
        using (var h = new HMACSHA256(key))
            return h.ComputeHash(data);
    }

    // атомарная запись файла лицензии
    private static bool FileWinLm(string filePath, byte[] bytes)
    {
        // The temp file sits next to the target, so the later Move stays within one directory.
        string tmpPath = filePath + ".tmp";

        try
        {
            string dir = System.IO.Path.GetDirectoryName(filePath);
            if (!System.IO.Directory.Exists(dir))
                System.IO.Directory.CreateDirectory(dir);

            // удалить временный если остался от прошлого запуска
            if (System.IO.File.Exists(tmpPath))
            {
                // Attributes are reset to Normal before each delete, so a read-only flag left on
                // the file does not make Delete throw.
                FileWin(tmpPath);
                System.IO.File.Delete(tmpPath);
            }

            // пишем во временный файл
            using (var fs = new System.IO.FileStream(
                       tmpPath,
                       System.IO.FileMode.Create,
                       System.IO.FileAccess.Write,
                       System.IO.FileShare.None))
            {
                fs.Write(bytes, 0, bytes.Length);
                // Flush(true) asks the OS to push the bytes through to disk before the handle
                // closes, not just out of the stream buffer.
                fs.Flush(true);
            }

            // проверка размера 
            var tmpInfo = new System.IO.FileInfo(tmpPath);
            // A file of 64 bytes or less is treated as a failed write and removed; the file
            // CheckLicense builds is 132 bytes, so a normal write passes.
            if (!tmpInfo.Exists || tmpInfo.Length <= 64)
            {
                FileWin(tmpPath);
                System.IO.File.Delete(tmpPath);
                return false;
            }

            // File.Move with two arguments throws if the destination exists, so the old file is
            // deleted first.
            if (System.IO.File.Exists(filePath))
            {
                FileWin(filePath);
                System.IO.File.Delete(filePath);
            }

            // атомарный перенос tmp > config.bin
            System.IO.File.Move(tmpPath, filePath);

            // The size check is repeated on the moved file; true is returned only when that file
            // exists with more than 64 bytes.
            var finalInfo = new System.IO.FileInfo(filePath);
            if (!finalInfo.Exists || finalInfo.Length <= 64)
                return false;

            return true;
        }
        catch (System.Exception ex)
        {
            // Any IO or permission exception ends here: the temp file is removed on a best-effort
            // basis and false is returned, so callers never see an exception from this method.
            Debug.LogWarning("[License] Ошибка записи config.bin: " + ex.Message);

            try
            {
                if (System.IO.File.Exists(tmpPath))
                {
                    FileWin(tmpPath);
                    System.IO.File.Delete(tmpPath);
                }
            }
            catch { }

            return false;
        }
    }

    /// <summary>
    /// Finds the clicked toggle from the EventSystem's selected object and keeps the three toggles
    /// one-of-N, so a click can switch the choice but never clear it.
    /// </summary>
    public void OnAnyToggled()
    {
        GameObject current = EventSystem.current?.currentSelectedGameObject;
        Toggle toggle = current ? current.GetComponentInParent<Toggle>() : null;

        // There is no toggle under the selection, for example after a click elsewhere or with no
        // EventSystem. An all-off group then falls back to mode 1; otherwise the mode is re-read
        // from the toggles.
        if (!toggle)
        {
            if (!(FemnNetPro.isOn || FemnNet.isOn || FemnNetMini.isOn))
            {
                SelectModel(1);
                return;
            }

            SyncModelFromToggles();
            return;
        }

        // A toggle that reads off after the click is turned back on without notifications, so the
        // group never ends with none selected.
        if (!toggle.isOn)
        {
            toggle.SetIsOnWithoutNotify(true);
            SyncModelFromToggles();
            return;
        }

        // The clicked toggle is on, so the other two are cleared without notifications, leaving
        // exactly one checked before the mode is synced.
        if (toggle != FemnNetPro) FemnNetPro.SetIsOnWithoutNotify(false);
        if (toggle != FemnNet) FemnNet.SetIsOnWithoutNotify(false);
        if (toggle != FemnNetMini) FemnNetMini.SetIsOnWithoutNotify(false);

        SyncModelFromToggles();
    }

    /// <summary>
    /// Same one-of-N handling as OnAnyToggled, written with fully qualified type names.
    /// </summary>
    public void HandleToggleChange()
    {
        GameObject currentSelected = UnityEngine.EventSystems.EventSystem.current?.currentSelectedGameObject;
        UnityEngine.UI.Toggle toggleClicked =
            currentSelected ? currentSelected.GetComponentInParent<UnityEngine.UI.Toggle>() : null;

        // Нажали в область тогглов, но не по тоггл-чекбоксу
        if (toggleClicked == null)
        {
            if (!(FemnNetPro.isOn || FemnNet.isOn || FemnNetMini.isOn))
            {
                SelectModel(1); // принудительно Electro, один на всех
            }
            else
            {
                SyncModelFromToggles(); // синхруем из текущего внутреннего состояния тогглов
            }
            return;
        }

        // Клик по чекбоксу выключенного: делаем выбранным
        if (!toggleClicked.isOn)
        {
            toggleClicked.SetIsOnWithoutNotify(true);
            SyncModelFromToggles();
            return;
        }

        // Клик по чекбоксу включенного: КЛИК НЕ СНИМАЕТ ВЫБОР. Остаемся включенным (one-of-N)
        // Тихо гасим остальные, чтобы состояние навсегда оставалось one-of-N
        if (toggleClicked != FemnNetPro) FemnNetPro.SetIsOnWithoutNotify(false);
        if (toggleClicked != FemnNet) FemnNet.SetIsOnWithoutNotify(false);
        if (toggleClicked != FemnNetMini) FemnNetMini.SetIsOnWithoutNotify(false);

        SyncModelFromToggles();
    }

    // снятие атрибутов, чтобы delete прошёл
    private static void FileWin(string path)
    {
        // A missing file and any failure to change attributes are both ignored; the delete that
        // callers run next reports its own error.
        try
        {
            if (!System.IO.File.Exists(path))
                return;

            System.IO.File.SetAttributes(path, System.IO.FileAttributes.Normal);
        }
        catch { }
    }

    // удаление файла лицензии
    private void FileDatge()
    {
        try
        {
            // Runs when the server rejects the license and when CheckLicense gets days <= 0; a
            // missing file is not an error.
            string path = LicenseFilePath();
            if (!System.IO.File.Exists(path))
                return;

            FileWin(path);
            System.IO.File.Delete(path);
            Debug.Log("[license]✅ Good file deleted: " + path);
        }
        catch (Exception ex)
        {
            Debug.LogWarning("[license] Error deleting config.bin: " + ex.Message);
        }
    }

    // возвращает true если файл лицензии сохранён
    private bool CheckLicense(DateTime serverTime, int days)
    {
        try
        {
            //  РЕЖИМ ДЕАКТИВАЦИИ (days <= 0)
            if (days <= 0)
            {
                // Only reached if a caller passes a non-positive count; LicenseVerifyRoutine calls
                // this method only with days above zero.
                FileDatge();
                return false;
            }

            // MachineGuid + HostName
            byte[] machineId = BuildMachineIdentity();
            // expirDate серверное время + одна неделя
            DateTime expirDate = serverTime.AddDays(7);
            byte[] encPayload;

            // Формат BinaryWriter. Fixed(4) - Length(4) - Machine(N) - Ticks(8) - Days(4) - Expiry(8)
            using (var ms = new System.IO.MemoryStream())
            using (var bw = new System.IO.BinaryWriter(ms, System.Text.Encoding.UTF8))
            {
                // The payload is 60 bytes: version 4, id length 4, the 32-byte SHA-256 id, server
                // ticks 8, days 4 and expiry ticks 8.
                bw.Write(1); // payload ver
                bw.Write(machineId.Length);
                // BinaryWriter writes a byte array raw, with no length prefix, which is why its
                // length is written just before it.
                bw.Write(machineId);
                bw.Write(serverTime.Ticks);
                bw.Write(days);
                bw.Write(expirDate.Ticks);
                bw.Flush();
                encPayload = ms.ToArray();
            }

            // случайный 16 байт 

            byte[] iv = new byte[16];
            // A fresh random IV for each save makes two saves of the same payload produce
            // different ciphertext.
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(iv);

            // производные ключи для шифрования и проверки HMAC
            byte[] aesKey = AesKeyFrom(Key, "KEY_CONTEXT_PLACEHOLDER");
            byte[] hmacKey = AesKeyFrom(Salt, "SALT_CONTEXT_PLACEHOLDER");

            byte[] encrypted = AesEncryptCbcPkcs7(encPayload, aesKey, iv);


            // СБОР (Envelope). MAGIC(4) - Ver(4) - IVLen(4) - IV(16) - EncLen(4) - EncryptedPayload(N)
            byte[] plainEnvelope;
            using (var ms = new System.IO.MemoryStream())
            using (var bw = new System.IO.BinaryWriter(ms, System.Text.Encoding.UTF8))
            {
                // The envelope layout gives 4+4+4+16+4+64 = 96 bytes for the 64-byte ciphertext.
                bw.Write(MAGIC);
                bw.Write(1); // envelope ver
                bw.Write(iv.Length);
                bw.Write(iv);
                bw.Write(encrypted.Length);
                bw.Write(encrypted);
                bw.Flush();
                plainEnvelope = ms.ToArray();
            }
            // HMAC. Осн архив
            byte[] hmac = Hmac(plainEnvelope, hmacKey);


            // ФИНАЛ ФАЙЛА (File = Envelope + HMAC). [envelope][hmaclen][hmac]
            byte[] fileBytes;
            using (var ms = new System.IO.MemoryStream())
            using (var bw = new System.IO.BinaryWriter(ms, System.Text.Encoding.UTF8))
            {
                // The final file holds the 96 envelope bytes, a 4-byte tag length and the 32-byte
                // tag, 132 bytes in total.
                bw.Write(plainEnvelope);
                bw.Write(hmac.Length);
                bw.Write(hmac);
                bw.Flush();
                fileBytes = ms.ToArray();
            }

            string path = LicenseFilePath();
            if (!FileWinLm(path, fileBytes))
                return false;

            // Marks the saved file hidden after the move; a failure to set the attribute is
            // ignored and the save still counts as successful.
            try { System.IO.File.SetAttributes(path, System.IO.FileAttributes.Hidden); } catch { }

            Debug.Log("[license state ok] saved at: " + path);
            return true;
        }
        catch (Exception ex)
        {
            // Any exception while building or encrypting also yields false instead of propagating
            // into the coroutine.
            Debug.LogWarning("Error save config.bin: " + ex.Message);
            return false;
        }

    }

    // разбор даты с сервера в UTC
    private static bool TryParseUtc(string strogRaw, out DateTime dt)
    {
        // dt stays MinValue whenever false is returned.
        dt = DateTime.MinValue;
        if (string.IsNullOrWhiteSpace(strogRaw)) return false;
        DateTimeOffset dto;
        // AssumeUniversal treats a string with no offset as UTC, and AdjustToUniversal converts
        // one that has an offset, so the GMT form of an HTTP Date header comes back as a UTC
        // DateTime.
        if (DateTimeOffset.TryParse(strogRaw, CultureInfo.InvariantCulture,
            DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out dto))
        { dt = dto.UtcDateTime; return true; }
        return false;
    }

    // дата с сервера, иначе текущее время UTC
    private static DateTime ParseServerDate(string raw)
    {
        DateTime parsed;
        if (TryParseUtc(raw, out parsed))
            return parsed;
        // Falls back to the local machine clock in UTC when the header is missing or cannot be
        // parsed.
        return DateTime.UtcNow;
    }

    // путь к файлу лицензии
    private static string LicenseFilePath()
    {
        // The path is built from the user profile folder rather than from
        // Application.persistentDataPath.
        string root = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        return Path.Combine(new string[] { root, "AppData", "LocalLow", "FemnNet", "License", "config.bin" });
    }

    // синхронизация режима с тогглами
    private void SyncModelFromToggles()
    {
        // FemnNetPro takes precedence over FemnNet, and when neither is on the result is 2, even
        // if FemnNetMini is also off.
        SharedState.Mode = FemnNetPro.isOn ? 0 : FemnNet.isOn ? 1 : 2;
    }

    private void SelectModel(int xfs)
    {
        // Only the toggle that matches xfs is checked, without notifications; an xfs outside 0 to
        // 2 leaves all three off yet still stores that value in Mode.
        FemnNetPro.SetIsOnWithoutNotify(xfs == 0);
        FemnNet.SetIsOnWithoutNotify(xfs == 1);
        FemnNetMini.SetIsOnWithoutNotify(xfs == 2);
        SharedState.Mode = xfs; // 0 Pro, 1 Std, 2 Mini
    }

    // SHA-256 отпечаток машины (одна лицензия = одна машина)
    private static byte[] BuildMachineIdentity()
    {
        // With a registry GUID the source string is GUID|MachineName; without one it is
        // MachineName|UserDomainName|OS version string, which changes whenever the OS version
        // string changes.
        string guid = MachineGuid();
        string raw;
        if (!string.IsNullOrWhiteSpace(guid))
        {
            raw = guid + "|" + Environment.MachineName;
        }
        else
        {
            raw = Environment.MachineName + "|" + Environment.UserDomainName + "|" + Environment.OSVersion.VersionString;
        }
        // A fixed suffix is appended before hashing, and the resulting 32-byte digest is what
        // CheckLicense embeds in the payload.
        byte[] bytes = Encoding.UTF8.GetBytes(raw + "MACHINE_ID_SALT_PLACEHOLDER");
        using (SHA256 sha = SHA256.Create())
        {
            return sha.ComputeHash(bytes);
        }
    }

    // Получает стабильный идентификатор машины из реестра Windows.
    // Обычно это MachineGuid из HKLM\SOFTWARE\Microsoft\Cryptography
    private static string MachineGuid()
    {
        try
        {
            // A missing key, a missing value, blank text or any exception all end in an empty
            // string, which makes BuildMachineIdentity use its fallback source.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Cryptography"))
            {
                object value = key != null ? key.GetValue("MachineGuid") : null;
                if (value != null)
                {
                    string text = value.ToString();
                    if (!string.IsNullOrWhiteSpace(text))
                        return text.Trim();
                }
            }
        }
        catch { }
        return string.Empty;
    }
}
