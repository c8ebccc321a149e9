/*
 * Reads a numeric value off colour-mapped meshes under the mouse cursor and shows it in a floating
 * TMP label. Each frame, Update raycasts from the cursor and samples the texture pixel at the
 * nearest opaque hit. It then passes that object's name and the pixel colour to
 * ValidValueFromString. The name must hold a "min;max" range, and the colour is matched against a
 * 20-step blue-to-red palette built once in Start to pick a point in that range.
 */
using UnityEngine;
using TMPro;
using System;
using System.Collections.Generic;

public class TextureColorInspector : MonoBehaviour
{
    public Camera mainCamera;
    public LayerMask layerMask;
    public GameObject infoPanel;
    public TMP_Text infoText;
    public RectTransform infoTextTransform;

    /// <summary>
    /// Missing references are only logged; Update re-checks them every frame and shows the
    /// placeholder text instead of failing.
    /// </summary>
    private void Start()
    {
        if (mainCamera == null)
        {
            Debug.LogError("Instrument Interaction Controller: Main Camera을 할당해 주세요.");
        }
        if (infoText == null)
        {
            Debug.LogError("Instrument Interaction Controller: Info Text를 할당해 주세요.");
        }
        if (infoTextTransform == null)
        {
            Debug.LogError("Instrument Interaction Controller: Info Text Transform을 할당해 주세요.");
        }
        if (infoPanel == null)
        {
            Debug.LogError("Instrument Interaction Controller: Info Panel을 할당해 주세요.");
        }

        InitializeRainbowColors();

        // Colour and size are applied once, so later changes to textColor or textSize do not reach
        // the label.
        if (infoText != null)
        {
            infoText.color = textColor;
            infoText.fontSize = textSize;
        }
    }

    private void Update()
    {
        // A hidden panel returns before any raycast, so no physics work runs while it is closed.
        if (infoPanel != null && !infoPanel.activeSelf)
        {
            if (infoText != null)
            {
                infoText.text = "정보";
            }
            return;
        }

        if (mainCamera == null || infoText == null || infoTextTransform == null)
        {
            if (infoText != null)
            {
                infoText.text = "정보";
            }
            return;
        }

        var hits = Physics.RaycastAll(mainCamera.ScreenPointToRay(Input.mousePosition), Mathf.Infinity, layerMask);
        // Sorting by distance makes the loop try the nearest surface first.
        Array.Sort(hits, (first, second) => first.distance.CompareTo(second.distance));

        foreach (var hit in hits)
        {
            Renderer renderer = hit.collider.GetComponent<Renderer>();
            if (renderer == null)
            {
                continue;
            }

            Texture2D texture = renderer.material.mainTexture as Texture2D;
            if (texture == null)
            {
                continue;
            }

            // textureCoord runs 0..1; scaling and truncating gives a pixel index, e.g. UV (0.5,
            // 0.25) on a 512x512 texture samples pixel (256, 128).
            Vector2 pixelUV = hit.textureCoord;
            pixelUV.x *= texture.width;
            pixelUV.y *= texture.height;

            Color pixelColor = texture.GetPixel((int)pixelUV.x, (int)pixelUV.y);
            // Pixels that are not fully opaque are treated as see-through, so the loop moves on to
            // the next, farther hit.
            if (pixelColor.a < 1.0f)
            {
                continue;
            }

            string gameObjectName = hit.collider.gameObject.name;
            if (ValidValueFromString(gameObjectName, pixelColor, out float value))
            {
                infoText.text = $"값: {value:F15}";
                // Position is set in screen pixels: the cursor plus textOffset, by default 20
                // right and 20 down.
                infoTextTransform.position = Input.mousePosition + textOffset;
                return;
            }
        }

        // Reached when no hit had a renderer, a Texture2D, an opaque pixel and a name that parses.
        infoText.text = "정보";
    }

    /// <summary>
    /// The name must split on ';' into exactly two floats. The range has 19 steps because the
    /// palette has 20 entries, so index 0 gives min and index 19 gives max. With "0;100", a cyan
    /// pixel (index 5) gives 5 × 100/19 ≈ 26.32.
    /// </summary>
    private bool ValidValueFromString(string colorMapStr, Color color, out float value)
    {
        value = 0f;

        var colorMapStrCode = colorMapStr.Split(';');
        if (colorMapStrCode.Length != 2)
        {
            return false;
        }

        float minValue, maxValue;
        if (!float.TryParse(colorMapStrCode[0], out minValue) || !float.TryParse(colorMapStrCode[1], out maxValue))
        {
            return false;
        }

        float step = (maxValue - minValue) / 19f;
        float matchedIndex = FindClosestColorIndex(color);

        value = minValue + step * matchedIndex;

        return true;
    }

    /// <summary>
    /// Picks the palette entry nearest in RGB, ignoring alpha. With strict less-than, the first
    /// entry enumerated wins a tie, and an empty palette gives 0.
    /// </summary>
    private float FindClosestColorIndex(Color color)
    {
        float closestDistance = float.MaxValue;
        float closestIndex = 0f;

        foreach (var entry in colorToIndex)
        {
            float distance = Vector3.Distance(
                new Vector3(entry.Key.r, entry.Key.g, entry.Key.b),
                new Vector3(color.r, color.g, color.b)
            );

            if (distance < closestDistance)
            {
                closestDistance = distance;
                closestIndex = entry.Value;
            }
        }

        return closestIndex;
    }

    /// <summary>
    /// Order runs blue, cyan, green, yellow, then red, so position along the hues maps steadily to
    /// value.
    /// </summary>
    private void InitializeRainbowColors()
    {
        Color[] colors = new Color[]
        {
            new Color(0f, 0.05f, 1f),      // Blue
            new Color(0f, 0.25f, 1f),
            new Color(0f, 0.47f, 1f),
            new Color(0f, 0.67f, 1f),
            new Color(0f, 0.88f, 1f),
            new Color(0f, 1f, 0.92f),       // Cyan
            new Color(0f, 1f, 0.7f),
            new Color(0f, 1f, 0.5f),
            new Color(0f, 1f, 0.28f),
            new Color(0f, 1f, 0.08f),
            new Color(0.13f, 1f, 0f),
            new Color(0.33f, 1f, 0f),
            new Color(0.55f, 1f, 0f),
            new Color(0.75f, 1f, 0f),
            new Color(0.97f, 1f, 0f),       // Yellow
            new Color(1f, 0.83f, 0f),
            new Color(1f, 0.61f, 0f),
            new Color(1f, 0.42f, 0f),
            new Color(1f, 0.2f, 0f),
            new Color(1f, 0f, 0f)           // Red
        };

        for (int i = 0; i < colors.Length; i++)
        {
            colorToIndex[colors[i]] = i;
        }
    }
    public int textureWidth = 512;
    public int textureHeight = 512;

    public Color textColor = Color.white;
    public int textSize = 14;
    public Vector3 textOffset = new Vector3(20, -20, 0);

    /// <summary>
    /// Maps each palette colour to its index 0–19, stored as a float for the value formula.
    /// </summary>
    private Dictionary<Color, float> colorToIndex = new Dictionary<Color, float>();
    private Dictionary<Vector2, float> uvToValue = new Dictionary<Vector2, float>();
}
