/*
 * Checks the mount/unmount round trip of OSSDriveMapper against a bucket folder. The first test
 * mounts docs/ into a relative folder, edits, adds and changes files, then expects only new and
 * locally changed files uploaded. The second removes the bucket so the upload fails, and expects
 * the error and the local file kept.
 */
namespace OSSDisk.Tests
{
    public class OSSDriveMapperTests : TempWorkingDirectory
    {
        [Fact]
        public void MountDownloadsThePrefixAndUnmountUploadsNewAndChangedFiles()
        {
            string bucket = MakeBucket("bucket", "docs/a.txt", "docs/sub/b.txt", "other.txt");
            Directory.CreateDirectory("mnt");
            // The stale file must be gone after Mount, as the next listing shows.
            File.WriteAllText("mnt/stale.txt", "left from before");
            // A relative mount point, as the default "Z:" is here.
            var mapper = new OSSDriveMapper(new OSSFileSystem(Endpoint, "id", "secret", "bucket"), "mnt", "docs/");

            mapper.Mount();
            // Subfolders keep their structure, and a readme naming the prefix is added.
            Assert.Equal(new[] { "a.txt", "oss_readme.txt", "sub/b.txt" }, FilesIn(Path.Combine(Dir, "mnt")));
            Assert.Equal("docs/sub/b.txt", File.ReadAllText("mnt/sub/b.txt"));
            Assert.Contains("当前挂载的OSS目录: docs/", File.ReadAllText("mnt/oss_readme.txt"));

            // Gives the following edits write times later than the mount's.
            Thread.Sleep(50);
            File.WriteAllText("mnt/a.txt", "edited");
            File.WriteAllText("mnt/sub/new.txt", "new");
            // The unchanged local copy must not be uploaded over a newer object.
            File.WriteAllText(Path.Combine(bucket, "docs/sub/b.txt"), "changed in the bucket");
            mapper.Unmount();

            // other.txt is untouched and the readme is not uploaded.
            Assert.Equal(new[] { "docs/a.txt", "docs/sub/b.txt", "docs/sub/new.txt", "other.txt" }, FilesIn(bucket));
            Assert.Equal("edited", File.ReadAllText(Path.Combine(bucket, "docs/a.txt")));
            Assert.Equal("new", File.ReadAllText(Path.Combine(bucket, "docs/sub/new.txt")));
            Assert.Equal("changed in the bucket", File.ReadAllText(Path.Combine(bucket, "docs/sub/b.txt")));
            Assert.Empty(Directory.GetFileSystemEntries("mnt"));
        }

        [Fact]
        public void FailedUploadStopsUnmountAndKeepsTheLocalFile()
        {
            string bucket = MakeBucket("bucket", "a.txt");
            // No prefix argument: the whole bucket is mounted.
            var mapper = new OSSDriveMapper(new OSSFileSystem(Endpoint, "id", "secret", "bucket"), "mnt");
            mapper.Mount();

            File.WriteAllText("mnt/new.txt", "new");
            Directory.Delete(bucket, true);
            // The failure surfaces as a plain Exception whose message starts with "卸载失败".
            Assert.StartsWith("卸载失败", Assert.Throws<Exception>(() => mapper.Unmount()).Message);
            Assert.Equal("new", File.ReadAllText("mnt/new.txt"));
        }
    }
}
