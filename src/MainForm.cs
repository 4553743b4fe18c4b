/*
 * Collects endpoint, keys and bucket, and connects by building an OSSFileSystem and listing the
 * bucket once; only a successful listing stores it in ossFileSystem. Mounting then builds an
 * OSSDriveMapper over a mount point and OSS prefix, keeps it in driveMapper and saves the
 * auto-mount settings. Unmount goes through that mapper. After each action UpdateButtons derives
 * the enabled buttons from which of the two fields are non-null. A saved auto-mount is shown on
 * Load and mounted as soon as a connect succeeds.
 */
namespace OSSDisk
{
    /// <summary>
    /// 主窗口：连接OSS存储桶，选择目录，挂载和卸载
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// Created in the constructor and first read in MainForm_Load, which fires when the form is
        /// first shown.
        /// </summary>
        private ConfigManager configManager;
        /// <summary>
        /// Set only once a connection has listed the bucket; null until then.
        /// </summary>
        private OSSFileSystem ossFileSystem;
        /// <summary>
        /// The mapper of the current mount; null while nothing is mounted.
        /// </summary>
        private OSSDriveMapper driveMapper;

        private System.ComponentModel.IContainer components = null;
        private TextBox txtEndpoint;
        private TextBox txtAccessKeyId;
        private TextBox txtAccessKeySecret;
        private TextBox txtBucketName;
        private TextBox txtMountPoint;
        private TextBox txtOSSPrefix;
        private CheckBox chkAutoMount;
        private Button btnConnect;
        private Button btnSelectDirectory;
        private Button btnMount;
        private Button btnUnmount;
        private Label lblStatus;
        private Label label1;
        private Label label2;
        private Label label3;
        private Label label4;
        private Label label5;
        private Label label6;

        /// <summary>
        /// 构造函数
        /// </summary>
        public MainForm()
        {
            InitializeComponent();
            configManager = new ConfigManager();
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            // Title comes from the config, e.g. "TelvoVex_OSSDISK v1.2.0".
            Text = $"{configManager.ApplicationConfig.Name} v{configManager.ApplicationConfig.Version}";
            txtEndpoint.Text = configManager.OSSConfig.DefaultEndpoint;
            txtMountPoint.Text = configManager.OSSConfig.DefaultMountPoint;
            // A saved auto-mount replaces the default mount point and fills the read-only prefix
            // box, whose only other source is the directory selector.
            if (configManager.AutoMountConfig.Enabled)
            {
                chkAutoMount.Checked = true;
                txtMountPoint.Text = configManager.AutoMountConfig.MountPath;
                txtOSSPrefix.Text = configManager.AutoMountConfig.OSSPrefix;
            }
            // Nothing is connected yet, so selecting, mounting and unmounting all start disabled.
            UpdateButtons();
        }

        /// <summary>
        /// 选择目录和挂载需要已连接，卸载需要已挂载
        /// </summary>
        private void UpdateButtons()
        {
            btnSelectDirectory.Enabled = ossFileSystem != null;
            // Mount stays off while a mapper exists, so a second mount can't replace driveMapper.
            btnMount.Enabled = ossFileSystem != null && driveMapper == null;
            btnUnmount.Enabled = driveMapper != null;
        }

        private void btnConnect_Click(object sender, EventArgs e)
        {
            // IsNullOrEmpty lets whitespace-only values through to the connection attempt.
            if (string.IsNullOrEmpty(txtEndpoint.Text) || string.IsNullOrEmpty(txtAccessKeyId.Text)
                || string.IsNullOrEmpty(txtAccessKeySecret.Text) || string.IsNullOrEmpty(txtBucketName.Text))
            {
                MessageBox.Show("请填写Endpoint、AccessKey ID、AccessKey Secret和存储桶名称", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            try
            {
                Logger.Info($"Connecting to bucket {txtBucketName.Text}");
                var fileSystem = new OSSFileSystem(txtEndpoint.Text, txtAccessKeyId.Text, txtAccessKeySecret.Text, txtBucketName.Text);
                // Lists the bucket once so that a wrong bucket or endpoint fails here.
                fileSystem.ListDirectories();
                // Assigned only after the probe succeeds; a failed connect leaves any earlier file
                // system in place.
                ossFileSystem = fileSystem;
                lblStatus.Text = $"状态：已连接到存储桶 {txtBucketName.Text}";
                Logger.Info($"Connected to bucket {txtBucketName.Text}");
            }
            catch (Exception ex)
            {
                Logger.Error($"Connect failed: {ex.Message}");
                MessageBox.Show("连接失败：" + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Returning skips both UpdateButtons and auto-mount.
                return;
            }
            UpdateButtons();

            // Auto-mount uses the saved values, not the text boxes, and is skipped when something
            // is already mounted.
            if (configManager.AutoMountConfig.Enabled && driveMapper == null)
            {
                MountDrive(configManager.AutoMountConfig.MountPath, configManager.AutoMountConfig.OSSPrefix);
            }
        }

        private void btnSelectDirectory_Click(object sender, EventArgs e)
        {
            // Modal dialog, disposed here; the prefix box changes only when the user confirms with
            // OK.
            using (var selector = new OSSDirectorySelector(ossFileSystem))
            {
                if (selector.ShowDialog(this) == DialogResult.OK)
                {
                    txtOSSPrefix.Text = selector.SelectedPath;
                }
            }
        }

        private void btnMount_Click(object sender, EventArgs e)
        {
            MountDrive(txtMountPoint.Text, txtOSSPrefix.Text);
        }

        /// <summary>
        /// 挂载并保存自动挂载配置
        /// </summary>
        private void MountDrive(string mountPoint, string ossPrefix)
        {
            if (string.IsNullOrEmpty(mountPoint))
            {
                MessageBox.Show("请填写挂载点", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            try
            {
                // driveMapper is set only after Mount returns, so a failed mount leaves nothing
                // recorded as mounted and the config unsaved.
                var mapper = new OSSDriveMapper(ossFileSystem, mountPoint, ossPrefix);
                mapper.Mount();
                driveMapper = mapper;
                // Enabled follows the checkbox, so mounting with it unchecked saves auto-mount as
                // off; the saved path and prefix are exactly what was mounted.
                configManager.AutoMountConfig = new AutoMountConfig
                {
                    Enabled = chkAutoMount.Checked,
                    MountPath = mountPoint,
                    OSSPrefix = ossPrefix
                };
                configManager.SaveConfig();
                lblStatus.Text = $"状态：已挂载到 {mountPoint}";
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            UpdateButtons();
        }

        private void btnUnmount_Click(object sender, EventArgs e)
        {
            try
            {
                // If Unmount throws, driveMapper stays set, so the Unmount button remains enabled
                // for a retry.
                driveMapper.Unmount();
                driveMapper = null;
                lblStatus.Text = "状态：已卸载";
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            UpdateButtons();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds all controls in code; the Name values set here are what the tests look up, and
        /// Load is hooked last.
        /// </summary>
        private void InitializeComponent()
        {
            txtEndpoint = new TextBox();
            txtAccessKeyId = new TextBox();
            txtAccessKeySecret = new TextBox();
            txtBucketName = new TextBox();
            txtMountPoint = new TextBox();
            txtOSSPrefix = new TextBox();
            chkAutoMount = new CheckBox();
            btnConnect = new Button();
            btnSelectDirectory = new Button();
            btnMount = new Button();
            btnUnmount = new Button();
            lblStatus = new Label();
            label1 = new Label();
            label2 = new Label();
            label3 = new Label();
            label4 = new Label();
            label5 = new Label();
            label6 = new Label();
            SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(12, 15);
            label1.Name = "label1";
            label1.Text = "Endpoint：";
            // 
            // txtEndpoint
            // 
            txtEndpoint.Location = new Point(130, 12);
            txtEndpoint.Name = "txtEndpoint";
            txtEndpoint.Size = new Size(342, 23);
            txtEndpoint.TabIndex = 0;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new Point(12, 45);
            label2.Name = "label2";
            label2.Text = "AccessKey ID：";
            // 
            // txtAccessKeyId
            // 
            txtAccessKeyId.Location = new Point(130, 42);
            txtAccessKeyId.Name = "txtAccessKeyId";
            txtAccessKeyId.Size = new Size(342, 23);
            txtAccessKeyId.TabIndex = 1;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new Point(12, 75);
            label3.Name = "label3";
            label3.Text = "AccessKey Secret：";
            // 
            // txtAccessKeySecret
            // 
            txtAccessKeySecret.Location = new Point(130, 72);
            txtAccessKeySecret.Name = "txtAccessKeySecret";
            txtAccessKeySecret.PasswordChar = '*';
            txtAccessKeySecret.Size = new Size(342, 23);
            txtAccessKeySecret.TabIndex = 2;
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new Point(12, 105);
            label4.Name = "label4";
            label4.Text = "存储桶名称：";
            // 
            // txtBucketName
            // 
            txtBucketName.Location = new Point(130, 102);
            txtBucketName.Name = "txtBucketName";
            txtBucketName.Size = new Size(256, 23);
            txtBucketName.TabIndex = 3;
            // 
            // btnConnect
            // 
            btnConnect.Location = new Point(397, 99);
            btnConnect.Name = "btnConnect";
            btnConnect.Size = new Size(75, 30);
            btnConnect.TabIndex = 4;
            btnConnect.Text = "连接";
            btnConnect.UseVisualStyleBackColor = true;
            btnConnect.Click += btnConnect_Click;
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Location = new Point(12, 145);
            label5.Name = "label5";
            label5.Text = "挂载点：";
            // 
            // txtMountPoint
            // 
            txtMountPoint.Location = new Point(130, 142);
            txtMountPoint.Name = "txtMountPoint";
            txtMountPoint.Size = new Size(342, 23);
            txtMountPoint.TabIndex = 5;
            // 
            // label6
            // 
            label6.AutoSize = true;
            label6.Location = new Point(12, 175);
            label6.Name = "label6";
            label6.Text = "OSS目录：";
            // 
            // txtOSSPrefix
            // 
            txtOSSPrefix.Location = new Point(130, 172);
            txtOSSPrefix.Name = "txtOSSPrefix";
            txtOSSPrefix.ReadOnly = true;
            txtOSSPrefix.Size = new Size(256, 23);
            txtOSSPrefix.TabIndex = 6;
            // 
            // btnSelectDirectory
            // 
            btnSelectDirectory.Location = new Point(397, 169);
            btnSelectDirectory.Name = "btnSelectDirectory";
            btnSelectDirectory.Size = new Size(75, 30);
            btnSelectDirectory.TabIndex = 7;
            btnSelectDirectory.Text = "选择目录";
            btnSelectDirectory.UseVisualStyleBackColor = true;
            btnSelectDirectory.Click += btnSelectDirectory_Click;
            // 
            // chkAutoMount
            // 
            chkAutoMount.AutoSize = true;
            chkAutoMount.Location = new Point(130, 212);
            chkAutoMount.Name = "chkAutoMount";
            chkAutoMount.TabIndex = 8;
            chkAutoMount.Text = "自动挂载";
            chkAutoMount.UseVisualStyleBackColor = true;
            // 
            // btnMount
            // 
            btnMount.Location = new Point(316, 207);
            btnMount.Name = "btnMount";
            btnMount.Size = new Size(75, 30);
            btnMount.TabIndex = 9;
            btnMount.Text = "挂载";
            btnMount.UseVisualStyleBackColor = true;
            btnMount.Click += btnMount_Click;
            // 
            // btnUnmount
            // 
            btnUnmount.Location = new Point(397, 207);
            btnUnmount.Name = "btnUnmount";
            btnUnmount.Size = new Size(75, 30);
            btnUnmount.TabIndex = 10;
            btnUnmount.Text = "卸载";
            btnUnmount.UseVisualStyleBackColor = true;
            btnUnmount.Click += btnUnmount_Click;
            // 
            // lblStatus
            // 
            lblStatus.AutoSize = true;
            lblStatus.Location = new Point(12, 250);
            lblStatus.Name = "lblStatus";
            lblStatus.TabIndex = 11;
            lblStatus.Text = "状态：未连接";
            // 
            // MainForm
            // 
            AutoScaleDimensions = new SizeF(7F, 17F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(484, 280);
            Controls.Add(lblStatus);
            Controls.Add(btnUnmount);
            Controls.Add(btnMount);
            Controls.Add(chkAutoMount);
            Controls.Add(btnSelectDirectory);
            Controls.Add(txtOSSPrefix);
            Controls.Add(label6);
            Controls.Add(txtMountPoint);
            Controls.Add(label5);
            Controls.Add(btnConnect);
            Controls.Add(txtBucketName);
            Controls.Add(label4);
            Controls.Add(txtAccessKeySecret);
            Controls.Add(label3);
            Controls.Add(txtAccessKeyId);
            Controls.Add(label2);
            Controls.Add(txtEndpoint);
            Controls.Add(label1);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            Name = "MainForm";
            StartPosition = FormStartPosition.CenterScreen;
            Load += MainForm_Load;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
