/*
 * Carries the text, caption, icon and button choice for a Windows Forms message box as plain
 * get/set properties; none of the code here displays the box.
 */
using System.Windows.Forms;

namespace Alritec.FTaxBase
{
    public class MsgBoxInfo
    {
        private string text;
        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        private string caption;
        public string Caption
        {
            get { return caption; }
            set { caption = value; }
        }

        /// <summary>
        /// Defaults to Asterisk, while MessageBoxButton starts at the enum's zero value and Text
        /// and Caption stay null until set.
        /// </summary>
        private MessageBoxIcon messageBoxIcon = MessageBoxIcon.Asterisk;
        public MessageBoxIcon MessageBoxIcon
        {
            get { return messageBoxIcon; }
            set { messageBoxIcon = value; }
        }

        private MessageBoxButtons messageBoxButton;
        public MessageBoxButtons MessageBoxButton
        {
            get { return messageBoxButton; }
            set { messageBoxButton = value; }
        }
    }
}
