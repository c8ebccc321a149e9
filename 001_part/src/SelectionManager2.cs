/*
 * Implements mouse-driven selection of scene objects: click, shift-click, ctrl-click and rectangle
 * dragging add or remove objects in ChoiseObject, and Delete or Escape act on that list. Update
 * reads input each frame and picks which layer mask is selectable from Editor.isEditing. Before
 * the first highlight of an object, its renderers' materials are cached in originalMaterials so
 * SetHighlight can restore them when it is deselected. OnGUI draws the drag rectangle from the
 * same dragStart and dragEnd that SelectMeshesInRect tests against when the mouse is released.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SelectionManager2 : MonoBehaviour
{
    public List<RectTransform> ignoreUIPanels;
    public GameObject userPanel;
    public LayerMask selectionLayersMainGeom;
    public LayerMask selectionLayersPlanePoints;
    public Material highlightMaterial;
    public PathEditor Editor;
    public GameObject namePylon;
    /// <summary>
    /// Set every frame in Update to either selectionLayersPlanePoints or selectionLayersMainGeom;
    /// raycasts and the rectangle test filter by this mask.
    /// </summary>
    private LayerMask activeSelectionLayers;
    public List<GameObject> ChoiseObject = new List<GameObject>();
    private Camera myCam;
    private bool isDragging = false;
    /// <summary>
    /// Both drag corners are raw Input.mousePosition values, in pixels with the origin at the
    /// bottom-left of the screen.
    /// </summary>
    private Vector2 dragStart;
    private Vector2 dragEnd;
    /// <summary>
    /// Maps each selected root to the flat list of its renderers' shared materials, concatenated in
    /// GetComponentsInChildren order; SetHighlight relies on that order to restore them.
    /// </summary>
    private Dictionary<GameObject, Material[]> originalMaterials = new Dictionary<GameObject, Material[]>();
    public Color selectionBoxColor = new Color(0f, 1f, 0f, 0.2f);
    public Color selectionBoxBorderColor = Color.green;
    public float selectionBoxBorderThickness = 2f;
    public Color highlightColor = new Color(1f, 0.5f, 0f, 0.3f);
    /// <summary>
    /// Stays -1 when no layer has the name returned by AppText.LabelStrings.ivy(), which disables
    /// the IsPointerOverPlayer check.
    /// </summary>
    private int currentPlayerLayer;
    /// <summary>
    /// False while a destroy pass is running and true once the selection list has been emptied.
    /// </summary>
    public bool isDeletionCompleted;

    bool IsPointerOverUIPanel()
    {
        // A null camera makes RectangleContainsScreenPoint treat each panel as a screen-space
        // overlay, so mouse pixels are compared with panel corners directly.
        Camera eventCamera = null;
        foreach (RectTransform panel in ignoreUIPanels)
        {
            // Panels that are null or inactive in the hierarchy never block input.
            if (panel != null && panel.gameObject.activeInHierarchy)
            {
                if (RectTransformUtility.RectangleContainsScreenPoint(panel, Input.mousePosition, eventCamera))
                {
                    return true;
                }
            }
        }
        return false;
    }

    void Awake()
    {
        myCam = Camera.main;
        currentPlayerLayer = LayerMask.NameToLayer(AppText.LabelStrings.ivy());
    }

    bool IsPointerOverPlayer()
    {
        if (currentPlayerLayer == -1)
        {
            return false;
        }
        if (myCam == null)
        {
            return false;
        }
        Ray ray = myCam.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;
        int layerMask = 1 << currentPlayerLayer;
        // Only the single layer in currentPlayerLayer is hit; the mask puts one bit at that index,
        // for example layer 9 gives 512.
        if (Physics.Raycast(ray, out hit, 99999f, layerMask))
        {
            return true;
        }
        return false;
    }

    void OnGUI()
    {
        if (isDragging)
        {
            Rect selectionRect = GetScreenRect(dragStart, dragEnd);

            // GUI rectangles have their origin at the top-left while mouse coordinates start at
            // the bottom-left, so y is flipped; with a 1080-pixel screen, y 100 and height 200
            // give a GUI y of 780.
            float invertedY = Screen.height - (selectionRect.y + selectionRect.height);
            Rect adjustedRect = new Rect(selectionRect.x, invertedY, selectionRect.width, selectionRect.height);
            
            DrawScreenRect(adjustedRect, selectionBoxColor);
            DrawScreenRectBorder(adjustedRect, selectionBoxBorderThickness, selectionBoxBorderColor);
        }
    }

    public void CacheObjectMaterials(GameObject obj)
    {
        // Only the first caching counts, so the stored materials are the ones the object had
        // before any highlight was applied.
        if (originalMaterials.ContainsKey(obj)) return;
        MeshRenderer[] renderers = obj.GetComponentsInChildren<MeshRenderer>();
        List<Material> allMaterials = new List<Material>();
        foreach (var r in renderers)
        {
            allMaterials.AddRange(r.sharedMaterials);
        }
        originalMaterials[obj] = allMaterials.ToArray();
    }

    public void DestroySelectionAndAssets()
    {
        isDeletionCompleted = false;
        // The loop runs backwards and removes each entry before destroying it, so removals never
        // shift an index the loop has still to visit.
        for (int i = ChoiseObject.Count - 1; i >= 0; i--)
        {
            GameObject obj = ChoiseObject[i];
            ChoiseObject.RemoveAt(i);

            var meshFilters = obj.GetComponentsInChildren<MeshFilter>();
            foreach (var mf in meshFilters)
            {
                if (mf.mesh != null)
                {
                    Destroy(mf.mesh);
                }
            }

            var meshRenderers = obj.GetComponentsInChildren<MeshRenderer>();
            foreach (var mr in meshRenderers)
            {
                if (mr.material != null)
                {
                    Destroy(mr.material);
                }
            }

            // Unity's Destroy takes effect at the end of the frame, so the objects still exist
            // when this method returns.
            Destroy(obj);
        }

        originalMaterials.Clear();
        isDeletionCompleted = true;
    }

    public void DestroySelection()
    {
        isDeletionCompleted = false;
        for (int i = ChoiseObject.Count - 1; i >= 0; i--)
        {
            GameObject obj = ChoiseObject[i];
            ChoiseObject.RemoveAt(i);
            Destroy(obj);
        }

        originalMaterials.Clear();
        isDeletionCompleted = true;
    }

    public IEnumerator DeleteSelectionRoutine()
    {
        DestroySelectionAndAssets();
        // Waiting one frame lets the deferred Destroy calls finish before unused assets are
        // unloaded and the garbage collector runs.
        yield return null;
        yield return Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }

    void Update()
    {
        if (Editor.isEditing)
        {
            activeSelectionLayers = selectionLayersPlanePoints;
        }
        else
        {
            activeSelectionLayers = selectionLayersMainGeom;
        }

        // Hover over a UI panel or the player layer blocks only new input; a drag already in
        // progress keeps updating and can end over them.
        if (IsPointerOverUIPanel() && !isDragging)
        {
            return;
        }

        if (IsPointerOverPlayer() && !isDragging)
        {
            return;
        }

        if (Input.GetMouseButtonDown(0))
        {
            bool ctrl = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
            bool shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
            // A plain click clears the selection first, while shift or ctrl keeps it so the click
            // can add or remove objects.
            if (!ctrl && !shift)
            {
                ClearSelection();
            }
            isDragging = true;
            dragStart = Input.mousePosition;
        }

        if (isDragging)
        {
            dragEnd = Input.mousePosition;
        }

        if (Input.GetMouseButtonUp(0) && isDragging)
        {
            isDragging = false;
            // A release without real movement gives a rectangle under 5 pixels, which
            // SelectMeshesInRect ignores, so a plain click only clears the selection.
            SelectMeshesInRect(dragStart, dragEnd);
        }

        // This runs in the same frame that the drag starts, so shift-click adds the object under
        // the cursor immediately and does not wait for the release.
        if (Input.GetMouseButtonDown(0))
        {
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {
                Ray ray = myCam.ScreenPointToRay(Input.mousePosition);
                RaycastHit hit;
                if (Physics.Raycast(ray, out hit, 10000f, activeSelectionLayers))
                {
                    GameObject selectedRoot = GetRootObject(hit.collider.gameObject);
                    AddObjectToSelection(selectedRoot);
                }
            }
        }

        // Ctrl-click removes the hit root from the selection and leaves the other selected objects
        // as they are.
        if (Input.GetMouseButtonDown(0))
        {
            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
            {
                Ray ray = myCam.ScreenPointToRay(Input.mousePosition);
                RaycastHit hit;
                if (Physics.Raycast(ray, out hit, 10000f, activeSelectionLayers))
                {
                    GameObject selectedRoot = GetRootObject(hit.collider.gameObject);
                    DeselectObject(selectedRoot);
                }
            }
        }

        if (Input.GetKeyDown(KeyCode.Delete))
        {
            StartCoroutine(DeleteSelectionRoutine());
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            ClearSelection();
        }
    }

    GameObject GetRootObject(GameObject obj)
    {
        if (obj == null) return null;
        Transform t = obj.transform;
        int layer = obj.layer;

        // Climbs while the parent shares the hit object's layer; if a child and its parent are
        // both on layer 8 under a layer-0 root, the layer-8 parent is returned.
        while (t.parent != null && t.parent.gameObject.layer == layer)
        {
            t = t.parent;
        }

        return t.gameObject;
    }

    public void SelectMeshesInRect(Vector2 start, Vector2 end)
    {
        Rect selectionRect = GetScreenRect(start, end);

        // Skipped only when both sides are under 5 pixels, so a thin but long drag still selects.
        if (selectionRect.width < 5 && selectionRect.height < 5)
        {
            return;
        }

        Vector2 vpStart = myCam.ScreenToViewportPoint(start);
        Vector2 vpEnd = myCam.ScreenToViewportPoint(end);

        float minX = Mathf.Min(vpStart.x, vpEnd.x);
        float maxX = Mathf.Max(vpStart.x, vpEnd.x);
        float minY = Mathf.Min(vpStart.y, vpEnd.y);
        float maxY = Mathf.Max(vpStart.y, vpEnd.y);

        bool ctrl = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
        MeshRenderer[] allRenderers = FindObjectsByType<MeshRenderer>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
        foreach (MeshRenderer r in allRenderers)
        {
            // Shifts 1 by the renderer's layer index and tests that bit against the active mask.
            if ((1 << r.gameObject.layer & activeSelectionLayers.value) == 0) continue;
            // A renderer counts as inside when the center of its world bounds falls in the
            // rectangle, even if only part of it is visible.
            Vector3 vpPos = myCam.WorldToViewportPoint(r.bounds.center);
            // A negative viewport z means the point is behind the camera, where x and y would
            // mirror into the rectangle.
            if (vpPos.z < 0) continue;
            if (vpPos.x >= minX && vpPos.x <= maxX && vpPos.y >= minY && vpPos.y <= maxY)
            {
                GameObject root = GetRootObject(r.gameObject);
                // A ctrl-drag removes the enclosed objects and any other drag adds them; roots
                // reached through several renderers are handled once because both methods check
                // the list first.
                if (ctrl) DeselectObject(root);
                else AddObjectToSelection(root);
            }
        }
    }

    public void AddObjectToSelection(GameObject obj)
    {
        if (!ChoiseObject.Contains(obj))
        {
            ChoiseObject.Add(obj);
            CacheObjectMaterials(obj);
            SetHighlight(obj, true);

            // Names of 12 to 39 characters have their first 12 characters compared with
            // AppText.LabelStrings.ui(); on a match the full name is shown in namePylon's text.
            if (obj.name.Length < 40 && obj.name.Length > 11)
            {
                string prefix = obj.name.Substring(0, 12);
                if (prefix == AppText.LabelStrings.ui())
                {
                    namePylon.GetComponent<TextMeshProUGUI>().text = obj.name;
                    return;
                }
            }
        }
    }

    public void DeselectObject(GameObject obj)
    {
        if (ChoiseObject.Contains(obj))
        {
            ChoiseObject.Remove(obj);
            SetHighlight(obj, false);
        }
    }

    void DrawScreenRectBorder(Rect rect, float thickness, Color color)
    {
        DrawScreenRect(new Rect(rect.xMin, rect.yMin, rect.width, thickness), color);
        DrawScreenRect(new Rect(rect.xMin, rect.yMax - thickness, rect.width, thickness), color);
        // The four strips run along the top, bottom, left and right edges, all inside rect, so the
        // border never grows the box.
        DrawScreenRect(new Rect(rect.xMin, rect.yMin, thickness, rect.height), color);
        DrawScreenRect(new Rect(rect.xMax - thickness, rect.yMin, thickness, rect.height), color);
    }

    public void SetHighlight(GameObject obj, bool state)
    {
        MeshRenderer[] renderers = obj.GetComponentsInChildren<MeshRenderer>();
        if (state)
        {
            if (highlightMaterial != null)
            {
                foreach (var r in renderers)
                {
                    Material[] mats = new Material[r.sharedMaterials.Length];
                    for (int i = 0; i < mats.Length; i++)
                        mats[i] = highlightMaterial;
                    // Each material slot gets highlightMaterial, and the slot count is kept so the
                    // restore below can split the cache by the same counts.
                    r.sharedMaterials = mats;
                }
            }
            else
            {
                foreach (var r in renderers)
                {
                    // Without a highlight material, the renderers' own materials are tinted with
                    // highlightColor; the restore branch assigns the cached shared materials back.
                    foreach (var m in r.materials)
                    {
                        m.color = highlightColor;
                    }
                }
            }
        }
        else
        {
            if (originalMaterials.ContainsKey(obj))
            {
                Material[] originals = originalMaterials[obj];

                int index = 0;
                // Cached materials are handed out in order by each renderer's slot count; with
                // renderers of 2 and 1 slots and a cache of a, b, c, the first gets a and b and
                // the second gets c.
                foreach (var r in renderers)
                {
                    int count = r.sharedMaterials.Length;
                    Material[] assigned = new Material[count];
                    for (int i = 0; i < count; i++)
                    {
                        // If there are now more slots than cached materials, the extra slots are
                        // left null.
                        if (index < originals.Length)
                        {
                            assigned[i] = originals[index];
                        }
                        index++;
                    }
                    r.sharedMaterials = assigned;
                }
            }
        }
    }

    void DrawScreenRect(Rect rect, Color color)
    {
        GUIStyle style = new GUIStyle();
        // The white texture is tinted by GUI.color, so the fill color comes from the color
        // argument, and the previous GUI.color is restored afterward.
        style.normal.background = Texture2D.whiteTexture;
        Color oldColor = GUI.color;
        GUI.color = color;
        GUI.Box(rect, GUIContent.none, style);
        GUI.color = oldColor;
    }

    Rect GetScreenRect(Vector2 start, Vector2 end)
    {
        // Orders the corners so that dragging in any direction gives a positive width and height.
        float left = Mathf.Min(start.x, end.x);
        float right = Mathf.Max(start.x, end.x);
        float top = Mathf.Min(start.y, end.y);
        float bottom = Mathf.Max(start.y, end.y);
        return Rect.MinMaxRect(left, top, right, bottom);
    }

    public void ClearSelection()
    {
        // Removes the highlight from every selected object; the cached materials stay in
        // originalMaterials for a later selection.
        foreach (GameObject obj in ChoiseObject)
        {
            SetHighlight(obj, false);
        }

        ChoiseObject.Clear();
    }
}
