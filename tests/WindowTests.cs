/*
 * Tests of the running game window, each with its own Main from Helpers.StartGame that xUnit
 * disposes through Dispose. Key presses go through the protected Control.OnKeyDown on webView2,
 * called by reflection, which raises its KeyDown handlers. The tests cover F12 screenshots, the
 * F11 menu with the X offset control, and the trial marker in the title.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace CyleNo.Tests
{
    public class WindowTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test, so no test shares a Main with another.
        /// </summary>
        private readonly Main main = Helpers.StartGame(out _);

        public void Dispose()
        {
            this.main.Dispose();
        }

        // ゲーム画面でキーを押す（InitWebView2 が付けた KeyDown が動く）
        private void PressKey(Keys key)
        {
            // OnKeyDown is protected, so reflection raises KeyDown without a real keyboard event.
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(this.main.webView2, new object[] { new KeyEventArgs(key) });
        }

        [Fact]
        public void F12_WritesScreenshotsWithoutOverwriting()
        {
            this.PressKey(Keys.F12);
            // Two presses in quick succession give the same 14-digit name, so the second file must
            // take a (2) suffix instead of overwriting.
            this.PressKey(Keys.F12);

            var files = Directory.GetFiles("screenshot").Select(Path.GetFileName).ToArray();
            Assert.Equal(2, files.Length);
            Assert.All(files, f => Assert.Matches(@"^\d{14}(\(2\))?\.png$", f));
            // The first four bytes must be the PNG signature.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(Path.Combine("screenshot", files[0])).Take(4));
        }

        [Fact]
        public void F11_MenuOpensOnlyAfterContentSize_AdjusterIsSavedAndApplied()
        {
            this.PressKey(Keys.F11);
            Assert.False(this.main.contextMenuStrip1.Visible);

            // Content is 300 by 200 at scale 2, so the expected width below is 300 × 2 = 600.
            this.main.common.jsInterface.ChangeContentSize("cb", 300, 200, 2);
            this.PressKey(Keys.F11);
            Assert.True(this.main.contextMenuStrip1.Visible);

            // Setting the control alone must both save the setting and move webView2 to left 12.
            this.main.fixWebView2NumX.Value = 12;

            Assert.Contains("<WebView2X>12</WebView2X>", File.ReadAllText("config/sysSettings.config"));
            Assert.Equal(12, this.main.webView2.Left);
            Assert.Equal(600, this.main.webView2.Width);
            Assert.Equal(2, this.main.webView2.ZoomFactor);
        }

        [Fact]
        public void SendIsTr_MarksTrialInTitle()
        {
            // true adds 体験版 to the title, and false restores plain CyleNo.
            this.main.common.jsInterface.SendIsTr(true);
            Assert.Contains("体験版", this.main.Text);

            this.main.common.jsInterface.SendIsTr(false);
            Assert.Equal("CyleNo", this.main.Text);
        }
    }
}
