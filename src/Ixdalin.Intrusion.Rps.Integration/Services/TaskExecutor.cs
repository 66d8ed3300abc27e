using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Ixdalin.Intrusion.Rps.Integration.Services
{
    /// <summary>
    ///     Runs <see cref="Task"/>es in bulk. 
    /// </summary>
    [DebuggerStepThrough]
    internal static class TaskExecutor
    {
        /// <summary>
        ///     Runs a given <see cref="Task"/> function for each item within the given <paramref name="items"/> container in bulk. 
        /// </summary>
        /// <typeparam name="I">The type of the items.</typeparam>
        /// <typeparam name="O">The return type of the result.</typeparam>
        /// <param name="items">The items.</param>
        /// <param name="processItem">The processing task..</param>
        /// <param name="maxTasks">The maximum number of tasks to execute in parallel.</param>
        /// <param name="cancellationToken">The <see cref="CancellationToken"/>. Optional.</param>
        /// <param name="exceptionHandler">An optional <see cref="Exception"/> handler.<br/> If not provided, the first exception will be thrown.</param>
        /// <returns>Returns an <see cref="IList{O}"/> containing the valid tasks results of type <typeparamref name="O"/>. Take care, NULL results will be filtered out.</returns>
        /// <exception cref="ArgumentNullException">On null <paramref name="items"/> or <paramref name="processItem"/>.</exception>
        /// <exception cref="ArgumentOutOfRangeException">On invalid <paramref name="maxTasks"/>.</exception>
        public static async Task<IList<O>> ExecuteAsync<I, O>(IEnumerable<I> items, Func<I, Task<O>> processItem, int maxTasks = 5, CancellationToken cancellationToken = default,
            Action<Exception> exceptionHandler = null)
        {
            // Because the method is async, these argument exceptions surface through the returned
            // task and are not thrown at the call site.
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            if (processItem == null)
            {
                throw new ArgumentNullException(nameof(processItem));
            }

            if (maxTasks < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(maxTasks));
            }

            // Results keep item order within and across batches, minus failed items and null
            // results.
            var results = new List<O>();
            var offset = 0;

            // Items run in batches of maxTasks, and the next batch starts only after the whole
            // current batch has finished. For example, 12 items with maxTasks 5 give batches of 5,
            // 5 and 2, and Skip(15) then finds nothing and ends the loop.
            while (true)
            {
                // Cancellation is checked only between batches, and the token is not passed to
                // processItem, so a running batch always finishes.
                cancellationToken.ThrowIfCancellationRequested();

                // Every batch enumerates items again through Skip. Here the subset stays lazy, so
                // Any and ToArray each enumerate it again as well.
                var subset = items.Skip(offset).Take(maxTasks);

                if (!subset.Any()) break;

                var jobs = subset
                    .Select(x => new TaskWrapper<I, O>(processItem, x))
                    .ToArray();

                // WhenAll does not fault here, because each wrapper catches its own failure;
                // failures are read back from the wrappers afterwards.
                await Task.WhenAll(jobs.Select(x => x.ProcessAsync()));

                // Without a handler the first failure in the batch is rethrown, which discards the
                // results collected so far and skips the remaining batches. With a handler every
                // failure is reported and the loop continues.
                HandleExceptions(exceptionHandler, jobs.Where(x => x.Exception != null).Select(x => x.Exception));

                // Null results are dropped, so the list can be shorter than the input even when
                // nothing failed. Results of a non-nullable value type are never dropped.
                results.AddRange(jobs.Where(x => x.Exception == null).Select(x => x.Result).Where(x => x != null));

                offset += maxTasks;
            }

            return results;
        }

        /// <summary>
        ///     Runs a given <see cref="Task"/> function for each item within the given <paramref name="items"/> container in bulk.
        /// </summary>
        /// <typeparam name="I">The type of the items.</typeparam>
        /// <param name="items">The items.</param>
        /// <param name="processItem">The processing task.</param>
        /// <param name="maxTasks">The maximum number of tasks to execute in parallel.</param>
        /// <param name="cancellationToken">The <see cref="CancellationToken"/>. Optional.</param>
        /// <param name="exceptionHandler">An optional <see cref="Exception"/> handler.<br/> If not provided, the first exception will be thrown.</param>
        /// <exception cref="ArgumentNullException">On null <paramref name="items"/> or <paramref name="processItem"/>.</exception>
        /// <exception cref="ArgumentOutOfRangeException">On invalid <paramref name="maxTasks"/>.</exception>
        public static async Task ExecuteAsync<I>(IEnumerable<I> items, Func<I, Task> processItem, int maxTasks = 5, CancellationToken cancellationToken = default,
            Action<Exception> exceptionHandler = null)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            if (processItem == null)
            {
                throw new ArgumentNullException(nameof(processItem));
            }

            if (maxTasks < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(maxTasks));
            }

            var offset = 0;

            while (true)
            {
                cancellationToken.ThrowIfCancellationRequested();

                // ToList materializes the batch, so its items are enumerated only once per batch.
                var subset = items.Skip(offset).Take(maxTasks).ToList();

                if (subset.Count == 0) break;

                var jobs = subset
                    .Select(x => new TaskWrapper<I>(processItem, x))
                    .ToArray();

                await Task.WhenAll(jobs.Select(x => x.ProcessAsync()));

                HandleExceptions(exceptionHandler, jobs.Where(x => x.Exception != null).Select(x => x.Exception));

                offset += maxTasks;
            }
        }

        #region Privates and Helpers

        private static void HandleExceptions(Action<Exception> handler, IEnumerable<Exception> exceptions)
        {
            if (exceptions == null)
            {
                return;
            }

            if (handler == null)
            {
                // A batch without failures yields null here, so nothing is thrown.
                var firstException = exceptions.FirstOrDefault();

                if (firstException != null)
                {
                    throw firstException;
                }
            }
            else
            {
                // The handler is called one failure at a time, in item order, after the batch has
                // completed. An exception thrown by the handler escapes and stops the remaining
                // batches.
                foreach (var exception in exceptions)
                {
                    handler(exception);
                }
            }
        }

        /// <summary>
        /// The wrapper stores the outcome of each item instead of throwing, so one failure cannot
        /// hide the others in the same batch.
        /// </summary>
        private class TaskWrapper<I, O>
        {
            private readonly Func<I, Task<O>> _func;
            private readonly I _item;
            /// <summary>
            ///     Task Wrapper. 
            /// </summary>
            /// <param name="func">The function to execute.</param>
            /// <param name="item">The parameter.</param>
            /// <exception cref="ArgumentNullException">On null <paramref name="func"/>.</exception>
            public TaskWrapper(Func<I, Task<O>> func, I item)
            {
                _func = func ?? throw new ArgumentNullException(nameof(func));
                _item = item;

                Exception = null;
            }

            public async Task ProcessAsync()
            {
                try
                {
                    // A synchronous throw from _func and a faulted or cancelled task are both
                    // caught here, because the call sits inside the try.
                    Result = await _func(_item);
                }
                catch (Exception ex)
                {
                    // On failure Result keeps default(O), which is why callers filter on Exception
                    // and not on Result.
                    Exception = ex;
                }
            }

            /// <summary>
            ///     Task result.
            /// </summary>
            public O Result { get; private set; }


            /// <summary>
            ///     An <see cref="Exception"/> of the executed task or null
            /// </summary>
            public Exception Exception { get; private set; }
        }

        private class TaskWrapper<I>
        {
            private readonly Func<I, Task> _func;
            private readonly I _item;

            /// <summary>
            ///     Task Wrapper. 
            /// </summary>
            /// <param name="func">The function to execute.</param>
            /// <param name="item">The parameter.</param>
            /// <exception cref="ArgumentNullException">On null <paramref name="func"/>.</exception>
            public TaskWrapper(Func<I, Task> func, I item)
            {
                _func = func ?? throw new ArgumentNullException(nameof(func));
                _item = item;

                Exception = null;
            }

            public async Task ProcessAsync()
            {
                try
                {
                    await _func(_item);
                }
                catch (Exception ex)
                {
                    Exception = ex;
                }
            }

            /// <summary>
            ///     An <see cref="Exception"/> of the executed task or null
            /// </summary>
            public Exception Exception { get; private set; }
        }

        #endregion
    }
}
