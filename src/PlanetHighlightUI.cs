/*
 * Draws a square frame over the planet under the pointer and fills two text fields with its owner
 * and tile counts. Hover and unhover events from InteractionManager set and clear the one tracked
 * planet. Each frame, Update either shows the frame, resizes it from the planet's projected radius
 * and rewrites the texts, or hides it when nothing is tracked or the tracked planet is the
 * selected one. Subscription happens in Awake only if InteractionManager.Instance exists at that
 * moment, so a manager created later is not listened to.
 */
using ZenleVia.UnityUtils.Common.Attributes;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// Draws a UI panel around the currently hovered planet.
    /// Shows planet owner, remaining tiles, and remaining tile fraction as percent.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class PlanetHighlightUI : MonoBehaviour
    {
        [Header("References")]
        [SerializeField] private RectTransform highlightContainer;
        [SerializeField] private Image highlightImage;
        [SerializeField] private TMP_Text planetNameText;
        [SerializeField] private TMP_Text planetInfoText;

        [Header("Highlight Settings")]
        [Tooltip("Padding in pixels added around the planet bounds.")]
        [SerializeField] private Vector2 padding = new Vector2(20f, 20f);

        private Camera cam;
        /// <summary>
        /// The only state shared between the event handlers and Update; set on hover and cleared
        /// only by an unhover for this same planet.
        /// </summary>
        private NetworkPlanet currentHoveredPlanet;

        private void Awake()
        {
            cam = Camera.main;
            // The object stays active and only the container is hidden, so Update keeps running
            // and can show the frame again on the next hover.
            gameObject.SetActive(true);
            SetHighlightVisible(false);

            // Subscribe to interaction events
            if (InteractionManager.Instance != null)
            {
                InteractionManager.Instance.OnPlanetHovered += OnPlanetHovered;
                InteractionManager.Instance.OnPlanetUnhovered += OnPlanetUnhovered;
            }
        }

        private void OnDestroy()
        {
            // Unsubscribe when destroyed
            if (InteractionManager.Instance != null)
            {
                InteractionManager.Instance.OnPlanetHovered -= OnPlanetHovered;
                InteractionManager.Instance.OnPlanetUnhovered -= OnPlanetUnhovered;
            }
        }

        /// <summary>
        /// Layout and texts are rebuilt every frame while visible, so the frame follows the planet
        /// as it or the camera moves and the counts stay current.
        /// </summary>
        private void Update()
        {
            // Only show if hovering a planet that isn't already selected
            if (currentHoveredPlanet != null && currentHoveredPlanet != InteractionManager.Instance.SelectedPlanet)
            {
                SetHighlightVisible(true);
                UpdateHighlightUI(currentHoveredPlanet);
                UpdateTexts(currentHoveredPlanet);
            }
            else
            {
                SetHighlightVisible(false);
            }
        }

        private void OnPlanetHovered(NetworkPlanet planet) => currentHoveredPlanet = planet;

        private void OnPlanetUnhovered(NetworkPlanet planet)
        {
            // An unhover for any other planet is ignored, so a late unhover for the previous
            // planet arriving after a newer hover does not clear the new one.
            if (currentHoveredPlanet == planet)
                currentHoveredPlanet = null;
        }

        private void SetHighlightVisible(bool visible)
        {
            if (highlightContainer != null)
                highlightContainer.gameObject.SetActive(visible);
        }

        private void UpdateHighlightUI(NetworkPlanet planet)
        {
            // On any missing reference the frame keeps its last position and size.
            if (planet == null || cam == null || highlightImage == null || planet.HexSphere == null)
                return;

            // Get planet bounds in screen space
            Vector3 worldCenter = planet.transform.position;
            float radius = planet.HexSphere.Radius;

            // Calculate corner screen positions (approximate circle in screen space)
            Vector3 screenCenter = cam.WorldToScreenPoint(worldCenter);
            // Points one radius along the planet's right and up axes are projected to estimate the
            // on-screen radius from their distance to the projected center.
            Vector3 screenRight = cam.WorldToScreenPoint(worldCenter + planet.transform.right * radius);
            Vector3 screenUp = cam.WorldToScreenPoint(worldCenter + planet.transform.up * radius);

            float halfWidth = Mathf.Abs(screenRight.x - screenCenter.x);
            float halfHeight = Mathf.Abs(screenUp.y - screenCenter.y);
            // The larger half-extent is used so the frame stays square. For example, center x 500,
            // right point x 560 and up offset 70 give halfWidth 60 and size 70; a padding of (20,
            // 20) adds 10, giving 80, so the frame is 160 by 160 pixels.
            float size = Mathf.Max(halfWidth, halfHeight);

            // Add padding
            size += Mathf.Max(padding.x, padding.y) * 0.5f;

            // Update UI
            RectTransform rt = highlightImage.rectTransform;
            rt.position = screenCenter;
            rt.sizeDelta = new Vector2(size * 2f, size * 2f);
            rt.localScale = Vector3.one;
        }

        private void UpdateTexts(NetworkPlanet planet)
        {
            // --- Planet Name / Owner ---
            if (planetNameText != null)
            {
                string ownerName = planet.name;
                // The hub planet gets a fixed label instead of an owner lookup.
                if (planet == PlanetManager.Instance.HubPlanet)
                {
                    ownerName = $"<i>THE FORGE</i>";
                }
                else
                {
                    // If no player info is found for OwnerClientId, the label stays the planet's
                    // GameObject name.
                    PlayerInfo? playerInfo = PlayerManager.Instance.GetPlayerInfo(planet.OwnerClientId);
                    if (playerInfo != null) ownerName = playerInfo?.Username.ToString();
                }

                planetNameText.text = ownerName;
            }

            // --- Planet Info ---
            if (planetInfoText != null)
            {
                StringBuilder sb = new StringBuilder();

                sb.AppendLine($"Tiles: {planet.DamageManager.RemainingTiles} / {planet.DamageManager.TotalTiles}");
                // The percent uses default float formatting, so 0.25 shows as 25% while a fraction
                // like one third shows several decimal digits.
                sb.AppendLine($"Fraction: {planet.DamageManager.RemainingTileFraction * 100f}%");

                planetInfoText.text = sb.ToString();
            }
        }
    }
}
