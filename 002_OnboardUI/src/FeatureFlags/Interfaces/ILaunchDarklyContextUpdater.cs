using System;
using System.Threading.Tasks;

namespace Onboard.UI.FeatureFlags.Interfaces
{
    /// <summary>
    /// Represents a <see cref="LaunchDarklyProvider"/> that supports updating its user-context in Launch Darkly
    /// </summary>
    public interface ILaunchDarklyContextUpdater
    {
        /// <summary>
        /// Indentifies the user to Launch Darkly with the latest information asynchronously
        /// </summary>
        /// <param name="timeout">How long to wait before timing out</param>
        /// <returns>A Task that completes after the user is identified</returns>
        /// <exception cref="OperationCanceledException">If the identification request times out or is cancelled for any other reason</exception>
        Task UpdateContextAsync(TimeSpan? timeout = default);

        /// <summary>
        /// Indentifies the user to Launch Darkly with the latest information
        /// </summary>
        /// <param name="timeout">How long to wait before timing out</param>
        /// <exception cref="OperationCanceledException">If the identification request times out or is cancelled for any other reason</exception>
        void UpdateContext(TimeSpan? timeout = default);
    }
}
