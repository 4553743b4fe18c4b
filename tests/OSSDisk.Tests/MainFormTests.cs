/*
 * Drives MainForm through its named controls against a bucket folder under Endpoint, with Connect
 * filling the fields and clicking the connect button. One test mounts docs/ by hand, edits a file
 * and unmounts, then reads the saved auto-mount back. The other saves auto-mount first and expects
 * connecting alone to mount.
 */
namespace OSSDisk.Tests
{
    public class MainFormTests : TempWorkingDirectory
    {
        /// <summary>
        /// Searches child controls recursively; Single throws if the name is missing or appears
        /// twice.
        /// </summary>
        private static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        private void Connect(Form form, string bucketName)
        {
            Find<TextBox>(form, "txtEndpoint").Text = Endpoint;
            // Any non-empty keys pass the form's check.
            Find<TextBox>(form, "txtAccessKeyId").Text = "id";
            Find<TextBox>(form, "txtAccessKeySecret").Text = "secret";
            Find<TextBox>(form, "txtBucketName").Text = bucketName;
            Find<Button>(form, "btnConnect").PerformClick();
        }

        [Fact]
        public void ConnectMountAndUnmountThroughTheWindowSavesAutoMount()
        {
            string bucket = MakeBucket("bucket", "docs/a.txt", "other.txt");
            string mount = Path.Combine(Dir, "mnt");
            using (var form = new MainForm())
            {
                // Show raises Load, which fills the title and defaults asserted next.
                form.Show();
                Assert.Equal("TelvoVex_OSSDISK v1.2.0", form.Text);
                Assert.Equal("oss-cn-hangzhou.aliyuncs.com", Find<TextBox>(form, "txtEndpoint").Text);
                Assert.Equal("Z:", Find<TextBox>(form, "txtMountPoint").Text);

                Connect(form, "bucket");
                Find<TextBox>(form, "txtMountPoint").Text = mount;
                Find<TextBox>(form, "txtOSSPrefix").Text = "docs/";
                Find<CheckBox>(form, "chkAutoMount").Checked = true;
                Find<Button>(form, "btnMount").PerformClick();
                // Only objects under docs/ plus the readme appear; other.txt is not downloaded.
                Assert.Equal(new[] { "a.txt", "oss_readme.txt" }, FilesIn(mount));

                // Gives the edit a write time later than the mount's.
                Thread.Sleep(50);
                File.WriteAllText(Path.Combine(mount, "a.txt"), "edited");
                Find<Button>(form, "btnUnmount").PerformClick();
                Assert.Equal("edited", File.ReadAllText(Path.Combine(bucket, "docs/a.txt")));
                // Unmount uploads the edit and leaves the mount folder empty.
                Assert.Empty(Directory.GetFileSystemEntries(mount));
            }

            // A new ConfigManager re-reads the file saved by MountDrive; Enabled is true because
            // the box was checked.
            var autoMount = new ConfigManager().AutoMountConfig;
            Assert.True(autoMount.Enabled);
            Assert.Equal(mount, autoMount.MountPath);
            Assert.Equal("docs/", autoMount.OSSPrefix);
        }

        [Fact]
        public void SavedAutoMountIsShownAtStartAndMountedOnConnect()
        {
            MakeBucket("bucket", "docs/a.txt", "other.txt");
            string mount = Path.Combine(Dir, "mnt");
            // Saved before the form exists, so Load sees it.
            var config = new ConfigManager();
            config.AutoMountConfig = new AutoMountConfig { Enabled = true, MountPath = mount, OSSPrefix = "docs/" };
            config.SaveConfig();

            using (var form = new MainForm())
            {
                form.Show();
                Assert.True(Find<CheckBox>(form, "chkAutoMount").Checked);
                Assert.Equal(mount, Find<TextBox>(form, "txtMountPoint").Text);
                Assert.Equal("docs/", Find<TextBox>(form, "txtOSSPrefix").Text);

                Connect(form, "bucket");
                // No mount click: the successful connect mounts from the saved settings.
                Assert.Equal(new[] { "a.txt", "oss_readme.txt" }, FilesIn(mount));
            }
        }
    }
}
