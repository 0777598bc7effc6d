/*
 * Provides three small desktop tools built on one shared window base: a random student grouper, a
 * random number drawer and a deadline countdown. ToolForm lays out a heading, a subtitle, a Body
 * panel that each derived form fills with its own controls, and a status line at the bottom, and
 * offers helpers for buttons, captions, list parsing, clipboard copying and duration text. Each
 * derived form builds its controls in its constructor and wires buttons to a private method that
 * reads the inputs, computes, then writes the result control and the status line. The grouper and
 * the countdown run their work once during construction, and the countdown also refreshes from a
 * one-second timer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace GalleRa.Tools
{
    /// <summary>
    /// Base window for every tool: derived forms pass title, subtitle and client size, then place
    /// their controls inside Body using coordinates relative to Body's top-left corner.
    /// </summary>
    internal abstract class ToolForm : Form
    {
        protected readonly Panel Body = new Panel();
        protected readonly Label Status = new Label();
        protected readonly Color Ink = Color.FromArgb(22, 22, 22);
        protected readonly Color Muted = Color.FromArgb(105, 105, 105);
        protected readonly Color Line = Color.FromArgb(210, 210, 210);

        protected ToolForm(string title, string subtitle, int width, int height)
        {
            Text = title;
            Font = new Font("Microsoft YaHei UI", 9.5f);
            BackColor = Color.White;
            ForeColor = Ink;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(width, height);
            // The minimum size is capped at 760 by 520; for every form in this file the capped
            // value wins, e.g. 940+16 and 680+39 both exceed their caps.
            MinimumSize = new Size(Math.Min(width + 16, 760), Math.Min(height + 39, 520));
            KeyPreview = true;

            var heading = new Label { Text = title, Font = new Font("Microsoft YaHei UI", 24f, FontStyle.Bold), Location = new Point(28, 20), Size = new Size(width - 56, 42) };
            var caption = new Label { Text = subtitle, ForeColor = Muted, Location = new Point(30, 64), Size = new Size(width - 60, 26) };
            Body.Location = new Point(28, 104);
            // Body starts 104 pixels down and stops 50 pixels above the bottom, leaving room for
            // the status line at height-36; for a 680-high form Body spans 104 to 630 and the
            // status sits at 644.
            Body.Size = new Size(width - 56, height - 154);
            // Anchoring on all four sides makes Body grow with the window, while Status is
            // anchored to the bottom so it stays below Body when resized.
            Body.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            Status.Text = "准备就绪";
            Status.ForeColor = Muted;
            Status.Location = new Point(30, height - 36);
            Status.Size = new Size(width - 60, 24);
            Status.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            Controls.Add(heading);
            Controls.Add(caption);
            Controls.Add(Body);
            Controls.Add(Status);
        }

        /// <summary>
        /// Primary buttons are filled with the ink colour and use white text, others are white with
        /// a light border; AutoSize with a 96 by 38 minimum lets longer captions widen the button.
        /// A null action leaves the button with no click handler.
        /// </summary>
        protected Button Button(string text, bool primary, EventHandler action)
        {
            var button = new Button
            {
                Text = text,
                AutoSize = true,
                MinimumSize = new Size(96, 38),
                Padding = new Padding(10, 0, 10, 0),
                FlatStyle = FlatStyle.Flat,
                BackColor = primary ? Ink : Color.White,
                ForeColor = primary ? Color.White : Ink,
                Cursor = Cursors.Hand,
                UseVisualStyleBackColor = false
            };
            button.FlatAppearance.BorderSize = 1;
            button.FlatAppearance.BorderColor = primary ? Ink : Line;
            if (action != null) button.Click += action;
            return button;
        }

        protected Label Caption(string text)
        {
            return new Label { Text = text, AutoSize = true, ForeColor = Muted, Margin = new Padding(0, 0, 0, 5) };
        }

        protected TextBox TextInput(string text, bool multiline)
        {
            return new TextBox
            {
                Text = text,
                Multiline = multiline,
                ScrollBars = multiline ? ScrollBars.Vertical : ScrollBars.None,
                BorderStyle = BorderStyle.FixedSingle
            };
        }

        protected void SetStatus(string text)
        {
            Status.Text = text;
        }

        /// <summary>
        /// Splits on line breaks and on ASCII and full-width commas and semicolons plus the
        /// enumeration comma, then trims and drops empty pieces, so "Ann, Bo\r\n\r\nCy;" gives
        /// three items. Null input gives an empty array.
        /// </summary>
        protected static string[] Lines(string value)
        {
            return Regex.Split(value ?? "", @"[\r\n,，;；、]+").Select(x => x.Trim()).Where(x => x.Length > 0).ToArray();
        }

        /// <summary>
        /// Blank or whitespace-only text is skipped so the clipboard is not overwritten with
        /// nothing; callers still set their success status either way.
        /// </summary>
        protected static void Copy(string value)
        {
            if (!string.IsNullOrWhiteSpace(value)) Clipboard.SetText(value);
        }

        /// <summary>
        /// Picks the coarsest unit that applies and drops finer ones: 1 day 3 h 20 min 10 s shows
        /// days, hours and minutes only; 2 h 5 min 9 s shows hours, minutes and seconds; 4 min 7 s
        /// becomes "04:07".
        /// </summary>
        protected static string FormatDuration(TimeSpan time)
        {
            if (time.TotalDays >= 1) return (int)time.TotalDays + "天 " + time.Hours + "小时 " + time.Minutes + "分";
            if (time.TotalHours >= 1) return (int)time.TotalHours + "小时 " + time.Minutes + "分 " + time.Seconds + "秒";
            return ((int)time.TotalMinutes).ToString("00") + ":" + time.Seconds.ToString("00");
        }
    }

    /// <summary>
    /// Shuffles a pasted name list and deals it into groups, either a fixed number of groups or
    /// groups of roughly a given size.
    /// </summary>
    internal sealed class RandomGroupForm : ToolForm
    {
        private readonly TextBox names = new TextBox();
        private readonly NumericUpDown amount = new NumericUpDown();
        /// <summary>
        /// Only this radio button is kept as a field; its partner shares the Body container, so the
        /// two are mutually exclusive and an unchecked byCount means group-size mode.
        /// </summary>
        private readonly RadioButton byCount = new RadioButton();
        private readonly TextBox result = new TextBox();
        /// <summary>
        /// One Random instance is reused for every shuffle rather than created per click.
        /// </summary>
        private readonly Random random = new Random();

        internal RandomGroupForm() : base("随机分组器", "粘贴学生名单，按组数或每组人数快速生成随机分组。", 940, 680)
        {
            var heading = Caption("学生名单（支持一行一个，也支持逗号分隔）");
            heading.Location = new Point(0, 0);
            names.Multiline = true;
            names.ScrollBars = ScrollBars.Vertical;
            names.BorderStyle = BorderStyle.FixedSingle;
            names.Location = new Point(0, 28);
            names.Size = new Size(355, 370);
            names.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            names.Text = "张子涵\r\n李雨桐\r\n赵一鸣\r\n孙佳宁\r\n周明轩\r\n吴欣怡\r\n郑浩然\r\n王可心";

            byCount.Text = "按组数";
            byCount.Checked = true;
            byCount.Location = new Point(0, 416);
            byCount.AutoSize = true;
            var byMembers = new RadioButton { Text = "按每组人数", Location = new Point(90, 416), AutoSize = true };
            amount.Minimum = 1;
            amount.Maximum = 100;
            amount.Value = 4;
            amount.Location = new Point(210, 413);
            amount.Size = new Size(70, 30);
            var generate = Button("重新随机分组", true, delegate { Generate(); });
            generate.Location = new Point(0, 458);

            var outputLabel = Caption("分组结果");
            outputLabel.Location = new Point(390, 0);
            result.Multiline = true;
            result.ReadOnly = true;
            result.ScrollBars = ScrollBars.Vertical;
            result.BorderStyle = BorderStyle.FixedSingle;
            result.Font = new Font("Microsoft YaHei UI", 11f);
            result.Location = new Point(390, 28);
            result.Size = new Size(494, 414);
            result.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            var copy = Button("复制结果", false, delegate { Copy(result.Text); SetStatus("分组结果已复制"); });
            copy.Location = new Point(390, 458);
            var save = Button("保存TXT", false, delegate { SaveResult(); });
            save.Location = new Point(506, 458);

            Body.Controls.Add(heading); Body.Controls.Add(names); Body.Controls.Add(byCount); Body.Controls.Add(byMembers);
            Body.Controls.Add(amount); Body.Controls.Add(generate); Body.Controls.Add(outputLabel); Body.Controls.Add(result);
            Body.Controls.Add(copy); Body.Controls.Add(save);
            // Runs once so the window opens with the sample list already grouped.
            Generate();
        }

        private void Generate()
        {
            // Distinct removes repeated names, so a duplicated line counts as one student.
            var students = Lines(names.Text).Distinct().ToList();
            // Fewer than two unique names shows a message and leaves the previous result
            // unchanged.
            if (students.Count < 2) { MessageBox.Show("请至少输入两名学生。", Text); return; }
            // Fisher–Yates shuffle: walking from the last index down, each slot swaps with a
            // random index from 0 to i inclusive, so every ordering is equally likely.
            for (var i = students.Count - 1; i > 0; i--) { var j = random.Next(i + 1); var temp = students[i]; students[i] = students[j]; students[j] = temp; }
            // Count mode clamps to the student total, so 8 students with 10 groups gives 8 groups
            // of one. Size mode rounds the group count up: 8 students at 3 per group gives
            // ceil(2.67) = 3 groups.
            var groupCount = byCount.Checked ? Math.Min((int)amount.Value, students.Count) : (int)Math.Ceiling(students.Count / (double)amount.Value);
            var groups = new List<List<string>>();
            for (var i = 0; i < groupCount; i++) groups.Add(new List<string>());
            // Round-robin dealing keeps group sizes within one of each other, so size mode is
            // approximate: 10 students at 4 per group gives 3 groups sized 4, 3, 3 rather than 4,
            // 4, 2.
            for (var i = 0; i < students.Count; i++) groups[i % groupCount].Add(students[i]);
            var output = new StringBuilder();
            // Each group becomes a header with its size, the names joined on one line, and a blank
            // separator line.
            for (var i = 0; i < groups.Count; i++) output.AppendLine("第" + (i + 1) + "组（" + groups[i].Count + "人）").AppendLine(string.Join("、", groups[i])).AppendLine();
            // Trim removes the trailing blank lines left by the last group.
            result.Text = output.ToString().Trim();
            SetStatus("已将 " + students.Count + " 名学生分为 " + groupCount + " 组");
        }

        private void SaveResult()
        {
            var dialog = new SaveFileDialog { Filter = "TXT 文本|*.txt", FileName = "随机分组结果.txt" };
            // A cancelled dialog does nothing; otherwise the result text is written to the chosen
            // path through ToolIO.WriteUtf8 and the path is shown in the status line.
            if (dialog.ShowDialog() == DialogResult.OK) { ToolIO.WriteUtf8(dialog.FileName, result.Text); SetStatus("已保存到 " + dialog.FileName); }
        }
    }

    /// <summary>
    /// Draws one or more integers from an inclusive range, optionally without repeats, and keeps a
    /// timestamped history of draws.
    /// </summary>
    internal sealed class RandomNumberForm : ToolForm
    {
        private readonly NumericUpDown minimum = new NumericUpDown();
        private readonly NumericUpDown maximum = new NumericUpDown();
        private readonly NumericUpDown count = new NumericUpDown();
        private readonly CheckBox unique = new CheckBox();
        private readonly Label result = new Label();
        private readonly ListBox history = new ListBox();
        private readonly Random random = new Random();

        internal RandomNumberForm() : base("随机数字生成器", "在指定范围内抽取一个或多个数字，可选择不重复。", 780, 600)
        {
            var minLabel = Caption("最小值"); minLabel.Location = new Point(0, 0);
            minimum.Location = new Point(0, 28); minimum.Minimum = -999999; minimum.Maximum = 999999; minimum.Value = 1; minimum.Width = 130;
            var maxLabel = Caption("最大值"); maxLabel.Location = new Point(155, 0);
            maximum.Location = new Point(155, 28); maximum.Minimum = -999999; maximum.Maximum = 999999; maximum.Value = 50; maximum.Width = 130;
            var countLabel = Caption("抽取数量"); countLabel.Location = new Point(310, 0);
            count.Location = new Point(310, 28); count.Minimum = 1; count.Maximum = 1000; count.Value = 1; count.Width = 130;
            unique.Text = "数字不重复"; unique.Checked = true; unique.Location = new Point(465, 28); unique.AutoSize = true;
            var draw = Button("开始抽取", true, delegate { DrawNumbers(); });
            draw.Location = new Point(585, 20);

            result.Text = "—";
            result.Font = new Font("Segoe UI", 46f, FontStyle.Bold);
            result.TextAlign = ContentAlignment.MiddleCenter;
            result.BorderStyle = BorderStyle.FixedSingle;
            result.Location = new Point(0, 94); result.Size = new Size(500, 276);
            result.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            history.Location = new Point(520, 94); history.Size = new Size(204, 276);
            history.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            var historyCaption = Caption("抽取记录"); historyCaption.Location = new Point(520, 68);
            var copy = Button("复制本次结果", false, delegate { Copy(result.Text); SetStatus("结果已复制"); });
            copy.Location = new Point(0, 392);
            var clear = Button("清空记录", false, delegate { history.Items.Clear(); SetStatus("记录已清空"); });
            clear.Location = new Point(140, 392);

            Body.Controls.Add(minLabel); Body.Controls.Add(maxLabel); Body.Controls.Add(countLabel);
            Body.Controls.Add(minimum); Body.Controls.Add(maximum); Body.Controls.Add(count); Body.Controls.Add(unique);
            Body.Controls.Add(draw); Body.Controls.Add(result); Body.Controls.Add(historyCaption); Body.Controls.Add(history);
            Body.Controls.Add(copy); Body.Controls.Add(clear);
        }

        /// <summary>
        /// Reads the three inputs, validates them, draws the numbers, then updates the display, the
        /// history and the status line.
        /// </summary>
        private void DrawNumbers()
        {
            var minimumValue = (int)minimum.Value;
            var maximumValue = (int)maximum.Value;
            var countValue = (int)count.Value;
            // Reversed bounds are swapped instead of rejected, so min 50 and max 1 draws from 1 to
            // 50.
            if (maximumValue < minimumValue) { var temp = minimumValue; minimumValue = maximumValue; maximumValue = temp; }
            // Counts the inclusive range in long arithmetic, e.g. 1 to 50 gives 50 values.
            var available = (long)maximumValue - minimumValue + 1L;
            // Rejecting a unique request larger than the range is what guarantees the redraw loop
            // below can finish.
            if (unique.Checked && countValue > available) { MessageBox.Show("抽取数量不能超过可用数字总数。", Text); return; }
            var numbers = new List<int>();
            if (unique.Checked)
            {
                var set = new HashSet<int>();
                // Rejection sampling: values already drawn are thrown away and redrawn. The upper
                // bound is maximum+1 because Random.Next excludes its upper limit, and the input
                // cap of 999999 keeps that addition from overflowing.
                while (numbers.Count < countValue) { var value = random.Next(minimumValue, maximumValue + 1); if (set.Add(value)) numbers.Add(value); }
            }
            else
            {
                for (var i = 0; i < countValue; i++) numbers.Add(random.Next(minimumValue, maximumValue + 1));
            }
            // The font shrinks as the draw grows: up to 4 numbers use 46 pt, 5 to 12 use 28 pt,
            // more use 18 pt.
            result.Font = new Font("Segoe UI", countValue <= 4 ? 46f : countValue <= 12 ? 28f : 18f, FontStyle.Bold);
            result.Text = string.Join("  ", numbers);
            // Inserting at index 0 keeps the newest draw at the top of the history list.
            history.Items.Insert(0, DateTime.Now.ToString("HH:mm:ss") + "  " + string.Join(", ", numbers));
            SetStatus("已从 " + minimumValue + " 至 " + maximumValue + " 中抽取 " + countValue + " 个数字");
        }
    }

    /// <summary>
    /// Shows the time left until a chosen date and time, refreshed every second and switching to a
    /// red expired message once it passes.
    /// </summary>
    internal sealed class DeadlineForm : ToolForm
    {
        private readonly TextBox eventName = new TextBox();
        private readonly DateTimePicker deadline = new DateTimePicker();
        private readonly Label eventLabel = new Label();
        private readonly Label countdown = new Label();
        /// <summary>
        /// Resolves to the Windows Forms timer, whose Tick runs on the UI thread, so the handler
        /// can update labels directly.
        /// </summary>
        private readonly Timer timer = new Timer();

        internal DeadlineForm() : base("截止日期倒计时", "设置考试、活动或材料提交时间，持续显示剩余天数。", 820, 540)
        {
            var nameLabel = Caption("事件名称");
            nameLabel.Location = new Point(0, 0);
            eventName.Location = new Point(0, 28); eventName.Size = new Size(250, 30); eventName.Text = "期末考试";
            var deadlineLabel = Caption("截止时间");
            deadlineLabel.Location = new Point(275, 0);
            // The default deadline is one week after the form was created.
            deadline.Location = new Point(275, 28); deadline.Size = new Size(260, 30); deadline.Format = DateTimePickerFormat.Custom; deadline.CustomFormat = "yyyy年MM月dd日 HH:mm"; deadline.Value = DateTime.Now.AddDays(7);
            var update = Button("更新倒计时", true, delegate { UpdateCountdown(); });
            update.Location = new Point(560, 20);

            eventLabel.TextAlign = ContentAlignment.MiddleCenter;
            eventLabel.ForeColor = Muted;
            eventLabel.Font = new Font("Microsoft YaHei UI", 14f);
            eventLabel.Location = new Point(0, 96); eventLabel.Size = new Size(764, 38);
            countdown.TextAlign = ContentAlignment.MiddleCenter;
            countdown.Font = new Font("Microsoft YaHei UI", 36f, FontStyle.Bold);
            countdown.Location = new Point(0, 138); countdown.Size = new Size(764, 170);
            countdown.BorderStyle = BorderStyle.FixedSingle;
            var hint = Caption("窗口可以保持在大屏上；时间到后会自动显示“已到截止时间”。");
            hint.Location = new Point(0, 330);

            Body.Controls.Add(nameLabel); Body.Controls.Add(eventName); Body.Controls.Add(deadlineLabel); Body.Controls.Add(deadline); Body.Controls.Add(update);
            Body.Controls.Add(eventLabel); Body.Controls.Add(countdown); Body.Controls.Add(hint);
            // The timer keeps refreshing once per second for the life of the form, so the update
            // button only forces an immediate refresh.
            timer.Interval = 1000;
            timer.Tick += delegate { UpdateCountdown(); };
            timer.Start();
            // While typing, the label shows the trimmed name; a blank name shows nothing until the
            // next refresh replaces it with the placeholder title.
            eventName.TextChanged += delegate { eventLabel.Text = eventName.Text.Trim(); };
            UpdateCountdown();
        }

        private void UpdateCountdown()
        {
            var title = eventName.Text.Trim();
            eventLabel.Text = title.Length == 0 ? "未命名事件" : title;
            var time = deadline.Value - DateTime.Now;
            // A deadline at or before now shows the red expired message; it stays until the picker
            // is moved to a later time, since each tick rechecks.
            if (time <= TimeSpan.Zero)
            {
                countdown.Text = "已到截止时间";
                countdown.ForeColor = Color.FromArgb(190, 40, 40);
                SetStatus("截止时间已到");
                return;
            }
            // The colour is reset on every refresh because an earlier expired state may have left
            // it red.
            countdown.ForeColor = Ink;
            // For example, a deadline 2 days 5 hours 30 minutes away displays "2天 5小时 30分".
            countdown.Text = FormatDuration(time);
            SetStatus("截止时间：" + deadline.Value.ToString("yyyy-MM-dd HH:mm"));
        }
    }
}
