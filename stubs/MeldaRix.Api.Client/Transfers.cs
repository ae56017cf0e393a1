// Stand-in for the cloud file-sharing service and its client library: file uploads into the in-memory account.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using MeldaRix.Api.Client.Exceptions;
using MeldaRix.Api.Client.Models;
using MeldaRix.Api.Client.Transfers.Uploaders;

namespace MeldaRix.Api.Client.Transfers
{
    public class UploadSpecificationRequest
    {
        public string FileName { get; set; }
        public long FileSize { get; set; }
        public UploadMethod Method { get; set; }
        public Uri Parent { get; set; }
        public string Tool { get; set; }
        public DateTime? ClientCreatedDateUtc { get; set; }
        public DateTime? ClientModifiedDateUtc { get; set; }
        public int ThreadCount { get; set; }
    }

    public class TransferProgress
    {
        public long TotalBytes { get; set; }
        public long BytesRemaining { get; set; }
    }

    public class TransferEventArgs : EventArgs
    {
        public TransferProgress Progress { get; set; }
    }

    public class UploadedFile
    {
        public string Id { get; set; }
        public string Filename { get; set; }
        public string DisplayName { get; set; }
        public long Size { get; set; }
        public string Hash { get; set; }
    }

    public class UploadResponse : List<UploadedFile>
    {
    }
}

namespace MeldaRix.Api.Client.Transfers.Uploaders
{
    public class FilePartConfig
    {
        public long InitialPartSize { get; set; }
        public long MaxPartSize { get; set; }
    }

    public class FileUploaderConfig
    {
        public int NumberOfThreads { get; set; }
        public FilePartConfig PartConfig { get; set; }
        public int HttpTimeout { get; set; }
    }

    public interface IUploader
    {
        event EventHandler<TransferEventArgs> OnTransferProgress;
        Task<UploadResponse> UploadAsync(Dictionary<string, object> transferMetadata = null, CancellationToken cancellationToken = default(CancellationToken));
    }

    /// <summary>
    /// Reads the stream part by part, reporting progress after each part, then stores the file under the parent folder
    /// (a file of the same name is replaced) and answers with its id, names, size and the MD5 of its bytes.
    /// </summary>
    internal class Uploader : IUploader
    {
        private const int DefaultPartSize = 1024 * 1024;

        private readonly MeldaRixClient _client;
        private readonly UploadSpecificationRequest _request;
        private readonly Stream _stream;
        private readonly FileUploaderConfig _config;

        public Uploader(MeldaRixClient client, UploadSpecificationRequest request, Stream stream, FileUploaderConfig config)
        {
            _client = client;
            _request = request;
            _stream = stream;
            _config = config;
        }

        public event EventHandler<TransferEventArgs> OnTransferProgress;

        public async Task<UploadResponse> UploadAsync(Dictionary<string, object> transferMetadata = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            await _client.BeforeRequestAsync(cancellationToken).ConfigureAwait(false);
            // Unlike the real client, which sends the parts to the service over the network, this
            // stub only collects them in memory and writes the file straight into the in-memory
            // account. Of the config it reads only InitialPartSize; the thread count, maximum part
            // size and timeout are ignored.
            long partSize = _config?.PartConfig?.InitialPartSize > 0 ? _config.PartConfig.InitialPartSize : DefaultPartSize;
            var content = new MemoryStream();
            var part = new byte[partSize];
            int read;
            while ((read = await _stream.ReadAsync(part, 0, part.Length, cancellationToken).ConfigureAwait(false)) > 0)
            {
                content.Write(part, 0, read);
                OnTransferProgress?.Invoke(this, new TransferEventArgs { Progress = new TransferProgress { TotalBytes = _request.FileSize, BytesRemaining = _request.FileSize - content.Length } });
            }
            cancellationToken.ThrowIfCancellationRequested();

            byte[] bytes = content.ToArray();
            string hash;
            using (MD5 md5 = MD5.Create())
            {
                hash = BitConverter.ToString(md5.ComputeHash(bytes)).Replace("-", string.Empty).ToLowerInvariant();
            }

            CloudAccount account = CloudAccount.For(_client.BaseUri);
            lock (account)
            {
                CloudAccount.StoredUser user = account.SignedInUser(_client.AccessToken);
                CloudAccount.StoredItem parent = account.GetFolder(_request.Parent, user);
                CloudAccount.StoredItem file = account.ChildNamed(parent, _request.FileName);
                if (file != null && file.IsFolder)
                {
                    throw new ODataException(HttpStatusCode.Conflict, "A folder with this name already exists: " + _request.FileName);
                }
                file = file ?? account.AddItem(parent, _request.FileName, false);
                file.Content = bytes;
                file.Hash = hash;
                file.CreationDate = _request.ClientCreatedDateUtc ?? file.CreationDate;
                file.ClientModifiedDate = _request.ClientModifiedDateUtc;
                return new UploadResponse
                {
                    new UploadedFile { Id = file.Id, Filename = file.Name, DisplayName = file.Name, Size = bytes.LongLength, Hash = hash }
                };
            }
        }
    }
}
