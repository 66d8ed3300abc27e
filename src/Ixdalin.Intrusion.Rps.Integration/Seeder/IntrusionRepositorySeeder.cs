/*
 * Supplies the initial intrusion panel data as an already completed task that holds an empty
 * sequence. The constructor takes a logger and an RPS API adapter, rejects null for either, and
 * keeps both in fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.Intrusion.Domain.AggregatesModel.IntrusionPanelsAggregate;
using Ixdalin.Intrusion.Domain.Common;
using Ixdalin.Intrusion.Rps.Integration.Services;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Intrusion.Rps.Integration.Seeder
{
    /// <summary>
    ///     An <see cref="IIntrusionRepositorySeeder"/> implementation
    /// </summary>
    internal class IntrusionRepositorySeeder : IIntrusionRepositorySeeder
    {
        private readonly ILogger<IIntrusionRepositorySeeder> _logger;
        private readonly IRpsApiAdapter _rpsAdapter;

        /// <summary>
        ///     Default constructor.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="adapter">The api adapter.</param>
        /// <exception cref="ArgumentNullException">On null arguments.</exception>
        public IntrusionRepositorySeeder(ILogger<IIntrusionRepositorySeeder> logger, IRpsApiAdapter adapter)
        {
            // A null logger or adapter fails here with ArgumentNullException, so an instance never
            // holds a null field.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _rpsAdapter = adapter ?? throw new ArgumentNullException(nameof(adapter));
        }

        /// <inheritdoc cref="IIntrusionRepositorySeeder.GetInitialDataAsync"/>
        public Task<IEnumerable<IntrusionPanel>> GetInitialDataAsync()
        {
            // Task.FromResult returns a finished task, so callers awaiting it get zero panels at
            // once without any request to the RPS API.
            return Task.FromResult(Enumerable.Empty<IntrusionPanel>());
        }
    }
}
