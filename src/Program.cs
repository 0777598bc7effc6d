/*
 * Starts the teacher tools. With exactly three arguments and the compress self-test flag, it runs
 * ImageToolkitForm's compression on an input and an output path without any window, returning 0 on
 * success or printing the exception message to standard error and returning 1. Otherwise it shows
 * ToolHostForm, which puts one button per classroom tool in a flow panel; each click builds a
 * fresh window from that tool's factory delegate and shows it without blocking.
 */
using System;
using System.Windows.Forms;

namespace GalleRa.Tools
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            // Any other argument shape, including the flag with a wrong count, falls through to
            // the normal window.
            if (args.Length == 3 && args[0] == "--compress-self-test")
            {
                try { ImageToolkitForm.RunCompressionSelfTest(args[1], args[2]); return 0; }
                catch (Exception error) { Console.Error.WriteLine(error.Message); return 1; }
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new ToolHostForm());
            return 0;
        }
    }

    internal sealed class ToolHostForm : ToolForm
    {
        internal ToolHostForm() : base("GalleRa 教师工具", "选择一个课堂工具，它会在新窗口中打开。", 620, 430)
        {
            var tools = new FlowLayoutPanel { Dock = DockStyle.Fill };
            tools.Controls.Add(Tool("随机分组器", delegate { return new RandomGroupForm(); }));
            tools.Controls.Add(Tool("随机数字生成器", delegate { return new RandomNumberForm(); }));
            tools.Controls.Add(Tool("截止日期倒计时", delegate { return new DeadlineForm(); }));
            tools.Controls.Add(Tool("全屏文字板", delegate { return new FullscreenTextForm(); }));
            tools.Controls.Add(Tool("幸运转盘", delegate { return new LuckyWheelForm(); }));
            tools.Controls.Add(Tool("课堂计分板", delegate { return new ScoreboardForm(); }));
            tools.Controls.Add(Tool("图片处理器", delegate { return new ImageToolkitForm(); }));
            Body.Controls.Add(tools);
        }

        /// <summary>
        /// The factory runs on every click, so repeated clicks open separate windows, and the title
        /// serves as both button text and status message.
        /// </summary>
        private Button Tool(string title, Func<ToolForm> open)
        {
            return Button(title, false, delegate { open().Show(); SetStatus("已打开" + title); });
        }
    }
}
