/*
 * xUnit tests that start the Main form and check what start-up leaves behind: the folders, the
 * default sysSettings.config and the values read back from it on a later start. Two tests remove
 * the WebView2 runtime's registry key, serve an installer or a 404 from a loopback HttpListener,
 * and click Install on the WebView2Install dialog that Main opens. Helpers.Answer is given a form
 * predicate and an action before the blocking ShowDialog, so the dialog is handled when it
 * appears. Failed starts are checked through common.initSuccess, a null jsInterface and the single
 * error-* file in the log folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using Microsoft.Win32;
using Xunit;

namespace CyleNo.Tests
{
    public class StartTests
    {
        [Fact]
        public void Start_MakesFoldersAndDefaultSettings_SecondStartReadsChangedFile()
        {
            using (var main = Helpers.NewMain(out _))
            {
                Assert.True(main.common.initSuccess);
            }
            foreach (var dir in new[] { "config", "log", "tmp", "save", "save_backup" })
            {
                Assert.True(Directory.Exists(dir), dir);
            }
            string xml = File.ReadAllText("config/sysSettings.config");
            var settings = (SysSettings)new XmlSerializer(typeof(SysSettings)).Deserialize(new StringReader(xml));
            // Expected defaults in order are DeleteLogDay 3, X 0, Y 0, Scale 1 and SaveBackupNum
            // 3; boxed values compare type as well as value, so the scale must stay the decimal
            // 1m.
            Assert.Equal(new object[] { 3, 0, 0, 1m, 3 }, new object[] { settings.DeleteLogDay, settings.WebView2X, settings.WebView2Y, settings.WebView2Scale, settings.SaveBackupNum });

            // Edits the serialized text in place, X from 0 to -5 and Scale from 1 to 1.5; the
            // patterns match only those exact default values.
            File.WriteAllText("config/sysSettings.config", xml.Replace("<WebView2X>0<", "<WebView2X>-5<").Replace("<WebView2Scale>1<", "<WebView2Scale>1.5<"));
            // A second Main reads the edited file, and its numeric controls show the loaded values
            // as decimals.
            using (var second = new Main())
            {
                Assert.Equal(-5m, second.fixWebView2NumX.Value);
                Assert.Equal(1.5m, second.fixWebView2NumScale.Value);
            }
        }

        [Fact]
        public void Start_BrokenSettingsFile_ShowsErrorAndEnds()
        {
            Helpers.NewMain(out _).Dispose();
            // The first start has already made the folders, so this truncated XML makes only
            // deserialization fail.
            File.WriteAllText("config/sysSettings.config", "<SysSettings><DeleteLogDay>x");
            Helpers.Answer(f => f.Text == "エラー", f => f.Close());

            var main = new Main();
            // Nothing here closes main itself, so ShowDialog returns only because the failed start
            // ends the form.
            main.ShowDialog();
            main.Dispose();

            Assert.False(main.common.initSuccess);
            Assert.Null(main.common.jsInterface);
            // Single requires exactly one error log, and that log must name the broken file.
            Assert.Contains("sysSettings.config", File.ReadAllText(Directory.GetFiles("log", "error-*").Single()));
        }

        [Fact]
        public void MissingRuntime_InstallFromLocalServer_RegistersAndOpensGame()
        {
            var main = StartWithoutRuntime("MicrosoftEdgeWebview2Setup.exe", out var output, out bool installed);

            Assert.True(installed);
            Assert.NotNull(main.common.jsInterface);
            Assert.Contains("Source: file://", output.ToString());
            //起動時に DeleteLogDay(3) 日より古いログと tmp のファイルが消える
            Assert.False(File.Exists("log/log-old.txt"));
            // log-old is dated 4 days back and log-recent 2, so with DeleteLogDay 3 only the older
            // one passes the cutoff.
            Assert.True(File.Exists("log/log-recent.txt"));
            // old.tmp was written just before start, so tmp is emptied regardless of age and
            // before the installer is saved there.
            Assert.Equal(new[] { "MicrosoftEdgeWebview2Setup.exe" }, Directory.GetFiles("tmp").Select(Path.GetFileName));
        }

        [Fact]
        public void MissingRuntime_DownloadFails_LogsStatusAndEnds()
        {
            Helpers.Answer(f => f.Text == "エラー", f => f.Close());
            // The server answers only the installer path, so this name gets a 404.
            var main = StartWithoutRuntime("missing.exe", out _, out bool installed);

            Assert.False(installed);
            Assert.Null(main.common.jsInterface);
            // The HTTP status of the failed download must appear in the error log.
            Assert.Contains("404", File.ReadAllText(Directory.GetFiles("log", "error-*").Single()));
        }

        /// <summary>
        /// ランタイムの登録を外して Main を開き、インストール画面で「インストール」を押す。
        /// ダウンロード先は 127.0.0.1 で stand-in のインストーラーを配る。
        /// </summary>
        private static Main StartWithoutRuntime(string file, out StringWriter output, out bool installed)
        {
            // The same key is deleted before start and restored afterwards; a 64-bit OS uses the
            // WOW6432Node path.
            string key = (Environment.Is64BitOperatingSystem ? @"SOFTWARE\WOW6432Node" : "SOFTWARE") + @"\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}";
            string setup = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MicrosoftEdgeWebview2Setup.exe");
            // Port 0 lets the system pick a free loopback port, and the listener is stopped at
            // once so HttpListener can take it.
            var tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)tcp.LocalEndpoint).Port + "/";
            tcp.Stop();

            // Keeps the existing pv value for the finally block; null when the key or value is
            // absent.
            object before = Registry.LocalMachine.OpenSubKey(key)?.GetValue("pv");
            using (var server = new HttpListener())
            {
                server.Prefixes.Add(url);
                server.Start();
                // Serves one request and then ends; as a background thread it does not keep the
                // process alive if no request comes.
                new Thread(() =>
                {
                    var context = server.GetContext();
                    if (context.Request.Url.AbsolutePath == "/MicrosoftEdgeWebview2Setup.exe")
                    {
                        byte[] body = File.ReadAllBytes(setup);
                        context.Response.OutputStream.Write(body, 0, body.Length);
                    }
                    else
                    {
                        context.Response.StatusCode = 404;
                    }
                    context.Response.Close();
                }) { IsBackground = true }.Start();
                try
                {
                    //Mono はレジストリのキーを読み込み済みのまま持つので、値ではなくキーごと外す
                    Registry.LocalMachine.DeleteSubKeyTree(key, false);
                    var main = Helpers.NewMain(out output);
                    // Set after construction and before ShowDialog, so the download target is
                    // fixed before start-up runs.
                    main.common.webView2DownloadUrl = url + file;
                    File.WriteAllText("tmp/old.tmp", "");
                    foreach (var log in new[] { "old", "recent" })
                    {
                        File.WriteAllText("log/log-" + log + ".txt", "");
                        File.SetLastWriteTime("log/log-" + log + ".txt", DateTime.Now.AddDays(log == "old" ? -4 : -2));
                    }
                    // Closing on Shown makes ShowDialog return once start-up, including the
                    // install dialog, is done.
                    main.Shown += (s, e) => main.Close();
                    // Searches all nested controls for the button labelled インストール and clicks it.
                    Helpers.Answer(f => f is WebView2Install, f => Helpers.AllControls(f).OfType<Button>().First(b => b.Text == "インストール").PerformClick());
                    main.ShowDialog();
                    main.Dispose();
                    // Checked before the finally block removes the key again.
                    installed = main.common.IsInstallWebView2();
                    return main;
                }
                finally
                {
                    // Runs whether the test passes or throws; only the pv value is written back,
                    // and only if it existed before.
                    Registry.LocalMachine.DeleteSubKeyTree(key, false);
                    if (before != null)
                    {
                        Registry.SetValue(Registry.LocalMachine.Name + "\\" + key, "pv", before);
                    }
                }
            }
        }
    }
}
