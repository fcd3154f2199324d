// Stand-in for the user in front of the updater. Copied into the install folder beside skfp.update.exe, it runs
// the updater's own Main in this process (so Application.StartupPath is that folder) with the same arguments.
// Meanwhile it writes to dialogs.txt beside itself each change of the updater's window (visible or not, its texts)
// and what each other window (version notes, message box) shows, and closes that window as a click on its button would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

static class UserStandIn
{
    static string record = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dialogs.txt");

    [STAThread]
    static void Main(string[] args)
    {
        Thread watcher = new Thread(Watch);
        watcher.IsBackground = true;
        watcher.Start();
        Assembly updater = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "skfp.update.exe"));
        updater.EntryPoint.Invoke(null, new object[] { args });
    }

    static void Watch()
    {
        string lastState = "";
        while (true)
        {
            Thread.Sleep(100);
            try
            {
                foreach (Form form in new List<Form>(EnumerateForms()))
                {
                    if (form.GetType().Name == "UpdateDlg")
                    {
                        string state = (string)form.Invoke((Func<string>)delegate { return "UpdateDlg visible=" + form.Visible + ": " + Texts(form); });
                        if (state != lastState)
                        {
                            File.AppendAllText(record, state + Environment.NewLine);
                            lastState = state;
                        }
                    }
                    else if (form.Visible && form.IsHandleCreated)
                    {
                        form.Invoke((MethodInvoker)delegate
                        {
                            File.AppendAllText(record, form.GetType().Name + ": " + Texts(form) + Environment.NewLine);
                            form.Close();
                        });
                    }
                }
            }
            catch (Exception)
            {
                // the form list changed or a form closed meanwhile: look again
            }
        }
    }

    static IEnumerable<Form> EnumerateForms()
    {
        foreach (Form form in Application.OpenForms)
        {
            yield return form;
        }
    }

    static string Texts(Control control)
    {
        string text = control.Text;
        foreach (Control child in control.Controls)
        {
            text += " | " + Texts(child);
        }
        return text;
    }
}
