// Stand-in for the cloud file-sharing service and its client library: the service itself, kept in memory. There is one
// account per host of a client's base URI, shared by every client object in the process. Callers lock the account.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Group = MeldaRix.Api.Client.Models.Group;
using MeldaRix.Api.Client.Exceptions;
using MeldaRix.Api.Client.Models;
using MeldaRix.Api.Client.Security.Authentication.OAuth2;

namespace MeldaRix.Api.Client
{
    internal class CloudAccount
    {
        public const string RootId = "root";
        public const string AllSharedId = "allshared";

        private static readonly ConcurrentDictionary<string, CloudAccount> AccountsByHost = new ConcurrentDictionary<string, CloudAccount>(StringComparer.OrdinalIgnoreCase);
        private static readonly Regex EntityUrl = new Regex(@"/(\w+)\(([^)]*)\)$");

        private readonly string _host;
        private readonly Dictionary<string, StoredItem> _items = new Dictionary<string, StoredItem>();
        private readonly Dictionary<string, string> _userIdsByAccessToken = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _userIdsByRefreshToken = new Dictionary<string, string>();
        private StoredUser _administrator;

        private CloudAccount(string host)
        {
            _host = host;
            // The account root holds the home folders; the shared folders hang off their own top folder.
            _items.Add(RootId, new StoredItem { Id = RootId, Name = "Root", IsFolder = true, IsAccountRoot = true });
            _items.Add(AllSharedId, new StoredItem { Id = AllSharedId, Name = "Shared Folders", IsFolder = true, IsAHomeFolder = false });
        }

        public Dictionary<string, StoredUser> Users { get; } = new Dictionary<string, StoredUser>();
        public Dictionary<string, StoredGroup> Groups { get; } = new Dictionary<string, StoredGroup>();

        public static CloudAccount For(Uri baseUri)
        {
            return AccountsByHost.GetOrAdd(baseUri.Authority, host => new CloudAccount(host));
        }

        public static ODataException NotFound(string what)
        {
            return new ODataException(HttpStatusCode.NotFound, what + " not found");
        }

        public static string NewId()
        {
            return Guid.NewGuid().ToString("N");
        }

        public static Uri EntityUri(Uri baseUri, string entity, string id)
        {
            return new Uri(baseUri.ToString().TrimEnd('/') + "/" + entity + "(" + id + ")");
        }

        /// <summary>
        /// The id in a URL such as .../Items(id), when the URL names that kind of entity.
        /// </summary>
        public static string IdOf(Uri url, string entity)
        {
            Match match = url == null ? Match.Empty : EntityUrl.Match(url.AbsolutePath);
            return match.Success && match.Groups[1].Value == entity ? match.Groups[2].Value : null;
        }

        #region Sign-in

        public StoredUser SignedInUser(string accessToken)
        {
            string userId;
            if (accessToken == null || !_userIdsByAccessToken.TryGetValue(accessToken, out userId))
            {
                throw new ODataException(HttpStatusCode.Unauthorized, "Authorization failed: the request has no valid access token");
            }
            return Users[userId];
        }

        /// <summary>
        /// The account's first sign-in makes its administrator, who every sign-in then stands for.
        /// </summary>
        public StoredUser Administrator()
        {
            if (_administrator == null)
            {
                string email = "admin@" + _host.Split(':')[0];
                _administrator = AddUser(new AccountUser { Email = email, FirstName = "Account", LastName = "Administrator", Roles = new[] { new SafeEnum<UserRole>(UserRole.SysAdmin) } }, true);
                _administrator.IsAdministrator = true;
            }
            return _administrator;
        }

        public OAuthToken IssueToken(StoredUser user, string subdomain, string apiControlPlane, string applicationControlPlane)
        {
            var token = new OAuthToken
            {
                AccessToken = NewId(),
                RefreshToken = NewId(),
                Subdomain = subdomain,
                ApiControlPlane = apiControlPlane,
                ApplicationControlPlane = applicationControlPlane
            };
            _userIdsByAccessToken.Add(token.AccessToken, user.Id);
            _userIdsByRefreshToken.Add(token.RefreshToken, user.Id);
            return token;
        }

        /// <summary>
        /// A refresh token is good once; it gives the user it was issued for.
        /// </summary>
        public StoredUser RedeemRefreshToken(string refreshToken)
        {
            string userId;
            if (refreshToken == null || !_userIdsByRefreshToken.TryGetValue(refreshToken, out userId))
            {
                throw new ODataException(HttpStatusCode.Unauthorized, "Authorization failed: unknown refresh token");
            }
            _userIdsByRefreshToken.Remove(refreshToken);
            return Users[userId];
        }

        #endregion

        #region Items

        /// <summary>
        /// The item at the URL; without one, the user's home folder. The alias "home" is the user's top view, the
        /// account root showing the user's home folder and the shared folders.
        /// </summary>
        public StoredItem GetItem(Uri url, StoredUser user)
        {
            string id = url == null ? user.HomeFolderId : IdOf(url, "Items");
            if (id == "home")
            {
                id = RootId;
            }
            StoredItem item;
            if (id == null || !_items.TryGetValue(id, out item))
            {
                throw NotFound("Item");
            }
            return item;
        }

        public StoredItem GetFolder(Uri url, StoredUser user)
        {
            StoredItem folder = GetItem(url, user);
            if (!folder.IsFolder)
            {
                throw NotFound("Folder");
            }
            return folder;
        }

        /// <summary>
        /// A folder's children; those of the account root as the user sees them.
        /// </summary>
        public IEnumerable<StoredItem> Children(StoredItem folder, StoredUser user = null)
        {
            Func<StoredItem, bool> isChild = folder.Id == RootId && user != null
                ? (Func<StoredItem, bool>)(i => i.Id == user.HomeFolderId || i.Id == AllSharedId)
                : i => i.ParentId == folder.Id;
            return _items.Values.Where(isChild).OrderBy(i => i.Name, StringComparer.OrdinalIgnoreCase).ToList();
        }

        public StoredItem ChildNamed(StoredItem folder, string name)
        {
            return Children(folder).FirstOrDefault(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public StoredItem AddItem(StoredItem parent, string name, bool isFolder)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ODataException(HttpStatusCode.BadRequest, "An item needs a name");
            }
            if (ChildNamed(parent, name) != null)
            {
                throw new ODataException(HttpStatusCode.Conflict, "An item with this name already exists: " + name);
            }
            var item = new StoredItem
            {
                Id = NewId(),
                Name = name,
                ParentId = parent.Id,
                IsFolder = isFolder,
                IsAHomeFolder = parent.IsAccountRoot ? (bool?)false : parent.IsAHomeFolder,
                CreationDate = DateTime.UtcNow
            };
            _items.Add(item.Id, item);
            return item;
        }

        public void DeleteItem(StoredItem item)
        {
            foreach (StoredItem child in Children(item))
            {
                DeleteItem(child);
            }
            _items.Remove(item.Id);
        }

        /// <summary>
        /// The model of an item; Parent (with its own parent as a reference), Children and Zone only when expanded.
        /// </summary>
        public Item ToModel(StoredItem stored, Uri baseUri, ICollection<string> expands, StoredUser user = null)
        {
            Item item;
            if (stored.IsFolder)
            {
                var folder = new Folder { Info = new FolderInfo { IsAccountRoot = stored.IsAccountRoot, IsAHomeFolder = stored.IsAHomeFolder } };
                if (expands.Contains("Children"))
                {
                    folder.Children = Children(stored, user).Select(c => ToModel(c, baseUri, new string[0])).ToList();
                }
                item = folder;
            }
            else
            {
                item = new File
                {
                    FileSizeBytes = stored.Content.LongLength,
                    Hash = stored.Hash,
                    ClientModifiedDate = stored.ClientModifiedDate
                };
            }
            item.Id = stored.Id;
            item.url = EntityUri(baseUri, "Items", stored.Id);
            item.Name = stored.Name;
            item.FileName = stored.Name;
            item.CreationDate = stored.CreationDate;
            if (expands.Contains("Parent") && stored.ParentId != null)
            {
                StoredItem parent = _items[stored.ParentId];
                item.Parent = ToModel(parent, baseUri, new string[0]);
                if (parent.ParentId != null)
                {
                    item.Parent.Parent = new Folder { Id = parent.ParentId, url = EntityUri(baseUri, "Items", parent.ParentId) };
                }
            }
            if (expands.Contains("Zone"))
            {
                item.Zone = new Zone { Id = _host, ZoneServices = ZoneService.SupportsTwoStageUploadMulti };
            }
            return item;
        }

        public ODataFeed<Item> Feed(Uri url, IEnumerable<StoredItem> items, Uri baseUri)
        {
            return new ODataFeed<Item> { url = url, Feed = items.Select(i => ToModel(i, baseUri, new string[0])).ToList() };
        }

        #endregion

        #region Users and groups

        public StoredUser FindUser(string email)
        {
            return Users.Values.FirstOrDefault(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Adds an employee (with a home folder) or a client; an email that is taken is a conflict.
        /// </summary>
        public StoredUser AddUser(User user, bool isEmployee)
        {
            if (string.IsNullOrWhiteSpace(user.Email))
            {
                throw new ODataException(HttpStatusCode.BadRequest, "A user needs an email address");
            }
            if (FindUser(user.Email) != null)
            {
                throw new ODataException(HttpStatusCode.Conflict, "Conflict Users: " + user.Email);
            }
            var accountUser = user as AccountUser;
            var stored = new StoredUser
            {
                Id = NewId(),
                Email = user.Email,
                FirstName = user.FirstName,
                LastName = user.LastName,
                Company = user.Company,
                Roles = (user.Roles ?? Enumerable.Empty<SafeEnum<UserRole>>()).ToList(),
                IsAdministrator = accountUser?.IsAdministrator == true
            };
            Users.Add(stored.Id, stored);
            if (isEmployee)
            {
                MakeEmployee(stored);
            }
            return stored;
        }

        public void MakeEmployee(StoredUser user)
        {
            user.IsEmployee = true;
            if (user.HomeFolderId == null)
            {
                // Every employee's home folder has the same name, so it is added beside the name check of AddItem.
                var home = new StoredItem { Id = NewId(), Name = "My Files & Folders", ParentId = RootId, IsFolder = true, IsAHomeFolder = true, CreationDate = DateTime.UtcNow };
                _items.Add(home.Id, home);
                user.HomeFolderId = home.Id;
            }
        }

        public User UserModel(StoredUser stored, Uri baseUri)
        {
            string fullName = (stored.FirstName + " " + stored.LastName).Trim();
            return new User
            {
                Id = stored.Id,
                url = EntityUri(baseUri, "Users", stored.Id),
                Email = stored.Email,
                Username = stored.Email,
                Name = fullName,
                FullName = fullName,
                FirstName = stored.FirstName,
                LastName = stored.LastName,
                Company = stored.Company,
                Domain = stored.Email.Substring(stored.Email.IndexOf('@') + 1),
                Roles = stored.Roles.ToList()
            };
        }

        public StoredGroup GetGroup(Uri url)
        {
            StoredGroup group;
            string id = IdOf(url, "Groups");
            if (id == null || !Groups.TryGetValue(id, out group))
            {
                throw NotFound("Group");
            }
            return group;
        }

        /// <summary>
        /// Adds the contacts the group does not hold yet; a contact that is a user takes the user's id.
        /// </summary>
        public void AddContacts(StoredGroup group, IEnumerable<Contact> contacts)
        {
            foreach (Contact contact in contacts ?? Enumerable.Empty<Contact>())
            {
                if (group.Contacts.Any(c => string.Equals(c.Email, contact.Email, StringComparison.OrdinalIgnoreCase)))
                {
                    continue;
                }
                StoredUser user = FindUser(contact.Email);
                group.Contacts.Add(new Contact { Id = user?.Id ?? NewId(), Email = contact.Email, Name = user == null ? contact.Email : (user.FirstName + " " + user.LastName).Trim() });
            }
        }

        public Group GroupModel(StoredGroup stored, Uri baseUri)
        {
            return new Group { Id = stored.Id, url = EntityUri(baseUri, "Groups", stored.Id), Name = stored.Name, Contacts = ContactModels(stored, baseUri) };
        }

        public List<Contact> ContactModels(StoredGroup stored, Uri baseUri)
        {
            return stored.Contacts.Select(c => new Contact { Id = c.Id, url = EntityUri(baseUri, "Contacts", c.Id), Email = c.Email, Name = c.Name }).ToList();
        }

        /// <summary>
        /// The principal a URL such as .../Users(id) or .../Groups(id) names.
        /// </summary>
        public Principal GetPrincipal(Uri url, Uri baseUri)
        {
            string userId = IdOf(url, "Users");
            if (userId != null && Users.ContainsKey(userId))
            {
                return UserModel(Users[userId], baseUri);
            }
            return GroupModel(GetGroup(url), baseUri);
        }

        /// <summary>
        /// The item's own access controls, then those it inherits from its parents and has not had removed.
        /// </summary>
        public List<AccessControl> AccessControlsOf(StoredItem item)
        {
            var accessControls = item.AccessControls.Select(a => CopyOf(a, false)).ToList();
            if (item.ParentId != null)
            {
                accessControls.AddRange(AccessControlsOf(_items[item.ParentId])
                    .Where(a => !item.RemovedInheritedPrincipalIds.Contains(a.Id) && accessControls.All(own => own.Id != a.Id))
                    .Select(a => CopyOf(a, true)));
            }
            return accessControls;
        }

        private static AccessControl CopyOf(AccessControl accessControl, bool inherited)
        {
            return new AccessControl
            {
                Id = accessControl.Id,
                url = accessControl.url,
                Principal = accessControl.Principal,
                CanView = accessControl.CanView,
                CanDownload = accessControl.CanDownload,
                CanUpload = accessControl.CanUpload,
                CanDelete = accessControl.CanDelete,
                CanManagePermissions = accessControl.CanManagePermissions,
                IsInherited = inherited
            };
        }

        #endregion

        public class StoredItem
        {
            public string Id;
            public string Name;
            public string ParentId;
            public bool IsFolder;
            public bool IsAccountRoot;
            public bool? IsAHomeFolder;
            public DateTime CreationDate;
            public DateTime? ClientModifiedDate;
            public byte[] Content;
            public string Hash;
            public List<Metadata> Metadata = new List<Metadata>();
            public List<AccessControl> AccessControls = new List<AccessControl>();
            public HashSet<string> RemovedInheritedPrincipalIds = new HashSet<string>();
        }

        public class StoredUser
        {
            public string Id;
            public string Email;
            public string FirstName;
            public string LastName;
            public string Company;
            public List<SafeEnum<UserRole>> Roles;
            public bool IsEmployee;
            public bool IsAdministrator;
            public string HomeFolderId;
        }

        public class StoredGroup
        {
            public string Id;
            public string Name;
            public List<Contact> Contacts = new List<Contact>();
        }
    }
}
