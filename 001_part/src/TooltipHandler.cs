/*
 * Shows a text tooltip at the pointer after a hover delay and hides it when the pointer leaves.
 * Start caches the tooltip, its canvas and its label, then hides the tooltip. A pointer-enter
 * starts a delayed routine that sizes the tooltip, fills the text, keeps it on screen, shows it
 * and starts a grow animation from zero scale. A pointer-exit stops whichever routines are running
 * and hides the tooltip.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

public class TooltipHandler : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public GameObject tooltip;
    public string tooltipText;
    public float tooltipDelay = 1f;
    public float animationDuration = 0.5f;
    public float tooltipWidth = 200f;
    public float tooltipHeight = 100f;
    public float textWidth = 180f;
    public float textHeight = 80f;
    /// <summary>
    /// Kept so OnPointerExit can cancel a pending show or a running tween; the show routine starts
    /// the tween, so both can be live at once.
    /// </summary>
    private Coroutine showRoutine;
    private Coroutine scaleRoutine;
    private RectTransform canvasRect;
    private RectTransform tooltipRect;
    private TextMeshProUGUI tooltipLabel;

    void Start()
    {
        // The tooltip needs a Canvas ancestor; that canvas's rect is the space that pointer
        // positions are converted into.
        canvasRect = tooltip.GetComponentInParent<Canvas>().GetComponent<RectTransform>();
        tooltipRect = tooltip.GetComponent<RectTransform>();
        tooltipLabel = tooltip.GetComponentInChildren<TextMeshProUGUI>();
        tooltip.SetActive(false);
    }

    private void SetTooltipSize(float width, float height)
    {
        tooltipRect.sizeDelta = new Vector2(width, height);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        showRoutine = StartCoroutine(DelayedShowRoutine(eventData.position));
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // Stopping both covers an exit during the delay as well as during the grow animation.
        if (showRoutine != null) StopCoroutine(showRoutine);
        if (scaleRoutine != null) StopCoroutine(scaleRoutine);
        tooltip.SetActive(false);
    }

    private void PositionTooltip(Vector3 screenPosition)
    {
        Vector2 localPoint;
        // A null camera is what this utility expects for a Screen Space Overlay canvas.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRect, screenPosition, null, out localPoint);
        // Applied before reading the corners so that GetWorldCorners measures the new spot.
        tooltipRect.localPosition = localPoint;

        Vector3[] corners = new Vector3[4];
        tooltipRect.GetWorldCorners(corners);

        // Corners 0 and 2 are bottom-left and top-right; each overflow in pixels is converted to
        // canvas units and subtracted so that edge lands exactly on the screen border.
        Vector3 canvasScale = canvasRect.lossyScale;
        if (corners[2].x > Screen.width) localPoint.x -= (corners[2].x - Screen.width) / canvasScale.x;
        if (corners[0].x < 0) localPoint.x -= corners[0].x / canvasScale.x;
        if (corners[2].y > Screen.height) localPoint.y -= (corners[2].y - Screen.height) / canvasScale.y;
        if (corners[0].y < 0) localPoint.y -= corners[0].y / canvasScale.y;

        tooltipRect.localPosition = localPoint;
    }

    private void SetTextSize(float width, float height)
    {
        tooltipLabel.GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);
    }

    IEnumerator DelayedShowRoutine(Vector3 anchorPosition)
    {
        // If the pointer leaves before this wait ends, the routine is stopped and nothing below
        // runs.
        yield return new WaitForSeconds(tooltipDelay);
        SetTooltipSize(tooltipWidth, tooltipHeight);
        SetTextSize(textWidth, textHeight);
        tooltipLabel.text = tooltipText;
        PositionTooltip(anchorPosition);
        tooltip.SetActive(true);
        // StartCoroutine runs the tween up to its first yield at once, so the scale is already
        // zero before the first visible frame.
        scaleRoutine = StartCoroutine(ScaleTweenRoutine(Vector3.zero, Vector3.one, animationDuration));
    }

    IEnumerator ScaleTweenRoutine(Vector3 fromScale, Vector3 toScale, float duration)
    {
        float elapsed = 0;

        // For a duration of 0.5, the scale is 0.5 after 0.25 seconds; a duration of zero or less
        // skips the loop.
        while (elapsed < duration)
        {
            tooltipRect.localScale = Vector3.Lerp(fromScale, toScale, elapsed / duration);
            elapsed += Time.deltaTime;
            yield return null;
        }

        // The last step's fraction stays below 1, so this snaps the scale to the exact end value.
        tooltipRect.localScale = toScale;
    }
}
