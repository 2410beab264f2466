using System;
using System.Linq;
using System.Text;
using System.Threading;
using LitJson;
using MeldaRix.Services;
using MeldaRix.Services.FileTransfer.Model;
using MeldaRix.Services.Threading;
using Xunit;

namespace Mivoza.Tests
{
    public class LibraryUnitTests
    {
        #region Thread pool

        private class CountingItem : IThreadQueueItem
        {
            public int Runs;
            public int ThreadId;
            public bool Fail;

            public void Execute()
            {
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
            for (var offset = 0; offset < big.Length; offset += 3001)
                md5.HashCore(big, offset, Math.Min(3001, big.Length - offset));
            Assert.Equal(MD5.GetString(big), MD5.BytesToHex(md5.HashFinal()));
        }

        #endregion

        #region JSON models

        [Fact]
        public void DirectoryEntry3ReadsMembersAndDefaultsTheRest()
        {
            var entry = new DirectoryEntry3(JsonMapper.ToObject(
                "{\"Type\":\"file\",\"ID\":\"fi123\",\"Name\":\"a.txt\",\"SizeBytes\":12," +
                "\"UploadedDate\":\"2020-05-06T07:08:09\",\"FileCount\":\"3\",\"Hash\":5}"));
            Assert.Equal("file", entry.Type);
            Assert.Equal("fi123", entry.ID);
            Assert.Equal("a.txt", entry.Name);
            Assert.Equal(12L, entry.SizeBytes);
            Assert.Equal(new DateTime(2020, 5, 6, 7, 8, 9), entry.UploadedDate);
            Assert.Equal(0, entry.FileCount);
            Assert.Null(entry.Hash);
            Assert.Null(entry.ParentID);

            var big = new DirectoryEntry3(JsonMapper.ToObject("{\"SizeBytes\":5000000000}"));
            Assert.Equal(5000000000L, big.SizeBytes);
            Assert.Null(big.UploadedDate);
        }

        [Fact]
        public void InitializeUploadResponseReadsJsonOrWholeBody()
        {
            var json = InitializeUploadResponse.FromString(
                "{\"uploadid\":\"u1\",\"resumeFileHash\":\"abc\",\"resumeFileSize\":4096,\"resumeIndex\":3," +
                "\"canResume\":true,\"uploadurl\":\"x\",\"finishurl\":\"y\"}");
            Assert.Equal("u1", json.UploadId);
            Assert.Equal("abc", json.FileHash);
            Assert.Equal(4096L, json.FileOffset);
            Assert.Equal(3, json.Index);
            Assert.True(json.ResumableUpload);

            var text = InitializeUploadResponse.FromString("ERROR - folder not found");
            Assert.Equal("ERROR - folder not found", text.UploadId);
            Assert.False(text.ResumableUpload);
        }

        #endregion
    }
}
