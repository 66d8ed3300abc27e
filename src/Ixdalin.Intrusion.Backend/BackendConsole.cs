/*
 * Runs the back end's sync cycle and takes console commands that edit panel users.
 * ReadCommandsAsync feeds each line to Execute. Execute answers list and quit at once and puts
 * checked user edits on a concurrent queue. RunAsync seeds the repository once, then loops:
 * import, ApplyEditsAsync drains the queue into the panels, export, and a wait. The quit token is
 * shared: Execute cancels it, ReadCommandsAsync checks it, and RunAsync links it with the caller's
 * token.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Intrusion.Domain.AggregatesModel.IntrusionPanelsAggregate;
using Ixdalin.Intrusion.Domain.Common;
using Ixdalin.Intrusion.Rps.Integration.Configuration;
using Ixdalin.Intrusion.Rps.Integration.Synchronizer;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Intrusion.Backend
{
    /// <summary>
    ///     Runs the sync cycle and serves the typed commands of the access-control side that assigns users.
    /// </summary>
    public class BackendConsole
    {
        private const string _usage = "Commands: user <panel id> <index> <name> <passcode> | delete <panel id> <index> | unreferenced <panel id> | list | quit";

        private readonly ILogger<BackendConsole> _logger;
        private readonly IIntrusionRepository _repository;
        private readonly IRpsSynchronizer _synchronizer;
        private readonly IIntrusionRepositorySeeder _seeder;
        private readonly IPanelCapabilitiesProvider _capabilities;
        private readonly PanelStateService _panelStateService;
        private readonly TimeSpan _syncDelay;
        /// <summary>
        /// Holds the words of each edit command that has passed IsEdit. Execute can run on the
        /// input task while ApplyEditsAsync drains the queue on the cycle task, so the queue must
        /// be concurrent.
        /// </summary>
        private readonly ConcurrentQueue<string[]> _edits = new ConcurrentQueue<string[]>();
        /// <summary>
        /// Cancelled by the quit command; it ends both RunAsync and ReadCommandsAsync.
        /// </summary>
        private readonly CancellationTokenSource _quit = new CancellationTokenSource();

        /// <summary>
        ///     Creates the console.
        /// </summary>
        public BackendConsole(ILogger<BackendConsole> logger, IIntrusionRepository repository, IRpsSynchronizer synchronizer, IIntrusionRepositorySeeder seeder,
            IPanelCapabilitiesProvider capabilities, PanelStateService panelStateService, RpsApiOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
            _synchronizer = synchronizer ?? throw new ArgumentNullException(nameof(synchronizer));
            _seeder = seeder ?? throw new ArgumentNullException(nameof(seeder));
            _capabilities = capabilities ?? throw new ArgumentNullException(nameof(capabilities));
            _panelStateService = panelStateService ?? throw new ArgumentNullException(nameof(panelStateService));
            // PanelSyncDelay counts seconds, so a value of 30 waits 30 seconds between cycles.
            _syncDelay = TimeSpan.FromSeconds(options.PanelSyncDelay);
        }

        /// <summary>
        ///     Seeds the repository, then every sync delay imports, applies the edits typed since the last cycle and exports, until quit.
        /// </summary>
        /// <param name="cancellationToken">Stops the cycle, as quit does.</param>
        public async Task RunAsync(CancellationToken cancellationToken)
        {
            // Either the caller's token or quit stops the loop and cancels any pending import,
            // export or wait.
            using var stop = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _quit.Token);
            // Seeding runs once, before the first cycle, and takes no token.
            foreach (var panel in await _seeder.GetInitialDataAsync())
            {
                await _repository.AddAsync(panel);
            }

            while (!stop.IsCancellationRequested)
            {
                try
                {
                    // Import runs only when the synchronizer reports ready, but export runs every
                    // cycle.
                    if (_synchronizer.IsReady)
                    {
                        await _synchronizer.ImportAsync(stop.Token);
                    }
                }
                catch (Exception exc)
                {
                    // Only the message is logged, and the cycle goes on: edits are still applied
                    // and export is still tried.
                    _logger.LogError("Import failed: {0}", exc.Message);
                }

                // Edits are applied after this cycle's import and before its export.
                await ApplyEditsAsync();

                try
                {
                    await _synchronizer.ExportAsync(stop.Token);
                }
                catch (Exception exc)
                {
                    _logger.LogError("Export failed: {0}", exc.Message);
                }

                // Waits for the next cycle; quit ends the wait without an exception.
                await Task.WhenAny(Task.Delay(_syncDelay, stop.Token));
            }
        }

        /// <summary>
        ///     Serves the commands typed on <paramref name="input"/>, one a line, until quit.
        /// </summary>
        /// <param name="input">The input.</param>
        public async Task ReadCommandsAsync(TextReader input)
        {
            string line;
            // Quit is checked only before each read, so a read that is already waiting is not
            // cancelled. The loop then ends with the next line, or when ReadLineAsync returns null
            // at the end of input.
            while (!_quit.IsCancellationRequested && (line = await input.ReadLineAsync()) != null)
            {
                Execute(line);
            }
        }

        /// <summary>
        ///     Serves one command: list and quit at once, the edits of users at the next cycle.
        /// </summary>
        /// <param name="line">The command line.</param>
        public void Execute(string line)
        {
            // A null line counts as empty and gets the usage text. Runs of spaces collapse, so a
            // name or passcode cannot hold a space. For example, "user <guid> 3 Ann 1234" gives 5
            // words.
            var words = (line ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // An empty line gives null here, which reaches the default case. Command words match
            // case-sensitively.
            switch (words.FirstOrDefault())
            {
                case "list":
                    List();
                    break;
                case "quit":
                    _quit.Cancel();
                    break;
                // A known command with the wrong number of words or bad arguments fails its guard
                // and falls through to the usage text.
                case "user" when IsEdit(words, 5):
                case "delete" when IsEdit(words, 3):
                case "unreferenced" when IsEdit(words, 2):
                    _edits.Enqueue(words);
                    Console.WriteLine("Queued for the next cycle.");
                    break;
                default:
                    Console.WriteLine(_usage);
                    break;
            }
        }

        private static bool IsEdit(string[] words, int length)
        {
            // Needs the exact word count and a Guid as the second word. For 3 or more words, the
            // third must also be an int. The index range is checked later, in ApplyEditsAsync,
            // against the panel type.
            return words.Length == length && Guid.TryParse(words[1], out _) && (length < 3 || int.TryParse(words[2], out _));
        }

        private void List()
        {
            // Panels are listed in name order. With none, only the message is printed.
            var panels = _repository.GetAll().OrderBy(x => x.Name).ToList();
            if (panels.Count == 0)
            {
                Console.WriteLine("No panels.");
            }

            foreach (var panel in panels)
            {
                var maxUsers = _capabilities.GetPanelCapabilities(panel.PanelType).MaxUsers;
                // A panel with no state set prints an empty field. A line ends like "3/32 users":
                // users held, then MaxUsers for the panel type.
                Console.WriteLine($"{panel.Id} {panel.Name} {panel.PanelType} {_panelStateService.GetState(panel.Id)} {panel.Users.Count}/{maxUsers} users");
            }
        }

        private async Task ApplyEditsAsync()
        {
            // Drains every queued edit, including any queued while draining.
            while (_edits.TryDequeue(out var words))
            {
                // Guid.Parse cannot fail here, since IsEdit already checked the word.
                var panel = await _repository.GetAsync(Guid.Parse(words[1]));
                if (panel == null)
                {
                    Console.WriteLine($"Panel: {words[1]} - unknown, nothing changed.");
                    continue;
                }

                // Only unreferenced has two words. It gets index 0 and skips the range check.
                var index = words.Length > 2 ? int.Parse(words[2]) : 0;
                // Valid indexes run from 1 to MaxUsers inclusive. With MaxUsers 32, the values 0
                // and 33 are refused.
                if (words.Length > 2 && (index < 1 || index > _capabilities.GetPanelCapabilities(panel.PanelType).MaxUsers))
                {
                    Console.WriteLine($"Panel: {panel.Id} - user {index} out of range, nothing changed.");
                    continue;
                }

                // Users are matched by Id equal to the index. For unreferenced the result is not
                // used.
                var user = panel.Users.Find(x => x.Id == index);
                switch (words[0])
                {
                    case "user":
                        // Passcode has no setter, so a new user is built. The old user's other
                        // settings are carried over, so only the name and passcode change.
                        // AreaLevels is the same dictionary instance, not a copy.
                        var changed = new IntrusionUser(index, words[3], words[4]);
                        if (user != null)
                        {
                            changed.Language = user.Language;
                            changed.RemoteAccess = user.RemoteAccess;
                            changed.SiteCode = user.SiteCode;
                            changed.AccessCode = user.AccessCode;
                            changed.KeyFob = user.KeyFob;
                            changed.AreaLevels = user.AreaLevels;
                            changed.UserGroup = user.UserGroup;
                        }

                        // Records an added event for a new index, or an updated event for an
                        // existing one.
                        panel.AddOrUpdateUser(changed);
                        break;
                    // This guarded case must come before the plain delete case. Deleting an
                    // unknown user only reports it.
                    case "delete" when user == null:
                        Console.WriteLine($"Panel: {panel.Id} - user {index} unknown, nothing changed.");
                        break;
                    case "delete":
                        panel.DeleteUser(index);
                        break;
                    // Only unreferenced reaches this case, because the queue holds just the three
                    // checked commands.
                    default:
                        panel.MarkNotReferenced();
                        break;
                }
            }
        }
    }
}
