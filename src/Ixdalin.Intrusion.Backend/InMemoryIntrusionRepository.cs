/*
 * Keeps panels by id in memory and serves as its own unit of work. Each save copies every panel's
 * user list as a snapshot and clears its events. Rollback puts the snapshot list back and drops
 * the events. UpdateAsync reports a change by comparing the stored and given panels as JSON.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Intrusion.Domain.AggregatesModel.IntrusionPanelsAggregate;
using Ixdalin.Intrusion.Domain.Common;
using Ixdalin.Intrusion.Domain.Events;

namespace Ixdalin.Intrusion.Backend
{
    /// <summary>
    ///     An <see cref="IIntrusionRepository"/> in memory, its own unit of work: it keeps the panels' users as they were at the last save.
    /// </summary>
    public class InMemoryIntrusionRepository : IIntrusionRepository, IUnitOfWork
    {
        private readonly ConcurrentDictionary<Guid, IntrusionPanel> _panels = new ConcurrentDictionary<Guid, IntrusionPanel>();
        /// <summary>
        /// Holds the user list of each panel as of the last save. A panel that has never been saved
        /// has no entry.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, List<IntrusionUser>> _savedUsers = new ConcurrentDictionary<Guid, List<IntrusionUser>>();

        /// <inheritdoc />
        public IUnitOfWork UnitOfWork => this;

        /// <inheritdoc />
        public Task<IntrusionPanel> GetAsync(Guid panelId)
        {
            // Returns null for an unknown id.
            return Task.FromResult(_panels.TryGetValue(panelId, out var panel) ? panel : null);
        }

        /// <inheritdoc />
        public IEnumerable<IntrusionPanel> GetAll()
        {
            // Returns a copy, so callers can iterate while panels are added or removed.
            return _panels.Values.ToList();
        }

        /// <inheritdoc />
        public Task AddAsync(IntrusionPanel panel)
        {
            if (panel == null)
            {
                throw new ArgumentNullException(nameof(panel));
            }

            // A panel with the same id replaces the stored one.
            _panels[panel.Id] = panel;
            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public Task<bool> UpdateAsync(IntrusionPanel panel)
        {
            if (panel == null)
            {
                throw new ArgumentNullException(nameof(panel));
            }

            // The result is true for a new id, or when the JSON differs. DomainEvents is ignored
            // by JSON, so pending events alone do not count as a change.
            var changed = !_panels.TryGetValue(panel.Id, out var stored) || JsonSerializer.Serialize(stored) != JsonSerializer.Serialize(panel);
            _panels[panel.Id] = panel;
            return Task.FromResult(changed);
        }

        /// <inheritdoc />
        public Task DeleteAsync(Guid panelId)
        {
            _panels.TryRemove(panelId, out _);
            // The snapshot goes too, so a panel later added with the same id does not restore old
            // users.
            _savedUsers.TryRemove(panelId, out _);
            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public IEnumerable<DomainEvent> CollectDomainEvents()
        {
            // Gathers the pending events of all panels into one list.
            return _panels.Values.SelectMany(x => x.DomainEvents).ToList();
        }

        /// <inheritdoc />
        public void Rollback(Guid panelId)
        {
            if (!_panels.TryGetValue(panelId, out var panel))
            {
                return;
            }

            // A panel never saved keeps its users, but its events are still cleared below.
            if (_savedUsers.TryGetValue(panelId, out var users))
            {
                panel.Users.Clear();
                // Restores which users are present and their order. The entries are the objects
                // saved, so property changes made on them in place are kept.
                panel.Users.AddRange(users);
            }

            panel.ClearDomainEvents();
        }

        /// <inheritdoc />
        public Task<SaveEntitiesResult> SaveEntitiesAsync(CancellationToken cancellationToken)
        {
            foreach (var panel in _panels.Values)
            {
                // A copy, so later edits to the panel's list leave the snapshot unchanged.
                _savedUsers[panel.Id] = panel.Users.ToList();
                panel.ClearDomainEvents();
            }

            return Task.FromResult(new SaveEntitiesResult());
        }
    }
}
