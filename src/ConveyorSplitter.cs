namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// Conveyor splitter:
    /// - One input port
    /// - Three output ports
    /// Items are pushed to the output neighbors in round-robin order.
    /// </summary>
    public class ConveyorSplitter : ConveyorJunction
    {
        /// <summary>
        /// 1 input port
        /// </summary>
        public override int InputTileCount => 1;

        /// <summary>
        /// 3 output ports
        /// </summary>
        public override int OutputTileCount => 3;
    }
}
