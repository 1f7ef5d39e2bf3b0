namespace CyleNo
{
    partial class Main
    {
        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージド リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing)
            {
                //Mono では ContextMenuStrip が components に登録されないため、ここで破棄する
                this.contextMenuStrip1.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナーで生成されたコード

        /// <summary>
        /// デザイナー サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.webView2 = new Microsoft.Web.WebView2.WinForms.WebView2();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.fixWebView2NumX = new System.Windows.Forms.NumericUpDown();
            this.fixWebView2NumY = new System.Windows.Forms.NumericUpDown();
            this.fixWebView2NumScale = new System.Windows.Forms.NumericUpDown();
            ((System.ComponentModel.ISupportInitialize)(this.fixWebView2NumX)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.fixWebView2NumY)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.fixWebView2NumScale)).BeginInit();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // webView2
            // 
            this.webView2.Location = new System.Drawing.Point(0, 0);
            this.webView2.Name = "webView2";
            this.webView2.Size = new System.Drawing.Size(1280, 720);
            this.webView2.TabIndex = 0;
            this.webView2.ZoomFactor = 1D;
            // 
            // fixWebView2NumX
            // 
            this.fixWebView2NumX.Maximum = new decimal(new int[] { 9999, 0, 0, 0 });
            this.fixWebView2NumX.Minimum = new decimal(new int[] { 9999, 0, 0, -2147483648 });
            this.fixWebView2NumX.Name = "fixWebView2NumX";
            this.fixWebView2NumX.Size = new System.Drawing.Size(80, 19);
            // 
            // fixWebView2NumY
            // 
            this.fixWebView2NumY.Maximum = new decimal(new int[] { 9999, 0, 0, 0 });
            this.fixWebView2NumY.Minimum = new decimal(new int[] { 9999, 0, 0, -2147483648 });
            this.fixWebView2NumY.Name = "fixWebView2NumY";
            this.fixWebView2NumY.Size = new System.Drawing.Size(80, 19);
            // 
            // fixWebView2NumScale
            // 
            this.fixWebView2NumScale.DecimalPlaces = 2;
            this.fixWebView2NumScale.Increment = new decimal(new int[] { 1, 0, 0, 131072 });
            this.fixWebView2NumScale.Maximum = new decimal(new int[] { 10, 0, 0, 0 });
            this.fixWebView2NumScale.Name = "fixWebView2NumScale";
            this.fixWebView2NumScale.Size = new System.Drawing.Size(80, 19);
            this.fixWebView2NumScale.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            new System.Windows.Forms.ToolStripLabel("表示位置X"),
            new System.Windows.Forms.ToolStripControlHost(this.fixWebView2NumX),
            new System.Windows.Forms.ToolStripLabel("表示位置Y"),
            new System.Windows.Forms.ToolStripControlHost(this.fixWebView2NumY),
            new System.Windows.Forms.ToolStripLabel("表示倍率"),
            new System.Windows.Forms.ToolStripControlHost(this.fixWebView2NumScale)});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip1_Opening);
            // 
            // Main
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1280, 720);
            this.Controls.Add(this.webView2);
            this.Name = "Main";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "CyleNo";
            this.Load += new System.EventHandler(this.Main_Load);
            ((System.ComponentModel.ISupportInitialize)(this.fixWebView2NumX)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.fixWebView2NumY)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.fixWebView2NumScale)).EndInit();
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        public Microsoft.Web.WebView2.WinForms.WebView2 webView2;
        public System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        public System.Windows.Forms.NumericUpDown fixWebView2NumX;
        public System.Windows.Forms.NumericUpDown fixWebView2NumY;
        public System.Windows.Forms.NumericUpDown fixWebView2NumScale;
    }
}
