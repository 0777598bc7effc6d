/*
 * Tests the batch image tool through its real window. Open reaches the tool from the host button
 * and adds each image through the file dialog, which Ui answers. It checks the default output
 * folder, then points the output at a test folder. Run clicks the start button and returns any
 * message box text. That text reports how many files were written, how many were already small and
 * how many failed, with the failed names listed after it. Repeated runs into the same folder must
 * add numbered names rather than overwrite.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace GalleRa.Tools.Tests
{
    public class ImageToolkitTests
    {
        // Chooses the images through the file dialog, then sets what the folder dialog would have set.
        static ImageToolkitForm Open(string output, params string[] images)
        {
            var form = Ui.Open<ImageToolkitForm>("图片处理器");
            Choose(form, images);
            var folder = (TextBox)Ui.Field(form, "output");
            // The default output folder is a 处理后的图片 subfolder of Ui.Temp, the folder the test
            // images are drawn in.
            Assert.Equal(Path.Combine(Ui.Temp, "处理后的图片"), folder.Text);
            folder.Text = output;
            return form;
        }

        static void Choose(ImageToolkitForm form, params string[] images)
        {
            // Each path needs its own click, because the dialog is answered with one file name per
            // click.
            foreach (var image in images) Ui.Click(form, "选择图片", fileName: image);
        }

        static string Run(ImageToolkitForm form)
        {
            return Ui.Click(form, "开始批量处理");
        }

        [Fact]
        public void BatchCompressionWritesNewFilesKeepsSmallOnesAndListsFailures()
        {
            var output = Path.Combine(Ui.Temp, "compressed");
            var large = Ui.Draw("photo.png", 2400, 1600, true, ImageFormat.Png);
            var small = Ui.Draw("icon.jpg", 8, 8, false, ImageFormat.Jpeg);
            var broken = Path.Combine(Ui.Temp, "broken.png");
            File.WriteAllText(broken, "not an image");
            using (var form = Open(output, large, small, broken))
            {
                // One file compressed, one copied because it is already small, and the text file
                // is listed by name as a failure.
                var message = "处理完成：生成 1 张，原图已较小 1 张，失败 1 张\r\n\r\n以下图片处理失败：\r\nbroken.png";
                Assert.Equal(message, Run(form));
                var compressed = Path.Combine(output, "photo-压缩.jpg");
                Assert.True(new FileInfo(compressed).Length < new FileInfo(large).Length);
                Assert.Equal(File.ReadAllBytes(small), File.ReadAllBytes(Path.Combine(output, "icon-原图已较小.jpg")));
                var first = File.ReadAllBytes(compressed);
                var list = (ListBox)Ui.Field(form, "fileList");
                // Starting again and clearing the list while the batch runs change neither the batch nor its progress.
                form.BeginInvoke(new Action(() => { Run(form); Ui.Click(form, "清空"); }));
                Assert.Equal(message, Run(form));
                Assert.Empty(list.Items);
                // The first output is unchanged, so the second batch wrote " (2)" files instead of
                // overwriting.
                Assert.Equal(first, File.ReadAllBytes(compressed));
                Assert.True(File.Exists(Path.Combine(output, "photo-压缩 (2).jpg")));
                Assert.True(File.Exists(Path.Combine(output, "icon-原图已较小 (2).jpg")));
                // No " (3)" file shows that the nested start did not launch another batch.
                Assert.False(File.Exists(Path.Combine(output, "photo-压缩 (3).jpg")));

                Choose(form, large, small, broken);
                list.SelectedIndex = 0;
                Ui.Click(form, "移除选中");
                // Removing index 0 drops photo.png and keeps the remaining order.
                Assert.Equal(new[] { "icon.jpg", "broken.png" }, list.Items.Cast<string>());
                Ui.Click(form, "清空");
                Assert.Equal("请先选择图片。", Run(form));
            }
            // An empty output folder is rejected before anything is processed.
            using (var form = Open("", small)) Assert.Equal("请选择输出文件夹。", Run(form));
        }

        [Fact]
        public void ResizeKeepsTheRatioWhenAskedAndConversionChangesTheFormat()
        {
            var output = Path.Combine(Ui.Temp, "resized");
            var wide = Ui.Draw("wide.png", 400, 200, false, ImageFormat.Png);
            using (var form = Open(output, wide))
            {
                ((ComboBox)Ui.Field(form, "operation")).SelectedIndex = 1;
                ((NumericUpDown)Ui.Field(form, "width")).Value = 100;
                ((NumericUpDown)Ui.Field(form, "height")).Value = 100;
                // Index 1 is Resize. A 400×200 image fitted into 100×100 scales by min(100/400,
                // 100/200) = 0.25, giving 100×50.
                Run(form);
                using (var image = Image.FromFile(Path.Combine(output, "wide-调整尺寸.png"))) Assert.Equal(new Size(100, 50), image.Size);
                ((CheckBox)Ui.Field(form, "preserveRatio")).Checked = false;
                // Without keeping the ratio the output is exactly 100×100, and it gets " (2)"
                // because wide-调整尺寸.png already exists.
                Run(form);
                using (var image = Image.FromFile(Path.Combine(output, "wide-调整尺寸 (2).png"))) Assert.Equal(new Size(100, 100), image.Size);

                ((ComboBox)Ui.Field(form, "operation")).SelectedIndex = 2;
                ((ComboBox)Ui.Field(form, "format")).SelectedIndex = 3;
                // Index 2 is Convert, and format index 3 is expected to produce a .bmp file.
                Run(form);
                using (var image = Image.FromFile(Path.Combine(output, "wide-转换.bmp")))
                {
                    Assert.Equal(ImageFormat.Bmp.Guid, image.RawFormat.Guid);
                    // Conversion changes only the file format, not the pixel size.
                    Assert.Equal(new Size(400, 200), image.Size);
                }
            }
        }
    }
}
