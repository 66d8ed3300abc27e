using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Ixdalin.Intrusion.Domain.Events;
using Ixdalin.Intrusion.Domain.Events.IntrusionPanel;

namespace Ixdalin.Intrusion.Domain.AggregatesModel.IntrusionPanelsAggregate
{
    /// <summary>
    ///     An intrusion panel with its parts and users. Records the changes of its users as domain events.
    /// </summary>
    public class IntrusionPanel
    {
        private readonly List<DomainEvent> _domainEvents = new List<DomainEvent>();

        /// <summary>
        ///     Creates a panel.
        /// </summary>
        /// <param name="id">The panel id.</param>
        /// <param name="name">The panel name.</param>
        /// <param name="panelType">The panel type, e.g. B5512.</param>
        /// <param name="deviceType">The device type.</param>
        /// <param name="remoteUserSupported">Whether the panel supports remote users.</param>
        /// <param name="cardType">The card type.</param>
        /// <param name="areas">The areas.</param>
        /// <param name="points">The points.</param>
        /// <param name="users">The users, or null for none.</param>
        /// <param name="authorityLevels">The authority levels.</param>
        /// <param name="userGroups">The user groups.</param>
        /// <param name="languages">The languages.</param>
        /// <param name="reservedPasscodes">The passcodes no user may take.</param>
        public IntrusionPanel(Guid id, string name, string panelType, string deviceType, bool remoteUserSupported, string cardType,
            IEnumerable<IntrusionArea> areas, IEnumerable<IntrusionPoint> points, IEnumerable<IntrusionUser> users,
            IEnumerable<IntrusionAuthorityLevel> authorityLevels, IEnumerable<IntrusionUserGroup> userGroups,
            IEnumerable<IntrusionLanguage> languages, IEnumerable<string> reservedPasscodes)
        {
            Id = id;
            Name = name;
            PanelType = panelType;
            DeviceType = deviceType;
            RemoteUserSupported = remoteUserSupported;
            CardType = cardType;
            Areas = areas?.ToList() ?? new List<IntrusionArea>();
            Points = points?.ToList() ?? new List<IntrusionPoint>();
            Users = users?.ToList() ?? new List<IntrusionUser>();
            AuthorityLevels = authorityLevels?.ToList() ?? new List<IntrusionAuthorityLevel>();
            UserGroups = userGroups?.ToList() ?? new List<IntrusionUserGroup>();
            Languages = languages?.ToList() ?? new List<IntrusionLanguage>();
            ReservedPasscodes = reservedPasscodes?.ToList() ?? new List<string>();
        }

        /// <summary>
        ///     The panel id.
        /// </summary>
        public Guid Id { get; }

        /// <summary>
        ///     The panel name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        ///     The panel type, e.g. B5512.
        /// </summary>
        public string PanelType { get; }

        /// <summary>
        ///     The device type.
        /// </summary>
        public string DeviceType { get; }

        /// <summary>
        ///     Whether the panel supports remote users.
        /// </summary>
        public bool RemoteUserSupported { get; }

        /// <summary>
        ///     The card type.
        /// </summary>
        public string CardType { get; }

        /// <summary>
        ///     The areas.
        /// </summary>
        public IReadOnlyList<IntrusionArea> Areas { get; }

        /// <summary>
        ///     The points.
        /// </summary>
        public IReadOnlyList<IntrusionPoint> Points { get; }

        /// <summary>
        ///     The users. Editing this list directly records no domain event.
        /// </summary>
        public List<IntrusionUser> Users { get; }

        /// <summary>
        ///     The authority levels.
        /// </summary>
        public IReadOnlyList<IntrusionAuthorityLevel> AuthorityLevels { get; }

        /// <summary>
        ///     The user groups.
        /// </summary>
        public IReadOnlyList<IntrusionUserGroup> UserGroups { get; }

        /// <summary>
        ///     The languages.
        /// </summary>
        public IReadOnlyList<IntrusionLanguage> Languages { get; }

        /// <summary>
        ///     The passcodes no user may take (the installer's).
        /// </summary>
        public IReadOnlyList<string> ReservedPasscodes { get; }

        /// <summary>
        ///     The changes recorded since the last save.
        /// </summary>
        [JsonIgnore]
        public IReadOnlyList<DomainEvent> DomainEvents => _domainEvents;

        /// <summary>
        ///     Adds the user, or replaces the user with the same id, and records the change.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <exception cref="ArgumentNullException">On a null <paramref name="user"/>.</exception>
        public void AddOrUpdateUser(IntrusionUser user)
        {
            if (user == null)
            {
                throw new ArgumentNullException(nameof(user));
            }

            var index = Users.FindIndex(x => x.Id == user.Id);
            if (index < 0)
            {
                Users.Add(user);
                _domainEvents.Add(new PanelUserAddedDomainEvent(Id, user));
            }
            else
            {
                Users[index] = user;
                _domainEvents.Add(new PanelUserUpdatedDomainEvent(Id, user));
            }
        }

        /// <summary>
        ///     Deletes the user with the given id and records the change, in place of the user's recorded additions and updates.
        /// </summary>
        /// <param name="userId">The user id.</param>
        /// <returns>False if the panel has no such user.</returns>
        public bool DeleteUser(int userId)
        {
            var user = Users.Find(x => x.Id == userId);
            if (user == null)
            {
                return false;
            }

            Users.Remove(user);
            _domainEvents.RemoveAll(x => x is PanelUserChangedDomainEvent changed && !(changed is PanelUserDeletedDomainEvent) && changed.PanelUser.Id == userId);
            _domainEvents.Add(new PanelUserDeletedDomainEvent(Id, user));
            return true;
        }

        /// <summary>
        ///     Records that the panel is no longer referenced, so that its users are deleted.
        /// </summary>
        public void MarkNotReferenced()
        {
            _domainEvents.Add(new PanelNotReferencedDomainEvent(Id));
        }

        /// <summary>
        ///     Drops the recorded changes, once saved or rolled back.
        /// </summary>
        public void ClearDomainEvents()
        {
            _domainEvents.Clear();
        }
    }
}
