namespace OSSDisk.Tests
{
    public class OSSFileSystemTests : TempWorkingDirectory
    {
        [Fact]
        public void ListsFoldersAndFilesAndPutsGetsAndDeletesObjects()
        {
            MakeBucket("bucket", "docs/a.txt", "docs/sub/b.txt", "root.txt");
            var fs = new OSSFileSystem(Endpoint, "id", "secret", "bucket");

            // The full listing includes folder keys ending in "/", in ordinal key order.
            Assert.Equal(new[] { "docs/", "docs/a.txt", "docs/sub/", "docs/sub/b.txt", "root.txt" }, fs.ListObjects());
            // The top level gives folders as common prefixes and root files by key.
            Assert.Equal(new[] { "docs/", "root.txt" }, fs.ListDirectories());
            // Inside a prefix, folders come first as full keys and files follow with the prefix
            // stripped.
            Assert.Equal(new[] { "docs/sub/", "a.txt" }, fs.ListDirectoryContents("docs/"));

            File.WriteAllText("upload.txt", "uploaded");
            fs.PutObject("new/n.txt", "upload.txt");
            Assert.True(fs.DoesObjectExist("new/n.txt"));
            // "uploaded" is 8 bytes.
            Assert.Equal(8, fs.GetObjectMetadata("new/n.txt").ContentLength);
            // The longer existing file shows that GetObject replaces the content rather than
            // writing over its start.
            File.WriteAllText("download.txt", "an older and longer local file");
            fs.GetObject("new/n.txt", "download.txt");
            Assert.Equal("uploaded", File.ReadAllText("download.txt"));

            fs.DeleteObject("new/n.txt");
            Assert.False(fs.DoesObjectExist("new/n.txt"));
            // A missing key comes back as an Exception whose message starts with "OSS异常".
            Assert.StartsWith("OSS异常", Assert.Throws<Exception>(() => fs.GetObjectMetadata("new/n.txt")).Message);
        }

        [Fact]
        public void ListingsFollowEveryPage()
        {
            // 150 entries per level need two pages each.
            var names = Enumerable.Range(0, 150).Select(i => $"f{i:D3}.txt").ToArray();
            MakeBucket("bucket", names.Concat(names.Select(name => "docs/" + name)).ToArray());
            var fs = new OSSFileSystem(Endpoint, "id", "secret", "bucket");

            // 301 = 150 root files + 150 files in docs/ + the "docs/" folder key.
            Assert.Equal(301, fs.ListObjects().Count);
            // "docs/" comes first because 'd' sorts before 'f' ordinally.
            Assert.Equal(new[] { "docs/" }.Concat(names), fs.ListDirectories());
            Assert.Equal(names, fs.ListDirectoryContents("docs/"));
        }

        [Fact]
        public void MissingBucketGivesAnOssError()
        {
            // The endpoint exists but has no "nobucket" folder.
            Directory.CreateDirectory(Endpoint);
            var fs = new OSSFileSystem(Endpoint, "id", "secret", "nobucket");
            Assert.StartsWith("OSS异常", Assert.Throws<Exception>(() => fs.ListDirectories()).Message);
        }
    }
}
