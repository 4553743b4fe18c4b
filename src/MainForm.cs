namespace OSSDisk
{
    /// <summary>
    /// 主窗口
    /// </summary>
    public class MainForm : Form
    {
    }
}
