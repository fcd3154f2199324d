using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Tests.FTaxBase
{
    /// <summary>
    /// Drives a modal form under Xvfb: a timer on the calling thread finds the open form of type T and hands it to drive
    /// (which must close it). An exception in drive is kept and closes the form, so that ShowDialog returns; after five
    /// seconds without such a form, every open form is closed.
    /// </summary>
    internal static class FormDriver
    {
        public static Func<Exception> When<T>(Action<T> drive) where T : Form
        {
            Exception failure = null;
            int ticks = 0;
            Timer timer = new Timer();
            timer.Interval = 50;
            timer.Tick += delegate
            {
                T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (form == null)
                {
                    if (++ticks == 100)
                    {
                        timer.Stop();
                        failure = new InvalidOperationException("no " + typeof(T).Name + " was shown");
                        Application.OpenForms.Cast<Form>().ToList().ForEach(f => f.Close());
                    }
                    return;
                }
                timer.Stop();
                timer.Dispose();
                try
                {
                    drive(form);
                }
                catch (Exception ex)
                {
                    failure = ex;
                    form.Close();
                }
            };
            timer.Start();
            return () => failure;
        }

        public static IEnumerable<TControl> Find<TControl>(Control parent) where TControl : Control
        {
            foreach (Control control in parent.Controls)
            {
                if (control is TControl)
                {
                    yield return (TControl)control;
                }
                foreach (TControl child in Find<TControl>(control))
                {
                    yield return child;
                }
            }
        }
    }
}
