/*
 * Provides a batch image tool window where the user queues files, picks an output folder and runs
 * one of three modes: compress, resize or convert. ProcessAll sends each queued file through
 * ProcessOne, which decodes it, works out a target size from the mode and the numeric inputs,
 * redraws it with RenderBitmap, encodes it in memory with Encode and writes it under a free name
 * from UniquePath. The files list is the shared state behind both the list box and the batch loop.
 * ApplyOperation resets the option controls whenever the mode changes. ProcessOne never writes to
 * the source files or overwrites an existing output.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace GalleRa.Tools
{
    sealed class ImageToolkitForm : ToolForm
    {
        /// <summary>
        /// Full source paths in selection order; fileList shows only their file names at the same
        /// indices, so list positions map straight back into this list.
        /// </summary>
        readonly List<string> files = new List<string>();
        readonly ListBox fileList = new ListBox();
        readonly ComboBox operation = new ComboBox();
        readonly ComboBox format = new ComboBox();
        readonly NumericUpDown width = new NumericUpDown();
        readonly NumericUpDown height = new NumericUpDown();
        readonly NumericUpDown quality = new NumericUpDown();
        readonly CheckBox preserveRatio = new CheckBox();
        readonly Label widthLabel = new Label();
        readonly Label heightLabel = new Label();
        readonly Label qualityLabel = new Label();
        readonly Label formatLabel = new Label();
        readonly Label explanation = new Label();
        readonly TextBox output = new TextBox();
        readonly ProgressBar progress = new ProgressBar();
        /// <summary>
        /// Set while the batch loop runs; that loop pumps messages with Application.DoEvents, so
        /// without this flag a second click on the run button would start a nested batch.
        /// </summary>
        bool processing;

        internal ImageToolkitForm() : base("图片处理器", "一个工具完成图片压缩、尺寸调整和格式转换，原图不会被覆盖。", 980, 720)
        {
            Label operationLabel = Caption("处理方式"); operationLabel.Location = new Point(0, 0);
            operation.Location = new Point(86, -3); operation.Size = new Size(250, 30); operation.DropDownStyle = ComboBoxStyle.DropDownList;
            operation.Items.AddRange(new object[] { "智能压缩", "调整尺寸", "格式转换" }); operation.SelectedIndex = 0;

            Label listLabel = Caption("待处理图片"); listLabel.Location = new Point(0, 48);
            fileList.Location = new Point(0, 76); fileList.Size = new Size(520, 300);
            fileList.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            FlowLayoutPanel buttons = new FlowLayoutPanel { Location = new Point(0, 388), Size = new Size(520, 46), WrapContents = false };
            buttons.Controls.Add(Button("选择图片", true, delegate { SelectFiles(); }));
            buttons.Controls.Add(Button("移除选中", false, delegate { RemoveSelected(); }));
            buttons.Controls.Add(Button("清空", false, delegate { files.Clear(); RefreshList(); }));

            Panel optionsPanel = new Panel
            {
                Location = new Point(550, 48), Size = new Size(374, 386),
                Anchor = AnchorStyles.Top | AnchorStyles.Right, BorderStyle = BorderStyle.FixedSingle
            };
            ConfigureLabel(formatLabel, "输出格式", 18, 18); ConfigureCombo(format, 18, 44);
            format.Items.AddRange(new object[] { "保持原格式", "JPG（体积更小）", "PNG（支持透明）", "BMP" });

            ConfigureLabel(widthLabel, "最长边限制（像素）", 18, 91); ConfigureNumber(width, 18, 117, 1, 12000, 1920);
            ConfigureLabel(heightLabel, "目标高度（像素）", 190, 91); ConfigureNumber(height, 190, 117, 1, 12000, 720);
            // Quality ranges from 10 to 100 with a default of 82, the same value the compression
            // self-test hard-codes.
            ConfigureLabel(qualityLabel, "JPG质量（1-100）", 18, 164); ConfigureNumber(quality, 18, 190, 10, 100, 82);
            preserveRatio.Text = "保持原图比例（缩放到范围内）"; preserveRatio.Checked = true;
            preserveRatio.Location = new Point(18, 238); preserveRatio.AutoSize = true;
            explanation.Location = new Point(18, 277); explanation.Size = new Size(336, 86); explanation.ForeColor = Muted;
            optionsPanel.Controls.Add(formatLabel); optionsPanel.Controls.Add(format);
            optionsPanel.Controls.Add(widthLabel); optionsPanel.Controls.Add(width);
            optionsPanel.Controls.Add(heightLabel); optionsPanel.Controls.Add(height);
            optionsPanel.Controls.Add(qualityLabel); optionsPanel.Controls.Add(quality);
            optionsPanel.Controls.Add(preserveRatio); optionsPanel.Controls.Add(explanation);

            Label folderLabel = Caption("输出文件夹"); folderLabel.Location = new Point(0, 454);
            output.Location = new Point(0, 482); output.Size = new Size(710, 30); output.ReadOnly = true;
            output.BorderStyle = BorderStyle.FixedSingle;
            Button outputButton = Button("选择文件夹", false, delegate { SelectOutput(); });
            outputButton.Location = new Point(728, 474);
            Button run = Button("开始批量处理", true, delegate { ProcessAll(); });
            run.Location = new Point(0, 530);
            progress.Location = new Point(155, 538); progress.Size = new Size(769, 20);
            progress.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            Body.Controls.Add(operationLabel); Body.Controls.Add(operation);
            Body.Controls.Add(listLabel); Body.Controls.Add(fileList); Body.Controls.Add(buttons);
            Body.Controls.Add(optionsPanel); Body.Controls.Add(folderLabel); Body.Controls.Add(output);
            Body.Controls.Add(outputButton); Body.Controls.Add(run); Body.Controls.Add(progress);
            // Handlers are attached only after every control is built, so the SelectedIndex = 0
            // set earlier fired no handler; the closing ApplyOperation call applies the starting
            // mode's defaults and visibility instead.
            operation.SelectedIndexChanged += delegate { ApplyOperation(); };
            // Keeps quality enabled only when the format choice resolves to JPG; the keep-original
            // choice yields the marker extension, so quality stays disabled there.
            format.SelectedIndexChanged += delegate { quality.Enabled = OutputExtension(SelectedOperation()) == ".jpg"; };
            ApplyOperation();
        }

        void ConfigureLabel(Label label, string text, int x, int y)
        {
            label.Text = text; label.Location = new Point(x, y); label.AutoSize = true; label.ForeColor = Muted;
        }

        void ConfigureCombo(ComboBox box, int x, int y)
        {
            box.Location = new Point(x, y); box.Size = new Size(336, 30); box.DropDownStyle = ComboBoxStyle.DropDownList;
        }

        void ConfigureNumber(NumericUpDown input, int x, int y, int min, int max, int value)
        {
            input.Location = new Point(x, y); input.Size = new Size(154, 30);
            input.Minimum = min; input.Maximum = max; input.Value = value;
        }

        ImageOperation SelectedOperation()
        {
            // Casts the combo index directly to ImageOperation, so the item order in operation
            // must match the enum's values; Math.Max turns the no-selection index -1 into 0.
            return (ImageOperation)Math.Max(0, operation.SelectedIndex);
        }

        /// <summary>
        /// Each mode switch overwrites format, width, height and quality with that mode's defaults,
        /// so values typed before the switch are lost. Setting format.SelectedIndex also fires the
        /// format handler, which updates quality.Enabled before the explicit assignment at the end
        /// does the same.
        /// </summary>
        void ApplyOperation()
        {
            ImageOperation selected = SelectedOperation();
            if (selected == ImageOperation.Compress)
            {
                format.SelectedIndex = 1; widthLabel.Text = "最长边限制（像素）"; width.Value = 1920; quality.Value = 82;
                heightLabel.Visible = false; height.Visible = false; preserveRatio.Visible = false;
                explanation.Text = "推荐输出 JPG，可显著减小照片和截图体积。若生成文件没有更小，工具会保留原图内容，不再制造更大的“压缩图”。";
            }
            else if (selected == ImageOperation.Resize)
            {
                format.SelectedIndex = 0; widthLabel.Text = "目标宽度（像素）"; width.Value = 1280; height.Value = 720;
                heightLabel.Visible = true; height.Visible = true; preserveRatio.Visible = true;
                explanation.Text = "保持比例时，图片会缩放到目标宽高范围内，不会被拉伸变形。可同时选择输出格式。";
            }
            else
            {
                format.SelectedIndex = 1; heightLabel.Visible = false; height.Visible = false;
                widthLabel.Visible = false; width.Visible = false; preserveRatio.Visible = false;
                explanation.Text = "在 JPG、PNG、BMP 之间转换。JPG 体积通常更小；需要透明背景时请选择 PNG。";
            }
            // Convert hides the width controls in its branch above, so the other two modes must
            // turn them back on here.
            if (selected != ImageOperation.Convert) { widthLabel.Visible = true; width.Visible = true; }
            qualityLabel.Visible = true; quality.Visible = true; quality.Enabled = OutputExtension(selected) == ".jpg";
            SetStatus("当前模式：" + operation.Text);
        }

        void SelectFiles()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Multiselect = true;
            dialog.Filter = "图片文件|*.jpg;*.jpeg;*.png;*.bmp;*.gif|所有文件|*.*";
            if (dialog.ShowDialog() != DialogResult.OK) return;
            foreach (string fileName in dialog.FileNames)
            {
                // Paths already queued are skipped using a case-insensitive comparison, so picking
                // the same image twice adds it only once.
                if (!files.Contains(fileName, StringComparer.OrdinalIgnoreCase)) files.Add(fileName);
            }
            // Fills in a default output folder only when none is set, using a subfolder beside the
            // first queued file, which may come from an earlier selection.
            if (string.IsNullOrWhiteSpace(output.Text) && files.Count > 0)
                output.Text = Path.Combine(Path.GetDirectoryName(files[0]), "处理后的图片");
            RefreshList();
        }

        void RemoveSelected()
        {
            // Indices line up because RefreshList rebuilds the list box from files in order; an
            // index of -1 means nothing is selected, and then nothing happens.
            if (fileList.SelectedIndex >= 0) { files.RemoveAt(fileList.SelectedIndex); RefreshList(); }
        }

        void RefreshList()
        {
            fileList.Items.Clear();
            foreach (string path in files) fileList.Items.Add(Path.GetFileName(path));
            SetStatus("已选择 " + files.Count + " 张图片");
        }

        void SelectOutput()
        {
            FolderBrowserDialog dialog = new FolderBrowserDialog();
            dialog.Description = "选择处理后图片的保存位置";
            if (dialog.ShowDialog() == DialogResult.OK) output.Text = dialog.SelectedPath;
        }

        /// <summary>
        /// Checks that files are queued and a folder is set, creates the folder, then processes the
        /// files one at a time, counting new files, fallback copies and failures for the summary
        /// message.
        /// </summary>
        void ProcessAll()
        {
            if (processing) return;
            if (files.Count == 0)
            {
                MessageBox.Show("请先选择图片。", Text); return;
            }
            if (string.IsNullOrWhiteSpace(output.Text))
            {
                MessageBox.Show("请选择输出文件夹。", Text); return;
            }
            Directory.CreateDirectory(output.Text);
            progress.Maximum = files.Count; progress.Value = 0;
            int success = 0, smaller = 0; List<string> failed = new List<string>();
            processing = true;
            // Iterates over a copy because DoEvents lets the remove and clear buttons change files
            // mid-loop, and changing a List during a foreach over it throws.
            foreach (string file in files.ToArray())
            {
                // ProcessOne returns false only for the Compress fallback copy. Any exception from
                // one file is caught here and recorded by file name, and the batch continues.
                try { if (ProcessOne(file)) success++; else smaller++; }
                catch { failed.Add(Path.GetFileName(file)); }
                // progress.Maximum equals the file count, so after the last file Value reaches
                // exactly Maximum.
                progress.Value++; Application.DoEvents();
            }
            processing = false;
            string message = "处理完成：生成 " + success + " 张" + (smaller > 0 ? "，原图已较小 " + smaller + " 张" : "") + "，失败 " + failed.Count + " 张";
            SetStatus(message);
            if (failed.Count > 0)
                MessageBox.Show(message + "\r\n\r\n以下图片处理失败：\r\n" + string.Join("\r\n", failed), Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            else
                MessageBox.Show(message + "\r\n文件保存在：" + output.Text, Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Returns true when an encoded result was written, and false when Compress found the
        /// encoding no smaller and copied the original instead. The keep-original format choice
        /// falls back to the normalized source extension, so a .gif source is written as .png.
        /// </summary>
        bool ProcessOne(string sourcePath)
        {
            ImageOperation selected = SelectedOperation();
            string sourceExtension = (Path.GetExtension(sourcePath) ?? "").ToLowerInvariant();
            string outputKind = NormalizeExtension(Path.GetExtension(sourcePath));
            string requested = OutputExtension(selected);
            if (requested == ".source") requested = outputKind;
            using (Image original = Image.FromFile(sourcePath))
            using (Bitmap source = new Bitmap(original))
            {
                // Convert keeps these source dimensions, so only the encoding changes.
                int targetWidth = source.Width, targetHeight = source.Height;
                if (selected == ImageOperation.Compress)
                {
                    int limit = (int)width.Value;
                    // Only shrinks, never enlarges, so the longer side fits the limit. A 4000x3000
                    // photo with limit 1920 gives scale 0.48 and 1920x1440, while an 800x600 image
                    // keeps scale 1.
                    double scale = Math.Min(1, (double)limit / Math.Max(source.Width, source.Height));
                    targetWidth = Math.Max(1, (int)Math.Round(source.Width * scale));
                    targetHeight = Math.Max(1, (int)Math.Round(source.Height * scale));
                }
                else if (selected == ImageOperation.Resize)
                {
                    // Without preserveRatio the exact typed size is used, and the image may be
                    // stretched.
                    targetWidth = (int)width.Value;
                    targetHeight = (int)height.Value;
                    if (preserveRatio.Checked)
                    {
                        // Takes the tighter of the two ratios so both sides fit: 4000x3000 into
                        // 1280x720 gives min(0.32, 0.24) = 0.24, hence 960x720. Unlike Compress,
                        // this path can also enlarge small images, and Math.Max keeps each side at
                        // least 1 pixel.
                        double scale = Math.Min((double)targetWidth / source.Width, (double)targetHeight / source.Height);
                        targetWidth = Math.Max(1, (int)Math.Round(source.Width * scale));
                        targetHeight = Math.Max(1, (int)Math.Round(source.Height * scale));
                    }
                }
                // Transparency is kept only for PNG output; every other format is drawn onto
                // white.
                using (Bitmap rendered = RenderBitmap(source, targetWidth, targetHeight, requested == ".png"))
                {
                    byte[] bytes = Encode(rendered, requested, (long)quality.Value);
                    string suffix = selected == ImageOperation.Resize ? "-调整尺寸" : selected == ImageOperation.Compress ? "-压缩" : "-转换";
                    string destination;
                    // Only Compress compares sizes. When the encoding is not smaller than the file
                    // on disk, the original is copied with its own extension and a distinct
                    // suffix, so compressing never yields a bigger file.
                    if (selected == ImageOperation.Compress && bytes.LongLength >= new FileInfo(sourcePath).Length)
                    {
                        destination = UniquePath(Path.Combine(output.Text, Path.GetFileNameWithoutExtension(sourcePath) + "-原图已较小" + sourceExtension));
                        File.Copy(sourcePath, destination);
                        return false;
                    }
                    // UniquePath picks an unused name, so existing files in the output folder are
                    // not overwritten.
                    destination = UniquePath(Path.Combine(output.Text, Path.GetFileNameWithoutExtension(sourcePath) + suffix + requested));
                    File.WriteAllBytes(destination, bytes);
                    return true;
                }
            }
        }

        /// <summary>
        /// Runs the Compress pipeline with its default limit of 1920 and quality of 82, without any
        /// form controls, and overwrites destinationPath. The final check throws if the result is
        /// larger than the source; the copy fallback leaves the sizes equal, which passes.
        /// </summary>
        internal static void RunCompressionSelfTest(string sourcePath, string destinationPath)
        {
            using (Image original = Image.FromFile(sourcePath))
            using (Bitmap source = new Bitmap(original))
            {
                double scale = Math.Min(1, 1920.0 / Math.Max(source.Width, source.Height));
                int targetWidth = Math.Max(1, (int)Math.Round(source.Width * scale));
                int targetHeight = Math.Max(1, (int)Math.Round(source.Height * scale));
                using (Bitmap rendered = RenderBitmap(source, targetWidth, targetHeight, false))
                {
                    byte[] bytes = Encode(rendered, ".jpg", 82);
                    if (bytes.LongLength >= new FileInfo(sourcePath).Length)
                        File.Copy(sourcePath, destinationPath, true);
                    else
                        File.WriteAllBytes(destinationPath, bytes);
                }
            }
            if (new FileInfo(destinationPath).Length > new FileInfo(sourcePath).Length)
                throw new InvalidOperationException("压缩结果大于原图。");
        }

        /// <summary>
        /// Returns a new bitmap that the caller must dispose. PNG output gets 32-bit ARGB on a
        /// transparent background so alpha survives; other formats get 24-bit RGB cleared to white,
        /// so transparent areas turn white rather than black. The source DPI is copied when both
        /// values are positive.
        /// </summary>
        static Bitmap RenderBitmap(Image image, int targetWidth, int targetHeight, bool preserveTransparency)
        {
            PixelFormat pixelFormat = preserveTransparency ? PixelFormat.Format32bppArgb : PixelFormat.Format24bppRgb;
            Bitmap result = new Bitmap(targetWidth, targetHeight, pixelFormat);
            if (image.HorizontalResolution > 0 && image.VerticalResolution > 0)
                result.SetResolution(image.HorizontalResolution, image.VerticalResolution);
            using (Graphics graphics = Graphics.FromImage(result))
            {
                graphics.Clear(preserveTransparency ? Color.Transparent : Color.White);
                graphics.CompositingQuality = CompositingQuality.HighQuality;
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.SmoothingMode = SmoothingMode.HighQuality;
                graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                graphics.DrawImage(image, 0, 0, targetWidth, targetHeight);
            }
            return result;
        }

        /// <summary>
        /// Encodes in memory so the caller can compare the byte count with the source file before
        /// anything is written. JPG uses the JPEG encoder with the given quality; .bmp gives BMP,
        /// and every other extension gives PNG.
        /// </summary>
        static byte[] Encode(Image image, string extension, long jpgQuality)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                if (extension == ".jpg")
                {
                    // First throws if no JPEG encoder is found; during a batch, that exception
                    // lands in the per-file catch in ProcessAll.
                    ImageCodecInfo codec = ImageCodecInfo.GetImageEncoders().First(delegate (ImageCodecInfo x) { return x.FormatID == ImageFormat.Jpeg.Guid; });
                    using (EncoderParameters parameters = new EncoderParameters(1))
                    {
                        parameters.Param[0] = new EncoderParameter(Encoder.Quality, jpgQuality);
                        image.Save(stream, codec, parameters);
                    }
                }
                else
                {
                    ImageFormat format = extension == ".bmp" ? ImageFormat.Bmp : ImageFormat.Png;
                    image.Save(stream, format);
                }
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Maps the format combo: index 0 returns the marker .source, which ProcessOne replaces
        /// with the source's own type; 2 is PNG, 3 is BMP, and 1 or no selection is JPG.
        /// </summary>
        string OutputExtension(ImageOperation selected)
        {
            if (format.SelectedIndex == 0) return ".source";
            if (format.SelectedIndex == 2) return ".png";
            if (format.SelectedIndex == 3) return ".bmp";
            return ".jpg";
        }

        /// <summary>
        /// Maps an extension to one the encoder handles: .jpeg becomes .jpg, .jpg, .png and .bmp
        /// pass through, and anything else, such as .gif or no extension, becomes .png.
        /// </summary>
        string NormalizeExtension(string extension)
        {
            extension = (extension ?? "").ToLowerInvariant();
            if (extension == ".jpeg") return ".jpg";
            if (extension == ".jpg" || extension == ".png" || extension == ".bmp") return extension;
            return ".png";
        }

        /// <summary>
        /// Appends a counter starting at 2 until the name is free: if photo.jpg and photo (2).jpg
        /// both exist, the result is photo (3).jpg.
        /// </summary>
        string UniquePath(string path)
        {
            if (!File.Exists(path)) return path;
            string folder = Path.GetDirectoryName(path), name = Path.GetFileNameWithoutExtension(path), extension = Path.GetExtension(path);
            int index = 2;
            while (File.Exists(Path.Combine(folder, name + " (" + index + ")" + extension))) index++;
            return Path.Combine(folder, name + " (" + index + ")" + extension);
        }
    }
}
