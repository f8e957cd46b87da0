using TMPro;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// Helpers for world-space TextMeshPro labels.
    /// </summary>
    public static class TextMeshUtils
    {
        /// <summary>
        /// Creates a text object under <paramref name="parent"/> at a local position.
        /// </summary>
        public static TextMeshPro CreateWorldText(string text, Transform parent, Vector3 localPosition, int fontSize, Color color, TextAlignmentOptions alignment, int sortingOrder)
        {
            GameObject go = new GameObject("WorldText");
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPosition;

            TextMeshPro tmp = go.AddComponent<TextMeshPro>();
            tmp.text = text;
            tmp.fontSize = fontSize;
            tmp.color = color;
            tmp.alignment = alignment;
            tmp.sortingOrder = sortingOrder;
            return tmp;
        }

        /// <summary>
        /// Turns the text to face away from the camera, so it reads correctly; null means Camera.main.
        /// </summary>
        public static void LookAtCamera(TMP_Text text, Camera cam)
        {
            if (cam == null) cam = Camera.main;
            if (text == null || cam == null) return;

            text.transform.rotation = Quaternion.LookRotation(text.transform.position - cam.transform.position, cam.transform.up);
        }
    }
}
