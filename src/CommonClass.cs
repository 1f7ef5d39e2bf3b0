/*
 * Provides the shared services of a WinForms host around a WebView2 control: working folders, an
 * XML settings file, text logs, sizing and positioning of the embedded view, screenshots, and
 * rotating save-data backups. The constructor creates the folders under the working directory and
 * then loads or creates the settings, recording any failure in initSuccess instead of throwing.
 * InitWebView2 must run before the screenshot and position methods, since they use CoreWebView2
 * and ZoomFactor. UpdateWebView2Position and UpdateWebView2Position_fullscreen read the user
 * offsets and zoom from sysSettings and store the computed size in the webView2Size fields for
 * other callers. The static logging helpers append to dated files in the log folder and swallow
 * their own I/O errors.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Serialization;
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;

namespace CyleNo
{
    public class CommonClass
    {
        //遅延削除日数
        public static int DEFAULT_DELETE_LOG_DAY = 3;

        public Main mainForm;
        /// <summary>
        /// Captured once in the constructor from the process working directory; all folder and
        /// settings paths built by instance methods start from it.
        /// </summary>
        public string baseDir;
        public SysSettings sysSettings;
        private string sysSettingPath;

        public string webView2DownloadUrl = "https://go.microsoft.com/fwlink/p/?LinkId=2124703";
        public string gameBasePath = "\\game\\index.html";
        public string gameBaseDirPath = "\\game\\";

        public JsInterface jsInterface;
        public int webView2SizeWidth;
        public int webView2SizeHeight;
        /// <summary>
        /// Holds the effective scale after screen fitting; the fullscreen path stores 0 here,
        /// matching the scale value that selects fullscreen in UpdateWebView2Position.
        /// </summary>
        public double webView2SizeScale;
        public bool isFullscreen;
        public bool isEnableContextMenu;

        /// <summary>
        /// Stays true only if both folder creation and settings loading succeed; the constructor
        /// does not throw on failure, so callers must check this flag.
        /// </summary>
        public bool initSuccess = true;


        public CommonClass(Main _mainForm)
        {
            this.mainForm = _mainForm;
            // Uses the working directory, not the executable's folder, so launching with a
            // different working directory moves every data folder.
            this.baseDir = Directory.GetCurrentDirectory();//実行ファイル場所

            // Folders are created first because InitSysSettings reads and writes inside the config
            // folder; both steps run even when the first one fails.
            if (!this.InitDirectory())
            {
                this.initSuccess = false;
            }

            if (!this.InitSysSettings())
            {
                this.initSuccess = false;
            }

        }

        /// <summary>
        /// WebView初期化
        /// </summary>
        public async void InitWebView2()
        {
            try
            {
                // Passing null uses the default environment; on failure the error is shown and the
                // method returns early, leaving jsInterface null and no key handler attached.
                await this.mainForm.webView2.EnsureCoreWebView2Async(null);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                return;
            }

            // The control is sized to the form's client area here; later calls to
            // UpdateWebView2Position replace this size.
            this.mainForm.webView2.Width = this.mainForm.ClientSize.Width;
            this.mainForm.webView2.Height = this.mainForm.ClientSize.Height;
            this.webView2SizeWidth = this.mainForm.webView2.Width;
            this.webView2SizeHeight = this.mainForm.webView2.Height;


            //明示的に機能をON/OFFしておく
            this.mainForm.webView2.CoreWebView2.Settings.AreDefaultScriptDialogsEnabled = false;
            // The built-in context menu is disabled so that the F11 handler below can show the
            // form's own menu instead.
            this.mainForm.webView2.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
            this.mainForm.webView2.CoreWebView2.Settings.AreDevToolsEnabled = false;
            this.mainForm.webView2.CoreWebView2.Settings.IsZoomControlEnabled = false;
            this.mainForm.webView2.CoreWebView2.Settings.IsStatusBarEnabled = false;

            // Created only after CoreWebView2 is ready and its settings are applied.
            this.jsInterface = new JsInterface(this, mainForm.webView2);

            //独自実装のコンテキストメニュー機能
            this.mainForm.webView2.KeyDown += async (sender, e) =>
            {
                //F12でスクショ
                if (e.KeyCode == Keys.F12)
                {
                    // Screenshot capture awaits the preview, so the key event is marked handled
                    // only after the file has been written.
                    await this.CaptureWebView2ScreenshotAsync();
                    e.Handled = true;
                }

                //F11でコンテキストメニュー表示
                if (e.KeyCode == Keys.F11)
                {
                    // The menu opens at the mouse cursor, not at the control's position.
                    this.mainForm.contextMenuStrip1.Show(Cursor.Position);
                    e.Handled = true;
                }
            };
        }

        /// <summary>
        /// 必要なフォルダの作成
        /// </summary>
        public bool InitDirectory()
        {
            // Each folder is attempted independently, so one failure does not stop the others; any
            // failure makes the whole result false.
            bool successFlg = true;
            string path = "";

            path = baseDir + "\\config";
            if (!Directory.Exists(path))
            {
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch
                {
                    MessageBox.Show("configフォルダの作成に失敗しました", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    successFlg = false;
                }
            }


            path = baseDir + "\\log";
            if (!Directory.Exists(path))
            {
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch
                {
                    MessageBox.Show("logフォルダの作成に失敗しました", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    successFlg = false;
                }
            }

            path = baseDir + "\\tmp";
            if (!Directory.Exists(path))
            {
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch
                {
                    MessageBox.Show("tmpフォルダの作成に失敗しました", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    successFlg = false;
                }
            }

            path = baseDir + "\\save";
            if (!Directory.Exists(path))
            {
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch
                {
                    MessageBox.Show("saveフォルダの作成に失敗しました", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    successFlg = false;
                }
            }

            path = baseDir + "\\save_backup";
            if (!Directory.Exists(path))
            {
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch
                {
                    MessageBox.Show("save_backupフォルダの作成に失敗しました", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    successFlg = false;
                }
            }

            return successFlg;
        }

        /// <summary>
        /// システム全体で使用する設定を読み込む
        /// </summary>
        /// <returns></returns>
        private bool InitSysSettings()
        {
            // Stored in a field because SaveSettings writes back to this same path.
            this.sysSettingPath = this.baseDir + "\\config\\sysSettings.config";
            // The new instance is replaced when a file is loaded, and it is also what remains in
            // sysSettings if loading fails.
            this.sysSettings = new SysSettings();
            XmlSerializer xs = new XmlSerializer(typeof(SysSettings));

            if (File.Exists(sysSettingPath))
            {
                StreamReader sr;
                try
                {
                    // UTF-8 without a byte-order mark, matching the encoding SaveSettings writes.
                    sr = new StreamReader(this.sysSettingPath, new UTF8Encoding(false));
                }
                catch
                {
                    // Opening the reader failed even though the file exists, for example because
                    // it is locked; the method stops without touching the form controls.
                    WriteError("sysSettings.config 読込エラー");
                    MessageBox.Show("sysSettings.config が見つかりませんでした", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                try
                {
                    this.sysSettings = (SysSettings)xs.Deserialize(sr);
                }
                catch (Exception e)
                {
                    // The reader is closed on this path before returning, since the close after
                    // the try block would not run.
                    sr.Close();
                    WriteError("sysSettings.config " + e.Message);
                    MessageBox.Show("設定ファイルの読み込みに失敗しました。\r\n--\r\n" + e.Message, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                sr.Close();
            }
            else
            {
                //設定ファイルがなければ初期化してファイルを生成する
                this.sysSettings.DeleteLogDay = DEFAULT_DELETE_LOG_DAY;
                // Zero offsets mean no user position override, as the position methods treat X or
                // Y of 0 as left at the origin.
                this.sysSettings.WebView2X = 0;
                this.sysSettings.WebView2Y = 0;
                this.sysSettings.WebView2Scale = 1;
                this.sysSettings.SaveBackupNum = 3;

                // Writes the defaults at once so later runs find the file.
                this.SaveSettings();
            }

            // Copies the loaded or default position and zoom into the form's numeric controls;
            // this runs only when loading succeeded or defaults were created.
            this.mainForm.fixWebView2NumX.Value = this.sysSettings.WebView2X;
            this.mainForm.fixWebView2NumY.Value = this.sysSettings.WebView2Y;
            this.mainForm.fixWebView2NumScale.Value = this.sysSettings.WebView2Scale;

            return true;
        }

        public bool SaveSettings()
        {
            XmlSerializer xs = new XmlSerializer(typeof(SysSettings));
            // Opened with append set to false, so the file is overwritten on each save.
            StreamWriter sw = new StreamWriter(this.sysSettingPath, false, new UTF8Encoding(false));
            xs.Serialize(sw, this.sysSettings);
            sw.Close();
            return true;
        }

        /// <summary>
        /// Builds a random string of cnt characters whose first character is always a lowercase
        /// letter and whose others may be letters or digits; cnt of 0 gives an empty string.
        /// </summary>
        public string GetPwd(int cnt)
        {
            string lowerCaseAll = "abcdefghijklmnopqrstuvwxyz";
            string lowerCaseAndDigits = "abcdefghijklmnopqrstuvwxyz0123456789";

            StringBuilder result = new StringBuilder();

            // Uses the cryptographic generator, drawing four fresh bytes for each character.
            using (var rng = RandomNumberGenerator.Create())
            {
                byte[] buf = new byte[4];
                for (int i = 0; i < cnt; i++)
                {
                    int len = i == 0 ? lowerCaseAll.Length : lowerCaseAndDigits.Length;
                    rng.GetBytes(buf);
                    // Reduces the 32-bit value modulo the alphabet size, 26 for the first position
                    // and 36 afterwards, to pick an index.
                    int index = (int)(BitConverter.ToUInt32(buf, 0) % (uint)len);
                    result.Append(i == 0 ? lowerCaseAll[index] : lowerCaseAndDigits[index]);
                }
            }

            return result.ToString();
        }


        #region 独自メソッド
        /// <summary>
        /// ログ出力
        /// </summary>
        /// <param name="message"></param>
        public static void WriteLog(string message)
        {
            Debug.WriteLine(message);
            try
            {
                // One file per day, for example log-20240101.txt, appended to by every call that
                // day.
                string fn = "log-" + DateTime.Now.ToString("yyyyMMdd") + ".txt";
                // Resolves the log folder from the current directory at call time rather than from
                // baseDir, so this static method works without an instance.
                var sw = new System.IO.StreamWriter(System.IO.Directory.GetCurrentDirectory() + "\\log\\" + fn, true, Encoding.UTF8);
                sw.Write("[" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "] " + message + "\r\n");
                sw.Close();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// ログ出力 (ログ情報がそこそこ多いので保存するかを設定に従う）
        /// </summary>
        /// <param name="message"></param>
        /// <param name="flg"></param>
        public static void WriteLog(string message, bool flg)
        {
            // When flg is false the message only reaches the debugger output and no file is
            // written.
            if (flg)
            {
                WriteLog(message);
            }
            else
            {
                Debug.WriteLine(message);
            }
        }

        /// <summary>
        /// js用エラーログ出力
        /// </summary>
        /// <param name="message"></param>
        public static bool WriteJsError(string message)
        {
            Debug.WriteLine(message);
            try
            {
                // JavaScript errors go to their own daily jserror file so they stay apart from the
                // general and error logs.
                string fn = "jserror-" + DateTime.Now.ToString("yyyyMMdd") + ".txt";
                var sw = new System.IO.StreamWriter(System.IO.Directory.GetCurrentDirectory() + "\\log\\" + fn, true, Encoding.UTF8);
                sw.Write("[" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "]\r\n" + message + "\r\n");
                sw.Write("--------------------------------------------------------------------------------\r\n");
                sw.Close();
            }
            catch (Exception) {
                // Unlike the other log writers, this one reports whether the write succeeded.
                return false;
            }
            return true;
        }

        /// <summary>
        /// エラーログ出力
        /// </summary>
        /// <param name="message"></param>
        public static void WriteError(string message)
        {
            Debug.WriteLine(message);

            try
            {
                string fn = "error-" + DateTime.Now.ToString("yyyyMMdd") + ".txt";
                var sw = new System.IO.StreamWriter(System.IO.Directory.GetCurrentDirectory() + "\\log\\" + fn, true, Encoding.UTF8);
                sw.Write("[" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "] " + message + "\r\n");
                // Each entry ends with a dashed separator line so multi-line messages, such as
                // stack details, stay readable.
                sw.Write("--------------------------------------------------------------------------------\r\n");
                sw.Close();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Exceptionをエラーログに記録
        /// </summary>
        /// <param name="e"></param>
        public static void WriteError(Exception e)
        {
            var messages = new List<string>();
            // Passing true asks for file and line information; without debug symbols the file name
            // is null and the numbers are 0.
            var st = new StackTrace(e, true);
            for (int i = 0; i < st.FrameCount; i++)
            {
                var sf = st.GetFrame(i);
                messages.Add("fileName:" + sf.GetFileName() + " lineNumber:" + sf.GetFileLineNumber() + " columnNumber:" + sf.GetFileColumnNumber());
            }

            // The message comes first, followed by one line per stack frame.
            WriteError(e.Message + "\r\n" + string.Join("\r\n", messages));
        }

        /// <summary>
        /// 古いログを削除する
        /// </summary>
        public void DeleteOldLog()
        {
            // Logging the start also creates or touches today's log file, so it is newer than the
            // cutoff and survives this pass.
            WriteLog("ログファイル削除開始");

            var limitDate = DateTime.Now;
            // With DeleteLogDay of 3, any file in the log folder last written more than three days
            // before now is removed.
            var span = new TimeSpan(this.sysSettings.DeleteLogDay, 0, 0, 0);
            limitDate = limitDate - span;
            try
            {
                var logFiles = Directory.GetFiles(System.IO.Directory.GetCurrentDirectory() + "\\log");
                for (int i = 0; i < logFiles.Length; i++)
                {
                    // CompareTo returns -1 only when the write time is strictly earlier than the
                    // limit.
                    if (File.GetLastWriteTime(logFiles[i]).CompareTo(limitDate) == -1)
                    {
                        WriteLog("ログファイル削除 >>> " + logFiles[i]);
                        File.Delete(logFiles[i]);
                    }
                }
            }
            catch (Exception e)
            {
                // An exception stops the loop, so files after the failing one are left for the
                // next run.
                WriteError(e);
            }

            WriteLog("ログファイル削除終了");
        }

        /// <summary>
        /// tmpファイルを削除する
        /// </summary>
        public void DeleteTmp()
        {

            WriteLog("TMP削除開始");
            try
            {
                // Removes only files directly inside tmp; subfolders are not touched.
                foreach (string fpath in Directory.GetFiles(System.IO.Directory.GetCurrentDirectory() + "\\tmp"))
                {
                    File.Delete(fpath);
                }
            }
            catch (Exception e)
            {
                WriteError(e);
            }
            WriteLog("TMP削除終了");
        }

        /// <summary>
        /// 指定したディレクトリを削除する
        /// </summary>
        /// <param name="dir"></param>
        public static void DeleteDirectory(string dir)
        {
            var di = new DirectoryInfo(dir);

            // Read-only entries are cleared first so that the recursive delete does not stop on
            // them.
            RemoveReadonlyAttribute(di);

            di.Delete(true);
        }

        public static void RemoveReadonlyAttribute(DirectoryInfo dirInfo)
        {
            if ((dirInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                // Setting Normal replaces all attributes, not only the read-only bit.
                dirInfo.Attributes = FileAttributes.Normal;
            }

            foreach (var fi in dirInfo.GetFiles())
            {
                if ((fi.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    fi.Attributes = FileAttributes.Normal;
                }
            }

            foreach (var di in dirInfo.GetDirectories())
            {
                // Recurses into each subfolder so that the whole tree is cleared before deletion.
                RemoveReadonlyAttribute(di);
            }
        }

        /// <summary>
        /// ファイル名に使用できない文字を_に変換する
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string ReplaceFileName(string fileName)
        {
            // Null input returns an empty string instead of throwing.
            if (fileName == null)
            {
                return "";
            }

            //ファイル名に使用できない文字をすべて取得する
            string fileNameInvalidChars = new string(Path.GetInvalidFileNameChars());

            //正規表現に入れる文字列をエスケープする
            string invalidCharsPattern = string.Format("[{0}]", Regex.Escape(fileNameInvalidChars));

            //ファイル名に使用できない文字を_に変換する
            return Regex.Replace(fileName, invalidCharsPattern, "_");
        }

        /// <summary>
        /// http.status取得
        /// </summary>
        /// <param name="err"></param>
        /// <returns></returns>
        public static HttpStatusCode GetHttpStatusCode(Exception err)
        {
            if (err is WebException)
            {
                WebException we = (WebException)err;
                if (we.Response is HttpWebResponse)
                {
                    HttpWebResponse response = (HttpWebResponse)we.Response;
                    return response.StatusCode;
                }
            }
            // Returns the enum default, numeric 0, when the exception is not a WebException or
            // carries no HTTP response.
            return default(HttpStatusCode);
        }

        /// <summary>
        /// WebView2がインストールされているかを確認する
        /// </summary>
        public bool IsInstallWebView2()
        {
            string regPath = null;
            // On 64-bit Windows the client key is read from the 32-bit registry view under
            // WOW6432Node.
            if (Environment.Is64BitOperatingSystem)
            {
                regPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}";
            }
            else
            {
                regPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}";
            }

            // The "pv" value holds the installed version; an absent key or value gives null.
            object regVal = Registry.GetValue(regPath, "pv", null);

            // A null or blank version counts as not installed.
            if (!string.IsNullOrWhiteSpace((string)regVal))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// WebView2インストーラーを呼び出す
        /// </summary>
        /// <param name="callBack"></param>
        public void InstallWebView2(InstallWebView2Delegate callBack)
        {
            var form = new WebView2Install(this);
            // Blocks until the installer dialog closes; a formResult of 1 is reported to the
            // callback as success.
            form.ShowDialog();

            callBack.Invoke(form.formResult == 1);
        }

        public delegate void InstallWebView2Delegate(bool result);


        public string JsonEncode(dynamic data)
        {
            string json = null;

            try
            {
                var options = new JsonSerializerOptions()
                {
                    Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
                    WriteIndented = true,
                };
                json = JsonSerializer.Serialize(data,options);
            }
            catch (Exception e)
            {
                WriteError(e);
            }
            // Returns null when serialization fails, after the exception has been logged.
            return json;
        }

        /// <summary>
        /// コンテンツサイズを変更する
        /// </summary>
        /// <param name="w"></param>
        /// <param name="h"></param>
        /// <param name="scale"></param>
        public bool ChangeContentSize(int w, int h, double scale)
        {
            this.UpdateWebView2Position(w, h, scale);
            // Set after the first resize, so the flag means content size has been applied at least
            // once.
            this.isEnableContextMenu = true;
            return true;
        }

        /// <summary>
        /// WebViewの中身をスクショする
        /// </summary>
        /// <returns></returns>
        public async Task CaptureWebView2ScreenshotAsync()
        {
            string basePath = this.baseDir + "\\screenshot";

            // The screenshot folder is created on demand; if that fails the capture is silently
            // skipped.
            if (!Directory.Exists(basePath))
            {
                try
                {
                    Directory.CreateDirectory(basePath);
                }
                catch
                {
                    return;
                }
            }


            var tm = DateTime.Now;
            var baseFileName = tm.ToString("yyyyMMddHHmmss");
            string newFileName = "";
            // Tries the timestamp name first, then adds "(2)", "(3)" and so on up to "(999)" until
            // a free name is found, so two captures within the same second do not collide.
            for (int i = 0; i < 999; i++)
            {
                newFileName = baseFileName + (i == 0 ? "" : ("(" + (i + 1).ToString() + ")")) + ".png";

                if (!File.Exists(basePath + "\\" + newFileName)) //存在しないファイル名ならこのファイル名を採用する
                {
                    break;
                }

            }
            string filePath = basePath + "\\" + newFileName;

            using (var stream = new MemoryStream())
            {
                // The preview is written to memory as PNG and rewound to the start before being
                // copied to the file.
                await mainForm.webView2.CoreWebView2.CapturePreviewAsync(CoreWebView2CapturePreviewImageFormat.Png, stream);
                stream.Position = 0;

                using (var file = File.OpenWrite(filePath))
                {
                    stream.CopyTo(file);
                }
            }

        }

        /// <summary>
        /// WebView2の位置情報を更新する。
        /// </summary>
        public void UpdateWebView2Position(int w, int h, double scale, bool isSetCenter = true)
        {
            //サイズ変更前のWindowサイズを記憶しておく
            int oldWindowSizeWidth = this.mainForm.Width;
            // The old outer size is kept so that the form is re-centered only when the resize
            // actually changed it.
            int oldWindowSizeHeight = this.mainForm.Height;


            // A scale of 0 selects fullscreen; every other value uses a fixed-size bordered
            // window.
            if (scale == 0)
            {
                this.UpdateWebView2Position_fullscreen(w, h);
                return;
            }
            else
            {
                this.mainForm.WindowState = FormWindowState.Normal;
                this.mainForm.FormBorderStyle = FormBorderStyle.FixedSingle;
                this.mainForm.webView2.Dock = DockStyle.None;
                this.isFullscreen = false;
            }



            //表示サイズを計算する
            int newWidth = (int)(w * scale);
            // Fractional pixels are truncated by the int casts.
            int newHeight = (int)(h * scale);


            //画面サイズを取得する
            var screen = Screen.FromControl(this.mainForm);
            int screenWidth = screen.Bounds.Width;
            int screenHeight = screen.Bounds.Height;


            //ウィンドウの枠線の初期値を取得しておく
            int wframeSize = (this.mainForm.Size.Width - this.mainForm.ClientSize.Width);
            // The frame size is the outer size minus the client size, covering the border and
            // title bar.
            int hframeSize = (this.mainForm.Size.Height - this.mainForm.ClientSize.Height);

            int roomX = screenWidth - wframeSize;
            int roomY = screenHeight - hframeSize;
            // If the scaled content does not fit in the screen less the frame, the scale is
            // recomputed to fit; for example 1280×720 at 1.5 on a 1920×1080 screen with a 16×39
            // frame gives room 1904×1041, scales 1.4875 and about 1.4458, so the smaller is used
            // and the content becomes roughly 1850×1041.
            if (roomX <= newWidth || roomY <= newHeight)
            {
                //画面サイズより大きい場合は縮小する
                double scaleX = (double)roomX / w;
                double scaleY = (double)roomY / h;
                scale = Math.Min(scaleX, scaleY);
                newWidth = (int)(w * scale);
                newHeight = (int)(h * scale);
            }

            //スケールを記憶しておく
            this.webView2SizeWidth = newWidth;
            this.webView2SizeHeight = newHeight;
            // Stores the scale after fitting, so it can be smaller than the one requested.
            this.webView2SizeScale = scale;


            //ユーザーが位置を変更している場合は適用する
            int newLeft = 0;
            int newTop = 0;
            decimal newScale = 1;
            // Zero is treated as no override, so a user offset of exactly 0 and an unset one
            // behave the same.
            if (this.sysSettings.WebView2X != 0)
            {
                newLeft = this.sysSettings.WebView2X;
            }
            if (this.sysSettings.WebView2Y != 0)
            {
                newTop = this.sysSettings.WebView2Y;
            }
            // Only a positive user zoom is applied; zero or negative falls back to 1.
            if (this.sysSettings.WebView2Scale > 0)
            {
                newScale = this.sysSettings.WebView2Scale;
            }

            //WebView2の表示サイズを変更する
            this.mainForm.webView2.Left = newLeft;
            this.mainForm.webView2.Top = newTop;
            this.mainForm.webView2.Width = newWidth;
            this.mainForm.webView2.Height = newHeight;
            // The final zoom is the fit scale times the user zoom; for example a fit scale of 1.5
            // with a user zoom of 0.9 gives 1.35.
            this.mainForm.webView2.ZoomFactor = scale * (double)newScale;

            // The client area is set to the unscaled-by-user size, so the user offsets and zoom
            // shift or scale the page inside a window of fixed size.
            this.mainForm.ClientSize = new Size(newWidth, newHeight);

            //フォームの座標を中央にする
            if (isSetCenter)
            {
                // Centering happens only when the outer size changed, so a window the user has
                // moved stays put if the size is the same.
                if (this.mainForm.Width != oldWindowSizeWidth || this.mainForm.Height != oldWindowSizeHeight)
                {
                    var scr = Screen.FromControl(this.mainForm);
                    // Centers within the working area, which leaves out the taskbar, unlike the
                    // screen bounds used for fitting.
                    int x = scr.WorkingArea.Left + (scr.WorkingArea.Width - this.mainForm.Width) / 2;
                    int y = scr.WorkingArea.Top + (scr.WorkingArea.Height - this.mainForm.Height) / 2;
                    this.mainForm.Location = new Point(x, y);

                }

            }

        }


        /// <summary>
        /// 全画面表示で表示する
        /// </summary>
        public void UpdateWebView2Position_fullscreen(int w, int h)
        {
            this.mainForm.WindowState = FormWindowState.Maximized;
            this.mainForm.FormBorderStyle = FormBorderStyle.None;
            // Docking fills the whole form, so the Left and Top set below have no effect while the
            // dock is active.
            this.mainForm.webView2.Dock = DockStyle.Fill;
            this.isFullscreen = true;

            var screenInfo = Screen.FromControl(this.mainForm);
            var screenInfoWidth = screenInfo.Bounds.Width;
            var screenInfoHeight = screenInfo.Bounds.Height;
            var frameSizeWidth = 0;
            var frameSizeHeight = 0;
            // With no frame in fullscreen, the room is the full screen bounds; for 1280×720
            // content on 1920×1080 the scales are 1.5 and 1.5, giving 1.5.
            var roomX = screenInfoWidth - frameSizeWidth;
            var roomY = screenInfoHeight - frameSizeHeight;
            var scaleX = (double)roomX / w;
            var scaleY = (double)roomY / h;
            var scale = Math.Min(scaleX, scaleY);

            this.webView2SizeWidth = w;
            this.webView2SizeHeight = h;
            // Zero marks fullscreen, while the width and height keep the content's logical size
            // rather than the screen size.
            this.webView2SizeScale = 0;


            int newLeft = 0;
            int newTop = 0;
            decimal newScale = 1;
            if (this.sysSettings.WebView2X != 0)
            {
                newLeft = this.sysSettings.WebView2X;
            }
            if (this.sysSettings.WebView2Y != 0)
            {
                newTop = this.sysSettings.WebView2Y;
            }
            if (this.sysSettings.WebView2Scale > 0)
            {
                newScale = this.sysSettings.WebView2Scale;
            }

            //WebView2の表示サイズを変更する
            this.mainForm.webView2.Left = newLeft;
            this.mainForm.webView2.Top = newTop;
            this.mainForm.webView2.ZoomFactor = scale * (double)newScale;

        }

        /// <summary>
        /// セーブファイルのバックアップを作成する
        /// </summary>
        /// <param name="fileName"></param>
        public void BackupTargetSaveData(string fileName, string saveext)
        {
            // A backup count below 1 disables backups entirely.
            if (this.sysSettings.SaveBackupNum < 1)
            {
                return;
            }
            try
            {
                string target = this.baseDir + "\\save\\" + fileName + saveext;
                // Nothing is rotated when the save file does not exist yet, so existing backups
                // are kept.
                if (!File.Exists(target))
                {
                    return;
                }

                // Works from the oldest slot down; with SaveBackupNum 3 it deletes backup2, moves
                // backup1 to backup2 and backup0 to backup1, and then the copy below creates a new
                // backup0.
                for (int i = this.sysSettings.SaveBackupNum - 1; i >= 0; i--)
                {
                    var srcPath = this.BackupTargetSaveData_createPath(fileName, saveext, i);
                    var distPath = this.BackupTargetSaveData_createPath(fileName, saveext, i + 1);
                    // The oldest slot is deleted first so that the following move into it does not
                    // hit an existing file.
                    if (i == this.sysSettings.SaveBackupNum - 1)
                    {
                        //最後は削除する
                        File.Delete(srcPath);
                    }
                    else if (File.Exists(srcPath))
                    {
                        //1つずらしでバックアップを残す
                        File.Move(srcPath, distPath);
                    }
                }

                // Copies instead of moving, so the live save file stays in place.
                File.Copy(target, this.BackupTargetSaveData_createPath(fileName, saveext, 0));

            }
            catch (Exception e)
            {
                // Any failure stops the rotation partway, so some slots may already have been
                // shifted.
                WriteError(e);
            }
        }

        private string BackupTargetSaveData_createPath(string fileName, string saveext, int n)
        {
            // For slot 0, save name "data" and extension ".sav", this gives
            // save_backup\backup0-data.sav under baseDir.
            return this.baseDir + "\\save_backup\\backup" + n + "-" + fileName + saveext;
        }
        #endregion


    }
}
