using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using MeldaRix.Sync.MigrationEngine.Cache;
using MeldaRix.Sync.MigrationEngine.Extensions;
using MeldaRix.Sync.MigrationEngine.Source;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace MeldaRix.Sync.MigrationEngine
{
    using Api.Client;
    using Api.Client.Extensions;
    using Api.Client.Models;
    using Api.Client.Transfers;
    using Api.Client.Transfers.Uploaders;

    /// <summary>
    /// Picks the upload path by size: under 8 MB goes standard, 8 MB and up goes threaded, each
    /// behind its own concurrency limit.
    /// </summary>
    public class MeldaRixUploader
    {
        private readonly IMeldaRixClient _meldaRixClient;

        // Semaphore which control the standard upload from too many open stream for large file on the system
        private readonly ThrottledSemaphore _standardUploadQueue;

        // Semaphore which control the threaded upload from too many threads for large file on the system
        private readonly ThrottledSemaphore _threadedUploadQueue;

        // config for threaded uploader
        private readonly FileUploaderConfig _threadedUploaderConfig;

        // config for standard uploader
        private readonly FileUploaderConfig _standardUploaderCofig;

        private readonly TransferDetail _transferDetail;

        private const long KB = 1024;
        private const long MB = KB * KB;
        private const long GB = KB * KB * KB;

        public const long STANDARD_UPLOADER_MAX_FILE_SIZE = 8 * MB;
        private const long INITIAL_PART_SIZE = 4 * MB; // 4 MB (Initial part size must be at least 1 MB. For best performance, use a size of 4-8 MB.).

        public const int MAX_CONCURRENT_THREADED_UPLOAD = 4;
        public const int MAX_CONCURRENT_STANDARD_UPLOAD = 20;

        private const int STANDARD_HTTP_TIMEOUT = 60 * 1000;   // defaults to 30 secs

        /// <summary>
        /// transferDetail and uploaderConfig may be null; each config value below 1 or missing
        /// falls back to the defaults here.
        /// </summary>
        public MeldaRixUploader(IMeldaRixClient meldaRixClient, TransferDetail transferDetail = null, UploaderConfiguration uploaderConfig = null)
        {
            _meldaRixClient = meldaRixClient;
            _transferDetail = transferDetail;
            _standardUploadQueue = new ThrottledSemaphore(MAX_CONCURRENT_STANDARD_UPLOAD);
            _threadedUploadQueue = new ThrottledSemaphore(MAX_CONCURRENT_THREADED_UPLOAD);

            // Example: with no config, the threaded upload uses 5 threads, 4 MB initial parts, 8
            // MB max parts and a 60 s timeout.
            var threads = uploaderConfig?.NumberOfThreads >= 1 ? uploaderConfig.NumberOfThreads.Value : 5;
            var initialPartSize = uploaderConfig?.InitialPartSizeBytes >= 1 ? uploaderConfig.InitialPartSizeBytes.Value : (int)INITIAL_PART_SIZE;
            var maxPartSize = uploaderConfig?.MaxPartSizeBytes >= 1 ? uploaderConfig.MaxPartSizeBytes.Value : (int)STANDARD_UPLOADER_MAX_FILE_SIZE;
            var httpTimeout = uploaderConfig?.HttpTimeoutMS >= 1 ? uploaderConfig.HttpTimeoutMS.Value : STANDARD_HTTP_TIMEOUT;

            _threadedUploaderConfig = new FileUploaderConfig
            {
                NumberOfThreads = threads,
                PartConfig = new FilePartConfig
                {
                    InitialPartSize = initialPartSize,
                    MaxPartSize = maxPartSize
                },
                HttpTimeout = httpTimeout
            };
            // The standard uploader only gets the timeout; thread and part settings apply to
            // threaded uploads.
            _standardUploaderCofig = new FileUploaderConfig
            {
                HttpTimeout = httpTimeout
            };
        }


        /// <summary>
        /// Upload file to meldarix using ISourceFile implementation as source file
        /// </summary>
        public async Task <(File response, UploadMethod method)> Upload (ISourceFile file, Folder parent, ProgressValue progress, CancellationToken cancellationToken)
        {
            // Ensure folder has zone info assigned. If the folder is from the permission table
            // then zone info might not be there. If we attempt to upload to a folder with
            // no zone info assigned, uploads will fail!
            await EnsureFolderHasZoneServices(parent);

            // The size cut-off is strict: a file of exactly 8 MB takes the threaded path. The
            // content stream is closed once the upload ends, whether or not it succeeded.
            using (Stream content = await file.GetContent(cancellationToken))
            {
                if (file.Size < STANDARD_UPLOADER_MAX_FILE_SIZE)
                    return await UploadStandard(file, content, parent, progress, cancellationToken);
                return await UploadThreaded(file, content, parent, progress, cancellationToken);
            }
        }

        /// <summary>
        /// Ensures the provided folder has zone service information populated by querying our DB if needed.
        /// </summary>
        /// <param name="item">The folder to check for Zone info populated.</param>
        private async Task EnsureFolderHasZoneServices(Folder item)
        {
            // A failed lookup is only logged, so the upload still goes on and may then pick the
            // fallback method because the zone flags are missing.
            if (item.Zone == null || item.Zone.ZoneServices == null)
            {
                try
                {
                    Logger.WriteInfoLog($"[EnsureFolderHasZoneServices] folder {item.Name}({item.Id}) missing zone information. Querying platform").Forget();

                    // The lookup replaces only Zone on the passed folder, so the caller's instance
                    // is updated for later uploads to the same folder.
                    var folder = await _meldaRixClient.Items.Get(item.url).Expand("Zone").ExecuteAsync() as Folder;
                    item.Zone = folder.Zone;
                }
                catch (Exception ex)
                {
                    Logger.WriteInfoLog($"[EnsureFolderHasZoneServices] folder {item.Name}({item.Id}) caught exception getting zone: {ex.ToString()}").Forget();
                }
            }
        }

        /// <summary>
        /// Upload file to meldarix using ISourceFile implementation as source file
        /// </summary>
        public async Task<(File response, UploadMethod method)> Upload(CachedFile file, Folder parent, ProgressValue progress, CancellationToken cancellationToken)
        {
            // Ensure folder has zone info assigned. If the folder is from the permission table
            // then zone info might not be there. If we attempt to upload to a folder with
            // no zone info assigned, uploads will fail!
            await EnsureFolderHasZoneServices(parent);

            // Same rule as the other overload, using the cached copy's size and content.
            using (Stream content = await file.GetContent(cancellationToken))
            {
                if (file.Size < STANDARD_UPLOADER_MAX_FILE_SIZE)
                    return await UploadStandard(file.SourceFile, content, parent, progress, cancellationToken);
                return await UploadThreaded(file.SourceFile, content, parent, progress, cancellationToken);
            }
        }

        /// <summary>
        /// standard upload using direct write to stream to upload the file content
        /// the meldaRixFolderUri must be the subfolder uri
        /// </summary>
        private async Task<(File response, UploadMethod method)> UploadStandard(ISourceFile sourceFile, Stream fileStream, Folder parent, ProgressValue progress, CancellationToken cancellationToken)
        {
            // https://stackoverflow.com/questions/30048475/control-concurrency-for-uploaded-task-task
            using (await _standardUploadQueue.EnterAsync(cancellationToken))
            {
                // ATTENTION: if meldarix does not support upload file with two-stage approach, we use the standard method
                var method = parent.Zone?.ZoneServices?.Enum?.HasFlag(ZoneService.SupportsTwoStageUploadMulti) == true
                                        ? UploadMethod.TwoStageMulti
                                        : UploadMethod.Standard;


                // Held under the standard semaphore for the whole upload, so at most 20 standard
                // uploads are in flight.
                var result = await BaseUpload(sourceFile, fileStream, parent.url, progress, cancellationToken, _standardUploaderCofig, method);

                // convert to SF file return
                var uploadedFile = result[0];
                var sfFile = new File
                {
                    FileName = uploadedFile.Filename,
                    Name = uploadedFile.DisplayName,
                    FileSizeBytes = uploadedFile.Size,
                    Id = uploadedFile.Id,
                    url = _meldaRixClient.Items.GetAlias(uploadedFile.Id),
                    Hash = uploadedFile.Hash
                };

                return (sfFile, method);
            }
        }

        /// <summary>
        /// multi-thread upload by reading from file
        /// https://api.sf-api.com/docs#multithread_upload
        /// </summary>
        private async Task<(File response, UploadMethod method)> UploadThreaded(ISourceFile sourceFile, Stream fileStream, Folder parent, ProgressValue progress, CancellationToken cancellationToken)
        {
            // https://stackoverflow.com/questions/30048475/control-concurrency-for-uploaded-task-task
            using (await _threadedUploadQueue.EnterAsync(cancellationToken))
            {
                // ATTENTION: if meldarix does not support threaded upload, we use the staged upload method
                var method = parent.Zone?.ZoneServices?.Enum?.HasFlag(ZoneService.SupportsTwoStageUploadMulti) == true
                                        ? UploadMethod.ThreadedTwoStageMulti
                                        : UploadMethod.ThreadedStaged;

                // At most 4 threaded uploads run at once, each with its configured thread count,
                // so the thread total is about 4 times that.
                var result = await BaseUpload(sourceFile, fileStream, parent.url, progress, cancellationToken, _threadedUploaderConfig, method);

                // convert to SF file return
                var uploadedFile = result[0];
                var sfFile = new File
                {
                    FileName = uploadedFile.Filename,
                    Name = uploadedFile.DisplayName,
                    FileSizeBytes = uploadedFile.Size,
                    Id = uploadedFile.Id,
                    url = _meldaRixClient.Items.GetAlias(uploadedFile.Id),
                    Hash = uploadedFile.Hash
                };

                return (sfFile, method);
            }
        }

        /// <summary>
        /// Common upload steps for both standard and threaded upload
        /// </summary>
        private async Task<UploadResponse> BaseUpload(ISourceFile sourceFile, Stream fileStream, Uri meldaRixFolderUri,
                                           ProgressValue progress, CancellationToken cancellationToken, FileUploaderConfig config, UploadMethod method)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Reading Length throws on streams that can't seek, so the log is retried without the
            // stream size.
            try
            {
                Logger.WriteInfoLog($"[BaseUpload] {sourceFile.FullName} Creator: {sourceFile.Creator} FileSize: {sourceFile.Size}, stream size: {fileStream.Length}, method: {method}").Forget();

            }
            catch
            {
                Logger.WriteInfoLog($"[BaseUpload] {sourceFile.FullName} Creator: {sourceFile.Creator} FileSize: {sourceFile.Size}, method: {method}").Forget();
            }

            var uploadReq = new UploadSpecificationRequest
            {
                FileName = sourceFile.Name,
                FileSize = sourceFile.Size,
                Method = method,
                Parent = meldaRixFolderUri,
                Tool = Logger.AppNameShort,
                ClientCreatedDateUtc = sourceFile.CreationTime,
                ClientModifiedDateUtc = sourceFile.LastModifiedTime,
                ThreadCount = config.NumberOfThreads
            };

            IUploader uploader = _meldaRixClient.GetFileUploader(uploadReq, fileStream, config);

            // Progress is tracked as an absolute total, and only the change since the last event
            // is added to the transfer totals, so repeated events don't count bytes twice.
            uploader.OnTransferProgress += (sender, args) =>
            {
                // ATTENTION: when using standard upload, the event is emitted multiple times when upload failed and retried
                // the BytesRemaining is the true value of total file size - file transient size, so we need some check to not
                // update the progress when it has an unexpected negative value
                if (args.Progress.BytesRemaining < 0)
                    return;

                // Example: TotalBytes 10 MB with 6 MB left gives 4 MB; if 3 MB was recorded
                // earlier, 1 MB is added to the total.
                var completed = args.Progress.TotalBytes - args.Progress.BytesRemaining;
                // Needs both objects, since the delta is taken from the per-file progress before
                // it is overwritten.
                if (_transferDetail != null && progress != null)
                    _transferDetail.IncreaseTotalFileSizeUploaded(completed - progress.Progress);
                if (progress != null)
                    progress.Progress = completed;
            };

            // set to in progress when upload starts. otherwise, the runner will skip the file
            if (progress != null)
                progress.FileState = ProgressValue.State.InProgress;

            // Perform the upload
            return await uploader.UploadAsync(null, cancellationToken);
        }
    }
}
