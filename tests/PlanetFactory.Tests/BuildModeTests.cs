/*
 * Build-mode tests on the host's planet: the player aims with the pointer and uses the build
 * hotkey, the toolbar clicks and mouse-button holds of a real player. They check that a long
 * enough hold charges the cost and leaves a pending proxy, which turns into the structure when
 * delivery ends. They also check that refused placements change nothing, that removal refunds half
 * the cost, and that cancelling a pending delivery gives everything back. Facing and AimAtADeposit
 * pick tiles on screen, turning the camera where needed.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using ZenleVia.PlanetFactory.Player;

namespace ZenleVia.PlanetFactory.Tests
{
    /// <summary>
    /// Build mode on the host's own planet, driven by the player's commands: a new player starts with
    /// 60 iron plates and 40 wood; a processing factory costs 10 plates and 5 wood and is delivered in 5 s.
    /// </summary>
    public class BuildModeTests
    {
        /// <summary>
        /// Drill and ProcessingFactory are structure ids for placement; IronPlate and Wood are item
        /// ids counted in PlayerResources, so Wood and Drill sharing the value 1 is no clash.
        /// </summary>
        private const ushort Drill = 1, ProcessingFactory = 3, IronPlate = 4, Wood = 1;

        private static NetworkPlanet Own => PlayerManager.Instance.GetPlayerPlanet(0);

        private static int Quantity(ushort item) =>
            Object.FindFirstObjectByType<PlayerResources>().Resources.FirstOrDefault(s => (ushort)s.itemID == item).quantity;

        /// <summary>The free tile facing the camera most squarely.</summary>
        private static HexTile Facing() => Own.HexSphere.Tiles
            .Where(t => !t.HasContent)
            .OrderByDescending(t => Vector3.Dot((t.WorldPosition - Own.transform.position).normalized, -Camera.main.transform.forward))
            .First();

        /// <summary>Points at a resource feature of the own planet, turning the camera until one is in plain view.</summary>
        private static HexTile AimAtADeposit()
        {
            for (int turn = 0; turn < 40; turn++)
            {
                foreach (HexTile tile in Own.HexSphere.Tiles.Where(t => t.GetFirstContentOfType(out ResourceFeature _)))
                {
                    Vector3 p = Camera.main.WorldToScreenPoint(tile.WorldPosition);
                    // Only tiles in front of the camera and inside a window kept clear of the
                    // screen edges are tried.
                    if (p.z <= 0 || p.x < 450 || p.x > 1900 || p.y < 150 || p.y > 1000) continue;
                    GameHarness.Run(GameHarness.Aim(tile.WorldPosition));
                    if (InteractionManager.Instance.GetHoveredTile(Own.HexSphere, out HexTile hovered) && hovered == tile) return tile;
                }
                GameHarness.Run("key <Keyboard>/a 0.2", "wait 1");
            }
            // Fails the test after 40 camera turns without a deposit under the pointer.
            throw new Xunit.Sdk.XunitException("No resource feature came into view.");
        }

        /// <summary>Hosts, enters build mode, selects the processing factory and points at a free tile.</summary>
        private static HexTile AimAFactoryAtAFreeTile()
        {
            GameHarness.Host("Alice");
            HexTile tile = Facing();
            GameHarness.Run("key <Keyboard>/b", "click Processing Factory", GameHarness.Aim(tile.WorldPosition));
            // The chosen tile must already count as a valid spot before any test presses the
            // button.
            Assert.True(Object.FindFirstObjectByType<BuildMode>().IsValidPlacement);
            return tile;
        }

        [Fact]
        public void AHeldPrimaryActionPlacesTheSelectedStructureAfterDeliveryAndChargesItsCost()
        {
            HexTile tile = AimAFactoryAtAFreeTile();
            // Turned back while pointing at no tile, it faces the tile's last neighbour once it points at one again.
            GameHarness.Run("mouse 1800 300", "key <Keyboard>/leftShift+<Keyboard>/r", GameHarness.Aim(tile.WorldPosition));

            // A 0.2 s hold is too short to place: nothing appears and nothing is charged.
            GameHarness.Run("key <Mouse>/leftButton 0.2", "wait 0.5");
            Assert.False(tile.HasContent);
            Assert.Equal(60, Quantity(IronPlate));

            GameHarness.Run("key <Mouse>/leftButton 1");
            // The factory costs 10 plates and 5 wood, so 60 drops to 50 and 40 to 35 as soon as
            // the hold succeeds, before delivery ends.
            Assert.Equal(50, Quantity(IronPlate));
            Assert.Equal(35, Quantity(Wood));
            Assert.True(tile.GetFirstContentOfType(out PendingStructureProxy _));

            GameHarness.Run("wait 5");
            Assert.True(tile.GetFirstContentOfType(out ProcessingFactory factory));
            // Count - 1 is 5 on a hexagon and 4 on a pentagon, so the check holds whichever tile
            // Facing picked.
            Assert.Equal(tile.Neighbors.Count - 1, factory.FacingNeighborIndex);
            Assert.False(tile.GetFirstContentOfType(out PendingStructureProxy _));
        }

        [Fact]
        public void AnUnaffordableOrRuleBreakingPlacementChangesNothing()
        {
            GameHarness.Host("Alice");
            GameHarness.Run("key <Keyboard>/b", "click Processing Factory");
            HexTile deposit = AimAtADeposit();
            HexTile free = Facing();
            BuildMode buildMode = Object.FindFirstObjectByType<BuildMode>();

            // Tries the factory on the deposit, then a drill on a free tile with no resource; both
            // are refused.
            GameHarness.Run("key <Mouse>/leftButton 1", "click Drill", GameHarness.Aim(free.WorldPosition), "key <Mouse>/leftButton 1", "wait 6");
            Assert.False(buildMode.IsValidPlacement);
            Assert.False(free.HasContent);
            Assert.False(deposit.GetFirstContentOfType(out ProcessingFactory _));
            string log = GameHarness.Output(() => buildMode.Place(Drill, free, 0));
            Assert.Contains("refused: Required content missing on tile", log);

            // Leaves 5 plates, fewer than the factory's 10.
            Object.FindFirstObjectByType<PlayerResources>().RemoveResource(IronPlate, 55);
            GameHarness.Run("click Processing Factory", "key <Mouse>/leftButton 1");
            Assert.False(buildMode.IsValidPlacement);
            Assert.Contains("refused: Not enough resources", GameHarness.Output(() => buildMode.Place(ProcessingFactory, free, 0)));
            GameHarness.Run("wait 6");
            Assert.False(free.HasContent);
            // Neither refused attempt charged anything: the 5 plates and 40 wood are what was left
            // before them.
            Assert.Equal(5, Quantity(IronPlate));
            Assert.Equal(40, Quantity(Wood));
        }

        [Fact]
        public void RemovalDespawnsTheStructureAndRefundsHalfItsCostRounded()
        {
            HexTile tile = AimAFactoryAtAFreeTile();
            GameHarness.Run("key <Mouse>/leftButton 1", "wait 5");
            Assert.True(tile.GetFirstContentOfType(out ProcessingFactory factory));

            GameHarness.Run("key <Mouse>/rightButton 1");
            Assert.False(tile.HasContent);
            // Unity's overloaded == shows the despawned factory as null.
            Assert.True(factory == null);
            // Half of 10 plates is 5, so 50 becomes 55; half of 5 wood is 2.5, which comes back as
            // 2, so 35 becomes 37.
            Assert.Equal(55, Quantity(IronPlate));
            Assert.Equal(37, Quantity(Wood));
        }

        [Fact]
        public void ACancelledDeliverySpawnsNothingAndFreesTheTile()
        {
            HexTile tile = AimAFactoryAtAFreeTile();
            // Right-clicking while the delivery is pending cancels it and refunds the full cost.
            GameHarness.Run("key <Mouse>/leftButton 1", "key <Mouse>/rightButton 1");
            Assert.False(tile.HasContent);
            Assert.Equal(60, Quantity(IronPlate));
            Assert.Equal(40, Quantity(Wood));

            GameHarness.Run("wait 5");
            Assert.Null(Object.FindFirstObjectByType<ProcessingFactory>());
            // The freed tile is a valid spot again.
            Assert.True(Object.FindFirstObjectByType<BuildMode>().IsValidPlacement);
        }
    }
}
