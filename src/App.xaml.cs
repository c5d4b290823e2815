/*
 * Builds the application's shared objects once, when the app is constructed, and at startup lets
 * only one running copy continue. The constructor first sets a default window font, then loads the
 * app parameters and creates the register, sample, display, filter, histogram and screen objects
 * in dependency order, handing earlier objects to later ones. The serial port object is created
 * last because it takes five of them. All of these stay in public fields for other code to reach.
 */
using System.Runtime.Remoting.Metadata;
using System.Windows;
using System.Windows.Media;

using System.Drawing.Text;

using System.Threading;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Management;

namespace BELNONIA
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        public AppParam appParam;  // アプリ・パラメータ
        public RegParam regParam;  // レジスタ・パラメータ
        public Rx23reg rx23Reg;    // Rx23e-B制御レジスタ
        public SampleData sampleData;  // サンプルデータ
        public AppData appData;   // アプリデータ
        public SerialCom serialCom;    // シリアルポート
        public WaveCtrl waveCtrl;      // 波形表示コントローラ
        public Sinc4Ctrl sinc4Ctrl;    // SINC4フィルタコントローラ
        public Histograms histograms;  // ヒストグラム
        public ApplicationCtrl applicationCtrl;  // アプリケーション画面コントローラ

        /// <summary>
        /// Kept in a static field so the named mutex stays owned for the whole process, and a
        /// second launch sees that the name is already taken.
        /// </summary>
        private static Mutex mtx;

        private App()
        {
            // ウインドウの新規作成時のフォントとサイズを変える
            FontFamily font_m = new FontFamily("Yu Gothic UI");
            double fsize = 12.0F;

            Style style = new Style(typeof(Window));
            style.Setters.Add(new Setter(Control.FontFamilyProperty, font_m));
            style.Setters.Add(new Setter(Control.FontSizeProperty, fsize));
            // Overriding the Window style metadata makes each Window created after this use Yu
            // Gothic UI at size 12, unless that window sets its own style.
            FrameworkElement.StyleProperty.OverrideMetadata(typeof(Window), new FrameworkPropertyMetadata(style));

            // アプリ・パラメータの初期化
            appParam = new AppParam();
            appParam.Load();

            regParam  = new RegParam();  // レジスタ・パラメータ初期化
            rx23Reg   = new Rx23reg(regParam);    // RX23EB制御レジスタの初期化
            sampleData = new SampleData(regParam, rx23Reg);     // サンプル・データの初期化

            // AppData stays null when Application_Enable is false, and that null is passed on to
            // ApplicationCtrl and SerialCom.
            appData = null;
            if (appParam.Application_Enable)
            {
                appData = new AppData();       // アプリ・データを初期化
            }
            waveCtrl  = new WaveCtrl(appParam, sampleData);  // 波形表示コントローラの初期化
            sinc4Ctrl = new Sinc4Ctrl();       // SINC4フィルタの初期化
            histograms = new Histograms(appParam, sampleData, waveCtrl);    // ヒストグラムの初期化
            applicationCtrl = new ApplicationCtrl(appParam, appData);   // アプリケーション画面の初期化

            serialCom = new SerialCom(appParam, rx23Reg, sampleData, appData, histograms);  // シリアルポートの初期化

        }

        // 多重起動の防止
        void Application_Startup(object sender, StartupEventArgs e)
        {
            bool createdNew;
            mtx = new Mutex(true,
                            "BELNONIA_INSTANCE_MUTEX",
                            out createdNew);
            // createdNew is false when another process already holds the named mutex, so this copy
            // shuts down and returns.
            if (!createdNew)
            {
                App.Current.Shutdown();
                return;
            }
        }
    }
}
