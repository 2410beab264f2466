/*
 * Unit tests for two library pieces that run without the server: the MultiThreader queue pool and
 * the MD5/SHA-1 helpers. The pool tests fill a small subclass's queue with items that count their
 * own runs, then start the pool and wait on it. One checks that every item ran once across more
 * than one thread; the other that a throwing item comes out of Run as an exception whose inner
 * exception is the item's. The hash test checks fixed digests, and that feeding MD5Managed in
 * chunks matches hashing the whole array at once.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using MeldaRix.Services;
using MeldaRix.Services.Threading;
using Xunit;

namespace Mivoza.Tests
{
    public class LibraryUnitTests
    {
        #region Thread pool

        /// <summary>
        /// Records how often and on which thread it ran. The 10 ms sleep keeps each item busy, so
        /// other pool threads take items from the queue meanwhile.
        /// </summary>
        private class CountingItem : IThreadQueueItem
        {
            public int Runs;
            public int ThreadId;
            public bool Fail;

            public void Execute()
            {
                // The increment is atomic, so an item run twice, even by two threads at once,
                // shows as 2.
                Interlocked.Increment(ref Runs);
                ThreadId = Thread.CurrentThread.ManagedThreadId;
                Thread.Sleep(10);
                if (Fail)
                    throw new InvalidOperationException("part failed");
            }

            public void Dispose()
            {
            }
        }

        private class Pool : MultiThreader<string>
        {
            public Pool(int threads) : base(new MultiThreaderConfig { NumberOfThreads = threads })
            {
            }

            /// <summary>
            /// The pool is its own invoker. Run returns only once the pool's threads have finished,
            /// and that is when the assertions read the items.
            /// </summary>
            public void Run()
            {
                StartInvokerPool(this);
                WaitTillAllThreadsComplete();
            }
        }

        [Fact]
        public void PoolRunsEveryItemOnceOverSeveralThreads()
        {
            var pool = new Pool(4);
            var items = Enumerable.Range(0, 40).Select(i => new CountingItem()).ToList();
            items.ForEach(pool.EnqueueThreadQueueItem);

            pool.Run();

            Assert.All(items, item => Assert.Equal(1, item.Runs));
            // Needs at least two distinct thread ids, so a pool that ran every item on one thread
            // fails here.
            Assert.True(items.Select(item => item.ThreadId).Distinct().Count() > 1);
            Assert.Equal(0, pool.GetThreadQueueCount());
        }

        [Fact]
        public void PoolThrowsWhenAnItemFails()
        {
            var pool = new Pool(3);
            for (var i = 0; i < 10; i++)
                pool.EnqueueThreadQueueItem(new CountingItem { Fail = i == 5 });

            var ex = Assert.ThrowsAny<Exception>(() => pool.Run());
            // Any outer exception type passes, but its inner exception must be the one the failing
            // item threw.
            Assert.IsType<InvalidOperationException>(ex.InnerException);
        }

        #endregion

        #region Hashes

        [Fact]
        public void HashHelpersGiveStandardDigests()
        {
            var data = Encoding.UTF8.GetBytes("abc");
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", MD5.GetString(data));
            Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", MD5.GetSha1String("abc"));

            var big = Enumerable.Range(0, 100000).Select(i => (byte)(i * 7)).ToArray();
            var md5 = new MD5Managed();
            md5.Initialize();
            // 3001 does not divide 100000: after 33 full chunks (99033 bytes), Min picks the 967
            // bytes that are left, so the last call is short.
            for (var offset = 0; offset < big.Length; offset += 3001)
                md5.HashCore(big, offset, Math.Min(3001, big.Length - offset));
            Assert.Equal(MD5.GetString(big), MD5.BytesToHex(md5.HashFinal()));
        }

        #endregion
    }
}
