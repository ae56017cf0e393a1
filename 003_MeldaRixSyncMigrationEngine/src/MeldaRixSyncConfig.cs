namespace MeldaRix.Sync.MigrationEngine
{
    internal static class MeldaRixSyncConfig
    {
        /// <summary>
        /// Index i is the wait before retry i+1; five entries, matching FileRetryCount, so a longer
        /// retry count needs more entries or an index guard where this is read.
        /// </summary>
        public static int[] RetryStep = new int[] { 1, 3, 5, 30, 60 };     // retry after 1s, 3s, 5s, 30s and 60s
        public const int FileRetryCount = 5;
        public const int FolderRetryCount = 10;

        // Specifies whether AwaitFalse() should marshal to the context when awaiting.
        public const bool ConfigureAwait = false;

        // https://docs.microsoft.com/en-us/dotnet/standard/parallel-programming/how-to-specify-the-degree-of-parallelism-in-a-dataflow-block

        // To minimize the performance effect of bounded queues and scheduling overhead, specify a value such as 10, 100, or 1,000.
        // The queue cannot hold more messages than the value of the BoundedCapacity property, but it can hold fewer. Therefore, there is no 
        // guarantee that it can hold the value of the BoundedCapacity property.
        public const int BoundCapacityFolder = -1;     // unlimited = -1
        public const int BoundCapacityFileUpload = 50; // file depth = -1
        public const int BoundCapacityExistingFolder = 20;
        public const int BoundCapacityNewFolder = 20;

        /// <summary>
        /// Each folder and upload stage is capped separately, so total concurrent work is roughly
        /// the sum of these degrees, not any one of them.
        /// </summary>
        public const int DegreeOfParallelismExistingFolder = 10; // default is 1, threads = n + 1 = 11
        public const int DegreeOfParallelismNewFolder = 10;
        /// <summary>
        /// Kept below the per-account connection limit noted here; raising it past that can make
        /// uploads fail on the server side rather than run faster.
        /// </summary>
        public const int DegreeOfParallelismFileUpload = 48; // default is 1, threads = n + 1 = 49 (Core SF limit has max 50 connections per account)
    }
}
