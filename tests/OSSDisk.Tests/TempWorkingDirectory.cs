// ConfigManager and Logger use the working directory, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OSSDisk.Tests
{
    /// <summary>
    /// Runs each test in a new temp folder as working directory, with the OSS stand-in's endpoint
    /// folder "oss" inside it.
    /// </summary>
    public abstract class TempWorkingDirectory : IDisposable
    {
        private readonly string previousDirectory = Environment.CurrentDirectory;
        protected readonly string Dir = Path.Combine(Path.GetTempPath(), "ossdisk-test-" + Guid.NewGuid().ToString("N"));
        protected string Endpoint => Path.Combine(Dir, "oss");

        protected TempWorkingDirectory()
        {
            Directory.CreateDirectory(Dir);
            Environment.CurrentDirectory = Dir;
        }

        /// <summary>
        /// Makes a bucket folder whose objects hold their own keys as content.
        /// </summary>
        protected string MakeBucket(string bucketName, params string[] keys)
        {
            string bucket = Path.Combine(Endpoint, bucketName);
            Directory.CreateDirectory(bucket);
            foreach (string key in keys)
            {
                string path = Path.Combine(bucket, key);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, key);
            }
            return bucket;
        }

        /// <summary>
        /// The files below a folder as sorted relative paths with "/".
        /// </summary>
        protected static string[] FilesIn(string folder)
        {
            return Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
                .Select(path => path.Substring(folder.Length + 1).Replace(Path.DirectorySeparatorChar, '/'))
                .OrderBy(path => path, StringComparer.Ordinal).ToArray();
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = previousDirectory;
            Directory.Delete(Dir, true);
        }
    }
}
