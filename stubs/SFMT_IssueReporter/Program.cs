// Stand-in for the issue reporter program, which is not in these sources: it takes what onboard.exe starts it with (the
// user's email, the id of the cloud folder for logs and, after a crash, the crash file's name) and puts the app's logs,
// with the crash file, into one zip file in the logs folder instead of sending them.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Onboard.Utils;

namespace SFMT_IssueReporter
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 2 || args.Length > 3)
            {
                Console.Error.WriteLine("usage: SFMT_IssueReporter \"<user email>\" <logs folder id> [crash file]");
                return 1;
            }
            string logsFolder = GlobalInfo.AppLogsFolder;
            string zipPath = Path.Combine(logsFolder, $"Issue report {DateTime.Now:yyyy-MM-dd HHmmss}.zip");
            using (ZipArchive zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                foreach (string file in Directory.GetFiles(logsFolder).Where(f => f != zipPath && !f.EndsWith(".zip", StringComparison.OrdinalIgnoreCase)))
                {
                    // A log the program is writing is shared for reading.
                    using (var source = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (Stream target = zip.CreateEntry(Path.GetFileName(file)).Open())
                    {
                        source.CopyTo(target);
                    }
                }
            }
            Console.WriteLine("Report of {0} for folder {1}{2}: {3}", args[0], args[1], args.Length == 3 ? " with " + args[2] : string.Empty, zipPath);
            return 0;
        }
    }
}
