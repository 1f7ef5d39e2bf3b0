namespace CyleNo
{
    /// <summary>
    /// config\sysSettings.config に保存するシステム設定
    /// </summary>
    public class SysSettings
    {
        //ログの保存日数
        public int DeleteLogDay { get; set; }
        //WebView2の表示位置X
        public int WebView2X { get; set; }
        //WebView2の表示位置Y
        public int WebView2Y { get; set; }
        //WebView2の表示倍率
        public decimal WebView2Scale { get; set; }
        //セーブデータのバックアップ数
        public int SaveBackupNum { get; set; }
    }
}
