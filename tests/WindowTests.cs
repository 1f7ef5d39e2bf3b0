using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace CyleNo.Tests
{
    public class WindowTests
    {
        // ゲーム画面でキーを押す（InitWebView2 が付けた KeyDown が動く）
        private static void PressKey(Main main, Keys key)
        {
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(main.webView2, new object[] { new KeyEventArgs(key) });
        }

        [Fact]
        public void F12_WritesScreenshotsWithoutOverwriting()
        {
            var main = Helpers.StartGame(out _);

            PressKey(main, Keys.F12);
            PressKey(main, Keys.F12);

            var files = Directory.GetFiles("screenshot").Select(Path.GetFileName).ToArray();
            Assert.Equal(2, files.Length);
            Assert.All(files, f => Assert.Matches(@"^\d{14}(\(2\))?\.png$", f));
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(Path.Combine("screenshot", files[0])).Take(4));
        }

        [Fact]
        public void F11_MenuOpensOnlyAfterContentSize_AdjusterIsSavedAndApplied()
        {
            var main = Helpers.StartGame(out _);

            PressKey(main, Keys.F11);
            Assert.False(main.contextMenuStrip1.Visible);

            main.common.jsInterface.ChangeContentSize("cb", 300, 200, 2);
            PressKey(main, Keys.F11);
            Assert.True(main.contextMenuStrip1.Visible);

            main.fixWebView2NumX.Value = 12;

            Assert.Contains("<WebView2X>12</WebView2X>", File.ReadAllText("config/sysSettings.config"));
            Assert.Equal(12, main.webView2.Left);
            Assert.Equal(600, main.webView2.Width);
            Assert.Equal(2, main.webView2.ZoomFactor);
        }

        [Fact]
        public void SendIsTr_MarksTrialInTitle()
        {
            var main = Helpers.StartGame(out _);

            main.common.jsInterface.SendIsTr(true);
            Assert.Contains("体験版", main.Text);

            main.common.jsInterface.SendIsTr(false);
            Assert.Equal("CyleNo", main.Text);
        }
    }
}
