/*
 * Wraps an Aliyun OssClient bound to one bucket and exposes list, upload, download, delete,
 * existence and metadata calls. The three listing methods share ListAllPages, which keeps
 * requesting pages until the service reports no truncation. The flat listing gives every key. The
 * delimiter listings give one folder level, with subfolders as full prefixes and files either at
 * the root or relative to the requested prefix. Every public method logs its result. It turns
 * OssException and any other error into a plain Exception whose message starts with "OSS异常" or
 * "系统异常".
 */
using Aliyun.OSS;
using Aliyun.OSS.Common;
using System;
using System.Collections.Generic;
using System.IO;

namespace OSSDisk
{
    /// <summary>
    /// OSS文件系统类，用于处理OSS操作
    /// </summary>
    public class OSSFileSystem
    {
        /// <summary>
        /// Created once in the constructor and used by every call.
        /// </summary>
        private OssClient ossClient;
        private string bucketName;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="endpoint">OSS服务端点</param>
        /// <param name="accessKeyId">访问密钥ID</param>
        /// <param name="accessKeySecret">访问密钥</param>
        /// <param name="bucketName">存储桶名称</param>
        public OSSFileSystem(string endpoint, string accessKeyId, string accessKeySecret, string bucketName)
        {
            ossClient = new OssClient(endpoint, accessKeyId, accessKeySecret);
            this.bucketName = bucketName;
            Logger.Info($"OSSFileSystem initialized with endpoint: {endpoint}, bucket: {bucketName}");
        }

        /// <summary>
        /// 列出存储桶中的所有对象
        /// </summary>
        /// <returns>对象名称列表</returns>
        public List<string> ListObjects()
        {
            List<string> objects = new List<string>();
            try
            {
                ListObjectsRequest request = new ListObjectsRequest(bucketName);
                foreach (var result in ListAllPages(request))
                {
                    foreach (var summary in result.ObjectSummaries)
                    {
                        objects.Add(summary.Key);
                    }
                }
                Logger.Info($"Listed {objects.Count} objects from bucket {bucketName}");
            }
            catch (OssException ex)
            {
                Logger.Error($"OSS异常: {ex.Message}");
                // No inner exception is kept, so callers can tell OSS errors from others only by
                // the message prefix.
                throw new Exception("OSS异常: " + ex.Message);
            }
            catch (Exception ex)
            {
                Logger.Error($"系统异常: {ex.Message}");
                throw new Exception("系统异常: " + ex.Message);
            }
            return objects;
        }

        /// <summary>
        /// 列出存储桶中的所有目录（前缀）
        /// </summary>
        /// <returns>目录名称列表</returns>
        public List<string> ListDirectories()
        {
            List<string> directories = new List<string>();
            try
            {
                ListObjectsRequest request = new ListObjectsRequest(bucketName);
                // With "/" as delimiter, keys containing a slash collapse into CommonPrefixes such
                // as "a/". Only root-level keys remain as summaries.
                request.Delimiter = "/";
                foreach (var result in ListAllPages(request))
                {
                    foreach (var prefix in result.CommonPrefixes)
                    {
                        directories.Add(prefix);
                    }

                    // 添加根目录下的文件
                    foreach (var summary in result.ObjectSummaries)
                    {
                        // Keeps root-level file keys, so the root view shows files as well as
                        // folders.
                        if (!summary.Key.Contains("/"))
                        {
                            directories.Add(summary.Key);
                        }
                    }
                }
                Logger.Info($"Listed {directories.Count} directories from bucket {bucketName}");
            }
            catch (OssException ex)
            {
                Logger.Error($"OSS异常: {ex.Message}");
                throw new Exception("OSS异常: " + ex.Message);
            }
            catch (Exception ex)
            {
                Logger.Error($"系统异常: {ex.Message}");
                throw new Exception("系统异常: " + ex.Message);
            }
            return directories;
        }

        /// <summary>
        /// 列出指定目录下的内容
        /// </summary>
        /// <param name="prefix">目录前缀</param>
        /// <returns>文件和目录列表</returns>
        public List<string> ListDirectoryContents(string prefix)
        {
            List<string> contents = new List<string>();
            try
            {
                ListObjectsRequest request = new ListObjectsRequest(bucketName);
                // Prefix limits keys to the folder, and the delimiter stops at the next "/". For
                // prefix "a/", key "a/b/c.txt" appears only as prefix "a/b/".
                request.Prefix = prefix;
                request.Delimiter = "/";
                foreach (var result in ListAllPages(request))
                {
                    foreach (var commonPrefix in result.CommonPrefixes)
                    {
                        // Common prefixes stay full, e.g. "a/b/", which the selector uses directly
                        // as the new path.
                        contents.Add(commonPrefix);
                    }

                    foreach (var summary in result.ObjectSummaries)
                    {
                        // Summary keys start with the request prefix, so cutting it gives the name
                        // inside the folder: "a/x.txt" becomes "x.txt". A key equal to the prefix
                        // itself (a folder marker "a/") becomes "" and is dropped.
                        string relativePath = summary.Key.Substring(prefix.Length);
                        if (!string.IsNullOrEmpty(relativePath))
                        {
                            contents.Add(relativePath);
                        }
                    }
                }
                Logger.Info($"Listed {contents.Count} items from directory {prefix}");
            }
            catch (OssException ex)
            {
                Logger.Error($"OSS异常: {ex.Message}");
                throw new Exception("OSS异常: " + ex.Message);
            }
            catch (Exception ex)
            {
                Logger.Error($"系统异常: {ex.Message}");
                throw new Exception("系统异常: " + ex.Message);
            }
            return contents;
        }

        /// <summary>
        /// Each request returns one page; the next page starts after NextMarker.
        /// </summary>
        private IEnumerable<ObjectListing> ListAllPages(ListObjectsRequest request)
        {
            // A lazy iterator: each page is requested only when the caller asks for the next one.
            ObjectListing result;
            do
            {
                result = ossClient.ListObjects(request);
                yield return result;
                // The marker is set after the caller finishes with the page. The same request
                // object is mutated, so it must not be shared between concurrent listings.
                request.Marker = result.NextMarker;
            } while (result.IsTruncated);
        }

        /// <summary>
        /// 上传文件到OSS
        /// </summary>
        /// <param name="objectName">对象名称</param>
        /// <param name="filePath">本地文件路径</param>
        public void PutObject(string objectName, string filePath)
        {
            try
            {
                // Uploads from a local file path, replacing any object already at that key.
                ossClient.PutObject(bucketName, objectName, filePath);
                Logger.Info($"Uploaded object {objectName} from file {filePath}");
            }
            catch (OssException ex)
            {
                Logger.Error($"OSS异常: {ex.Message}");
                throw new Exception("OSS异常: " + ex.Message);
            }
            catch (Exception ex)
            {
                Logger.Error($"系统异常: {ex.Message}");
                throw new Exception("系统异常: " + ex.Message);
            }
        }

        /// <summary>
        /// 从OSS下载文件
        /// </summary>
        /// <param name="objectName">对象名称</param>
        /// <param name="filePath">本地文件路径</param>
        public void GetObject(string objectName, string filePath)
        {
            try
            {
                // The target directory must already exist for File.Create; Mount creates it before
                // calling.
                var result = ossClient.GetObject(bucketName, objectName);
                // Create truncates an existing local file, so no old trailing bytes are left.
                using (var content = result.Content)
                using (var fs = File.Create(filePath))
                {
                    // Streams the body to disk without buffering the whole object in memory.
                    content.CopyTo(fs);
                }
                Logger.Info($"Downloaded object {objectName} to file {filePath}");
            }
            catch (OssException ex)
            {
                Logger.Error($"OSS异常: {ex.Message}");
                throw new Exception("OSS异常: " + ex.Message);
            }
            catch (Exception ex)
            {
                Logger.Error($"系统异常: {ex.Message}");
                throw new Exception("系统异常: " + ex.Message);
            }
        }

        /// <summary>
        /// 删除OSS中的对象
        /// </summary>
        /// <param name="objectName">对象名称</param>
        public void DeleteObject(string objectName)
        {
            try
            {
                // Only removes a single key; folder prefixes are not expanded.
                ossClient.DeleteObject(bucketName, objectName);
                Logger.Info($"Deleted object {objectName}");
            }
            catch (OssException ex)
            {
                Logger.Error($"OSS异常: {ex.Message}");
                throw new Exception("OSS异常: " + ex.Message);
            }
            catch (Exception ex)
            {
                Logger.Error($"系统异常: {ex.Message}");
                throw new Exception("系统异常: " + ex.Message);
            }
        }

        /// <summary>
        /// 检查对象是否存在
        /// </summary>
        /// <param name="objectName">对象名称</param>
        /// <returns>对象是否存在</returns>
        public bool DoesObjectExist(string objectName)
        {
            try
            {
                // Result is logged before return, including false.
                bool exists = ossClient.DoesObjectExist(bucketName, objectName);
                Logger.Info($"Object {objectName} exists: {exists}");
                return exists;
            }
            catch (OssException ex)
            {
                Logger.Error($"OSS异常: {ex.Message}");
                throw new Exception("OSS异常: " + ex.Message);
            }
            catch (Exception ex)
            {
                Logger.Error($"系统异常: {ex.Message}");
                throw new Exception("系统异常: " + ex.Message);
            }
        }

        /// <summary>
        /// 获取对象元数据
        /// </summary>
        /// <param name="objectName">对象名称</param>
        /// <returns>对象元数据</returns>
        public ObjectMetadata GetObjectMetadata(string objectName)
        {
            try
            {
                // Returns the SDK's metadata object unchanged.
                ObjectMetadata metadata = ossClient.GetObjectMetadata(bucketName, objectName);
                Logger.Info($"Retrieved metadata for object {objectName}");
                return metadata;
            }
            catch (OssException ex)
            {
                Logger.Error($"OSS异常: {ex.Message}");
                throw new Exception("OSS异常: " + ex.Message);
            }
            catch (Exception ex)
            {
                Logger.Error($"系统异常: {ex.Message}");
                throw new Exception("系统异常: " + ex.Message);
            }
        }
    }
}
