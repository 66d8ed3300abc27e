/*
 * Entry point that guards both sync directions on RPS API availability: ImportAsync delegates to
 * the panel synchronizer, ExportAsync to the panel-user synchronizer, and IsReady reflects the
 * adapter's availability flag. Both methods throw before delegating when the API is offline.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Intrusion.Rps.Integration.Services;

namespace Ixdalin.Intrusion.Rps.Integration.Synchronizer
{
    /// <summary>
    /// Rps synchronizer class.
    /// </summary>
    /// <seealso cref="IRpsSynchronizer" />
    internal class RpsSynchronizer : IRpsSynchronizer
    {
        private readonly IRpsApiAdapter _rpsAdapter;
        private readonly IRpsPanelSynchronizer _rpsPanelSynchronizer;
        private readonly IRpsPanelUserSynchronizer _rpsPanelUserSynchronizer;

        /// <summary>
        /// Initializes a new instance of the <see cref="RpsSynchronizer" /> class.
        /// </summary>
        /// <param name="rpsAdapter">RPS adapter.</param>
        /// <param name="rpsPanelSynchronizer">RPS panel synchronizer.</param>
        /// <param name="rpsPanelUserSynchronizer">RPS panel user synchronizer.</param>
        public RpsSynchronizer(IRpsApiAdapter rpsAdapter, IRpsPanelSynchronizer rpsPanelSynchronizer,
            IRpsPanelUserSynchronizer rpsPanelUserSynchronizer)
        {
            _rpsAdapter = rpsAdapter ?? throw new ArgumentNullException(nameof(rpsAdapter));
            _rpsPanelSynchronizer = rpsPanelSynchronizer ?? throw new ArgumentNullException(nameof(rpsPanelSynchronizer));
            _rpsPanelUserSynchronizer = rpsPanelUserSynchronizer ??
                                        throw new ArgumentNullException(nameof(rpsPanelUserSynchronizer));
        }

        /// <inheritdoc />
        public bool IsReady => _rpsAdapter.IsApiAvailable;

        /// <inheritdoc />
        public Task ImportAsync(CancellationToken cancellationToken)
        {
            // The method is not async, so this exception is thrown directly to the caller instead
            // of coming back inside a faulted task.
            if (!_rpsAdapter.IsApiAvailable)
            {
                throw new Exception("RPS API is offline");
            }

            // The panel synchronizer repeats the same availability check itself.
            return _rpsPanelSynchronizer.SynchronizeAsync(cancellationToken);
        }

        /// <inheritdoc />
        public Task ExportAsync(CancellationToken cancellationToken)
        {
            // Like ImportAsync, this throws directly to the caller, because no task has been
            // created yet.
            if (!_rpsAdapter.IsApiAvailable)
            {
                throw new Exception("RPS API is offline");
            }

            // The returned task faults if the export saves only part of the changes or fails
            // completely.
            return _rpsPanelUserSynchronizer.SynchronizeAsync(cancellationToken);
        }
    }
}
