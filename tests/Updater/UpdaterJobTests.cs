/*
 * Runs the updater end to end as a separate Mono process, in a fresh folder for each test, then
 * inspects what it left behind. That includes copied files, the SQLite notes table,
 * downloadInfo.xml, the file-backed registry, dialogs.txt, the update log, and marker files
 * written by the programs it started. The constructor builds the folder with a shell script and
 * Dispose deletes it. Every external command goes through Run, which fails the test on a timeout
 * or a nonzero exit code.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Data.Sqlite;
using Xunit;

namespace Tests.Updater
{
    // Jobs of the updater (002_skfpupdate). Each test makes the sample install folder (sample/make-sample.sh: a pending
    // V3.2.0 update with KP app/system/temp/db files, a ZSJC file and OnlineUpdate.exe) in a temp dir, then runs the
    // updater's own Main there through stubs/updater/UserStandIn, with Mono's registry in that dir.
    public class UpdaterJobTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so the new GUID gives each test its own
        /// folder.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "skfp-update-" + Guid.NewGuid().ToString("N"));
        readonly string kp;

        public UpdaterJobTests()
        {
            kp = Path.Combine(dir, "skfp");
            string root = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test output folder until the sample script is found. TrimEnd drops
            // a trailing slash so that GetDirectoryName moves up a level instead of only removing
            // the slash.
            while (!File.Exists(Path.Combine(root, "002_skfpupdate", "sample", "make-sample.sh")))
            {
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            }
            // Both paths are quoted for bash. The script receives the target folder and the test
            // output folder.
            Run("bash", "\"" + Path.Combine(root, "002_skfpupdate", "sample", "make-sample.sh") + "\" \"" + dir + "\" \"" + AppDomain.CurrentDomain.BaseDirectory + "\"");
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        void Run(string program, string arguments)
        {
            // EnvironmentVariables take effect only when UseShellExecute is false.
            ProcessStartInfo start = new ProcessStartInfo(program, arguments) { UseShellExecute = false };
            // MONO_IOMAP=all lets Mono resolve backslash paths and mismatched letter case.
            // MONO_REGISTRY_PATH keeps registry writes as files under dir, where a later check
            // reads them.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(dir, "registry");
            using (Process process = Process.Start(start))
            {
                // The limit is two minutes. A hang or a nonzero exit fails the test here.
                Assert.True(process.WaitForExit(120000), program + " did not end");
                Assert.Equal(0, process.ExitCode);
            }
        }

        void RunUpdater(string showUI)
        {
            // The first and last arguments are empty strings. showUI is "1" for the visible run
            // that starts the main shell and "0" for the silent run.
            Run("mono", "\"" + Path.Combine(kp, "UserStandIn.exe") + "\" \"\" " + showUI + " \"\"");
        }

        string Read(string path)
        {
            return File.ReadAllText(Path.Combine(kp, path));
        }

        XDocument DownloadInfo()
        {
            return XDocument.Load(Path.Combine(kp, "UpdateFiles/downloadInfo.xml"));
        }

        /// <summary>
        /// Programs the updater launches run on their own, so this polls for their marker file up
        /// to 100 times at 100 ms each, about ten seconds in all.
        /// </summary>
        bool Started(string ranFile)
        {
            for (int i = 0; i < 100 && !File.Exists(Path.Combine(kp, ranFile)); i++)
            {
                System.Threading.Thread.Sleep(100);
            }
            return File.Exists(Path.Combine(kp, ranFile));
        }

        [Fact]
        public void PendingUpdateIsInstalledAndTheMainShellStarted()
        {
            RunUpdater("1");
            Assert.Equal("new program file\n", Read("skfp.dll"));
            Assert.Equal("new zsjc file\n", Read("bin/zsjc.dll"));
            Assert.Equal("driver file\n", Read("Automation/drivers/drv.inf"));
            Assert.True(File.Exists(Path.Combine(kp, "Automation/ThirdSoft/Tool/tool.ran")));
            Assert.True(File.Exists(Path.Combine(kp, "UpdateFiles/DC/OnlineUpdate.ran")));
            using (SqliteConnection db = new SqliteConnection("Data Source=" + Path.Combine(kp, "kp.db")))
            {
                db.Open();
                SqliteCommand command = db.CreateCommand();
                command.CommandText = "select version from notes";
                Assert.Equal("V3.2.0", command.ExecuteScalar());
            }
            // DownloadStatus moves from the sample's 2, which is the pending state, to 3 once the
            // update is installed.
            Assert.Equal("3", DownloadInfo().Root.Element("DownloadStatus").Value);
            XDocument registry = XDocument.Load(Path.Combine(dir, "registry/LocalMachine/software/microsoft/windows/currentversion/app paths/alritec.skfp.exe/values.xml"));
            Assert.Equal("V3.2.0", registry.Root.Elements("value").Single(value => (string)value.Attribute("name") == "Version").Value);
            Assert.Contains("VerDesc: 版本说明 | Sample update notes | 升级完成，当前版本：V3.2.0", Read("dialogs.txt"));
            Assert.True(Started("skfpShell.ran"));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void MissingOrDamagedFileIsDownloadedAgainAndNothingInstalled(bool missing)
        {
            string zsjc = Path.Combine(kp, "UpdateFiles/ZSJC/zsjc.dll");
            if (missing)
            {
                File.Delete(zsjc);
            }
            else
            {
                File.WriteAllText(zsjc, "damaged");
            }
            RunUpdater("1");
            // A failed check deletes the bad copy, sets the status to 1 and sets the ZSJC
            // DownStatus to 0, all before anything is installed.
            Assert.False(File.Exists(zsjc));
            XDocument info = DownloadInfo();
            Assert.Equal("1", info.Root.Element("DownloadStatus").Value);
            Assert.Equal("0", info.Root.Element("ZSJC").Descendants("DownStatus").Single().Value);
            Assert.Equal("old program file\n", Read("skfp.dll"));
            Assert.False(Directory.Exists(Path.Combine(kp, "Automation")));
        }

        [Fact]
        public void WithoutPendingUpdateNothingIsCopiedAndTheMainShellStarted()
        {
            string info = Path.Combine(kp, "UpdateFiles/downloadInfo.xml");
            File.WriteAllText(info, File.ReadAllText(info).Replace("<DownloadStatus>2<", "<DownloadStatus>3<"));
            RunUpdater("1");
            Assert.Equal("old program file\n", Read("skfp.dll"));
            Assert.False(Directory.Exists(Path.Combine(kp, "bin")));
            Assert.True(Started("skfpShell.ran"));
        }

        [Fact]
        public void SilentModeInstallsWithTheWindowHiddenAndStartsNoMainShell()
        {
            RunUpdater("0");
            Assert.Equal("new program file\n", Read("skfp.dll"));
            string dialogs = Read("dialogs.txt");
            Assert.Matches("UpdateDlg visible=False: .*正在更新开票软件", dialogs);
            Assert.DoesNotMatch("UpdateDlg visible=True: .*正在更新开票软件", dialogs);
            Assert.DoesNotContain("VerDesc", dialogs);
            // The log line naming skfpShell.exe with waitForExit is absent and the marker file is
            // missing, so no main shell was launched.
            Assert.DoesNotContain("skfpShell.exe  waitForExit", Read("skfp.update.log"));
            Assert.False(File.Exists(Path.Combine(kp, "skfpShell.ran")));
        }

        [Fact]
        public void TargetThatCannotBeReplacedIsReportedAndTheMainShellNotStarted()
        {
            File.Delete(Path.Combine(kp, "skfp.dll"));   // a link into a missing folder: no copy can write it, even as root
            // Run fails the test unless ln succeeds, so the link is in place before the updater
            // starts.
            Run("ln", "-s /nonexistent/skfp.dll \"" + Path.Combine(kp, "skfp.dll") + "\"");
            RunUpdater("1");
            // A prompt dialog is logged, and DownloadStatus stays at 2 so the update remains
            // pending.
            Assert.Matches("\\w+: 提示 \\|", Read("dialogs.txt"));
            Assert.Equal("2", DownloadInfo().Root.Element("DownloadStatus").Value);
            Assert.DoesNotContain("skfpShell.exe  waitForExit", Read("skfp.update.log"));
            Assert.False(File.Exists(Path.Combine(kp, "skfpShell.ran")));
        }
    }
}
