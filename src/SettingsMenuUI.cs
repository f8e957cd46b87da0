/*
 * Builds a settings panel for screen resolution, quality level and fullscreen, applies each change
 * at once and stores it in PlayerPrefs. On Awake the panel hides, fills its controls from the
 * current screen and quality state, then overrides them with any saved values. The controls only
 * react to input between OnBegin, which wires their listeners and shows the panel, and OnInterrupt
 * or OnFinish, which both run Cleanup to unwire and hide it.
 */
using ZenleVia.UnityUtils.Runtime.ActionStacks.Actions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ZenleVia.PlanetFactory
{
    public class SettingsMenuUI : ActionMB, IMenuAction
    {
        [Header("Settings Menu | Scene References")]
        [SerializeField] private Button backButton;
        [SerializeField] private Toggle fullscreenToggle;
        [SerializeField] private TMP_Dropdown resolutionDropdown;
        [SerializeField] private TMP_Dropdown qualityDropdown;

        /// <summary>
        /// Snapshot of Screen.resolutions taken once in SetupResolutions; dropdown indices and the
        /// saved resolution index both point into it.
        /// </summary>
        private Resolution[] resolutions;

        private const string FULLSCREEN_KEY = "Fullscreen";
        private const string RESOLUTION_KEY = "Resolution";
        private const string QUALITY_KEY = "Quality";

        private void Awake()
        {
            IsDone = false;

            gameObject.SetActive(false);

            // Setup runs before LoadSettings because LoadSettings indexes resolutions and writes
            // into the dropdowns. Listeners are not attached yet, so setting control values here
            // does not write back to PlayerPrefs.
            SetupResolutions();
            SetupQuality();
            SetupFullscreen();

            LoadSettings();
        }

        #region Action Interface

        public override void OnBegin()
        {
            base.OnBegin();

            // The back button only raises IsDone; hiding and removing listeners wait for OnFinish
            // or OnInterrupt.
            backButton.onClick.AddListener(() => IsDone = true);

            fullscreenToggle.onValueChanged.AddListener(SetFullscreen);
            resolutionDropdown.onValueChanged.AddListener(SetResolution);
            qualityDropdown.onValueChanged.AddListener(SetQuality);

            gameObject.SetActive(true);
        }

        public override void OnInterrupt()
        {
            base.OnInterrupt();

            Cleanup();
        }

        public override void OnFinish()
        {
            base.OnFinish();

            Cleanup();
        }

        #endregion

        private void Cleanup()
        {
            // Resetting IsDone lets the next OnBegin start from a not-done state.
            IsDone = false;

            backButton.onClick.RemoveAllListeners();
            fullscreenToggle.onValueChanged.RemoveAllListeners();
            resolutionDropdown.onValueChanged.RemoveAllListeners();
            qualityDropdown.onValueChanged.RemoveAllListeners();

            // The Unity null check skips hiding once the object has been destroyed.
            if (gameObject != null)
            {
                gameObject.SetActive(false);
            }
        }

        #region Actions

        private void SetupResolutions()
        {
            resolutions = Screen.resolutions;
            resolutionDropdown.ClearOptions();

            var currentResolutionIndex = 0;
            var resolutionOptions = new System.Collections.Generic.List<string>();

            for (var i = 0; i < resolutions.Length; i++)
            {
                var option = resolutions[i].width.ToString() + " x " + resolutions[i].height.ToString();
                resolutionOptions.Add(option);

                // Matches on width and height only and keeps scanning, so the last match wins:
                // with 1920 x 1080 at indices 5 and 6 (two refresh rates, say), the dropdown
                // selects 6.
                if (resolutions[i].width == Screen.currentResolution.width &&
                    resolutions[i].height == Screen.currentResolution.height)
                {
                    currentResolutionIndex = i;
                }
            }
            resolutionDropdown.AddOptions(resolutionOptions);
            resolutionDropdown.value = currentResolutionIndex;
            resolutionDropdown.RefreshShownValue();
        }

        private void SetupQuality()
        {
            qualityDropdown.ClearOptions();
            qualityDropdown.AddOptions(new System.Collections.Generic.List<string>(QualitySettings.names));
            qualityDropdown.value = QualitySettings.GetQualityLevel();
            qualityDropdown.RefreshShownValue();
        }

        private void SetupFullscreen()
        {
            fullscreenToggle.isOn = Screen.fullScreen;
        }

        private void SetResolution(int index)
        {
            // Ignores indices outside the snapshot instead of throwing.
            if (index < 0 || index >= resolutions.Length)
                return;

            var res = resolutions[index];
            Screen.SetResolution(res.width, res.height, Screen.fullScreen);
            // Stores the index, not width and height, so it is only meaningful against the same
            // resolution list.
            PlayerPrefs.SetInt(RESOLUTION_KEY, index);
            PlayerPrefs.Save();
        }

        private void SetFullscreen(bool isFullscreen)
        {
            Screen.fullScreen = isFullscreen;
            PlayerPrefs.SetInt(FULLSCREEN_KEY, isFullscreen ? 1 : 0);
            PlayerPrefs.Save();
        }

        private void SetQuality(int index)
        {
            QualitySettings.SetQualityLevel(index);
            PlayerPrefs.SetInt(QUALITY_KEY, index);
            PlayerPrefs.Save();
        }

        private void LoadSettings()
        {
            if (PlayerPrefs.HasKey(QUALITY_KEY))
            {
                var savedQuality = PlayerPrefs.GetInt(QUALITY_KEY);
                QualitySettings.SetQualityLevel(savedQuality);
                qualityDropdown.value = savedQuality;
            }

            if (PlayerPrefs.HasKey(FULLSCREEN_KEY))
            {
                var isFullscreen = PlayerPrefs.GetInt(FULLSCREEN_KEY) == 1;
                Screen.fullScreen = isFullscreen;
                fullscreenToggle.isOn = isFullscreen;
            }

            // Restored after fullscreen because it reads the toggle; an index outside the current
            // list is ignored and the current resolution stays.
            if (PlayerPrefs.HasKey(RESOLUTION_KEY))
            {
                var savedResolutionIndex = PlayerPrefs.GetInt(RESOLUTION_KEY);
                if (savedResolutionIndex >= 0 && savedResolutionIndex < resolutions.Length)
                {
                    var savedResolution = resolutions[savedResolutionIndex];
                    // The toggle holds the restored choice; Screen.fullScreen changes only next frame.
                    Screen.SetResolution(savedResolution.width, savedResolution.height, fullscreenToggle.isOn);
                    resolutionDropdown.value = savedResolutionIndex;
                }
            }
        }

        #endregion
    }
}    
