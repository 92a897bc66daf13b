// Stand-in for the Windows Phone cloud sample's StorageClient: blob upload and listing over plain HTTP, as the
// storage server stand-in serves them. Callbacks come on a worker thread; a server out of reach gives a null Response.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Samples.WindowsPhoneCloud.StorageClient.Credentials;

namespace Microsoft.Samples.WindowsPhoneCloud.StorageClient.Credentials
{
    public class StorageCredentialsAccountAndKey
    {
        public StorageCredentialsAccountAndKey(string accountName, string key)
        {
            AccountName = accountName;
            Key = key;
        }

        public string AccountName { get; private set; }
        public string Key { get; private set; }
    }
}

namespace Microsoft.Samples.WindowsPhoneCloud.StorageClient
{
    public interface ICloudBlob { string Name { get; } }

    class CloudBlob : ICloudBlob { public string Name { get; set; } }

    public class CloudOperationResponse<T>
    {
        public CloudOperationResponse(T response) { Response = response; }
        public T Response { get; private set; }
    }

    public class CloudBlobClient
    {
        static readonly HttpClient Http = new HttpClient();
        readonly string container;

        public CloudBlobClient(string containerUri, StorageCredentialsAccountAndKey credentials)
        {
            container = containerUri;
            Credentials = credentials;
        }

        public StorageCredentialsAccountAndKey Credentials { get; private set; }

        // Sends the whole stream, from its start, as the blob blobName.
        public void Upload(string blobName, Stream stream, Action<CloudOperationResponse<bool>> callback)
        {
            var content = new MemoryStream();
            stream.Position = 0;
            stream.CopyTo(content);
            Task.Run(async () =>
            {
                bool done;
                try
                {
                    done = (await Http.PutAsync(container + "/" + blobName, new ByteArrayContent(content.ToArray()))).IsSuccessStatusCode;
                }
                catch (HttpRequestException)
                {
                    done = false;
                }
                callback(new CloudOperationResponse<bool>(done));
            });
        }

        /// <summary>
        /// useFlatBlobListing is ignored, and each line the server returns becomes one blob; Azure
        /// blob listing without a flat listing instead groups names under their virtual
        /// directories.
        /// </summary>
        public void ListBlobsWithPrefix(string prefix, bool useFlatBlobListing, Action<CloudOperationResponse<IEnumerable<ICloudBlob>>> callback)
        {
            Task.Run(async () =>
            {
                IEnumerable<ICloudBlob> blobs;
                try
                {
                    string names = await Http.GetStringAsync(container + "?prefix=" + Uri.EscapeDataString(prefix));
                    blobs = names.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(n => new CloudBlob { Name = n }).ToList();
                }
                catch (HttpRequestException)
                {
                    blobs = null;
                }
                callback(new CloudOperationResponse<IEnumerable<ICloudBlob>>(blobs));
            });
        }
    }
}
