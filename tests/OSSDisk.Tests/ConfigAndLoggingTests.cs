/*
 * Checks that ConfigManager writes appsettings.json with its defaults when the file is missing and
 * reads edits back from it. Also checks that the self-check prints the configuration and writes
 * one log line per level.
 */
using System.Text.RegularExpressions;

namespace OSSDisk.Tests
{
    public class ConfigAndLoggingTests : TempWorkingDirectory
    {
        [Fact]
        public void ConfigManagerWritesDefaultsWhenMissingAndReadsTheFileOtherwise()
        {
            // The temp working directory has no appsettings.json yet, so these values are the
            // defaults, and the file now exists.
            var config = new ConfigManager();
            Assert.Equal("oss-cn-hangzhou.aliyuncs.com", config.OSSConfig.DefaultEndpoint);
            Assert.Equal("Z:", config.OSSConfig.DefaultMountPoint);
            Assert.False(config.AutoMountConfig.Enabled);

            // Edits the mount point in the file's text; a new ConfigManager must then read
            // "/mnt/oss" from it.
            File.WriteAllText("appsettings.json", File.ReadAllText("appsettings.json").Replace("\"Z:\"", "\"/mnt/oss\""));
            Assert.Equal("/mnt/oss", new ConfigManager().OSSConfig.DefaultMountPoint);
        }

        [Fact]
        public void SelfCheckPrintsTheConfigAndLogsThreeLevels()
        {
            var output = new StringWriter();
            var console = Console.Out;
            // Console output is captured, and the finally block restores it even if the self-check
            // throws.
            Console.SetOut(output);
            try
            {
                FunctionalTests.RunBasicTests();
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Contains("默认Endpoint: oss-cn-hangzhou.aliyuncs.com", output.ToString());
            Assert.Contains("默认挂载点: Z:", output.ToString());
            Assert.Contains("应用名称: TelvoVex_OSSDISK", output.ToString());
            Assert.Contains("应用版本: 1.2.0", output.ToString());
            string[] log = File.ReadAllLines("ossdisk.log");
            // The log starts empty in each new temp folder, so exactly the self-check's three
            // lines are present.
            Assert.Equal(3, log.Length);
            // The pattern pins Logger's timestamp format and the order of the line's parts.
            Assert.Matches(new Regex(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d \[INFO\] 测试日志功能$"), log[0]);
            Assert.EndsWith("[WARNING] 测试警告日志", log[1]);
            Assert.EndsWith("[ERROR] 测试错误日志", log[2]);
        }
    }
}
