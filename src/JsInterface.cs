/*
 * Connects a game page running in a WebView2 control to the desktop. The instance is registered as
 * the script host object "a", and the page calls its public methods to list, read, write and
 * delete save files, to pack and unpack password-protected zip files of adventurer data, and to
 * export and import map data. Each method reports back through actJavaScriptEvent, which runs a
 * script calling a named function under tWgm.tGameWindows.callBacks with true or false and any
 * payload. ImportMyAdventurerCharactor stores its temp folder name in importTmpDirName, and
 * OverwriteMyAdventurerCharactorData accepts only that same name, so the import has to run first.
 */
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Web.WebView2.WinForms;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace CyleNo
{
    /// <summary>
    /// WebView2 host objects have to be COM-visible. AutoDual exposes the public methods so that
    /// script can call them through the "a" object.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class JsInterface
    {
        /// <summary>
        /// Shared helper that supplies baseDir, the game paths, JsonEncode, the backup, the resize
        /// routine and mainForm for every method here.
        /// </summary>
        public CommonClass common;
        private WebView2 webView2;
        /// <summary>
        /// Set only when an import finishes successfully. OverwriteMyAdventurerCharactorData
        /// compares its argument against this value before touching any temp folder.
        /// </summary>
        private string importTmpDirName;
        /// <summary>
        /// Cleared only when the host object cannot be registered in Init, so callers can tell that
        /// script calls to "a" will not reach this object.
        /// </summary>
        public bool isSuccess = true;

        // webView2のコールバックメソッドのベース名
        private string jsCallBaseName = "tWgm.tGameWindows.callBacks";
        // データ書込時の拡張子
        private string saveext = ".tbrgsv";
        // パスワード
        private string anfkK0 = "KEY_PART_PLACEHOLDER";
        /// <summary>
        /// Passed as the input to AnFkA to derive the zip password, both when exporting and when
        /// importing.
        /// </summary>
        private string anfkK = "";

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public JsInterface(CommonClass _common, WebView2 _web)
        {
            this.common = _common;
            this.webView2 = _web;
            // Runs from the constructor, so the control's CoreWebView2 must already be initialized
            // when this object is created.
            Init();
        }

        private async void Init()
        {
            try
            {
                // JavaScript側の呼び出し名を a で統一
                webView2.CoreWebView2.AddHostObjectToScript("a", this);
            }
            catch (Exception ex)
            {
                // If registration fails, the error is logged and isSuccess is cleared. The game
                // page is still navigated to below, but its calls to "a" will not reach this
                // object.
                CommonClass.WriteError(ex);
                this.isSuccess = false;
            }
            // ゲーム画面を開く
            webView2.Source = new Uri(common.baseDir + common.gameBasePath);
        }

        /// <summary>
        /// Signature used to re-run actJavaScriptEvent on the control's UI thread.
        /// </summary>
        public delegate void ActJavaScriptEventDelegate(string ev);

        // 非同期で実行する場合
        public async void actJavaScriptEvent(string ev)
        {
            // Host-object calls can arrive on a thread other than the UI thread, and the WebView2
            // control must be driven from its own thread. Invoke re-enters this same method there,
            // where InvokeRequired is false. It returns once the re-entered call reaches its first
            // await, not when the script finishes.
            if (webView2.InvokeRequired)
            {
                ActJavaScriptEventDelegate dlg = new ActJavaScriptEventDelegate(this.actJavaScriptEvent);
                this.webView2.Invoke(dlg, ev);
            }
            else
            {
                // The script's return value is ignored. Every callback string built in this class
                // is passed here as a complete statement.
                await webView2.ExecuteScriptAsync(ev);
            }
        }

        /// <summary>
        /// トビゲの作るデータファイルの一覧を取得してJavaScript側にCallBackを起動する
        /// </summary>
        /// <param name="callBackName">JavaScript側CallBack名</param>
        public void GetSaveList(string callBackName)
        {
            // Only the top level of baseDir\save is searched, for names starting with "tbrg_".
            var files = Directory.EnumerateFiles(common.baseDir + "\\save", "tbrg_*", SearchOption.TopDirectoryOnly);
            List<string> saveNames = new List<string>();
            foreach (string path in files)
            {
                // The extension must equal ".tbrgsv" exactly. For example, "tbrg_slot1.tbrgsv"
                // yields "tbrg_slot1", while "tbrg_slot1.bak" is skipped.
                if (Path.GetExtension(path) != this.saveext) continue;
                saveNames.Add(Path.GetFileNameWithoutExtension(path));
            }
            // A null result from JsonEncode counts as failure. Otherwise the JSON text is spliced
            // into the script as the callback's second argument.
            string jsonData = this.common.JsonEncode(saveNames);
            if (jsonData == null) { actJavaScriptEvent(jsCallBaseName + "[\"" + callBackName + "\"](false);"); return; }
            actJavaScriptEvent(jsCallBaseName + "[\"" + callBackName + "\"](true, " + jsonData + ");");
        }

        /// <summary>
        /// トビゲの作るデータファイルを読込んでJavaScript側にCallBackを起動する
        /// </summary>
        /// <param name="callBackName">JavaScript側CallBack名</param>
        public void GetSaveData(string callBackName, string fileName)
        {
            // After "tbrg_", only lowercase letters, digits and underscores are allowed, so no dot
            // or separator can reach the path. "tbrg_auto_1" passes, while "tbrg_../x" and
            // "TBRG_a" fail. The same check guards every save-file method.
            if (!Regex.IsMatch(fileName, "^tbrg_[a-z_0-9]+$"))
            {
                actJavaScriptEvent(jsCallBaseName + "[\"" + callBackName + "\"](false);");
                return;
            }
            // The name is always resolved under baseDir\save with the ".tbrgsv" extension
            // appended.
            string path = this.common.baseDir + "\\save\\" + fileName + this.saveext;
            if (!File.Exists(path))
            {
                actJavaScriptEvent(jsCallBaseName + "[\"" + callBackName + "\"](false);");
                return;
            }

            string data = null;
            using (var fs = new FileStream(path, FileMode.Open))
            using (var sr = new StreamReader(fs))
            {
                data = sr.ReadToEnd();
            }
            // The whole file is handed to JsonEncode as one string before being placed in the
            // script, rather than being concatenated raw.
            string jsonData = this.common.JsonEncode(data);
            if (jsonData == null) { actJavaScriptEvent(jsCallBaseName + "[\"" + callBackName + "\"](false);"); return; }
            actJavaScriptEvent(jsCallBaseName + "[\"" + callBackName + "\"](true, " + jsonData + ");");
        }

        /// <summary>
        /// トビゲの作るデータファイルの冒険者情報を読込んでJavaScript側にCallBackを起動する
        /// </summary>
        /// <param name="callBackName">JavaScript側CallBack名</param>
        /// <param name="fileName">データファイル名</param>
        public void GetSaveDataHeader(string callBackName, string fileName)
        {
            if (!Regex.IsMatch(fileName, "^tbrg_[a-z_0-9]+$"))
            {
                actJavaScriptEvent(jsCallBaseName + "[\"" + callBackName + "\"](false);");
                return;
            }
            string path = this.common.baseDir + "\\save\\" + fileName + this.saveext;
            if (!File.Exists(path))
            {
                actJavaScriptEvent(jsCallBaseName + "[\"" + callBackName + "\"](false);");
                return;
            }

            string data = null;
            using (var fs = new FileStream(path, FileMode.Open))
            using (var sr = new StreamReader(fs))
            {
                data = sr.ReadToEnd();
            }
            // Because the pattern has a capturing group, the captured marker names stay in the
            // result. For example, "HEAD#=>abc<=#BODY" splits into ["HEAD", "abc", "BODY"].
            string[] sptData = Regex.Split(data, "#=>([0-9a-z_]+)<=#");
            // Fewer than three parts means the file has no marker, so it is treated as having no
            // header.
            if (sptData.Length < 3)
            {
                actJavaScriptEvent(jsCallBaseName + "[\"" + callBackName + "\"](false);");
                return;
            }

            // Only the text before the first marker is returned, which is the part this method
            // treats as adventurer information.
            string jsonData = this.common.JsonEncode(sptData[0]);
            if (jsonData == null) { actJavaScriptEvent(jsCallBaseName + "[\"" + callBackName + "\"](false);"); return; }
            actJavaScriptEvent(jsCallBaseName + "[\"" + callBackName + "\"](true, " + jsonData + ");");
        }

        /// <summary>
        /// トビゲの作るデータファイル書込みをしてJavaScript側にCallBackを起動する
        /// </summary>
        /// <param name="callBackName">JavaScript側CallBack名</param>
        public void SetSaveData(string callBackName, string fileName, string data)
        {
            if (!Regex.IsMatch(fileName, "^tbrg_[a-z_0-9]+$"))
            {
                actJavaScriptEvent(jsCallBaseName + "[\"" + callBackName + "\"](false);");
                return;
            }
            // FileMode.Create replaces any existing file of that name, so the data written is the
            // complete new content.
            using (var fs = new FileStream(this.common.baseDir + "\\save\\" + fileName + this.saveext, FileMode.Create))
            using (var sw = new StreamWriter(fs))
            {
                sw.Write(data);
            }
            // トビゲ用のバックアップ作成
            this.common.BackupTargetSaveData(fileName, this.saveext);
            actJavaScriptEvent(jsCallBaseName + "[\"" + callBackName + "\"](true);");
        }

        /// <summary>
        /// トビゲの作るデータファイルを削除する
        /// </summary>
        /// <param name="callBackName">JavaScript側CallBack名</param>
        public void DeleteSaveData(string callBackName, string fileName)
        {
            if (!Regex.IsMatch(fileName, "^tbrg_[a-z_0-9]+$"))
            {
                actJavaScriptEvent(jsCallBaseName + "[\"" + callBackName + "\"](false);");
                return;
            }

            string path = this.common.baseDir + "\\save\\" + fileName + this.saveext;
            if (!File.Exists(path))
            {
                actJavaScriptEvent(jsCallBaseName + "[\"" + callBackName + "\"](false);");
                return;
            }

            // Errors from the delete, such as a locked file, are logged and reported as false
            // instead of propagating to script.
            try
            {
                File.Delete(path);
            }
            catch(Exception ex)
            {
                CommonClass.WriteError(ex);
                actJavaScriptEvent(jsCallBaseName + "[\"" + callBackName + "\"](false);");
                return;
            }

            actJavaScriptEvent(jsCallBaseName + "[\"" + callBackName + "\"](true);");
        }

        /// <summary>
        /// 拡大機能
        /// </summary>
        public void ChangeContentSize(string callBackName, int w, int h, double scale)
        {
            // The width, height and scale go to the helper unchanged, and its boolean result picks
            // the callback argument.
            if (!this.common.ChangeContentSize(w, h, scale))
            {
                actJavaScriptEvent(jsCallBaseName + "[\"" + callBackName + "\"](false);");
                return;
            }
            actJavaScriptEvent(jsCallBaseName + "[\"" + callBackName + "\"](true);");
        }

        /// <summary>
        /// 汎用ツクール上で発生したエラーをファイルに書き出す
        /// </summary>
        public void SendJsSysError(string callBackName, string message)
        {
            // The message is logged by the helper, and whether writing succeeded is passed back to
            // script.
            if (!CommonClass.WriteJsError(message))
            {
                actJavaScriptEvent(jsCallBaseName + "[\"" + callBackName + "\"](false);");
                return;
            }
            actJavaScriptEvent(jsCallBaseName + "[\"" + callBackName + "\"](true);");
        }

        /// <summary>
        /// 冒険者データをエクスポートする
        /// </summary>
        public void ExportMyAdventurerCharactor(string callBackName, string data, string face, string chipset, string talk)
        {
            // 顔グラ画像パス
            string faceFile = null;
            // 中間グラ画像パス
            string chipsetFile = null;

            // 選択した画像が正しいかのチェック
            if (face != null)
            {
                // フォルダパスが入っていた場合は不正とみなす
                if (face.Contains("\\"))
                {
                    // A backslash in the face name is rejected before any path is built.
                    actJavaScriptEvent(jsCallBaseName + "[\"" + callBackName + "\"](false);");
                    return;
                }
                // ファイルパスチェック
                faceFile = this.common.baseDir + this.common.gameBaseDirPath + "mydata\\face\\" + face + ".png";
                // Both checks must pass: the file has to exist, and IsInMyDataDir has to confirm
                // that the name stays inside mydata\face. The second check rejects names such as
                // "../x" that contain no backslash but still climb out of the folder.
                if (!File.Exists(faceFile) || !IsInMyDataDir("face", face + ".png"))
                {
                    actJavaScriptEvent(jsCallBaseName + "[\"" + callBackName + "\"](false);");
                    return;
                }
            }
            if (chipset != null)
            {
                // フォルダパスが入っていた場合は不正とみなす
                if (chipset.Contains("\\"))
                {
                    actJavaScriptEvent(jsCallBaseName + "[\"" + callBackName + "\"](false);");
                    return;
                }
                // The chipset name must have exactly three underscore-separated parts, and the
                // first part is not used in the path. For example, "c_hero_2" maps to
                // mydata\chipset\hero\2.png, while "c_hero" or "a_b_c_d" is rejected.
                string[] chipArray = chipset.Split('_');
                if (chipArray.Length != 3)
                {
                    actJavaScriptEvent(jsCallBaseName + "[\"" + callBackName + "\"](false);");
                    return;
                }
                // ファイルパスチェック
                chipsetFile = this.common.baseDir + this.common.gameBaseDirPath + "mydata\\chipset\\" + chipArray[1] + "\\" + chipArray[2] + ".png";
                if (!File.Exists(chipsetFile) || !IsInMyDataDir("chipset", chipArray[1] + "\\" + chipArray[2] + ".png"))
                {
                    actJavaScriptEvent(jsCallBaseName + "[\"" + callBackName + "\"](false);");
                    return;
                }
            }

            // The timestamp names both the temp file in the system temp folder and the default
            // name offered in the save dialog.
            string now = DateTime.Now.ToString("yyyyMMddHHmmss");
            string tmpZipName = now + ".tbrgchtmp";
            string zipName = now + ".tbrgch";
            string tmpFilePath = Path.Combine(Path.GetTempPath(), tmpZipName);
            using (var fs = File.Create(tmpFilePath))
            using (var zipStream = new ZipOutputStream(fs))
            {
                // The password comes from AnFkA and must match the one ImportMyAdventurerCharactor
                // uses, or the entries cannot be read back.
                zipStream.Password = AnFkA(anfkK);
                // Level 9 is the strongest deflate compression.
                zipStream.SetLevel(9);

                // data.json is always written. The face, chipset and talk entries are added only
                // when their inputs were given, in the order face.png, chipset.png, talk.txt.
                if (!AddStringToArchive(zipStream, data, "data.json"))
                {
                    actJavaScriptEvent(jsCallBaseName + "[\"" + callBackName + "\"](false);");
                    return;
                }

                if (faceFile != null && !AddFileToArchive(zipStream, faceFile, "face.png"))
                {
                    actJavaScriptEvent(jsCallBaseName + "[\"" + callBackName + "\"](false);");
                    return;
                }

                if (chipsetFile != null && !AddFileToArchive(zipStream, chipsetFile, "chipset.png"))
                {
                    actJavaScriptEvent(jsCallBaseName + "[\"" + callBackName + "\"](false);");
                    return;
                }

                if (talk != null && !AddStringToArchive(zipStream, talk, "talk.txt"))
                {
                    actJavaScriptEvent(jsCallBaseName + "[\"" + callBackName + "\"](false);");
                    return;
                }
            }

            // The dialog is shown only after the using block has closed the zip, so the temp file
            // is complete before it is moved.
            using (SaveFileDialog saveFileDialog = new SaveFileDialog())
            {
                saveFileDialog.Filter = "冒険者データ (*.tbrgch)|*.tbrgch|All files (*.*)|*.*";
                saveFileDialog.Title = "保存先を選択してください";
                saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                saveFileDialog.FileName = zipName;
                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        // An existing target is deleted first because File.Move throws when the
                        // destination already exists.
                        if (File.Exists(saveFileDialog.FileName))
                        {
                            File.Delete(saveFileDialog.FileName);
                        }
                        File.Move(tmpFilePath, saveFileDialog.FileName);
                    }
                    catch (Exception)
                    {
                        actJavaScriptEvent(jsCallBaseName + "[\"" + callBackName + "\"](false);");
                        return;
                    }
                }
                else
                {
                    // Cancelling the dialog removes the temp zip and reports false.
                    File.Delete(tmpFilePath);
                    actJavaScriptEvent(jsCallBaseName + "[\"" + callBackName + "\"](false);");
                    return;
                }
            }

            // 念の為削除しておく
            if (File.Exists(tmpFilePath))
            {
                // Deletes the temp zip if it still exists at this point.
                File.Delete(tmpFilePath);
            }

            actJavaScriptEvent(jsCallBaseName + "[\"" + callBackName + "\"](true);");
        }


        // データをZIPに追加する共通メソッド
        static bool AddFileToArchive(ZipOutputStream zipOutputStream, string filePath, string entryName)
        {
            try
            {
                // The entry's timestamp and declared size come from the source file.
                FileInfo fileInfo = new FileInfo(filePath);
                ZipEntry entry = new ZipEntry(entryName)
                {
                    DateTime = fileInfo.LastWriteTime,
                    Size = fileInfo.Length,
                };
                // With a password set on the stream, a 256-bit AES key size makes SharpZipLib
                // write this entry AES-encrypted.
                entry.AESKeySize = 256;
                zipOutputStream.PutNextEntry(entry);

                // The file is copied through a 4096-byte buffer rather than being read whole into
                // memory.
                byte[] buffer = new byte[4096]; // バッファサイズを指定

                using (var fileStream = File.OpenRead(filePath))
                {
                    StreamUtils.Copy(fileStream, zipOutputStream, buffer); // StreamUtilsを使用してコピー
                }

                zipOutputStream.CloseEntry();
            }
            catch (Exception)
            {
                // Any failure, including a missing file or a write error, becomes false, and the
                // caller then reports failure to script.
                return false; // エラーが発生した場合は false を返す
            }
            return true; // 正常に処理された場合は true を返す
        }

        // 文字列データを Zip内ファイルとして追加するメソッド
        static bool AddStringToArchive(ZipOutputStream zipOutputStream, string content, string entryName)
        {
            try
            {
                // The declared size is the UTF-8 byte count, which matches the bytes written
                // below. For example, "あ" counts as 3 bytes, not 1. A null content throws here and
                // returns false.
                ZipEntry entry = new ZipEntry(entryName)
                {
                    DateTime = DateTime.Now,
                    Size = Encoding.UTF8.GetByteCount(content),
                };
                entry.AESKeySize = 256;
                zipOutputStream.PutNextEntry(entry);

                byte[] bytes = Encoding.UTF8.GetBytes(content);
                zipOutputStream.Write(bytes, 0, bytes.Length);

                zipOutputStream.CloseEntry();
            }
            catch (Exception)
            {
                return false; // エラーが発生した場合は false を返す
            }
            return true; // 正常に処理された場合は true を返す
        }

        /// <summary>
        /// 冒険者データをインポートする
        /// </summary>
        public void ImportMyAdventurerCharactor(string callBackName)
        {
            // Shows the .tbrgch filter first, with an option to show all files.
            OpenFileDialog openFileDialog = new OpenFileDialog()
            {
                Filter = "冒険者データ (*.tbrgch)|*.tbrgch|All files (*.*)|*.*",
                Title = "読み込む冒険者のデータを選択してください",
            };
            if (openFileDialog.ShowDialog() != DialogResult.OK)
            {
                actJavaScriptEvent(jsCallBaseName + "[\"" + callBackName + "\"](false);");
                return;
            }
            string filePath = openFileDialog.FileName;

            // 一時フォルダを作成する
            string tmpDirName = "tbrgch-" + Guid.NewGuid().ToString("N");
            // A GUID in "N" format (32 hex digits, no dashes) gives each import its own folder
            // under the system temp path.
            string tempDir = Path.Combine(Path.GetTempPath(), tmpDirName);
            Directory.CreateDirectory(tempDir);

            // Opening the zip, a wrong password, a bad entry name and any extraction error all
            // fall into the catch below and report false.
            try
            {
                // zipファイルを読み込む
                using (ZipFile zip = new ZipFile(filePath))
                {
                    // パスワードを指定
                    zip.Password = AnFkA(anfkK);

                    // アーカイブ内のエントリーを列挙
                    foreach (ZipEntry entry in zip)
                    {
                        // ファイルの場合に一時フォルダに展開する
                        if (entry.IsFile)
                        {
                            // Each entry name is resolved to a full path and must lie under the
                            // temp folder. For example, "..\evil.txt" resolves outside it and
                            // throws.
                            string fileName = entry.Name;
                            string filePathInZip = Path.GetFullPath(Path.Combine(tempDir, fileName));
                            // A trailing separator is forced onto the root so that a sibling
                            // folder sharing the prefix, such as "tbrgch-abcX" next to
                            // "tbrgch-abc", does not pass the StartsWith test.
                            string tempRoot = Path.GetFullPath(tempDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                            if (!filePathInZip.StartsWith(tempRoot, StringComparison.OrdinalIgnoreCase))
                            {
                                throw new IOException("Invalid entry name: " + fileName);
                            }
                            // Entries inside subfolders get those folders created before the file
                            // is written.
                            string outputDirectory = Path.GetDirectoryName(filePathInZip);
                            if (outputDirectory.Length > 0)
                            {
                                Directory.CreateDirectory(outputDirectory);
                            }
                            // The entry is read through the archive's password and copied into a
                            // new file under the temp folder.
                            using (Stream zipStream = zip.GetInputStream(entry))
                            using (FileStream fileStream = File.Create(filePathInZip))
                            {
                                zipStream.CopyTo(fileStream);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                actJavaScriptEvent(jsCallBaseName + "[\"" + callBackName + "\"](false);");
                return;
            }

            // 各種ファイルを読み込む
            string face = "";
            // Each part is optional. A missing face.png, chipset.png or talk.txt is sent to script
            // as an empty string.
            string facePath = Path.Combine(tempDir, "face.png");
            if (File.Exists(facePath))
            {
                // The image is decoded and re-encoded as PNG, so a face.png that is not a valid
                // image makes the whole import report false.
                face = ConvertImageToBase64(facePath);
                if (face == null)
                {
                    actJavaScriptEvent(jsCallBaseName + "[\"" + callBackName + "\"](false);");
                    return;
                }
            }
            string chipset = "";
            string chipsetPath = Path.Combine(tempDir, "chipset.png");
            if (File.Exists(chipsetPath))
            {
                chipset = ConvertImageToBase64(chipsetPath);
                if (chipset == null)
                {
                    actJavaScriptEvent(jsCallBaseName + "[\"" + callBackName + "\"](false);");
                    return;
                }
            }
            string talk = "";
            string talkPath = Path.Combine(tempDir, "talk.txt");
            if (File.Exists(talkPath))
            {
                try
                {
                    string fileContent = File.ReadAllText(talkPath);
                    // Base64 text contains no quotes or line breaks, so it can sit inside the
                    // double-quoted string literals of the callback script.
                    talk = Convert.ToBase64String(Encoding.UTF8.GetBytes(fileContent)).Replace("\r\n", "").Replace("\n", "");
                }
                catch (Exception)
                {
                    actJavaScriptEvent(jsCallBaseName + "[\"" + callBackName + "\"](false);");
                    return;
                }
            }

            // JavaScriptに送信するdata
            string data = "";
            // data.json is required. If it is missing, ReadAllText throws and the import reports
            // false.
            string dataPath = Path.Combine(tempDir, "data.json");
            try
            {
                string fileContent = File.ReadAllText(dataPath);
                data = Convert.ToBase64String(Encoding.UTF8.GetBytes(fileContent)).Replace("\r\n", "").Replace("\n", "");
            }
            catch (Exception)
            {
                actJavaScriptEvent(jsCallBaseName + "[\"" + callBackName + "\"](false);");
                return;
            }

            // The folder name is recorded only after every part has been read. The callback
            // receives true, the folder name, the data, the face, the chipset and the talk, in
            // that order.
            importTmpDirName = tmpDirName;
            actJavaScriptEvent(jsCallBaseName + "[\"" + callBackName + "\"](true, \"" + importTmpDirName + "\", \"" + data + "\", \"" + face + "\", \"" + chipset + "\", \"" + talk + "\");");
        }

        /// <summary>
        /// 冒険者情報のファイルを上書き保存する
        /// </summary>
        public void OverwriteMyAdventurerCharactorData(string callBackName, string tmpDirName, string face, string chipset, string talk, int talkNewMax)
        {
            // Only the folder from the most recent successful import is accepted. A later import
            // replaces the earlier one, and any other name is refused before a path is built.
            if (this.importTmpDirName != tmpDirName)
            {
                actJavaScriptEvent(jsCallBaseName + "[\"" + callBackName + "\"](false);");
                return;
            }
            // The folder must still exist in the temp path.
            string tempDir = Path.Combine(Path.GetTempPath(), tmpDirName);
            if (!Directory.Exists(tempDir))
            {
                actJavaScriptEvent(jsCallBaseName + "[\"" + callBackName + "\"](false);");
                return;
            }
            // 顔グラ画像パス
            string inputFace = null;
            // A non-null face means the extracted face.png is written to mydata\face under that
            // name. IsInMyDataDir bounds the name to that folder.
            if (face != null)
            {
                inputFace = Path.Combine(tempDir, "face.png");
                if (!File.Exists(inputFace) || !IsInMyDataDir("face", face + ".png"))
                {
                    actJavaScriptEvent(jsCallBaseName + "[\"" + callBackName + "\"](false);");
                    return;
                }
            }
            // 中間グラ画像パス
            string inputChipset = null;
            string outPathChipset = null;
            if (chipset != null)
            {
                inputChipset = Path.Combine(tempDir, "chipset.png");
                if (!File.Exists(inputChipset))
                {
                    actJavaScriptEvent(jsCallBaseName + "[\"" + callBackName + "\"](false);");
                    return;
                }
                // Uses the same three-part chipset format as the export. For example, "c_hero_2"
                // targets mydata\chipset\hero\2.png.
                string[] chipArray = chipset.Split('_');
                if (chipArray.Length != 3 || !IsInMyDataDir("chipset", chipArray[1] + "\\" + chipArray[2] + ".png"))
                {
                    actJavaScriptEvent(jsCallBaseName + "[\"" + callBackName + "\"](false);");
                    return;
                }
                outPathChipset = this.common.baseDir + this.common.gameBaseDirPath + "mydata\\chipset\\" + chipArray[1] + "\\" + chipArray[2] + ".png";
            }

            // 会話ファイルパス
            string inputTalk = null;
            string fileContent = null;
            if (talk != null)
            {
                inputTalk = Path.Combine(tempDir, "talk.txt");
                // The talk name maps to mydata\talk\<talk>.js and must stay inside that folder.
                if (!File.Exists(inputTalk) || !IsInMyDataDir("talk", talk + ".js"))
                {
                    actJavaScriptEvent(jsCallBaseName + "[\"" + callBackName + "\"](false);");
                    return;
                }
                using (FileStream fs = new FileStream(inputTalk, FileMode.Open))
                using (StreamReader sr = new StreamReader(fs))
                {
                    // Backslashes are doubled before the backtick and "${" escapes are added, so
                    // the backslashes those escapes introduce are not doubled again. For example,
                    // C:\x ${y} becomes C:\\x \${y}.
                    string talkContent = sr.ReadToEnd();
                    // テンプレート文字列の中なので \ ` ${ をエスケープして本文をそのまま残す
                    fileContent = "var LOADDATA = `\n" + talkContent.Replace("\\", "\\\\").Replace("`", "\\`").Replace("${", "\\${") + "\n`;";
                }
            }

            // 顔グラ入力
            if (inputFace != null)
            {
                // All inputs are validated before the first write. The writes then run in the
                // order face, chipset, talk, link, and any failure returns at once with the
                // earlier files already replaced. File.Move consumes the temp face.png, so a
                // second overwrite from the same import finds no face file.
                string outPathFace = this.common.baseDir + this.common.gameBaseDirPath + "mydata\\face\\" + face + ".png";
                try
                {
                    if (File.Exists(outPathFace))
                    {
                        File.Delete(outPathFace);
                    }
                    File.Move(inputFace, outPathFace);
                }
                catch (Exception)
                {
                    actJavaScriptEvent(jsCallBaseName + "[\"" + callBackName + "\"](false);");
                    return;
                }
            }
            // 中間グラ入力
            if (inputChipset != null)
            {
                try
                {
                    if (File.Exists(outPathChipset))
                    {
                        File.Delete(outPathChipset);
                    }
                    // As with the face, an existing target is removed first and the temp
                    // chipset.png is moved rather than copied.
                    File.Move(inputChipset, outPathChipset);
                }
                catch (Exception)
                {
                    actJavaScriptEvent(jsCallBaseName + "[\"" + callBackName + "\"](false);");
                    return;
                }
            }
            // 会話ファイル入力
            if (fileContent != null)
            {
                // The generated script replaces any existing talk file of that name.
                string outPathTalk = this.common.baseDir + this.common.gameBaseDirPath + "mydata\\talk\\" + talk + ".js";
                try
                {
                    if (File.Exists(outPathTalk))
                    {
                        File.Delete(outPathTalk);
                    }
                    File.WriteAllText(outPathTalk, fileContent);
                }
                catch (Exception)
                {
                    actJavaScriptEvent(jsCallBaseName + "[\"" + callBackName + "\"](false);");
                    return;
                }
            }
            // 会話ファイル最大値書き込み
            if (talkNewMax != -1)
            {
                // A value of -1 leaves _LINK.js untouched. Any other value, such as 12, rewrites
                // it as "var LOADDATA = [12];" followed by its trailing comment.
                string outPathTalkLink = this.common.baseDir + this.common.gameBaseDirPath + "mydata\\talk\\_LINK.js";
                string fileContentTalkLink = "var LOADDATA = [" + talkNewMax.ToString() + "];          // 会話ファイルの読込範囲(最大)";
                try
                {
                    if (File.Exists(outPathTalkLink))
                    {
                        File.Delete(outPathTalkLink);
                    }
                    File.WriteAllText(outPathTalkLink, fileContentTalkLink);
                }
                catch (Exception)
                {
                    actJavaScriptEvent(jsCallBaseName + "[\"" + callBackName + "\"](false);");
                    return;
                }
            }
            actJavaScriptEvent(jsCallBaseName + "[\"" + callBackName + "\"](true);");
        }

        // game\mydata\dir に name を付けたパスが dir の外に出ないか
        private bool IsInMyDataDir(string dir, string name)
        {
            // The folder path ends with a separator, so its full form keeps the separator and a
            // sibling such as mydata\face2 cannot pass the prefix test. For example, name
            // "..\..\x.png" under "face" resolves outside the folder and yields false. GetFullPath
            // errors on malformed names also yield false.
            string dirPath = this.common.baseDir + this.common.gameBaseDirPath + "mydata\\" + dir + "\\";
            try
            {
                return Path.GetFullPath(dirPath + name).StartsWith(Path.GetFullPath(dirPath), StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        // アプリ側で行う暗号化と復号
        private string AnFk(string input, string key)
        {
            // Each character is XORed with the key character at the same index modulo the key
            // length. For example, with a 4-character key, index 5 uses key character 1. XORing
            // twice with the same key restores the input, so one function serves both directions.
            char[] inputChar = input.ToCharArray();
            char[] keyChar = key.ToCharArray();
            char[] result = new char[input.Length];

            for (int i = 0; i < input.Length; i++)
            {
                result[i] = (char)(inputChar[i] ^ keyChar[i % key.Length]);
            }

            return new string(result);
        }
        private string AnFkA(string input)
        {
            // The key is anfkK0 joined with a fixed suffix, and the same key is used for export
            // and import.
            return AnFk(input + "", this.anfkK0 + "KEY_SUFFIX_PLACEHOLDER");
        }

        // 画像ファイルを読込んでBase64してJavaScriptとやり取りする
        private static string ConvertImageToBase64(string imagePath)
        {
            // Any load or encode failure returns null, and callers treat null as failure.
            try
            {
                // Disposing the image releases the file lock GDI+ holds on the file it loaded. The
                // override step can then move the extracted face.png and chipset.png.
                using (Image image = Image.FromFile(imagePath))
                {
                    using (var m = new MemoryStream())
                    {
                        image.Save(m, System.Drawing.Imaging.ImageFormat.Png);
                        byte[] imageBytes = m.ToArray();

                        // Base64に変換する
                        return Convert.ToBase64String(imageBytes);
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// タイトル変更
        /// </summary>
        public void SendIsTr(bool isTr)
        {
            // Passes the flag to the main form's title. No callback is invoked.
            this.common.mainForm.SetTitle(isTr);
        }


        /// <summary>
        /// マップデータを出力する
        /// </summary>
        public void ExportMapData(string callBackName, string data)
        {
            // The timestamp is used only as the default file name offered in the dialog.
            string now = DateTime.Now.ToString("yyyyMMddHHmmss");
            string fileName = now + ".tbrgmp";
            using (SaveFileDialog saveFileDialog = new SaveFileDialog())
            {
                saveFileDialog.Filter = "マップデータ (*.tbrgmp)|*.tbrgmp|All files (*.*)|*.*";
                saveFileDialog.Title = "保存先を選択してください";
                saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                saveFileDialog.FileName = fileName;
                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        // The text is written exactly as received, replacing any existing file the
                        // user picked.
                        File.WriteAllText(saveFileDialog.FileName, data);
                    }
                    catch (Exception)
                    {
                        actJavaScriptEvent(jsCallBaseName + "[\"" + callBackName + "\"](false);");
                        return;
                    }
                }
                else
                {
                    actJavaScriptEvent(jsCallBaseName + "[\"" + callBackName + "\"](false);");
                    return;
                }
            }
            actJavaScriptEvent(jsCallBaseName + "[\"" + callBackName + "\"](true);");
        }

        /// <summary>
        /// マップデータを選択して返す
        /// </summary>
        public void ImportMapData(string callBackName)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog()
            {
                Filter = "マップデータ (*.tbrgmp)|*.tbrgmp|All files (*.*)|*.*",
                Title = "読み込むマップデータを選択してください",
            };
            if (openFileDialog.ShowDialog() != DialogResult.OK)
            {
                actJavaScriptEvent(jsCallBaseName + "[\"" + callBackName + "\"](false);");
                return;
            }
            try
            {
                // The whole file is JSON-encoded as one string. Read errors and a null encoding
                // both report false.
                string fileContent = File.ReadAllText(openFileDialog.FileName);
                string jsonData = this.common.JsonEncode(fileContent);
                if (jsonData == null) { actJavaScriptEvent(jsCallBaseName + "[\"" + callBackName + "\"](false);"); return; }
                actJavaScriptEvent(jsCallBaseName + "[\"" + callBackName + "\"](true, " + jsonData + ");");
            }
            catch (Exception)
            {
                actJavaScriptEvent(jsCallBaseName + "[\"" + callBackName + "\"](false);");
            }
        }

        /// <summary>
        /// ゲームを閉じる 
        /// </summary>
        public void CloseGame()
        {
            // Closes the main form directly. No callback is invoked.
            this.common.mainForm.Close();
        }
    }
}
