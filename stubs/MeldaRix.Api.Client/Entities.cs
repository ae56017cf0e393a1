// Stand-in for the cloud file-sharing service and its client library: the requests the project makes, each run on the
// in-memory account (CloudAccount) as the signed-in user.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using MeldaRix.Api.Client.Enums;
using MeldaRix.Api.Client.Exceptions;
using MeldaRix.Api.Client.Models;
using MeldaRix.Api.Client.Requests;

namespace MeldaRix.Api.Client.Entities
{
    public abstract class Entity
    {
        private readonly MeldaRixClient _client;

        internal Entity(MeldaRixClient client)
        {
            _client = client;
        }

        internal IQuery<T> Query<T>(Func<Request, T> operation)
        {
            return new Query<T>(_client, operation);
        }

        internal Uri BaseUri
        {
            get { return _client.BaseUri; }
        }
    }

    public class ItemsEntity : Entity
    {
        internal ItemsEntity(MeldaRixClient client) : base(client)
        {
        }

        public Uri GetAlias(string id)
        {
            return CloudAccount.EntityUri(BaseUri, "Items", id);
        }

        public Uri GetAlias(ItemAlias alias)
        {
            return GetAlias(alias.ToString().ToLowerInvariant());
        }

        /// <summary>
        /// The item at the URL; without one, the signed-in user's home folder.
        /// </summary>
        public IQuery<Item> Get(Uri url = null)
        {
            return Query(r => r.Account.ToModel(r.Account.GetItem(url, r.User), r.BaseUri, r.Expands, r.User));
        }

        public IQuery<ODataFeed<Item>> GetChildren(Uri url, bool includeDeleted = false, ItemOrderingMode orderingMode = default(ItemOrderingMode))
        {
            return Query(r => r.Account.Feed(new Uri(url + "/Children"), r.Account.Children(r.Account.GetFolder(url, r.User), r.User), r.BaseUri));
        }

        public IQuery<Folder> CreateFolder(Uri parentUrl, Folder folder, bool overwrite = false, bool passthrough = false)
        {
            return Query(r =>
            {
                CloudAccount.StoredItem parent = r.Account.GetFolder(parentUrl, r.User);
                return (Folder)r.Account.ToModel(r.Account.AddItem(parent, folder.Name, true), r.BaseUri, r.Expands);
            });
        }

        public IQuery Delete(Uri url)
        {
            return (IQuery)Query(r =>
            {
                r.Account.DeleteItem(r.Account.GetItem(url, r.User));
                return true;
            });
        }
    }

    public class UsersEntity : Entity
    {
        internal UsersEntity(MeldaRixClient client) : base(client)
        {
        }

        /// <summary>
        /// The user at the URL or with the email address; without either, the signed-in user.
        /// </summary>
        public IQuery<User> Get(Uri url = null, string emailAddress = null)
        {
            return Query(r =>
            {
                CloudAccount.StoredUser user = r.User;
                if (emailAddress != null)
                {
                    user = r.Account.FindUser(emailAddress);
                }
                else if (url != null)
                {
                    string id = CloudAccount.IdOf(url, "Users");
                    user = id != null && r.Account.Users.ContainsKey(id) ? r.Account.Users[id] : null;
                }
                if (user == null)
                {
                    throw CloudAccount.NotFound("User");
                }
                return r.Account.UserModel(user, r.BaseUri);
            });
        }

        public IQuery<UserInfo> GetInfo()
        {
            return Query(r => new UserInfo { PlanFeatures = new PlanFeatures { IsAdministrator = r.User.IsAdministrator } });
        }

        /// <summary>
        /// The top folders of the user at the URL, without one of the signed-in user: the home folder of an employee,
        /// and the shared folders.
        /// </summary>
        public IQuery<ODataFeed<Item>> GetTopFolders(Uri url = null)
        {
            return Query(r =>
            {
                CloudAccount.StoredUser user = r.User;
                if (url != null && !r.Account.Users.TryGetValue(CloudAccount.IdOf(url, "Users") ?? string.Empty, out user))
                {
                    throw CloudAccount.NotFound("User");
                }
                var topFolders = new List<CloudAccount.StoredItem>();
                if (user.HomeFolderId != null)
                {
                    topFolders.Add(r.Account.GetItem(null, user));
                }
                topFolders.Add(r.Account.GetItem(CloudAccount.EntityUri(r.BaseUri, "Items", CloudAccount.AllSharedId), user));
                return r.Account.Feed(new Uri(CloudAccount.EntityUri(r.BaseUri, "Users", user.Id) + "/TopFolders"), topFolders, r.BaseUri);
            });
        }

        /// <summary>
        /// Adds an employee; an email that is taken fails with "Conflict Users:".
        /// </summary>
        public IQuery<User> CreateAccountUser(AccountUser user, bool pushCreatorDefaultSettings = false, bool addshared = false, bool notify = false, bool ifNecessary = false, bool addPersonal = false)
        {
            return Query(r => r.Account.UserModel(r.Account.AddUser(user, true), r.BaseUri));
        }

        /// <summary>
        /// Adds a client; an email that is taken fails with "Conflict Users:".
        /// </summary>
        public IQuery<User> Create(User user, bool pushCreatorDefaultSettings = false, bool addshared = false, bool notify = false, bool ifNecessary = false, bool addPersonal = false)
        {
            return Query(r => r.Account.UserModel(r.Account.AddUser(user, false), r.BaseUri));
        }

        /// <summary>
        /// A user who may create folders, use the file box or manage users becomes an employee.
        /// </summary>
        public IQuery<User> UpdateAccountUser(string id, AccountUser user)
        {
            return Query(r =>
            {
                CloudAccount.StoredUser stored;
                if (id == null || !r.Account.Users.TryGetValue(id, out stored))
                {
                    throw CloudAccount.NotFound("User");
                }
                stored.IsAdministrator = user.IsAdministrator ?? stored.IsAdministrator;
                if (user.CanCreateFolders == true || user.CanUseFileBox == true || user.CanManageUsers == true)
                {
                    r.Account.MakeEmployee(stored);
                }
                return r.Account.UserModel(stored, r.BaseUri);
            });
        }
    }

    public class AccountsEntity : Entity
    {
        internal AccountsEntity(MeldaRixClient client) : base(client)
        {
        }

        public IQuery<ODataFeed<Contact>> GetClients()
        {
            return Query(r => new ODataFeed<Contact>
            {
                url = new Uri(BaseUri + "/Accounts/Clients"),
                Feed = r.Account.Users.Values.Where(u => !u.IsEmployee).Select(u => new Contact { Id = u.Id, url = CloudAccount.EntityUri(r.BaseUri, "Contacts", u.Id), Email = u.Email, Name = (u.FirstName + " " + u.LastName).Trim() }).ToList()
            });
        }
    }

    public class GroupsEntity : Entity
    {
        internal GroupsEntity(MeldaRixClient client) : base(client)
        {
        }

        public IQuery<ODataFeed<Group>> Get()
        {
            return Query(r => new ODataFeed<Group> { url = new Uri(BaseUri + "/Groups"), Feed = r.Account.Groups.Values.Select(g => r.Account.GroupModel(g, r.BaseUri)).ToList() });
        }

        public IQuery<ODataFeed<Contact>> GetContacts(Uri url)
        {
            return Query(r => new ODataFeed<Contact> { url = new Uri(url + "/Contacts"), Feed = r.Account.ContactModels(r.Account.GetGroup(url), r.BaseUri) });
        }

        public IQuery<ODataFeed<Contact>> CreateContacts(Uri url, IEnumerable<Contact> contacts)
        {
            return Query(r =>
            {
                CloudAccount.StoredGroup group = r.Account.GetGroup(url);
                r.Account.AddContacts(group, contacts);
                return new ODataFeed<Contact> { url = new Uri(url + "/Contacts"), Feed = r.Account.ContactModels(group, r.BaseUri) };
            });
        }

        public IQuery<Group> Create(Group group)
        {
            return Query(r =>
            {
                if (string.IsNullOrWhiteSpace(group.Name))
                {
                    throw new ODataException(HttpStatusCode.BadRequest, "A group needs a name");
                }
                var stored = new CloudAccount.StoredGroup { Id = CloudAccount.NewId(), Name = group.Name };
                r.Account.AddContacts(stored, group.Contacts);
                r.Account.Groups.Add(stored.Id, stored);
                return r.Account.GroupModel(stored, r.BaseUri);
            });
        }
    }

    public class MetadataEntity : Entity
    {
        internal MetadataEntity(MeldaRixClient client) : base(client)
        {
        }

        /// <summary>
        /// Stores a named value on the item, replacing one of the same name.
        /// </summary>
        public IQuery<Metadata> CreateByItem(Uri url, Metadata metadata)
        {
            return Query(r =>
            {
                CloudAccount.StoredItem item = r.Account.GetItem(url, r.User);
                var stored = new Metadata { Id = CloudAccount.NewId(), Name = metadata.Name, Value = metadata.Value };
                item.Metadata.RemoveAll(m => m.Name == metadata.Name);
                item.Metadata.Add(stored);
                return new Metadata { Id = stored.Id, Name = stored.Name, Value = stored.Value };
            });
        }
    }

    public class AccessControlsEntity : Entity
    {
        internal AccessControlsEntity(MeldaRixClient client) : base(client)
        {
        }

        /// <summary>
        /// Grants a user or group (the principal's URL) access to the item, replacing an earlier grant to the same one.
        /// </summary>
        public IQuery<AccessControl> CreateByItem(Uri url, AccessControl accessControl, bool recursive = false, bool sendDefaultNotification = false)
        {
            return Query(r =>
            {
                CloudAccount.StoredItem item = r.Account.GetItem(url, r.User);
                Principal principal = r.Account.GetPrincipal(accessControl.Principal?.url, r.BaseUri);
                var stored = new AccessControl
                {
                    Id = principal.Id,
                    url = new Uri(CloudAccount.EntityUri(r.BaseUri, "Items", item.Id) + "/AccessControls(" + principal.Id + ")"),
                    Principal = principal,
                    CanView = accessControl.CanView,
                    CanDownload = accessControl.CanDownload,
                    CanUpload = accessControl.CanUpload,
                    CanDelete = accessControl.CanDelete,
                    CanManagePermissions = accessControl.CanManagePermissions
                };
                item.AccessControls.RemoveAll(a => a.Id == principal.Id);
                item.AccessControls.Add(stored);
                return stored;
            });
        }

        /// <summary>
        /// The access controls that apply to the item, those it inherits included.
        /// </summary>
        public IQuery<ODataFeed<AccessControl>> GetByItem(Uri url)
        {
            return Query(r => new ODataFeed<AccessControl> { url = new Uri(url + "/AccessControls"), Feed = r.Account.AccessControlsOf(r.Account.GetItem(url, r.User)) });
        }

        /// <summary>
        /// Removes the principal's access to the item: its own grant, or else the one it inherits.
        /// </summary>
        public IQuery DeleteByItem(Uri url, string principalId)
        {
            return (IQuery)Query(r =>
            {
                CloudAccount.StoredItem item = r.Account.GetItem(url, r.User);
                if (item.AccessControls.RemoveAll(a => a.Id == principalId) == 0)
                {
                    if (!r.Account.AccessControlsOf(item).Any(a => a.Id == principalId))
                    {
                        throw CloudAccount.NotFound("Access control");
                    }
                    item.RemovedInheritedPrincipalIds.Add(principalId);
                }
                return true;
            });
        }
    }

    public class SessionsEntity : Entity
    {
        internal SessionsEntity(MeldaRixClient client) : base(client)
        {
        }

        /// <summary>
        /// Starts a session for the signed-in user; fails without a valid token.
        /// </summary>
        public IQuery Login()
        {
            return (IQuery)Query(r => r.User.Id);
        }
    }
}
