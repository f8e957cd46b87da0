/*
 * End-to-end tests of rocket attacks between two networked players. Start hosts, joins a second
 * player, delivers a rocket silo onto the host's planet and enters attack mode. SelectAndHover
 * then turns the camera until a chosen planet is selected and one of its tiles sits under the
 * screen centre. The tests fire either by holding the primary button or through console commands.
 * They then check the log text, the silo stock, the rockets in flight and the health of each tile;
 * the last two are read from private fields by reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Unity.Netcode;
using UnityEngine;
using Xunit;
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using ZenleVia.PlanetFactory.Player;

namespace ZenleVia.PlanetFactory.Tests
{
    /// <summary>
    /// Alice hosts, Bob joins as the Join menu does, and Alice attacks through the toolbar, the pointer and the console.
    /// </summary>
    public class AttackTests
    {
        /// <summary>
        /// RocketSilo is the structure id passed to RequestStructureDelivery, and Rocket is the
        /// item id loaded into the silo and picked in attack mode.
        /// </summary>
        private const ushort RocketSilo = 10, Rocket = 5;

        /// <summary>
        /// Player index 0 is the host's planet and index 1 the joined player's; the hub planet
        /// belongs to no player and is used as an invalid target.
        /// </summary>
        private static NetworkPlanet Own => PlayerManager.Instance.GetPlayerPlanet(0);
        private static NetworkPlanet Bob => PlayerManager.Instance.GetPlayerPlanet(1);
        private static NetworkPlanet Hub => PlanetManager.Instance.HubPlanet;

        /// <summary>Runs commands as the player does and returns what they logged.</summary>
        private static string Play(params string[] lines) => GameHarness.Output(() => GameHarness.Run(lines));

        /// <summary>Hosts as Alice, joins Bob over loopback, places a silo on Alice's planet holding the given rockets, and enters attack mode with the rocket.</summary>
        private static RocketSilo Start(int rockets)
        {
            GameHarness.Host("Alice");
            GameHarness.Join("Bob");
            Assert.NotNull(Bob);

            // Takes the first empty tile that has six neighbours, all of them empty, so pentagon
            // tiles and crowded spots are passed over.
            HexTile free = Own.HexSphere.Tiles.First(t => !t.HasContent && t.Neighbors.Count == 6 && t.Neighbors.All(n => !n.HasContent));
            Assert.True(StructureDeliveryManager.Instance.RequestStructureDelivery(RocketSilo, free, 0, 0));
            RocketSilo silo = null;
            // Delivery is not instant: the game is stepped for up to 15 s until the silo appears
            // on the tile, and the out parameter hands it back.
            GameHarness.StepUntil(() => free.GetFirstContentOfType(out silo), 15f);
            // PushItem returns what did not fit, so an empty leftover means all the rockets were
            // stored; Start(0) leaves the silo empty for the refusal tests.
            if (rockets > 0) Assert.True(silo.PushItem(new ItemStack(Rocket, rockets)).IsEmpty);
            Play("click T", "click Rocket");
            return silo;
        }

        /// <summary>
        /// Gives 0 when the silo holds no rocket stack at all.
        /// </summary>
        private static int Rockets(RocketSilo silo) => silo.TryGetRockets(Rocket, out ItemStack stack) ? stack.quantity : 0;

        /// <summary>Current health of every tile of the planet, by tile id.</summary>
        private static Dictionary<int, int> Health(NetworkPlanet planet) =>
            ((NetworkList<TileStatusInfo>)typeof(PlanetDamageManager).GetField("tileInfo", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(planet.DamageManager)).ToList().ToDictionary(i => i.TileId, i => i.CurrentHealth);

        /// <summary>
        /// The count of entries in WeaponManager's private attackVisuals map serves as the number
        /// of rockets still in flight.
        /// </summary>
        private static int Flying() =>
            ((Dictionary<ulong, GameObject>)typeof(WeaponManager).GetField("attackVisuals", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(WeaponManager.Instance)).Count;

        /// <summary>
        /// Turns the camera until the planet is under the pointer, selects it with a press (the camera then centres it),
        /// and points at the middle of the screen, over it.
        /// </summary>
        private static HexTile SelectAndHover(NetworkPlanet planet)
        {
            // Gives up after 40 passes, each of which either clicks the planet or turns the
            // camera.
            for (int turn = 0; InteractionManager.Instance.SelectedPlanet != planet; turn++)
            {
                Assert.True(turn < 40, "The planet never came under the pointer.");
                Vector3 p = Camera.main.WorldToScreenPoint(planet.transform.position);
                // z > 0 means the planet is in front of the camera; x and y are checked against a
                // 1920 x 1080 screen.
                if (p.z > 0 && p.x > 0 && p.x < 1920 && p.y > 0 && p.y < 1080)
                {
                    Play(GameHarness.Aim(planet.transform.position));
                    // The press is only made when a tile of the planet is actually hovered;
                    // otherwise the camera is turned below, like when the planet is off screen.
                    if (InteractionManager.Instance.GetHoveredTile(planet.HexSphere, out _))
                    {
                        Play("key <Mouse>/leftButton", "wait 1");
                        continue;
                    }
                }
                Play("key <Keyboard>/a 0.2", "wait 1");
            }
            HexTile tile = null;
            // 960, 540 is the centre of the 1920 x 1080 screen, where the selected planet is
            // centred.
            Play("mouse 960 540", "wait 3");
            GameHarness.StepUntil(() => InteractionManager.Instance.GetHoveredTile(planet.HexSphere, out tile), 10f);
            return tile;
        }

        [Fact]
        public void AFiredRocketLeavesTheSiloFliesAndDamagesTheTileAndItsRingByTheFalloffRule()
        {
            RocketSilo silo = Start(3);
            HexTile target = SelectAndHover(Bob);
            var weapon = (WeaponItemData)ItemDatabase.Instance.GetData(Rocket);
            // Maps each tile within WeaponAOE steps of the target to its ring depth.
            Dictionary<HexTile, int> rings = Bob.HexSphere.GetNeighborsWithinDepth(target, weapon.WeaponAOE);
            // Puts the target itself in the map at depth 0 so that it takes full Damage; the
            // indexer adds or overwrites the entry either way.
            rings[target] = 0;
            Dictionary<int, int> before = Health(Bob);

            string log = Play("key <Mouse>/leftButton 0.5");
            Assert.Contains("Attack result: Attack launched successfully.", log);
            // Three rockets were loaded, so firing once leaves 2, while one visual is in flight
            // and no tile has been damaged yet.
            Assert.Equal(2, Rockets(silo));
            Assert.Equal(1, Flying());
            Assert.Equal(before, Health(Bob));

            // Damage lands only when the flight ends, which must happen within 5 s without any
            // error being logged.
            Assert.DoesNotContain("[Error]", GameHarness.Output(() => GameHarness.StepUntil(() => Flying() == 0, 5f)));
            // The impact leaves exactly one particle system, and it is gone again 1.5 s later.
            Assert.Single(UnityEngine.Object.FindObjectsByType<ParticleSystem>(FindObjectsSortMode.None));
            GameHarness.Step(1.5f);
            Assert.Empty(UnityEngine.Object.FindObjectsByType<ParticleSystem>(FindObjectsSortMode.None));
            Dictionary<int, int> after = Health(Bob);
            foreach (var (id, health) in before)
            {
                HexTile tile = Bob.HexSphere.GetTile(id);
                // Falloff example with Damage 100, WeaponAOE 2 and FalloffStrength 1: depth 0
                // gives 100, depth 1 gives 100 * (1 - 1/3) = 66.7, rounded to 67, and depth 2
                // gives 33.3, rounded to 33; tiles outside the rings get 0.
                int damage = rings.TryGetValue(tile, out int depth)
                    ? Mathf.RoundToInt(weapon.Damage * Mathf.Pow(1f - (float)depth / (weapon.WeaponAOE + 1), weapon.FalloffStrength))
                    : 0;
                // Health is clamped at 0, and a tile counts as destroyed exactly when its health
                // reaches 0.
                Assert.Equal(Math.Max(0, health - damage), after[id]);
                Assert.Equal(after[id] == 0, tile.IsDestroyed);
            }
            Assert.Equal(after.Count(h => h.Value > 0), Bob.DamageManager.RemainingTiles);
        }

        [Fact]
        public void ATileBroughtToZeroIsDestroyedWithWhatStoodOnIt()
        {
            Start(0);
            var weapon = (WeaponItemData)ItemDatabase.Instance.GetData(Rocket);
            // Picks a tile with a resource feature whose biome can be damaged and whose default
            // health is no more than one rocket's Damage, so a single direct hit brings it to
            // zero.
            HexTile target = Bob.HexSphere.Tiles.First(t => t.AllContents.Any(c => c is ResourceFeature) && t.Data.Biome.IsDamageable && t.Data.Biome.TileDefaultHealth <= weapon.Damage);
            Component[] contents = target.AllContents.OfType<Component>().ToArray();
            Assert.NotEmpty(contents);
            int remaining = Bob.DamageManager.RemainingTiles;

            Assert.Contains("Attack launched successfully.", Play($"console test_attack Rocket Bob {target.Data.ID}", "wait 5"));
            Assert.True(target.IsDestroyed);
            Assert.False(target.HasContent);
            // Unity's overloaded == makes a destroyed object compare equal to null, which
            // Assert.Null, checking the plain reference, would not see.
            Assert.All(contents, c => Assert.True(c == null));
            Assert.True(Bob.DamageManager.RemainingTiles < remaining);
        }

        [Fact]
        public void EachRefusalGivesItsResultAndChangesNothing()
        {
            RocketSilo silo = Start(0);
            Dictionary<int, int>[] before = { Health(Own), Health(Bob), Health(Hub) };
            // Each refusal must log its result, launch nothing and leave the health of all three
            // planets unchanged.
            void Refused(string result)
            {
                Assert.Contains($"Attack result: {result}", Play("key <Mouse>/leftButton 0.5", "wait 2"));
                Assert.Equal(0, Flying());
                Assert.Equal(before, new[] { Health(Own), Health(Bob), Health(Hub) });
            }

            SelectAndHover(Hub);
            Refused("The target player is invalid.");
            SelectAndHover(Bob);
            Refused("No rockets available in the silo.");
            // Rockets are loaded before the own-planet attempt so that its refusal is not masked
            // by the empty-silo one, and the check below shows none were spent.
            Assert.True(silo.PushItem(new ItemStack(Rocket, 2)).IsEmpty);
            SelectAndHover(Own);
            Refused("Cannot attack your own planet.");
            Assert.Equal(2, Rockets(silo));

            // Escape leaves attack mode, and the toolbar's T button is back on screen.
            Play("key <Keyboard>/escape");
            Assert.Contains("button 'T'", Play("screen"));
        }

        [Fact]
        public void TheTestCommandsAnswerAndComplete()
        {
            Start(0);
            // A line ending in a tab prints completions instead of running a command; bypass
            // validation is toggled twice, so it ends up back in its first state.
            string log = Play("console test_attack Nothing Bob 10", "console destroy_tile Nobody 5",
                "console weaponmanager_toggle_bypass_validation", "console weaponmanager_toggle_bypass_validation",
                "console test_projectile_path 0 1", "console test_attack R\t", "console test_attack Rocket B\t", "console destroy_tile B\t");
            Assert.Contains("Weapon 'Nothing' not found.", log);
            Assert.Contains("Player 'Nobody' not found.", log);
            Assert.Contains("Bypass validation is now enabled.", log);
            Assert.Contains("Bypass validation is now disabled.", log);
            Assert.Contains("ProjectilePathTest command executed.", log);
            // The completion lines end right after "rocket" and "Bob", the values offered for the
            // weapon and player arguments.
            Assert.Contains("rocket\n", log);
            Assert.Contains("Bob\n", log);

            Assert.Contains("Tile 5 destroyed on player 'Bob' planet.", Play("console destroy_tile Bob 5"));
            Assert.True(Bob.HexSphere.GetTile(5).IsDestroyed);

            // A destroyed tile is no longer under the pointer; its neighbour still is.
            Play("mouse 960 540");
            Assert.True(InteractionManager.Instance.GetHoveredTile(Own.HexSphere, out HexTile hovered));
            Play($"console destroy_tile Alice {hovered.Data.ID}");
            Assert.True(InteractionManager.Instance.GetHoveredTile(Own.HexSphere, out HexTile after) && after != hovered);
            Play(GameHarness.Aim(hovered.Neighbors[0].WorldPosition));
            Assert.True(InteractionManager.Instance.GetHoveredTile(Own.HexSphere, out after) && after == hovered.Neighbors[0]);
            // Leaving attack mode through its button brings back the T button, as escape does.
            Play("click Exit Attack Mode");
            Assert.Contains("button 'T'", Play("screen"));
        }
    }
}
