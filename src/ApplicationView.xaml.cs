/*
 * Draws the application graph: a dashed background grid with axis labels, up to twelve colored
 * sample traces, and a readout that follows the mouse. The App object supplies the shared
 * appParam, applicationCtrl and appData. applicationCtrl carries the plot size, grid counts,
 * visible x range, per-channel display index ranges and the conversions between sample index, x
 * and y. UpdateScroll turns appParam's top and width into X_TimeMin and X_TimeMax, and
 * DrawBackground records the plot size and draws labels from that range. DrawApplication returns
 * early until a plot size has been recorded. Channel ch maps to appData.Channel[ch / 6], slot ch %
 * 6, whose samples are float bit patterns stored as uints.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Drawing.Imaging;

namespace BELNONIA
{
    /// <summary>
    /// ApplicationView.xaml の相互作用ロジック
    /// </summary>
    public partial class ApplicationView : UserControl
    {
        /// <summary>
        /// Shared objects taken once from the App object in the constructor; the view keeps no copy
        /// of the sample data itself.
        /// </summary>
        MainWindow g_MainWindow;
        AppParam appParam;
        ApplicationCtrl applicationCtrl;
        AppData appData;

        /// <summary>
        /// Hover readout: a 10-pixel square that replaces the mouse pointer over canvas3, and a
        /// label describing the sample under it; CursorPoint is the last pointer position in
        /// canvas3 coordinates.
        /// </summary>
        Label  lblSampleInfo;
        Rectangle cursor;
        Point CursorPoint;

        /// <summary>
        /// Reused Thickness values; Thickness is a struct, so assigning one to a Margin copies it,
        /// and later edits do not move elements already placed with it.
        /// </summary>
        Thickness gridAdjust;
        Thickness cursorMargin;

        /// <summary>
        /// One color and one pen per channel, indexed by channel number 0 to 11; channels 6 to 11
        /// reuse the hues of 0 to 5 in other shades.
        /// </summary>
        System.Drawing.Color[] color = new System.Drawing.Color[12];
        System.Drawing.Pen[] pen = new System.Drawing.Pen[12];

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ApplicationView()
        {
            InitializeComponent();

            // The main window must already be a MainWindow when this control is built, since the
            // cast throws otherwise.
            g_MainWindow = (MainWindow)App.Current.MainWindow;
            appParam = ((App)App.Current).appParam;
            applicationCtrl = ((App)App.Current).applicationCtrl;
            appData = ((App)App.Current).appData;

            int i = 0;
            color[i++] = System.Drawing.Color.FromArgb(255, 255, 0, 0);           // 赤
            color[i++] = System.Drawing.Color.FromArgb(255, 255, 192, 0);         // 橙
            color[i++] = System.Drawing.Color.FromArgb(255, 255, 255, 0);         // 黄
            color[i++] = System.Drawing.Color.FromArgb(255, 146, 208, 80);        // 緑
            color[i++] = System.Drawing.Color.FromArgb(255, 0, 176, 240);         // 青
            color[i++] = System.Drawing.Color.FromArgb(255, 112, 48, 160);        // 紫

            color[i++] = System.Drawing.Color.FromArgb(255, 215, 0, 0);           // 赤
            color[i++] = System.Drawing.Color.FromArgb(255, 191, 150, 0);         // 橙
            color[i++] = System.Drawing.Color.FromArgb(255, 255, 222, 102);        // 黄
            color[i++] = System.Drawing.Color.FromArgb(255, 77, 115, 38);         // 緑
            color[i++] = System.Drawing.Color.FromArgb(255, 0, 112, 192);         // 青
            color[i++] = System.Drawing.Color.FromArgb(255, 0, 32, 96);           // 紫

            // Pens are created once here and reused by every DrawApplication call.
            for (i = 0; i < 12; i++)
            {
                pen[i] = new System.Drawing.Pen(color[i]);
            }

            // 右下のInfoパネル初期化
            SampleInfoInit();

            // canvas3 is only the hover layer; the traces are drawn in canvas2 and the grid in
            // canvas1.
            canvas3.MouseMove += Canvas3_MouseMove;
            canvas3.MouseEnter += Canvas3_MouseEnter;
            canvas3.MouseLeave += Canvas3_MouseLeave;

            gridAdjust = new Thickness();
            cursorMargin = new Thickness();
        }

        // SampleInfoInit Init
        private void SampleInfoInit()
        {
            // Both overlay elements start hidden; MouseEnter shows the square, and MouseMove shows
            // the label only when a sample is hit.
            cursor = new Rectangle
            {
                Height = 10,
                Width = 10,
                StrokeThickness = 1,
                Stroke = Brushes.White,
                Visibility = Visibility.Hidden
            };
            canvas3.Children.Add(cursor);

            lblSampleInfo = new Label
            {
                Background = Brushes.LightYellow,
                Foreground = Brushes.Black,
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Left,
                BorderBrush = Brushes.Black,
                BorderThickness = new Thickness(1),
                Visibility = Visibility.Hidden
            };
            canvas3.Children.Add(lblSampleInfo);
        }

        // Mouse Enter
        private void Canvas3_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hide the system pointer over canvas3, so only the square marks the position.
            canvas3.Cursor = Cursors.None;
            cursor.Visibility = Visibility.Visible;
        }


        // Mouse Leave
        private void Canvas3_MouseLeave(object sender, MouseEventArgs e)
        {
            cursor.Visibility = Visibility.Hidden;
            lblSampleInfo.Visibility = Visibility.Hidden;
        }

        // Mouse Move
        private void Canvas3_MouseMove(object sender, MouseEventArgs e)
        {
            int no = 0;
            double y;
            string strms = "";
            int ch = 0;

            UnionUintFloat tmp;
            tmp = default(UnionUintFloat);

            // Hide the label first, so it stays hidden when no sample lies near the pointer and
            // the method returns early.
            lblSampleInfo.Visibility = Visibility.Hidden;

            CursorPoint = e.GetPosition(canvas3);

            // 十字線マージン計算
            cursorMargin.Left = CursorPoint.X - cursor.Width / 2;
            cursorMargin.Top = CursorPoint.Y - cursor.Height / 2;
            cursor.Margin = cursorMargin;

            // マウスポインタの場所からサンプル点を求める
            for (ch = 11; ch >= 0; ch--)
            {
                // Channels are searched from 11 down to 0, so where traces overlap the higher
                // channel number wins; channel 7, for example, is Channel[1], slot 1.
                int cap = ch / 6;
                int smpl = ch % 6;

                // checkボタンでオフ、もしくはサンプルデータが無い場合は次へ
                if ((g_MainWindow.applicationTab.ApplicationParamSet.chkCh[ch].IsChecked == false) || appData.Channel[cap].ch_size[smpl] == 0) continue;
                // サンプルし場所
                no = (int)applicationCtrl.XToCnt(CursorPoint.X, ch);
                // Skip the channel when the pointer's x maps outside its stored samples, such as
                // index 1000 when sampleCount is 1000.
                if (no < 0 || no > (appData.Channel[cap].sampleCount[smpl] - 1)) continue;
                // サンプルデータからDacデータを取得、物理量へ変換
                tmp._uint = appData.Channel[cap].sample[appData.Channel[cap].ch_offset[smpl] + no];
                // The stored uint is reinterpreted as a float through the union and converted to a
                // canvas y; the sample counts as a hit only when that y is within 2.5 pixels of
                // the pointer.
                y = applicationCtrl.SampleToY(tmp._float);
                // 2pix以内なら表示決定
                if (System.Math.Abs(CursorPoint.Y - y) > 2.5) continue;

                // 表示準備
                // サンプリング間隔から時間計算，sps値よりmsを表示するため
                if (State.AppSpsFlag == true)
                {
                    // Time comes from the sample index and the channel's rate: index 250 at 1000
                    // samples per second shows 250.00ms. Without AppSpsFlag the Time line stays
                    // empty.
                    strms = ((double)(no * 1000L / appData.floatSps[ch])).ToString("F2") + "ms";
                }
                else
                {
                    strms = "";     // デフォルトは時間表示を行わない
                }
                // On a hit the loop exits with ch holding that channel; when nothing is hit the
                // loop ends with ch at -1.
                break;
            }

            // ch == -1の場合は何も無いので抜ける
            if (ch < 0)
            {
                return;
            }

            // 表示文字列の構築
            var sText = "Ch" + ch + "\n"
                + "NO. : " + no.ToString("d") + "\n"
                + "Time: " + strms + "\n"
                + "Value: " + tmp._float;
            // The Value line shows the raw sample value, not the converted y.
            lblSampleInfo.Content = sText;

            // 表示parameter
            cursorMargin.Left = CursorPoint.X + 5;
            cursorMargin.Top = CursorPoint.Y + 5;
            lblSampleInfo.Margin = cursorMargin;

            // 表示
            lblSampleInfo.Visibility = Visibility.Visible;
        }



        /// <summary>
        /// 背景のグラフ作成
        /// </summary>
        public void DrawBackground()
        {
            //背景のgridを作成
            GeometryGroup horizontalLines = new GeometryGroup();

            // All grid lines share one Path, so a single dashed WhiteSmoke stroke applies to every
            // line.
            Path backgroundLines1 = new Path();

            // 画面を一旦クリア
            canvas1.Children.Clear();

            // 画面サイズ取得
            applicationCtrl.planeWidth = canvas1.ActualWidth;
            // Record the plot size for the conversions and for DrawApplication. Before layout,
            // ActualWidth or ActualHeight is 0, and returning then leaves the canvas cleared with
            // no labels drawn.
            applicationCtrl.planeHeight = canvas1.ActualHeight;
            if (applicationCtrl.planeWidth == 0.0) return;
            if (applicationCtrl.planeHeight == 0.0) return;

            // The grid is fixed at 10 by 10 divisions.
            applicationCtrl.grid_no_x = 10;
            applicationCtrl.grid_no_y = 10;

            ////////////////////////////////////////////
            // X軸刻み線作成
            ////////////////////////////////////////////
            LineGeometry lineGeometry;

            double v;
            double h;

            // ラインの間隔
            applicationCtrl.grid_no_w = applicationCtrl.planeWidth / applicationCtrl.grid_no_x;
            // Spacing between grid lines, for example 80 pixels on an 800-pixel-wide plot.
            applicationCtrl.grid_no_h = applicationCtrl.planeHeight / applicationCtrl.grid_no_y;


            // 背景の罫線
            backgroundLines1.Stroke = Brushes.WhiteSmoke;
            backgroundLines1.Data = horizontalLines;
            backgroundLines1.StrokeDashArray = new DoubleCollection { 2, 2 };
            canvas1.Children.Add(backgroundLines1);

            // X軸 罫線
            for (v = applicationCtrl.grid_no_w; v < applicationCtrl.planeWidth - 1; v = v + applicationCtrl.grid_no_w)
            {
                // Lines start one spacing in and stop short of planeWidth - 1, so the borders get
                // none: an 800-pixel plot gets vertical lines at 80 through 720, nine in all.
                lineGeometry = new LineGeometry();
                lineGeometry.StartPoint = new Point(v, 0);
                lineGeometry.EndPoint = new Point(v, applicationCtrl.planeHeight);
                horizontalLines.Children.Add(lineGeometry);
            }

            // Y軸 罫線
            for (h = applicationCtrl.grid_no_h; h < applicationCtrl.planeHeight - 1; h = h + applicationCtrl.grid_no_h)
            {
                lineGeometry = new LineGeometry();
                lineGeometry.StartPoint = new Point(0, h);
                lineGeometry.EndPoint = new Point(applicationCtrl.planeWidth, h);
                horizontalLines.Children.Add(lineGeometry);
            }

            ///////////////////////////////////
            // Y軸の値表示
            if (applicationCtrl.grid_no_x < 1)
            {
                applicationCtrl.grid_no_x = 1;
            }
            gridAdjust.Top = 0;
            gridAdjust.Bottom = 0;
            // The label grid has one more column than there are divisions and is widened by half a
            // column on each side. If it spans the plot, this centres column j on grid line j:
            // with 10 divisions on 800 pixels, each side grows by 40, the 11 columns are 80 wide,
            // and column j is centred at 80·j.
            gridAdjust.Left = (-1) * ((applicationCtrl.planeWidth / applicationCtrl.grid_no_x) / 2);
            gridAdjust.Right = gridAdjust.Left;
            InitScaleGridX(gridX, gridAdjust, applicationCtrl.grid_no_x);

            if (applicationCtrl.grid_no_y < 1)
            {
                applicationCtrl.grid_no_y = 1;
            }
            gridAdjust.Left = 0;
            gridAdjust.Right = 0;
            // The same centring for the Y labels, row by row.
            gridAdjust.Top = (-1) * ((applicationCtrl.planeHeight / applicationCtrl.grid_no_y) / 2);
            gridAdjust.Bottom = gridAdjust.Top;
            InitScaleGridY(gridY_Sample, gridAdjust, applicationCtrl.grid_no_y);


            // Labels are added after InitScaleGridX and InitScaleGridY cleared the old ones, so
            // each call rebuilds them from the current X_TimeMin/X_TimeMax and the Application_Y
            // range.
            DrawScaleX();
            DrawScaleYSample();
        }

        /// <summary>
        /// X軸 表示
        /// </summary>
        private void DrawScaleX()
        {
            string strval;
            Label label;

            // min, max
            double min = applicationCtrl.X_TimeMin;
            double max = applicationCtrl.X_TimeMax;

            // An empty or inverted range leaves the already cleared grid without labels.
            if (min >= max) return;

            // Step per division: a range of 0 to 100 over 10 divisions gives 10, and the labels 0
            // to 100 go into columns 0 to 10 in fixed-point format.
            double v = (max - min) / applicationCtrl.grid_no_x;
            int j;
            for (j = 0; j <= applicationCtrl.grid_no_x; j++)
            {
                strval = (min + (j * v)).ToString("F");
                label = new Label { Content = strval };
                label.SetValue(Grid.RowProperty, 0);
                label.SetValue(Grid.ColumnProperty, j);
                label.VerticalAlignment = VerticalAlignment.Center;
                label.HorizontalAlignment = HorizontalAlignment.Center;

                gridX.Children.Add(label);

            }
        }


        /// <summary>
        /// Y軸 Sample 表示
        /// </summary>
        private void DrawScaleYSample()
        {
            string strval;
            Label label;

            // min, max
            double min = appParam.Application_Y_MIN;       // samp
            double max = appParam.Application_Y_MAX;       // samp

            if (min >= max) return;

            double v = (max - min) / applicationCtrl.grid_no_y;
            int j;
            for (j = 0; j <= applicationCtrl.grid_no_y; j++)
            {
                strval = (min + (j * v)).ToString("F");
                label = new Label { Content = strval };
                // Rows count from the top, so j = 0 (the minimum) goes in the bottom row and the
                // maximum in row 0.
                label.SetValue(Grid.RowProperty, applicationCtrl.grid_no_y - j);
                label.SetValue(Grid.ColumnProperty, 0);
                label.VerticalAlignment = VerticalAlignment.Center;
                label.HorizontalAlignment = HorizontalAlignment.Right;
                label.FontSize = 12;

                gridY_Sample.Children.Add(label);
            }
        }

        /// <summary>
        /// X軸 目盛初期化
        /// </summary>
        /// <param name="grid"></param>
        /// <param name="margin"></param>
        /// <param name="cnt"></param>
        public void InitScaleGridX(Grid grid, Thickness margin, int cnt)
        {
            // cnt divisions need cnt + 1 equal star-sized columns, one label per grid line.
            grid.Children.Clear();
            grid.ColumnDefinitions.Clear();
            for (int i = 0; i <= cnt; i++)
            {
                ColumnDefinition column = new ColumnDefinition
                {
                    Width = new GridLength(1, GridUnitType.Star)
                };
                grid.ColumnDefinitions.Add(column);
            }
            grid.Margin = margin;
        }

        /// <summary>
        /// Y軸 目盛初期化
        /// </summary>
        /// <param name="grid"></param>
        /// <param name="margin"></param>
        /// <param name="cnt"></param>
        public void InitScaleGridY(Grid grid, Thickness margin, int cnt)
        {
            grid.Children.Clear();
            grid.RowDefinitions.Clear();
            for (int i = 0; i <= cnt; i++)
            {
                RowDefinition row = new RowDefinition
                {
                    Height = new GridLength(1, GridUnitType.Star)
                };
                grid.RowDefinitions.Add(row);
            }
            grid.Margin = margin;
        }

        /// <summary>
        ///価変更
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ScrollSample_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            ScrollBar scrollBar = sender as ScrollBar;
            // The scroll value is truncated to an int before comparison, so a move of less than
            // one unit can leave Application_X_Top unchanged.
            int dest = (int)scrollBar.Value;

            // 値が変わっていたら
            if (appParam.Application_X_Top != dest)
            {
                // Store the new top and refresh the parameter panel; UpdateApplication below runs
                // whether or not the value changed.
                appParam.Application_X_Top = dest;

                // 再表示
                g_MainWindow.applicationTab.ApplicationParamSet.UpdateSampleTop();

            }

            // 表示更新
            g_MainWindow.applicationTab.UpdateApplication();

        }


        /// <summary>
        /// サンプル表示用スクロールバー更新
        /// </summary>
        public void UpdateScroll()
        {
            double val = appParam.Application_X_Width;      // グラフの幅(時間)
            double top;
            double width;
            double limit_cnt;

            // A width of 0 gives an empty range: top 0, thumb width 1 and limit 0, which then
            // pulls Application_X_Top back to 0.
            if (val == 0)
            {
                top = 0;
                width = 1;
                limit_cnt = 0;
            }
            else
            {
                top = appParam.Application_X_Top;
                width = val;

                // 表示最大値
                if (State.AppSpsFlag == true)
                {
                    // The scroll limit is the data length minus the visible width, in time units
                    // with AppSpsFlag and in samples otherwise: 1000 samples with width 100 give
                    // 900.
                    limit_cnt = applicationCtrl.DataTime - width;
                }
                else
                {
                    limit_cnt = applicationCtrl.DataCnt - width;
                }
            }

            // 表示最大値チェック
            if (appParam.Application_X_Top > limit_cnt)
            {
                // The upper clamp runs before the lower one, so when the data is shorter than the
                // width and the limit is negative, Top ends at 0.
                appParam.Application_X_Top = (int)limit_cnt;

                // 再表示
                g_MainWindow.applicationTab.ApplicationParamSet.UpdateSampleTop();
            }
            if (appParam.Application_X_Top < 0)
            {
                appParam.Application_X_Top = 0;

                // 再表示
                g_MainWindow.applicationTab.ApplicationParamSet.UpdateSampleTop();
            }

            // 表示最小値と最大値を計算
            applicationCtrl.X_TimeMin = appParam.Application_X_Top;
            // The visible x range used by DrawScaleX and the conversions runs from Top to Top +
            // width.
            applicationCtrl.X_TimeMax = appParam.Application_X_Top + val;

            // スクロールバー表示更新
            if ((ScrollSample.Maximum == ScrollSample.Value) && State.RunApp == State.RunState.Run)
            {
                top = limit_cnt;
            }
            ScrollSample.Minimum = 0;
            ScrollSample.Maximum = limit_cnt;

            ScrollSample.LargeChange = width;               // ボード上クリック時移動量,最小目盛
            // ViewportSize equal to the visible width sizes the thumb for the visible share of the
            // range.
            ScrollSample.ViewportSize = width;
            ScrollSample.SmallChange = 1;       // 矢印クリック時移動量

            // Assigning Value raises ValueChanged when the value differs, which runs
            // ScrollSample_ValueChanged.
            ScrollSample.Value = top;
        }


        /// <summary>
        /// スクリーンのグラフ作成
        /// </summary>
        public void DrawApplication()
        {
            double x;
            // px0/py0 are the pen's current point, advanced by each DrawL call; px1 is the pixel
            // column being collected, and py1, max, min and last are its first, largest, smallest
            // and latest y.
            float px0 = float.NaN;
            float py0 = float.NaN;
            float x1 = 0;
            float y1 = 0;


            float px1;
            float py1;
            float px2;
            float py2;
            float max;
            float min;
            float last;
            int i;
            uint ch;
            uint pos;

            UnionUintFloat ops;
            ops = default(UnionUintFloat);

            // Before layout the canvas has no width, and nothing is redrawn, including the old
            // image.
            if (canvas2.ActualWidth == 0) return;

            // 現在の図を削除
            if (canvas2.Children.Count > 0)
            {
                // Detach each old image's source before removing it, working from the end so the
                // indexes stay valid.
                for (int j = canvas2.Children.Count - 1; j >= 0; j--)
                {
                    if (canvas2.Children[j] as Image is Image)
                    {
                        (canvas2.Children[j] as Image).Source = null;
                    }
                    canvas2.Children.RemoveAt(j);

                }

            }
            canvas2.Children.Clear();

            // 画面サイズチェック
            if (applicationCtrl.planeWidth == 0) return;
            // planeWidth and planeHeight come from DrawBackground; until it records a size the
            // canvas is left empty.
            if (applicationCtrl.planeHeight == 0) return;

            // 描画領域作成
            System.Drawing.Bitmap bitmap2 = new System.Drawing.Bitmap((int)canvas2.ActualWidth, (int)canvas2.ActualHeight);
            // Traces are drawn with GDI+ into one bitmap the size of canvas2 and shown as a single
            // Image, rather than as WPF shapes.
            System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap2);


            // サンプルデータを内部Channelデータに変換(配列に格納）
            // Channelに一次元のデータが格納されているため、二次元(縦サンプル、横ch)としてグラフ化する


            // サンプルデータを12chグラフ化
            for (ch = 0; ch < 12; ch++)
            {
                // Column state starts empty for each channel, so the channel's first sample opens
                // a column without drawing.
                px1 = float.NaN;
                py1 = float.NaN;
                max = float.NaN;
                min = float.NaN;
                last = float.NaN;

                // cap, smapinf
                uint cap = ch / 6;
                // A channel is skipped when unchecked, when its slot has no samples, or when its
                // display start index is negative.
                uint smpl = ch % 6;

                // checkボタンでオフ、サンプルデータが無い、サンプルデータのオフセットがない場合は次へ
                if ((g_MainWindow.applicationTab.ApplicationParamSet.chkCh[(int)ch].IsChecked == false) || appData.Channel[(int)cap].ch_size[(int)smpl] == 0 || applicationCtrl.DispMinIdx[(int)ch] < 0 || applicationCtrl.DispMinIdx[(int)ch] < 0 || appData.Channel[(int)cap].sampleCount[(int)smpl] == 0) continue;

                // グラフ化
                for (i = applicationCtrl.DispMinIdx[(int)ch]; i < applicationCtrl.DispMaxIdx[(int)ch] && i < appData.Channel[(int)cap].sampleCount[(int)smpl]; i++)
                {

                    // サンプル位置(minからのずれ)計算
                    x = applicationCtrl.CntToX(i, (int)ch);
                    // Samples are grouped by whole-pixel column: x values 12.3 and 12.8 both fall
                    // in column 12, so many samples in one column are drawn as a few vertical
                    // strokes.
                    px2 = (float)(System.Math.Truncate(x));

                    // sample_data
                    pos = appData.Channel[(int)cap].ch_offset[(int)smpl];
                    // This slot's samples start at ch_offset in the shared sample array; the uint
                    // is read into the union and used as a float.
                    ops._uint = appData.Channel[(int)cap].sample[pos + i];

                    // Infinity
                    if (Single.IsNaN(ops._float) == true) py0 = Single.NaN;

                    // サンプル値からmm, 物理量へ
                    py2 = (float)applicationCtrl.SampleToY(ops._float);

                    // xが変わったら前の列を描画
                    if (px2 != px1)
                    {
                        // The very first column has nothing before it to draw.
                        if (!float.IsNaN(px1))
                        {
                            // The finished column is drawn from its first y to its max, min and
                            // last y, skipping repeats, then across to the new column at the last
                            // y and on to the new sample. Example: column 12 with y values 40, 55,
                            // 30, then a sample at 35 in column 13, draws 40→55, 55→30,
                            // (12,30)→(13,30), (13,30)→(13,35).
                            px0 = px1;
                            py0 = py1;

                            // 前の列の最大値
                            if (max != py1)
                            {
                                x1 = px1;
                                y1 = max;
                                DrawL(graphics, pen[ch], ref px0, ref py0, x1, y1);
                            }

                            // 前の列の最小値
                            if (min != max)
                            {
                                x1 = px1;
                                y1 = min;
                                DrawL(graphics, pen[ch], ref px0, ref py0, x1, y1);
                            }

                            // 前の列の最終値
                            if (last != min)
                            {
                                x1 = px1;
                                y1 = last;
                                DrawL(graphics, pen[ch], ref px0, ref py0, x1, y1);
                            }

                            // 次の列へ
                            x1 = px2;
                            y1 = last;
                            DrawL(graphics, pen[ch], ref px0, ref py0, x1, y1);

                            // 現在のサンプル(py2)
                            x1 = px2;
                            y1 = py2;
                            DrawL(graphics, pen[ch], ref px0, ref py0, x1, y1);
                        }

                        // initial setting
                        px1 = px2;
                        py1 = Single.NaN;
                        max = Single.NaN;
                        min = Single.NaN;
                    }

                    // 列内の最初、最大、最小、最終値の更新
                    if (Single.IsNaN(py1)) py1 = py2;
                    if (Single.IsNaN(max) || py2 > max) max = py2;
                    if (Single.IsNaN(min) || py2 < min) min = py2;
                    // last always holds the most recent sample's y.
                    last = py2;

                }

                // 最後のサンプルの描画
                {
                    // X position from min; as in the loop, no further than the channel's last sample
                    i = System.Math.Min(applicationCtrl.DispMaxIdx[(int)ch], appData.Channel[(int)cap].sampleCount[(int)smpl] - 1);

                    // The last displayed sample, index min(DispMaxIdx, sampleCount - 1), is
                    // handled after the loop and may repeat the loop's final sample.
                    x = applicationCtrl.CntToX(i, (int)ch);
                    px2 = (float)(System.Math.Truncate(x));

                    // sample_data
                    pos = appData.Channel[(int)cap].ch_offset[(int)smpl];
                    ops._uint = appData.Channel[(int)cap].sample[pos + i];

                    // convert to physical-quantity
                    py2 = (float)applicationCtrl.SampleToY(ops._float);

                    // Flush the column still open from the loop, starting from where the loop left
                    // the pen, then step across to the last sample's column. When the loop drew
                    // nothing, px1 is still NaN and this is skipped.
                    if (!float.IsNaN(px1))
                    {
                        // 列の最初の値
                        x1 = px1;
                        y1 = py1;
                        DrawL(graphics, pen[ch], ref px0, ref py0, x1, y1);

                        // 列の最大値
                        if (max != py1)
                        {
                            x1 = px1;
                            y1 = max;
                            DrawL(graphics, pen[ch], ref px0, ref py0, x1, y1);
                        }

                        // 列の最小値
                        if (min != max)
                        {
                            x1 = px1;
                            y1 = min;
                            DrawL(graphics, pen[ch], ref px0, ref py0, x1, y1);
                        }

                        // 列の最終値
                        if (last != min)
                        {
                            x1 = px1;
                            y1 = last;
                            DrawL(graphics, pen[ch], ref px0, ref py0, x1, y1);
                        }

                        // 次の列へ
                        x1 = px2;
                        y1 = last;
                        DrawL(graphics, pen[ch], ref px0, ref py0, x1, y1);
                    }

                    // 最後のサンプル(py2)
                    x1 = px2;
                    y1 = py2;
                    DrawL(graphics, pen[ch], ref px0, ref py0, x1, y1);

                    // setting x position to data_end
                    x = applicationCtrl.CntToX(i + 1, (int)ch);
                    // The trace ends one sample step past the last sample, held flat at its y, and
                    // never beyond the plot's right edge: a next position of 810 on an 800-pixel
                    // plot becomes 800.
                    if (x > applicationCtrl.planeWidth) x = applicationCtrl.planeWidth;     // enbed maxvalue when xpos over the board

                    // 終端
                    px2 = (float)(System.Math.Truncate(x));
                    x1 = px2;
                    y1 = py2;
                    DrawL(graphics, pen[ch], ref px0, ref py0, x1, y1);

                    // initial setting
                    px0 = Single.NaN;
                    py0 = Single.NaN;

                }
            }

            // GetHbitmap creates a GDI bitmap handle that the caller must free;
            // CreateBitmapSourceFromHBitmap builds a WPF BitmapSource from it, and DeleteObject
            // below releases the handle after the GDI+ objects are disposed.
            IntPtr hBitmap = bitmap2.GetHbitmap();
            Image image = new Image();
            image.Source = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            canvas2.Children.Add(image);

            // -----------------------
            RemoveLogicalChild(image);
            graphics.Dispose();
            bitmap2.Dispose();
            bitmap2 = null;
            DeleteObject(hBitmap);
        }

        // 描画
        private void DrawL(System.Drawing.Graphics graphics, System.Drawing.Pen pen, ref float x1, ref float y1, float x2, float y2)
        {
            // Draw only when both x values exist. With both y values a normal segment is drawn;
            // with one y missing, a flat segment at the other y; with both missing, nothing.
            if (Single.IsNaN(x1) == false && Single.IsNaN(x2) == false)
            {
                if (Single.IsNaN(y1) == false && Single.IsNaN(y2) == false)
                {
                    graphics.DrawLine(pen, x1, y1, x2, y2);
                }
                else if (Single.IsNaN(y1) == false && Single.IsNaN(y2) == true)
                {
                    y2 = y1;
                    graphics.DrawLine(pen, x1, y1, x2, y2);
                }
                else if (Single.IsNaN(y2) == false && Single.IsNaN(y1) == true)
                {
                    y1 = y2;
                    graphics.DrawLine(pen, x1, y1, x2, y2);
                }
            }
            // 次の点として座標を記録
            x1 = x2;
            y1 = y2;
        }

        /// <summary>
        /// 図の作成に使ったBitmapを破棄
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);



    }
}
