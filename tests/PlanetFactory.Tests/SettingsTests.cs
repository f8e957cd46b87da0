/*
 * Drives the settings menu through GameHarness. It checks that resolution, quality and fullscreen
 * choices take effect on Screen and QualitySettings at once, and that Boot with keepData restores
 * them from PlayerPrefs.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZenleVia.PlanetFactory.Player;

namespace ZenleVia.PlanetFactory.Tests
{
    public class SettingsTests
    {
        private static T Find<T>(string name) where T : Component =>
            Object.FindObjectsByType<T>(FindObjectsSortMode.None).First(c => c.gameObject.name == name);

        [Fact]
        public void ChoicesApplyAtOnceAndAreLoadedAtTheNextStart()
        {
            GameHarness.Boot();
            // Resolution option 1 must give 1600 by 900, quality option 0 the lowest level, and
            // toggle choice 0 windowed mode.
            GameHarness.Run("click Settings", "choose ResolutionDropdown 1", "choose QualityDropdown 0", "choose FullscreenToggle 0");
            Assert.Equal((1600, 900, false, 0), (Screen.width, Screen.height, Screen.fullScreen, QualitySettings.GetQualityLevel()));
            GameHarness.Run("mouse 220 580");
            Assert.Contains("button 'Back' (BackButton) at (220, 580)", Commands.Screen());
            // EndsWith requires that the element reported under the pointer is the Back button's
            // text child.
            Assert.EndsWith("over Text < BackButton", Commands.Screen());

            GameHarness.Boot(keepData: true);
            Assert.Equal((1600, 900, false, 0), (Screen.width, Screen.height, Screen.fullScreen, QualitySettings.GetQualityLevel()));
            GameHarness.Run("click Settings");
            Assert.Equal(1, Find<TMP_Dropdown>("ResolutionDropdown").value);
            Assert.Equal(0, Find<TMP_Dropdown>("QualityDropdown").value);
            Assert.False(Find<Toggle>("FullscreenToggle").isOn);
        }

        [Fact]
        public void AnOutOfRangeSavedResolutionIsIgnored()
        {
            GameHarness.Boot();
            // Writes straight to PlayerPrefs an index beyond the resolution options, so the next
            // start must fall back to 1920 by 1080, which is dropdown entry 2.
            PlayerPrefs.SetInt("Resolution", 7);
            PlayerPrefs.Save();

            GameHarness.Boot(keepData: true);
            GameHarness.Run("click Settings");
            Assert.Equal((1920, 1080), (Screen.width, Screen.height));
            Assert.Equal(2, Find<TMP_Dropdown>("ResolutionDropdown").value);
        }
    }
}
