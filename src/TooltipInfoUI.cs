/*
 * Shows a tooltip panel with a title, an italic description and optional detail lines, and keeps
 * it beside the mouse cursor inside its parent rectangle each frame. Show builds the rich-text
 * body from ITooltipData and reveals the panel; Hide blanks the texts and hides it.
 */
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

namespace ZenleVia.PlanetFactory
{

    public class TooltipInfoUI : MonoBehaviour
    {
        [Header("Font Sizes")]
        [SerializeField] private int descriptionFontSize = 24;
        [SerializeField] private int detailsFontSize = 32;

        [SerializeField] private TMP_Text titleText;
        [SerializeField] private TMP_Text descriptionText;
        [SerializeField] private RectTransform panelRect;

        private readonly StringBuilder sb = new(256);

        private void Start()
        {
            panelRect.gameObject.SetActive(false);
        }

        private void Update()
        {
            var mouseScreenPos = Mouse.current.position.ReadValue();

            var panel = panelRect;
            var canvasRect = panel.parent as RectTransform;
            var canvas = panel.GetComponentInParent<Canvas>();

            // Overlay canvases take a null camera; other render modes use the canvas camera.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                canvasRect,
                mouseScreenPos,
                canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera,
                out var localMouse);

            const float cursorOffset = 20f;
            var panelSize = panel.rect.size;
            var refSize = canvasRect.rect.size;

            var pivot = canvasRect.pivot;
            // Parent bounds in local space around its pivot: a 1920-wide parent with pivot x 0.5
            // spans -960 to 960.
            var minX = -refSize.x * pivot.x;
            var maxX = refSize.x * (1f - pivot.x);
            var minY = -refSize.y * pivot.y;
            var maxY = refSize.y * (1f - pivot.y);

            // The math treats the position as the panel's top-left corner. Mouse x 900 with a
            // 300-wide panel gives 920, whose right edge 1220 passes 960, so the panel flips left
            // to 580.
            var desiredX = localMouse.x + cursorOffset;
            if (desiredX + panelSize.x > maxX)
            {
                desiredX = localMouse.x - cursorOffset - panelSize.x;
            }

            var desiredY = localMouse.y - cursorOffset;
            if (desiredY - panelSize.y < minY)
            {
                desiredY = localMouse.y + cursorOffset + panelSize.y;
            }

            // Clamping after the flip keeps the panel inside when neither side has room.
            desiredX = Mathf.Clamp(desiredX, minX, maxX - panelSize.x);
            desiredY = Mathf.Clamp(desiredY, minY + panelSize.y, maxY);

            panel.localPosition = new Vector2(desiredX, desiredY);
        }

        public void Show(ITooltipData data)
        {
            sb.Clear();

            if (data is null)
            {
                Hide();
                return;
            }

            titleText.text = data.Title;

            var descHeader = $"<size={descriptionFontSize}><i>{data.Description}</i></size>";

            foreach (var line in data.Details)
            {
                sb.AppendLine(line);
            }

            // The trailing newline from the last AppendLine is trimmed; with no detail lines only
            // the description is shown.
            var detailsBody = sb.Length == 0
                ? string.Empty
                : $"\n<size={detailsFontSize}>{sb.ToString().TrimEnd()}</size>";

            descriptionText.text = descHeader + detailsBody;

            panelRect.gameObject.SetActive(true);
        }

        public void Hide()
        {
            titleText.text = "";
            descriptionText.text = "";
            panelRect.gameObject.SetActive(false);
        }
    }
}
