namespace Ixdalin.Intrusion.Rps.Client
{
    /// <summary>
    ///     The client of the RPS REST API, by operation group.
    /// </summary>
    public interface IRpsApiClient
    {
        /// <summary>
        ///     The subscriptions.
        /// </summary>
        SubscriptionsOperations Subscriptions { get; }

        /// <summary>
        ///     The scheduled tasks.
        /// </summary>
        ScheduledTasksOperations ScheduledTasks { get; }

        /// <summary>
        ///     The panels.
        /// </summary>
        PanelsOperations Panels { get; }

        /// <summary>
        ///     The users of a panel.
        /// </summary>
        UsersOperations Users { get; }

        /// <summary>
        ///     The areas of a panel.
        /// </summary>
        AreasOperations Areas { get; }

        /// <summary>
        ///     The point profiles of a panel.
        /// </summary>
        PointProfilesOperations PointProfiles { get; }

        /// <summary>
        ///     The points of a panel.
        /// </summary>
        PointsOperations Points { get; }

        /// <summary>
        ///     The authority levels of a panel.
        /// </summary>
        AuthorityLevelOperations AuthorityLevel { get; }

        /// <summary>
        ///     The user groups of a panel.
        /// </summary>
        UserGroupsOperations UserGroups { get; }

        /// <summary>
        ///     The languages of a panel.
        /// </summary>
        LanguagesOperations Languages { get; }
    }
}
