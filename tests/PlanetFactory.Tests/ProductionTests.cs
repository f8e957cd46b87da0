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
        private const ushort Drill = 1, ProcessingFactory = 3, Generator = 5, Conveyor = 6, SpaceElevator = 9;
        private const ushort IronOre = 2, Coal = 3, IronPlate = 4;

        /// <summary>Hosts as Alice and returns her planet.</summary>
        private static NetworkPlanet HostPlanet()
        {
            GameHarness.Host("Alice", 42);
            return PlayerManager.Instance.GetPlayerPlanet(0);
        }

        /// <summary>Empty tiles whose neighbours and their neighbours are all hexagons.</summary>
        private static IEnumerable<HexTile> FreeTiles(NetworkPlanet planet) => planet.HexSphere.Tiles
            .Where(t => !t.HasContent && t.Neighbors.Count == 6 && t.Neighbors.All(n => !n.HasContent && n.Neighbors.Count == 6))
            .OrderBy(t => t.Data.ID);

        private static T Deliver<T>(ushort structureId, HexTile tile, int rotation) where T : class
        {
            Assert.True(StructureDeliveryManager.Instance.RequestStructureDelivery(structureId, tile, rotation, 0));
            T placed = null;
            GameHarness.StepUntil(() => tile.GetFirstContentOfType(out placed), 15f);
            return placed;
        }

        private static string Status(Component structure) => structure.GetComponentInChildren<TextMeshPro>().text;

        private static string Screen() => GameHarness.Output(() => GameHarness.Run("screen"));

        [Fact]
        public void ACollectorOnAFeatureProducesItsItemAtTheFeaturesRate()
        {
            NetworkPlanet planet = HostPlanet();
            ResourceFeature ore = planet.GetComponentsInChildren<ResourceFeature>().First(f => f.ResourceItem.Value.ItemID == IronOre);

            Assert.False(StructureDeliveryManager.Instance.RequestStructureDelivery(Drill, FreeTiles(planet).First(), 0, 0));
            var drill = Deliver<Drill>(Drill, ore.OriginTile, 0);
            drill.PullItem(999);
            GameHarness.Step(10f);

            ItemStack produced = drill.PullItem(999);
            Assert.Equal(IronOre, (ushort)produced.itemID);
            Assert.InRange(produced.quantity, 10 / ore.Richness - 1, 10 / ore.Richness);
            Assert.True(drill.IsWorking);
            Assert.StartsWith("Status: Working", Status(drill));
        }

        /// <summary>Hands out its items one at a time to the tile in front of it.</summary>
        private class Feeder : Structure, IItemProvider
        {
            public readonly Queue<ItemStack> Items = new();
            public HexTile Output;
            public IReadOnlyList<HexTile> OutputTiles => new[] { Output };
            public ItemStack PullItem(int amount) => Items.Count > 0 ? Items.Dequeue() : ItemStack.Empty();
        }

        /// <summary>Takes up to three stacks from the tile behind it and remembers their order.</summary>
        private class Recorder : Structure, IItemHandler
        {
            public readonly List<ushort> Received = new();
            public HexTile Input;
            public IReadOnlyList<HexTile> InputTiles => new[] { Input };
            public ItemStack PushItem(ItemStack stack)
            {
                if (Received.Count == 3) return stack;
                Received.Add(stack.itemID);
                return ItemStack.Empty();
            }
        }

        private static T PlaceDouble<T>(HexTile tile, System.Action<T> setup) where T : Structure
        {
            T content = new GameObject(typeof(T).Name, typeof(NetworkObject)).AddComponent<T>();
            setup(content);
            content.Place(content.MakePlacementContext(tile, 0));
            return content;
        }

        private static List<NetworkConveyorItem> Items(ProceduralConveyor belt) =>
            ((NetworkList<NetworkConveyorItem>)typeof(ProceduralConveyor).GetField("syncedItems", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(belt)).ToList();

        private static int Visuals(ProceduralConveyor belt) =>
            ((List<GameObject>)typeof(ProceduralConveyor).GetField("visualPool", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(belt)).Count;

        [Fact]
        public void AConveyorLineDeliversItemsFromAProviderToAHandlerInOrderAndNeverOverfills()
        {
            NetworkPlanet planet = HostPlanet();
            HexTile source = FreeTiles(planet).First();
            HexTile first = source.Neighbors[0];
            HexTile second = first.Neighbors.First(t => t != source && !source.Neighbors.Contains(t));
            HexTile end = second.Neighbors.First(t => t != first && !first.Neighbors.Contains(t));
            ushort[] sent = { 1, 2, 3, 4, 1, 2, 3, 4, 1, 2 };
            Feeder feeder = PlaceDouble<Feeder>(source, f => f.Output = first);
            foreach (ushort id in sent) feeder.Items.Enqueue(new ItemStack(id, 1));
            Recorder recorder = PlaceDouble<Recorder>(end, r => r.Input = second);

            var beltA = Deliver<ProceduralConveyor>(Conveyor, first, first.Neighbors.IndexOf(second));
            var beltB = Deliver<ProceduralConveyor>(Conveyor, second, second.Neighbors.IndexOf(end));
            for (int frame = 0; frame < 900; frame++)
            {
                GameHarness.Step(GameHarness.Frame);
                foreach (var belt in new[] { beltA, beltB })
                {
                    List<NetworkConveyorItem> items = Items(belt);
                    for (int i = 1; i < items.Count; i++) Assert.True(items[i - 1].Progress - items[i].Progress >= 0.35f - 1e-4f);
                    Assert.Equal(items.Count, Visuals(belt));
                }
            }

            Assert.Equal(sent.Take(3), recorder.Received);
            ushort[] onBelts = Items(beltB).Concat(Items(beltA)).Select(i => (ushort)i.Stack.itemID).ToArray();
            Assert.Equal(sent.Skip(3).Take(6), onBelts);
            Assert.Single(feeder.Items);
        }

        [Fact]
        public void AFactoryConsumesItsRecipeInputsAndProducesTheOutputOnlyWhenPowered()
        {
            NetworkPlanet planet = HostPlanet();
            HexTile[] tiles = FreeTiles(planet).ToArray();
            var factory = Deliver<ProcessingFactory>(ProcessingFactory, tiles[0], 0);
            Assert.True(factory.PushItem(new ItemStack(IronOre, 3)).IsEmpty);
            GameHarness.Step(5f);
            Assert.True(factory.PullItem(99).IsEmpty);
            Assert.Equal("No Power", Status(factory));

            HexTile far = tiles.First(t => Vector3.Distance(t.WorldPosition, tiles[0].WorldPosition) > 3f);
            var generator = Deliver<GeneratorStructure>(Generator, far, 0);
            Assert.True(generator.PushItem(new ItemStack(Coal, 1)).IsEmpty);
            GameHarness.Step(10f);
            Assert.Equal(new ItemStack(IronPlate, 3), factory.PullItem(99));
            Assert.Equal(9.5f, planet.EnergyManager.CurrentEnergyPerSecond, 3);

            generator.NetworkObject.Despawn();
            factory.PushItem(new ItemStack(IronOre, 1));
            GameHarness.Step(3f);
            Assert.True(factory.PullItem(99).IsEmpty);
            Assert.Equal("No Power", Status(factory));
            Assert.Contains("-0.5/s (OFF)", Screen());
        }

        private class Supply : IEnergyProvider
        {
            public float EnergyProductionPerSecond { get; set; }
        }

        private class Demand : IEnergyConsumer
        {
            public float EnergyDemandPerSecond => 2f;
            public float EnergySatisfactionRatio { get; set; }
        }

        [Fact]
        public void PlanetEnergyGivesTheShareOfDemandThatSupplyMeets()
        {
            PlanetEnergy energy = HostPlanet().EnergyManager;
            var supply = new Supply();
            var demand = new Demand();
            int changes = 0;
            energy.OnEnergyChanged += (_, _) => changes++;
            energy.RegisterProvider(supply);
            energy.RegisterConsumer(demand);

            foreach ((float produced, float ratio, string shown) in new[] { (1f, 0.5f, "-1.0/s (50%)"), (2f, 1f, "0.0/s"), (3f, 1f, "+1.0/s") })
            {
                supply.EnergyProductionPerSecond = produced;
                GameHarness.Step(GameHarness.Frame);
                Assert.Equal(ratio, energy.SatisfactionRatio, 3);
                Assert.Equal(ratio, demand.EnergySatisfactionRatio, 3);
                Assert.Equal(produced - 2f, energy.CurrentEnergyPerSecond, 3);
                Assert.Contains(shown, Screen());
            }
            Assert.Equal(3, changes);
        }

        [Fact]
        public void TheSpaceElevatorAddsToPlayerResourcesAndReturnsWhatDoesNotFit()
        {
            NetworkPlanet planet = HostPlanet();
            PlayerResources resources = planet.Owner.PlayerResources;
            var elevator = Deliver<SpaceElevator>(SpaceElevator, FreeTiles(planet).First(), 0);

            Assert.Equal(50, elevator.PushItem(new ItemStack(IronOre, 200)).quantity);
            GameHarness.Step(8f);
            Assert.True(resources.HasResource(IronOre, 150));
            Assert.False(resources.HasResource(IronOre, 151));
            Assert.Contains("<sprite name=\"IronOre\" tint=1> 150", Screen());

            resources.AddResource(IronOre, 999, out int notAdded);
            Assert.Equal(150, notAdded);
            Assert.Equal(10, elevator.PushItem(new ItemStack(IronOre, 10)).quantity);
        }
    }
}
