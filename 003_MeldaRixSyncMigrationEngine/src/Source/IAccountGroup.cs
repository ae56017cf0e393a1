/*
 * An account group with a settable name and type, whose member users are fetched asynchronously.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;

namespace MeldaRix.Sync.MigrationEngine.Source
{
    public interface IAccountGroup
    {
        string Name { get; set; }
        AccountGroupType AccountGroupType { get; set; }
        /// <summary>
        /// Each returned member can in turn supply its own home folder.
        /// </summary>
        Task<IEnumerable<IAccountUser>> GetMembersAsync(CancellationToken token);
    }
}
