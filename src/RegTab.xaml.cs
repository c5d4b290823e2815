/*
 * Hosts the register view RegV inside the RegScroll viewer, with drag-to-pan and wheel zoom, and
 * binds the register commands. Set writes all registers over serialCom, then runs the Reset path
 * to read them back into rx23Reg and the view, and then refreshes the sample data and the
 * application, waveform and histogram tabs. Load and Save move registers between rx23Reg and a
 * file whose name is kept in appParam. A failed read or write shows a message and disconnects the
 * main window.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;


namespace BELNONIA
{
	/// <summary>
	/// RegTab.xaml の相互作用ロジック
	/// </summary>
	public partial class RegTab : UserControl
	{
		public static RoutedCommand RegSetCommand = new RoutedCommand();
		public static RoutedCommand RegResetCommand = new RoutedCommand();
		public static RoutedCommand RegLoadCommand = new RoutedCommand();
		public static RoutedCommand RegSaveCommand = new RoutedCommand();
		public static RoutedCommand RegDumpCommand = new RoutedCommand();

		bool drag_ = false;
		Point prePos = new Point();
		readonly TransformGroup TransformGroup_ = new TransformGroup();
		double scale_ = 1.2;
		AppParam appParam;
		Rx23reg rx23Reg;
		SerialCom serialCom;
		public MainWindow mainWindow_;
		readonly List<DependencyObject> hits_ = new List<DependencyObject>();

		public RegTab()
		{
			InitializeComponent();
			Scaling();
			// These static hooks point back at this control, so the most recently constructed
			// RegTab is the one that RegV and RegVal reach.
			RegV.regTab = this;
			RegVal.regtab_ = this;

			appParam = ((App)Application.Current).appParam;
			rx23Reg = ((App)Application.Current).rx23Reg;
			serialCom = ((App)Application.Current).serialCom;
			mainWindow_ = (MainWindow)Application.Current.MainWindow;
		}

		protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			Point p = e.GetPosition(this);

			hits_.Clear();

			// Every visual under the point is collected, but only the first, the topmost one,
			// decides whether a pan drag starts.
			VisualTreeHelper.HitTest(this, null, OnHitTestResultCallback, new PointHitTestParameters(p));

			if (hits_.Count > 0)
			{
				if (hits_[0] as FrameworkElement == RegV.RegViewFixPage)
				{
					drag_ = true;
					Cursor = Cursors.ScrollAll;
					prePos = e.GetPosition(this);
				}
			}
		}

		HitTestResultBehavior OnHitTestResultCallback(HitTestResult result)
		{
			hits_.Add(result.VisualHit);
			return HitTestResultBehavior.Continue;
		}

		protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			if (!drag_)
				return;

			drag_ = false;
			this.Cursor = null;
		}

		private void RegScroll_MouseMove(object sender, MouseEventArgs e)
		{
			if (!drag_)
				return;

			Point pos = e.GetPosition(this);
			// The offsets move opposite to the cursor so the content follows it: dragging 20 px to
			// the right lowers the horizontal offset by 20. prePos is then updated, so each move
			// applies only its own delta.
			double x = RegScroll.HorizontalOffset - ((pos.X) - (this.prePos.X));
			double y = RegScroll.VerticalOffset - ((pos.Y) - (this.prePos.Y));

			RegScroll.ScrollToHorizontalOffset(x);
			RegScroll.ScrollToVerticalOffset(y);

			prePos = pos;
		}

		private void RegScroll_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			ChangeScale(e.Delta);
			// Marking the wheel event handled stops RegScroll from also scrolling, so the wheel
			// only zooms.
			e.Handled = true;
		}

		private void Scaling()
		{
			// The group is rebuilt with a single ScaleTransform. Because it is applied as a
			// LayoutTransform it changes the layout size, so the scroll extents follow the zoom.
			TransformGroup_.Children.Clear();
			TransformGroup_.Children.Add(new ScaleTransform(scale_, scale_));
			RegV.LayoutTransform = TransformGroup_;
		}

		private void ChangeScale(int delta)
		{
			// Each notch multiplies the scale by 1.1 or 0.9, and a zero delta counts as zoom out.
			// The result is then clamped to the range 0.5 to 10; starting from 1.2, one step up
			// gives 1.32.
			if (delta > 0)
				scale_ *= 1.1;
			else
				scale_ *= 0.9;

			if (scale_ <= 0.5)
				scale_ = 0.5;

			if (10.0 <= scale_)
				scale_ = 10.0;

			Scaling();
		}


		private void RegSet_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				serialCom.WriteRegs();
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine(ex.Message);
				System.Diagnostics.Trace.WriteLine(ex.StackTrace);
				MessageBox.Show("Register Write Fail");
				((MainWindow)Application.Current.MainWindow).DisConnect();
				return;
			}

			// After a successful write the registers are read back, so the view shows what the
			// device now holds before the dependent data is cleared and refreshed.
			RegReset_Executed(sender, e);
			mainWindow_.sampleData.Clear();

			if (null != mainWindow_.appData)
				mainWindow_.appData.Clear();

			if (null != mainWindow_.m_Application)
			{
				mainWindow_.applicationTab.ApplicationParamSet.UpdateX();
				mainWindow_.applicationTab.UpdateApplication();                
				mainWindow_.applicationTab.ApplicationParamSet.UpdateDispCH(State.DispStateApp.Connect);
				if(null!= mainWindow_.applicationTab.dlgDump)
					mainWindow_.applicationTab.dlgDump.cmbADCNo.Items.Clear();
			}
			
			mainWindow_.sampleData.UpdateSPS();          
			mainWindow_.waveFormTab.WaveParamSet.UpdateCounter();
            mainWindow_.waveFormTab.UpdateChkCHCtrl();

            mainWindow_.histogramTab.HistogramParamSet.UpdateCH_DropDownList();
		}

		private void RegSet_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Writing needs a connection, both acquisition and application stopped, no error in
			// RegV, and the write permission flag set.
			e.CanExecute = (State.Connect == true) &&
				(State.Run == State.RunState.Stop) &&
				(RegV.IsError == false) &&
				(State.CanWrite == true)&& 
				(State.RunApp==State.RunState.Stop);
		}

		private void RegReset_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				serialCom.ReadRegs();
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine(ex.Message);
				System.Diagnostics.Trace.WriteLine(ex.StackTrace);
				MessageBox.Show("Register Read Fail");

				((MainWindow)Application.Current.MainWindow).DisConnect();

				return;
			}

			// On success rx23Reg is given the App's regParam and then RegV is refreshed; on
			// failure the return skips both this step and the channel reset below.
			rx23Reg.SetParam(((App)Application.Current).regParam);
			RegV.Param2View();

			RegV.UpdateView();

            // Each of the 12 waveform channel flags is reset to its connect-time value, and
            // ChkUpdate_flag ends false.
            for (int i = 0; i < 12; i++)
            {
                State.Wave_Ch_cheked[i] = State.CanDSADCh_Waveform_conect[i];
                State.CanDSADCh_Waveform[i] = State.CanDSADCh_Waveform_conect[i];
                State.ChkUpdate_flag = false;
            }

        }

		private void RegReset_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = (State.Connect == true) &&
				(State.Run == State.RunState.Stop) &&
				(State.CanRead == true) &&
				(State.RunApp == State.RunState.Stop);
		}

		private void RegLoad_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			OpenFileDialog dlg = new OpenFileDialog()
			{
				Title = "Load Registers",
				Filter = "3ea file|*.3ea|All Files|*.*",
				FileName = appParam.RegFileName
			};

			bool? result = dlg.ShowDialog();

			if (result == true)
			{
				// The chosen name is stored before loading, so it is still remembered even when
				// the load throws.
				appParam.RegFileName = dlg.FileName;

				try
				{
					rx23Reg.Load(appParam.RegFileName);
				}
				catch (Exception ex)
				{
					System.Diagnostics.Trace.Write(ex.Message);
					MessageBox.Show("Register File Load Error", "Error", MessageBoxButton.OK);
					return;
				}

				rx23Reg.DSAD0and1_GCRmOFCRm_AllUncheck();
				rx23Reg.SetParam(((App)Application.Current).regParam);
				RegV.Param2View();
				RegV.UpdateView();
			}
		}

		private void RegLoad_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = (State.Run == State.RunState.Stop) && 			
				(State.RunApp==State.RunState.Stop);
		}

		private void RegSave_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			SaveFileDialog dlg = new SaveFileDialog()
			{
				Title = "Save Registers",
				Filter = "3ea file|*.3ea|All Files|*.*",
				FileName = appParam.RegFileName
			};

			bool? result = dlg.ShowDialog();
			if (result == true)
			{
				appParam.RegFileName = dlg.FileName;
				try
				{
					// Opening the file with FileShare.None and closing it at once creates a
					// missing file. It also makes a locked or read-only target throw here, leading
					// to the Save Error message, before Save runs.
					using (var fs = System.IO.File.Open(appParam.RegFileName, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write, System.IO.FileShare.None)) { if (fs != null) fs.Close(); }
					rx23Reg.Save(appParam.RegFileName);
				}
				catch (Exception ex)
				{
					System.Diagnostics.Trace.Write(ex.Message);
					MessageBox.Show("Register file Save Error", "Error", MessageBoxButton.OK);
				}
			}
		}

		private void RegSave_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = (State.Run == State.RunState.Stop) && 
				(State.RunApp == State.RunState.Stop);
		}

		private void RegDump_Executed(object sender, ExecutedRoutedEventArgs e)
		{

		}

		private void RegDump_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = false;
		}
	}
}
