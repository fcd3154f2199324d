/*
 * Checks two updater rules directly: compareFileCRC on a temp file with known content, and
 * UpdateDlg's private isUnderFolder called through reflection with Windows-style relative paths.
 */
using System.IO;
using System.Reflection;
using skfp.update;
using Xunit;

namespace Tests.Updater
{
    // Rules the updater's jobs rest on: which files pass the CRC check, which paths count as inside a folder.
    public class UpdaterRuleTests
    {
        [Theory]
        [InlineData("CBF43926", true)]
        [InlineData("cbf43926", true)]
        [InlineData("CBF43927", false)]
        [InlineData("", false)]
        public void CompareFileCRCTakesTheCrc32InHexIgnoringCase(string crc, bool matches)
        {
            string file = Path.GetTempFileName();
            // "123456789" is the standard CRC-32 check input, and its CRC is CBF43926. Case is
            // ignored, and an empty expected value does not match.
            File.WriteAllText(file, "123456789");
            try
            {
                Assert.Equal(matches, new UpdateUtil().compareFileCRC(file, crc));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Theory]
        [InlineData("app\\skfp\\skfp.dll", true)]
        [InlineData("..\\KP2\\skfp.dll", false)]
        [InlineData("..\\..\\skfp.dll", false)]
        public void IsUnderFolderKeepsOnlyPathsInsideTheFolder(string relativePath, bool inside)
        {
            string folder = Path.Combine(Path.GetTempPath(), "skfp", "UpdateFiles", "KP");
            MethodInfo isUnderFolder = typeof(UpdateDlg).GetMethod("isUnderFolder", BindingFlags.NonPublic | BindingFlags.Static);
            // Each backslash path is joined onto the folder. Any ".." that climbs out of it, even
            // into a sibling folder, is rejected.
            Assert.Equal(inside, isUnderFolder.Invoke(null, new object[] { folder, folder + "\\" + relativePath }));
        }
    }
}
