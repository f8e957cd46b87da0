namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// 3-input conveyor merger:
    /// - Three input ports
    /// - One output port
    /// Items from the input lanes are passed on to the output neighbor in round-robin order.
    /// </summary>
    public class ConveyorMerger : ConveyorJunction
    {
        /// <summary>
        /// 3 input ports
        /// </summary>
        public override int InputTileCount => 3;

        /// <summary>
        /// 1 output port
        /// </summary>
        public override int OutputTileCount => 1;
    }
}
