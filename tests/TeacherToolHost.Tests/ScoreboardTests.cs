/*
 * Tests the scoreboard, whose teams and scores persist as tab-separated name and score lines. Open
 * either deletes the saved file, so the board starts from its defaults, or seeds it with given
 * text, and then opens the board through the host. Names reads the grid as "name:score" from cells
 * 1 and 2, so tests compare both the displayed order and the file.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace GalleRa.Tools.Tests
{
    public class ScoreboardTests
    {
        /// <summary>
        /// The file sits under Ui.Temp because Ui points XDG_DATA_HOME there.
        /// </summary>
        static readonly string SavedFile = Path.Combine(Ui.Temp, "GalleRa", "TeacherTools", "scoreboard.txt");

        static ScoreboardForm Open(string saved)
        {
            if (saved == null) File.Delete(SavedFile); else { Directory.CreateDirectory(Path.GetDirectoryName(SavedFile)); File.WriteAllText(SavedFile, saved); }
            return Ui.Open<ScoreboardForm>("课堂计分板");
        }

        static string[] Names(ScoreboardForm form)
        {
            return Ui.All<DataGridView>(form).Single().Rows.Cast<DataGridViewRow>().Select(r => r.Cells[1].Value + ":" + r.Cells[2].Value).ToArray();
        }

        [Fact]
        public void RenamingATeamWithEnterKeepsSortsAndSavesTheName()
        {
            using (var form = Open(null))
            {
                var grid = Ui.All<DataGridView>(form).Single();
                grid.Focus();
                grid.CurrentCell = grid.Rows[2].Cells[1];
                grid.BeginEdit(true);
                grid.EditingControl.Text = "A组";
                // Sends Enter through ProcessDialogKey by reflection, as a key press would, to
                // commit the edit; the pump then lets the form re-sort and save.
                Ui.Call(grid, "ProcessDialogKey", Keys.Enter);
                Ui.Pump(300);
                // All scores are 0, so "A组" sorts first by name.
                Assert.Equal("A组:0", Names(form)[0]);
                // The file may begin with a UTF-8 byte order mark, which is trimmed before
                // comparing.
                Assert.StartsWith("A组\t0", File.ReadAllText(SavedFile).TrimStart('\uFEFF'));
            }
        }

        static void Select(ScoreboardForm form, string team)
        {
            var grid = Ui.All<DataGridView>(form).Single();
            // Selecting cell 0 of the team's row makes that row current for the score buttons and
            // keys.
            grid.CurrentCell = grid.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells[1].Value == team).Cells[0];
        }

        [Fact]
        public void TeamsAreScoredAddedDeletedCopiedAndResetAndStaySaved()
        {
            using (var form = Open(null))
            {
                Assert.Equal(Enumerable.Range(1, 6).Select(i => "第" + i + "组:0"), Names(form));
                Select(form, "第3组");
                Ui.Click(form, "+5 分");
                Select(form, "第4组");
                // The plus key on the number pad adds one point to the current team; Answer
                // dismisses any message box it might raise.
                Ui.Answer(() => Ui.Call(form, "OnKeyDown", new KeyEventArgs(Keys.Add)));
                Ui.Answer(() => Ui.Call(form, "OnKeyDown", new KeyEventArgs(Keys.Add)));  // the selection stays on 第4组
                Select(form, "第3组");
                Ui.Click(form, "-1 分");
                Ui.Click(form, "新增小组");
                // Trace: 第3组 gets +5 then −1, giving 4; 第4组 gets two +1s, giving 2. The zero-score
                // teams, including the new 第7组, follow in name order.
                Assert.Equal(new[] { "第3组:4", "第4组:2", "第1组:0", "第2组:0", "第5组:0", "第6组:0", "第7组:0" }, Names(form));
                Select(form, "第7组");
                // "Yes" answers the delete confirmation.
                Ui.Click(form, "删除小组", "Yes");
                Assert.Equal(6, Names(form).Length);
                // A second window loads the saved file, so both must show the same rows.
                using (var reopened = Ui.Open<ScoreboardForm>("课堂计分板")) Assert.Equal(Names(form), Names(reopened));

                Ui.Click(form, "复制排名");
                Assert.StartsWith(string.Join(Environment.NewLine, "1. 第3组：4 分", "2. 第4组：2 分", "3. 第1组：0 分"), Clipboard.GetText());
                Ui.Click(form, "全部清零", "Yes");
                Assert.All(Names(form), x => Assert.EndsWith(":0", x));

                Ui.All<DataGridView>(form).Single().CurrentCell = null;
                // With no current cell, the score buttons show a message instead of changing
                // anything.
                Assert.Equal("请先选择一个小组。", Ui.Click(form, "+1 分"));
            }
        }

        [Fact]
        public void LoadingSkipsMalformedLinesAndSortsByScoreThenName()
        {
            using (var form = Open("Bea\t3\r\nbad line\r\nAbe\t3\r\nCy\tx\r\nDee\t7"))
            {
                // "bad line" has no tab and "Cy\tx" has no number, so both are skipped. Bea and
                // Abe tie at 3 and are ordered by name.
                Assert.Equal(new[] { "Dee:7", "Abe:3", "Bea:3" }, Names(form));
                // The file is rewritten right after loading, in sorted order, joined by CRLF with
                // no trailing newline.
                Assert.Equal("Dee\t7\r\nAbe\t3\r\nBea\t3", File.ReadAllText(SavedFile).TrimStart('\uFEFF'));
            }
        }
    }
}
