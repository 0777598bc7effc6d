/*
 * Lets the user type a message, choose a font size and a dark or light scheme, preview it beside
 * the editor, and then show it in a borderless, maximized, topmost modal window. The preview and
 * the full-screen view both read the same text box, number box and dark flag. They differ only in
 * that the preview caps the font size and uses Ink rather than black for light-scheme text.
 */
using System; using System.Drawing; using System.Windows.Forms;
namespace GalleRa.Tools {
 sealed class FullscreenTextForm:ToolForm {
  /// <summary>
  /// The checkbox handler is the only place that sets dark; both RenderPreview and ShowFullscreen
  /// read it.
  /// </summary>
  bool dark; readonly TextBox content=new TextBox(); readonly NumericUpDown size=new NumericUpDown(); readonly Label preview=new Label();
  internal FullscreenTextForm():base("全屏文字板","将课堂指令、问题或通知放大显示，按 Esc 退出全屏。",900,610){
   Label l=Caption("显示内容");l.Location=new Point(0,0);content.Multiline=true;content.ScrollBars=ScrollBars.Vertical;content.BorderStyle=BorderStyle.FixedSingle;content.Location=new Point(0,28);content.Size=new Size(330,292);content.Text="请完成任务后举手示意";
   Label s=Caption("字号");s.Location=new Point(0,340);size.Location=new Point(0,368);size.Minimum=28;size.Maximum=180;size.Value=72;size.Width=100;
   CheckBox k=new CheckBox{Text="黑底白字",Location=new Point(125,368),AutoSize=true};k.CheckedChanged+=(_,__)=>{dark=k.Checked;RenderPreview();};
   Button show=Button("全屏展示",true,(_,__)=>ShowFullscreen());show.Location=new Point(0,410);Button copy=Button("复制文字",false,(_,__)=>{ToolForm.Copy(content.Text);SetStatus("文字已复制");});copy.Location=new Point(120,410);
   preview.Location=new Point(365,0);preview.Size=new Size(479,450);preview.Anchor=AnchorStyles.Top|AnchorStyles.Bottom|AnchorStyles.Left|AnchorStyles.Right;preview.BorderStyle=BorderStyle.FixedSingle;preview.TextAlign=ContentAlignment.MiddleCenter;preview.Padding=new Padding(20);preview.AutoEllipsis=true;
   // These handlers are attached after the starting text is set, so the explicit RenderPreview
   // call at the end of the constructor draws the first preview.
   content.TextChanged+=(_,__)=>RenderPreview();size.ValueChanged+=(_,__)=>RenderPreview();
   Body.Controls.Add(l);Body.Controls.Add(content);Body.Controls.Add(s);Body.Controls.Add(size);Body.Controls.Add(k);Body.Controls.Add(show);Body.Controls.Add(copy);Body.Controls.Add(preview);RenderPreview();
  }
  /// <summary>
  /// The preview font is capped at 42 points so large sizes still fit the fixed preview box; for
  /// example, a chosen 72 previews at 42, while 30 previews at 30.
  /// </summary>
  void RenderPreview(){preview.Text=content.Text;preview.Font=new Font("Microsoft YaHei UI",Math.Min(42,(float)size.Value),FontStyle.Bold);preview.BackColor=dark?Color.Black:Color.White;preview.ForeColor=dark?Color.White:Ink;}
  /// <summary>
  /// KeyPreview lets the form see Esc or F11 even though the docked label fills it. ShowDialog
  /// blocks until the window closes, so the status message appears only after full screen is left.
  /// </summary>
  void ShowFullscreen(){Form f=new Form();f.FormBorderStyle=FormBorderStyle.None;f.WindowState=FormWindowState.Maximized;f.TopMost=true;f.BackColor=dark?Color.Black:Color.White;f.KeyPreview=true;var l=new Label();l.Dock=DockStyle.Fill;l.Padding=new Padding(50);l.TextAlign=ContentAlignment.MiddleCenter;l.Text=content.Text;l.ForeColor=dark?Color.White:Color.Black;l.Font=new Font("Microsoft YaHei UI",(float)size.Value,FontStyle.Bold);f.Controls.Add(l);f.KeyDown+=(_,e)=>{if(e.KeyCode==Keys.Escape||e.KeyCode==Keys.F11)f.Close();};f.ShowDialog(this);SetStatus("已退出全屏展示");}
 }
}
