/*
 * Reads application settings from appsettings.json when a ConfigManager is constructed and keeps
 * them in one in-memory AppConfig. If the file is missing, built-in defaults are used and written
 * out. If reading or parsing throws, the same defaults are used without saving. The properties
 * expose the OSS, application and auto-mount sections of that shared object. Changes reach disk
 * only when SaveConfig is called.
 */
using System;
using System.IO;
using System.Text.Json;

namespace OSSDisk
{
    /// <summary>
    /// 配置管理器
    /// </summary>
    public class ConfigManager
    {
        /// <summary>
        /// A relative name, so the file is looked up in and written to the process's current
        /// working directory.
        /// </summary>
        private static readonly string ConfigFileName = "appsettings.json";
        /// <summary>
        /// The single object that every property reads from and writes to; it is assigned by
        /// LoadConfig on each of its paths.
        /// </summary>
        private AppConfig config;

        public ConfigManager()
        {
            // Loading happens here, so each new instance rereads the file.
            LoadConfig();
        }

        /// <summary>
        /// 加载配置文件
        /// </summary>
        private void LoadConfig()
        {
            // Any read or deserialize failure jumps to the catch, which installs defaults but does
            // not save, so an unreadable file is left as it is.
            try
            {
                if (File.Exists(ConfigFileName))
                {
                    string json = File.ReadAllText(ConfigFileName);
                    // System.Text.Json matches property names case-sensitively by default, so the
                    // keys must match exactly, such as "OSS" and "AutoMount".
                    config = JsonSerializer.Deserialize<AppConfig>(json);
                }
                else
                {
                    // 创建默认配置
                    config = new AppConfig
                    {
                        OSS = new OSSConfig
                        {
                            DefaultEndpoint = "oss-cn-hangzhou.aliyuncs.com",
                            DefaultMountPoint = "Z:"
                        },
                        Application = new ApplicationConfig
                        {
                            Name = "TelvoVex_OSSDISK",
                            Version = "1.2.0"
                        },
                        AutoMount = new AutoMountConfig
                        {
                            Enabled = false,
                            MountPath = "",
                            OSSPrefix = ""
                        }
                    };
                    // Writes the new defaults so the next start finds a file; SaveConfig swallows
                    // any write error, so loading still completes.
                    SaveConfig(); // 保存默认配置
                }
            }
            catch (Exception)
            {
                // 配置加载失败，使用默认配置
                config = new AppConfig
                {
                    OSS = new OSSConfig
                    {
                        DefaultEndpoint = "oss-cn-hangzhou.aliyuncs.com",
                        DefaultMountPoint = "Z:"
                    },
                    Application = new ApplicationConfig
                    {
                        Name = "TelvoVex_OSSDISK",
                        Version = "1.2.0"
                    },
                    AutoMount = new AutoMountConfig
                    {
                        Enabled = false,
                        MountPath = "",
                        OSSPrefix = ""
                    }
                };
            }
        }

        /// <summary>
        /// 保存配置到文件
        /// </summary>
        public void SaveConfig()
        {
            try
            {
                // Indented output keeps the file readable for hand editing.
                var options = new JsonSerializerOptions
                {
                    WriteIndented = true
                };
                string json = JsonSerializer.Serialize(config, options);
                // Replaces the whole file; exceptions are swallowed, so callers get no signal that
                // the save failed.
                File.WriteAllText(ConfigFileName, json);
            }
            catch (Exception)
            {
                // 保存配置失败，不抛出异常
            }
        }

        /// <summary>
        /// 获取OSS配置
        /// </summary>
        public OSSConfig OSSConfig => config.OSS;

        /// <summary>
        /// 获取应用配置
        /// </summary>
        public ApplicationConfig ApplicationConfig => config.Application;

        /// <summary>
        /// 获取自动挂载配置
        /// </summary>
        public AutoMountConfig AutoMountConfig
        {
            get => config.AutoMount;
            // Replaces the section only in memory; call SaveConfig to persist it.
            set => config.AutoMount = value;
        }
    }

    /// <summary>
    /// 应用程序配置
    /// </summary>
    public class AppConfig
    {
        /// <summary>
        /// These property names are the top-level JSON keys in the file.
        /// </summary>
        public OSSConfig OSS { get; set; }
        public ApplicationConfig Application { get; set; }
        public AutoMountConfig AutoMount { get; set; }
    }

    /// <summary>
    /// OSS配置
    /// </summary>
    public class OSSConfig
    {
        public string DefaultEndpoint { get; set; }
        public string DefaultMountPoint { get; set; }
    }

    /// <summary>
    /// 应用配置
    /// </summary>
    public class ApplicationConfig
    {
        public string Name { get; set; }
        public string Version { get; set; }
    }

    /// <summary>
    /// 自动挂载配置
    /// </summary>
    public class AutoMountConfig
    {
        public bool Enabled { get; set; }
        public string MountPath { get; set; }
        public string OSSPrefix { get; set; }
    }
}
