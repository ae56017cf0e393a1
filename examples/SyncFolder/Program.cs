/*
 * Checks for a single argument naming an existing folder, then blocks on one asynchronous run that
 * uses the same client from sign-in to the final listing. The token must be set on that client
 * before any item request, because every later step calls the service through it. The analysis and
 * the transfer each fill their own TransferDetail, and the console reports counts from both. The
 * listing then walks the target folder recursively, one child request per folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MeldaRix.Api.Client.Models;
using MeldaRix.Api.Client.Security.Authentication.OAuth2;
using MeldaRix.Sync.MigrationEngine;
using MeldaRix.Sync.MigrationEngine.Extensions;
using MeldaRix.Sync.MigrationEngine.Source;
using Onboard.UI.ThirdPartySources.DiskFileSystem;

namespace SyncFolder
{
    /// <summary>
    /// Moves one local folder into the signed-in user's home folder, data only, the way the program does it: sign in,
    /// analyse, transfer, then list what arrived.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // A wrong argument count or a path that is not an existing folder gives exit code 1
            // before anything contacts the service.
            if (args.Length != 1 || !Directory.Exists(args[0]))
            {
                Console.Error.WriteLine("usage: SyncFolder <folder>");
                return 1;
            }
            // GetResult blocks Main until the run ends and rethrows a failure as its own
            // exception, not wrapped, so a failed run never reaches the return of 0.
            RunAsync(args[0]).GetAwaiter().GetResult();
            return 0;
        }

        private static async Task RunAsync(string path)
        {
            // Sign in as UploadService does.
            var client = new ThrottledMeldaRixClient("https://example.example.test/sf/v3", new PauseTokenSource().PauseToken, false);
            OAuthToken token = await new OAuthService(client, "example-client", "example-secret")
                .ExchangeAuthorizationCodeAsync(new OAuthAuthorizationCode { Subdomain = "example", ApiControlPlane = "example.test" }, CancellationToken.None);
            client.AddOAuthCredentials(token);
            client.SetOAuthToken(token);
            // The id of the item from the parameterless Get is turned into an alias URI, which
            // serves as the target for the analysis, the sync and the listing.
            Uri home = client.Items.GetAlias((await client.Items.Get().ExecuteAsync()).Id);

            // Analyse and transfer as UploadViewModel does.
            var sources = new List<ISourceFolder> { new DiskFolder(new DirectoryInfo(path), null) };
            // AnalyzeFileSystem fills this object, and the counts printed next are read from it.
            TransferDetail analysis = TransferDetail.GetEmptyInstance();
            await new MigrationAnalyzer(new PreAnalysisConfig
            {
                CancellationToken = CancellationToken.None,
                RootDirectoryList = sources,
                SourceFolderInsideSFRoot = true,
                MeldaRixClient = client,
                TransferDetail = analysis,
                MeldaRixFolderUri = home
            }).AnalyzeFileSystem();
            Console.WriteLine("Found {0} files in {1} folders, {2}.", analysis.TotalFiles, analysis.TotalFolders, analysis.TotalFileSize.ToFileSizeString());

            // The transfer keeps its own counts: the analysis checks read access through Windows' long-path form,
            // which other systems do not know.
            TransferDetail detail = TransferDetail.GetEmptyInstance();

            // The sync gets the same source list the analysis walked, with home as its root.
            var syncConfig = new SyncConfig { SourceFolderList = sources, MeldaRixRoot = home, CreateSourceFolderOnSF = true };
            await new MeldaRixSync(MeldaRixSync.ToolType.OnPrem, client, syncConfig, CancellationToken.None, detail, uploaderConfiguration: new UploaderConfiguration())
                .SyncDataToCurrentUserFolder();
            // These counts come from detail, the object handed to MeldaRixSync, not from the
            // analysis.
            Console.WriteLine("Transferred {0} files ({1}), {2} failed.", detail.TotalFilesUploaded, detail.TotalFileSizeUploaded.ToFileSizeString(), detail.TotalFileUploadsFailed);

            // The top level has no indent, and each deeper level adds two spaces.
            await PrintFolderAsync(client, home, string.Empty);
        }

        private static async Task PrintFolderAsync(ThrottledMeldaRixClient client, Uri folder, string indent)
        {
            foreach (Item item in (await client.Items.GetChildren(folder).ExecuteAsync()).Feed)
            {
                // Any item that is not a File is handled as a folder: it is printed with a
                // trailing "/" and then recursed into.
                var file = item as MeldaRix.Api.Client.Models.File;
                // A file with no size reported prints as 0, through GetValueOrDefault.
                Console.WriteLine("{0}{1}{2}", indent, item.Name, file == null ? "/" : "  " + file.FileSizeBytes.GetValueOrDefault().ToFileSizeString());
                if (file == null)
                {
                    // Recursion depth follows folder depth, so a folder nested three levels down
                    // is printed with six spaces of indent.
                    await PrintFolderAsync(client, item.url, indent + "  ");
                }
            }
        }
    }
}
