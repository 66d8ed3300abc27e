/*
 * Waits for an RPS scheduled task to end by polling its status through the API client. The
 * constructor turns TaskCheckDelay and TaskMaxWaitTime from RpsApiOptions into a poll interval and
 * a deadline span. WaitAsync asks for the status once at once, then again after each interval,
 * until the task succeeds or fails, the status request gets HTTP 400, or the deadline passes.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Intrusion.Rps.Client;
using Ixdalin.Intrusion.Rps.Integration.Configuration;
using Ixdalin.Intrusion.Rps.Integration.Exceptions;
using Microsoft.Extensions.Logging;
using Microsoft.Rest;

namespace Ixdalin.Intrusion.Rps.Integration.Services
{
    /// <summary>
    ///     <inheritdoc cref="IRpsTaskTracker"/>
    /// </summary>
    internal class RpsTaskTracker : IRpsTaskTracker
    {
        private readonly ILogger<RpsTaskTracker> _logger;
        private readonly IRpsApiClient _client;
        private readonly TimeSpan _retryDelay;
        private readonly TimeSpan _maxRetryTime;

        /// <summary>
        ///     Default constructor.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="client">The rps api client.</param>
        /// <param name="options">The options.</param>
        /// <exception cref="ArgumentNullException">On null arguments.</exception>
        public RpsTaskTracker(ILogger<RpsTaskTracker> logger, IRpsApiClient client, RpsApiOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _client = client ?? throw new ArgumentNullException(nameof(client));

            // With the defaults of 5 and 300 seconds, the status is polled every 5 s and the wait
            // gives up after 300 s, which is about 61 peeks counting the first.
            _retryDelay = TimeSpan.FromSeconds(options.TaskCheckDelay);
            _maxRetryTime = TimeSpan.FromSeconds(options.TaskMaxWaitTime);
        }

        /// <inheritdoc cref="IRpsTaskTracker.WaitAsync"/>
        public async Task WaitAsync(Guid panelId, string taskId, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(taskId))
            {
                throw new ArgumentNullException(nameof(taskId));
            }

            // The deadline is fixed once per call in UTC, so time spent in requests and delays
            // counts against it.
            var maxTryTime = DateTime.UtcNow.Add(_maxRetryTime);
            // Starting at -1 makes the first peek number 0, which skips the delay so the first
            // request goes out at once.
            var tryCount = -1;

            while (DateTime.UtcNow < maxTryTime)
            {
                // If the token cancels Task.Delay, the TaskCanceledException is caught below and
                // logged as a timeout. The loop then comes back here and throws
                // OperationCanceledException, unless the deadline has already passed.
                cancellationToken.ThrowIfCancellationRequested();

                tryCount++;

                try
                {
                    if (tryCount > 0)
                    {
                        await Task.Delay(_retryDelay, cancellationToken);
                    }

                    _logger.LogDebug("Panel: {0} - Task: {1}, Peek: {2} Requesting state ...", panelId, taskId, tryCount);

                    // The request gets default instead of the caller's token, so cancellation does
                    // not cut it short.
                    var result = await _client.ScheduledTasks.GetTaskStatusAsync(taskId, default);

                    if (result.ReturnCode == "SUCCESS")
                    {
                        if (result.ReturnObject == null)
                        {
                            _logger.LogDebug("Panel: {0} - Task: {1}, Peek: {2} - Received null response", panelId, taskId, tryCount);
                            return;
                        }

                        _logger.LogDebug("Panel: {0} - Task: {1}, Peek: {2} Action: {3}, Status: {4}", panelId, taskId, tryCount,
                            result.ReturnObject.Action, result.ReturnObject.Status.StatusCode);

                        switch (result.ReturnObject.Action)
                        {
                            case "SUCCEED":
                                // Task finished
                                break;

                            case "CANCELLED":
                            case "FAILED":
                                // Task failed
                                throw new RpsApiTaskException("Task failed to execute", result.ReturnObject.Status.StatusCode);

                            // Any other action means the task is still running; continue goes back
                            // to the loop's deadline and cancellation checks.
                            default:

                                // Task not finished
                                continue;
                        }

                        return; // Exit loop
                    }

                    _logger.LogDebug("Panel: {0} - Task: {1}, Peek: {2}, ReturnCode: {3}", panelId, taskId, tryCount, result.ReturnCode);
                    // A return code other than SUCCESS ends the wait with ArgumentException, which
                    // neither handler below catches.
                    throw new ArgumentException("Task with id: " + taskId + " not found. " + result.ReturnMessage);
                }
                catch (TaskCanceledException)
                {
                    // Ignore rps reported timeout issue 
                    _logger.LogWarning("Panel: {0} - Task: {1}, Peek: {2}, Timeout Exception! Retrying ...", panelId, taskId, tryCount);
                }
                catch (HttpOperationException requestEx)
                {
                    // A 400 reply is taken as a finished task; any other HTTP failure is rethrown
                    // unchanged.
                    if (requestEx.Response.StatusCode == HttpStatusCode.BadRequest)
                    {
                        _logger.LogDebug("Panel: {0} - Task: {1}, Peek: {2} Action: {3}", panelId, taskId, tryCount, "SUCCEED (BadRequest)");
                        return; // Task finished
                    }

                    throw;
                }
            }

            // The deadline is checked before each delay, so the last delay and request can run
            // past TaskMaxWaitTime.
            throw new TimeoutException("Task with id: " + taskId + " not finished within " + _maxRetryTime.TotalSeconds + "s.");
        }
    }
}
