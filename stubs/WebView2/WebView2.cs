// WebView2 の代替品（stand-in）。本物の WebView2 は Windows 専用でここでは動かないため、
// プログラムが呼ぶメンバーだけを持つ。スクリプトエンジンは無い。
// - ExecuteScriptAsync で実行するスクリプトと、Source で開くページを標準出力に出す。
// - ページを開いた後、標準入力の各行をページからのホストオブジェクト呼び出しとして UI スレッドで実行する。
//   書式はページ側と同じ: a.GetSaveData("cb1", "tbrg_1") （引数は JSON の値）
// - CapturePreviewAsync はコントロールを画像に描画して書き出す。
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2Environment { }

    public enum CoreWebView2CapturePreviewImageFormat { Png, Jpeg }

    public class CoreWebView2Settings
    {
        public bool AreDefaultScriptDialogsEnabled { get; set; } = true;
        public bool AreDefaultContextMenusEnabled { get; set; } = true;
        public bool AreDevToolsEnabled { get; set; } = true;
        public bool IsZoomControlEnabled { get; set; } = true;
        public bool IsStatusBarEnabled { get; set; } = true;
    }

    public class CoreWebView2
    {
        private readonly Control control;
        private readonly Dictionary<string, object> hostObjects = new Dictionary<string, object>();
        private Thread reader;

        public CoreWebView2Settings Settings { get; } = new CoreWebView2Settings();

        internal CoreWebView2(Control control)
        {
            this.control = control;
        }

        // ページを開いたら標準入力からの呼び出しを受け付け始める
        internal void Open()
        {
            if (this.reader != null) return;
            this.reader = new Thread(this.ReadCalls) { IsBackground = true };
            this.reader.Start();
        }

        public void AddHostObjectToScript(string name, object rawObject)
        {
            lock (this.hostObjects)
            {
                this.hostObjects[name] = rawObject;
            }
        }

        /// <summary>
        /// Draws the control itself with DrawToBitmap, so the image is whatever WinForms paints,
        /// unlike WebView2, which captures the rendered page.
        /// </summary>
        public Task CapturePreviewAsync(CoreWebView2CapturePreviewImageFormat imageFormat, Stream imageStream)
        {
            using (var bmp = new Bitmap(this.control.Width, this.control.Height))
            {
                this.control.DrawToBitmap(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height));
                bmp.Save(imageStream, imageFormat == CoreWebView2CapturePreviewImageFormat.Png ? ImageFormat.Png : ImageFormat.Jpeg);
            }
            return Task.CompletedTask;
        }

        // 標準入力の1行 = ページからの呼び出し1回
        private void ReadCalls()
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                if (line.Trim().Length == 0) continue;
                try
                {
                    var m = Regex.Match(line, @"^\s*(\w+)\.(\w+)\((.*)\)\s*;?\s*$");
                    if (!m.Success) throw new FormatException("書式が違います");
                    object target;
                    lock (this.hostObjects)
                    {
                        if (!this.hostObjects.TryGetValue(m.Groups[1].Value, out target)) throw new MissingMemberException("ホストオブジェクトがありません: " + m.Groups[1].Value);
                    }
                    JsonElement[] args;
                    using (var doc = JsonDocument.Parse("[" + m.Groups[3].Value + "]"))
                    {
                        args = doc.RootElement.EnumerateArray().Select(e => e.Clone()).ToArray();
                    }
                    var method = target.GetType().GetMethods().FirstOrDefault(x => x.Name == m.Groups[2].Value && x.GetParameters().Length == args.Length);
                    if (method == null) throw new MissingMethodException("メソッドがありません: " + m.Groups[2].Value + "/" + args.Length);
                    object[] values = method.GetParameters().Select((p, i) => JsonSerializer.Deserialize(args[i].GetRawText(), p.ParameterType)).ToArray();

                    this.control.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            method.Invoke(target, values);
                        }
                        catch (Exception e)
                        {
                            Console.Error.WriteLine(line + " => " + (e.InnerException ?? e));
                        }
                    }));
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(line + " => " + e.Message);
                }
            }
        }
    }
}

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Control
    {
        private Uri source;

        public CoreWebView2 CoreWebView2 { get; private set; }

        public double ZoomFactor { get; set; } = 1;

        /// <summary>
        /// The setter only prints the URI and starts reading stdin, whereas WebView2 navigates to
        /// it.
        /// </summary>
        public Uri Source
        {
            get { return this.source; }
            set
            {
                this.source = value;
                Console.WriteLine("Source: " + value);
                this.CoreWebView2?.Open();
            }
        }

        /// <summary>
        /// Completes at once and ignores the environment argument, whereas WebView2 starts a
        /// browser process and uses the default environment when given null.
        /// </summary>
        public Task EnsureCoreWebView2Async(CoreWebView2Environment environment)
        {
            if (this.CoreWebView2 == null)
            {
                this.CoreWebView2 = new CoreWebView2(this);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Always returns the string "null" without running the script, whereas WebView2 runs it
        /// and returns its result as JSON.
        /// </summary>
        public Task<string> ExecuteScriptAsync(string javaScript)
        {
            Console.WriteLine(javaScript);
            return Task.FromResult("null");
        }
    }
}
