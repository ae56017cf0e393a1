/*
 * Copies account users, clients and groups from a file source to MeldaRix, using the switches and
 * shared tallies taken from an AccountsSyncConfig. MigrateUsersGroupsAndClients is the entry
 * point: it runs the user step, then the client step, then the group step, each only when its
 * switch is on. Each step reads its list from the source and skips names in the matching exclusion
 * set of the shared CloudTransferDetail. It then reports one ProgressValue per remaining entry and
 * records the entry there as migrated or failed. When client upgrading is on, a user that already
 * exists on the destination as a client is given folder, file box and user management rights. This
 * uses a client list that is fetched once and kept for the rest of the run.
 */
using MeldaRix.Api.Client;
using MeldaRix.Api.Client.Exceptions;
using MeldaRix.Api.Client.Extensions;
using MeldaRix.Api.Client.Models;
using MeldaRix.Api.Client.Requests;
using MeldaRix.Sync.MigrationEngine.Extensions;
using MeldaRix.Sync.MigrationEngine.Source;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace MeldaRix.Sync.MigrationEngine
{
    /// <summary>
    /// Copies users, clients and groups from the file source into the MeldaRix account. Each entry
    /// is counted and tallied as migrated, already present or failed in the shared
    /// CloudTransferDetail, and one entry failing does not stop the run.
    /// </summary>
    public class MeldaRixAccountsSync
    {
        private IMeldaRixClient _api;

        private IFileSource _fileSource;

        /// <summary>
        /// The three migrate switches choose which steps run. upgradeClients only matters inside
        /// the user step, when a user already exists on the destination.
        /// </summary>
        private bool migrateUsers;
        private bool migrateGroups;
        private bool migrateClients;
        private bool upgradeClients;

        /// <summary>
        /// Checked at the top of every loop pass and passed to every source and API call.
        /// </summary>
        private CancellationToken _token;

        /// <summary>
        /// Holds the exclusion sets read by all three steps, plus the totals and the migrated and
        /// failed lists. The code here only adds to them, so the caller reads the outcome there
        /// after the run.
        /// </summary>
        private CloudTransferDetail _cloudTransferDetail;

        /// <summary>
        /// May be null, in which case ReportProgress reports nothing.
        /// </summary>
        private IProgress<ProgressValue> _progressBarWorker;

        /// <summary>
        /// The switch values are bools copied into fields, so changing the config's switches after
        /// construction has no effect on this instance.
        /// </summary>
        public MeldaRixAccountsSync(AccountsSyncConfig syncConfig, CancellationToken token)
        {
            _api = syncConfig._api;
            _fileSource = syncConfig.FileSource;

            migrateUsers = syncConfig.MigrateUsers;
            migrateGroups = syncConfig.MigrateGroups;
            migrateClients = syncConfig.MigrateClients;
            upgradeClients = syncConfig.UpgradeClients;
            _cloudTransferDetail = syncConfig.CloudTransferDetail;

            _progressBarWorker = syncConfig.ProgressBarWorker;

            _token = token;
        }

        /// <summary>
        /// Groups run last, after both account steps have finished. A cancellation thrown in any
        /// step ends the whole run, so the later steps do not start.
        /// </summary>
        public async Task MigrateUsersGroupsAndClients()
        {
            IFileSource fileSource = _fileSource;
            if (migrateUsers)
            {
                await MigrateUsers(fileSource);
            }
            if (migrateClients)
            {
                await MigrateClients(fileSource);
            }
            if (migrateGroups)
            {
                await MigrateGroups(fileSource);
            }
        }

        /// <summary>
        /// Excluded addresses are skipped before anything is counted or reported, so they appear in
        /// no tally. Every other user is counted once in the total accounts and then ends up in
        /// either MigratedAccounts (newly created or already present) or FailedAccounts.
        /// </summary>
        private async Task MigrateUsers(IFileSource fileSource)
        {
            IEnumerable<IAccountUser> usersToMigrate = await fileSource.GetAllAccountUsersAsync(_token);
            HashSet<string> excludedUsersList = _cloudTransferDetail.ExcludedUsers;

            foreach (IAccountUser user in usersToMigrate)
            {
                // This check sits outside the try, so a cancellation here leaves the loop and the
                // method instead of being recorded as a failed user.
                _token.ThrowIfCancellationRequested();
                if (excludedUsersList.Contains(user.EmailId))
                {
                    Logger.WriteInfoLog("[MigrateUsersGroupsAndClients]Ignoring user : " + user.EmailId).Forget();
                    continue;
                }

                ProgressValue progress = new ProgressValue()
                {
                    Name = user.FirstName + " " + user.LastName,
                    EmailId = user.EmailId,
                    Maximum = 1
                };
                progress.Progress = 0;
                progress.FileState = ProgressValue.State.InProgress;
                // Reported once in the InProgress state. Later FileState changes are made on the
                // same object and are not reported again here.
                ReportProgress(progress);

                _cloudTransferDetail.IncrementTotalAccounts();
                try
                {
                    // Admins get the admin role set and everyone else the normal set. Each user
                    // gets its own freshly generated random password.
                    AccountUser userToAdd = new AccountUser
                    {
                        Email = user.EmailId,
                        FirstName = user.FirstName,
                        LastName = user.LastName,
                        Company = user.Company,
                        IsAdministrator = user.IsAdmin,
                        Roles = user.IsAdmin ? PermissionMigration.AdminNormalUserRoles.AdminUserRoles : PermissionMigration.AdminNormalUserRoles.NormalUserRoles,
                        Password = CreateAccountPassword(),
                    };

                    await _api.Users.CreateAccountUser(userToAdd, false, true, false, false, true).ExecuteAsync(_token);
                    
                    _cloudTransferDetail.MigratedAccounts.Add(user.EmailId);
                    progress.FileState = ProgressValue.State.Complete;
                }
                catch (Exception ex)
                {
                    // A conflict is recognised only by the text "Conflict Users:" in the exception
                    // message. Any other exception, including a cancellation thrown by the call,
                    // records the user as failed, and the loop moves on to the next user.
                    if (!ex.Message.Contains("Conflict Users:"))
                    {
                        _cloudTransferDetail.FailedAccounts.Add(user.EmailId);
                        progress.FileState = ProgressValue.State.Failed;
                        Logger.WriteFailureLog("[MigrateUsers] Failed to upload user " + user.FirstName + ". Error: " + ex.Message).Forget();
                        Logger.WriteAppLog("[MigrateUsersGroupsAndClients] Exception while migrating user: " + ex?.ToString()).Forget();
                    }
                    else
                    {
                        // UpgradeClientToUser logs and swallows its own errors, so the user is
                        // still counted as already present and migrated even if the upgrade fails.
                        if (upgradeClients)
                        {
                            await UpgradeClientToUser(user.EmailId);
                        }

                        progress.FileState = ProgressValue.State.AlreadyPresent;
                        _cloudTransferDetail.MigratedAccounts.Add(user.EmailId);
                        Logger.WriteInfoLog("[MigrateUsersGroupsAndClients]User already present on the destination." + ex.Message).Forget();
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Maps destination client email, ignoring case, to client id. It stays null until
        /// UpgradeClientToUser first needs it, and stays null again if that fetch fails.
        /// </summary>
        private Dictionary<string, String> ClientsOnDestination;
        private async Task UpgradeClientToUser(string emailId)
        {
            // The destination client list is fetched lazily, so runs that never hit a conflict
            // make no call. A failed fetch is logged below and tried again on the next upgrade;
            // of two clients with the same address, the later one is kept.
            try
            {
                if (ClientsOnDestination == null)
                {
                    ODataFeed<Contact> clients = await _api.Accounts.GetClients().ExecuteAsync(_token);
                    ClientsOnDestination = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
                    foreach (Contact client in clients.Feed)
                    {
                        ClientsOnDestination[client.Email] = client.Id;
                    }
                }
                // An address with no client entry on the destination is left unchanged, and the
                // caller just counts the user as already present.
                if (ClientsOnDestination.ContainsKey(emailId) == true)
                {
                    string clientId = string.Empty;
                    ClientsOnDestination.TryGetValue(emailId, out clientId);
                    // Only the three rights flags are sent, addressed by the client's id.
                    await _api.Users.UpdateAccountUser(clientId, new AccountUser
                    {
                        CanCreateFolders = true,
                        CanUseFileBox = true,
                        CanManageUsers = true
                    }).ExecuteAsync(_token);
                    Logger.WriteInfoLog("[UpgradeToClient] Client: " + emailId + " upgraded to employee").Forget();
                }
            }
            catch (Exception ex)
            {
                // Any failure, a cancelled call included, ends here, so the user loop that called
                // this carries on.
                Logger.WriteAppLog("[MigrateUsersGroupsAndClients] Exception while upgrading client: " + ex?.ToString()).Forget();
            }

            return;
        }

        /// <summary>
        /// Follows the same flow as MigrateUsers but with the client exclusion set and client
        /// tallies. A conflict always counts as already present and has no upgrade step.
        /// </summary>
        private async Task MigrateClients(IFileSource fileSource)
        {
            IEnumerable<IAccountUser> clientsToMigrate;
            try
            {
                // A source that throws NotImplementedException here has no client support. The
                // step then ends with nothing counted, and the group step still runs afterwards.
                clientsToMigrate = await fileSource.GetAllAccountClientsAsync(_token);
            }
            catch (NotImplementedException)
            {
                Logger.WriteFailureLog("Client migration not supported for the selected source type").Forget();
                return;
            }
            HashSet<string> excludedClients = _cloudTransferDetail.ExcludedClients;

            foreach (IAccountUser client in clientsToMigrate)
            {
                _token.ThrowIfCancellationRequested();
                if (excludedClients.Contains(client.EmailId))
                {
                    Logger.WriteInfoLog("[MigrateUsersGroupsAndClients]Ignoring client: " + client.EmailId).Forget();
                    continue;
                }

                ProgressValue progress = new ProgressValue()
                {
                    Name = client.FirstName + " " + client.LastName,
                    EmailId = client.EmailId,
                    Maximum = 1
                };
                progress.Progress = 0;
                progress.FileState = ProgressValue.State.InProgress;
                ReportProgress(progress);

                _cloudTransferDetail.IncrementTotalAccounts();
                try
                {
                    // Built as a plain User and sent through Users.Create, rather than as an
                    // AccountUser with roles.
                    User clientToAdd = new User
                    {
                        Email = client.EmailId,
                        FirstName = client.FirstName,
                        LastName = client.LastName,
                        Company = client.Company,
                        Password = CreateAccountPassword(),
                    };

                    await _api.Users.Create(clientToAdd, false, true, false, false, true).ExecuteAsync(_token);
                    // New clients go to MigratedClients, as already-present clients do below.
                    _cloudTransferDetail.MigratedClients.Add(client.EmailId);
                    progress.FileState = ProgressValue.State.Complete;
                }
                catch (Exception ex)
                {
                    // Uses the same message text test as the user step.
                    if (ex.Message.Contains("Conflict Users:"))
                    {
                        progress.FileState = ProgressValue.State.AlreadyPresent;
                        _cloudTransferDetail.MigratedClients.Add(client.EmailId);
                        Logger.WriteInfoLog("[MigrateUsersGroupsAndClients] Client already present on the destination " + ex.Message).Forget();
                    }
                    else
                    {
                        _cloudTransferDetail.FailedClients.Add(client.EmailId);
                        progress.FileState = ProgressValue.State.Failed;
                        Logger.WriteFailureLog("[MigrateClients]Failed to upload client " + client.FirstName + ". Error: " + ex.Message).Forget();
                        Logger.WriteAppLog("[MigrateUsersGroupsAndClients] Exception while migrating client: " + ex?.ToString()).Forget();
                    }
                }
            }
        }

        /// <summary>
        /// Groups are matched by exact name on both sides. Example: source groups Sales, Sales and
        /// Ops with nothing excluded give one duplicate log for Sales, and only Ops is processed;
        /// Sales is not added to any tally.
        /// </summary>
        private async Task MigrateGroups(IFileSource fileSource)
        {
            // Excluded names are filtered out here. Every excluded name is logged below, even if
            // the source has no group by that name.
            IEnumerable<IAccountGroup> sourceDirtyGroup = (await fileSource.GetAllAccountGroupsAsync(_token)).Where(x => !_cloudTransferDetail.ExcludedGroups.Contains(x.Name));
            foreach (var gname in _cloudTransferDetail.ExcludedGroups)
            {
                Logger.WriteInfoLog("[MigrateUsersGroupsAndClients]Ignoring group: " + gname).Forget();
            }
            IEnumerable<IGrouping<string, IAccountGroup>> groupedSourceGrp = sourceDirtyGroup.GroupBy(x => x.Name);

            // reject all multiply defined groups
            List<IAccountGroup> cleanedSourceGroupList = groupedSourceGrp.Where(g => g.Count() == 1).Select(g => g.First()).ToList();
            List<string> duplicateList = groupedSourceGrp.Where(g => g.Count() > 1).Select(g => g.Key).ToList();
            foreach (string grp in duplicateList)
            {
                await Logger.WriteInfoLog("[MigrateGroups] Cannot migrate group :" + grp + " since multiple groupswith the same name exist on the source");
            }

            // get the list of groups in destination
            IEnumerable<IGrouping<string, Group>> destinationGroups = (await _api.Groups.Get().ExecuteAsync(_token)).Feed.GroupBy(x => x.Name);

            // reject all multiply defined groups
            List<Group> cleanedDestinationGroupList = destinationGroups.Where(g => g.Count() == 1).Select(g => g.First()).ToList();
            // A source group whose name appears more than once on the destination is marked failed
            // without any API call, in the else branch below.
            List<string> duplicateDestinationGroupList = destinationGroups.Where(g => g.Count() > 1).Select(g => g.Key).ToList();

            foreach (IAccountGroup group in cleanedSourceGroupList)
            {
                _token.ThrowIfCancellationRequested();

                ProgressValue progress = new ProgressValue()
                {
                    Name = group.Name,
                    EmailId = "-",
                    Maximum = 1
                };
                progress.Progress = 0;
                progress.FileState = ProgressValue.State.InProgress;
                ReportProgress(progress);

                if (duplicateDestinationGroupList.Contains(group.Name) == false)
                {
                    // The count is taken before the try, so this group is counted whether it
                    // succeeds or fails.
                    _cloudTransferDetail.IncrementTotalClients();

                    try
                    {
                        // Does the group already exist on the destinatiuon
                        Group destinationGroup = cleanedDestinationGroupList.Find(x => x.Name == group.Name);
                        // For an existing group, only source members missing on the destination,
                        // as judged by ContactComparer, are added; destination members are never
                        // removed. The state becomes AlreadyPresent, but the group is still added
                        // to MigratedGroups below.
                        if (destinationGroup != null)
                        {
                            IEnumerable<Contact> sourceMembers = await GetListOfContacts(group);
                            ODataFeed<Contact> destinationGroupMembers = await _api.Groups.GetContacts(destinationGroup.url).ExecuteAsync(_token);
                            // Which are the members of the source group that are not members of the destination group
                            IEnumerable<Contact> differenceMembers = sourceMembers.Except(destinationGroupMembers.Feed, new ContactComparer());
                            // Add these members to the destination group
                            await _api.Groups.CreateContacts(destinationGroup.url, differenceMembers).ExecuteAsync(_token);
                            progress.FileState = ProgressValue.State.AlreadyPresent;
                        }
                        else
                        {
                            // A new group is created with all of its source members in a single
                            // call.
                            Group groupToAdd = new Group
                            {
                                Name = group.Name,
                                Contacts = await GetListOfContacts(group)
                            };

                            await _api.Groups.Create(groupToAdd).ExecuteAsync(_token);
                            progress.FileState = ProgressValue.State.Complete;
                        }

                        _cloudTransferDetail.MigratedGroups.Add(group.Name);
                    }
                    catch (Exception ex)
                    {
                        // Any failure, a cancelled call included, marks only this group as failed,
                        // and the loop continues with the next group.
                        progress.FileState = ProgressValue.State.Failed;
                        _cloudTransferDetail.FailedGroups.Add(group.Name);
                        Logger.WriteAppLog("[MigrateUsersGroupsAndClients] Exception while migrating groups: " + ex?.ToString()).Forget();
                        Logger.WriteFailureLog("Failed to upload group " + group.Name + ". Error: " + ex.Message).Forget();
                    }
                }
                else
                {
                    progress.FileState = ProgressValue.State.Failed;
                    _cloudTransferDetail.FailedGroups.Add(group.Name);
                    await Logger.WriteFailureLog("[MigrateGroups] Cannot migrate group : " + group.Name + " since multiple groups with the same name exist on the destination");
                }
            }
        }

        /// <summary>
        /// Each member becomes a Contact that carries only its email address. The list keeps the
        /// source order and is empty for a group with no members.
        /// </summary>
        private async Task<IEnumerable<Contact>> GetListOfContacts(IAccountGroup group)
        {
            IList<Contact> contactList = new List<Contact>();
            IEnumerable<IAccountUser> sourceContactList = await group.GetMembersAsync(_token);
            foreach (IAccountUser user in sourceContactList)
            {
                Contact contact = new Contact()
                {
                    Email = user.EmailId,
                };
                contactList.Add(contact);
            }

            return contactList;
        }

        /// <summary>
        /// Draws 20 random bytes and maps each one by remainder to one of 62 letters and digits.
        /// For example, byte 200 gives 200 % 62 = 14, which is the letter O. All 20 bytes are
        /// redrawn until the result holds at least one uppercase letter, one lowercase letter and
        /// one digit, so the result is always 20 characters long.
        /// </summary>
        private static string CreateAccountPassword()
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            byte[] data = new byte[20];
            string password;
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                do
                {
                    rng.GetBytes(data);
                    password = new string(data.Select(b => chars[b % chars.Length]).ToArray());
                }
                while (!password.Any(char.IsUpper) || !password.Any(char.IsLower) || !password.Any(char.IsDigit));
            }
            return password;
        }

        internal void ReportProgress(ProgressValue progress)
        {
            _progressBarWorker?.Report(progress);
        }
    }
}
