/*
 * Keeps a grid of team names and integer scores and changes the selected team's score through
 * buttons or plus and minus keys. After every change, the grid is rebuilt sorted by score
 * descending and then by name, ranks are renumbered, and the teams are saved as tab-separated
 * lines to a local file. On start the file is read back, with six default teams used when no valid
 * line loads. Each method that changes teams or scores ends by calling SortAndSave.
 */
using System; using System.Drawing; using System.IO; using System.Linq; using System.Text; using System.Windows.Forms;
namespace GalleRa.Tools {
 sealed class ScoreboardForm:ToolForm {
  readonly DataGridView grid=new DataGridView();
  internal ScoreboardForm():base("课堂计分板","给课堂小组快速加减分，自动排序并保存本机记录。",940,600){
   var top=new FlowLayoutPanel{Location=new Point(0,0),Size=new Size(884,46),WrapContents=false};
   top.Controls.Add(Button("+1 分",true,(_,__)=>ChangeScore(1)));top.Controls.Add(Button("-1 分",false,(_,__)=>ChangeScore(-1)));top.Controls.Add(Button("+5 分",false,(_,__)=>ChangeScore(5)));top.Controls.Add(Button("新增小组",false,(_,__)=>AddTeam()));top.Controls.Add(Button("删除小组",false,(_,__)=>DeleteTeam()));top.Controls.Add(Button("复制排名",false,(_,__)=>CopyRanking()));top.Controls.Add(Button("全部清零",false,(_,__)=>ResetAll()));
   grid.Location=new Point(0,58);grid.Size=new Size(884,382);grid.Anchor=AnchorStyles.Top|AnchorStyles.Bottom|AnchorStyles.Left|AnchorStyles.Right;grid.AllowUserToAddRows=false;grid.AllowUserToDeleteRows=true;grid.RowHeadersVisible=false;grid.SelectionMode=DataGridViewSelectionMode.FullRowSelect;grid.BackgroundColor=Color.White;grid.BorderStyle=BorderStyle.FixedSingle;grid.AutoSizeColumnsMode=DataGridViewAutoSizeColumnsMode.Fill;
   // Rank and score are read-only, so only the team name can be edited in the grid; scores change
   // through ChangeScore and ResetAll.
   grid.Columns.Add("rank","排名");grid.Columns[0].ReadOnly=true;grid.Columns[0].FillWeight=20;grid.Columns.Add("team","小组名称");grid.Columns[1].FillWeight=55;grid.Columns.Add("score","积分");grid.Columns[2].ReadOnly=true;grid.Columns[2].FillWeight=25;
   // BeginInvoke runs SortAndSave after the edit event returns, so the rows are not cleared while
   // the grid is still finishing the edit.
   grid.CellEndEdit+=(_,__)=>BeginInvoke(new Action(SortAndSave));KeyDown+=(_,e)=>{if(e.KeyCode==Keys.Add||e.KeyCode==Keys.Oemplus)ChangeScore(1);if(e.KeyCode==Keys.Subtract||e.KeyCode==Keys.OemMinus)ChangeScore(-1);};
   Body.Controls.Add(top);Body.Controls.Add(grid);LoadTeams();
  }
  /// <summary>
  /// A line is kept only if it has exactly two tab-separated fields and an integer score. Any read
  /// error is swallowed, which leaves the defaults. The placeholder rank 0 is replaced by
  /// SortAndSave.
  /// </summary>
  void LoadTeams(){try{string f=ToolIO.LocalFile("scoreboard.txt");if(File.Exists(f))foreach(string line in File.ReadAllLines(f)){var p=line.Split('\t');int s;if(p.Length==2&&int.TryParse(p[1],out s))grid.Rows.Add(0,p[0],s);}}catch{}if(grid.Rows.Count==0)for(int i=1;i<=6;i++)grid.Rows.Add(i,"第"+i+"组",0);SortAndSave();}
  /// <summary>
  /// The name uses the row count plus one; with six rows it becomes the seventh group.
  /// </summary>
  void AddTeam(){grid.Rows.Add(0,"第"+(grid.Rows.Count+1)+"组",0);SortAndSave();}
  void DeleteTeam(){if(grid.CurrentRow==null){MessageBox.Show("请先选择要删除的小组。",Text);return;}string n=Convert.ToString(grid.CurrentRow.Cells[1].Value);if(MessageBox.Show("确定删除“"+n+"”吗？",Text,MessageBoxButtons.YesNo,MessageBoxIcon.Question)!=DialogResult.Yes)return;grid.Rows.Remove(grid.CurrentRow);SortAndSave();SetStatus("已删除“"+n+"”");}
  void ChangeScore(int delta){if(grid.CurrentRow==null){MessageBox.Show("请先选择一个小组。",Text);return;}int s=Convert.ToInt32(grid.CurrentRow.Cells[2].Value);grid.CurrentRow.Cells[2].Value=s+delta;SortAndSave();}
  /// <summary>
  /// The current row's array is kept by reference, so after sorting the same object finds its new
  /// position and the selected cell is restored in the same column. For example, A with 3 points
  /// and B with 5 become B ranked 1 and A ranked 2. Empty cells read as an empty name and a score
  /// of 0. Write errors are ignored.
  /// </summary>
  void SortAndSave(){var rows=new System.Collections.Generic.List<object[]>();object[] current=null;int column=grid.CurrentCell==null?0:grid.CurrentCell.ColumnIndex;foreach(DataGridViewRow r in grid.Rows){var x=new object[]{Convert.ToString(r.Cells[1].Value),Convert.ToInt32(r.Cells[2].Value)};if(r==grid.CurrentRow)current=x;rows.Add(x);}rows=rows.OrderByDescending(x=>(int)x[1]).ThenBy(x=>(string)x[0]).ToList();grid.Rows.Clear();for(int i=0;i<rows.Count;i++){grid.Rows.Add(i+1,rows[i][0],rows[i][1]);if(rows[i]==current)grid.CurrentCell=grid.Rows[i].Cells[column];}try{ToolIO.WriteUtf8(ToolIO.LocalFile("scoreboard.txt"),string.Join("\r\n",rows.Select(x=>x[0]+"\t"+x[1])));}catch{}SetStatus("积分已自动保存；选中小组后可使用键盘 + / - 快速计分");}
  /// <summary>
  /// Reads the rows in their displayed order, so the ranking matches the last sort.
  /// </summary>
  string Ranking(){var sb=new StringBuilder();foreach(DataGridViewRow r in grid.Rows)sb.AppendLine(r.Cells[0].Value+". "+r.Cells[1].Value+"："+r.Cells[2].Value+" 分");return sb.ToString().Trim();}
  void CopyRanking(){ToolForm.Copy(Ranking());SetStatus("当前排名已复制");}
  /// <summary>
  /// With every score at 0, the sort that follows orders the teams by name alone.
  /// </summary>
  void ResetAll(){if(MessageBox.Show("确定把所有小组积分清零吗？",Text,MessageBoxButtons.YesNo)!=DialogResult.Yes)return;foreach(DataGridViewRow r in grid.Rows)r.Cells[2].Value=0;SortAndSave();}
 }
}
