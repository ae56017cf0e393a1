// Stand-in for the cloud file-sharing service and its client library: a request that runs against the in-memory account.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace MeldaRix.Api.Client.Requests
{
    public interface IQuery
    {
        Task ExecuteAsync(CancellationToken cancellationToken = default(CancellationToken));
    }

    public interface IQuery<T>
    {
        IQuery<T> Expand(string expandProperty);
        IQuery<T> Select(string[] selectProperties);
        Task<T> ExecuteAsync(CancellationToken cancellationToken = default(CancellationToken));
        T Execute(CancellationToken cancellationToken = default(CancellationToken));
    }

    /// <summary>
    /// Runs its operation with the account and signed-in user of the client that made it. Select is accepted and every
    /// property is returned; Expand adds Parent, Children or Zone to the items returned.
    /// </summary>
    internal class Query<T> : IQuery<T>, IQuery
    {
        private readonly MeldaRixClient _client;
        private readonly Func<Request, T> _operation;
        private readonly bool _needsSignIn;
        private readonly HashSet<string> _expands = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public Query(MeldaRixClient client, Func<Request, T> operation, bool needsSignIn = true)
        {
            _client = client;
            _operation = operation;
            _needsSignIn = needsSignIn;
        }

        public IQuery<T> Expand(string expandProperty)
        {
            _expands.Add(expandProperty);
            return this;
        }

        public IQuery<T> Select(string[] selectProperties)
        {
            return this;
        }

        public async Task<T> ExecuteAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            await _client.BeforeRequestAsync(cancellationToken).ConfigureAwait(false);
            return Run(cancellationToken);
        }

        public T Execute(CancellationToken cancellationToken = default(CancellationToken))
        {
            _client.BeforeRequestAsync(cancellationToken).GetAwaiter().GetResult();
            return Run(cancellationToken);
        }

        Task IQuery.ExecuteAsync(CancellationToken cancellationToken)
        {
            return ExecuteAsync(cancellationToken);
        }

        private T Run(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            CloudAccount account = CloudAccount.For(_client.BaseUri);
            lock (account)
            {
                var request = new Request(account, _client.BaseUri, _expands, _needsSignIn ? account.SignedInUser(_client.AccessToken) : null);
                return _operation(request);
            }
        }
    }

    internal class Request
    {
        public Request(CloudAccount account, Uri baseUri, ISet<string> expands, CloudAccount.StoredUser user)
        {
            Account = account;
            BaseUri = baseUri;
            Expands = expands;
            User = user;
        }

        public CloudAccount Account { get; }
        public Uri BaseUri { get; }
        public ISet<string> Expands { get; }
        public CloudAccount.StoredUser User { get; }
    }
}
