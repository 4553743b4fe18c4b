// Stand-in for the Aliyun OSS SDK and service (the SDK package is not served here and the service
// can't be reached): the endpoint is a local folder that holds the buckets, bucket B is the folder
// <endpoint>/B, each file in it is an object keyed by its relative path with "/", and each folder
// inside it is a folder object whose key ends in "/". The access keys are not checked. Like the
// service, a listing returns at most 100 entries a page, in key order, after the request's Marker.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Aliyun.OSS.Common;

namespace Aliyun.OSS
{
    public class OssClient
    {
        private const int MaxKeys = 100;
        private readonly string endpoint;

        public OssClient(string endpoint, string accessKeyId, string accessKeySecret)
        {
            this.endpoint = endpoint;
        }

        public ObjectListing ListObjects(ListObjectsRequest request)
        {
            string root = BucketPath(request.BucketName);
            string prefix = request.Prefix ?? "";
            var keys = Directory.EnumerateFileSystemEntries(root, "*", SearchOption.AllDirectories)
                .Select(path => path.Substring(root.Length + 1).Replace(Path.DirectorySeparatorChar, '/') + (Directory.Exists(path) ? "/" : ""))
                .Where(key => key.StartsWith(prefix, StringComparison.Ordinal))
                .OrderBy(key => key, StringComparer.Ordinal);
            var listing = new ObjectListing();
            string last = null;
            foreach (string key in keys)
            {
                int end = string.IsNullOrEmpty(request.Delimiter) ? -1 : key.IndexOf(request.Delimiter, prefix.Length, StringComparison.Ordinal);
                // Keys under one common prefix are next to each other in key order.
                string entry = end < 0 ? key : key.Substring(0, end + request.Delimiter.Length);
                if (entry == last || (request.Marker != null && string.CompareOrdinal(entry, request.Marker) <= 0))
                {
                    continue;
                }
                if (listing.ObjectSummaries.Count + listing.CommonPrefixes.Count == MaxKeys)
                {
                    listing.IsTruncated = true;
                    listing.NextMarker = last;
                    break;
                }
                if (end < 0)
                {
                    listing.ObjectSummaries.Add(new OssObjectSummary { Key = key });
                }
                else
                {
                    listing.CommonPrefixes.Add(entry);
                }
                last = entry;
            }
            return listing;
        }

        /// <summary>
        /// Returns nothing, while the SDK's PutObject returns a PutObjectResult.
        /// </summary>
        public void PutObject(string bucketName, string key, string filePath)
        {
            string path = ObjectPath(bucketName, key);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.Copy(filePath, path, true);
        }

        public OssObject GetObject(string bucketName, string key)
        {
            // Reads the whole file into memory at once; in the SDK the content stream reads from
            // the service's response.
            return new OssObject { Content = new MemoryStream(File.ReadAllBytes(ExistingObjectPath(bucketName, key))) };
        }

        public void DeleteObject(string bucketName, string key)
        {
            string path = ObjectPath(bucketName, key);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        public bool DoesObjectExist(string bucketName, string key)
        {
            string path = ObjectPath(bucketName, key);
            return key.EndsWith("/") ? Directory.Exists(path) : File.Exists(path);
        }

        public ObjectMetadata GetObjectMetadata(string bucketName, string key)
        {
            var file = new FileInfo(ExistingObjectPath(bucketName, key));
            return new ObjectMetadata { ContentLength = file.Length, LastModified = file.LastWriteTime };
        }

        private string BucketPath(string bucketName)
        {
            string path = Path.GetFullPath(Path.Combine(endpoint, bucketName)).TrimEnd(Path.DirectorySeparatorChar);
            if (!Directory.Exists(path))
            {
                throw new OssException($"The specified bucket does not exist: {bucketName}");
            }
            return path;
        }

        private string ObjectPath(string bucketName, string key)
        {
            return Path.Combine(BucketPath(bucketName), key.Replace('/', Path.DirectorySeparatorChar));
        }

        private string ExistingObjectPath(string bucketName, string key)
        {
            string path = ObjectPath(bucketName, key);
            if (!File.Exists(path))
            {
                throw new OssException($"The specified key does not exist: {key}");
            }
            return path;
        }
    }

    public class ListObjectsRequest
    {
        public ListObjectsRequest(string bucketName)
        {
            BucketName = bucketName;
        }

        public string BucketName { get; }
        public string Prefix { get; set; }
        public string Delimiter { get; set; }
        public string Marker { get; set; }
    }

    public class ObjectListing
    {
        public List<OssObjectSummary> ObjectSummaries { get; } = new List<OssObjectSummary>();
        public List<string> CommonPrefixes { get; } = new List<string>();
        public bool IsTruncated { get; set; }
        public string NextMarker { get; set; }
    }

    public class OssObjectSummary
    {
        public string Key { get; set; }
    }

    public class OssObject
    {
        public Stream Content { get; set; }
    }

    public class ObjectMetadata
    {
        public long ContentLength { get; set; }
        public DateTime LastModified { get; set; }
    }
}

namespace Aliyun.OSS.Common
{
    public class OssException : Exception
    {
        public OssException(string message) : base(message)
        {
        }
    }
}
