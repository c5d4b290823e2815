/*
 * Draws the SINC4 frequency-response chart. DrawBackground first stores the canvas size and axis
 * type in the shared sinc4Ctrl and builds the grid lines, then calls DrawScaleX and DrawScaleY for
 * the axis labels. DrawGraph samples 10001 normalized frequencies, computes each gain in dB, plots
 * the points as the red polyline and refills the dump list with the same values. DrawGraph depends
 * on planeWidth, planeHeight and LinearFlg written by DrawBackground, so the background has to be
 * drawn first after a resize or an axis change.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace BELNONIA
{
    /// <summary>
    /// Sinc4Graph.xaml の相互作用ロジック
    /// </summary>
    public partial class Sinc4Graph : UserControl
    {
        // ---グローバル変数---
        private MainWindow g_MainWindow;
        /// <summary>
        /// Application-wide state holding ratio, fMod, axis ranges, flags and canvas size; this
        /// control both reads it and writes it.
        /// </summary>
        private Sinc4Ctrl sinc4Ctrl;
        private Polyline gPolyLine;
        /// <summary>
        /// This is the same instance as the polyline's Points, so Clear and Add here change the
        /// drawn curve directly.
        /// </summary>
        private PointCollection g_p_collection;
        private LineGeometry myLineGeometry;
        /// <summary>
        /// Major grid, drawn by my_path: horizontal lines, linear vertical lines and log decade
        /// lines.
        /// </summary>
        private GeometryGroup myGeometryGroup = new GeometryGroup();
        /// <summary>
        /// Minor log lines between decades, drawn by my_path2 in green.
        /// </summary>
        private GeometryGroup myGeometryGroup2 = new GeometryGroup();
        private Path my_path = new Path();
        private Path my_path2 = new Path();
        /// <summary>
        /// Thickness is a struct, so each InitScaleGridX/Y call gets a copy, and the field can then
        /// be overwritten for the next axis.
        /// </summary>
        private Thickness gridAdjust;
        private double g_gain;              // 正規化周波数において、サンプルキャリーとして選択した場合のゲイン(Y)
        private double g_gain_dB;           // 正規化周波数において、サンプルキャリーとして選択した場合のゲイン(dB)

        /// <summary>
        /// DrawBackground writes these in log mode and DrawScaleX reads them; DrawScaleX may
        /// increment fLogStart, but DrawBackground recomputes it before the next use.
        /// </summary>
        private double fLogMin;     //対数周波数の最小指数値
        private double fLogStart;   //対数周波数の開始指数値
        private double fLogMax;     //対数周波数の終了指数値

        // ---コンストラクタ---
        public Sinc4Graph()
        {
            InitializeComponent();
            // The cast throws if the main window is of another type.
            g_MainWindow = (MainWindow)Application.Current.MainWindow;
            sinc4Ctrl = ((App)Application.Current).sinc4Ctrl;


            // LineGeomtryのPointCollection設定
            g_p_collection = new PointCollection();

            // Pathの設定
            gPolyLine = new Polyline
            {
                Points = g_p_collection,
                Stroke = Brushes.Red,
                StrokeThickness = 1.0,
                StrokeLineJoin = PenLineJoin.Bevel
            };
            // The curve goes on canvas2, while both grid paths go on canvas1.
            canvas2.Children.Add(gPolyLine);

            // Gridの色設定
            // 実線
            my_path.Stroke = Brushes.WhiteSmoke;
            my_path.Data = myGeometryGroup;
            my_path.StrokeDashArray = new DoubleCollection()
            {
                2, 2    // 2ピクセル線で2ピクセル空白
            };
            canvas1.Children.Add(my_path);

            // 切れ目線
            my_path2.Stroke = Brushes.Green;            
            my_path2.Data = myGeometryGroup2;
            my_path2.StrokeDashArray = new DoubleCollection()
            {
                1, 2    // 1ピクセル線で2ピクセル空白
            };
            canvas1.Children.Add(my_path2);

            gridAdjust = new Thickness();
        }

        // 物理軸、正規化周波数軸の単位の書き換え
        public void UpdateUnit(bool PhysicalFlg)
        {
            if (PhysicalFlg == true)
            {
                lblHAxis.Content = "Frequency(Hz)";
            }
            else
            {
                lblHAxis.Content = "Normalized Frequency (f/fMOD)";
            }
        }

        // ---メンバ関数---
        // グラフの描画
        public void DrawGraph()
        {
            int i;
            double n_freq = 0;

            double freq = 0;
            double freqlog = 0;
            double x_a, y_s, y_b;
            double x_b, y_a, freq_min;
            double x_out = 0;
            double y_out = 0;
            double w_plot = 0;

            // The curve is cleared before the early returns, so a zero ratio or zero-size canvas
            // leaves the plot empty; the dump list is cleared later and keeps its old rows in that
            // case.
            g_p_collection.Clear();
            // y_b is the vertical span in dB; y_a later turns it into pixels per dB.
            y_b = sinc4Ctrl.y_axis_max - sinc4Ctrl.y_axis_min;

            // CIC Ratioが0なら放置
            if (sinc4Ctrl.Ratio == 0)
            {
                return;
            }
            if ((sinc4Ctrl.planeWidth == 0) || (sinc4Ctrl.planeHeight == 0))
            {
                return;
            }
            // freq_min and x_a are the axis start and span in plotted units: raw frequency for
            // linear, log10 for log. For example, a physical log axis from 10 to 100000 gives
            // freq_min 1 and x_a 4, so x_b is a quarter of the width per decade.
            if (sinc4Ctrl.PhysicalFlg == true)
            {
                if (sinc4Ctrl.LinearFlg == true)
                {
                    freq_min = sinc4Ctrl.x_axis_phy_min;
                    x_a = sinc4Ctrl.x_axis_phy_max - freq_min;
                }
                else
                {
                    freq_min = Math.Log10(sinc4Ctrl.x_axis_phy_min);
                    x_a = Math.Log10(sinc4Ctrl.x_axis_phy_max) - freq_min;
                }
            }
            else
            {
                if (sinc4Ctrl.LinearFlg == true)
                {
                    freq_min = sinc4Ctrl.x_axis_norm_min;
                    x_a = sinc4Ctrl.x_axis_norm_max - freq_min;
                }
                else
                {
                    freq_min = Math.Log10(sinc4Ctrl.x_axis_norm_min);
                    x_a = Math.Log10(sinc4Ctrl.x_axis_norm_max) - freq_min;
                }
            }
            x_b = sinc4Ctrl.planeWidth / x_a;
            y_a = sinc4Ctrl.planeHeight / y_b;

            // The sweep always runs over the normalized range; in physical mode each sample is
            // multiplied by fMod afterwards.
            n_freq = sinc4Ctrl.x_axis_norm_min;

            //Sinc4Dump 
            g_MainWindow.sinc4tab.g_ListData.Data.Clear();
            // 表示データだけ作る
            for (i = 0; i <= 10000; i++)
            {
                // Sinc4の利得
                g_gain = 1 / Math.Pow(2, Math.Ceiling(4 * Math.Log(sinc4Ctrl.Ratio, 2)) - 4 * Math.Log(sinc4Ctrl.Ratio, 2));

                // 正規化周波数において、サンプルキャリーとして選択した場合のゲイン(dB)
                g_gain_dB = 20 * Math.Log10(g_gain);

                // Sinc4の利得
                double sin1;
                double sin2;
                // The response is (sin(πRf)/(R·sin(πf)))^4 in dB: 40*log10 of the square equals
                // 80*log10 of the magnitude, and then the gain offset is added.
                sin1 = Math.Sin(2 * Math.PI * sinc4Ctrl.Ratio * n_freq / 2);
                sin2 = Math.Sin(2 * Math.PI * n_freq / 2);
                // At n_freq exactly 0 the denominator is zero; the ratio tends to 1 there, so only
                // the offset remains.
                if (sin2 == 0)
                {
                    y_out = g_gain_dB;
                }
                else
                {
                    y_out = Math.Log10(Math.Pow(sin1 / sin2 / sinc4Ctrl.Ratio, 2)) * 40 + g_gain_dB;
                }

                // グラフ空間上の座標を求める(X)
                if (sinc4Ctrl.PhysicalFlg == true)
                {
                    // 物理周波数なら正規化周波数に周波数を掛ける
                    freq = n_freq * sinc4Ctrl.fMod;
                    if (sinc4Ctrl.LinearFlg == true)
                    {
                        freqlog = freq;
                    }
                    else
                    {
                        freqlog = Math.Log10(freq);
                    }

                    //データ追加
                    Sinc4DumpList objdata = new Sinc4DumpList
                    {
                        Freq = freq,
                        Gain = y_out
                    };
                    g_MainWindow.sinc4tab.g_ListData.Data.Add(objdata);

                }
                else
                {
                    if (sinc4Ctrl.LinearFlg == true)
                    {
                        freqlog = n_freq;
                    }
                    else
                    {
                        freqlog = Math.Log10(n_freq);
                    }
                    //データ追加
                    Sinc4DumpList objdata = new Sinc4DumpList
                    {
                        Freq = n_freq,
                        Gain = y_out
                    };
                    g_MainWindow.sinc4tab.g_ListData.Data.Add(objdata);
                }
                // For example, a linear axis from 0 to 0.5 over 1000 px gives x_b 2000, so f = 0.1
                // maps to x = 200.
                x_out = (freqlog - freq_min) * x_b;

                // グラフ空間上の座標を求める(Y)
                y_s = (y_out - sinc4Ctrl.y_axis_max) * -1 * y_a;

                // XY平面に点を追加
                g_p_collection.Add(new Point(x_out, y_s));

                // The step is a ten-thousandth of the normalized range; it is recomputed on every
                // pass but stays constant.
                w_plot = (sinc4Ctrl.x_axis_norm_max - sinc4Ctrl.x_axis_norm_min) / 10000;
                n_freq = n_freq + w_plot;
            }
        }

        // グリッドと目盛りの描画を行う
        public void DrawBackground()
        {
            // グリッドの情報を初期化する
            myGeometryGroup.Children.Clear();
            myGeometryGroup2.Children.Clear();

            // キャンバスサイズを取得する
            sinc4Ctrl.planeWidth = canvas1.ActualWidth;
            sinc4Ctrl.planeHeight = canvas1.ActualHeight;

            // キャンバスサイズが0なら終了
            if ((sinc4Ctrl.planeWidth == 0) || (sinc4Ctrl.planeHeight == 0))
            {
                return;
            }

            // 横軸のスケール決定
            sinc4Ctrl.LinearFlg = false;
            // Any item text other than exactly "Linear" selects the logarithmic axis.
            if (((ComboBoxItem)g_MainWindow.sinc4tab.sinc4paramSet.cmbAxisType.SelectedValue).Content.ToString() == "Linear")
            {
                sinc4Ctrl.LinearFlg = true;
            }

            // グリッドが全体で何分割されているか
            sinc4Ctrl.grid_no_x = 10;
            sinc4Ctrl.grid_no_y = 10;

            // グリッドの間隔を描く
            sinc4Ctrl.grid_h = sinc4Ctrl.planeHeight / sinc4Ctrl.grid_no_y;
            sinc4Ctrl.grid_w = sinc4Ctrl.planeWidth / sinc4Ctrl.grid_no_x;
            double grid_hp;
            grid_hp = sinc4Ctrl.grid_h;
            // The loop stops below planeHeight - 1 so that rounding cannot add a line at the
            // bottom edge: 10 rows give 9 inner lines.
            while (grid_hp < sinc4Ctrl.planeHeight - 1)
            {
                myLineGeometry = new LineGeometry
                {
                    StartPoint = new Point(0, grid_hp),
                    EndPoint = new Point(sinc4Ctrl.planeWidth, grid_hp)
                };
                myGeometryGroup.Children.Add(myLineGeometry);
                grid_hp = grid_hp + sinc4Ctrl.grid_h;
            }         

            //描写の必要なグリッドを順番に描いていく
            double grid_wp;
            if (sinc4Ctrl.LinearFlg == true)
            {
                //横軸：リニア
                // 横軸のグリッドを初期化する
                g_MainWindow.waveFormTab.WaveView.InitScaleGridX(gridHLog, gridAdjust, 0);

                // 横軸の間隔を描く
                grid_wp = sinc4Ctrl.grid_w;
                while (grid_wp < sinc4Ctrl.planeWidth - 1)
                {
                    myLineGeometry = new LineGeometry
                    {
                        StartPoint = new Point(grid_wp, 0),
                        EndPoint = new Point(grid_wp, sinc4Ctrl.planeHeight)
                    };
                    myGeometryGroup.Children.Add(myLineGeometry);
                    grid_wp = grid_wp + sinc4Ctrl.grid_w;
                }
            }
            else
            {
                //横軸：対数
                var lg_fMin = 0.0;
                var lg_L = 0.0;
                var lg_a = 0.0;

                //グリッド描画用座標
                var grid_x = 0.0;

                g_MainWindow.sinc4tab.CheckMinFreq(sinc4Ctrl.PhysicalFlg);

                // 対数軸のスケール取得
                fLogMin = Math.Floor(Math.Log10(sinc4Ctrl.x_axis_phy_min));    //対数周波数下限　切り捨て
                fLogStart = Math.Ceiling(Math.Log10(sinc4Ctrl.x_axis_phy_min));//対数周波数下限　切り上げ
                fLogMax = Math.Ceiling(Math.Log10(sinc4Ctrl.x_axis_phy_max));  //対数周波数上限　切り上げ

                //計算 
                lg_fMin = Math.Log10(sinc4Ctrl.x_axis_phy_min);
                lg_L = Math.Log10(sinc4Ctrl.x_axis_phy_max) - lg_fMin;
                // lg_a is pixels per decade: 20 to 20000 Hz spans 3 decades, so 900 px gives 300.
                lg_a = sinc4Ctrl.planeWidth / lg_L;

                // Y指数目盛1から始まる左端の始まり
                var s_cnt = fLogMin;

                // Y指数目盛1から10までループさせ、指数目盛を上げていく。
                var n10val = Math.Ceiling(sinc4Ctrl.x_axis_phy_min / Math.Pow(10, s_cnt));
                var fval = Math.Pow(10, s_cnt) * n10val;

                // Lines fall at 20, 30 … 90, 100, 200 … while below the maximum minus 1, so a line
                // exactly at the maximum is left out.
                while (fval < sinc4Ctrl.x_axis_phy_max - 1)
                {
                    grid_x = (Math.Log10(fval) - lg_fMin) * lg_a;//対数計算の横座標が求まる
                    myLineGeometry = new LineGeometry
                    {
                        StartPoint = new Point(grid_x, 0),
                        EndPoint = new Point(grid_x, sinc4Ctrl.planeHeight)
                    };

                    // Multiples with n10val 1 are decade lines and go to the major group; 2 to 9
                    // go to the green minor group.
                    if (n10val == 1)
                    {
                        //メイン記録軸の描写のみ
                        myGeometryGroup.Children.Add(myLineGeometry);
                    }
                    else
                    {
                        myGeometryGroup2.Children.Add(myLineGeometry);
                    }
                    n10val++;//今取っている値に1加算する

                    // After 9 the multiplier wraps to 1 and the exponent rises, so 90 is followed
                    // by 100.
                    if (n10val > 9)
                    {
                        s_cnt++;//対数周波数の指数の桁数が１桁加算される
                        n10val = 1;
                    }

                    fval = Math.Pow(10, s_cnt) * n10val;
                }

                // グリッドと表記の横軸端に最も近い直線のズレ幅  最小値 - 最小指数対数値 × 横軸座標  - 1/2 直線分
                gridAdjust.Left = ((fLogStart - lg_fMin) * lg_a) - (lg_a / 2);
                gridAdjust.Right = sinc4Ctrl.planeWidth - ((fLogMax - 1 - lg_fMin) * lg_a) - (lg_a / 2);
                gridAdjust.Top = 0;
                gridAdjust.Bottom = 0;

                // In the 20 to 20000 Hz example this gives 2.
                var n = (int)(fLogMax - fLogStart - 1);
                //横軸グリッドを描画する
                g_MainWindow.waveFormTab.WaveView.InitScaleGridX(gridHLog, gridAdjust, n);

            }
            // The clamp keeps the next line from dividing by zero.
            if (sinc4Ctrl.grid_no_x < 1)
            {
                sinc4Ctrl.grid_no_x = 1;
            }
            // This runs in log mode too: gridH gets grid_no_x columns, shifted half a column so
            // each linear label centres on its line.
            gridAdjust.Left = -1 * (sinc4Ctrl.planeWidth / sinc4Ctrl.grid_no_x) / 2;
            gridAdjust.Right = gridAdjust.Left;
            gridAdjust.Top = 0;
            gridAdjust.Bottom = 0;
            g_MainWindow.waveFormTab.WaveView.InitScaleGridX(gridH, gridAdjust, sinc4Ctrl.grid_no_x);

            // スケールを描き込む
            DrawScaleX();
            DrawScaleY();
        }

        // 横軸の目盛の設定を行う
        public void DrawScaleX()
        {
            // 最小値と最大値の取得
            double x_min, x_max, x_dot;
            // リニアスケールの場合の測定は最大値-最小値を1/10
            // 対数の場合は最大値-最小値の1～9までをループさせる
            string unit;
            Label lb;
            double u;
            // Label values come from the text boxes, not from sinc4Ctrl's axis fields.
            x_min = g_MainWindow.sinc4tab.sinc4paramSet.txtMinH.NumberDouble;
            x_max = g_MainWindow.sinc4tab.sinc4paramSet.txtMaxH.NumberDouble;
            x_dot = (x_max - x_min) / sinc4Ctrl.grid_no_x;
            if (sinc4Ctrl.LinearFlg == true)
            {
                int m;
                // grid_no_x + 1 labels fill columns 0 to grid_no_x, one per line including both
                // edges: 0 to 0.5 with 10 columns gives 0, 0.05 … 0.5.
                for (m = 0; m <= sinc4Ctrl.grid_no_x; m++)
                {
                    unit = (x_min + (m * x_dot)).ToString("F");

                    //データ追加
                    lb = new Label
                    {
                        Content = unit
                    };
                    lb.SetValue(Grid.RowProperty, 0);
                    lb.SetValue(Grid.ColumnProperty, m);
                    lb.VerticalAlignment = VerticalAlignment.Center;
                    lb.HorizontalAlignment = HorizontalAlignment.Center;
                    gridH.Children.Add(lb);
                }
            }
            else
            {
                int cnt = 0;
                // 対数グリッドを表示する
                // 最小値の指数から1指数を増やしていく
                // 最小値が２、最大値が5なら100-200 200-300 300-400 400 500 までの記録軸を作る
                // しかし0.2 0.3 0.4は上限が０～１の値なので表記を無くす
                if (fLogStart == fLogMin)
                {
                    fLogStart++;
                    cnt = 1;
                }

                double st_n;
                // There is one label per power of ten from fLogStart to fLogMax - 1: 20 to 20000
                // Hz gives 100, 1000 and 10000.
                for (int i = (int)fLogStart; i < fLogMax; i++)
                {
                    //グリッドの間が10分割された値だけ出す
                    st_n = Math.Pow(10, i);

                    if (sinc4Ctrl.PhysicalFlg)
                    {
                        unit = st_n.ToString("F"); //物理周波数
                    }
                    else
                    {
                        // The physical decade is divided by fMod and printed in e3 notation: 1000
                        // with fMod 1000000 gives 1.000e-003.
                        u = st_n / sinc4Ctrl.fMod;//正規化周波数
                        unit = u.ToString("e3");
                    }

                    //データ追加
                    var la = new Label
                    {
                        Content = unit
                    };
                    la.SetValue(Grid.RowProperty, 0);
                    la.SetValue(Grid.ColumnProperty, cnt++);
                    la.VerticalAlignment = VerticalAlignment.Center;
                    la.HorizontalAlignment = HorizontalAlignment.Center;
                    gridHLog.Children.Add(la);
                }
            }
        }

        // 縦軸の目盛の設定を行う
        public void DrawScaleY()
        {
            if (sinc4Ctrl.grid_no_y < 1)
            {
                sinc4Ctrl.grid_no_y = 1;
            }
            double y_min, y_max, y_dot;

            double gridAdjust_v;
            // Negative half-row margins at top and bottom centre each label on its horizontal grid
            // line.
            gridAdjust_v = -1 * (sinc4Ctrl.planeHeight / sinc4Ctrl.grid_no_y) / 2;
            gridAdjust.Left = 0;
            gridAdjust.Top = gridAdjust_v;
            gridAdjust.Right = 10;
            gridAdjust.Bottom = gridAdjust_v;

            g_MainWindow.waveFormTab.WaveView.InitScaleGridY(gridV, gridAdjust, sinc4Ctrl.grid_no_y);

            y_min = g_MainWindow.sinc4tab.sinc4paramSet.txtMinV.NumberDouble;
            y_max = g_MainWindow.sinc4tab.sinc4paramSet.txtMaxV.NumberDouble;
            y_dot = (y_max - y_min) / sinc4Ctrl.grid_no_y;
            for (int i = 0; i <= sinc4Ctrl.grid_no_y; i++)
            {
                var unit = (y_min + (i * y_dot)).ToString("F");
                //データ追加
                Label lb = new Label
                {
                    Content = unit
                };
                // Row grid_no_y - i puts y_max in row 0 at the top and y_min in the bottom row,
                // matching DrawGraph's flipped Y.
                lb.SetValue(Grid.RowProperty, sinc4Ctrl.grid_no_y - i);
                lb.SetValue(Grid.ColumnProperty, 0);
                lb.VerticalAlignment = VerticalAlignment.Center;
                lb.HorizontalAlignment = HorizontalAlignment.Right;
                gridV.Children.Add(lb);
            }
        }
    }
}
