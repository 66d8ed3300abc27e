/*
 * Tests rules that need no back end: the order and sizes produced by the Batch extension, how
 * TaskExecutor reports exceptions and skips null results, and the ranges and required fields that
 * the RpsApiOptions and RpsApiEndpoint validators enforce.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.Intrusion.Rps.Integration.Configuration;
using Ixdalin.Intrusion.Rps.Integration.Extensions;
using Ixdalin.Intrusion.Rps.Integration.Services;
using Xunit;

namespace Ixdalin.Intrusion.Rps.Integration.Tests
{
    public class RuleTests
    {
        [Fact]
        public void BatchSplitsInOrderAndRefusesSizesBelowOne()
        {
            // Five items in batches of 2 give 2, 2 and 1; the next line shows that flattening the
            // batches gives back the original order.
            Assert.Equal(new[] { 2, 2, 1 }, Enumerable.Range(0, 5).Batch(2).Select(x => x.Count()));
            Assert.Equal(Enumerable.Range(0, 5), Enumerable.Range(0, 5).Batch(2).SelectMany(x => x));
            // A batch size larger than the input gives one batch.
            Assert.Single(Enumerable.Range(0, 2).Batch(5));
            Assert.Throws<ArgumentOutOfRangeException>(() => new[] { 1 }.Batch(0));
        }

        [Fact]
        public async Task TaskExecutorThrowsTheFirstExceptionOrHandsAllToTheHandlerAndLeavesOutNulls()
        {
            // For inputs 0 to 4: 0 gives null, 1 and 3 throw with their own value as the message,
            // and 2 and 4 return "2" and "4".
            async Task<string> Work(int x)
            {
                // Yielding first makes each failure come through the returned task instead of
                // being thrown while the work is being started.
                await Task.Yield();
                if (x % 2 == 1)
                {
                    throw new InvalidOperationException(x.ToString());
                }

                return x == 0 ? null : x.ToString();
            }

            // Without a handler, the exception from input 1 is the one that is thrown.
            var thrown = await Assert.ThrowsAsync<InvalidOperationException>(() => TaskExecutor.ExecuteAsync<int, string>(Enumerable.Range(0, 5), Work, 2));
            Assert.Equal("1", thrown.Message);

            var handled = new List<string>();
            // With a handler, both exceptions reach the handler in input order, and the null
            // result from 0 is left out of results.
            var results = await TaskExecutor.ExecuteAsync<int, string>(Enumerable.Range(0, 5), Work, 2, default, x => handled.Add(x.Message));
            Assert.Equal(new[] { "2", "4" }, results);
            Assert.Equal(new[] { "1", "3" }, handled);
        }

        [Fact]
        public void ValidatorsRefuseValuesOutOfRange()
        {
            // Defaults pass both validators.
            new RpsApiOptions().ValidateOptions();
            new RpsApiEndpoint("http://rps.invalid", "admin", "secret").Validate();

            // Each action moves one field out of range on a fresh RpsApiOptions, so every case
            // fails for that field alone. BulkSize 0 and 2001 fall on either side of the accepted
            // range, and so do MaxSyncPanels 0 and 21.
            var invalidOptions = new Action<RpsApiOptions>[]
            {
                x => x.PanelSyncDelay = 0, x => x.TaskCheckDelay = 0, x => x.TaskMaxWaitTime = 59,
                x => x.BulkSize = 0, x => x.BulkSize = 2001, x => x.MaxSyncPanels = 0, x => x.MaxSyncPanels = 21
            };
            foreach (var invalid in invalidOptions)
            {
                var options = new RpsApiOptions();
                invalid(options);
                Assert.ThrowsAny<Exception>(options.ValidateOptions);
            }

            // A missing Address, a missing UserName and RpsApiEndpoint.Default each throw
            // ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => new RpsApiEndpoint { UserName = "admin", Password = "secret" }.Validate());
            Assert.Throws<ArgumentNullException>(() => new RpsApiEndpoint { Address = "http://rps.invalid", Password = "secret" }.Validate());
            Assert.Throws<ArgumentNullException>(() => RpsApiEndpoint.Default.Validate());
        }
    }
}
