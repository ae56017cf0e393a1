using System.IO;

namespace Onboard.Utils
{
    public static class FileFolderHelper
    {
        /// <summary>
        /// Deletes a folder with everything in it, read-only files included.
        /// </summary>
        public static void DeleteDirectory(DirectoryInfo directory)
        {
            foreach (FileInfo file in directory.EnumerateFiles("*", SearchOption.AllDirectories))
            {
                file.Attributes = FileAttributes.Normal;
            }
            directory.Delete(true);
        }

        public static void DeleteDirectory(string path)
        {
            DeleteDirectory(new DirectoryInfo(path));
        }

        /// <summary>
        /// True when the file exists and is not empty.
        /// </summary>
        public static bool FileHasContent(string path)
        {
            FileInfo file = new FileInfo(path);
            return file.Exists && file.Length > 0;
        }
    }
}
