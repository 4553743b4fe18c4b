/*
 * Lets the user browse an OSS bucket one folder level at a time and returns the chosen object key
 * or folder prefix through SelectedPath. currentPath holds the level being shown: "" is the bucket
 * root, and any other value is a full prefix ending in "/". The form's Load event triggers the
 * first listing. Each double-click on a folder changes currentPath and lists again. Picking a file
 * or pressing Select stores the result, sets DialogResult to OK and closes the form.
 */
namespace OSSDisk
{
    /// <summary>
    /// OSS目录选择器类，用于选择OSS中的挂载目录
    /// </summary>
    public class OSSDirectorySelector : Form
    {
        private OSSFileSystem ossFileSystem;
        /// <summary>
        /// Stays "" unless a file is double-clicked or Select is pressed, so a cancelled dialog
        /// yields "".
        /// </summary>
        private string selectedPath;
        /// <summary>
        /// Root is "", not "/", because ListDirectories and ListDirectoryContents are chosen by
        /// that emptiness.
        /// </summary>
        private string currentPath;
        /// <summary>
        /// Raw listing from the last load; the list box shows a filtered copy.
        /// </summary>
        private List<string> currentContents;
        
        private System.ComponentModel.IContainer components = null;
        private ListBox lstDirectories;
        private TextBox txtCurrentPath;
        private Label lblStatus;
        private Button btnSelect;
        private Button btnCancel;
        private Label label1;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="ossFileSystem">OSS文件系统实例</param>
        public OSSDirectorySelector(OSSFileSystem ossFileSystem)
        {
            InitializeComponent();
            this.ossFileSystem = ossFileSystem;
            currentPath = "";
            selectedPath = "";
        }

        /// <summary>
        /// 获取选择结果
        /// </summary>
        public string SelectedPath => selectedPath;

        private void OSSDirectorySelector_Load(object sender, EventArgs e)
        {
            // The first listing waits for Load so that the controls built in InitializeComponent
            // exist.
            LoadDirectoryContents();
        }

        private void LoadDirectoryContents()
        {
            try
            {
                // Shows "/" for the root so the path box is never blank.
                txtCurrentPath.Text = string.IsNullOrEmpty(currentPath) ? "/" : currentPath;
                
                // The root uses the delimiter-only listing. Deeper levels list under the prefix,
                // where files come back relative to currentPath.
                if (string.IsNullOrEmpty(currentPath))
                {
                    currentContents = ossFileSystem.ListDirectories();
                }
                else
                {
                    currentContents = ossFileSystem.ListDirectoryContents(currentPath);
                }

                lstDirectories.Items.Clear();
                if (!string.IsNullOrEmpty(currentPath))
                {
                    // ".." is a synthetic entry, added only below the root.
                    lstDirectories.Items.Add("..");
                }
                
                foreach (var item in currentContents)
                {
                    // Keeps folder prefixes (trailing "/") and bare file names, and drops any
                    // entry still holding an inner "/".
                    if (item.EndsWith("/") || !item.Contains("/"))
                    {
                        lstDirectories.Items.Add(item);
                    }
                }
                
                // The count includes the ".." entry when it is shown.
                lblStatus.Text = $"找到 {lstDirectories.Items.Count} 个项目";
            }
            catch (Exception ex)
            {
                // A listing error is only reported here, not rethrown.
                MessageBox.Show("加载目录内容失败：" + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void lstDirectories_DoubleClick(object sender, EventArgs e)
        {
            if (lstDirectories.SelectedItem != null)
            {
                string selected = lstDirectories.SelectedItem.ToString();
                
                if (selected == "..")
                {
                    NavigateToParentDirectory();
                }
                else if (selected.EndsWith("/"))
                {
                    NavigateToSubDirectory(selected);
                }
                else
                {
                    if (string.IsNullOrEmpty(currentPath))
                    {
                        selectedPath = selected;
                    }
                    else
                    {
                        // File entries below the root are relative, so they are joined to the
                        // prefix: "a/b/" plus "x.txt" gives "a/b/x.txt".
                        selectedPath = currentPath + selected;
                    }
                    DialogResult = DialogResult.OK;
                    Close();
                }
            }
        }

        private void NavigateToParentDirectory()
        {
            if (!string.IsNullOrEmpty(currentPath))
            {
                // For "a/b/", TrimEnd gives "a/b" with the last slash at index 1, so the result is
                // "a/". For "a/" the index is -1, which returns to the root "".
                int lastSlash = currentPath.TrimEnd('/').LastIndexOf('/');
                if (lastSlash >= 0)
                {
                    currentPath = currentPath.Substring(0, lastSlash + 1);
                }
                else
                {
                    currentPath = "";
                }
                LoadDirectoryContents();
            }
        }

        /// <summary>
        /// Folder entries, from ListDirectories and ListDirectoryContents alike, are full common
        /// prefixes, so the entry itself becomes currentPath.
        /// </summary>
        private void NavigateToSubDirectory(string directoryName)
        {
            currentPath = directoryName;
            LoadDirectoryContents();
        }

        private void btnSelect_Click(object sender, EventArgs e)
        {
            // At the root this returns "", which the caller receives as the whole bucket.
            selectedPath = currentPath;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            lstDirectories = new ListBox();
            txtCurrentPath = new TextBox();
            lblStatus = new Label();
            btnSelect = new Button();
            btnCancel = new Button();
            label1 = new Label();
            SuspendLayout();
            // 
            // lstDirectories
            // 
            lstDirectories.FormattingEnabled = true;
            lstDirectories.ItemHeight = 17;
            lstDirectories.Location = new Point(12, 40);
            lstDirectories.Name = "lstDirectories";
            lstDirectories.Size = new Size(460, 293);
            lstDirectories.TabIndex = 0;
            lstDirectories.DoubleClick += lstDirectories_DoubleClick;
            // 
            // txtCurrentPath
            // 
            txtCurrentPath.Location = new Point(12, 12);
            txtCurrentPath.Name = "txtCurrentPath";
            txtCurrentPath.ReadOnly = true;
            txtCurrentPath.Size = new Size(460, 23);
            txtCurrentPath.TabIndex = 1;
            // 
            // lblStatus
            // 
            lblStatus.AutoSize = true;
            lblStatus.Location = new Point(12, 345);
            lblStatus.Name = "lblStatus";
            lblStatus.Size = new Size(56, 17);
            lblStatus.TabIndex = 2;
            lblStatus.Text = "状态：";
            // 
            // btnSelect
            // 
            btnSelect.Location = new Point(316, 345);
            btnSelect.Name = "btnSelect";
            btnSelect.Size = new Size(75, 23);
            btnSelect.TabIndex = 3;
            btnSelect.Text = "选择";
            btnSelect.UseVisualStyleBackColor = true;
            btnSelect.Click += btnSelect_Click;
            // 
            // btnCancel
            // 
            btnCancel.Location = new Point(397, 345);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(75, 23);
            btnCancel.TabIndex = 4;
            btnCancel.Text = "取消";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += btnCancel_Click;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(12, 375);
            label1.Name = "label1";
            label1.Size = new Size(239, 17);
            label1.TabIndex = 5;
            label1.Text = "双击目录进入，双击文件选择，选择按钮选择当前目录";
            // 
            // OSSDirectorySelector
            // 
            AutoScaleDimensions = new SizeF(7F, 17F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(484, 400);
            Controls.Add(label1);
            Controls.Add(btnCancel);
            Controls.Add(btnSelect);
            Controls.Add(lblStatus);
            Controls.Add(txtCurrentPath);
            Controls.Add(lstDirectories);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "OSSDirectorySelector";
            StartPosition = FormStartPosition.CenterParent;
            Text = "选择OSS目录";
            Load += OSSDirectorySelector_Load;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
