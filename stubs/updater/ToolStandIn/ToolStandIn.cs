// Stand-in for the programs the updater starts: the main shells (skfpShell.exe, qdfpzsShell.exe),
// the device-layer tool OnlineUpdate.exe, RegAsm.exe and the third-party programs of UpdateDesc.xml.
// A copy under any of those names appends its arguments as one line to "<its own path without .exe>.ran"
// and exits with 0, so a caller can see that it was started and with what.
using System;
using System.IO;

static class ToolStandIn
{
    static int Main(string[] args)
    {
        string exe = Path.GetFullPath(Environment.GetCommandLineArgs()[0]);
        File.AppendAllText(Path.ChangeExtension(exe, ".ran"), string.Join(" ", args) + Environment.NewLine);
        return 0;
    }
}
