using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace GalleRa.Tools.Tests
{
    public class ScoreboardTests
    {
        static readonly string SavedFile = Path.Combine(Ui.Temp, "GalleRa", "TeacherTools", "scoreboard.txt");

        static ScoreboardForm Open(string saved)
        {
            if (saved == null) File.Delete(SavedFile); else { Directory.CreateDirectory(Path.GetDirectoryName(SavedFile)); File.WriteAllText(SavedFile, saved); }
            var form = new ScoreboardForm();
            form.Show();
            return form;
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
                Ui.Call(grid, "ProcessDialogKey", Keys.Enter);
                Ui.Pump(300);
                Assert.Equal("A组:0", Names(form)[0]);
                Assert.StartsWith("A组\t0", File.ReadAllText(SavedFile).TrimStart('\uFEFF'));
            }
        }
    }
}
