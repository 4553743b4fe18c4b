/*
 * Walks the selector's folder list by calling the protected OnDoubleClick through reflection, then
 * confirms with the select button. The bucket holds a/b/c.txt and a/x.txt, so the test can go two
 * levels down and one back up.
 */
using System.Reflection;

namespace OSSDisk.Tests
{
    public class OSSDirectorySelectorTests : TempWorkingDirectory
    {
        [Fact]
        public void GoesTwoFoldersDownComesBackUpAndReturnsTheCurrentPrefix()
        {
            MakeBucket("bucket", "a/b/c.txt", "a/x.txt");
            var selector = new OSSDirectorySelector(new OSSFileSystem(Endpoint, "id", "secret", "bucket"));
            selector.Show();
            var list = (ListBox)selector.Controls["lstDirectories"];

            // A selected item plus a raised double click is what the selector reacts to.
            void DoubleClick(string entry)
            {
                list.SelectedItem = entry;
                typeof(Control).GetMethod("OnDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(list, new object[] { EventArgs.Empty });
            }

            DoubleClick("a/");
            DoubleClick("a/b/");
            // Folder entries are full keys, and the current path follows them.
            Assert.Equal("a/b/", selector.Controls["txtCurrentPath"].Text);
            Assert.Contains("c.txt", list.Items.Cast<string>());
            DoubleClick("..");
            // Back in a/, the list shows "..", the subfolder by full key and the file by its name
            // alone.
            Assert.Equal(new[] { "..", "a/b/", "x.txt" }, list.Items.Cast<string>());

            ((Button)selector.Controls["btnSelect"]).PerformClick();
            Assert.Equal(DialogResult.OK, selector.DialogResult);
            // The result is the current folder, not the highlighted item.
            Assert.Equal("a/", selector.SelectedPath);
        }
    }
}
