/*
 * Runs the migration engine's permission and account paths end to end against a signed-in cloud
 * account, then reads the folders and access controls back through the client. Each test first
 * calls SignInAsync, which signs in at the listener's address and creates the shared
 * users-and-groups provider that the engine configs are given. The account sync test signs in
 * without the listener and uses no provider. SourceFolder builds the on-disk source trees with
 * their owner and permission info. ChildrenAsync and AccessAsync turn what the cloud holds into
 * name maps and sorted access strings that the asserts compare.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MeldaRix.Api.Client;
using MeldaRix.Api.Client.Models;
using MeldaRix.Sync.MigrationEngine;
using MeldaRix.Sync.MigrationEngine.PermissionMigration;
using MeldaRix.Sync.MigrationEngine.Source;
using Xunit;
using File = System.IO.File;

namespace Onboard.Tests
{
    /// <summary>
    /// Permission and account migration into the stand-in, run as the program runs them ("Migration Tool", whose
    /// group lookups go to GET .../ActiveDirectory/Groups), with the source's permission info and accounts handed in.
    /// </summary>
    public class EnginePermissionTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own listener.
        /// SignInAsync signs in at its BaseUri, and Dispose releases it.
        /// </summary>
        private readonly ActiveDirectoryGroupsListener _listener = new ActiveDirectoryGroupsListener();
        /// <summary>
        /// A fresh temp folder per test instance; SourceFolder puts each source folder under it by
        /// name, so two source folders in one test need different names.
        /// </summary>
        private readonly string _sourceRoot = TestCloud.NewTempFolder();
        /// <summary>
        /// Format "N" gives 32 hex digits without hyphens. The same key opens the transfer logger
        /// and later finds its permission failure log, so one test's logs never mix with another's.
        /// </summary>
        private readonly string _logKey = Guid.NewGuid().ToString("N");
        /// <summary>
        /// Null until SignInAsync runs, so a test that passes it to an engine config must sign in
        /// through SignInAsync first.
        /// </summary>
        private SfUsersAndGroupsInfoProvider _provider;

        public EnginePermissionTests()
        {
            // Sets up the app logger under the program's tool name on every test instance, ahead
            // of any transfer logger a test opens.
            Logger.InitializeAppLogger("Migration Tool", "SFMT");
        }

        public void Dispose()
        {
            // xUnit calls this after each test.
            _listener.Dispose();
        }

        [Fact]
        public async Task SharedFolderTransferGrantsMappedAccessAndReportsMissingAccounts()
        {
            // Signing in here also sets _provider, which the analyzer and the engine read below.
            ThrottledMeldaRixClient client = await SignInAsync();
            // This account owns the source folder. The returned user is not needed here, unlike
            // the one kept for the grant on Dest.
            await AddEmployeeAsync(client, "bob@x.test");
            User dave = await AddEmployeeAsync(client, "dave@x.test");
            // The source's group permission names this group, so the engine can map it.
            await client.Groups.Create(new Group { Name = "Engineering" }).ExecuteAsync();
            // Passing null for the email puts Dest in the signed-in user's own personal folder.
            Folder destination = await client.Items.CreateFolder(await PersonalFolderAsync(client, null), new Folder { Name = "Dest" }).ExecuteAsync();
            // New folders inherit this grant; the transfer must remove it from them.
            await client.AccessControls.CreateByItem(destination.url, new AccessControl { Principal = dave, CanView = true }).ExecuteAsync();
            TempSourceFolder project = SourceFolder("Proj", "bob@x.test", "a.txt", Path.Combine("sub", "b.txt"));
            // This account is never created in the cloud, so it is the one expected among the
            // missing accounts and in the permission failure log.
            project.Users.Add(new UserPermissionInfo { SourceId = @"TEST\carol", EmailId = "carol@x.test", Permission = PermissionType.Read });
            // The stand-in's groups have no AD GUID, so the engine knows them by name.
            project.Groups.Add(new GroupPermissionInfo { SourceId = "Engineering", GroupGuid = "Engineering", Permission = PermissionType.Modify });
            // Opened under the same key and folder name that the last assert uses to find the
            // permission failure log.
            Logger.InitializeTransferLogger(_logKey, "Proj");

            // The analysis runs before the sync, as in the program, with all three permission
            // kinds and the missing-accounts map switched on. It is given the provider whose
            // missing accounts are checked after both runs.
            await new MigrationAnalyzer(new PreAnalysisConfig
            {
                CancellationToken = CancellationToken.None,
                RootDirectoryList = new List<ISourceFolder> { project },
                SourceFolderInsideSFRoot = true,
                MeldaRixClient = client,
                TransferDetail = TransferDetail.GetEmptyInstance(),
                MeldaRixFolderUri = destination.url,
                GenerateMissingSfAccountsMap = true,
                SfUsersAndGroupsInfoProvider = _provider,
                OwnersPermission = true,
                UsersPermission = true,
                GroupsPermission = true
            }).AnalyzeFileSystem();
            // Because CreateSourceFolderOnSF is set, the source folder arrives as "Proj" inside
            // Dest rather than as loose files, which the lookups below rely on.
            var syncConfig = new SyncConfig { SourceFolderList = new List<ISourceFolder> { project }, MeldaRixRoot = destination.url, CreateSourceFolderOnSF = true };
            // One call uploads the data and applies the permissions, using a fresh TransferDetail
            // and default uploader settings.
            await new MeldaRixSync(MeldaRixSync.ToolType.OnPrem, client, syncConfig, CancellationToken.None, TransferDetail.GetEmptyInstance(), uploaderConfiguration: new UploaderConfiguration())
                .SyncDataAndPermissionsToSharedFolder(true, true, true);

            // The keys are source ids, not emails. Only the account with no cloud user is listed;
            // the owner and the group were both found.
            Assert.Equal(new[] { @"TEST\carol" }, _provider.AccountsNotPresentOnMeldarixList.Keys);
            // With a child name, ChildrenAsync returns the children of Dest's "Proj" folder, not
            // Dest's own children.
            Dictionary<string, Item> cloudProject = await ChildrenAsync(client, destination.url, "Proj");
            Assert.Equal(new[] { "a.txt", "sub" }, cloudProject.Keys.OrderBy(k => k));
            // The group's Modify maps to download, upload and delete. The owner adds manage
            // permissions to that. View is unset for both, and the view grant made on Dest is
            // gone. Ordinal sorting puts 'E' (0x45) ahead of 'b' (0x62).
            const string Expected = "Engineering:-dux-, bob@x.test:-duxm";
            // Proj and its subfolder must carry the same explicit entries. An entry kept only by
            // inheritance would end in " (inherited)" and fail the compare.
            Assert.Equal(Expected, await AccessAsync(client, (await ChildrenAsync(client, destination.url))["Proj"].url));
            Assert.Equal(Expected, await AccessAsync(client, cloudProject["sub"].url));
            // The account that could not be mapped is reported by its email in the folder's
            // permission failure log.
            Assert.Contains("carol@x.test", File.ReadAllText(Logger.GetPermissionFailureLogFilePath(_logKey, "Proj")));
        }

        [Fact]
        public async Task PersonalFolderTransferPutsEachRootInItsOwnersFolderAndProvisionsMissingOwners()
        {
            // Signing in here also sets the provider shared with the engine below.
            ThrottledMeldaRixClient client = await SignInAsync();
            await AddEmployeeAsync(client, "bob@x.test");
            await AddEmployeeAsync(client, "dave@x.test");
            // Eve is kept only as the principal of the grant on the existing root folder.
            User eve = await AddEmployeeAsync(client, "eve@x.test");
            await client.Groups.Create(new Group { Name = "Engineering" }).ExecuteAsync();
            // Bob's root folder is there already, with a grant that the new folders must not inherit.
            Folder bobsRoot = await client.Items.CreateFolder(await PersonalFolderAsync(client, "bob@x.test"), new Folder { Name = "Migrated" }).ExecuteAsync();
            await client.AccessControls.CreateByItem(bobsRoot.url, new AccessControl { Principal = eve, CanView = true }).ExecuteAsync();
            TempSourceFolder bobs = SourceFolder("BobProj", "bob@x.test", "a.txt", Path.Combine("sub", "b.txt"));
            bobs.Users.Add(new UserPermissionInfo { SourceId = @"TEST\dave", EmailId = "dave@x.test", Permission = PermissionType.Write });
            bobs.Groups.Add(new GroupPermissionInfo { SourceId = "Engineering", GroupGuid = "Engineering", Permission = PermissionType.Read });
            // The owner of this folder has no cloud account. With ProvisionUsers set, the run must
            // create one, because the lookup of that owner's personal folder at the end fails
            // without it.
            TempSourceFolder carols = SourceFolder("CarolProj", "carol@x.test", "c.txt");

            // Each source folder goes into a "Migrated" root in its owner's personal folder. For
            // bob that root already exists, so it must be reused.
            await new SyncToIndividuals(new SyncToIndividualConfig
            {
                CancellationToken = CancellationToken.None,
                CreateRootFolderForPermissionMigration = true,
                RootFolderNameForPermissionMigration = "Migrated",
                MigrateOwnership = true,
                MigrateUsersPermission = true,
                MigrateGroupsPermission = true,
                ProvisionUsers = true,
                MeldaRixClient = client,
                TransferDetail = TransferDetail.GetEmptyInstance(),
                SourceFolderList = new List<ISourceFolder> { bobs, carols },
                SfUsersAndGroupsInfoProvider = _provider
            }).MigratePermissions();

            // ChildrenAsync builds a name map with ToDictionary, which throws on a duplicate name.
            // So a second "Migrated" folder in bob's personal folder would fail here.
            Dictionary<string, Item> bobsMigrated = await ChildrenAsync(client, await PersonalFolderAsync(client, "bob@x.test"), "Migrated");
            Dictionary<string, Item> bobsProject = await ChildrenAsync(client, bobsMigrated["BobProj"].url);
            // Only bob's project is in his root; the other owner's project went elsewhere.
            Assert.Equal(new[] { "BobProj" }, bobsMigrated.Keys);
            Assert.Equal(new[] { "a.txt", "sub" }, bobsProject.Keys.OrderBy(k => k));
            Assert.Equal(new[] { "b.txt" }, (await ChildrenAsync(client, bobsProject["sub"].url)).Keys);
            // Read maps to download only, and Write to download and upload. Neither the owner nor
            // the view grant on the existing root appears among the entries.
            const string Expected = "Engineering:-d---, dave@x.test:-du--";
            Assert.Equal(Expected, await AccessAsync(client, bobsMigrated["BobProj"].url));
            Assert.Equal(Expected, await AccessAsync(client, bobsProject["sub"].url));
            // This lookup only succeeds if the missing owner was provisioned and given a personal
            // folder.
            Dictionary<string, Item> carolsMigrated = await ChildrenAsync(client, await PersonalFolderAsync(client, "carol@x.test"), "Migrated");
            Assert.Equal(new[] { "c.txt" }, (await ChildrenAsync(client, carolsMigrated["CarolProj"].url)).Keys);
        }

        [Fact]
        public async Task AccountsSyncCreatesAccountsOnceUpgradesClientsAndMergesGroups()
        {
            // Signs in without the listener and leaves _provider unset, since account sync is not
            // given one.
            ThrottledMeldaRixClient client = await TestCloud.SignInAsync();
            // Ben already exists as a user and "Team" already has a contact, so even the first run
            // has an account to find and a group to merge.
            await client.Users.Create(new User { Email = "ben@x.test" }).ExecuteAsync();
            await client.Groups.Create(new Group { Name = "Team", Contacts = new[] { new Contact { Email = "zed@x.test" } } }).ExecuteAsync();
            // Ann is an admin user and cat is only a client; both are members of "Team" below.
            var ann = new TestAccountUser("ann@x.test") { IsAdmin = true };
            var ben = new TestAccountUser("ben@x.test");
            var cat = new TestAccountUser("cat@x.test");
            var source = new TestFileSource();
            source.Users.AddRange(new[] { ann, ben });
            source.Clients.Add(cat);
            source.Groups.AddRange(new[] { new TestAccountGroup("Team", ann, cat), new TestAccountGroup("Solo", ben) });

            // The second run finds every account there already ("Conflict Users:") and the groups to merge.
            foreach (int run in new[] { 1, 2 })
            {
                // A fresh detail per run, so both runs must report the same lists on their own.
                CloudTransferDetail detail = CloudTransferDetail.GetEmptyInstance();
                await new MeldaRixAccountsSync(new AccountsSyncConfig
                {
                    _api = client,
                    FileSource = source,
                    MigrateUsers = true,
                    MigrateClients = true,
                    MigrateGroups = true,
                    UpgradeClients = true,
                    CloudTransferDetail = detail
                }, CancellationToken.None).MigrateUsersGroupsAndClients();

                // Accounts already in the cloud are still reported as migrated, not failed. That
                // holds for ben on run 1 and for everyone on run 2.
                Assert.Equal(new[] { "ann@x.test", "ben@x.test" }, detail.MigratedAccounts.OrderBy(e => e));
                Assert.Equal(new[] { "cat@x.test" }, detail.MigratedClients);
                Assert.Equal(new[] { "Solo", "Team" }, detail.MigratedGroups.OrderBy(g => g));
                Assert.Empty(detail.FailedAccounts.Concat(detail.FailedClients).Concat(detail.FailedGroups));
            }
            // Exactly one client exists after two runs, so the second run did not create cat
            // again.
            Assert.Equal(new[] { "cat@x.test" }, (await client.Accounts.GetClients().ExecuteAsync()).Feed.Select(c => c.Email));
            List<Group> groups = (await client.Groups.Get().ExecuteAsync()).Feed.OrderBy(g => g.Name).ToList();
            Assert.Equal(new[] { "Solo", "Team" }, groups.Select(g => g.Name));
            // After ordering, index 1 is "Team" ("Solo" < "Team"). Its existing contact is kept
            // and the source members are added, so the groups were merged, not replaced.
            Assert.Equal(new[] { "ann@x.test", "cat@x.test", "zed@x.test" }, groups[1].Contacts.Select(c => c.Email).OrderBy(e => e));
        }

        [Fact]
        public async Task CloudSyncToIndividualsMovesEachHomeFolderIntoItsUsersPersonalFolder()
        {
            // Signs in through the listener so the engine's provider is set.
            ThrottledMeldaRixClient client = await SignInAsync();
            var source = new TestFileSource();
            // Two users ahead of the others have no home folder, so their syncs fail: the workers go on past them.
            foreach (string name in new[] { "ann", "cid", "bob", "dave" })
            {
                await AddEmployeeAsync(client, name + "@x.test");
            }
            // These two users come first and have no home folder.
            source.Users.AddRange(new[] { new TestAccountUser("ann@x.test"), new TestAccountUser("cid@x.test") });
            foreach (string name in new[] { "bob", "dave" })
            {
                // Each home folder holds one file named after its user, and no owner is given.
                TempSourceFolder home = SourceFolder(name + "Home", null, name + ".txt");
                home.FolderType = FolderType.MeldaRixFolder;
                source.Users.Add(new TestAccountUser(name + "@x.test", home));
            }
            CloudTransferDetail detail = CloudTransferDetail.GetEmptyInstance();

            await new CloudSyncToIndividuals(new CloudSyncToIndividualConfig
            {
                CancellationToken = CancellationToken.None,
                MeldaRixClient = client,
                CloudTransferDetail = detail,
                SfUsersAndGroupsInfoProvider = _provider,
                FileSource = source,
                MigratePersonalFolder = true
            }).MigratePermissions();

            // The file sits directly in the personal folder, so the home folder's contents are
            // moved in, not wrapped in a folder such as "bobHome".
            Assert.Empty(detail.FailedAccounts);
            Assert.Equal(new[] { "bob.txt" }, (await ChildrenAsync(client, await PersonalFolderAsync(client, "bob@x.test"))).Keys);
            Assert.Equal(new[] { "dave.txt" }, (await ChildrenAsync(client, await PersonalFolderAsync(client, "dave@x.test"))).Keys);
        }

        /// <summary>
        /// Signs in to the listener's account and shares the permission lookups, as TransferJobConfigViewModel does.
        /// </summary>
        private async Task<ThrottledMeldaRixClient> SignInAsync()
        {
            // The listener's address replaces the default one, so the engine's group lookups reach
            // the listener.
            ThrottledMeldaRixClient client = await TestCloud.SignInAsync(baseUri: _listener.BaseUri);
            _provider = new SfUsersAndGroupsInfoProvider(client);
            // The helper's provider is a static property, so it is set on each sign-in to point at
            // this test's client and cache.
            PermissionMigrationHelper.SfUsersAndGroupsInfoProvider = _provider;
            return client;
        }

        private static Task<User> AddEmployeeAsync(IMeldaRixClient client, string email)
        {
            return client.Users.CreateAccountUser(new AccountUser { Email = email, FirstName = email.Split('@')[0] }).ExecuteAsync();
        }

        /// <summary>
        /// A source folder with the named files (text of their own names), owned by the given account.
        /// </summary>
        private TempSourceFolder SourceFolder(string name, string ownerEmail, params string[] files)
        {
            // With no file names the folder itself is never created on disk; every call here
            // passes at least one.
            string path = Path.Combine(_sourceRoot, name);
            foreach (string file in files)
            {
                // CreateDirectory makes any missing nested folders and does nothing when they
                // exist, so "sub\b.txt" gets "sub" made first.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(path, file)));
                File.WriteAllText(Path.Combine(path, file), file);
            }
            // The owner's source id and email are both the given email. A null email gives an
            // owner with null ids, as the home folders of the cloud sync test have.
            return new TempSourceFolder(path) { Owner = new UserPermissionInfo { SourceId = ownerEmail, EmailId = ownerEmail, Permission = PermissionType.Owner } };
        }

        /// <summary>
        /// The personal folder of the user with the email, or of the signed-in user.
        /// </summary>
        private static async Task<Uri> PersonalFolderAsync(IMeldaRixClient client, string email)
        {
            // A null email leaves the user null, so the top folders are the signed-in user's own.
            Uri user = email == null ? null : (await client.Users.Get(emailAddress: email).ExecuteAsync()).url;
            // Single throws unless exactly one top folder is marked as a home folder.
            return (await client.Users.GetTopFolders(user).ExecuteAsync()).Feed.OfType<Folder>().Single(f => f.Info.IsAHomeFolder == true).url;
        }

        private static async Task<Dictionary<string, Item>> ChildrenAsync(IMeldaRixClient client, Uri folder, string childName = null)
        {
            // ToDictionary throws on two items of one name, and an unknown child name throws
            // KeyNotFoundException. Either fails the test.
            Dictionary<string, Item> children = (await client.Items.GetChildren(folder).ExecuteAsync()).Feed.ToDictionary(i => i.Name);
            // A child name goes down one level, so the result is the named child's children, not
            // the folder's own.
            return childName == null ? children : await ChildrenAsync(client, children[childName].url);
        }

        /// <summary>
        /// The folder's access controls as "principal:flags", flags being view, download, upload, delete (x) and manage
        /// permissions, or '-'; an inherited one is marked so.
        /// </summary>
        private static async Task<string> AccessAsync(IMeldaRixClient client, Uri folder)
        {
            // Both inherited and explicit controls are listed; inherited ones are told apart only
            // by the suffix added below.
            IEnumerable<AccessControl> accessControls = (await client.AccessControls.GetByItem(folder).ExecuteAsync()).Feed;
            return string.Join(", ", accessControls
                .Select(a => (a.Principal.Email ?? a.Principal.Name) + ":"
                    + string.Concat(new[] { a.CanView, a.CanDownload, a.CanUpload, a.CanDelete, a.CanManagePermissions }.Select((f, i) => f == true ? "vduxm"[i] : '-'))
                    + (a.IsInherited == true ? " (inherited)" : string.Empty))
                .OrderBy(a => a, StringComparer.Ordinal));
        }
    }
}
