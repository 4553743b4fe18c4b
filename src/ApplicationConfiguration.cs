/*
 * Prepares WinForms before any window exists: visual styles on, and GDI+ compatible text rendering
 * off for all controls.
 */
namespace OSSDisk
{
    /// <summary>
    /// 应用程序初始化配置（net48 上没有自动生成的版本）
    /// </summary>
    internal static class ApplicationConfiguration
    {
        /// <summary>
        /// 启用视觉样式并设置默认文本渲染方式
        /// </summary>
        public static void Initialize()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
        }
    }
}
