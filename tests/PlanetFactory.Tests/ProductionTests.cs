/*
 * Builds small production layouts on the host's planet with seed 42 and checks their output over
 * simulated time. Structures are ordered through StructureDeliveryManager, and the test steps the
 * game until each one lands on its tile. Placement helpers work only on tile neighbour lists,
 * where indices i and (i + 3) % 6 are opposite sides of a hexagon. Belt contents are read from
 * private fields by reflection. PushItem returns the part of a stack that was not accepted, and
 * PullItem returns what was taken.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using Xunit;
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.HexSphere.Tiles;

namespace ZenleVia.PlanetFactory.Tests
{
    /// <summary>
    /// The production chain on the host's own planet; structures land through StructureDeliveryManager.
    /// </summary>
    public class ProductionTests
    {
        /// <summary>
        /// These database IDs must match the structure and item databases; if those are renumbered,
        /// these constants have to change with them.
        /// </summary>
        private const ushort Drill = 1, ProcessingFactory = 3, Generator = 5, Conveyor = 6, ConveyorMerger = 7, ConveyorSplitter = 8, SpaceElevator = 9, ItemSink = 11;
        private const ushort IronOre = 2, Coal = 3, IronPlate = 4;

        /// <summary>Hosts as Alice and returns her planet.</summary>
        private static NetworkPlanet HostPlanet()
        {
            GameHarness.Host("Alice", 42);
            return PlayerManager.Instance.GetPlayerPlanet(0);
        }

        /// <summary>An empty hexagon.</summary>
        private static bool Free(HexTile tile) => !tile.HasContent && tile.Neighbors.Count == 6;

        /// <summary>Empty hexagons whose neighbours are empty hexagons too.</summary>
        private static IEnumerable<HexTile> FreeTiles(NetworkPlanet planet) => planet.HexSphere.Tiles.Where(t => Free(t) && t.Neighbors.All(Free)).OrderBy(t => t.Data.ID);

        /// <summary>Each iron ore deposit (where a drill may stand) with each empty hexagon next to it.</summary>
        private static IEnumerable<(HexTile d, HexTile n)> Exits(NetworkPlanet planet) =>
            from f in planet.GetComponentsInChildren<ResourceFeature>() where f.ResourceItem.Value.ItemID == IronOre
            from n in f.OriginTile.Neighbors where Free(n) select (f.OriginTile, n);

        /// <summary>The tile past <paramref name="to"/> on the straight line from its neighbour <paramref name="from"/>.</summary>
        private static HexTile Ahead(HexTile from, HexTile to) => to.Neighbors[(to.Neighbors.IndexOf(from) + 3) % 6];

        /// <summary>The neighbours of <paramref name="tile"/> that neither are nor touch any of <paramref name="from"/>.</summary>
        private static IEnumerable<HexTile> Away(HexTile tile, params HexTile[] from) =>
            tile.Neighbors.Where(t => from.All(f => t != f && !f.Neighbors.Contains(t)));

        /// <summary>Orders a structure onto the tile, facing its neighbour <paramref name="facing"/>, and waits until it lands.</summary>
        private static T Deliver<T>(ushort structureId, HexTile tile, HexTile facing = null) where T : class
        {
            // The facing neighbour becomes an index into tile.Neighbors, or 0 when none is given.
            // A refused request fails here at once instead of waiting out the timeout.
            Assert.True(StructureDeliveryManager.Instance.RequestStructureDelivery(structureId, tile, facing == null ? 0 : tile.Neighbors.IndexOf(facing), 0));
            T placed = null;
            // Steps simulated time for up to 15 seconds until the tile holds content of type T,
            // which is written into placed through the out argument.
            GameHarness.StepUntil(() => tile.GetFirstContentOfType(out placed), 15f);
            return placed;
        }

        private static string Status(Component structure) => structure.GetComponentInChildren<TextMeshPro>().text;

        /// <summary>
        /// Returns the text logged by the screen command rather than calling Commands.Screen
        /// directly.
        /// </summary>
        private static string Screen() => GameHarness.Output(() => GameHarness.Run("screen"));

        [Fact]
        public void ACollectorOnAFeatureProducesItsItemAtTheFeaturesRate()
        {
            NetworkPlanet planet = HostPlanet();
            ResourceFeature ore = planet.GetComponentsInChildren<ResourceFeature>().First(f => f.ResourceItem.Value.ItemID == IronOre);

            // A drill ordered onto a tile with no resource feature is refused.
            Assert.False(StructureDeliveryManager.Instance.RequestStructureDelivery(Drill, FreeTiles(planet).First(), 0, 0));
            var drill = Deliver<Drill>(Drill, ore.OriginTile);
            // Empties whatever the drill holds after landing, so the next pull counts only what
            // was produced during the 10 seconds stepped.
            drill.PullItem(999);
            GameHarness.Step(10f);

            ItemStack produced = drill.PullItem(999);
            Assert.Equal(IronOre, (ushort)produced.itemID);
            // The expected count is 10 divided by Richness, with one fewer also allowed: at a
            // Richness of 2 the drill must yield 4 or 5 ore.
            Assert.InRange(produced.quantity, 10 / ore.Richness - 1, 10 / ore.Richness);
            Assert.True(drill.IsWorking);
            Assert.StartsWith("Status: Working", Status(drill));
        }

        private static List<NetworkConveyorItem> Items(ProceduralConveyor belt) =>
            ((NetworkList<NetworkConveyorItem>)typeof(ProceduralConveyor).GetField("syncedItems", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(belt)).ToList();

        private static int Visuals(ProceduralConveyor belt) =>
            ((List<GameObject>)typeof(ProceduralConveyor).GetField("visualPool", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(belt)).Count;

        [Fact]
        public void AConveyorLineCarriesADrillsOreToTheStructureThatLandsAfterItAndNeverOverfills()
        {
            NetworkPlanet planet = HostPlanet();
            // Needs a deposit with a free exit tile and two more free tiles straight on, so the
            // drill, two belts and the end tile all lie in one line.
            var (deposit, first) = Exits(planet).First(p => Free(Ahead(p.d, p.n)) && Free(Ahead(p.n, Ahead(p.d, p.n))));
            HexTile second = Ahead(deposit, first), end = Ahead(first, second);
            var drill = Deliver<Drill>(Drill, deposit, first);
            ProceduralConveyor[] belts = { Deliver<ProceduralConveyor>(Conveyor, first, second), Deliver<ProceduralConveyor>(Conveyor, second, end) };
            // Totals the items on both belts. On every call it also checks that neighbouring items
            // are at least 0.35 progress apart, less a float tolerance, and that each item has
            // exactly one pooled visual.
            int OnBelts() => belts.Sum(belt =>
            {
                List<NetworkConveyorItem> items = Items(belt);
                for (int i = 1; i < items.Count; i++) Assert.True(items[i - 1].Progress - items[i].Progress >= 0.35f - 1e-4f);
                Assert.Equal(items.Count, Visuals(belt));
                return items.Count;
            });

            // Nothing takes the ore yet, so the line backs up; the sink then lands after the belt that feeds it.
            GameHarness.StepUntil(() => OnBelts() == 6, 15f);
            // The sink goes on the end tile facing back along the line toward the second belt.
            Assert.True(StructureDeliveryManager.Instance.RequestStructureDelivery(ItemSink, end, end.Neighbors.IndexOf(second), 0));
            GameHarness.StepUntil(() => OnBelts() < 6, 15f);
            GameHarness.Step(8f);
            // If the sink keeps the line moving, the drill itself holds at most one ore after 8
            // seconds.
            Assert.InRange(drill.PullItem(99).quantity, 0, 1);
        }

        [Fact]
        public void ASplitterSharesOneLineOutAmongItsOutputs()
        {
            NetworkPlanet planet = HostPlanet();
            // The tile straight on from the exit becomes the splitter, and every tile around it
            // that is clear of the input must be free for the output belts.
            var (deposit, input) = Exits(planet).First(p => Free(Ahead(p.d, p.n)) && Away(Ahead(p.d, p.n), p.n).All(Free));
            HexTile splitter = Ahead(deposit, input);
            Deliver<Drill>(Drill, deposit, input);
            Deliver<ProceduralConveyor>(Conveyor, input, splitter);
            // Of a hexagon's six neighbours, Away drops the input and its two neighbours, which
            // leaves three output belts, each facing straight away from the splitter.
            ProceduralConveyor[] lines = Away(splitter, input).Select(t => Deliver<ProceduralConveyor>(Conveyor, t, Ahead(splitter, t))).ToArray();
            // The splitter is delivered last, facing straight on from its input.
            Deliver<ConveyorSplitter>(ConveyorSplitter, splitter, Ahead(input, splitter));

            // Succeeds once every output belt has received at least one item within 10 seconds.
            GameHarness.StepUntil(() => lines.All(line => Items(line).Count > 0), 10f);
        }

        [Fact]
        public void AMergerJoinsTwoLinesIntoOne()
        {
            NetworkPlanet planet = HostPlanet();
            // Lists every (deposit, exit tile, free tile beside the exit) triple as a possible
            // feed into a merger.
            var feeds = (from e in Exits(planet) from m in e.n.Neighbors where Free(m) select (e.d, e.n, m)).ToList();
            // Picks two feeds from different deposits and exits that meet at the same tile, which
            // must still have a free neighbour clear of both inputs for the output.
            var (a, b) = (from x in feeds from y in feeds where x.m == y.m && x.d != y.d && x.n != y.n && Away(x.m, x.n, y.n).Any(Free) select (x, y)).First();
            HexTile output = Away(a.m, a.n, b.n).First(Free);
            Deliver<ProceduralConveyor>(Conveyor, a.n, a.m);
            Deliver<ProceduralConveyor>(Conveyor, b.n, b.m);
            Deliver<ConveyorMerger>(ConveyorMerger, a.m, output);
            Deliver<ItemSink>(ItemSink, output, a.m);
            // The drills are delivered last, after the whole line is in place.
            Drill[] drills = { Deliver<Drill>(Drill, a.d, a.n), Deliver<Drill>(Drill, b.d, b.n) };

            // Each line stays clear only while the merger passes its ore on to the sink.
            GameHarness.Step(8f);
            Assert.All(drills, drill => Assert.InRange(drill.PullItem(99).quantity, 0, 1));
        }

        [Fact]
        public void AFactoryConsumesItsRecipeInputsAndProducesTheOutputOnlyWhenPowered()
        {
            NetworkPlanet planet = HostPlanet();
            HexTile[] tiles = FreeTiles(planet).ToArray();
            var factory = Deliver<ProcessingFactory>(ProcessingFactory, tiles[0]);
            // All three ore are accepted, yet with no generator the factory makes nothing in 5
            // seconds and reports that it has no power.
            Assert.True(factory.PushItem(new ItemStack(IronOre, 3)).IsEmpty);
            GameHarness.Step(5f);
            Assert.True(factory.PullItem(99).IsEmpty);
            Assert.Equal("No Power", Status(factory));

            HexTile far = tiles.First(t => Vector3.Distance(t.WorldPosition, tiles[0].WorldPosition) > 3f);
            var generator = Deliver<GeneratorStructure>(Generator, far);
            Assert.True(generator.PushItem(new ItemStack(Coal, 1)).IsEmpty);
            GameHarness.Step(10f);
            // Once powered, the three ore become three plates within 10 seconds, and with no input
            // left the factory reports that it has no valid recipe.
            Assert.Equal(new ItemStack(IronPlate, 3), factory.PullItem(99));
            Assert.Equal("No valid recipe", Status(factory));
            Assert.Equal(9.5f, planet.EnergyManager.CurrentEnergyPerSecond, 3);

            // With 39 more factories the generator meets half the demand, and a new one smelts at half speed.
            HexTile[] more = tiles.Skip(1).Where(t => t != far).Take(39).ToArray();
            // Only the first of the 39 is awaited through Deliver; the other 38 are only
            // requested.
            foreach (HexTile tile in more.Skip(1)) StructureDeliveryManager.Instance.RequestStructureDelivery(ProcessingFactory, tile, 0, 0);
            var fresh = Deliver<ProcessingFactory>(ProcessingFactory, more[0]);
            fresh.PushItem(new ItemStack(IronOre, 1));
            GameHarness.Step(3f);
            // At half speed one plate is not ready after 3 seconds but is ready after 4.5.
            Assert.True(fresh.PullItem(99).IsEmpty);
            Assert.Equal("Low Power: 50% Speed", Status(fresh));
            Assert.Contains("-10.0/s (50%)", Screen());
            GameHarness.Step(1.5f);
            Assert.Equal(new ItemStack(IronPlate, 1), fresh.PullItem(99));

            // Despawning the only generator must cut power, so fresh ore is no longer processed.
            generator.NetworkObject.Despawn();
            factory.PushItem(new ItemStack(IronOre, 1));
            GameHarness.Step(3f);
            Assert.True(factory.PullItem(99).IsEmpty);
            Assert.Equal("No Power", Status(factory));
            Assert.Contains("-20.0/s (OFF)", Screen());
        }

        [Fact]
        public void TheSpaceElevatorAddsToPlayerResourcesAndReturnsWhatDoesNotFit()
        {
            NetworkPlanet planet = HostPlanet();
            PlayerResources resources = planet.Owner.PlayerResources;
            var elevator = Deliver<SpaceElevator>(SpaceElevator, FreeTiles(planet).First());

            // Of the 200 ore pushed, 50 come back, so the elevator took 150, and after 8 seconds
            // exactly those 150 are in the player's resources.
            Assert.Equal(50, elevator.PushItem(new ItemStack(IronOre, 200)).quantity);
            GameHarness.Step(8f);
            Assert.True(resources.HasResource(IronOre, 150));
            Assert.False(resources.HasResource(IronOre, 151));
            Assert.Contains("<sprite name=\"IronOre\" tint=1> 150", Screen());

            // Storage accepts only 849 of the 999 added, so the elevator then hands back all 10
            // ore pushed into it.
            resources.AddResource(IronOre, 999, out int notAdded);
            Assert.Equal(150, notAdded);
            Assert.Equal(10, elevator.PushItem(new ItemStack(IronOre, 10)).quantity);

            // Room for 60: the buffer takes 60 in all, and what storage cannot take when it arrives waits on the lift.
            resources.RemoveResource(IronOre, 60);
            Assert.Equal(90, elevator.PushItem(new ItemStack(IronOre, 150)).quantity);
            // Refilling the 60 just removed means the 60 buffered ore cannot be stored when they
            // arrive; once storage is emptied they land, which leaves exactly 60.
            resources.AddResource(IronOre, 60, out _);
            GameHarness.Step(12f);
            resources.RemoveResource(IronOre, 999);
            GameHarness.Step(1f);
            Assert.True(resources.HasResource(IronOre, 60));
            Assert.False(resources.HasResource(IronOre, 61));
        }
    }
}
