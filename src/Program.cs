/*
 * Entry point that runs console smoke tests when the first argument is "--test" and otherwise
 * starts the WinForms main window. The test routine writes one message at each log level and
 * prints selected values read from a fresh ConfigManager.
 */
namespace OSSDisk
{
    internal static class Program
    {
        /// <summary>
        /// WinForms dialogs and clipboard require a single-threaded apartment.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // 如果有命令行参数，执行功能测试
            if (args.Length > 0 && args[0] == "--test")
            {
                // Returns without initialising the GUI, so the tests run headless.
                FunctionalTests.RunBasicTests();
                return;
            }
            
            // 否则启动GUI应用程序
            ApplicationConfiguration.Initialize();
            Application.Run(new MainForm());
        }
    }
    
    /// <summary>
    /// 功能测试类（用于演示目的）
    /// </summary>
    public class FunctionalTests
    {
        /// <summary>
        /// Prints the configuration values only; nothing is asserted, so the method always
        /// completes unless a call throws.
        /// </summary>
        public static void RunBasicTests()
        {
            Console.WriteLine("开始运行基本测试...");
            
            // 测试日志功能
            Logger.Info("测试日志功能");
            Logger.Warning("测试警告日志");
            Logger.Error("测试错误日志");
            Console.WriteLine("日志功能测试完成");
            
            // 测试配置管理
            var config = new ConfigManager();
            Console.WriteLine($"默认Endpoint: {config.OSSConfig.DefaultEndpoint}");
            Console.WriteLine($"默认挂载点: {config.OSSConfig.DefaultMountPoint}");
            Console.WriteLine($"应用名称: {config.ApplicationConfig.Name}");
            Console.WriteLine($"应用版本: {config.ApplicationConfig.Version}");
            Console.WriteLine("配置管理测试完成");
            
            Console.WriteLine("基本测试完成");
        }
    }
}
