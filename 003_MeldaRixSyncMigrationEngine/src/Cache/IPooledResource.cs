/*
 * Exposes a pooled resource value through a disposable handle.
 */
using System;

namespace MeldaRix.Sync.MigrationEngine.Cache
{
    internal interface IPooledResource<Resource> : IDisposable
    {
        Resource Value { get; }
    }
}
