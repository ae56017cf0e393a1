/*
 * Pairs one file's name and path with its upload ProgressValue.
 */
using MeldaRix.Sync.MigrationEngine;

namespace Onboard.UI.Models
{
    public class FileUploadResult
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public ProgressValue Progress { get; set; }
    }
}
