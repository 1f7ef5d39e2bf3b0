/*
 * Test support shared by the UI tests. Each Main is built in a fresh temp folder that is made the
 * current folder, with Console output captured so the scripts the WebView2 stub prints can be read
 * back. Answer polls for modal forms, so a test can reply to a dialog that blocks its own call.
 * Tests run one at a time because the current folder and Console.Out are shared by the whole
 * process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

// フォームとカレントディレクトリ、標準出力を使うので順番に実行する
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CyleNo.Tests
{
    internal static class Helpers
    {
        /// <summary>
        /// 新しいフォルダをカレントにして Program と同じく Main を作る。stand-in が出すスクリプトは output に溜まる
        /// </summary>
        public static Main NewMain(out StringWriter output)
        {
            string dir = Path.Combine(Path.GetTempPath(), "cyleno-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // The folder is made current before Main is built, so relative paths the tests check,
            // such as save/, resolve inside it.
            Directory.SetCurrentDirectory(dir);
            output = new StringWriter();
            Console.SetOut(output);
            return new Main();
        }

        /// <summary>
        /// Main_Load と同じく InitWebView2 まで進めたゲーム画面
        /// </summary>
        public static Main StartGame(out StringWriter output)
        {
            var main = NewMain(out output);
            main.common.InitWebView2();
            return main;
        }

        public static IEnumerable<Control> AllControls(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (var child in AllControls(c)) yield return child;
            }
        }

        /// <summary>
        /// isTarget に当たるモーダルな画面（メッセージボックスやファイルダイアログ）が開いたら act で答える
        /// </summary>
        public static void Answer(Func<Form, bool> isTarget, Action<Form> act)
        {
            // A WinForms timer ticks from the message loop that a modal dialog runs, so it fires
            // while ShowDialog blocks the test's thread.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                var form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible && isTarget(f));
                if (form == null) return;
                // The timer is disposed before act runs, so a later tick cannot answer the same
                // dialog or the next one.
                timer.Dispose();
                act(form);
            };
            timer.Start();
        }

        /// <summary>
        /// Mono のファイルダイアログにファイル名を入れて OK する（null ならキャンセル）
        /// </summary>
        public static void AnswerFileDialog(string path)
        {
            Answer(form => !(form is Main), form =>
            {
                if (path == null)
                {
                    form.CancelButton.PerformClick();
                    return;
                }
                // First throws when there is no editable drop-down ComboBox of exactly that type.
                var name = AllControls(form).OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown);
                name.Text = path;
                form.AcceptButton.PerformClick();
            });
        }
    }
}
