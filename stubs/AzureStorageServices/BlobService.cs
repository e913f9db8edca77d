// Stand-in for Azure.StorageServices' BlobService: blob requests as coroutines answered from UnityStub.BlobFolder a frame later; a missing blob or container is a 404 error response.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Newtonsoft.Json;
using RESTClient;
using UnityEngine;
using UnityStub;

namespace Azure.StorageServices
{
    public sealed class BlobService
    {
        readonly StorageServiceClient client;

        public BlobService(StorageServiceClient client)
        {
            this.client = client;
        }

        // resourcePath: "container" or "container/prefix".
        public IEnumerator ListBlobs(Action<IRestResponse<BlobResults>> callback, string resourcePath)
        {
            // Answers come a frame later from files under BlobFolder, whereas the real service
            // sends an HTTP request to the storage account and calls back when that request
            // completes.
            yield return null;
            string[] parts = resourcePath.Split(new[] { '/' }, 2);
            string folder = BlobFolder.PathOf(client.Account, parts[0]);
            if (!Directory.Exists(folder))
            {
                callback(new RestResponse<BlobResults>(404, "ContainerNotFound: The specified container does not exist. (" + resourcePath + ")", null));
                yield break;
            }
            string prefix = parts.Length > 1 ? parts[1] : "";
            Blob[] blobs = Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
                .Select(file => new Blob
                {
                    Name = Path.GetRelativePath(folder, file).Replace(Path.DirectorySeparatorChar, '/'),
                    Properties = new BlobProperties { LastModified = File.GetLastWriteTimeUtc(file).ToString("R", CultureInfo.InvariantCulture) }
                })
                .Where(blob => blob.Name.StartsWith(prefix, StringComparison.Ordinal))
                .OrderBy(blob => blob.Name, StringComparer.Ordinal)
                .ToArray();
            callback(new RestResponse<BlobResults>(200, null, new BlobResults { Blobs = blobs }));
        }

        public IEnumerator GetBlob(Action<IRestResponse<byte[]>> callback, string resourcePath)
        {
            return Get(callback, resourcePath, File.ReadAllBytes);
        }

        public IEnumerator GetTextBlob(Action<RestResponse> callback, string resourcePath)
        {
            yield return null;
            string file = BlobFolder.PathOf(client.Account, resourcePath);
            callback(File.Exists(file)
                ? new RestResponse(200, null, File.ReadAllText(file, Encoding.UTF8))
                : new RestResponse(404, NotFound(resourcePath), null));
        }

        public IEnumerator GetJsonBlob<T>(Action<IRestResponse<T>> callback, string resourcePath)
        {
            return Get(callback, resourcePath, file => JsonConvert.DeserializeObject<T>(File.ReadAllText(file)));
        }

        public IEnumerator GetJsonArrayBlob<T>(Action<IRestResponse<T[]>> callback, string resourcePath)
        {
            return Get(callback, resourcePath, file => JsonConvert.DeserializeObject<T[]>(File.ReadAllText(file)));
        }

        public IEnumerator GetXmlBlob<T>(Action<IRestResponse<T>> callback, string resourcePath)
        {
            return Get(callback, resourcePath, file =>
            {
                using (var stream = File.OpenRead(file))
                {
                    return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
                }
            });
        }

        public IEnumerator GetImageBlob(Action<IRestResponse<Texture2D>> callback, string resourcePath)
        {
            return Get(callback, resourcePath, file =>
            {
                var texture = new Texture2D(2, 2);
                return texture.LoadImage(File.ReadAllBytes(file)) ? texture : null;
            });
        }

        // The bundle file goes to the engine's asset bundle loading.
        public IEnumerator GetAssetBundle(Action<IRestResponse<AssetBundle>> callback, string resourcePath)
        {
            return Get(callback, resourcePath, AssetBundle.LoadFromFile);
        }

        public IEnumerator GetAudioBlob(Action<IRestResponse<AudioClip>> callback, string resourcePath)
        {
            return Get(callback, resourcePath, ReadWav);
        }

        // A WAV file's format and data chunks give the clip's channels, rate and length.
        static AudioClip ReadWav(string file)
        {
            byte[] b = File.ReadAllBytes(file);
            if (b.Length < 12 || Encoding.ASCII.GetString(b, 0, 4) != "RIFF" || Encoding.ASCII.GetString(b, 8, 4) != "WAVE")
            {
                return null;
            }
            int channels = 0, rate = 0, bits = 0, dataSize = -1;
            for (int i = 12; i + 8 <= b.Length; )
            {
                string id = Encoding.ASCII.GetString(b, i, 4);
                int size = BitConverter.ToInt32(b, i + 4);
                if (id == "fmt " && i + 24 <= b.Length)
                {
                    channels = BitConverter.ToInt16(b, i + 10);
                    rate = BitConverter.ToInt32(b, i + 12);
                    bits = BitConverter.ToInt16(b, i + 22);
                }
                else if (id == "data")
                {
                    dataSize = size;
                }
                i += 8 + size + (size & 1);
            }
            if (channels <= 0 || bits <= 0 || dataSize < 0)
            {
                return null;
            }
            // The clip gets only the WAV's channels, rate and length in sample frames (88200 data
            // bytes, 2 channels, 16 bits give 88200 / 4 = 22050). No sample data is set on it,
            // whereas a downloaded audio blob is decoded with its samples.
            return AudioClip.Create(Path.GetFileNameWithoutExtension(file), dataSize / (channels * bits / 8), channels, rate, false);
        }

        // The request takes a frame; a file that can't be read as T is an error response.
        IEnumerator Get<T>(Action<IRestResponse<T>> callback, string resourcePath, Func<string, T> read)
        {
            yield return null;
            string file = BlobFolder.PathOf(client.Account, resourcePath);
            if (!File.Exists(file))
            {
                callback(new RestResponse<T>(404, NotFound(resourcePath), default(T)));
                yield break;
            }
            T data = read(file);
            callback(data != null
                ? new RestResponse<T>(200, null, data)
                : new RestResponse<T>(200, "Could not read " + resourcePath + " as " + typeof(T).Name, default(T)));
        }

        static string NotFound(string resourcePath)
        {
            return "BlobNotFound: The specified blob does not exist. (" + resourcePath + ")";
        }
    }
}
