/*
 * Reads a saved language choice on start, then checks the current graphics device in three ways:
 * the graphics API, the GPU name and the video memory. Any check that fails shows InfoPanel with a
 * warning in Russian (0) or English (1). The GPU and memory checks also destroy RunButton. The API
 * check replaces InfoText while the later two append to it, so Start must call them in this order.
 * Several public methods only hide the panel again.
 */
using UnityEngine;
using UnityEngine.Rendering;
using TMPro;
using System.Text.RegularExpressions;

public class GraphicsCompatibilityCheck : MonoBehaviour
{
    /// <summary>
    /// SystemInfo.graphicsMemorySize is in megabytes, so a 4096 MB card passes and a 2048 MB card
    /// fails.
    /// </summary>
    private const int MinVideoMemoryMB = 3900; // Минимально необходимая видеопамять


    /// <summary>
    /// Language index: 0 selects Russian messages and 1 selects English; with any other value the
    /// checks leave InfoText unchanged.
    /// </summary>
    private int Translation;
    public TextMeshProUGUI InfoText;
    public GameObject InfoPanel;
    public GameObject RunButton;

    void CheckVideoMemory()
    {
        // Получаем объем видеопамяти в мегабайтах
        int videoMemoryMB = SystemInfo.graphicsMemorySize;


        // Сравнение объема видеопамяти
        if (videoMemoryMB < MinVideoMemoryMB)
        {
            Debug.LogWarning($"Объем видеопамяти {videoMemoryMB} МБ недостаточен. Минимальное требование - {MinVideoMemoryMB} МБ.");

            InfoPanel.SetActive(true);

            if (Translation == 0)
            {
                InfoText.text = InfoText.text + "\nВнимание! Данное устройство может не подойти, так как могут возникнуть трудности в запуске программы. Просьба проверить параметры вашей видеокарты.";
            }

            if (Translation == 1)
            {
                InfoText.text = InfoText.text + "\nDevice notification! This device may not be suitable, as problems with the launch may occur. Please check the parameters of your video card.";
            }

            // Because RunButton is destroyed rather than disabled, nothing in this class can bring
            // it back.
            Destroy(RunButton);
        }
        else
        {
            Debug.Log($"Объем видеопамяти {videoMemoryMB} МБ достаточен для работы приложения.");
        }

    }

    /// <summary>
    /// Behaves the same as CloseInfoPanel, DismissWarningPanel and ClosePanel; each one only
    /// deactivates InfoPanel.
    /// </summary>
    public void HideWarningPanel()
    {
        InfoPanel.SetActive(false);
    }

    void Start()
    {
        // Defaults to {0}, so when no saved file exists Translation becomes 0 and the messages are
        // Russian.
        int[] Info = new int[1];
        string translationPath = Application.persistentDataPath + @"\LaminateAcademy_Translation.dat";

        // FileMode.Open throws if the translation file does not exist, so it is read only when
        // present; otherwise Info keeps its default value.
        if (System.IO.File.Exists(translationPath))
        {
            System.IO.FileStream file = new System.IO.FileStream(translationPath, System.IO.FileMode.Open);
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            // The binder limits deserialization to an int array, and any other type in the file
            // throws.
            bf.Binder = new TranslationDataBinder();

            Info = (int[])bf.Deserialize(file);

            file.Close();
        }

        // Only the first element is used; an empty array in the file would make this index throw.
        Translation = Info[0];

        // Runs first because it overwrites InfoText, and the two checks after it append to that
        // text.
        PrintGraphicsAPI();

        CheckGraphicsDevice();

        CheckVideoMemory();

    }

    public void CloseInfoPanel()
    {
        InfoPanel.SetActive(false);
    }

    void CheckGraphicsDevice()
    {
        string GraphicsDeviceName = SystemInfo.graphicsDeviceName.ToLower();

        // && binds tighter than ||, so this matches any name containing "intel", or a name
        // containing both "amd" and "radeon"; "amd radeon rx 6600" matches, while "amd firepro"
        // does not.
        if (GraphicsDeviceName.Contains("intel") || GraphicsDeviceName.Contains("amd") && GraphicsDeviceName.Contains("radeon"))
        {
            Debug.LogWarning("Внимание! Обнаружена видеокарта, которая может работать с ошибками. Рекомендуется использовать видеокарту NVIDIA. Видеокарта: " + SystemInfo.graphicsDeviceName);

            InfoPanel.SetActive(true);

            if (Translation == 0)
            {
                InfoText.text = InfoText.text + "\nВнимание! Данное устройство может не подойти, так как могут возникнуть трудности в запуске программы. Просьба проверить параметры вашей видеокарты.";
            }

            if (Translation == 1)
            {
                InfoText.text = InfoText.text + "\nDevice notification! This device may not be suitable, as problems with the launch may occur. Please check the parameters of your video card.";
            }

            Destroy(RunButton);
        }
        else
        {
            Debug.Log("Видеокарта отлично подходит для запуска приложения: " + SystemInfo.graphicsDeviceName);
        }
    }

    public void DismissWarningPanel()
    {
        InfoPanel.SetActive(false);
    }

    public void ClosePanel()
    {
        InfoPanel.SetActive(false);
    }

    void PrintGraphicsAPI()
    {
        // Получение текущего API
        GraphicsDeviceType currentAPI = SystemInfo.graphicsDeviceType;

        // Проверка, используется ли Vulkan
        if (currentAPI != GraphicsDeviceType.Vulkan)
        {
            Debug.LogWarning("Текущий графический API - не DirectX!");
            // Unlike the other two checks, this one leaves RunButton in place.
            InfoPanel.SetActive(true);
            if (Translation == 0)
            {
                InfoText.text = "В используемом устройстве, наблюдаются проблемы с запуском из-за графического API, пожалуйста, проверьте свои графические настройки.";
            }
            if (Translation == 1)
            {
                InfoText.text = "In the device used, there are problems with the graphic API, please check your graphic settings.";
            }
        }
        else
        {
            // Получение версии графического API
            string directXVersion = SystemInfo.graphicsDeviceVersion;

            // Takes the first digits.digits run, so a version string containing "1.3.250" yields
            // "1.3".
            Match match = Regex.Match(directXVersion, @"(\d+\.\d+)");
            if (match.Success)
            {
                Debug.Log("Версия DirectX: " + match.Value);
            }
            else
            {
                Debug.Log("Версия DirectX не найдена." + directXVersion);
            }
        }
    }

    // Разрешает при чтении файла перевода только массив целых чисел
    private sealed class TranslationDataBinder : System.Runtime.Serialization.SerializationBinder
    {
        public override System.Type BindToType(string assemblyName, string typeName)
        {
            // typeof(int[]).FullName is "System.Int32[]", and the assembly name is ignored.
            if (typeName == typeof(int[]).FullName)
            {
                return typeof(int[]);
            }

            throw new System.Runtime.Serialization.SerializationException("Недопустимый тип данных в файле перевода: " + typeName);
        }
    }
}
