/*
 * Draws up to twelve sample channels, in two groups of six picked by i / 6 and i % 6, on three
 * stacked canvases: canvas1 holds the dashed background grid, canvas2 holds the waveform bitmap,
 * and canvas3 holds a square marker and a tooltip label that follow the mouse. The state it shares
 * lives in the application-wide appParam, waveCtrl and sampleData objects, and this control writes
 * several of waveCtrl's fields (plane size, grid counts, time range, pixel scales) that the
 * drawing and hit-testing code then reads. InitCheckBox must run before DrawWave or the mouse
 * handler, because both index chkCh. DrawBackground must have stored a non-zero plane size before
 * DrawWave draws anything. UpdateScroll sets the X time range that the time-axis labels use.
 * DrawWave renders the waveforms with GDI+ into a Bitmap, converts it through an HBITMAP into a
 * WPF Image, and frees the GDI handle.
 */
using System;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Drawing.Color;
using Pen = System.Drawing.Pen;
using Rectangle = System.Windows.Shapes.Rectangle;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

using System.Windows.Input;
using System.Windows.Interop;
using System.Drawing;

namespace BELNONIA
{
    public partial class WaveView : UserControl
    {
        // 親クラス取得
        private MainWindow g_MainWindow;
        /// <summary>
        /// Application-wide settings read here: Y_MIN/Y_MAX for the sample axis,
        /// X_TimeTop/X_TimeWidth for the visible time window, and UpdateRestriction.
        /// </summary>
        private AppParam appParam;
        /// <summary>
        /// Only used for TempsFlag, which decides whether the tooltip gets a millivolt line.
        /// </summary>
        Rx23reg rx23Reg;
        /// <summary>
        /// Shared geometry and conversion object; this control writes planeWidth, planeHeight, grid
        /// counts, planeDivHeight, planeDivTime and X_TimeMin/X_TimeMax on it.
        /// </summary>
        WaveCtrl waveCtrl;
        SampleData sampleData;
        /// <summary>
        /// The tooltip label and the marker square are both created once in SampleInfoInit and
        /// placed on canvas3 through their Margin.
        /// </summary>
        private Label lblSampleInfo;
        private Rectangle cursor;
        /// <summary>
        /// Last mouse position relative to canvas3, refreshed on every MouseMove.
        /// </summary>
        private System.Windows.Point CursorPoint;
        /// <summary>
        /// Thickness is a struct, so each assignment to a Margin copies it, and this one value can
        /// be reused for the X-axis and then the Y-axis label grids.
        /// </summary>
        private Thickness gridAdjust;
        /// <summary>
        /// Reused for the marker position and then the label position within one MouseMove; each is
        /// copied when assigned to Margin.
        /// </summary>
        private Thickness cursorMargin;

        /// <summary>
        /// Frees the HBITMAP that DrawWave gets from Bitmap.GetHbitmap, which GDI does not release
        /// by itself.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        // メンバー
        Color[] color = new Color[12];
        /// <summary>
        /// Filled by InitCheckBox; until it runs every entry is null and DrawWave or the mouse
        /// handler would fail on it.
        /// </summary>
        CheckBox[] chkCh = new CheckBox[12];        //CHECKBOX用の配列

        /// <summary>
        /// One GDI+ pen per channel, with the same index as color, created in the constructor at
        /// the default width of 1.
        /// </summary>
        Pen[] pen = new Pen[12];

        // コンストラクタ
        public WaveView()
        {
            // Must come first so canvas1, canvas2, canvas3 and the axis grids exist before
            // SampleInfoInit adds children to canvas3.
            InitializeComponent();

            // 親クラスのポインタを持つ
            this.g_MainWindow = (MainWindow)Application.Current.MainWindow;
            // Takes the shared instances from the App object, so every view that reads them sees
            // the same settings and sample buffers.
            this.appParam = ((App)Application.Current).appParam;
            this.rx23Reg = ((App)Application.Current).rx23Reg;
            this.waveCtrl = ((App)Application.Current).waveCtrl;
            this.sampleData = ((App)Application.Current).sampleData;

            // Index i is the channel number: 0–5 are the first group's ch0–ch5 and 6–11 the second
            // group's, so the order of these lines sets each channel's colour.
            int i = 0;
            color[i++] = Color.FromArgb(255, 255, 0, 0);         //赤
            color[i++] = Color.FromArgb(255, 255, 192, 0);       //オレンジ
            color[i++] = Color.FromArgb(255, 255, 255, 0);       //黄
            color[i++] = Color.FromArgb(255, 146, 208, 80);      //緑
            color[i++] = Color.FromArgb(255, 0, 176, 240);       //青
            color[i++] = Color.FromArgb(255, 112, 48, 160);      //紫
            color[i++] = Color.FromArgb(255, 215, 0, 0);         //焦げ茶
            color[i++] = Color.FromArgb(255, 191, 150, 0);       //焦げオレンジ
            color[i++] = Color.FromArgb(255, 255, 222, 102);     //焦げ黄
            color[i++] = Color.FromArgb(255, 77, 115, 38);       //焦げ緑
            color[i++] = Color.FromArgb(255, 0, 112, 192);       //焦げ青
            color[i++] = Color.FromArgb(255, 0, 32, 96);     //焦げ紫

            for (i = 0; i < 12; i++){
                pen[i] = new Pen(color[i]);
            }
            // サンプルデータ表示
            SampleInfoInit();

            // イベント
            this.canvas3.MouseMove += Canvas3_MouseMove;
            // MouseEnter shows the marker, MouseLeave hides marker and label, and MouseMove
            // positions both.
            this.canvas3.MouseEnter += Canvas3_MouseEnter;
            this.canvas3.MouseLeave += Canvas3_MouseLeave;

            // ゼロクリア
            gridAdjust = new Thickness();
            cursorMargin = new Thickness();
        }
        // initCheckBox
        public void InitCheckBox()
        {
            // Index i must equal group * 6 + channel, the same mapping DrawWave and MouseMove use
            // (Dsad1ch2 lands at 8); call it after the main window's waveFormTab has been built.
            int i = 0;
            chkCh[i++] = g_MainWindow.waveFormTab.WaveParamSet.WaveParamSetDsad0ch0;
            chkCh[i++] = g_MainWindow.waveFormTab.WaveParamSet.WaveParamSetDsad0ch1;
            chkCh[i++] = g_MainWindow.waveFormTab.WaveParamSet.WaveParamSetDsad0ch2;
            chkCh[i++] = g_MainWindow.waveFormTab.WaveParamSet.WaveParamSetDsad0ch3;
            chkCh[i++] = g_MainWindow.waveFormTab.WaveParamSet.WaveParamSetDsad0ch4;
            chkCh[i++] = g_MainWindow.waveFormTab.WaveParamSet.WaveParamSetDsad0ch5;
            chkCh[i++] = g_MainWindow.waveFormTab.WaveParamSet.WaveParamSetDsad1ch0;
            chkCh[i++] = g_MainWindow.waveFormTab.WaveParamSet.WaveParamSetDsad1ch1;
            chkCh[i++] = g_MainWindow.waveFormTab.WaveParamSet.WaveParamSetDsad1ch2;
            chkCh[i++] = g_MainWindow.waveFormTab.WaveParamSet.WaveParamSetDsad1ch3;
            chkCh[i++] = g_MainWindow.waveFormTab.WaveParamSet.WaveParamSetDsad1ch4;
            chkCh[i++] = g_MainWindow.waveFormTab.WaveParamSet.WaveParamSetDsad1ch5;
        }

        /// <summary>
        /// Builds the 10×10 white marker square and the yellow tooltip label, both hidden, and adds
        /// them to canvas3 once.
        /// </summary>
        private void SampleInfoInit()
        {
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

        /// <summary>
        /// Hides the system pointer so the marker square stands in for it; the label stays hidden
        /// until MouseMove finds a sample near the pointer.
        /// </summary>
        private void Canvas3_MouseEnter(object sender, MouseEventArgs e)
        {
            canvas3.Cursor = System.Windows.Input.Cursors.None;
            cursor.Visibility = Visibility.Visible;
        }

        private void Canvas3_MouseLeave(object sender, MouseEventArgs e)
        {
            cursor.Visibility = Visibility.Hidden;
            lblSampleInfo.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Scans channels from 11 down to 0; for each checked one it turns the pointer X into a
        /// time and a sample index, reads that sample, and takes the first channel whose sample is
        /// not later than the pointer time and lies within 2.5 px of the pointer Y.
        /// </summary>
        private void Canvas3_MouseMove(object sender, MouseEventArgs e)
        {
            // These are declared outside the loop so the matching channel's values are still set
            // when the label text is built.
            double offsetTime_ms, volt = 0.0;                                //msec
            int i;
            int index;
            uint dsad = 0, ch = 0;
            int dsad_value=0, index_value=0;
            double sample_y, sample_x = 0.0;
            // Stays true when no channel matches; the method then returns with the label hidden.
            bool NewDataFlag = true;

            // Hidden first so a label from an earlier position disappears whenever this move finds
            // no sample.
            lblSampleInfo.Visibility = Visibility.Hidden;

            CursorPoint = e.GetPosition(this.canvas3);

            //マーカー
            cursorMargin.Left = CursorPoint.X - cursor.Width / 2;
            cursorMargin.Top = CursorPoint.Y - cursor.Height / 2;
            cursor.Margin = cursorMargin;

            // Pixels per sample count, e.g. planeHeight 400 over a 0..4000 range gives 0.1;
            // refreshed here so it matches the current plane size before samples are turned into Y
            // values.
            waveCtrl.planeDivHeight = waveCtrl.planeHeight / (appParam.Y_MAX - appParam.Y_MIN);

            // Going from 11 down means higher-numbered channels take precedence where traces
            // overlap.
            for (i = 11; i >= 0; i--)
                {
                    if (i == -1)
                    {
                        break;
                    }

                    //サンプル値表示
                    if (chkCh[i].IsChecked != false)
                    {
                        // Channel 8, for example, gives group 1, channel 2.
                        dsad = (uint)i / 6;
                        ch = (uint)i % 6;
                        offsetTime_ms = waveCtrl.XToMsec(CursorPoint.X);
                        index = sampleData.Channel[dsad].Msec2index(offsetTime_ms, ch);

                        //波形データの範囲内であれば処理する
                        if (index >= 0 && index <= sampleData.Channel[dsad].sampleCount[ch] - 1)
                        {
                            index_value = index;
                            // The group's sample array is shared by its channels, and this
                            // channel's data starts at ch_offset.
                            uint ch_offset = sampleData.Channel[dsad].ch_offset[ch];
                            uint sample_data = sampleData.Channel[dsad].sample[index + ch_offset];
                            dsad_value = sampleData.Channel[dsad].Sample2AD(sample_data, ch);
                            volt = g_MainWindow.waveFormTab.WaveParamSet.AD2Volt(dsad_value, (uint)i);
                            sample_x = sampleData.Channel[dsad].Index2msec(index, ch);
                            // A sample timed after the pointer does not count, and the scan moves
                            // on to the next lower channel.
                            if (offsetTime_ms < sample_x)
                            {
                                continue;
                            }

                            // 範囲内かどうか
                            sample_y = waveCtrl.SampleToY(dsad_value);
                            // Vertical tolerance: pointer Y 120 with sample Y 123 differs by 3 px
                            // and is rejected, while 122 is accepted.
                            if (Math.Abs(CursorPoint.Y - sample_y) > 2.5)
                            {
                                continue;
                            }

                            //エリア内の値の数が0以上の場合
                            NewDataFlag = false;

                            // 波形が入れ替わった時は、終了する。
                            if (ch <= 0 || NewDataFlag == false)
                            {
                                break;
                            }
                        }
                    }
                }

            //サンプルデータなし
            if (NewDataFlag == true)
            {
                return;
            }
            //時間情報
            lblSampleInfo.Content = "DSAD" + dsad + ".ch" + ch + "\nNo.:" + index_value  + "\nTime : " + sample_x.ToString("F2") + "ms" + "\nValue : " + dsad_value + "\nVolt : ";

            //表示条件を満たしているか
            if (SampleData.FilePrint == false && rx23Reg.TempsFlag((uint)i) == false)
            {
                // Volts to millivolts: 0.0025 V becomes 2.5 and is shown as "2.50000000 mV".
                volt *= (1000.0);
                lblSampleInfo.Content += volt.ToString("F8") + " mV";
            }

            // Puts the label 5 px right of and below the pointer, reusing the same Thickness after
            // the marker has received its copy.
            cursorMargin.Left = CursorPoint.X + 5.0;
            cursorMargin.Top = CursorPoint.Y + 5.0;

            // 画面下部まで行っていたら座標を上に変更
            if (cursorMargin.Top > canvas3.ActualHeight - 13)
            {
                cursorMargin.Top -= (lblSampleInfo.ActualHeight + 10);
            }
            lblSampleInfo.Margin = cursorMargin;
            lblSampleInfo.Visibility = Visibility.Visible;
        }

        // 背景
        //When change the wave range, update the background grid lines
        public void DrawBackground()
        {
            // Rebuilds the dashed grid only when canvas1's size differs from the stored plane
            // size, but rebuilds the axis label grids and their labels on every call once a
            // non-zero size is stored.
            double x, y;

            GeometryGroup gridLinesV = new GeometryGroup();

            Path gridPath = new Path();

            // The size stored here is what DrawWave and MouseMove later read as planeWidth and
            // planeHeight.
            if (waveCtrl.planeWidth != canvas1.ActualWidth || waveCtrl.planeHeight != canvas1.ActualHeight)
            {
                //Erase all background grid lines
                canvas1.Children.Clear();

                //Save the background size
                waveCtrl.planeWidth = canvas1.ActualWidth;
                waveCtrl.planeHeight = canvas1.ActualHeight;

                // A zero size returns before the axis grids are touched, leaving their old labels
                // in place.
                if (waveCtrl.planeWidth == 0 || waveCtrl.planeHeight == 0)
                {
                    return;
                }

                // グリッドの個数=メモリの個数-1
                waveCtrl.grid_no_x = 10;
                waveCtrl.grid_no_y = 10;

                //Horizontal distance between the grid lines
                waveCtrl.grid_no_w = (waveCtrl.planeWidth / waveCtrl.grid_no_x);
                waveCtrl.grid_no_h = (waveCtrl.planeHeight / waveCtrl.grid_no_y);

                //Adding grid lines on the background Chart Section
                gridPath.Stroke = System.Windows.Media.Brushes.WhiteSmoke;
                gridPath.Data = gridLinesV;
                // Dashes of 2 units on and 2 off.
                gridPath.StrokeDashArray = new DoubleCollection { 2, 2 };

                canvas1.Children.Add(gridPath);

                // The loop stops short of planeWidth - 1, so no line is drawn on the right edge:
                // for width 800 it draws x = 80 to 720, nine lines.
                for (x = waveCtrl.grid_no_w; x < (waveCtrl.planeWidth - 1); x += waveCtrl.grid_no_w)
                {
                    LineGeometry lgVert = new LineGeometry
                    {
                        StartPoint = new System.Windows.Point(x, 0),
                        EndPoint = new System.Windows.Point(x, waveCtrl.planeHeight)
                    };
                    gridLinesV.Children.Add(lgVert);
                }
                for (y = waveCtrl.grid_no_h; y < (waveCtrl.planeHeight - 1); y += waveCtrl.grid_no_h)
                {
                    LineGeometry lgHoriz = new LineGeometry
                    {
                        StartPoint = new System.Windows.Point(0, y),
                        EndPoint = new System.Windows.Point(waveCtrl.planeWidth, y)
                    };
                    gridLinesV.Children.Add(lgHoriz);
                }
            }

            // Keeps the divisions below at least 1, so the margin and interval divisions cannot
            // divide by zero.
            if (waveCtrl.grid_no_x < 1)
                waveCtrl.grid_no_x = 1;

            // -------------------------
            // 時間軸
            // -------------------------
            gridAdjust.Left = -1.0 * (waveCtrl.planeWidth / waveCtrl.grid_no_x) / 2.0;
            gridAdjust.Right = gridAdjust.Left;
            gridAdjust.Top = 0;
            gridAdjust.Bottom = 0;

            InitScaleGridX(gridX_Time, gridAdjust, waveCtrl.grid_no_x);

            if (waveCtrl.grid_no_y < 1)
                waveCtrl.grid_no_y = 1;

            gridAdjust.Left = 0;
            gridAdjust.Right = 0;
            // The same half-division shift vertically, so the grid_no_y + 1 rows center on the
            // horizontal grid lines.
            gridAdjust.Top = -1.0 * (waveCtrl.planeHeight / waveCtrl.grid_no_y) / 2.0;
            gridAdjust.Bottom = gridAdjust.Top;

            InitScaleGridY(gridY_Sample, gridAdjust, waveCtrl.grid_no_y);

            // Update range values on X-axis
            DrawScaleXTime();

            // Y軸(サンプリングデータ)
            DrawScaleYSample();
        }

        // X軸(時間)
        private void DrawScaleXTime()
        {
            // Uses the range set by UpdateScroll and puts label i in column i of the columns
            // InitScaleGridX created.
            double time_min = waveCtrl.X_TimeMin;
            double time_max = waveCtrl.X_TimeMax;

            // An empty or reversed range leaves the axis grid without labels.
            if (time_min >= time_max)
            {
                return;
            }

            // For example 0–1000 ms over 10 divisions gives 100 ms steps, labelled with the
            // culture's default number of decimals.
            double interval = (time_max - time_min) / waveCtrl.grid_no_x;
            string label_text;

            for (int i = 0; i <= waveCtrl.grid_no_x; i++)
            {
                label_text = (time_min + i * interval).ToString("F");

                Label label_info = new Label
                {
                    Content = label_text
                };
                label_info.SetValue(Grid.RowProperty, 0);
                label_info.SetValue(Grid.ColumnProperty, i);
                label_info.VerticalAlignment = VerticalAlignment.Center;
                label_info.HorizontalAlignment = HorizontalAlignment.Center;

                gridX_Time.Children.Add(label_info);
            }
        }

        private void DrawScaleYSample()
        {
            // The step uses integer division, so with 0–4095 over 10 divisions it is 409 and the
            // top label reads 4090, not 4095.
            int sampl_min = appParam.Y_MIN;
            int sampl_max = appParam.Y_MAX;

            if (sampl_min >= sampl_max)
            {
                return;
            }

            int interval = (sampl_max - sampl_min) / waveCtrl.grid_no_y;
            string label_text;

            for (int i = 0; i <= waveCtrl.grid_no_y; ++i)
            {
                label_text = (sampl_min + i * interval).ToString("D");

                Label label_info = new Label
                {
                    Content = label_text
                };

                // Rows are filled in reverse, so the minimum sits in the bottom row and the
                // maximum in the top row.
                label_info.SetValue(Grid.RowProperty, waveCtrl.grid_no_y - i);
                label_info.SetValue(Grid.ColumnProperty, 0);
                label_info.VerticalAlignment = VerticalAlignment.Center;
                label_info.HorizontalAlignment = HorizontalAlignment.Right;
                label_info.FontSize = 12;

                gridY_Sample.Children.Add(label_info);
            }
        }

        // Y軸（電圧）
        private void DrawScaleYVolt()
        {
            // Builds left-aligned voltage labels with eight decimals, one step per grid_no_y
            // division, in reverse row order like the sample axis.
            double Volt_min = waveCtrl.Y_VoltMin;
            double Volt_max = waveCtrl.Y_VoltMax;

            if (Volt_min >= Volt_max)
            {
                return;
            }

            string label_text;

            double interval = (Volt_max - Volt_min) / waveCtrl.grid_no_y;

            for (int i = 0; i <= waveCtrl.grid_no_y; i++)
            {
                label_text = (Volt_min + i * interval).ToString("F8");

                Label label_info = new Label
                {
                    Content = label_text
                };

                label_info.SetValue(Grid.RowProperty, waveCtrl.grid_no_y - i);
                label_info.SetValue(Grid.ColumnProperty, 0);
                label_info.VerticalAlignment = VerticalAlignment.Center;
                label_info.HorizontalAlignment = HorizontalAlignment.Left;
                label_info.FontSize = 12;
            }
        }

        // X軸(時間)初期化
        public void InitScaleGridX(Grid grid, Thickness margin, int cnt)
        {
            // Clears the old labels and columns, then adds cnt + 1 equal star columns, one per
            // tick label.
            grid.Children.Clear();
            grid.ColumnDefinitions.Clear();

            for (int i = 0; i <= cnt; ++i)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = new GridLength(1, GridUnitType.Star)
                });
            }
            grid.Margin = margin;
        }

        // Y軸(サンプリングデータ)初期化
        public void InitScaleGridY(Grid grid, Thickness margin, int cnt)
        {
            // Clears the old labels and rows, then adds cnt + 1 equal star rows, one per tick
            // label.
            grid.Children.Clear();
            grid.RowDefinitions.Clear();

            for (int i = 0; i <= cnt; ++i)
            {
                grid.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(1, GridUnitType.Star)
                });
            }
            grid.Margin = margin;
        }

        //スクロールバー左右のボタンが押されたら
        private void ScrollTime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The scrollbar value is the start time in whole units; a redraw runs only when the
            // rounded value differs from the stored one.
            int value = (int)Math.Round(((ScrollBar)sender).Value);

            if (appParam.X_TimeTop != value)
            {
                appParam.X_TimeTop = value;
                g_MainWindow.waveFormTab.WaveParamSet.UpdateTimeTop();
                g_MainWindow.waveFormTab.UpdateWaveForm();
            }
        }

        // スクロールバー更新
        public void UpdateScroll()
        {
            // Scroll range is BaseDataTime minus the visible width, never below 0; X_TimeTop is
            // clamped into it. For example, BaseDataTime 5000 and width 1000 give a maximum of
            // 4000, so a top of 4500 is pulled back to 4000.
            double disp_w;
            double position;
            double dwn;

            // 最大値
            // =表示時間
            if (appParam.X_TimeWidth == 0)
            {
                dwn = 1;
                disp_w = 0;
            }
            else
            {
                dwn = appParam.X_TimeWidth;
                disp_w = waveCtrl.BaseDataTime - dwn;
                if (disp_w < 0)
                {
                    disp_w = 0;
                }
            }

            // 上限
            if (appParam.X_TimeTop > disp_w)
            {
                appParam.X_TimeTop = (int)disp_w;
                g_MainWindow.waveFormTab.WaveParamSet.UpdateTimeTop();
            }

            // 下限をこえる
            if (appParam.X_TimeTop < 0)
            {
                appParam.X_TimeTop = 0;
                g_MainWindow.waveFormTab.WaveParamSet.UpdateTimeTop();
            }


            // Reads the scrollbar's old Maximum and Value before they are replaced below: if the
            // thumb sat at the end while running, the view jumps to the new end and follows
            // incoming data.
            if (ScrollTime.Maximum == ScrollTime.Value && State.Run == State.RunState.Run)
            {
                appParam.X_TimeTop = (int)disp_w;
                g_MainWindow.waveFormTab.WaveParamSet.UpdateTimeTop();
            }

            // 時間表示の更新
            position = appParam.X_TimeTop;


            // 波形更新
            waveCtrl.X_TimeMin = appParam.X_TimeTop;
            // X_TimeMin and X_TimeMax are what DrawScaleXTime labels the time axis with.
            waveCtrl.X_TimeMax = appParam.X_TimeTop + appParam.X_TimeWidth;

            // --------------
            // コントロール更新
            // --------------
            ScrollTime.ValueChanged -= ScrollTime_ValueChanged;

            ScrollTime.Minimum = 0;
            ScrollTime.Maximum = disp_w;
            // A ViewportSize equal to the visible width makes the thumb's length proportional to
            // the visible part of the data.
            ScrollTime.LargeChange = dwn;
            ScrollTime.ViewportSize = dwn;
            ScrollTime.Value = position;
            ScrollTime.SmallChange = 1;
            ScrollTime.ValueChanged += ScrollTime_ValueChanged;
        }

        // 波形の描画
        public void DrawWave()
        {
            // For each checked, non-empty channel, walks DispMinIdx to DispMaxIdx and groups
            // samples by truncated pixel column. Each finished column is drawn as vertical strokes
            // through its first, largest, smallest and last Y, then a step to the next column, so
            // dense data stays cheap to draw without dropping peaks.
            double time_val_ms, px;
            float x_floor, sample_y;
            float last_px, first_sample_y, last_max_sample_y, last_min_sample_y, last_sample_y;
            float draw_x = float.NaN, draw_y = float.NaN;
            float inter_x = 0f, inter_y = 0f;

            // 表示エリアチェック
            if (canvas2.ActualWidth == 0)
            {
                return;
            }

            // Drops the previous Image's bitmap source before the children are cleared.
            for (int i = 0; i < canvas2.Children.Count; ++i){
                if ((canvas2.Children[i]) is System.Windows.Controls.Image)
                {
                    (canvas2.Children[i] as System.Windows.Controls.Image).Source = null;
                }   //if
            }   //for
            canvas2.Children.Clear();
            

            int dsad_value = 0;

            // 表示エリアチェック
            if (waveCtrl.planeWidth == 0 || waveCtrl.planeHeight == 0)
            {
                return;
            }

            // サンプルデータ数が更新量より多い場合は、描画しない。(SIP-Up、サンプリング中のみ)
            if (State.Run == State.RunState.Run && sampleData.TotalSps() * appParam.X_TimeWidth / 1000.0 > appParam.UpdateRestriction)
            {
                return;
            }

            //Draw image object Bitmap(描画物)
            var imageBitmap = new Bitmap((int)this.canvas2.ActualWidth, (int)this.canvas2.ActualHeight);
            var canvasDrawings = Graphics.FromImage(imageBitmap);

            // turn-on SIP-Up signals for monitoring(6chのセットを2回対応)
            for (uint i = 0; i < 12; i++)
            {
                // Per-channel accumulators start as NaN so the first column of each channel draws
                // nothing and only starts collecting.
                last_px = float.NaN;
                first_sample_y = float.NaN;
                last_max_sample_y = float.NaN;
                last_min_sample_y = float.NaN;
                last_sample_y = float.NaN;

                uint dsad = i / 6;
                uint ch = i % 6;

                // Only an explicit false skips a channel; an indeterminate checkbox still draws.
                if (chkCh[i].IsChecked == false)
                {
                    continue;
                }

                // 無効なチャネルは描画しない
                if (sampleData.Channel[dsad].ch_size[ch] == 0 || sampleData.Channel[dsad].sampleCount[ch] == 0)
                {
                    continue;
                }

                // 時間とy座標の変換
                waveCtrl.planeDivTime = (waveCtrl.planeWidth / waveCtrl.TimeWidth);
                waveCtrl.planeDivHeight = waveCtrl.planeHeight / (appParam.Y_MAX - appParam.Y_MIN);

                // DispMaxIdx is excluded here but read after the loop as the final point, so it
                // must be a valid sample index for the channel.
                for (int index = waveCtrl.DispMinIdx[i]; index < waveCtrl.DispMaxIdx[i]; ++index)
                {
                    time_val_ms = sampleData.Channel[dsad].Index2msec(index, ch);
                    px = waveCtrl.MsecToX((double)(time_val_ms));
                    // Truncation groups samples into pixel columns: px 12.2 and 12.7 both fall
                    // into column 12.
                    x_floor = (float)Math.Truncate(px);

                    // サンプリングデータの取得
                    uint ch_offset = sampleData.Channel[dsad].ch_offset[ch];
                    uint sample_data = sampleData.Channel[dsad].sample[index + ch_offset];
                    dsad_value = sampleData.Channel[dsad].Sample2AD(sample_data, ch);

                    sample_y = (float)waveCtrl.SampleToY(dsad_value);

                    // 1ドット分のy座標を求める
                    if (x_floor != last_px){
                        // 前回のドットの縦線を引く
                        if (!float.IsNaN(last_px))
                        {
                            draw_x = last_px;
                            draw_y = first_sample_y;

                            // 最大値まで
                            if (last_max_sample_y != first_sample_y)
                            {
                                inter_x = last_px;
                                inter_y = last_max_sample_y;
                                canvasDrawings.DrawLine(pen[i], draw_x, draw_y, inter_x, inter_y);
                                draw_x = inter_x;
                                draw_y = inter_y;
                            }

                            // 最小値まで
                            if (last_min_sample_y != last_max_sample_y)
                            {
                                inter_x = last_px;
                                inter_y = last_min_sample_y;
                                canvasDrawings.DrawLine(pen[i], draw_x, draw_y, inter_x, inter_y);
                                draw_x = inter_x;
                                draw_y = inter_y;
                            }

                            // 最後の値まで
                            if (last_sample_y != last_min_sample_y)
                            {
                                inter_x = last_px;
                                inter_y = last_sample_y;
                                canvasDrawings.DrawLine(pen[i], draw_x, draw_y, inter_x, inter_y);
                                draw_x = inter_x;
                                draw_y = inter_y;
                            }

                            // 次のドットまでの横線
                            inter_x = x_floor;
                            inter_y = last_sample_y;
                            canvasDrawings.DrawLine(pen[i], draw_x, draw_y, inter_x, inter_y);
                            draw_x = inter_x;
                            draw_y = inter_y;

                            // 現プロットの縦線
                            inter_x = x_floor;
                            inter_y = sample_y;
                            canvasDrawings.DrawLine(pen[i], draw_x, draw_y, inter_x, inter_y);
                            draw_x = inter_x;
                            draw_y = inter_y;
                        }

                        last_px = x_floor;

                        // 集計値クリア
                        first_sample_y = float.NaN;
                        last_max_sample_y = float.NaN;
                        last_min_sample_y = float.NaN;
                    }

                    // 求めた最大値、最小値を更新
                    if (float.IsNaN(first_sample_y))
                    {
                        first_sample_y = sample_y;
                    }

                    if (float.IsNaN(last_max_sample_y) || sample_y > last_max_sample_y)
                    {
                        last_max_sample_y = sample_y;
                    }

                    if (float.IsNaN(last_min_sample_y) || sample_y < last_min_sample_y)
                    {
                        last_min_sample_y = sample_y;
                    }

                    last_sample_y = sample_y;
                }   //index

                // 最後の座標
                int index2 = waveCtrl.DispMaxIdx[i];
                time_val_ms = sampleData.Channel[dsad].Index2msec(index2, ch);
                px = waveCtrl.MsecToX((double)(time_val_ms));
                x_floor = (float)Math.Truncate(px);
                // サンプリングデータの取得
                uint ch_offset2 = sampleData.Channel[dsad].ch_offset[ch];
                uint sample_data2 = sampleData.Channel[dsad].sample[index2 + ch_offset2];
                dsad_value = sampleData.Channel[dsad].Sample2AD(sample_data2, ch);

                sample_y = (float)waveCtrl.SampleToY(dsad_value);

                // 前回のドットの縦線を引く
                if (!float.IsNaN(last_px))
                {
                    inter_x = last_px;
                    inter_y = first_sample_y;

                    // draw_x and draw_y are still NaN when no column was flushed in the loop for
                    // this channel (for example, all samples in one column), so there is nothing
                    // to connect from.
                    if (!float.IsNaN(draw_x) && !float.IsNaN(draw_y))
                    {
                        canvasDrawings.DrawLine(pen[i], draw_x, draw_y, inter_x, inter_y);
                    }

                    draw_x = inter_x;
                    draw_y = inter_y;

                    if (last_max_sample_y != first_sample_y)
                    {
                        inter_x = last_px;
                        inter_y = last_max_sample_y;
                        canvasDrawings.DrawLine(pen[i], draw_x, draw_y, inter_x, inter_y);
                        draw_x = inter_x;
                        draw_y = inter_y;
                    }

                    if (last_min_sample_y != last_max_sample_y)
                    {
                        inter_x = last_px;
                        inter_y = last_min_sample_y;
                        canvasDrawings.DrawLine(pen[i], draw_x, draw_y, inter_x, inter_y);
                        draw_x = inter_x;
                        draw_y = inter_y;
                    }

                    if (last_sample_y != last_min_sample_y)
                    {
                        inter_x = last_px;
                        inter_y = last_sample_y;
                        canvasDrawings.DrawLine(pen[i], draw_x, draw_y, inter_x, inter_y);
                        draw_x = inter_x;
                        draw_y = inter_y;
                    }

                    // 最後の座標までの横線
                    inter_x = x_floor;
                    inter_y = last_sample_y;
                    canvasDrawings.DrawLine(pen[i], draw_x, draw_y, inter_x, inter_y);
                    draw_x = inter_x;
                    draw_y = inter_y;
                }

                // 現プロットの縦線
                inter_x = x_floor;
                inter_y = sample_y;
                // Without an earlier stroke, only the final sample's position is recorded, and the
                // flat step below starts from it.
                if (!float.IsNaN(draw_x) && !float.IsNaN(draw_y))
                {
                    canvasDrawings.DrawLine(pen[i], draw_x, draw_y, inter_x, inter_y);
                }
                draw_x = inter_x;
                draw_y = inter_y;

                // 次のサンプル位置までの横線
                time_val_ms = sampleData.Channel[dsad].Index2msec(index2 + 1, ch);
                px = waveCtrl.MsecToX((double)(time_val_ms));

                // キャンバスに収まるようにする
                if (px > waveCtrl.planeWidth)
                {
                    px = waveCtrl.planeWidth;
                }

                x_floor = (float)Math.Truncate(px);
                inter_x = x_floor;
                inter_y = sample_y;
                canvasDrawings.DrawLine(pen[i], draw_x, draw_y, inter_x, inter_y);
                // Reset so the next channel does not connect to this channel's last point.
                draw_x = float.NaN;
                draw_y = float.NaN;

            }   //ch loop
            // The HBITMAP is used to create the WPF source and is only released by DeleteObject at
            // the end, after that source exists.
            IntPtr hBitmap = imageBitmap.GetHbitmap();
            System.Windows.Controls.Image img = new System.Windows.Controls.Image();

            img.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                 hBitmap, IntPtr.Zero, Int32Rect.Empty,
                 System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());

            canvas2.Children.Add(img);

            this.RemoveLogicalChild(img);

            // The Graphics object and the Bitmap are disposed before the HBITMAP taken from them
            // is deleted.
            canvasDrawings.Dispose();
            imageBitmap.Dispose();
            imageBitmap = null;
            DeleteObject(hBitmap);
        }
    }
}
