/*
 * Hosts the game in a WebView2 control. The constructor builds CommonClass, lets the config file
 * replace the runtime download URL, and only then subscribes the offset and scale boxes. On Load
 * it stops if CommonClass failed to start, clears old logs and tmp, installs the WebView2 runtime
 * when it is missing, and quits if it is still missing. Otherwise it starts the browser. Each edit
 * of the boxes is saved to sysSettings and applied to the view again.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Windows.Forms;

namespace CyleNo
{
    public partial class Main : Form
    {
        public CommonClass common;

        public Main()
        {
            InitializeComponent();

            this.common = new CommonClass(this);
            //設定ファイルでダウンロード先が指定されていれば使う
            this.common.webView2DownloadUrl = ConfigurationManager.AppSettings["WebView2DownloadUrl"] ?? this.common.webView2DownloadUrl;

            //設定値を反映し終えてから変更を受け付ける
            this.fixWebView2NumX.ValueChanged += this.fixWebView2Num_ValueChanged;
            this.fixWebView2NumY.ValueChanged += this.fixWebView2Num_ValueChanged;
            this.fixWebView2NumScale.ValueChanged += this.fixWebView2Num_ValueChanged;
        }

        private void Main_Load(object sender, EventArgs e)
        {
            //初期化に失敗した場合は終了する（エラーは表示済み）
            if (!this.common.initSuccess)
            {
                this.Close();
                return;
            }

            this.common.DeleteOldLog();
            this.common.DeleteTmp();

            //WebView2ランタイムが無ければインストールする
            bool isInstalled = this.common.IsInstallWebView2();
            if (!isInstalled)
            {
                // Only the callback can set isInstalled to true. If it has not run by the time
                // InstallWebView2 returns, the check below still sees false and the form closes.
                this.common.InstallWebView2((result) => isInstalled = result);
            }
            if (!isInstalled)
            {
                this.Close();
                return;
            }

            this.common.InitWebView2();
            //F11/F12を受け取れるようにゲーム画面にフォーカスを当てる
            this.ActiveControl = this.webView2;
        }

        /// <summary>
        /// コンテンツサイズが適用されるまでは独自メニューを開かない
        /// </summary>
        private void contextMenuStrip1_Opening(object sender, CancelEventArgs e)
        {
            e.Cancel = !this.common.isEnableContextMenu;
        }

        /// <summary>
        /// 表示補正の変更を保存して画面に反映する
        /// </summary>
        private void fixWebView2Num_ValueChanged(object sender, EventArgs e)
        {
            // The X and Y boxes have no decimal places and range from -9999 to 9999, so the cast
            // loses nothing.
            this.common.sysSettings.WebView2X = (int)this.fixWebView2NumX.Value;
            this.common.sysSettings.WebView2Y = (int)this.fixWebView2NumY.Value;
            this.common.sysSettings.WebView2Scale = this.fixWebView2NumScale.Value;
            // SaveSettings runs on every change, including each arrow click.
            this.common.SaveSettings();

            if (this.common.isFullscreen)
            {
                this.common.UpdateWebView2Position_fullscreen(this.common.webView2SizeWidth, this.common.webView2SizeHeight);
            }
            else
            {
                //記憶しているのは倍率適用後のサイズなので元のサイズに戻して渡す
                int w = (int)Math.Round(this.common.webView2SizeWidth / this.common.webView2SizeScale);
                int h = (int)Math.Round(this.common.webView2SizeHeight / this.common.webView2SizeScale);
                // Example: a stored 1920×1080 at scale 1.5 becomes 1280×720 and is passed with the
                // same scale.
                this.common.UpdateWebView2Position(w, h, this.common.webView2SizeScale, false);
            }
        }

        /// <summary>
        /// タイトル変更（体験版かどうか）
        /// </summary>
        public void SetTitle(bool isTr)
        {
            this.Text = isTr ? "CyleNo 体験版" : "CyleNo";
        }
    }
}
