// Stand-in for the cloud file-sharing service and its client library: a client that works on the in-memory account of
// its base URI's host (CloudAccount), written from the project's calls.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MeldaRix.Api.Client.Entities;
using MeldaRix.Api.Client.Security.Authentication.OAuth2;
using MeldaRix.Api.Client.Transfers;
using MeldaRix.Api.Client.Transfers.Uploaders;

namespace MeldaRix.Api.Client
{
    public interface IMeldaRixClient
    {
        Uri BaseUri { get; set; }
        ItemsEntity Items { get; }
        UsersEntity Users { get; }
        GroupsEntity Groups { get; }
        AccountsEntity Accounts { get; }
        MetadataEntity Metadata { get; }
        AccessControlsEntity AccessControls { get; }
        IUploader GetFileUploader(UploadSpecificationRequest uploadSpecificationRequest, Stream stream, FileUploaderConfig config);
    }

    public class MeldaRixClient : IMeldaRixClient
    {
        public MeldaRixClient(string baseUri)
        {
            BaseUri = new Uri(baseUri);
            Items = new ItemsEntity(this);
            Users = new UsersEntity(this);
            Groups = new GroupsEntity(this);
            Accounts = new AccountsEntity(this);
            Metadata = new MetadataEntity(this);
            AccessControls = new AccessControlsEntity(this);
            Sessions = new SessionsEntity(this);
        }

        public Uri BaseUri { get; set; }
        public ItemsEntity Items { get; }
        public UsersEntity Users { get; }
        public GroupsEntity Groups { get; }
        public AccountsEntity Accounts { get; }
        public MetadataEntity Metadata { get; }
        public AccessControlsEntity AccessControls { get; }
        public SessionsEntity Sessions { get; }

        internal string AccessToken { get; private set; }

        /// <summary>
        /// Every later request is made with this token.
        /// </summary>
        public void AddOAuthCredentials(OAuthToken token)
        {
            AccessToken = token.AccessToken;
        }

        public IUploader GetFileUploader(UploadSpecificationRequest uploadSpecificationRequest, Stream stream, FileUploaderConfig config)
        {
            return new Uploader(this, uploadSpecificationRequest, stream, config);
        }

        /// <summary>
        /// Every request passes this step before it runs; a derived client may wait here.
        /// </summary>
        protected internal virtual Task BeforeRequestAsync(CancellationToken cancellationToken)
        {
            return Task.FromResult(0);
        }
    }
}
