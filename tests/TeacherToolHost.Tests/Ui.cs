using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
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
        internal static readonly string Temp = Path.Combine(Path.GetTempPath(), "teacher-tools-tests");

        /// <summary>
        /// This wipes results of earlier runs. XDG_DATA_HOME points the standard per-user data
        /// directory at the test folder, so anything the tools store there stays in it.
        /// </summary>
        static Ui()
        {
            if (Directory.Exists(Temp)) Directory.Delete(Temp, true);
            Directory.CreateDirectory(Temp);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Temp);
        }

        // Opens a tool as a user does: through its button in the host window.
        internal static T Open<T>(string title) where T : Form
        {
            // The tool is taken to be the newest open form. It must open without blocking the
            // host's Click and outlive the host being disposed.
            using (var host = new ToolHostForm())
            {
                host.Show();
                Click(host, title);
                return (T)Application.OpenForms.Cast<Form>().Last();
            }
        }

        /// <summary>
        /// Searches depth-first through nested containers, not just direct children.
        /// </summary>
        internal static IEnumerable<T> All<T>(Control root) where T : Control
        {
            foreach (Control child in root.Controls)
            {
                if (child is T) yield return (T)child;
                foreach (var inner in All<T>(child)) yield return inner;
            }
        }

        // Clicks the button; see Answer for what it returns.
        internal static string Click(Control root, string text, string button = "OK", string fileName = null)
        {
            // Single throws unless exactly one button carries the text.
            return Answer(() => All<Button>(root).Single(x => x.Text == text).PerformClick(), button, fileName);
        }

        internal static object Field(object target, string name)
        {
            // Only private or internal instance fields are found. A wrong name yields a null
            // FieldInfo and throws.
            return target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        // Calls a non-public method; a Type as target calls a static one.
        internal static object Call(object target, string name, params object[] args)
        {
            var type = target as Type ?? target.GetType();
            return type.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).Invoke(target is Type ? null : target, args);
        }

        // Runs the action; a message box it opens is read and answered with the named button (so no test hangs on one),
        // a file dialog takes fileName. Returns the message's text, or null.
        internal static string Answer(Action action, string button = "OK", string fileName = null)
        {
            string message = null;
            var timer = new Timer { Interval = 50 };
            // Timer ticks still run while a modal box's own message loop is running. Both lists
            // are copied first because answering a box closes it and changes OpenForms.
            // MessageBoxForm, msgbox_text and DialogForm are the WinForms implementation's
            // internal names.
            timer.Tick += delegate
            {
                foreach (var box in Application.OpenForms.Cast<Form>().Where(x => x.GetType().Name == "MessageBoxForm").ToList())
                {
                    message = (string)Field(box, "msgbox_text");
                    All<Button>(box).Single(x => x.Text == button).PerformClick();
                }
                // File dialogs are answered only when fileName is given. The editable combo box is
                // the file name field.
                foreach (var dialog in Application.OpenForms.Cast<Form>().Where(x => x.GetType().Name == "DialogForm" && fileName != null).ToList())
                {
                    All<ComboBox>(dialog).Single(x => x.DropDownStyle == ComboBoxStyle.DropDown).Text = fileName;
                    ((Button)dialog.AcceptButton).PerformClick();
                }
            };
            timer.Start();
            // The timer is disposed even if the action throws, so it cannot answer boxes from
            // later calls.
            try { action(); } finally { timer.Dispose(); }
            return message;
        }

        // Draws a test image: noisy ones compress well as JPG, plain ones do not shrink.
        internal static string Draw(string name, int width, int height, bool noisy, ImageFormat format)
        {
            var path = Path.Combine(Temp, name);
            // The fixed seed makes every run draw the same image.
            var random = new Random(1);
            using (var image = new Bitmap(width, height))
            {
                if (noisy)
                    for (var x = 0; x < width; x += 4)
                        for (var y = 0; y < height; y += 4) image.SetPixel(x, y, Color.FromArgb(random.Next(256), random.Next(256), random.Next(256)));
                image.Save(path, format);
            }
            return path;
        }

        internal static void Pump(int milliseconds, Func<bool> done = null)
        {
            var end = DateTime.Now.AddMilliseconds(milliseconds);
            // DoEvents keeps timers and painting running. This returns silently on timeout, so
            // callers assert the outcome afterwards.
            while (DateTime.Now < end && (done == null || !done())) { Application.DoEvents(); System.Threading.Thread.Sleep(10); }
        }
    }
}
