// Stand-in for Azure.StorageServices' StorageServiceClient, BlobResults and Blob: a storage account whose blobs are served from UnityStub.BlobFolder.
namespace Azure.StorageServices
{
    public sealed class StorageServiceClient
    {
        internal readonly string Account;

        StorageServiceClient(string account)
        {
            Account = account;
        }

        // The folder needs no signing, so the access key and API version change nothing.
        public static StorageServiceClient Create(string account, string key, string version)
        {
            return new StorageServiceClient(account);
        }

        public BlobService GetBlobService()
        {
            return new BlobService(this);
        }
    }

    public sealed class BlobResults
    {
        public Blob[] Blobs;
    }

    public sealed class Blob
    {
        public string Name;
        public BlobProperties Properties;
    }

    public sealed class BlobProperties
    {
        // An HTTP date (RFC 1123), as the service lists it.
        public string LastModified;
    }
}
