namespace Ixdalin.Intrusion.Domain.AggregatesModel.IntrusionPanelsAggregate
{
    /// <summary>
    ///     An area (partition) of an intrusion panel.
    /// </summary>
    public class IntrusionArea : IntrusionEntity
    {
        /// <summary>
        ///     Creates an area.
        /// </summary>
        /// <param name="id">The area number.</param>
        /// <param name="name">The area name.</param>
        public IntrusionArea(int id, string name)
        {
            Id = id;
            Name = name;
        }
    }
}
