/*
 * Checks the host window: it has exactly seven buttons, in the same order as the expected tool
 * types, and each click opens a window of that type whose caption equals the button text. The
 * compression self-test is driven through the program's real entry point, so the argument check
 * and the exit codes are tested along with the output files.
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
    public class HostTests
    {
        [Fact]
        public void EachButtonOpensItsTool()
        {
            using (var host = new ToolHostForm())
            {
                host.Show();
                var expected = new[] { typeof(RandomGroupForm), typeof(RandomNumberForm), typeof(DeadlineForm), typeof(FullscreenTextForm), typeof(LuckyWheelForm), typeof(ScoreboardForm), typeof(ImageToolkitForm) };
                var buttons = Ui.All<Button>(host).ToList();
                Assert.Equal(expected.Length, buttons.Count);
                for (var i = 0; i < buttons.Count; i++)
                {
                    buttons[i].PerformClick();
                    // The newest open form is taken to be the one just opened; closing it before
                    // the next click keeps that true.
                    var opened = Application.OpenForms.Cast<Form>().Last();
                    Assert.IsType(expected[i], opened);
                    Assert.Equal(buttons[i].Text, opened.Text);
                    opened.Close();
                }
            }
        }

        /// <summary>
        /// Invokes the assembly's entry point by reflection, passing the whole string array as its
        /// single argument, so the test gets the same exit code the process would.
        /// </summary>
        static int Main(params string[] args)
        {
            return (int)typeof(ToolHostForm).Assembly.EntryPoint.Invoke(null, new object[] { args });
        }

        [Fact]
        public void CompressionSelfTestShrinksLargeImagesAndKeepsSmallOnes()
        {
            var large = Ui.Draw("large.png", 2400, 1600, true, ImageFormat.Png);
            var compressed = Path.Combine(Ui.Temp, "large-out.jpg");
            Assert.Equal(0, Main("--compress-self-test", large, compressed));
            Assert.True(new FileInfo(compressed).Length < new FileInfo(large).Length);
            using (var result = Image.FromFile(compressed))
            {
                Assert.Equal(ImageFormat.Jpeg.Guid, result.RawFormat.Guid);
                // 2400×1600 scaled by 0.8 gives 1920×1280, so the 3:2 ratio is kept.
                Assert.Equal(new Size(1920, 1280), result.Size);
            }

            var small = Ui.Draw("small.jpg", 8, 8, false, ImageFormat.Jpeg);
            var copy = Path.Combine(Ui.Temp, "small-out.jpg");
            Assert.Equal(0, Main("--compress-self-test", small, copy));
            // A plain 8×8 image would not shrink, so the output must be a byte-for-byte copy of
            // the input.
            Assert.Equal(File.ReadAllBytes(small), File.ReadAllBytes(copy));

            // A missing input makes the self-test throw, which the entry point turns into exit
            // code 1.
            Assert.Equal(1, Main("--compress-self-test", Path.Combine(Ui.Temp, "missing.png"), copy));
        }
    }
}
