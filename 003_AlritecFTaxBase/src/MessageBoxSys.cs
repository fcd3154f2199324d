/*
 * Offers Show overloads with the same parameter shapes as MessageBox.Show, each returning the
 * DialogResult that the MessageBoxST form closes with.
 */
using System.Windows.Forms;

namespace Alritec.FTaxBase
{
    /// <summary>
    /// Every overload builds an MsgBoxInfo and shows MessageBoxST modally, blocking until it
    /// closes, then disposes it. Fields an overload does not set keep MsgBoxInfo's defaults.
    /// </summary>
    public  static class MessageBoxSys
    {
        /// <summary>
        /// Sets text only, so caption, buttons and icon all come from MsgBoxInfo's defaults.
        /// </summary>
        public static  DialogResult Show(string text)
        {
            MsgBoxInfo msgBoxInfo = new MsgBoxInfo();
            msgBoxInfo.Text = text;

            // Disposal is explicit because a form shown with ShowDialog is not disposed when it
            // closes; the using block also disposes it if ShowDialog throws.
            using (MessageBoxST msg = new MessageBoxST(msgBoxInfo))
                return msg.ShowDialog(); 
        }

        public static DialogResult Show(string text, string caption)
        {
            MsgBoxInfo msgBoxInfo = new MsgBoxInfo();
            msgBoxInfo.Text = text;
            msgBoxInfo.Caption = caption;
            using (MessageBoxST msg = new MessageBoxST(msgBoxInfo))
                return msg.ShowDialog();
        }

        /// <summary>
        /// The only overload that sets the icon; the others leave MsgBoxInfo's default.
        /// </summary>
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            MsgBoxInfo msgBoxInfo = new MsgBoxInfo();
            msgBoxInfo.Text = text;
            msgBoxInfo.Caption = caption;
            msgBoxInfo.MessageBoxButton = buttons;
            msgBoxInfo.MessageBoxIcon = icon;
            using (MessageBoxST msg = new MessageBoxST(msgBoxInfo))
                return msg.ShowDialog();
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons)
        {
            MsgBoxInfo msgBoxInfo = new MsgBoxInfo();
            msgBoxInfo.Text = text;
            msgBoxInfo.Caption = caption;
            msgBoxInfo.MessageBoxButton = buttons;
            using (MessageBoxST msg = new MessageBoxST(msgBoxInfo))
                return msg.ShowDialog();
        }


    }
}
