namespace Ixdalin.Intrusion.Domain.AggregatesModel.IntrusionPanelsAggregate
{
    /// <summary>
    ///     A numbered and named part of an intrusion panel.
    /// </summary>
    public abstract class IntrusionEntity
    {
        /// <summary>
        ///     The number of the part within its panel.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        ///     The name of the part.
        /// </summary>
        public string Name { get; set; }
    }
}
