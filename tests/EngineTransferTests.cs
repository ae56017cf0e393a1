/*
 * Moves a fixed local tree through the engine into the signed-in user's home folder, then reads it
 * back and checks each file's size and MD5 against the disk. The constructor builds the tree again
 * for each test instance: a few files of known length, one large random file, and a long chain of
 * sibling folders. It also opens the transfer logger whose lists and failures some tests read.
 * TransferAsync and AnalyzeAsync set up each run with a fresh TransferDetail, so every count
 * asserted belongs to one run. Two tests leave the cloud aside and check the cache pool's queue
 * order and that a differ stops on its own token.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using MeldaRix.Api.Client;
using MeldaRix.Api.Client.Models;
using MeldaRix.Sync.MigrationEngine;
using MeldaRix.Sync.MigrationEngine.Cache;
using MeldaRix.Sync.MigrationEngine.Source;
using Onboard.UI.ThirdPartySources.DiskFileSystem;
using Xunit;
using File = System.IO.File;

namespace Onboard.Tests
{
    /// <summary>
    /// Data-only transfers of local folders (the UI's DiskFolder) through MeldaRixSync and MigrationAnalyzer into the
    /// stand-in, configured as UploadViewModel configures them.
    /// </summary>
    public class EngineTransferTests
    {
        /// <summary>
        /// 8 MiB plus 3 bytes, 8,388,611 in all. With 1 MiB parts it is read as eight full parts
        /// and one of 3 bytes.
        /// </summary>
        private const int BigFileSize = 8 * 1024 * 1024 + 3;

        /// <summary>
        /// Sibling folders side by side at the root and below, each holding a one-byte n.txt: a chain d, d/d, d/d/d...
        /// with a folder e beside each link, so that e can be done while its parent still queues the next folder.
        /// </summary>
        private static readonly string[] SiblingFolders = Enumerable.Range(0, 60)
            .SelectMany(depth => new[] { "e", "d" }.Select(name => Path.Combine(Enumerable.Repeat("d", depth).Concat(new[] { name }).ToArray())))
            .ToArray();

        /// <summary>
        /// The folder name "Src" is also the cloud folder's name and the name the transfer logger
        /// is opened under.
        /// </summary>
        private readonly string _root = Path.Combine(TestCloud.NewTempFolder(), "Src");
        private readonly string _logKey = Guid.NewGuid().ToString("N");

        public EngineTransferTests()
        {
            // Creating "deeper" creates "sub" as well.
            Directory.CreateDirectory(Path.Combine(_root, "sub", "deeper"));
            File.WriteAllText(Path.Combine(_root, "a.txt"), "alpha");
            File.WriteAllText(Path.Combine(_root, "empty.txt"), string.Empty);
            var big = new byte[BigFileSize];
            // A fixed seed gives the same bytes on every run, though only size and MD5 are
            // compared.
            new Random(7).NextBytes(big);
            File.WriteAllBytes(Path.Combine(_root, "sub", "big.bin"), big);
            File.WriteAllText(Path.Combine(_root, "sub", "deeper", "c.log"), "gamma");
            foreach (string folder in SiblingFolders)
            {
                Directory.CreateDirectory(Path.Combine(_root, folder));
                File.WriteAllText(Path.Combine(_root, folder, "n.txt"), "n");
            }
            // Opened under the key and name that the log path lookups in the tests use.
            Logger.InitializeTransferLogger(_logKey, "Src");
        }

        [Fact]
        public async Task DataOnlyTransferMovesTheWholeTree()
        {
            ThrottledMeldaRixClient client = await TestCloud.SignInAsync();

            TransferDetail detail = await TransferAsync(client, await HomeAsync(client));

            var src = await ChildrenAsync(client, await HomeAsync(client), "Src");
            AssertSameFile("a.txt", src);
            AssertSameFile("empty.txt", src);
            var sub = await ChildrenAsync(client, src["sub"].url);
            AssertSameFile(Path.Combine("sub", "big.bin"), sub);
            AssertSameFile(Path.Combine("sub", "deeper", "c.log"), await ChildrenAsync(client, sub["deeper"].url));
            foreach (string folder in SiblingFolders)
            {
                AssertSameFile(Path.Combine(folder, "n.txt"), await ChildrenAsync(client, src, folder));
            }
            // Four named files (a.txt, empty.txt, big.bin, c.log) plus 120 n.txt files gives 124.
            Assert.Equal(4 + SiblingFolders.Length, detail.TotalFilesUploaded);
            Assert.Equal(0, detail.TotalFileUploadsFailed);
            // "alpha" and "gamma" are 5 bytes each, empty.txt is 0, and each n.txt is 1. So 5 +
            // 8,388,611 + 5 + 120 = 8,388,741.
            Assert.Equal(5 + BigFileSize + 5 + SiblingFolders.Length, detail.TotalFileSizeUploaded);
            string[] transferred = File.ReadAllLines(Logger.GetTransferedListLogFilePath(_logKey, "Src"));
            // One line per uploaded file, and the large file's line ends with its full local path.
            Assert.Equal(4 + SiblingFolders.Length, transferred.Length);
            Assert.Contains(transferred, line => line.EndsWith(Path.Combine(_root, "sub", "big.bin")));
        }

        [Fact]
        public async Task ReRunsUploadOnlyChangedFilesAndLeaveOutExcludedTypesAndOldFiles()
        {
            ThrottledMeldaRixClient client = await TestCloud.SignInAsync();
            Uri home = await HomeAsync(client);
            // Older than the lower modified-date filter set below, so a.txt is left out of every
            // run.
            File.SetLastWriteTimeUtc(Path.Combine(_root, "a.txt"), new DateTime(2000, 1, 1));
            Action<SyncConfig> filters = config =>
            {
                config.UseLowerModifiedDate = true;
                config.LowerModifiedDate = new DateTime(2010, 1, 1);
            };

            // The ".log" type is excluded, so c.log never goes up and "deeper" stays empty.
            TransferDetail first = await TransferAsync(client, home, filters, ".log");
            TransferDetail second = await TransferAsync(client, home, filters, ".log");
            File.WriteAllText(Path.Combine(_root, "empty.txt"), "now");
            File.WriteAllText(Path.Combine(_root, SiblingFolders.Last(), "new.txt"), "new");
            TransferDetail third = await TransferAsync(client, home, filters, ".log");

            // empty.txt, big.bin and the 120 n.txt files: 122.
            Assert.Equal(2 + SiblingFolders.Length, first.TotalFilesUploaded);
            // Nothing changed between the first and second runs, so the second uploads nothing.
            Assert.Equal(0, second.TotalFilesUploaded);
            // Only the changed empty.txt and the new file in the deepest folder go up.
            Assert.Equal(2, third.TotalFilesUploaded);
            var src = await ChildrenAsync(client, home, "Src");
            Assert.False(src.ContainsKey("a.txt"));
            AssertSameFile("empty.txt", src);
            AssertSameFile(Path.Combine(SiblingFolders.Last(), "new.txt"), await ChildrenAsync(client, src, SiblingFolders.Last()));
            var sub = await ChildrenAsync(client, src["sub"].url);
            Assert.Empty(await ChildrenAsync(client, sub["deeper"].url));
        }

        [Fact]
        public async Task AnalyzerCountsWhatWillBeTransferred()
        {
            ThrottledMeldaRixClient client = await TestCloud.SignInAsync();
            Uri home = await HomeAsync(client);

            TransferDetail detail = await AnalyzeAsync(client, home);

            // AnalyzeAsync excludes ".log", leaving a.txt, empty.txt, big.bin and the 120 n.txt
            // files.
            Assert.Equal(3 + SiblingFolders.Length, detail.TotalFiles);
            Assert.Equal(5 + BigFileSize + SiblingFolders.Length, detail.TotalFileSize);
            // "sub" and "deeper" plus the 120 sibling folders; the root itself is not counted.
            Assert.Equal(2 + SiblingFolders.Length, detail.TotalFolders);
            // The ".log" type is listed though its file is not counted, so the types seen include
            // the ignored ones.
            Assert.Equal(new[] { ".bin", ".log", ".txt" }, detail.FileTypes.OrderBy(t => t));

            await TransferAsync(client, home);
            File.WriteAllText(Path.Combine(_root, SiblingFolders.Last(), "new.txt"), "new");
            // After a full transfer, only the one new file is counted, so the analysis compares
            // the source with what the destination holds.
            Assert.Equal(1, (await AnalyzeAsync(client, home)).TotalFiles);
        }

        [Fact]
        public async Task PausedTransferWaitsAndCancelledOneLogsWhatItLeft()
        {
            var pause = new PauseTokenSource { IsPaused = true };
            // The client is given the pause token, so its requests wait while the pause is on.
            ThrottledMeldaRixClient client = await TestCloud.SignInAsync(pause.PauseToken);
            // A second client with the same OAuth token but no pause token, so it can read the
            // home folder while the transfer waits.
            var observer = new MeldaRixClient(client.BaseUri.ToString());
            observer.AddOAuthCredentials(client.GetOAuthToken());
            Uri home = await HomeAsync(observer);

            Task<TransferDetail> paused = TransferAsync(client, home);
            await Task.Delay(500);
            Assert.False(paused.IsCompleted);
            // Half a second in, the paused transfer has not finished and nothing has reached the
            // cloud.
            Assert.Empty(await ChildrenAsync(observer, home));
            pause.IsPaused = false;
            Assert.Equal(4 + SiblingFolders.Length, (await paused).TotalFilesUploaded);

            pause.IsPaused = true;
            var cancellation = new CancellationTokenSource();
            // Started while paused and cancelled at once, so it stops before uploading.
            Task<TransferDetail> cancelled = TransferAsync(client, home, token: cancellation.Token);
            cancellation.Cancel();
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => cancelled);
            // The failure log names the source root that was left untransferred.
            Assert.Contains(_root, File.ReadAllText(Logger.GetFailureLogFilePath(_logKey, "Src")));
        }

        [Fact]
        public async Task TheCachePoolServesRequestsInArrivalOrder()
        {
            var pool = new ByteCountPool(10);
            Task<IPooledResource<long>> large, small;
            // With 10 in the pool and 6 held, a request for 6 must wait (6 + 6 = 12).
            using (await pool.Allocate(6, CancellationToken.None))
            {
                large = pool.Allocate(6, CancellationToken.None);
                // Three would fit (6 + 3 = 9), yet this request still waits behind the earlier
                // one.
                small = pool.Allocate(3, CancellationToken.None);
                Assert.False(large.IsCompleted);
                Assert.False(small.IsCompleted);
            }
            // Once the 6 are returned, 6 + 3 = 9 fits, so both complete.
            Assert.True(large.IsCompleted && small.IsCompleted);
        }

        [Fact]
        public async Task EachDifferStopsOnItsOwnToken()
        {
            ThrottledMeldaRixClient client = await TestCloud.SignInAsync();
            var cancelled = new MeldaRixDiff(client, null, new CancellationToken(true), new MeldaRixDiffConfig());
            // As a second transfer or analysis does while the first still runs.
            new MeldaRixDiff(client, null, CancellationToken.None, new MeldaRixDiffConfig());

            var home = new Folder { url = await HomeAsync(client) };
            // The first differ's token was already cancelled, so its Diff must still throw
            // although a differ with an uncancelled token was built after it.
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => cancelled.Diff(new DiskFolder(new DirectoryInfo(_root), null), home));
        }

        /// <summary>
        /// A fresh detail per call keeps each run's counts apart. The ignored type goes into the
        /// detail before the run. The configure action runs after the defaults, so it can change
        /// them.
        /// </summary>
        private async Task<TransferDetail> TransferAsync(IMeldaRixClient client, Uri destination, Action<SyncConfig> configure = null, string ignoredType = null, CancellationToken token = default(CancellationToken))
        {
            TransferDetail detail = TransferDetail.GetEmptyInstance();
            if (ignoredType != null)
            {
                detail.FileTypesToIgnoreForTransfer.Add(ignoredType);
            }
            var syncConfig = new SyncConfig
            {
                SourceFolderList = new List<ISourceFolder> { new DiskFolder(new DirectoryInfo(_root), null) },
                MeldaRixRoot = destination,
                CreateSourceFolderOnSF = true
            };
            configure?.Invoke(syncConfig);
            await new MeldaRixSync(MeldaRixSync.ToolType.OnPrem, client, syncConfig, token, detail, uploaderConfiguration: new UploaderConfiguration())
                .SyncDataToCurrentUserFolder();
            return detail;
        }

        private async Task<TransferDetail> AnalyzeAsync(IMeldaRixClient client, Uri destination)
        {
            TransferDetail detail = TransferDetail.GetEmptyInstance();
            // ".log" is always excluded here, which the analyzer counts depend on.
            detail.FileTypesToIgnoreForTransfer.Add(".log");
            await new MigrationAnalyzer(new PreAnalysisConfig
            {
                CancellationToken = CancellationToken.None,
                RootDirectoryList = new List<ISourceFolder> { new DiskFolder(new DirectoryInfo(_root), null) },
                SourceFolderInsideSFRoot = true,
                MeldaRixClient = client,
                TransferDetail = detail,
                MeldaRixFolderUri = destination,
                FilesDiffOnly = false,
                GenerateMissingSfAccountsMap = false
            }).AnalyzeFileSystem();
            return detail;
        }

        /// <summary>
        /// The home folder's address by id, as UploadService.RetrieveMeldaRixFolderUri gives it.
        /// </summary>
        private static async Task<Uri> HomeAsync(IMeldaRixClient client)
        {
            Item home = await client.Items.Get().ExecuteAsync();
            // The home item is turned into an address by its id rather than its own url.
            return client.Items.GetAlias(home.Id);
        }

        private static async Task<Dictionary<string, Item>> ChildrenAsync(IMeldaRixClient client, Uri folder, string childName = null)
        {
            Dictionary<string, Item> children = (await client.Items.GetChildren(folder).ExecuteAsync()).Feed.ToDictionary(i => i.Name);
            // With a child name, this returns the named child's children. A duplicate or unknown
            // name throws and fails the test.
            return childName == null ? children : await ChildrenAsync(client, children[childName].url);
        }

        private static async Task<Dictionary<string, Item>> ChildrenAsync(IMeldaRixClient client, Dictionary<string, Item> folder, string relativePath)
        {
            // The path must use the platform separator, as the Path.Combine entries of
            // SiblingFolders do. For example, "d\d\e" descends three levels and returns e's
            // children.
            foreach (string name in relativePath.Split(Path.DirectorySeparatorChar))
            {
                folder = await ChildrenAsync(client, folder[name].url);
            }
            return folder;
        }

        private void AssertSameFile(string relativePath, Dictionary<string, Item> cloudFolder)
        {
            byte[] bytes = File.ReadAllBytes(Path.Combine(_root, relativePath));
            // The cast throws if the name belongs to a folder.
            var file = (MeldaRix.Api.Client.Models.File)cloudFolder[Path.GetFileName(relativePath)];
            Assert.Equal(bytes.LongLength, file.FileSizeBytes);
            using (MD5 md5 = MD5.Create())
            {
                // Lowercase hex with no hyphens, the same form the uploader stores for each file.
                Assert.Equal(BitConverter.ToString(md5.ComputeHash(bytes)).Replace("-", string.Empty).ToLowerInvariant(), file.Hash);
            }
        }
    }
}
