/*
 * Reads up to three optional arguments and runs the update dialog with them as the main window of
 * the message loop.
 */
using System;
using System.Windows.Forms;

namespace skfp.update
{
    static class Program
    {
        /**
         * 应用程序的主入口点。
         * 参数（都可省略）：skfp.update.exe [智税集成调用程序名，""为无] [是否显示界面 1|0，默认1] [全票通启动参数]
         */
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            string zsjcCallProPath = args.Length > 0 ? args[0] : "";
            // showUI is false only when the second argument is "0" or "false" in any case; "yes"
            // or an absent argument both leave it true.
            bool showUI = args.Length < 2 || !(args[1] == "0" || args[1].Equals("false", StringComparison.OrdinalIgnoreCase));
            string qptPars = args.Length > 2 ? args[2] : "";
            Application.Run(new UpdateDlg(zsjcCallProPath, showUI, qptPars));
        }
    }
}
