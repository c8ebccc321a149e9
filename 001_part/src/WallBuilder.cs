/*
 * Lets the user draw box walls with two mouse clicks on a horizontal plane at a chosen level, and
 * edit the thickness and height of selected walls. Each frame, Update first runs the drawing step
 * and then syncs the inputs with the selection. Drawing reads the level from HeightDropdown and
 * the thickness and height in millimetres from the inputs, then casts the cursor onto that plane.
 * The first click stores a point and a ghost preview follows the cursor; the second click creates
 * a cube plus a child whose name holds semicolon-separated metadata. The _clicks list and the
 * preview object are shared state, cleared on Enter/Escape, when the panel or toggle goes off, or
 * on disable.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

// WallScript for individual walls (concrete and architectural)
public class WallBuilder : MonoBehaviour
{
    // Групповые панели
    public GameObject WallPanel;
    public Toggle WallOnOff;
    public Toggle WallType;
    public TMP_InputField Hlevel;
    public TMP_InputField WidthInput, HeightInput, ExtraInput;

    public Material WallMat;
    public Material WallArchMat;
    
    // дополнительный материал для стадии создания стен
    public Material WallMatTime;
        
    public TMP_Dropdown HeightDropdown;
    public TMP_InputField DxInput, NxInput, DyInput, NyInput;
    public SelectionManager2 selectionManager;

    // последний выбранный одиночный объект + кол-во выбранных
    private GameObject lastSelectedGO;
    /// <summary>
    /// lastSelectedGO and lastSelectedCount let ShowEditWallButton refill the inputs only when the
    /// selection changes, so text the user is typing is not overwritten every frame.
    /// </summary>
    private int lastSelectedCount;

    // --- Интерактивный предпросмотр под курсором ---
    private Camera cam;                       // кешированная камера
    private GameObject preview;               // объект-призрак стены
    /// <summary>
    /// EditWall and ShowEditWallButton treat any object whose name starts with this value as an
    /// editable wall, and CreateStackPreview puts the type string at the start of each new wall's
    /// name.
    /// </summary>
    private static readonly string WALL_CONCRETE = AppText.LabelStrings.uk();
    private const string WALL_ARCHITEC = "WallArchitec";
    /// <summary>
    /// Holds at most one stored point, because the second click creates the wall and clears the
    /// list.
    /// </summary>
    readonly List<Vector3> _clicks = new List<Vector3>(); // точки клика
    
    // --- Utility Methods ---
    private bool TryParseFloatFlexible(string s, out float v)
    {
        // The current culture is tried first; if that fails, commas become dots and the invariant
        // culture is tried, so "2,5" yields 2.5 whichever decimal separator the system uses.
        if (float.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.CurrentCulture, out v)) return true;
        s = s.Trim().Replace(',', '.');
        return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v);
    }

    /// <summary>
    /// Lazily fills cam, falling back to any camera in the scene when none is tagged main.
    /// </summary>
    private void TryEnsureCamera()
    {
        if (cam != null) return;
        cam = Camera.main;
        if (cam == null)
        {
            cam = FindObjectOfType<Camera>();
        }
    }

    private void TryEnsurePreview()
    {
        if (preview != null) return;
        
        // The preview is created once and then reused; it sits on layer 9, while real walls go on
        // layer 14.
        preview = GameObject.CreatePrimitive(PrimitiveType.Cube);
        preview.name = "Wall_Preview";
        preview.layer = 9;
        
        // Remove collider for preview
        var col = preview.GetComponent<Collider>();
        // Removing the collider keeps the ghost out of physics.
        if (col != null) Destroy(col);
        
        var rend = preview.GetComponent<Renderer>();
        if (rend != null && WallMatTime != null)
        {
            rend.sharedMaterial = WallMatTime;
        }
        
        // It starts hidden; ShowStackPreview activates it once a first point exists.
        preview.SetActive(false);
    }

    private void SetPreview(bool state)
    {
        if (preview != null) preview.SetActive(state);
    }
    
    void Update()
    {
        // Drawing runs before the selection sync within each frame.
        UpdateWallDrawing();

        ShowEditWallButton();
    }
        
    private void Awake()
    {
        // --- Кеширование камеры и базовые ссылки ---
        TryCacheCamera();
        TryLogMissingUIReferences();
    }

    // --- Utility Methods (Continued) ---
    private void TryCacheCamera()
    {
        cam = Camera.main;
        if (cam == null)
        {
            cam = FindObjectOfType<Camera>();
        }
    }

    private void TryLogMissingUIReferences()
    {
        if (WallPanel == null) Debug.LogWarning("WallPanel reference is missing", this);
        if (WallOnOff == null) Debug.LogWarning("WallOnOff reference is missing", this);
        if (HeightDropdown == null) Debug.LogWarning("DDh reference is missing", this);
        if (WidthInput == null || HeightInput == null) Debug.LogWarning("A or B reference is missing", this);
    }

    // Изменение толщины и высоты выбранных бетонных стен
    public void EditWall()
    {
        // Nothing happens unless a selection exists and the wall panel is visible in the
        // hierarchy.
        if (selectionManager == null || selectionManager.ChoiseObject == null) return;
        if (WallPanel == null || !WallPanel.activeInHierarchy) return;

        // --- Чтение величин ---
        if (!TryParse(WidthInput.text, out var a)) return;
        if (!TryParse(HeightInput.text, out var b)) return;
        // n is optional; if ExtraInput is missing or unparsable, metadata field 12 is left as it
        // was.
        float n = 0f; bool hasN = (ExtraInput != null) && TryParse(ExtraInput.text, out n);
        // The inputs are in millimetres and the scale is in metres, so 200 becomes 0.2.
        float newTh = a / 1000f;
        float newH = b / 1000f;

        foreach (GameObject wall in selectionManager.ChoiseObject)
        {
            if (wall == null) continue;
            if (!wall.name.StartsWith(WALL_CONCRETE, StringComparison.Ordinal)) continue;

            // --- Применение изменений к геометрии (низ стены остаётся на месте) ---
            var wt = wall.transform;
            var s = wt.localScale;
            float prevH = s.y;
            // The bottom edge is kept fixed: a wall with height 3 centred at y 1.5 has its bottom
            // at 0, so a new height of 2.7 moves the centre to 1.35.
            float prevBottomY = wt.position.y - prevH * 0.5f;
            s.y = newH;
            // Local z is the thickness and local x the length, matching the scale set in
            // CreateStackPreview.
            s.z = newTh;
            wt.localScale = s;
            var p = wt.position;
            p.y = prevBottomY + newH * 0.5f;
            wt.position = p;

            // --- Обновление привязанных к стене данных (параметров) ---
            var param = (wt.childCount > 0 ? wt.GetChild(0) : null);
            // Metadata is read from the first child's name, falling back to the wall's own name
            // when it has no child.
            string name = param ? param.name : wall.name;

            if (name.Contains(";"))
            {
                var parts = name.Split(';');
                // Only fields 2 (thickness), 3 (height) and 12 (n) are rewritten, in the current
                // culture; names with fewer than 13 fields stay untouched.
                if (parts.Length >= 13)
                {
                    parts[2] = a.ToString(CultureInfo.CurrentCulture);
                    parts[3] = b.ToString(CultureInfo.CurrentCulture);
                    if (hasN) parts[12] = n.ToString(CultureInfo.CurrentCulture);
                    string newName = string.Join(";", parts);
                    if (param != null) param.name = newName;
                    else wall.name = newName;
                }
            }
        }
    }

    // Создание объекта
    private void CreateStackPreview(Vector3 a, Vector3 b, string type, Material mat, float yLevel, float th, float height, float n)
    {
        float dist = Vector3.Distance(a, b);
        // Two clicks closer than a millimetre create nothing.
        if (dist <= 0.001f) return;
        
        Vector3 mid = Vector3.Lerp(a, b, 0.5f);
        
        GameObject wall = GameObject.CreatePrimitive(PrimitiveType.Cube);
        // The name begins with the type string so that later StartsWith checks recognise the wall;
        // the time and random suffix separate walls built in succession.
        wall.name = type + DateTime.Now.ToString("hh-mm-ss-FF") + UnityEngine.Random.Range(1,9999);
        // The centre is raised by half the height so the bottom rests on yLevel; for yLevel 3 and
        // height 3 the centre is at 4.5.
        wall.transform.position = new Vector3(mid.x, yLevel + height/2f, mid.z);
        wall.transform.localScale = new Vector3(dist, height, th);
        wall.layer = 14;

        // Material
        var rend = wall.GetComponent<Renderer>();
        if (rend != null && mat != null) rend.sharedMaterial = mat;
        
        Vector3 dir = (b-a);
        // Maps the cube's local left axis onto a→b, so the x scale, which holds the length, runs
        // along the clicked segment.
        wall.transform.rotation = dir.sqrMagnitude > 1e-6f ? 
            Quaternion.FromToRotation(Vector3.left, dir) : Quaternion.identity;
        
        // --- Запись метаданных в дочерний узел ---
        var walLabel = new GameObject();
        // A fresh primitive has no children, so this label becomes child 0, which EditWall and
        // FillInputsFromWall read.
        walLabel.transform.SetParent(wall.transform, true);
        // имя;отм.уровня;Т(мм);Выс(мм);xнач;zнач;xкон;zкон;Dx;Nx;Dy;Ny;N
        string dx = DxInput != null ? DxInput.text : "";
        string nx = NxInput != null ? NxInput.text : "";
        string dy = DyInput != null ? DyInput.text : "";
        string ny = NyInput != null ? NyInput.text : "";
        var localized = CultureInfo.CurrentCulture;

        // The level is rounded to whole millimetres and written in the invariant culture, as is n;
        // the other sizes and coordinates are in millimetres in the current culture, so a.x = 1.25
        // gives "1250". Dx, Nx, Dy and Ny are copied as raw text.
        walLabel.name = string.Join(";", new string[] {
            wall.name,
            Math.Round(yLevel*1000).ToString(CultureInfo.InvariantCulture),
            ( th*1000f).ToString(localized),
            (height*1000f).ToString(localized),
            (a.x*1000f).ToString(localized), 
            (a.z*1000f).ToString(localized), 
            (b.x*1000f).ToString(localized), 
            (b.z*1000f).ToString(localized), 
            dx, nx, dy, ny,
            n.ToString(CultureInfo.InvariantCulture)
        });
    }

    /// <summary>
    /// Gathers the selected objects that count as walls; the inputs are filled only when exactly
    /// one is selected and the selection has changed.
    /// </summary>
    private void ShowEditWallButton()
    {
        if (selectionManager == null || selectionManager.ChoiseObject == null) return;
        if (WallPanel == null || !WallPanel.activeInHierarchy) return;

        var walls = new List<GameObject>();
        foreach (GameObject go in selectionManager.ChoiseObject)
        {
            if (go == null) continue;
            if (!go.name.StartsWith(WALL_CONCRETE, StringComparison.Ordinal)) continue;
            walls.Add(go);
        }

        GameObject one = walls.Count == 1 ? walls[0] : null;
        // The total selection count is compared too, so adding a non-wall object next to the same
        // wall counts as a change.
        bool changed = one != lastSelectedGO || selectionManager.ChoiseObject.Count != lastSelectedCount;

        if (one != null)
        {
            if (changed)
            {
                FillInputsFromWall(one);
                lastSelectedGO = one;
                lastSelectedCount = selectionManager.ChoiseObject.Count;
            }
        }
        else
        {
            // Clearing lastSelectedGO makes reselecting the same wall later fill the inputs again.
            lastSelectedGO = null;
            lastSelectedCount = selectionManager.ChoiseObject.Count;
        }
    }

    private void RemoveStackPreview()
    {
        _clicks.Clear();
        SetPreview(false);
    }

    private void OnDisable()
    {
        // Disabling drops a pending first click and hides the ghost; OnDestroy also destroys the
        // ghost object.
        RemoveStackPreview();
    }

    private void OnDestroy()
    {
        DestroyPreview();
    }

    public void OnEditWall()
    {
        // Toggling WallOnOff switches drawing mode on or off; UpdateWallDrawing reacts on the next
        // frame.
        WallOnOff.isOn = !WallOnOff.isOn;
    }

    // Построение призрачной стены при создании
    private void ShowStackPreview(Vector3 a, Vector3 b, float th, float height, float yLevel)
    {
        float dist = Vector3.Distance(a, b);
        // Degenerate or non-positive sizes hide the ghost rather than showing a flat or inverted
        // box.
        if (dist <= 0.001f || th <= 0f || height <= 0f)
        {
            SetPreview(false);
            return;
        }

        TryEnsurePreview();
        if (preview == null) return;
        if (!preview.activeSelf) preview.SetActive(true);

        Vector3 mid = Vector3.Lerp(a, b, 0.5f);
        preview.transform.position = new Vector3(mid.x, yLevel + height/2f, mid.z);
        preview.transform.localScale = new Vector3(dist, height, th);
        
        // Ensure material is WallMatTime
        var rend = preview.GetComponent<Renderer>();
        // The material is reassigned if anything swapped it since the ghost was created.
        if (rend != null && WallMatTime != null && rend.sharedMaterial != WallMatTime)
        {
            rend.sharedMaterial = WallMatTime;
        }
        
        Vector3 dir = (b-a);
        preview.transform.rotation = dir.sqrMagnitude > 1e-6f ? 
            Quaternion.FromToRotation(Vector3.left, dir) : Quaternion.identity;
    }

    private void DestroyPreview()
    {
        if (preview != null)
        {
            Destroy(preview);
            preview = null;
        }
    }

    private bool ParseMeasurement(string s, out float v)
    {
        if (TryParse(s, out v)) return true;
        if (string.IsNullOrWhiteSpace(s)) { v = 0; return false; }

        // Used for dropdown labels that contain more than a number: the first number in the text
        // is parsed, so "Level 3000 mm" gives 3000.
        var m = Regex.Match(s, @"-?\d+(?:[.,]\d+)?");
        if (m.Success) return TryParse(m.Value, out v);

        v = 0;
        return false;
    }

    private bool TryParse(string s, out float v)
    {
        if (TryParseFloatFlexible(s, out v)) return true;
        return false;
    }

    private void ResetToSelectMode()
    {
        // Has the same effect as RemoveStackPreview: the pending point is dropped and the ghost
        // hidden.
        _clicks.Clear();
        HideLines();
    }

    private void HideLines()
    {
        if (preview != null) preview.SetActive(false);
    }

    public void UpdateWallDrawing()
    {
        if (WallOnOff == null || WallPanel == null) return;
        if (!IsPanelActiveAndOn())
        {
            // Leaving drawing mode in any way discards a half-drawn wall.
            ResetToSelectMode();  // абсолютная деактивация
            return;
        }

        RefreshCameraIfMissing();
        if (cam == null) return;
        if (!HasRequiredWallDropdownAndCamera()) return;

        string type = ResolveTypeFromUI();
        Material mat = ResolveMaterialForType(type);

        // The dropdown label gives the level in millimetres, stored as metres; if the label is
        // unparsable, this frame is skipped.
        if (!TryReadLevelHeightM(out var levelM)) return;
        if (!TryReadDimensionsMm(out var thicknessMm, out var heightMm)) return;
        float th = thicknessMm / 1000f;
        float H = heightMm / 1000f;
        // n falls back to 0 when missing or unparsable.
        float n = ReadN();

        var (hit, raycastHit) = TryGetCurrentGroundHit(levelM);
        if (hit)
        {
            // Clicks over UI elements are ignored so that pressing panel controls places no
            // points.
            if (Input.GetMouseButtonDown(0) && !(EventSystem.current != null && EventSystem.current.IsPointerOverGameObject()))
            {
                if (_clicks.Count == 0)
                {
                    _clicks.Add(raycastHit.point);
                }
                else if (_clicks.Count == 1)
                {
                    // The second click builds the wall from the stored point and the current
                    // cursor point, then clears the list, so the next click starts a new wall.
                    CreateStackPreview(_clicks[0], raycastHit.point, type, mat, levelM, th, H, n);
                    ResetToSelectMode();
                }
            }

            // After the first click the ghost follows the cursor; in the frame a wall is created
            // the list is already empty, so the ghost is hidden.
            if (_clicks.Count == 1)
            {
                var second = raycastHit;
                ShowStackPreview(_clicks[0], second.point, th, H, levelM);
            }
            else
            {
                HideLines();
            }
        }
        else
        {
            HideLines();
        }

        // Enter or Escape turns drawing mode off as well as clearing the current points.
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Escape))
        {
            WallOnOff.isOn = false;
            ResetToSelectMode();
        }
    }

    private bool IsPanelActiveAndOn()
    {
        return WallPanel != null && WallPanel.activeInHierarchy && WallOnOff.isOn;
    }

    private void RefreshCameraIfMissing()
    {
        TryEnsureCamera();
    }

    // --- Resolvers and Setters ---
    private bool HasRequiredWallDropdownAndCamera()
    {
        // TryReadLevelHeightM indexes options by the current value, so an empty dropdown stops the
        // drawing step.
        if (HeightDropdown == null || HeightDropdown.options == null || HeightDropdown.options.Count == 0) return false;
        if (cam == null) return false;
        return true;
    }

    private string ResolveTypeFromUI()
    {
        // The WallType toggle picks both the name prefix and the matching material.
        return (WallType != null && WallType.isOn) ? WALL_CONCRETE : WALL_ARCHITEC;
    }

    private Material ResolveMaterialForType(string type)
    {
        return (WallType != null && WallType.isOn) ? WallMat : WallArchMat;
    }

    private bool TryReadLevelHeightM(out float levelM)
    {
        if (!ParseMeasurement(HeightDropdown.options[HeightDropdown.value].text, out float levelMm))
        {
            levelM = 0f;
            return false;
        }
        levelM = levelMm / 1000f;
        return true;
    }

    private bool TryReadDimensionsMm(out float thicknessMm, out float heightMm)
    {
        thicknessMm = heightMm = 0f;
        if (WidthInput == null || HeightInput == null) return false;
        if (!TryParse(WidthInput.text, out thicknessMm)) return false;
        if (!TryParse(HeightInput.text, out heightMm)) return false;
        return true;
    }

    private float ReadN()
    {
        float n = 0f;
        if (ExtraInput != null)
        {
            if (!TryParse(ExtraInput.text, out n)) n = 0f;
        }
        return n;
    }

    private (bool hit, RaycastHit raycastHit) TryGetCurrentGroundHit(float yLevel)
    {
        // A mathematical plane at the level height is used instead of colliders; Raycast returns
        // false when the ray is parallel to it or the hit lies behind the camera.
        var groundPlane = new Plane(Vector3.up, new Vector3(0, yLevel, 0));
        Ray ray = cam.ScreenPointToRay(Input.mousePosition);
        if (groundPlane.Raycast(ray, out float t))
        {
            Vector3 hitPoint = ray.GetPoint(t);
            hitPoint.y = yLevel;
            // Only the point is set on the returned RaycastHit, and its y is pinned to the level.
            return (true, new RaycastHit { point = hitPoint });
        }
        return (false, new RaycastHit());
    }

    // вспомогательные функции для синхронизации полей из выбранного объекта UI-панели
    private void FillInputsFromWall(GameObject wall)
    {
        if (wall == null || WidthInput == null || HeightInput == null) return;
        // толщина и высота берутся из масштаба объекта
        float thkMm = wall.transform.localScale.z * 1000f;
        float heightMm = wall.transform.localScale.y * 1000f;
        WidthInput.text = Mathf.RoundToInt(thkMm).ToString();
        HeightInput.text = Mathf.RoundToInt(heightMm).ToString();
        if (wall.transform.childCount > 0)
        {
            var label = wall.transform.GetChild(0).name;
            var parts = label.Split(';');
            if (parts.Length >= 13 && ExtraInput != null) ExtraInput.text = parts[12];
        }
    }
}
