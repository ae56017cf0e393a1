/*
 * An account user with email, name, company, admin flag and type, whose home folder is loaded
 * asynchronously.
 */
using System.Threading.Tasks;
using System.Threading;

namespace MeldaRix.Sync.MigrationEngine.Source
{
    public interface IAccountUser
    {
        string EmailId { get; set; }
        string FirstName { get; }
        string LastName { get; }
        string Company { get; }
        bool IsAdmin { get; set; }
        AccountUserType AccountUserType { get; set; }
        /// <summary>
        /// The returned folder exposes its child folders, files and permission info.
        /// </summary>
        Task<ISourceFolder> GetHomeFolderAsync(CancellationToken token);
    }
}
