namespace Ixdalin.Intrusion.Domain.AggregatesModel.IntrusionPanelsAggregate
{
    /// <summary>
    ///     A point (detector input) of an intrusion panel.
    /// </summary>
    public class IntrusionPoint : IntrusionEntity
    {
        /// <summary>
        ///     Creates a point.
        /// </summary>
        /// <param name="id">The point number.</param>
        /// <param name="name">The point name.</param>
        /// <param name="bypassable">Whether the point may be bypassed.</param>
        /// <param name="deviceType">The device type of the point.</param>
        /// <param name="areaNumber">The number of the area the point belongs to.</param>
        public IntrusionPoint(int id, string name, bool bypassable, string deviceType, int? areaNumber)
        {
            Id = id;
            Name = name;
            Bypassable = bypassable;
            DeviceType = deviceType;
            AreaNumber = areaNumber;
        }

        /// <summary>
        ///     Whether the point may be bypassed.
        /// </summary>
        public bool Bypassable { get; }

        /// <summary>
        ///     The device type of the point.
        /// </summary>
        public string DeviceType { get; }

        /// <summary>
        ///     The number of the area the point belongs to.
        /// </summary>
        public int? AreaNumber { get; }
    }
}
