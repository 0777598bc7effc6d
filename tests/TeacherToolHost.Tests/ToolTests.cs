/*
 * Drives the smaller classroom tools through their real windows and checks their visible results.
 * The tests cover random grouping and its copy and save, the group count modes, drawing numbers
 * without repeats with history, the deadline countdown, duration formatting, the fullscreen text
 * board closing on Escape, and the lucky wheel. For every input error, each tool must show a
 * message and leave its previous result unchanged. Timing tests pump messages until a condition
 * holds or a time limit ends.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace GalleRa.Tools.Tests
{
    public class ToolTests
    {
        [Fact]
        public void RandomGroupsSplitThePastedListCopyAndSaveIt()
        {
            using (var form = Ui.Open<RandomGroupForm>("随机分组器"))
            {
                ((TextBox)Ui.Field(form, "names")).Text = "甲\r\n乙,丙，丁;戊；己、庚\r\n甲\r\n 辛 ";
                ((NumericUpDown)Ui.Field(form, "amount")).Value = 3;
                // Names are split on newlines, ASCII and full-width commas and semicolons, and 、,
                // then trimmed, and the repeated 甲 is dropped. That leaves 8 names for 3 groups,
                // sized 3, 3 and 2.
                Ui.Click(form, "重新随机分组");
                var result = ((TextBox)Ui.Field(form, "result")).Text;
                var lines = result.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                // Even lines are group headers, and odd lines are members joined by 、.
                Assert.Equal(new[] { "第1组（3人）", "第2组（3人）", "第3组（2人）" }, lines.Where((x, i) => i % 2 == 0));
                Assert.Equal("甲乙丙丁戊己庚辛".Select(c => c.ToString()).OrderBy(x => x), lines.Where((x, i) => i % 2 == 1).SelectMany(x => x.Split('、')).OrderBy(x => x));

                Ui.Click(form, "复制结果");
                Assert.Equal(result, Clipboard.GetText());
                var saved = Path.Combine(Ui.Temp, "groups.txt");
                Ui.Click(form, "保存TXT", fileName: saved);
                // The saved file is UTF-8 with a byte order mark, followed by exactly the shown
                // text.
                Assert.Equal(Encoding.UTF8.GetPreamble().Concat(Encoding.UTF8.GetBytes(result)), File.ReadAllBytes(saved));

                ((TextBox)Ui.Field(form, "names")).Text = "甲\r\n甲";
                // "甲" twice collapses to one name, which is below the minimum of two.
                Assert.Equal("请至少输入两名学生。", Ui.Click(form, "重新随机分组"));
                Assert.Equal(result, ((TextBox)Ui.Field(form, "result")).Text);
            }
        }

        [Fact]
        public void GroupCountFollowsTheChosenMode()
        {
            using (var form = Ui.Open<RandomGroupForm>("随机分组器"))
            {
                ((TextBox)Ui.Field(form, "names")).Text = "1,2,3,4,5,6,7";
                var amount = (NumericUpDown)Ui.Field(form, "amount");
                amount.Value = 10;
                Ui.Click(form, "重新随机分组");
                // Ten groups for seven names is capped at seven groups.
                Assert.EndsWith("分为 7 组", ((Label)Ui.Field(form, "Status")).Text);
                Ui.All<RadioButton>(form).Single(x => x.Text == "按每组人数").Checked = true;
                amount.Value = 2;
                Ui.Click(form, "重新随机分组");
                // Two per group for seven names gives ceil(7/2) = 4 groups.
                Assert.EndsWith("分为 4 组", ((Label)Ui.Field(form, "Status")).Text);
            }
        }

        [Fact]
        public void RandomNumbersFillTheSwappedRangeWithoutRepeatsAndKeepHistory()
        {
            using (var form = Ui.Open<RandomNumberForm>("随机数字生成器"))
            {
                ((NumericUpDown)Ui.Field(form, "minimum")).Value = 5;
                ((NumericUpDown)Ui.Field(form, "maximum")).Value = 1;
                var count = (NumericUpDown)Ui.Field(form, "count");
                count.Value = 5;
                var result = (Label)Ui.Field(form, "result");
                var history = (ListBox)Ui.Field(form, "history");
                // Minimum 5 and maximum 1 are swapped into the range 1–5, and drawing 5 numbers
                // must then cover it with no repeats.
                Ui.Click(form, "开始抽取");
                Assert.Equal(new[] { 1, 2, 3, 4, 5 }, result.Text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).OrderBy(x => x));
                count.Value = 2;
                Ui.Click(form, "开始抽取");
                Assert.Equal(2, history.Items.Count);
                // The newest draw is first in the history. The result label separates numbers by
                // two spaces, while the history entry uses ", ".
                Assert.EndsWith(result.Text.Replace("  ", ", "), (string)history.Items[0]);

                Ui.Click(form, "复制本次结果");
                Assert.Equal(result.Text, Clipboard.GetText());
                Ui.Click(form, "清空记录");
                Assert.Empty(history.Items);

                count.Value = 6;
                var shown = result.Text;
                // Six numbers cannot be drawn from five, so the previous result stays shown.
                Assert.Equal("抽取数量不能超过可用数字总数。", Ui.Click(form, "开始抽取"));
                Assert.Equal(shown, result.Text);
            }
        }

        [Fact]
        public void DeadlineCountsDownEverySecondAndTurnsRedWhenReached()
        {
            using (var form = Ui.Open<DeadlineForm>("截止日期倒计时"))
            {
                ((TextBox)Ui.Field(form, "eventName")).Text = " ";
                ((DateTimePicker)Ui.Field(form, "deadline")).Value = DateTime.Now.AddSeconds(3);
                var countdown = (Label)Ui.Field(form, "countdown");
                // After 1.5 s of a 3 s deadline, 0 to 2 seconds remain, and a blank name shows as
                // 未命名事件.
                Ui.Pump(1500);
                Assert.Equal("未命名事件", ((Label)Ui.Field(form, "eventLabel")).Text);
                Assert.Matches("^00:0[0-2]$", countdown.Text);
                // Waits up to 5 s for the countdown to reach the deadline text.
                Ui.Pump(5000, () => countdown.Text == "已到截止时间");
                Assert.Equal("已到截止时间", countdown.Text);
                Assert.Equal(Color.FromArgb(190, 40, 40), countdown.ForeColor);
            }
        }

        [Fact]
        public void DurationsShowDaysHoursOrMinutesAndSeconds()
        {
            // FormatDuration is a non-public static method on ToolForm, reached by reflection.
            Func<TimeSpan, object> format = time => Ui.Call(typeof(ToolForm), "FormatDuration", time);
            // At one day or more it shows days, hours and minutes with no seconds; at one hour or
            // more, hours, minutes and seconds; below that, mm:ss.
            Assert.Equal("2天 3小时 4分", format(new TimeSpan(2, 3, 4, 5)));
            Assert.Equal("1天 0小时 0分", format(TimeSpan.FromDays(1)));
            Assert.Equal("1小时 0分 5秒", format(new TimeSpan(1, 0, 5)));
            Assert.Equal("59:59", format(new TimeSpan(0, 59, 59)));
        }

        [Fact]
        public void FullscreenTextPreviewsAndShowsTheTextUntilEscape()
        {
            using (var form = Ui.Open<FullscreenTextForm>("全屏文字板"))
            {
                var preview = (Label)Ui.Field(form, "preview");
                Ui.All<CheckBox>(form).Single(x => x.Text == "黑底白字").Checked = true;
                Assert.Equal(Color.Black, preview.BackColor);
                Assert.Equal(Color.White, preview.ForeColor);
                ((NumericUpDown)Ui.Field(form, "size")).Value = 120;
                // The preview uses a smaller font than the chosen size; the full 120 appears only
                // in the fullscreen window.
                Assert.Equal(42f, preview.Font.Size);
                ((TextBox)Ui.Field(form, "content")).Text = "请安静";
                Assert.Equal("请安静", preview.Text);

                Control shown = null;
                var stuck = false;
                // Polls for the borderless fullscreen window and sends it Escape. If that window
                // is still open on a later tick, the test marks it stuck and closes it so the test
                // cannot hang.
                var timer = new Timer { Interval = 50 };
                timer.Tick += delegate
                {
                    var open = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.FormBorderStyle == FormBorderStyle.None && x.DialogResult == DialogResult.None);
                    if (open == null) return;
                    if (shown != null) { stuck = true; open.Close(); return; }
                    shown = open.Controls[0];
                    Ui.Call(open, "OnKeyDown", new KeyEventArgs(Keys.Escape));
                };
                timer.Start();
                // The click returns only after the timer has closed the fullscreen window.
                Ui.Click(form, "全屏展示");
                timer.Dispose();
                Assert.False(stuck);
                Assert.Equal("请安静", shown.Text);
                Assert.Equal(120f, shown.Font.Size);
                Assert.Equal("已退出全屏展示", ((Label)Ui.Field(form, "Status")).Text);

                Ui.Click(form, "复制文字");
                Assert.Equal("请安静", Clipboard.GetText());
            }
        }

        [Fact]
        public void LuckyWheelSpinsAndNamesTheOptionUnderThePointer()
        {
            using (var form = Ui.Open<LuckyWheelForm>("幸运转盘"))
            {
                var options = (TextBox)Ui.Field(form, "options");
                var wheel = (WheelControl)Ui.Field(form, "wheel");
                var winner = (Label)Ui.Field(form, "winner");
                // 选项1 appears twice, leaving 25 distinct options, of which the wheel keeps the
                // first 20.
                options.Text = "选项1\r\n" + string.Join("\r\n", Enumerable.Range(1, 25).Select(i => "选项" + i));
                Ui.Click(form, "更新转盘");
                Assert.Equal(Enumerable.Range(1, 20).Select(i => "选项" + i), wheel.Options);

                Ui.Click(form, "开始转动");
                Assert.Equal("转动中…", winner.Text);
                // Waits up to 30 s for the spin to stop.
                Ui.Pump(30000, () => winner.Text != "转动中…");
                // The named winner must match the slice that WinnerIndex computes for the final
                // angle.
                Assert.Equal("抽中：" + wheel.Options[LuckyWheelForm.WinnerIndex(wheel.Angle, 20)], winner.Text);

                options.Text = "只有一个";
                Assert.Equal("请至少输入两个选项。", Ui.Click(form, "开始转动"));
            }
        }

        [Fact]
        public void WinnerIndexIsTheSliceUnderThePointer()
        {
            // With 4 slices of 90°, the pointer sits at 360° minus the angle. 1° puts it at 359°,
            // in slice 3; 90° puts it exactly at 270°, the start of slice 3; 90.5° at 269.5°, in
            // slice 2. 405° wraps like 45°, and zero slices gives 0.
            Assert.Equal(0, LuckyWheelForm.WinnerIndex(0, 4));
            Assert.Equal(3, LuckyWheelForm.WinnerIndex(90, 4));
            Assert.Equal(2, LuckyWheelForm.WinnerIndex(90.5f, 4));
            Assert.Equal(3, LuckyWheelForm.WinnerIndex(1, 4));
            Assert.Equal(3, LuckyWheelForm.WinnerIndex(360 + 45, 4));
            Assert.Equal(0, LuckyWheelForm.WinnerIndex(720, 4));
            Assert.Equal(0, LuckyWheelForm.WinnerIndex(10, 0));
        }
    }
}
