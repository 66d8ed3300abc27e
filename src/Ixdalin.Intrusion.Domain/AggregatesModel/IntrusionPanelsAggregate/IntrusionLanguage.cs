namespace Ixdalin.Intrusion.Domain.AggregatesModel.IntrusionPanelsAggregate
{
    /// <summary>
    ///     A language of an intrusion panel (1 = first, 2 = second language).
    /// </summary>
    public class IntrusionLanguage : IntrusionEntity
    {
    }
}
