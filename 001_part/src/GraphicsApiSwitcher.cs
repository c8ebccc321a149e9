using UnityEngine;
using UnityEngine.UI;     // если нужен
using UnityEngine.Rendering;    // обязательный using для UnityEngine.Rendering.GraphicsDeviceType
using TMPro;              // если text — TMP
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Debug = UnityEngine.Debug;

public class GraphicsApiSwitcher : MonoBehaviour
{
    [Tooltip("Показывать также активный -force-* аргумент (если есть)")]
    public bool showForcedArg = true;

    public TMP_Text currentApiText;           // текст с текущим API
    public TMP_Text infoText;                 // дополнительный текст/статус

    // -------------------------------
    // Запуск / нажатие кнопок
    // -------------------------------
    void Start()
    {
        UpdateApiDisplay();
    }

    public void OnClick_SwitchToDX11() => SwitchToD3DApi(GraphicsDeviceType.Direct3D11);
    public void OnClick_SwitchToDX12() => SwitchToD3DApi(GraphicsDeviceType.Direct3D12);

    public void OnClick_SwitchToVulkan() => SwitchToD3DApi(GraphicsDeviceType.Vulkan);

    /// <summary>
    /// With a null argument the restart only strips the existing -force-* switches, so the engine
    /// picks its default API.
    /// </summary>
    public void RestartGame() => RestartWithForcedArgument(null);

    // -------------------------------
    // Основная логика переключения
    // -------------------------------

    /// <summary>Переключение между D3D для одной стороны: может быть D11 ⇄ D12 или D3D12 ⇄ Vulkan</summary>
    private void SwitchToD3DApi(GraphicsDeviceType targetApi)
    {
        // In the Editor there is no built program to relaunch, so the switch stops here.
        if (Application.isEditor)
        {
            // В Editor мы не можем перезапустить билд — только показываем информацию/подсказку
            if (infoText != null) infoText.text = "В Editor нельзя переключать API — собери билд.";
            Debug.LogWarning("Переключение API в Editor не применяется. Собери билд или изменим режим InitImmediate=false в редакторе.");
            return;
        }

        GraphicsDeviceType current = SystemInfo.graphicsDeviceType;
        Debug.Log($"Current API: {current}, target: {targetApi}");

        // If the requested API is already active, no restart happens; only the display is
        // refreshed.
        if (current == targetApi)
        {
            if (infoText != null) infoText.text = "Уже используется выбранный API. Запускаю игру...";
            UpdateApiDisplay();
            return;
        }

        // сформируем имя аргумента
        string forcedArg = null;
        switch (targetApi)
        {
            case GraphicsDeviceType.Direct3D11: forcedArg = "-force-d3d11"; break;
            case GraphicsDeviceType.Direct3D12: forcedArg = "-force-d3d12"; break;
            case GraphicsDeviceType.Vulkan: forcedArg = "-force-vulkan"; break;
            // Any other API yields no switch, so the restart reuses the remaining options without
            // forcing an API.
            default: forcedArg = null; break;
        }

        RestartWithForcedArgument(forcedArg);
    }

    // -------------------------------
    // Перезапуск и запуск процесса
    // -------------------------------
    private void RestartWithForcedArgument(string forcedArg)
    {
        string exePath = FindExecutablePath();
        // A path that is null or no longer exists is reported on screen and no restart is
        // attempted.
        if (string.IsNullOrEmpty(exePath) || !File.Exists(exePath))
        {
            Debug.LogError($"[GameApiSwitcher] Не найден исполняемый файл для перезапуска. Путь: {exePath}");
            if (infoText != null) infoText.text = "Не найден билд (exe). Собери сначала.";
            return;
        }

        // Соберём аргументы, пропустив первый (имя exe), если он есть
        var tail = Environment.GetCommandLineArgs().Skip(1);

        // уберём потенциально конфликтующие -force-*
        var filtered = tail.Where(a =>
        {
            string al = a.ToLowerInvariant();
            // Every known -force-* switch is dropped before the new one is appended, so the
            // restarted process sees exactly one; matching is case-insensitive through
            // ToLowerInvariant.
            return !(al == "-force-d3d11" || al == "-force-d3d12" || al == "-force-vulkan" || al == "-force-glcore" || al == "-force-gles");
        });

        var args = filtered.ToList();
        // Whitespace or null means no forced API is added.
        if (!string.IsNullOrWhiteSpace(forcedArg))
            args.Add(forcedArg);

        string forwardedArgs = BuildQuotedArgs(args.ToArray());

        Debug.Log($"[GameApiSwitcher] Перезапуск: \"{exePath}\" args: {forwardedArgs}");
        try
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = exePath,
                Arguments = forwardedArgs,
                WorkingDirectory = Path.GetDirectoryName(exePath),
                UseShellExecute = true
            });

            // Quit runs only after Process.Start returned without throwing; if the launch fails
            // the current instance keeps running and shows the error instead.
            Application.Quit();
        }
        catch (Exception ex)
        {
            Debug.LogError($"[GameApiSwitcher] Ошибка при запуске процесса: {ex}");
            if (infoText != null) infoText.text = "Ошибка при перезапуске. Попробуйте вручную закрыть и запустить.";
        }
    }

    // -------------------------------
    // Поиск exe рядом с билдом (Windows target)
    // -------------------------------
    private static string FindExecutablePath()
    {
        try
        {
            // 1) Идеальный путь: первый аргумент командной строки часто указывает на exe (его хост и передаёт нам дочерним)
            var argv = Environment.GetCommandLineArgs();
            if (argv != null && argv.Length > 0 && !string.IsNullOrWhiteSpace(argv[0]))
            {
                string candidate = argv[0];
                // Если это полный путь или существует относительный, вернём
                try { candidate = Path.GetFullPath(candidate); } catch { /* ignore */ }
                // argv[0] is used only if it resolves to an existing file; otherwise the search
                // falls through to the data-folder approach below.
                if (File.Exists(candidate)) return candidate;
            }
        }
        catch
        {
        }

        try
        {
            // 2) Попытка через Application.dataPath
            // Обычно dataPath = "<app_root>/ <productName>_Data" или AppName_Data
            string dataPath = Application.dataPath;
            if (!string.IsNullOrWhiteSpace(dataPath))
            {
                // The program file sits in the parent of the data folder, so the search happens
                // one level above dataPath.
                var parent = Directory.GetParent(dataPath)?.FullName;
                if (!string.IsNullOrWhiteSpace(parent))
                {
                    // Сначала ищем по productName, т.к. Application.productName может совпадать с именем файла
                    string guessByProduct = Path.Combine(parent, Application.productName + ".exe");
                    if (File.Exists(guessByProduct)) return guessByProduct;

                    // Попробуем найти любой .exe в корне (вдруг productName отличается)
                    var foundExes = Directory.GetFiles(parent, "*.exe");
                    // With zero or several .exe files in the folder there is no way to pick one,
                    // so null is returned rather than a guess.
                    if (foundExes.Length == 1)
                    {
                        // Если в корне лишь один exe — вероятно это он
                        return foundExes[0];
                    }
                }
            }
        }
        catch
        {
        }

        // Не нашли
        return null;
    }

    // -------------------------------
    // Активный -force-* аргумент из командной строки
    // -------------------------------
    private static string GetForcedArgFromCommandLine()
    {
        try
        {
            // The first matching switch wins, so if several are present the leftmost one is shown.
            foreach (var a in Environment.GetCommandLineArgs())
            {
                string al = a.ToLowerInvariant();
                // -force-glcore and -force-gles are not recognised here, so with those the caption
                // shows no source.
                if (al == "-force-vulkan") return "Vulkan";
                if (al == "-force-d3d12") return "Direct3D12";
                if (al == "-force-d3d11") return "Direct3D11";
            }
        }
        catch
        {
        }
        return null;
    }

    // -------------------------------
    // Построение командной строки с кавычками при пробелах
    // -------------------------------
    private static string BuildQuotedArgs(string[] args)
    {
        var sb = new System.Text.StringBuilder();
        foreach (var a in args)
        {
            // Null or empty arguments are dropped entirely, so they never produce a stray "" or a
            // double space.
            if (string.IsNullOrEmpty(a)) continue;
            if (sb.Length > 0) sb.Append(' ');
            if (a.IndexOfAny(new[] { ' ', '\t', '"' }) >= 0)
            {
                // An argument holding a space, tab or quote is wrapped in quotes with inner quotes
                // escaped, so "C:\My Logs\a.txt" stays one argument after the restart.
                sb.Append('"').Append(a.Replace("\"", "\\\"")).Append('"');
            }
            else
            {
                sb.Append(a);
            }
        }
        return sb.ToString();
    }

    // -------------------------------
    // Обновление UI
    // -------------------------------
    public void UpdateApiDisplay()
    {
        GraphicsDeviceType currentApi = SystemInfo.graphicsDeviceType;

        // найдём можно ли увидеть форсирующий аргумент
        string forcedArg = null;
        // When showForcedArg is off, the caption shows the API alone.
        if (showForcedArg)
            forcedArg = GetForcedArgFromCommandLine();

        if (currentApiText != null)
        {
            // показываем текам API + если есть forced аргумент — подпись
            currentApiText.text = $"Текущий API: {currentApi}" +
                                  (string.IsNullOrEmpty(forcedArg) ? "" : $" (из запуска: {forcedArg})");
        }

        if (infoText != null)
        {
            infoText.text = "Выберите API для перезапуска игры.";
        }
    }
}
