/*
 * Exercises JsInterface through a started Main. xUnit builds a new instance per test, so each test
 * gets its own temp folder and Main, which is disposed afterwards. JsInterface replies by calling
 * a page callback; the WebView2 stub prints that script, and Answer reads the last one back for
 * comparison with Cb plus arguments. Calls that open a dialog are answered by
 * Helpers.AnswerFileDialog, which is registered before the call.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace CyleNo.Tests
{
    public class JsInterfaceTests : IDisposable
    {
        /// <summary>
        /// Every reply is expected to use this callback, because each call passes "cb" as its first
        /// argument.
        /// </summary>
        private const string Cb = "tWgm.tGameWindows.callBacks[\"cb\"]";

        private readonly Main main;
        private readonly JsInterface a;
        private readonly StringWriter output;

        public JsInterfaceTests()
        {
            this.main = Helpers.StartGame(out this.output);
            this.a = this.main.common.jsInterface;
        }

        public void Dispose()
        {
            this.main.Dispose();
        }

        // stand-in が最後に出したコールバック
        private string Answer
        {
            get
            {
                string text = this.output.ToString();
                // The last "tWgm." marks the newest reply, and removing "\r" lets multi-line JSON
                // compare with "\n". With no reply in the output, LastIndexOf gives -1 and
                // Substring throws.
                return text.Substring(text.LastIndexOf("tWgm.")).Trim().Replace("\r", "");
            }
        }

        [Fact]
        public void SaveData_WriteListReadHeaderDelete()
        {
            // The header checked below is the text before the "#=>key<=#" marker.
            this.a.SetSaveData("cb", "tbrg_1", "冒険者#=>key<=#本文");
            Assert.Equal(Cb + "(true);", this.Answer);
            // A .txt file in save must not appear in the list.
            File.WriteAllText("save/tbrg_other.txt", "");

            this.a.GetSaveList("cb");
            Assert.Equal(Cb + "(true, [\n  \"tbrg_1\"\n]);", this.Answer);

            this.a.GetSaveData("cb", "tbrg_1");
            Assert.Equal(Cb + "(true, \"冒険者#=>key<=#本文\");", this.Answer);

            this.a.GetSaveDataHeader("cb", "tbrg_1");
            Assert.Equal(Cb + "(true, \"冒険者\");", this.Answer);

            this.a.DeleteSaveData("cb", "tbrg_1");
            Assert.Equal(Cb + "(true);", this.Answer);
            Assert.False(File.Exists("save/tbrg_1.tbrgsv"));
        }

        [Fact]
        public void SaveData_BadNameMissingFileOrNoMarker_AnswerFalse()
        {
            File.WriteAllText("save/tbrg_plain.tbrgsv", "no markers");
            // Rejected cases: a name with a folder part, an upper-case name, a missing file and a
            // file without the marker. Each must answer false.
            foreach (Action call in new Action[] {
                () => this.a.SetSaveData("cb", "../tbrg_1", "x"),
                () => this.a.GetSaveData("cb", "TBRG_1"),
                () => this.a.GetSaveData("cb", "tbrg_none"),
                () => this.a.GetSaveDataHeader("cb", "tbrg_none"),
                () => this.a.GetSaveDataHeader("cb", "tbrg_plain"),
                () => this.a.DeleteSaveData("cb", "tbrg_none") })
            {
                call();
                Assert.Equal(Cb + "(false);", this.Answer);
            }
            // Only the plain file remains, so no call created or deleted anything.
            Assert.Single(Directory.GetFiles("save"));
        }

        [Fact]
        public void SetSaveData_RotatesBackupsUpToSaveBackupNum()
        {
            for (int i = 1; i <= 5; i++)
            {
                this.a.SetSaveData("cb", "tbrg_1", "v" + i);
            }
            // After five writes, backup0 holds the newest data: the backups hold v5, v4 and v3,
            // and the two older ones were dropped.
            Assert.Equal(new[] { "v5", "v4", "v3" }, Enumerable.Range(0, 3).Select(n => File.ReadAllText("save_backup/backup" + n + "-tbrg_1.tbrgsv")));
            Assert.Equal(3, Directory.GetFiles("save_backup").Length);

            this.main.common.sysSettings.SaveBackupNum = 0;
            this.a.SetSaveData("cb", "tbrg_1", "v6");
            // With SaveBackupNum at 0, the write leaves backup0 at v5, so no backup is taken or
            // shifted.
            Assert.Equal("v5", File.ReadAllText("save_backup/backup0-tbrg_1.tbrgsv"));
        }

        [Fact]
        public void ChangeContentSize_FitsTooBigWindowToScreen_ScaleZeroIsFullscreen()
        {
            var screen = Screen.FromControl(this.main).Bounds;

            // Content twice the screen size at scale 1 must stay windowed and be shrunk to a zoom
            // of at most 0.5.
            this.a.ChangeContentSize("cb", screen.Width * 2, screen.Height * 2, 1);
            Assert.Equal(Cb + "(true);", this.Answer);
            Assert.False(this.main.common.isFullscreen);
            Assert.InRange(this.main.webView2.Width, 1, screen.Width);
            Assert.InRange(this.main.webView2.ZoomFactor, 0.1, 0.5);

            // Scale 0 asks for fullscreen: the form maximizes, and half-screen content is zoomed
            // by about 2 to fill it.
            this.a.ChangeContentSize("cb", screen.Width / 2, screen.Height / 2, 0);
            Assert.True(this.main.common.isFullscreen);
            Assert.Equal(FormWindowState.Maximized, this.main.WindowState);
            Assert.Equal(2, this.main.webView2.ZoomFactor, 2);
        }

        [Fact]
        public void SendJsSysError_WritesJsErrorLog()
        {
            this.a.SendJsSysError("cb", "ReferenceError: x");

            Assert.Equal(Cb + "(true);", this.Answer);
            // The log file is named by today's date, in yyyyMMdd form, under log.
            Assert.Contains("ReferenceError: x", File.ReadAllText("log/jserror-" + DateTime.Now.ToString("yyyyMMdd") + ".txt"));
        }

        [Fact]
        public void CloseGame_ClosesWindow()
        {
            this.a.CloseGame();

            Assert.True(this.main.IsDisposed);
        }

        [Fact]
        public void MapData_ExportThenImport_CancelAnswersFalse()
        {
            string path = Path.GetFullPath("map.tbrgmp");
            // Registered before the call, because the file dialog blocks inside ExportMapData
            // until the timer answers it.
            Helpers.AnswerFileDialog(path);
            this.a.ExportMapData("cb", "{\"map\":1}");
            Assert.Equal(Cb + "(true);", this.Answer);
            Assert.Equal("{\"map\":1}", File.ReadAllText(path));

            Helpers.AnswerFileDialog(path);
            this.a.ImportMapData("cb");
            // The imported text comes back as a JSON string, so its quotes are escaped.
            Assert.Equal(Cb + "(true, \"{\\\"map\\\":1}\");", this.Answer);

            Helpers.AnswerFileDialog(null);
            this.a.ImportMapData("cb");
            Assert.Equal(Cb + "(false);", this.Answer);
        }

        [Fact]
        public void ExportMyAdventurerCharactor_HiddenPasswordLeftEmpty_AnswersFalse()
        {
            // No dialog answer is registered, so a false reply also shows that the call returned
            // without waiting on a dialog.
            this.a.ExportMyAdventurerCharactor("cb", "{}", null, null, null);

            Assert.Equal(Cb + "(false);", this.Answer);
        }

        [Fact]
        public void Charactor_ImportThenOverwrite_MovesFilesIntoGame()
        {
            foreach (var dir in new[] { "game/mydata/face", "game/mydata/chipset/2", "game/mydata/talk" })
            {
                Directory.CreateDirectory(dir);
            }
            string path = Path.GetFullPath("c.tbrgch");
            using (var bmp = new System.Drawing.Bitmap(2, 2))
            using (var zip = new ZipOutputStream(File.Create(path)))
            {
                var png = new MemoryStream();
                bmp.Save(png, System.Drawing.Imaging.ImageFormat.Png);
                // The archive holds data.json, face.png, chipset.png and talk.txt. talk.txt
                // contains a backtick, "${" and a backslash to test escaping.
                foreach (var entry in new[] { Tuple.Create("data.json", Encoding.UTF8.GetBytes("{}")), Tuple.Create("face.png", png.ToArray()), Tuple.Create("chipset.png", png.ToArray()), Tuple.Create("talk.txt", Encoding.UTF8.GetBytes("やあ`${名前}`\\n")) })
                {
                    zip.PutNextEntry(new ZipEntry(entry.Item1));
                    zip.Write(entry.Item2, 0, entry.Item2.Length);
                }
            }

            Helpers.AnswerFileDialog(path);
            this.a.ImportMyAdventurerCharactor("cb");
            // Splitting on quotes puts each quoted value at an odd index. Index 3 is the name used
            // by later calls, 7 and 9 must match because face.png and chipset.png hold the same
            // bytes, and 11 is talk.txt in Base64.
            string[] answer = this.Answer.Split('"');
            Assert.Equal(Cb + "(true, ", answer[0] + "\"" + answer[1] + "\"" + answer[2]);
            Assert.Equal("e30=", answer[5]);
            Assert.Equal(answer[7], answer[9]);
            Assert.Equal(Convert.ToBase64String(Encoding.UTF8.GetBytes("やあ`${名前}`\\n")), answer[11]);

            this.a.OverwriteMyAdventurerCharactorData("cb", "other", "f1", null, "t1", 3);
            Assert.Equal(Cb + "(false);", this.Answer);

            // 名前に含まれるフォルダで mydata の各フォルダの外には書かない
            foreach (Action call in new Action[] {
                () => this.a.OverwriteMyAdventurerCharactorData("cb", answer[3], "../f1", null, null, -1),
                () => this.a.OverwriteMyAdventurerCharactorData("cb", answer[3], null, "c_.._2", null, -1),
                () => this.a.OverwriteMyAdventurerCharactorData("cb", answer[3], null, null, "../t1", -1) })
            {
                call();
                Assert.Equal(Cb + "(false);", this.Answer);
            }
            // Names with folder parts are refused, and nothing was written anywhere under game.
            Assert.Empty(Directory.GetFiles("game", "*", SearchOption.AllDirectories));

            // The last argument, 3, is written as [3] into talk/_LINK.js.
            this.a.OverwriteMyAdventurerCharactorData("cb", answer[3], "f1", null, "t1", 3);
            Assert.Equal(Cb + "(true);", this.Answer);
            Assert.True(File.Exists("game/mydata/face/f1.png"));
            // talk.txt becomes a template literal: each backtick turns into \`, $ into \$ and the
            // backslash is doubled, so ${名前} is not evaluated.
            Assert.Equal("var LOADDATA = `\nやあ\\`\\${名前}\\`\\\\n\n`;", File.ReadAllText("game/mydata/talk/t1.js"));
            Assert.StartsWith("var LOADDATA = [3];", File.ReadAllText("game/mydata/talk/_LINK.js"));
        }
    }
}
