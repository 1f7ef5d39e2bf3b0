// WebView2 ランタイムのインストーラーの代替品（stand-in）。
// ランタイムは入れず、CommonClass.IsInstallWebView2 が読む場所（EdgeUpdate のクライアントキーの値 pv）に
// バージョンを登録するだけ。インストーラーのスイッチ（/silent /install など）は無視する。
using System;
using Microsoft.Win32;

namespace WebView2Setup
{
    internal static class Program
    {
        static int Main()
        {
            string regPath = Environment.Is64BitOperatingSystem
                ? @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}"
                : @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}";
            // Only sets pv and ignores arguments; the real installer also installs the runtime.
            Registry.SetValue(regPath, "pv", "0.0.0.1");
            Console.WriteLine("WebView2 runtime (stand-in) registered: " + regPath);
            return 0;
        }
    }
}
