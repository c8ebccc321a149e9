using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Скрипт для хранения одной иконки, которую нужно переключать.
/// Можно определить прямо в этом файле (как здесь), или вынести в отдельный .cs.
/// </summary>
[System.Serializable]
public class ThemedIcon
{
    public Image targetImage;   // На какой Image ставим спрайт
    public Sprite lightIcon;    // Спрайт для светлой темы
    public Sprite darkIcon;     // Спрайт для тёмной темы
}

/// <summary>
/// Компонент, который управляет переключением UI-иконок (Image.sprite)
/// в зависимости от выбора из Dropdown (Light / Dark / System).
/// Навешивается на объект с Dropdown (или любой другой).
/// </summary>
public class UIThemeSwitcher : MonoBehaviour
{
    /// <summary>
    /// Option order must be System, Light, Dark to match the indices handled in OnThemeChanged.
    /// </summary>
    public TMP_Dropdown themeDropdown;

    [SerializeField]
    private ThemedIcon[] icons;

    void Start()
    {
        // Подписываемся на событие onValueChanged
        if (themeDropdown != null)
        {
            themeDropdown.onValueChanged.RemoveListener(OnThemeChanged);  // На всякий случай убираем старую подписку
            themeDropdown.onValueChanged.AddListener(OnThemeChanged);

            // Принудительно вызываем метод, чтобы установить иконки в соответствии с текущим выбором
            OnThemeChanged(themeDropdown.value);
        }
    }

    /// <summary>
    /// Обработчик, который вызывается каждый раз, когда меняется пункт в Dropdown.
    /// </summary>
    /// <param name="index">Индекс выбранного пункта: 1 = Light, 2 = Dark, 0 = System</param>
    private void OnThemeChanged(int index)
    {
        // Only 1 and 2 change the sprites. Index 0 and any other index leave the current icons as
        // they are.
        switch (index)
        {
            case 1: // Light
                ApplyIconTheme(false);
                break;
            case 2: // Dark
                ApplyIconTheme(true);
                break;
            case 0: // System
                break;
        }
    }

    /// <summary>
    /// Применяем к каждой иконке нужный спрайт в зависимости от того, 
    /// тёмная тема или светлая.
    /// </summary>
    /// <param name="isDark">true = тёмная тема, false = светлая</param>
    private void ApplyIconTheme(bool isDark)
    {
        foreach (var icon in icons)
        {
            if (icon == null) continue;
            // Entries without a target are skipped. A missing sprite for the chosen theme sets the
            // image's sprite to null.
            if (icon.targetImage == null) continue;

            // Ставим спрайт
            icon.targetImage.sprite = isDark ? icon.darkIcon : icon.lightIcon;
        }
    }
}
