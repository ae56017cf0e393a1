/*
 * Sets up the program's service locator. Setup registers one more type in the shared Unity
 * container and then wraps that container in a CommonServiceLocator implementation, so lookups
 * through ServiceLocator resolve from the same container as the rest of the program.
 * ServiceLocator stays null until Setup has run.
 */
using CommonServiceLocator;
using Onboard.UI.FeatureFlags;
using Onboard.UI.FeatureFlags.Interfaces;
using Onboard.UI.ViewModels;
using System;
using System.Collections.Generic;
using Unity;
using Unity.Lifetime;

namespace Onboard.UI.Services
{
    /// <summary>
    /// The service locator over the program's Unity container.
    /// </summary>
    public static class Ioc
    {
        public static IServiceLocator ServiceLocator { get; private set; }

        public static void Setup()
        {
            IUnityContainer container = UnityContainerProvider.Current.UnityContainer;
            // ContainerControlledLifetimeManager makes the container hand out one
            // LaunchDarklyContextUpdaterStub for every resolve of the interface.
            container.RegisterType<ILaunchDarklyContextUpdater, LaunchDarklyContextUpdaterStub>(new ContainerControlledLifetimeManager());
            ServiceLocator = new UnityServiceLocator(container);
        }

        /// <summary>
        /// ServiceLocatorImplBase provides the public GetInstance methods and routes them to these
        /// two overrides.
        /// </summary>
        private class UnityServiceLocator : ServiceLocatorImplBase
        {
            private readonly IUnityContainer _container;

            public UnityServiceLocator(IUnityContainer container)
            {
                _container = container;
            }

            protected override object DoGetInstance(Type serviceType, string key)
            {
                // The key selects a named registration, and a null key selects the default one.
                return _container.Resolve(serviceType, key);
            }

            protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
            {
                return _container.ResolveAll(serviceType);
            }
        }
    }
}
