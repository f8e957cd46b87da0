using ZenleVia.PlanetFactory.Databases;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// Generates energy from consuming resources with a set production rate, a mix of
    /// an IO structure and a sink. This is just a fixed output to provide a
    /// constant stream of energy to other structures.
    /// </summary>
    public class GeneratorStructure : ProductionStructure, IEnergyProvider
    {
        [SerializeField] float energyProduction = 10;

        public override int InputTileCount => 1;
        public override int OutputTileCount => 0;

        public float EnergyProductionPerSecond
        {
            get
            {
                // A stopped generator supplies no power even while it is registered.
                if (!IsWorking) return 0f;
                
                return energyProduction;
            }
        }

        protected override void OnPlaced(IOPlacementContext ctx)
        {
            base.OnPlaced(ctx);
            // Registering on placement and unregistering on removal keeps the energy manager's
            // provider list matched to placed generators.
            Planet.EnergyManager.RegisterProvider(this);
        }
        public override void OnRemove()
        {
            base.OnRemove();

            Planet.EnergyManager.UnregisterProvider(this);
        }

        protected override bool CanProduce()
        {
            // Production needs fuel in the single input buffer as well as whatever the base
            // checks.
            return netInputBuffers.Count > 0 && netInputBuffers[0].quantity > 0 && base.CanProduce();
        }
        protected override Recipe? DetermineNextRecipe()
        {
            // An empty recipe with no inputs and no output, taking one unit of time.
            return new Recipe(new ItemStack[0], ItemStack.Empty(), 1f);
        }
    }
}
