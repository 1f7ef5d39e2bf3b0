/*
 * Asks whether to install the WebView2 runtime. On Install it downloads the setup program into tmp
 * under baseDir, runs it with /silent /install, waits for it, and then checks for the runtime
 * again. formResult becomes 1 only when that final check passes. Download or launch errors are
 * logged and shown, and they close the dialog with formResult still 0.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Windows.Forms;

namespace CyleNo
{
    /// <summary>
    /// WebView2ランタイムのインストール画面
    /// </summary>
    public partial class WebView2Install : Form
    {
        private CommonClass common;
        //1: インストール成功 それ以外: キャンセル・失敗
        public int formResult = 0;

        public WebView2Install(CommonClass _common)
        {
            InitializeComponent();
            this.common = _common;
        }

        private void installButton_Click(object sender, EventArgs e)
        {
            this.installButton.Enabled = false;
            this.cancelButton.Enabled = false;
            this.label1.Text = "インストールしています。しばらくお待ちください。";
            // The download and install block the UI thread, so the label is repainted now;
            // otherwise the new text would not show.
            this.label1.Refresh();

            string setupPath = this.common.baseDir + "\\tmp\\MicrosoftEdgeWebview2Setup.exe";
            try
            {
                using (var client = new WebClient())
                {
                    client.DownloadFile(this.common.webView2DownloadUrl, setupPath);
                }
            }
            catch (Exception ex)
            {
                CommonClass.WriteError(ex);
                // A status of 0 drops the suffix; a 404 would add "(HTTP 404)".
                var status = CommonClass.GetHttpStatusCode(ex);
                MessageBox.Show("WebView2ランタイムのダウンロードに失敗しました。" + (status == 0 ? "" : "(HTTP " + (int)status + ")") + "\r\n--\r\n" + ex.Message, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.Close();
                return;
            }

            try
            {
                using (var process = Process.Start(setupPath, "/silent /install"))
                {
                    // The exit code is not read; success is judged only by the check below.
                    process.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                CommonClass.WriteError(ex);
                MessageBox.Show("WebView2ランタイムのインストールに失敗しました。\r\n--\r\n" + ex.Message, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.Close();
                return;
            }

            if (this.common.IsInstallWebView2())
            {
                this.formResult = 1;
            }
            else
            {
                CommonClass.WriteError("WebView2ランタイムのインストールを確認できませんでした");
                MessageBox.Show("WebView2ランタイムのインストールを確認できませんでした。", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            this.Close();
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            // Closing here leaves formResult at 0, the same as a failure.
            this.Close();
        }
    }
}
