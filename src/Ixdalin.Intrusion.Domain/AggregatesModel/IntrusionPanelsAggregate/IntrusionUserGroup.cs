namespace Ixdalin.Intrusion.Domain.AggregatesModel.IntrusionPanelsAggregate
{
    /// <summary>
    ///     A user group of an intrusion panel.
    /// </summary>
    public class IntrusionUserGroup : IntrusionEntity
    {
    }
}
