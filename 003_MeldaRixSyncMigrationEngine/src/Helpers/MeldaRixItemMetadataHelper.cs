using MeldaRix.Api.Client;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;

namespace MeldaRix.Sync.MigrationEngine.Helpers
{
    /// <summary>
    /// Reads owner and creation time from the local item and uploads them as custom metadata on the
    /// cloud item.
    /// </summary>
    public static class MeldaRixItemMetadataHelper
    {
        public static async Task SendMetadataToMeldarixAsync(IMeldaRixClient meldaRixApiClient, string fileOrFolderPath, System.Uri sfItemUrl, bool isFolder, CancellationToken cancellationToken)
        {
            // Directory.GetAccessControl is used for files as well as folders, so the ACL read
            // does not depend on isFolder.
            DirectorySecurity folderSecurity = System.IO.Directory.GetAccessControl(fileOrFolderPath);
            // Create a dictionary that has the metadata properties that need to be uploaded against a folder
            Dictionary<string, string> folderMetadataMap = new Dictionary<string, string>();
            // An owner SID that maps to no account name, such as a deleted account's, is sent as
            // the SID itself.
            folderMetadataMap.Add("CreatedBy", new IdentityReferenceCollection { folderSecurity.GetOwner(typeof(SecurityIdentifier)) }.Translate(typeof(NTAccount), false)[0].ToString());
            // The creation time is written with the current culture's default format, so the
            // stored text depends on the machine's locale.
            folderMetadataMap.Add("CreationTime", isFolder ? System.IO.Directory.GetCreationTime(fileOrFolderPath).ToString() : System.IO.File.GetCreationTime(fileOrFolderPath).ToString());

            // Call the MeldaRix api to update custom metadata against the item using the map
            await MeldaRixApiHelper.SendMetadataToMeldarixAsync(meldaRixApiClient, sfItemUrl, folderMetadataMap, cancellationToken);
        }
    }
}
