/*
 * Lays out a message dialog in code from a MsgBoxInfo: an optional 32-pixel system icon, a label
 * that wraps at 400 pixels, and a centred row of buttons whose DialogResult becomes the ShowDialog
 * result. Sizes are computed from the label's preferred size, so the text must be set before the
 * layout arithmetic runs.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Alritec.FTaxBase
{
    /// <summary>
    /// 本产品的消息框：显示MsgBoxInfo的文字、标题、图标与按钮，ShowDialog返回所按的按钮
    /// </summary>
    public class MessageBoxST : Form
    {
        /// <summary>
        /// Fixed button size and the margin around the icon, text and buttons, in pixels; buttons
        /// are separated by 6 pixels.
        /// </summary>
        private const int ButtonWidth = 75, ButtonHeight = 25, Gap = 16;

        private PictureBox picIcon;
        private Label lblText;

        public MessageBoxST(MsgBoxInfo info)
        {
            this.Text = info.Caption ?? "";
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;

            Icon icon = GetIcon(info.MessageBoxIcon);
            this.picIcon = new PictureBox();
            this.picIcon.Name = "picIcon";
            this.picIcon.Location = new Point(Gap, Gap);
            this.picIcon.Size = new Size(32, 32);
            this.picIcon.Image = icon == null ? null : icon.ToBitmap();
            this.picIcon.Visible = icon != null;
            this.Controls.Add(this.picIcon);

            this.lblText = new Label();
            this.lblText.Name = "lblText";
            this.lblText.AutoSize = true;
            // Height 0 leaves the height unbounded, so long text wraps at 400 pixels and grows
            // downward.
            this.lblText.MaximumSize = new Size(400, 0);
            this.lblText.Text = info.Text ?? "";
            // With an icon the text starts 12 pixels to its right: 16 + 32 + 12 = 60.
            this.lblText.Location = new Point(icon == null ? Gap : Gap + 32 + 12, Gap);
            this.Controls.Add(this.lblText);

            DialogResult[] results = GetResults(info.MessageBoxButton);
            Size textSize = this.lblText.PreferredSize;
            // Total width of the button row; for three buttons it is 3 * (75 + 6) - 6 = 237.
            int buttonsWidth = results.Length * (ButtonWidth + 6) - 6;
            // Client width is the largest of text plus margins, buttons plus margins, or 200;
            // AbortRetryIgnore with short text gives 237 + 32 = 269.
            int width = Math.Max(Math.Max(this.lblText.Left + textSize.Width + Gap, buttonsWidth + 2 * Gap), 200);
            // Buttons start below the taller of text or icon; text shorter than the icon gives 16
            // + 32 + 16 = 64.
            int top = Gap + Math.Max(textSize.Height, icon == null ? 0 : 32) + Gap;
            this.ClientSize = new Size(width, top + ButtonHeight + 12);

            // Centres the row; in the example above, (269 - 237) / 2 = 16.
            int left = (width - buttonsWidth) / 2;
            foreach (DialogResult result in results)
            {
                Button button = new Button();
                button.Name = "bt" + result;
                button.Text = GetButtonText(result);
                button.DialogResult = result;
                button.SetBounds(left, top, ButtonWidth, ButtonHeight);
                left += ButtonWidth + 6;
                this.Controls.Add(button);
                // The first button (OK, Yes or Abort) answers Enter.
                if (this.AcceptButton == null)
                {
                    this.AcceptButton = button;
                }
                // Esc and the close box give Cancel, or the only button; without either the box has no close box.
                if (result == DialogResult.Cancel || results.Length == 1)
                {
                    this.CancelButton = button;
                }
            }
            // Set after the loop because CancelButton is only known once all buttons exist; with
            // YesNo the user must pick Yes or No.
            this.ControlBox = this.CancelButton != null;
        }

        /// <summary>
        /// Error and Stop share Hand's value, Warning shares Exclamation's and Information shares
        /// Asterisk's, so they map here too; None gives null and hides the picture box.
        /// </summary>
        private static Icon GetIcon(MessageBoxIcon icon)
        {
            switch (icon)
            {
                case MessageBoxIcon.Hand:
                    return SystemIcons.Hand;
                case MessageBoxIcon.Question:
                    return SystemIcons.Question;
                case MessageBoxIcon.Exclamation:
                    return SystemIcons.Exclamation;
                case MessageBoxIcon.Asterisk:
                    return SystemIcons.Asterisk;
                default:
                    return null;
            }
        }

        /// <summary>
        /// MessageBoxButtons.OK and any other value fall through to a single OK button.
        /// </summary>
        private static DialogResult[] GetResults(MessageBoxButtons buttons)
        {
            switch (buttons)
            {
                case MessageBoxButtons.OKCancel:
                    return new DialogResult[] { DialogResult.OK, DialogResult.Cancel };
                case MessageBoxButtons.AbortRetryIgnore:
                    return new DialogResult[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore };
                case MessageBoxButtons.YesNoCancel:
                    return new DialogResult[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel };
                case MessageBoxButtons.YesNo:
                    return new DialogResult[] { DialogResult.Yes, DialogResult.No };
                case MessageBoxButtons.RetryCancel:
                    return new DialogResult[] { DialogResult.Retry, DialogResult.Cancel };
                default:
                    return new DialogResult[] { DialogResult.OK };
            }
        }

        /// <summary>
        /// OK and any other result are labelled 确定.
        /// </summary>
        private static string GetButtonText(DialogResult result)
        {
            switch (result)
            {
                case DialogResult.Cancel:
                    return "取消";
                case DialogResult.Abort:
                    return "中止";
                case DialogResult.Retry:
                    return "重试";
                case DialogResult.Ignore:
                    return "忽略";
                case DialogResult.Yes:
                    return "是";
                case DialogResult.No:
                    return "否";
                default:
                    return "确定";
            }
        }
    }
}
