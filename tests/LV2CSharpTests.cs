/*
 * Each test gets a fresh empty temporary .vi file, a labview process started on it, and a shown
 * form holding a docked panel. The tests then check that LV2CSharp opens, embeds, resizes and
 * closes that VI window, reading its parent and geometry through xwininfo.
 */
namespace LV2CSharp.Tests
{
    using System;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows.Forms;
    using Xunit;

    public class LV2CSharpTests : IDisposable
    {
        /// <summary>
        /// A random name gives each test instance its own file and window title, so FindWindow by
        /// file name matches only this test's window.
        /// </summary>
        private readonly string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".vi");
        private readonly Process labview;
        private readonly Form form = new Form();
        private readonly Panel panel = new Panel { Dock = DockStyle.Fill };

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        public LV2CSharpTests()
        {
            // The file must exist, because the constructor rejects a missing VI.
            File.WriteAllText(path, "");
            labview = Process.Start(new ProcessStartInfo("../../../../stubs/labview", path) { UseShellExecute = false });
            // Polls for up to about ten seconds (100 × 100 ms) and stops as soon as the window
            // appears; if it never appears, setup continues anyway.
            for (int i = 0; i < 100 && LV2CSharp.FindWindow(null, Path.GetFileName(path)) == 0; i++)
            {
                Thread.Sleep(100);
            }
            form.Controls.Add(panel);
            form.Show();
        }

        public void Dispose()
        {
            if (!labview.HasExited)
            {
                labview.Kill();
            }
            form.Dispose();
        }

        [Fact]
        public void MissingVIThrows()
        {
            Exception error = Assert.Throws<Exception>(() => new LV2CSharp(path + ".missing.vi"));
            Assert.Equal("VI 文件不存在", error.Message);
        }

        [Fact]
        public void OpenFindsTheVIWindow()
        {
            LV2CSharp vi = new LV2CSharp(path);
            Assert.Equal(Path.GetFileName(path), vi.VIName);
            Assert.Equal(path, vi.VIPath);
            Assert.Equal((IntPtr)LV2CSharp.FindWindow(null, vi.VIName), vi.VIWindowHandle);
        }

        [Fact]
        public void AddVI2PanelEmbedsWithoutFrame()
        {
            LV2CSharp vi = new LV2CSharp(path);
            vi.AddVI2Panel(panel);
            string info = WindowInfo(vi.VIWindowHandle);
            // The trailing space stops a shorter id from matching as the prefix of a longer one.
            Assert.Contains("Parent window id: 0x" + panel.Handle.ToString("x") + " ", info);
            Assert.Contains("Width: " + panel.Width + "\n  Height: " + panel.Height + "\n", info);
            // Index -16 reads the window style, which must have neither the caption bits nor the
            // thick-frame bit set.
            Assert.Equal(0, GetWindowLong(vi.VIWindowHandle, -16) & (int)(0xC00000 | LV2CSharp.WS_THICKFRAME)); // WS_CAPTION | WS_THICKFRAME
        }

        [Fact]
        public void ResizeControlFitsTheNewSize()
        {
            LV2CSharp vi = new LV2CSharp(path);
            vi.AddVI2Panel(panel);
            // The docked panel follows the form's client area, so it becomes 321 × 123.
            form.ClientSize = new Size(321, 123);
            vi.ResizeControl(panel);
            Assert.Contains("Width: 321\n  Height: 123\n", WindowInfo(vi.VIWindowHandle));
        }

        [Fact]
        public void CloseVIEndsLabVIEW()
        {
            LV2CSharp vi = new LV2CSharp(path);
            vi.AddVI2Panel(panel);
            vi.CloseVI();
            Assert.True(labview.WaitForExit(5000));
        }

        [Fact]
        public void AddVI2PanelFailsWhenTheVIIsClosed()
        {
            LV2CSharp vi = new LV2CSharp(path);
            labview.Kill();
            // Waiting for exit ensures the VI window is gone before AddVI2Panel runs.
            labview.WaitForExit();
            Exception error = Assert.Throws<Exception>(() => vi.AddVI2Panel(panel));
            Assert.Equal(vi.VIName + "启动失败", error.Message);
        }

        private static string WindowInfo(IntPtr window)
        {
            Process xwininfo = Process.Start(new ProcessStartInfo("xwininfo", "-tree -stats -id " + window) { UseShellExecute = false, RedirectStandardOutput = true });
            return xwininfo.StandardOutput.ReadToEnd();
        }
    }
}
