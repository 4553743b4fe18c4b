/*
 * Mirrors a bucket, or one prefix of it, into a local folder. Mount lists every key, filters by
 * prefix, empties the mount point, downloads each file and writes a readme. Unmount walks the
 * folder, uploads files that are new or changed since download, and then empties the folder.
 * fileCacheTimes is the shared state between the two calls: Mount records when each file was
 * written, and Unmount compares local write times against it. Both public methods log failures and
 * rethrow them as a plain Exception with a Chinese prefix.
 */
namespace OSSDisk
{
    /// <summary>
    /// OSS驱动器映射类，用于将OSS存储映射到本地文件系统
    /// </summary>
    /// <remarks>
    /// Downloads every matching object into a local folder on Mount and pushes new or newer
    /// files back on Unmount.
    /// </remarks>
    public class OSSDriveMapper
    {
        private OSSFileSystem ossFileSystem;
        private string mountPoint;
        private string ossPrefix;
        /// <summary>
        /// Keyed by absolute local path and holding the time the file was written or last uploaded.
        /// Any file missing from it counts as new on Unmount.
        /// </summary>
        private Dictionary<string, DateTime> fileCacheTimes;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="ossFileSystem">OSS文件系统实例</param>
        /// <param name="mountPoint">挂载点路径</param>
        /// <param name="ossPrefix">OSS前缀</param>
        public OSSDriveMapper(OSSFileSystem ossFileSystem, string mountPoint, string ossPrefix = "")
        {
            this.ossFileSystem = ossFileSystem;
            this.mountPoint = mountPoint;
            this.ossPrefix = ossPrefix;
            fileCacheTimes = new Dictionary<string, DateTime>();
            Logger.Info($"OSSDriveMapper initialized with mount point: {mountPoint}, OSS prefix: {ossPrefix}");
        }

        /// <summary>
        /// 挂载OSS存储到本地目录
        /// </summary>
        public void Mount()
        {
            try
            {
                Logger.Info("Starting OSS mount process");
                
                // 获取OSS中的所有对象
                var objects = ossFileSystem.ListObjects();
                Logger.Info($"Found {objects.Count} objects in OSS bucket");
                
                // 如果有前缀，只处理指定前缀下的对象
                if (!string.IsNullOrEmpty(ossPrefix))
                {
                    // StartsWith is a plain string test, so prefix "doc" also matches
                    // "docs/a.txt".
                    objects = objects.Where(obj => obj.StartsWith(ossPrefix)).ToList();
                    Logger.Info($"Filtered to {objects.Count} objects under prefix: {ossPrefix}");
                }

                // 清空挂载点
                ClearMountPoint();

                // 下载所有文件和目录到本地
                foreach (var ossObject in objects)
                {
                    // 计算本地文件路径
                    string localObjectPath = ossObject;
                    
                    // 如果有前缀，去除前缀
                    if (!string.IsNullOrEmpty(ossPrefix) && ossObject.StartsWith(ossPrefix))
                    {
                        // The prefix is cut off so the local tree starts below it. With prefix
                        // "docs", key "docs/a.txt" becomes "/a.txt" and then "a.txt". With prefix
                        // "docs/" it becomes "a.txt" directly.
                        localObjectPath = ossObject.Substring(ossPrefix.Length);
                        // 去除开头的斜杠
                        if (localObjectPath.StartsWith("/"))
                        {
                            localObjectPath = localObjectPath.Substring(1);
                        }
                    }

                    // 构建本地完整路径
                    string fullPath = Path.Combine(mountPoint, localObjectPath.Replace('/', Path.DirectorySeparatorChar));
                    // Keys containing ".." can point out of the folder. With mount "C:\m" and key
                    // "../x", the full path is "C:\x", which fails the check and is skipped.
                    if (!IsInsideMountPoint(fullPath))
                    {
                        Logger.Warning($"Skipped object {ossObject}: path resolves outside mount point");
                        continue;
                    }
                    
                    // 确保目录存在
                    string directory = Path.GetDirectoryName(fullPath);
                    // Folder keys such as "sub/" end in a separator, so GetDirectoryName returns
                    // the folder itself. That folder is created here, and no file is downloaded
                    // for it.
                    if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                        Logger.Info($"Created directory: {directory}");
                    }

                    // 如果是文件（不是以斜杠结尾），则下载
                    if (!ossObject.EndsWith("/"))
                    {
                        ossFileSystem.GetObject(ossObject, fullPath);
                        // The time is taken after the write finishes, so the downloaded file's own
                        // write time is not later. Only a later local edit makes Unmount upload it
                        // again.
                        fileCacheTimes[Path.GetFullPath(fullPath)] = DateTime.Now;
                        Logger.Info($"Downloaded object {ossObject} to {fullPath}");
                    }
                }

                // 创建提示文件
                string readmePath = Path.Combine(mountPoint, "oss_readme.txt");
                string readmeContent = "这是阿里云OSS网盘挂载的虚拟磁盘\n您可以在这里访问OSS中的文件\n文件会自动与OSS同步";
                if (!string.IsNullOrEmpty(ossPrefix))
                {
                    readmeContent += $"\n当前挂载的OSS目录: {ossPrefix}";
                }
                
                // The readme is written after the objects, and UploadDirectory skips it by name so
                // it is never uploaded.
                File.WriteAllText(readmePath, readmeContent);
                Logger.Info($"Created readme file at {readmePath}");
                
                Logger.Info("OSS mount process completed successfully");
            }
            catch (Exception ex)
            {
                Logger.Error($"Mount failed: {ex.Message}");
                // The original exception type is lost; callers see only the message text.
                throw new Exception("挂载失败: " + ex.Message);
            }
        }

        /// <summary>
        /// 从本地目录卸载OSS存储
        /// </summary>
        public void Unmount()
        {
            try
            {
                // Uploading runs before clearing. An upload failure throws, so ClearMountPoint is
                // not reached and local edits stay on disk.
                Logger.Info("Starting OSS unmount process");
                
                // 上传所有修改过的文件和新文件到OSS
                UploadModifiedFiles();

                // 清理挂载点
                ClearMountPoint();
                
                Logger.Info("OSS unmount process completed successfully");
            }
            catch (Exception ex)
            {
                Logger.Error($"Unmount failed: {ex.Message}");
                throw new Exception("卸载失败: " + ex.Message);
            }
        }

        private bool IsInsideMountPoint(string fullPath)
        {
            // Both paths are normalised to absolute form without a trailing separator. The target
            // must equal the base, or start with base plus a separator, so "C:\m2" is not taken as
            // inside "C:\m". Matching ignores case.
            string basePath = Path.TrimEndingDirectorySeparator(Path.GetFullPath(string.IsNullOrEmpty(mountPoint) ? "." : mountPoint));
            string target = Path.TrimEndingDirectorySeparator(Path.GetFullPath(fullPath));
            return target.Equals(basePath, StringComparison.OrdinalIgnoreCase)
                || target.StartsWith(basePath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }

        private void ClearMountPoint()
        {
            Logger.Info($"Clearing mount point: {mountPoint}");
            
            // Only the contents are removed; the mount folder itself stays.
            if (Directory.Exists(mountPoint))
            {
                // 删除所有文件和目录
                var dir = new DirectoryInfo(mountPoint);
                
                foreach (var file in dir.GetFiles())
                {
                    try
                    {
                        // Each failed delete is logged and skipped so one locked file does not
                        // stop the rest.
                        file.Delete();
                        Logger.Info($"Deleted file: {file.FullName}");
                    }
                    catch (Exception ex)
                    {
                        Logger.Warning($"Failed to delete file {file.FullName}: {ex.Message}");
                    }
                }
                
                foreach (var subDir in dir.GetDirectories())
                {
                    try
                    {
                        // Recursive delete of the whole subtree in one call.
                        subDir.Delete(true);
                        Logger.Info($"Deleted directory: {subDir.FullName}");
                    }
                    catch (Exception ex)
                    {
                        Logger.Warning($"Failed to delete directory {subDir.FullName}: {ex.Message}");
                    }
                }
            }
        }

        private void UploadModifiedFiles()
        {
            Logger.Info("Uploading modified files to OSS");
            
            if (Directory.Exists(mountPoint))
            {
                var dir = new DirectoryInfo(mountPoint);
                // Top-level files are uploaded under ossPrefix as given. With an empty prefix,
                // keys match local relative paths.
                UploadDirectory(dir, ossPrefix);
            }
        }

        private void UploadDirectory(DirectoryInfo dir, string ossPath)
        {
            // 上传当前目录下的所有文件
            foreach (var file in dir.GetFiles())
            {
                // 跳过提示文件
                if (file.Name.Equals("oss_readme.txt", StringComparison.OrdinalIgnoreCase))
                    continue;
                
                // 构建OSS路径
                string objectName = Path.Combine(ossPath, file.Name).Replace(Path.DirectorySeparatorChar, '/');
                
                try
                {
                    // file.FullName is absolute, matching the GetFullPath keys stored by Mount.
                    if (fileCacheTimes.ContainsKey(file.FullName))
                    {
                        // 如果文件被修改过，则上传
                        if (file.LastWriteTime > fileCacheTimes[file.FullName])
                        {
                            // Strictly newer only: an edit within the same clock tick as the
                            // recorded time is not uploaded.
                            ossFileSystem.PutObject(objectName, file.FullName);
                            fileCacheTimes[file.FullName] = DateTime.Now;
                            Logger.Info($"Uploaded modified file: {file.FullName} as {objectName}");
                        }
                    }
                    else
                    {
                        // 新文件，首次上传
                        ossFileSystem.PutObject(objectName, file.FullName);
                        fileCacheTimes[file.FullName] = DateTime.Now;
                        Logger.Info($"Uploaded new file: {file.FullName} as {objectName}");
                    }
                }
                catch (Exception ex)
                {
                    // A failed upload is logged and stops Unmount before it clears the mount
                    // point, so the local copy of that file is kept.
                    Logger.Error($"Failed to upload file {file.FullName}: {ex.Message}");
                    throw;
                }
            }

            // 递归上传子目录
            foreach (var subDir in dir.GetDirectories())
            {
                // Path.Combine uses the local separator. The file-level Replace turns it into "/",
                // so "docs" + "sub" + "a.txt" becomes "docs/sub/a.txt".
                string subOssPath = Path.Combine(ossPath, subDir.Name);
                UploadDirectory(subDir, subOssPath);
            }
        }
    }
}
