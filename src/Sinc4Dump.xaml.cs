/*
 * A window that lists the dump rows and copies the selected ones to the clipboard as CSV text when
 * Ctrl+C is pressed. Closing the window only hides it and unchecks the owner's dump toggle, so the
 * same instance can be shown again. UpdateUnit renames the frequency column, and the copied header
 * follows that name.
 */
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BELNONIA
{
    /// <summary>
    /// Sinc4Dump.xaml の相互作用ロジック
    /// </summary>
    public partial class Sinc4Dump : Window
    {
        // ---コンストラクタ---
        public Sinc4Dump()
        {
            InitializeComponent();
        }

        // ---メンバ関数---
        // ウィンドウを閉じようとしたら非表示にするだけにする
        private void Sinc4Dump_Closing(object sender, CancelEventArgs e)
        {
            // The owner must be a MainWindow, or this cast throws. Setting Cancel keeps the window
            // alive instead of disposing it.
            var owner = (MainWindow)Owner;
            owner.sinc4tab.btnDump.IsChecked = false;
            Hide();
            e.Cancel = true;
        }

        // Ctrl+Cを検出
        private void Sinc4Dump_KeyDown(object sender, KeyEventArgs e)
        {
            // Modifiers must be exactly Control, so Ctrl+Shift+C does not copy.
            if ((Keyboard.Modifiers == ModifierKeys.Control) && (e.Key == Key.C))
            {
                // クリップボードに選択したデータを保存する
                Copy2Clipboard();
            }
        }

        // クリップボードに選択したデータを保存する
        private void Copy2Clipboard()
        {
            var saveCursor = this.Cursor;

            this.Cursor = Cursors.Wait;

            // ヘッダー文字列CSV
            var gv = (GridView)listView.View;
            var stringBuilder = new StringBuilder();
            // The header row takes the live column headers, so it shows whichever name UpdateUnit
            // last set.
            var hs = $@"{gv.Columns[0].Header},{gv.Columns[1].Header}" + "\r\n";
            stringBuilder.Append(hs);

            // 選択したアイテムのみCSVにして格納
            foreach (Sinc4DumpList item in listView.Items)
            {
                // The loop walks Items rather than SelectedItems, so rows come out in list order,
                // not in the order they were clicked.
                if (listView.SelectedItems.Contains(item) == true)
                {
                    hs = $"{item.Freq},{item.Gain}" + "\r\n";
                    stringBuilder.Append(hs);
                }
            }

            // 全文コピー
            hs = stringBuilder.ToString();

            // コピー実行
            Clipboard.SetText(hs);

            this.Cursor = saveCursor;
        }

        // 物理軸、正規化周波数軸の単位の書き換え
        public void UpdateUnit(bool PhysicalFlg)
        {
            var gv = (GridView)listView.View;
            if (PhysicalFlg == true)
            {
                gv.Columns[0].Header = "Frequency";
            }
            else
            {
                gv.Columns[0].Header = "Normalized Frequency";
            }
        }
    }
}
