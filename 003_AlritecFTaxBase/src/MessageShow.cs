/*
 * Keeps at most one modeless wait window in the static _waitForm and passes prompts to
 * MessageBoxSys.Show. MsgWait with text opens the window, and MsgWait with no argument closes it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Alritec.FTaxBase
{
    /// <summary>
    /// 等待提示框与提示对话框
    /// </summary>
    public static class MessageShow
    {
        private static Form _waitForm;

        /// <summary>
        /// 显示等待提示
        /// </summary>
        public static void MsgWait(string text)
        {
            // Any earlier wait window is closed first, so only one is ever open.
            MsgWait();
            _waitForm = new Form();
            _waitForm.FormBorderStyle = FormBorderStyle.FixedDialog;
            _waitForm.StartPosition = FormStartPosition.CenterScreen;
            _waitForm.ControlBox = false;
            _waitForm.ShowInTaskbar = false;
            _waitForm.Size = new Size(360, 100);
            Label label = new Label();
            label.Dock = DockStyle.Fill;
            label.TextAlign = ContentAlignment.MiddleCenter;
            label.Text = text;
            _waitForm.Controls.Add(label);
            _waitForm.Show();
            // Show returns at once; DoEvents lets the window paint before the caller starts its
            // blocking work.
            Application.DoEvents();
        }

        /// <summary>
        /// 关闭等待提示
        /// </summary>
        public static void MsgWait()
        {
            if (_waitForm != null)
            {
                _waitForm.Close();
                _waitForm.Dispose();
                _waitForm = null;
            }
        }

        public static DialogResult PromptDlg(string text)
        {
            return MessageBoxSys.Show(text);
        }
    }
}
