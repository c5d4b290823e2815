/*
 * Draws the active channel's histogram as bars on canvas, with a dashed 10-by-10 grid and axis
 * labels in gridX and gridY_Left, and shows a hover readout on the overlay canvas3. Bars are
 * scaled so a bin holding maxfreq fills the canvas height; X labels come from AppParam's X range
 * and Y labels run from 0 to maxfreq. DrawBackground must run before DrawHistogram, because it
 * alone clears canvas, and InitScaleGridX/Y must rerun after size changes. The mouse handlers turn
 * the pointer position into a bin index and a count level and show the bin centre and count when
 * the pointer is on or below a bar's top.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;

namespace BELNONIA
{
    /// <summary>
    /// HistogramView.xaml の相互作用ロジック
    /// </summary>
    public partial class HistogramView : System.Windows.Controls.UserControl
    {
        AppParam appParam;
        Histograms histograms;
        SampleData sampleData;

        public HistogramParamSet histogramParamSet;

        private System.Windows.Controls.Label lblInfo;
        private Rectangle cursor;
        private Point CursorPoint;
        private Thickness cursorMargin;

        /// <summary>
        /// Ten divisions per axis, which gives nine interior grid lines and eleven labels per axis.
        /// </summary>
        private readonly int grid_x = 10;
        private readonly int grid_y = 10;

        public HistogramView()
        {
            InitializeComponent();

            appParam = ((App)App.Current).appParam;
            sampleData = ((App)App.Current).sampleData;
            histograms = ((App)App.Current).histograms;

            SampleInfoInit();
            this.canvas3.MouseMove += Canvas3_MouseMove;
            this.canvas3.MouseEnter += Canvas3_MouseEnter;
            this.canvas3.MouseLeave += Canvas3_MouseLeave;
        }

        /// <summary>
        /// Preconditions: freq has at least Histogram_X_Bins entries, and canvas was just cleared
        /// by DrawBackground; otherwise the new bars pile onto the earlier ones.
        /// </summary>
        public void DrawHistogram()
        {
            int ch = histograms.activeChannel;
            if (ch < 0) return;
            // An empty histogram draws nothing, and this test also keeps a zero maxfreq out of the
            // height divisor below.
            if (histograms.Channel[ch].maxfreq == 0) return;

            // An 800 px canvas with 200 bins gives 4 px bars, with bin i starting at left 4·i.
            double width = canvas.ActualWidth / appParam.Histogram_X_Bins;
            double margin = width > 3 ? 0 : 0;

            for (int i = 0; i < appParam.Histogram_X_Bins; i++)
            {
                Rectangle rectangle;
                rectangle = new Rectangle();

                // A bin with count maxfreq spans the full canvas height; the Top offset below
                // anchors each bar to the bottom edge.
                double height = histograms.Channel[ch].freq[i] * canvas.ActualHeight / histograms.Channel[ch].maxfreq;

                rectangle.Fill = System.Windows.Media.Brushes.LawnGreen;
                rectangle.StrokeThickness = 0;
                rectangle.Stroke = System.Windows.Media.Brushes.Azure;
                rectangle.Width = width - margin * 2;
                rectangle.Height = height;

                Canvas.SetLeft(rectangle, width * i + margin);
                Canvas.SetTop(rectangle, canvas.ActualHeight - height);

                canvas.Children.Add(rectangle);
            }
        }

        private void SampleInfoInit()
        {
            // A 10×10 square that is shown in place of the mouse pointer; its margin is later set
            // to the pointer position minus 5 so it sits centred on the pointer.
            cursor = new Rectangle { Height = 10, Width = 10, StrokeThickness = 1, Stroke = System.Windows.Media.Brushes.White, Visibility = System.Windows.Visibility.Hidden };
            canvas3.Children.Add(cursor);

            lblInfo = new System.Windows.Controls.Label
            {
                Background = System.Windows.Media.Brushes.LightYellow,
                Foreground = System.Windows.Media.Brushes.Black,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                BorderBrush = System.Windows.Media.Brushes.Black,
                BorderThickness = new Thickness(1),
                Visibility = System.Windows.Visibility.Hidden
            };
            canvas3.Children.Add(lblInfo);
        }

        private void Canvas3_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // The system pointer is hidden over canvas3, so only the square is seen there.
            this.canvas3.Cursor = System.Windows.Input.Cursors.None;
            cursor.Visibility = Visibility.Visible;
        }

        private void Canvas3_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            cursor.Visibility = Visibility.Hidden;
            lblInfo.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Inverse of the bar height scaling: y = 0 is the top (maxfreq) and y = ActualHeight is
        /// the bottom. With maxfreq 100, height 200 and y = 150 the result is 100 − 75 + 1 = 26.
        /// </summary>
        int YToFreq(double y)
        {
            double Yscale = histograms.Channel[histograms.activeChannel].maxfreq;

            return (int)(Yscale - y * (Yscale / canvas3.ActualHeight) + 1);
        }

        uint XToIdx(double x)
        {
            // Clamping x into [1, ActualWidth − 1] keeps the result within 0..Histogram_X_Bins −
            // 1, so freq lookups stay in range. With width 800 and 200 bins, x = 10 gives 10 / 4 =
            // 2.
            if (x <= 0) x = 1;
            if (canvas3.ActualWidth <= x) x = canvas3.ActualWidth - 1;

            double widthPerGrid = canvas3.ActualWidth / appParam.Histogram_X_Bins;
            return (uint)Math.Floor(x / widthPerGrid);
        }

        double IdxToBin(uint idx)
        {
            // widthPerGrid / c_per_grid reduces to binRange, so the result is MIN + idx·binRange +
            // binRange/2, the centre of bin idx. With range 0..1000 and 100 bins, idx 3 gives 35.
            double diff = appParam.Histogram_X_MAX - appParam.Histogram_X_MIN;
            double binRange = diff / (int)appParam.Histogram_X_Bins;
            double scaleBeginX = appParam.Histogram_X_MIN;
            double widthPerGrid = canvas3.ActualWidth / appParam.Histogram_X_Bins;
            double c_per_grid = canvas3.ActualWidth / diff;
            return idx * (widthPerGrid / c_per_grid) + scaleBeginX + binRange / 2;
        }

        int IdxToFreq(uint idx)
        {
            return histograms.Channel[histograms.activeChannel].freq[(int)idx];
        }

        private void Canvas3_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            lblInfo.Visibility = Visibility.Hidden;
            CursorPoint = e.GetPosition(canvas3);
            this.cursorMargin.Left = CursorPoint.X - 5;
            this.cursorMargin.Top = CursorPoint.Y - 5;
            cursor.Margin = cursorMargin;

            int ch = histograms.activeChannel;
            // The readout needs an active channel and a pointer strictly inside canvas3.
            if ((ch >= 0) && 0 < CursorPoint.X && (CursorPoint.X < canvas3.ActualWidth) && 0 < CursorPoint.Y && (CursorPoint.Y < canvas3.ActualHeight))
            {
                int y = YToFreq(CursorPoint.Y);
                // Scans the bins within 2.5 px on either side of the pointer, so narrow bars can
                // still be hit.
                uint start = XToIdx(CursorPoint.X - 2.5);
                uint end = XToIdx(CursorPoint.X + 2.5);

                int gridFreq = -1;
                double binValue = 0;

                for (uint i = start; i <= end; i++)
                {
                    gridFreq = IdxToFreq(i);
                    // The first bin whose count reaches the pointer's count level wins, meaning
                    // the pointer is on or below that bar's top.
                    if (y <= gridFreq)
                    {
                        binValue = IdxToBin(i);
                        break;
                    }
                }

                // No bar reaches the pointer, so the label stays hidden as set at the start of the
                // handler.
                if (y > gridFreq)
                {
                    return;
                }

                string msg = "Bin : " + binValue.ToString()
                    + "\nCount : " + gridFreq.ToString();

                lblInfo.Content = msg;

                //---Display---
                cursorMargin.Left = CursorPoint.X + 5;
                cursorMargin.Top = CursorPoint.Y + 5;
                // Thickness is a struct, so the cursor keeps the copy it was given above and
                // reusing cursorMargin does not move it. The label is placed 5 px right of and
                // below the pointer.
                lblInfo.Margin = cursorMargin;
                lblInfo.Visibility = Visibility.Visible;
            }
        }

        public void DrawBackground()
        {
            GeometryGroup geometries = new GeometryGroup();
            Path path = new Path();

            // Clearing here also removes the previous bars, which is why this must run before
            // DrawHistogram.
            canvas.Children.Clear();

            double width = canvas.ActualWidth;
            double height = canvas.ActualHeight;

            // Before layout the canvas has no size, so the grid and labels are skipped and the
            // earlier labels stay.
            if (width == 0 || height == 0) return;

            double wid = canvas.ActualWidth / grid_x;
            double hei = canvas.ActualHeight / grid_y;

            path.Stroke = System.Windows.Media.Brushes.WhiteSmoke;


            // The line geometries are added to the group after it is attached to the path, and the
            // path renders whatever the group holds.
            path.Data = geometries;
            path.StrokeDashArray = new DoubleCollection { 2, 2 };
            canvas.Children.Add(path);

            // Stopping at width − 1 draws only interior lines and keeps rounding accumulated in x
            // from adding a line at the right edge.
            for (double x = wid; x < width - 1; x += wid)
            {
                geometries.Children.Add(new LineGeometry(new System.Windows.Point(x, 0), new System.Windows.Point(x, height)));
            }

            for (double y = hei; y < height - 1; y += hei)
            {
                geometries.Children.Add(new LineGeometry(new System.Windows.Point(0, y), new System.Windows.Point(width, y)));
            }

            DrawScaleX();
            DrawScaleY();
        }

        void DrawScaleX()
        {
            double startX = appParam.Histogram_X_MIN;
            double endX = appParam.Histogram_X_MAX;

            // An empty or inverted range leaves the previous labels in place.
            if (startX >= endX) return;

            double wid = (endX - startX) / grid_x;

            gridX.Children.Clear();

            foreach (int i in System.Linq.Enumerable.Range(0, grid_x + 1))
            {
                // A range of 0..1000 gives labels 0, 100 … 1000, shown in the fixed-point "F"
                // format.
                var lbl = new System.Windows.Controls.Label { Content = (startX + (i * wid)).ToString("F") };
                System.Windows.Controls.Grid.SetRow(lbl, 0);
                System.Windows.Controls.Grid.SetColumn(lbl, i);
                lbl.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                lbl.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                gridX.Children.Add(lbl);
            }
        }

        void DrawScaleY()
        {
            double startY, endY;

            int ch = histograms.activeChannel;

            if (ch < 0) return;

            startY = 0;
            endY = histograms.Channel[ch].maxfreq;

            double hei = (endY - startY) / grid_y;

            gridY_Left.Children.Clear();

            foreach (int i in System.Linq.Enumerable.Range(0, grid_y + 1))
            {
                var lbl = new System.Windows.Controls.Label { Content = (startY + i * hei).ToString("F") };
                // Row grid_y − i puts label 0 in the bottom row and maxfreq in the top row.
                System.Windows.Controls.Grid.SetRow(lbl, grid_y - i);
                System.Windows.Controls.Grid.SetColumn(lbl, 0);
                lbl.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                lbl.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                gridY_Left.Children.Add(lbl);
            }
        }
        public void InitScaleGridX()
        {
            gridX.Children.Clear();
            gridX.ColumnDefinitions.Clear();

            foreach (int i in System.Linq.Enumerable.Range(0, grid_x + 1))
            {
                gridX.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition()
                {
                    Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star)
                });
            }

            // A negative margin of half a division on each side widens the grid by one division,
            // so each of the 11 columns is one division wide and centred on a grid line. With an
            // 800 px canvas the margin is −40 on each side; if gridX would otherwise span the
            // canvas, it becomes 880 px wide with 80 px columns, column i centred at 80·i.
            gridX.Margin = new System.Windows.Thickness()
            {
                Left = -1.0 * (canvas.ActualWidth / grid_x) / 2,
                Right = -1.0 * (canvas.ActualWidth / grid_x) / 2,
                Top = 0,
                Bottom = 0
            };

        }

        public void InitScaleGridY()
        {
            gridY_Left.Children.Clear();
            gridY_Left.RowDefinitions.Clear();

            foreach (int i in System.Linq.Enumerable.Range(0, grid_y + 1))
            {
                gridY_Left.RowDefinitions.Add(new System.Windows.Controls.RowDefinition()
                {
                    Height = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star)
                });
            }

            // The same half-division overhang applied vertically, so the row centres line up with
            // the horizontal grid lines.
            gridY_Left.Margin = new System.Windows.Thickness()
            {
                Left = 0,
                Right = 0,
                Top = -1.0 * (canvas.ActualHeight / grid_y) / 2,
                Bottom = -1.0 * (canvas.ActualHeight / grid_y) / 2,
            };
        }
    }
}
