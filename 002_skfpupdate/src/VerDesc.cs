/*
 * Builds the post-update dialog in code. It holds a read-only box with the release notes from
 * UpdateDlg.VerDesc, red lines for failed tax codes or a failed low-level update, the version
 * line, and an OK button.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace skfp.update
{
    /**
     * 升级完成后的版本说明窗口：显示版本号和版本说明，底层升级失败时给出提示
     */
    public class VerDesc : Form
    {
        public VerDesc(bool dcUpdateOk, List<string> errorTaxCodes, string version)
        {
            this.Text = "版本说明";
            this.ClientSize = new Size(400, 300);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.TopMost = true;

            TextBox txtDesc = new TextBox();
            txtDesc.Multiline = true;
            txtDesc.ReadOnly = true;
            txtDesc.ScrollBars = ScrollBars.Vertical;
            txtDesc.Dock = DockStyle.Fill;
            // Mixed line endings are first reduced to "\n" and then all expanded to "\r\n", which
            // the multiline TextBox needs to break lines, without doubling existing pairs.
            txtDesc.Text = UpdateDlg.VerDesc.Replace("\r\n", "\n").Replace("\n", "\r\n");
            this.Controls.Add(txtDesc);

            // Top-docked controls added later dock first and sit higher, so the version line ends
            // up above the low-level failure line, which sits above the tax-code line; the fill
            // box takes what remains.
            if (errorTaxCodes != null && errorTaxCodes.Count > 0)
            {
                addTopLabel("以下税号升级失败：" + string.Join("，", errorTaxCodes), Color.Red);
            }
            if (!dcUpdateOk)
            {
                addTopLabel("底层升级失败，请重新升级！", Color.Red);
            }
            addTopLabel("升级完成，当前版本：" + version, SystemColors.ControlText);

            Button btnOK = new Button();
            btnOK.Text = "确定";
            btnOK.DialogResult = DialogResult.OK;
            btnOK.Dock = DockStyle.Bottom;
            this.Controls.Add(btnOK);
            this.AcceptButton = btnOK;
            this.ActiveControl = btnOK;
        }

        private void addTopLabel(string text, Color color)
        {
            Label label = new Label();
            label.Text = text;
            label.ForeColor = color;
            label.AutoSize = false;
            label.Height = 24;
            label.TextAlign = ContentAlignment.MiddleLeft;
            label.Dock = DockStyle.Top;
            this.Controls.Add(label);
        }
    }
}
