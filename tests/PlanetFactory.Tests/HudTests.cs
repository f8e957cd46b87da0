/*
 * Exercises the in-game HUD and camera by feeding scripted input through GameHarness.Run: pointer
 * positions in screen pixels, key presses with optional hold times, and waits in seconds.
 * Afterwards the tests read InteractionManager, CameraManager, the main camera and the text
 * returned by Commands.Screen. Every test hosts as Alice first. The static properties re-read the
 * singletons on each access, so Own and Hub always refer to the planets created by the latest Host
 * call.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using ZenleVia.PlanetFactory.Player;

namespace ZenleVia.PlanetFactory.Tests
{
    public class HudTests
    {
        private static NetworkPlanet Own => PlayerManager.Instance.GetPlayerPlanet(0);
        private static NetworkPlanet Hub => PlanetManager.Instance.HubPlanet;
        private static Transform CameraTransform => Camera.main.transform;

        [Fact]
        public void TheHoveredTileIsTheOneUnderThePointerOnThatSphereOnly()
        {
            GameHarness.Host("Alice");
            HexSphere.HexSphere sphere = Own.HexSphere;
            // Picks the tile whose outward direction from the planet centre points most directly
            // back toward the camera, so an aimed ray hits it near the middle of the visible face
            // rather than at the rim.
            HexTile facing = sphere.Tiles.OrderByDescending(t => Vector3.Dot(
                (Own.transform.TransformPoint(t.Data.CenterPosition) - Own.transform.position).normalized,
                -CameraTransform.forward)).First();

            // Aim turns a world position into pointer commands, and the hovered tile must then be
            // exactly the picked one.
            GameHarness.Run(GameHarness.Aim(Own.transform.TransformPoint(facing.Data.CenterPosition)));
            Assert.True(InteractionManager.Instance.GetHoveredTile(sphere, out HexTile tile));
            Assert.Same(facing, tile);

            // Moves the pointer near the bottom-left corner, away from any planet, so no tile is
            // hovered.
            GameHarness.Run("mouse 5 1075");
            Assert.False(InteractionManager.Instance.GetHoveredTile(sphere, out _));
            // Hover is reported per sphere: with the pointer on the hub, asking about Own's sphere
            // gives false while asking about the hub's sphere gives true.
            GameHarness.Run(GameHarness.Aim(Hub.transform.position));
            Assert.False(InteractionManager.Instance.GetHoveredTile(sphere, out _));
            Assert.True(InteractionManager.Instance.GetHoveredTile(Hub.HexSphere, out _));
        }

        [Fact]
        public void APrimaryPressSelectsAHoveredPlanetOtherThanTheSelectedOne()
        {
            GameHarness.Host("Alice");
            int changes = 0;
            // Counting OnSelectedPlanetChanged calls proves that clicking the already selected
            // planet or empty space raises no event.
            InteractionManager.Instance.OnSelectedPlanetChanged += _ => changes++;

            // Clicking the screen centre, where the camera faces Own, and then clicking an empty
            // corner must leave Own selected with no event raised.
            GameHarness.Run("mouse 960 540", "key <Mouse>/leftButton", "mouse 5 1075", "key <Mouse>/leftButton");
            Assert.Same(Own, InteractionManager.Instance.SelectedPlanet);
            Assert.Equal(0, changes);

            GameHarness.Run(GameHarness.Aim(Hub.transform.position));
            // Hovering a planet other than the selected one shows its info panel, and moving the
            // pointer off it hides the panel again.
            Assert.Contains("PlanetName: <i>THE FORGE</i>", Commands.Screen());
            Assert.Contains("Tiles: 642 / 642", Commands.Screen());
            GameHarness.Run("mouse 960 540");
            Assert.DoesNotContain("PlanetName", Commands.Screen());
            // The two-second wait gives the camera time to travel to the newly selected planet
            // before its distance and direction are checked.
            GameHarness.Run(GameHarness.Aim(Hub.transform.position), "key <Mouse>/leftButton", "wait 2");
            Assert.Same(Hub, InteractionManager.Instance.SelectedPlanet);
            Assert.Equal(1, changes);
            Assert.DoesNotContain("THE FORGE", Commands.Screen());
            Assert.Same(Hub.transform, CameraManager.Instance.TargetTransform);
            // The camera must end 10 units from the hub to one decimal place and face it; a dot
            // product above 0.999 means less than about 2.6 degrees off.
            Assert.Equal(10f, Vector3.Distance(CameraTransform.position, Hub.transform.position), 1);
            Assert.True(Vector3.Dot(CameraTransform.forward, (Hub.transform.position - CameraTransform.position).normalized) > 0.999f);
        }

        [Fact]
        public void TheDefaultToolbarHasOneButtonPerBindingAndItsHotkeyClicksIt()
        {
            GameHarness.Host("Alice");
            ToolbarButton[] buttons = Object.FindFirstObjectByType<ToolbarUI>().GetComponentsInChildren<ToolbarButton>();
            // Names and hotkey labels are compared as ordered sequences, so reordering the
            // bindings fails these checks.
            Assert.Equal(new[] { "ToolbarButton_Build Mode", "ToolbarButton_Attack Mode", "ToolbarButton_Camera Mode" }, buttons.Select(b => b.name));
            Assert.Equal(new[] { "B", "T", "C" }, buttons.Select(b => b.GetComponentInChildren<TMP_Text>().text));
            int clicks = 0;
            // A listener on the third button counts clicks, so pressing C must go through that
            // button's onClick exactly once and also leave the camera in FreeCamMode.
            buttons[2].onClick.AddListener(() => clicks++);

            GameHarness.Run("key <Keyboard>/c");
            Assert.Equal(1, clicks);
            Assert.IsType<FreeCamMode>(CameraManager.Instance.CurrentAction);
        }

        [Fact]
        public void TheFreeCameraMovesWithTheMoveKeysAndTogglesBackToTheOrbit()
        {
            GameHarness.Host("Alice");
            GameHarness.Run("key <Keyboard>/c", "mouse 700 300");
            Vector3 start = CameraTransform.position, look = CameraTransform.forward;

            // Moving the pointer with no button held must not turn the view; a right-button drag
            // must turn it by more than 5 degrees without moving the camera.
            GameHarness.Run("mouse 900 400");
            Assert.Equal(look, CameraTransform.forward);
            GameHarness.Run("hold <Mouse>/rightButton", "mouse 700 400", "wait 0.1", "release <Mouse>/rightButton");
            Assert.True(Vector3.Angle(look, CameraTransform.forward) > 5f);
            Assert.Equal(start, CameraTransform.position);

            // Holding W and then E for half a second each must carry the camera more than 4 units
            // along both world up and its forward direction.
            GameHarness.Run("key <Keyboard>/w 0.5", "key <Keyboard>/e 0.5");
            Vector3 moved = CameraTransform.position - start;
            Assert.True(Vector3.Dot(moved, Vector3.up) > 4f);
            Assert.True(Vector3.Dot(moved, CameraTransform.forward) > 4f);

            // Pressing C again returns to OrbitCameraMode, and after two seconds the camera is
            // back within 0.05 units of where the free camera started.
            GameHarness.Run("key <Keyboard>/c", "wait 2");
            Assert.IsType<OrbitCameraMode>(CameraManager.Instance.CurrentAction);
            Assert.True(Vector3.Distance(start, CameraTransform.position) < 0.05f);
        }

        [Fact]
        public void TheOrbitTurnsWithMoveRollsWithADragAndZoomsBetweenItsLimits()
        {
            GameHarness.Host("Alice");
            Vector3 start = CameraTransform.position;
            // Re-measures on every call, so each assertion sees the camera's current distance from
            // Own.
            float Distance() => Vector3.Distance(CameraTransform.position, Own.transform.position);
            // The hub's screen position is recorded before any input, so the roll can later be
            // measured against it.
            Vector2 centre = new Vector2(960f, 540f), hub = Camera.main.WorldToScreenPoint(Hub.transform.position);

            // A middle-button drag rolls the view about the screen centre. The hub's screen
            // position must move more than 50 pixels while its distance from the centre stays
            // within 5 pixels, and the camera stays 10 units from Own.
            GameHarness.Run("mouse 960 540", "hold <Mouse>/middleButton", "mouse 1060 640", "wait 0.2", "mouse 1160 740", "release <Mouse>/middleButton", "wait 1");
            Vector2 rolled = Camera.main.WorldToScreenPoint(Hub.transform.position);
            Assert.True((rolled - hub).magnitude > 50f);
            Assert.InRange((rolled - centre).magnitude, (hub - centre).magnitude - 5f, (hub - centre).magnitude + 5f);
            Assert.Equal(10f, Distance(), 1);

            // Holding D for one second orbits the camera more than 3 units from its start while it
            // keeps its distance from Own.
            GameHarness.Run("key <Keyboard>/d 1", "wait 1");
            Assert.True(Vector3.Distance(start, CameraTransform.position) > 3f);
            Assert.Equal(10f, Distance(), 1);
            // The sun's light follows, shining from the camera toward the sun position at the origin.
            Assert.True(Vector3.Dot(Object.FindFirstObjectByType<Light>().transform.forward, -CameraTransform.position.normalized) > 0.99f);

            // One scroll step zooms from 10 to 8 units, checked to whole units. Scrolls of 100 in
            // either direction stop at MinDistance and MaxDistance, and the zoom out is given two
            // seconds.
            GameHarness.Run("scroll 1", "wait 1");
            Assert.Equal(8f, Distance(), 0);
            GameHarness.Run("scroll 100", "wait 1");
            Assert.Equal(CameraManager.Instance.MinDistance, Distance(), 1);
            GameHarness.Run("scroll -100", "wait 2");
            Assert.Equal(CameraManager.Instance.MaxDistance, Distance(), 1);
        }

        [Fact]
        public void HoveringAToolbarButtonShowsItsTooltipNearThePointer()
        {
            GameHarness.Host("Alice");
            // With the pointer over the camera button, the tooltip title is reported at (490,
            // 230), which is offset by (200, 160) from the pointer at (290, 70).
            GameHarness.Run("mouse 290 70");
            string screen = Commands.Screen();
            Assert.Contains("over ToolbarButton_Camera Mode", screen);
            Assert.Contains("text  TooltipTitle: Camera Mode at (490, 230)", screen);

            GameHarness.Run("mouse 1000 300");
            Assert.DoesNotContain("TooltipTitle", Commands.Screen());
        }
    }
}
