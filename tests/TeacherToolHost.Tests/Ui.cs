using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GalleRa.Tools.Tests
{
    // Drives the tools' own windows as a user would: finds controls, clicks buttons, answers message boxes.
    static class Ui
    {
        internal static readonly string Temp = Path.Combine(Path.GetTempPath(), "teacher-tools-tests-" + Guid.NewGuid().ToString("N"));

        static Ui()
        {
            Directory.CreateDirectory(Temp);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Temp);
        }

        internal static IEnumerable<T> All<T>(Control root) where T : Control
        {
            foreach (Control child in root.Controls)
            {
                if (child is T) yield return (T)child;
                foreach (var inner in All<T>(child)) yield return inner;
            }
        }

        internal static void Click(Control root, string text)
        {
            All<Button>(root).Single(x => x.Text == text).PerformClick();
        }

        internal static object Field(object target, string name)
        {
            return target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        internal static object Call(object target, string name, params object[] args)
        {
            return target.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).Invoke(target, args);
        }

        // Runs the action; a message box it opens is read and answered with the named button. Returns its text, or null.
        internal static string Answer(Action action, string button = "OK")
        {
            string message = null;
            var timer = new Timer { Interval = 50 };
            timer.Tick += delegate
            {
                foreach (var box in Application.OpenForms.Cast<Form>().Where(x => x.GetType().Name == "MessageBoxForm").ToList())
                {
                    message = (string)Field(box, "msgbox_text");
                    Click(box, button);
                }
            };
            timer.Start();
            try { action(); } finally { timer.Dispose(); }
            return message;
        }

        internal static void Pump(int milliseconds, Func<bool> done = null)
        {
            var end = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < end && (done == null || !done())) { Application.DoEvents(); System.Threading.Thread.Sleep(10); }
        }
    }
}
