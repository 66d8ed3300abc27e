namespace Ixdalin.Intrusion.Domain.AggregatesModel.IntrusionPanelsAggregate
{
    /// <summary>
    ///     An authority level of an intrusion panel, granted to users per area.
    /// </summary>
    public class IntrusionAuthorityLevel : IntrusionEntity
    {
    }
}
