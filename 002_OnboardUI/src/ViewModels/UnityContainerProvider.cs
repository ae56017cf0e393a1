/*
 * Holds one static Unity container that all view models use to register and resolve each other, so
 * a type registered with a container-controlled lifetime resolves to the same instance everywhere.
 */
using GalaSoft.MvvmLight.Messaging;
using Onboard.UI.Messages;
using Onboard.UI.Scheduler;
using Onboard.UI.Services;
using Onboard.UI.Views;
using Onboard.Utils;
using MeldaRix.Pendo.Client.Models;
using MeldaRix.Sync.MigrationEngine;
using Unity;

namespace Onboard.UI.ViewModels
{
    internal class UnityContainerProvider
    {
        #region Static data

        private static UnityContainerProvider _current = new UnityContainerProvider();
        public static UnityContainerProvider Current => _current;
        #endregion

        #region Instance data

        /// <summary>
        /// Created with the provider, so registrations last for the whole process.
        /// </summary>
        private UnityContainer _unityContainer = new UnityContainer();

        public UnityContainer UnityContainer => _unityContainer;
        #endregion
    }
}
