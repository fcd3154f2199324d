/*
 * Checks that each MessageBoxSys.Show overload shows a MessageBoxST form with the given caption,
 * text, buttons and icon, and returns the button pressed. FormDriver.When is set up before Show
 * with a handler that reads the form's controls and clicks a button, which lets the modal Show
 * return. The function When returns is called only after Show, and a null result from it is
 * required. The handler stores what it saw in locals that the asserts check afterwards.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Alritec.FTaxBase;
using Xunit;

namespace Tests.FTaxBase
{
    [Collection("TaxCard")]
    public class MessageBoxTests
    {
        private static bool SamePixels(Image image, Icon icon)
        {
            // Compares pixel by pixel because the form's image and the system icon are separate
            // bitmaps. Different sizes fail at once.
            Bitmap a = (Bitmap)image, b = icon.ToBitmap();
            if (a.Size != b.Size)
            {
                return false;
            }
            for (int x = 0; x < a.Width; x++)
            {
                for (int y = 0; y < a.Height; y++)
                {
                    if (a.GetPixel(x, y) != b.GetPixel(x, y))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        [Theory]
        [InlineData(1, null, "OK", MessageBoxIcon.Asterisk, DialogResult.OK)]
        [InlineData(2, "提示", "OK", MessageBoxIcon.Asterisk, DialogResult.OK)]
        [InlineData(3, "询问", "Yes,No,Cancel", MessageBoxIcon.Asterisk, DialogResult.No)]
        [InlineData(4, "错误", "Abort,Retry,Ignore", MessageBoxIcon.Error, DialogResult.Retry)]
        public void ShowsInfoAndReturnsPressedButton(int overload, string caption, string buttons, MessageBoxIcon icon, DialogResult press)
        {
            string text = "第" + overload + "种消息框";
            string shownCaption = null, shownText = null, shownButtons = null;
            bool sameIcon = false;
            System.Func<System.Exception> failure = FormDriver.When<MessageBoxST>(form =>
            {
                shownCaption = form.Text;
                shownText = FormDriver.Find<Label>(form).Single().Text;
                PictureBox picture = FormDriver.Find<PictureBox>(form).Single();
                // Error is compared with SystemIcons.Hand and every other case with Asterisk,
                // including the overloads that pass no icon.
                sameIcon = picture.Visible && SamePixels(picture.Image, icon == MessageBoxIcon.Error ? SystemIcons.Hand : SystemIcons.Asterisk);
                // Sorting by Left makes the joined names follow the buttons' on-screen order, left
                // to right.
                Button[] shown = FormDriver.Find<Button>(form).OrderBy(b => b.Left).ToArray();
                shownButtons = string.Join(",", shown.Select(b => b.DialogResult));
                // Clicking sets the form's result to that button's DialogResult and lets the modal
                // Show return.
                shown.First(b => b.DialogResult == press).PerformClick();
            });
            // Removing the commas turns "Yes,No,Cancel" into the enum name YesNoCancel. The comma
            // form is kept for comparing with the shown buttons.
            MessageBoxButtons boxButtons = (MessageBoxButtons)System.Enum.Parse(typeof(MessageBoxButtons), buttons.Replace(",", ""));
            DialogResult result;
            switch (overload)
            {
                case 1:
                    result = MessageBoxSys.Show(text);
                    break;
                case 2:
                    result = MessageBoxSys.Show(text, caption);
                    break;
                case 3:
                    result = MessageBoxSys.Show(text, caption, boxButtons);
                    break;
                default:
                    result = MessageBoxSys.Show(text, caption, boxButtons, icon);
                    break;
            }
            Assert.Null(failure());
            Assert.Equal(press, result);
            // A null caption is shown as an empty title.
            Assert.Equal(caption ?? "", shownCaption);
            Assert.Equal(text, shownText);
            Assert.Equal(buttons, shownButtons);
            Assert.True(sameIcon);
        }
    }
}
