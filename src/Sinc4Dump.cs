/*
 * Defines a dump row holding one frequency and its gain, plus a holder whose observable collection
 * starts with a single zero row. DrawGraph clears this list of rows and refills it on each redraw.
 */
using System.Collections.ObjectModel;

namespace BELNONIA
{
    // SINC4のフィルタのダンプ表示用のデータ型
    public class Sinc4DumpList
    {
        public double Freq { get; set; }
        public double Gain { get; set; }
    }

    // Sinc4Dump.xaml
    // コレクションの定義
    public class Sinc4DumpListData //簡単な学習のためクラスをMainWindowではなく、別クラスで宣言
    {
        //データ定義をObservableCollectionで行ってリストにする
        public ObservableCollection<Sinc4DumpList> Data { get; set; }

        public Sinc4DumpListData()
        {
            Data = new ObservableCollection<Sinc4DumpList>
            {
                 new Sinc4DumpList(){Freq=       0,  Gain = 0},
            };
        }
    }
}
