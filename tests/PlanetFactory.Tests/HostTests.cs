/*
 * Drives hosting end to end through GameHarness.Host and then checks what PlayerManager and
 * PlanetManager hold. After hosting there should be one player record, and client 0 should have a
 * spawned player and planet. Terrain should depend only on the seed, resource features should
 * follow each ResourceConfig's placement rules, and a connection that never went through approval
 * should get nothing. Where the needed state has no public accessor, the tests reach private
 * members by reflection.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using ZenleVia.PlanetFactory.Player;
using ZenleVia.PlanetFactory.HexSphere.Tiles;

namespace ZenleVia.PlanetFactory.Tests
{
    public class HostTests
    {
        [Fact]
        public void HostingGivesTheHostAPlayerAndAPlanetUnderItsName()
        {
            GameHarness.Host("Alice");

            // Assert.Single both checks that there is exactly one record and returns it, so a
            // duplicate registration of the host would fail here.
            PlayerInfo info = Assert.Single(PlayerManager.Instance.GetAllPlayerInfo());
            Assert.Equal("Alice", info.Username.ToString());
            var objects = PlayerManager.Instance.GetPlayerObjects(0).Value;
            Assert.NotNull(objects.player);
            // The planet is looked up once by client 0 and once by name then client id, and
            // Assert.Same compares references, so both routes must reach the same spawned object.
            Assert.Same(objects.planet, PlayerManager.Instance.GetPlayerPlanet(PlayerManager.Instance.GetPlayerInfoByName("Alice").Value.ClientId));
            Assert.Equal(642, objects.planet.HexSphere.Tiles.Count());
            // The host's own planet must be a separate object from the hub planet.
            Assert.NotEqual(objects.planet, PlanetManager.Instance.HubPlanet);
            string screen = Commands.Screen();
            // Once hosting has started, the main-menu button must be gone and the build toolbar
            // button must be on screen.
            Assert.DoesNotContain("Start Host", screen);
            Assert.Contains("button 'B' (ToolbarButton_Build Mode)", screen);
        }

        /// <summary>
        /// Hosts afresh with the given seed and returns one line per tile. Lines are sorted by tile
        /// ID so the comparison does not depend on enumeration order, and heights are formatted to
        /// three decimals.
        /// </summary>
        private static string[] Terrain(int seed)
        {
            GameHarness.Host("Alice", seed);
            return PlayerManager.Instance.GetPlayerPlanet(0).HexSphere.Tiles
                .OrderBy(t => t.Data.ID)
                .Select(t => $"{t.Data.ID} {t.Data.Biome.name} {t.Data.Height:0.000}")
                .ToArray();
        }

        [Fact]
        public void TheSameSeedGivesTheSamePlanet()
        {
            Assert.Equal(Terrain(7), Terrain(7));
            // A different seed must change at least one tile's biome or formatted height.
            Assert.NotEqual(Terrain(7), Terrain(8));
        }

        [Fact]
        public void ResourceFeaturesLandOnlyOnAllowedTilesInWholeClusters()
        {
            GameHarness.Host("Alice");
            NetworkPlanet planet = PlayerManager.Instance.GetPlayerPlanet(0);
            // resourceConfigs is private on NetworkPlanet, so it is read by reflection; renaming
            // that field breaks this line at run time rather than at compile time.
            var configs = (PlanetResourceGenerator.ResourceConfig[])typeof(NetworkPlanet)
                .GetField("resourceConfigs", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(planet);
            var features = planet.GetComponentsInChildren<ResourceFeature>();
            Assert.NotEmpty(features);

            foreach (var config in configs)
            {
                HexTile[] tiles = features.Where(f => f.ID == config.FeatureDefinition.Value.ID).Select(f => f.OriginTile).ToArray();
                // Features come in whole clusters: with a clusterSize of 3, six matching features
                // pass and seven fail.
                Assert.Equal(0, tiles.Length % config.clusterSize);
                Assert.All(tiles, t => Assert.Equal(config.Biome, t.Data.Biome));
                // Inland features need every neighbour in the same biome, while Edge features need
                // at least one neighbour in another biome.
                if (config.resourceLocation == PlanetResourceGenerator.ResourceConfig.ResourceLocation.Inland)
                    Assert.All(tiles, t => Assert.All(t.Neighbors, n => Assert.Equal(config.Biome, n.Data.Biome)));
                if (config.resourceLocation == PlanetResourceGenerator.ResourceConfig.ResourceLocation.Edge)
                    Assert.All(tiles, t => Assert.Contains(t.Neighbors, n => n.Data.Biome != config.Biome));
            }
            // Comparing the count with the count of distinct origin tiles proves that no two
            // features share a tile.
            Assert.Equal(features.Length, features.Select(f => f.OriginTile).Distinct().Count());
        }

        [Fact]
        public void AClientWithoutApprovalGetsNoPlayer()
        {
            GameHarness.Host("Alice");

            // Calls the private OnClientConnected directly with client id 9, skipping the
            // connection approval that normally comes first; PlayerManager must then create no
            // record or objects for that id.
            typeof(PlayerManager).GetMethod("OnClientConnected", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(PlayerManager.Instance, new object[] { 9ul });

            Assert.Single(PlayerManager.Instance.GetAllPlayerInfo());
            Assert.Null(PlayerManager.Instance.GetPlayerObjects(9));
        }
    }
}
