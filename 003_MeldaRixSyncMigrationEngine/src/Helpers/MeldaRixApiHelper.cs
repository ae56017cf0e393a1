using MeldaRix.Api.Client;
using MeldaRix.Api.Client.Exceptions;
using MeldaRix.Api.Client.Extensions;
using MeldaRix.Api.Client.Models;
using MeldaRix.Sync.MigrationEngine.Extensions;
using MeldaRix.Sync.MigrationEngine.PermissionMigration;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace MeldaRix.Sync.MigrationEngine.Helpers
{
    public static class MeldaRixApiHelper
    {
        /// <summary>
        /// Raw authenticated request for endpoints not covered by the typed client. The caller owns
        /// the returned reader, which also holds the HTTP response open.
        /// </summary>
        private static StreamReader MakeRESTCall(ThrottledMeldaRixClient sfClient, String url, String requestMethod)
        {
            string accessToken = sfClient.GetOAuthToken().AccessToken.ToString();
            // The url is appended to BaseUri, so it must start with a slash.
            var request = (HttpWebRequest)WebRequest.Create(sfClient.BaseUri + url);
            request.Method = requestMethod; //GET, PUT, POST, DELETE
            request.Headers.Add("Authorization", @"Bearer " + accessToken);

            // GetResponse throws WebException on non-success status codes.
            var response = (HttpWebResponse)request.GetResponse();
            return new StreamReader(response.GetResponseStream());
        }

        /// <summary>
        /// Replaces the list contents with the Active Directory groups, including their AD GUIDs,
        /// which the typed group query does not return.
        /// </summary>
        public static void FillMeldaRixGroupsInfoGuid(List<SfUsersGroupInfo> groupInfolist, ThrottledMeldaRixClient sfClient)
        {
            groupInfolist.Clear();
            var responseReader = MakeRESTCall(sfClient, "/ActiveDirectory/Groups", "GET");

            // Dynamic access means a missing JSON field only fails at runtime inside the loop.
            // Disposing the reader also releases the HTTP response.
            dynamic responseJson;
            using (responseReader)
            {
                responseJson = Newtonsoft.Json.JsonConvert.DeserializeObject(responseReader.ReadToEnd());
            }
            //adGroups is a generic IEnumerable (backed by a JArray object)

            var adGroups = responseJson.value;
            foreach (var adGroup in adGroups)
            {
                groupInfolist.Add(new SfUsersGroupInfo()
                {
                    Name = (string)adGroup.Group.Name,
                    Guid = (string)adGroup.ADGuid,
                    Id = (string)adGroup.Id,
                    Url = (Uri)adGroup.url
                });
            }
        }
        /// <summary>
        /// Groups whose name appears more than once are removed from the returned list, but the
        /// list passed in keeps all of them.
        /// </summary>
        public static List<SfUsersGroupInfo> FillMeldaRixGroupsInfoName(List<SfUsersGroupInfo> groupInfolist, ThrottledMeldaRixClient sfClient)
        {
            groupInfolist.Clear();
            // Get MeldaRix Groups
            var groups = sfClient.Groups.Get().Execute();

            foreach (var group in groups.Feed)
            {
                groupInfolist.Add(new SfUsersGroupInfo()
                {
                    Name = group.Name,
                    Id = group.Id,
                    Url = group.url
                });

            }
            return CleanGroupsList(groupInfolist);
        }

        /// <summary>
        /// Keeps only groups with unique names so a lookup by name cannot match more than one
        /// group; the name check is case-sensitive and costs O(n²).
        /// </summary>
        private static List<SfUsersGroupInfo> CleanGroupsList(List<SfUsersGroupInfo> groupInfolist)
        {
            var returnValue = new List<SfUsersGroupInfo>();
            foreach (SfUsersGroupInfo groupInfo in groupInfolist)
            {
                if (groupInfolist.Where(group => group.Name == groupInfo.Name).Count() == 1)
                {
                    returnValue.Add(groupInfo);
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Returns null for any failure except cancellation, so callers must treat null as "user
        /// not found in this account".
        /// </summary>
        public async static Task<User> GetMeldaRixUserAsync(string userEmailId, IMeldaRixClient meldaRixClient, CancellationToken cancellationToken)
        {
            try
            {
                return await meldaRixClient.Users.Get(emailAddress: userEmailId)
                                                  .ExecuteAsync(cancellationToken);
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                //It may throw an exception while trying to get Meldarix user that doesnt exist in this account, despite existing in the same domain of a different account.
                return null;
            }
        }

        /// <summary>
        /// Builds a backslash-separated path from the folder up to, but not including, the account
        /// root. For example, a folder "B" under "A" under Shared Folders gives "Shared
        /// Folders\A\B".
        /// </summary>
        public async static Task<string> GetRemoteFolderPath(IMeldaRixClient meldaRixClient, string folderId, CancellationToken cancellationToken)
        {
            var folderUri = meldaRixClient.Items.GetAlias(id: folderId);
            var curFolder = await meldaRixClient.Items.Get(folderUri)
                        .Expand("Parent")
                        .ExecuteAsync(cancellationToken) as Folder;
            Folder parentFolder = curFolder.Parent as Folder;
            StringBuilder result = new StringBuilder();

            // "Shared Folders" is left out here and added back at the end only for non-home
            // folders, so it never appears twice.
            if (curFolder.Name.Equals("Shared Folders") != true)
            {
                result.Append(curFolder.Name);
            }

            while (parentFolder != null)
            {
                // The walk stops at the account root or at a folder with no info or no parent, so
                // the root name is never included. A null IsAccountRoot throws.
                if (parentFolder.Info == null || parentFolder.Info.IsAccountRoot.Value == true || parentFolder.Parent == null)
                    break;

                result.Insert(0, parentFolder.Name + "\\");
                // Each parent is fetched again with Parent expanded, because the expanded parent
                // does not carry its own parent.
                curFolder = await meldaRixClient.Items.Get(parentFolder.url)
                        .Expand("Parent")
                        .ExecuteAsync(cancellationToken) as Folder;
                parentFolder = (curFolder.Parent as Folder);
            }

            // curFolder is now the topmost folder reached, and its home-folder flag decides
            // whether the path is under Shared Folders.
            if (curFolder.Info != null)
            {
                // Done to account for a quirk within the MeldaRix system: For members user folder, APIv3 is not 
                // returning "Shared Folders" as the parent with the IsAHomeFolder set to false
                if (curFolder.Info.IsAHomeFolder != null)
                {
                    if (curFolder.Info.IsAHomeFolder == false)
                    {
                        // An empty result gives "Shared Folders\" with a trailing separator,
                        // unlike the non-empty case.
                        if (result.Length > 0)
                            result.Insert(0, "Shared Folders" + "\\");
                        else
                            result.Append("Shared Folders" + "\\");
                    }
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// Sends one request per entry, one after another; a failure stops the loop and leaves the
        /// earlier entries already written.
        /// </summary>
        public static async Task SendMetadataToMeldarixAsync(IMeldaRixClient meldaRixClient, Uri itemUrl, Dictionary<string, string> metadataMap, CancellationToken cancellationToken)
        {
            foreach (var item in metadataMap)
            {
                await meldaRixClient.Metadata.CreateByItem(itemUrl, new Metadata()
                {
                    // metadata key
                    Name = item.Key,
                    // metadata value
                    Value = item.Value
                }).ExecuteAsync(cancellationToken);
            }
        }

        /// <summary>
        /// Removes the access controls the folder inherits from its parents, so that only those applied to it
        /// afterwards count. One that a parent, migrated at the same time, has lost meanwhile is no longer
        /// inherited and is passed over.
        /// </summary>
        public static async Task DeleteInheritedPermissions(IMeldaRixClient meldaRixClient, Uri folderUri, CancellationToken cancellationToken)
        {
            ODataFeed<AccessControl> accessControls = await meldaRixClient.AccessControls.GetByItem(folderUri).ExecuteAsync(cancellationToken);
            foreach (AccessControl accessControl in accessControls.Feed.Where(a => a.IsInherited == true))
            {
                try
                {
                    await meldaRixClient.AccessControls.DeleteByItem(folderUri, accessControl.Principal.Id).ExecuteAsync(cancellationToken);
                }
                catch (ODataException e) when (e.Code == HttpStatusCode.NotFound)
                {
                }
            }
        }

        public async static Task<Folder> GetSubFolderWithName(IMeldaRixClient meldaRixClient, Folder sfParentFolder, string subFolderName, CancellationToken cancellationToken = default(CancellationToken))
        {
            return await GetSubFolderWithName(meldaRixClient, sfParentFolder.url, subFolderName, cancellationToken);
        }

        /// <summary>
        /// Looks only at direct children; the name is first converted to MeldaRix's naming rules
        /// and then matched without regard to case.
        /// </summary>
        public async static Task<Folder> GetSubFolderWithName(IMeldaRixClient meldaRixClient, Uri sfParentFolderUri, string subFolderName, CancellationToken cancellationToken = default(CancellationToken))
        {
            ODataFeed<Item> children = await meldaRixClient.Items
                .GetChildren(sfParentFolderUri, false)
                .ExecuteAsync(cancellationToken);
            string sFSubFolderName = SfItemNameConversionHelper.ConvertToSfItemName(subFolderName);
            // Returns null when there is no match, and the first one in feed order when there are
            // several.
            return children.Feed
                .WhereType<Folder>()
            .Where(c => c.Name.Equals(sFSubFolderName, StringComparison.CurrentCultureIgnoreCase))
            .FirstOrDefault();
        }
    }
}
