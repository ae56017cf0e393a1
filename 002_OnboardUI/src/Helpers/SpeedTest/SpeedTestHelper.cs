/*
 * Estimates how long a transfer's upload will take by timing one real upload of random test data
 * to the destination folder and scaling that time linearly by size. It reaches the API through the
 * client of UploadService.Uploader, so that uploader must be set up before a call.
 */
using MeldaRix.Api.Client;
using MeldaRix.Api.Client.Models;
using MeldaRix.Api.Client.Transfers;
using MeldaRix.Api.Client.Transfers.Uploaders;
using MeldaRix.Sync.MigrationEngine;
using Onboard.UI.Services;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Onboard.UI.Helpers.SpeedTest
{
    public static class SpeedTestHelper
    {
        /// <summary>
        /// One MiB of test data, and also the divisor of the scaling at the end.
        /// </summary>
        private const int TestFileSize = 1024 * 1024;

        /// <summary>
        /// Times the upload of a test file to the destination folder, removes the file again, and scales the time to
        /// the transfer's size.
        /// </summary>
        public static async Task<long> GetExpectedUploadTimeInSeconds(long totalBytes, Uri folderUri, CancellationToken cancellationToken)
        {
            IMeldaRixClient client = UploadService.Uploader.ApiClient;
            var request = new UploadSpecificationRequest
            {
                FileName = "SpeedTest-" + Guid.NewGuid().ToString("N") + ".tmp",
                FileSize = TestFileSize,
                Method = UploadMethod.Standard,
                Parent = folderUri,
                Tool = Logger.AppNameShort
            };
            var testData = new byte[TestFileSize];
            new Random().NextBytes(testData);
            // The stopwatch spans only the upload, not the delete that follows.
            Stopwatch stopwatch = Stopwatch.StartNew();
            UploadResponse response = await client.GetFileUploader(request, new MemoryStream(testData), new FileUploaderConfig()).UploadAsync(null, cancellationToken);
            stopwatch.Stop();
            // The test file is removed through the id of the first item in the upload response.
            await client.Items.Delete(client.Items.GetAlias(response[0].Id)).ExecuteAsync(cancellationToken);
            // Example: 2.5 s for the 1 MiB test and a totalBytes of 100 MiB give 2.5 × 100 = 250
            // s. Ceiling rounds any fraction up, so a one-byte transfer gives 1 s and zero bytes
            // give 0.
            return (long)Math.Ceiling(stopwatch.Elapsed.TotalSeconds * totalBytes / TestFileSize);
        }
    }
}
