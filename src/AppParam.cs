/*
 * Holds the application's persisted settings as public fields with built-in defaults, loads them
 * from an ini file beside the executable and saves them back, and can switch on a timestamped
 * trace log. Load reads every section into the fields and then repairs the histogram range and bin
 * count. Save writes the same keys back, except for the Debug section. InitDebugLog only sees the
 * ini value of DebugLog if Load has already run. Other parts of the program, such as
 * ApplicationView, read and change these fields directly between those calls.
 */
using System;

// logfile
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;

namespace BELNONIA
{
    public class AppParam
    {
        // ini file
        private Inifile inifile;

        // ini file - window
        public bool FullScreen = false;
        /// <summary>
        /// Main window state, passed unchanged through the Window section.
        /// </summary>
        public int Top = 0;
        public int Left = 0;
        public int Width = 0;
        public int Height = 0;

        // ini file - configure
        public string Port = "";
        public int BaudRate = 3000000;

        // ini file - waveform
        public int X_TimeTop = 0;
        public int X_TimeWidth = 100;
        public int Y_MAX = 8388607;
        public int Y_MIN = -8388607;
        public string WaveFileName = "";
        public int UpdateRestriction = 312500;

        // ini file - histogram 
        public int Histogram_X_MIN = 0;
        public uint Histogram_X_Bins = 10;
        public int Histogram_X_MAX = 0;
        public string RegFileName = "";

        // ini file - calibration
        public int CalibrationChannel = 0;
        public double CalibrationRefVoltage1 = 0.0;
        public double CalibrationRefVoltage2 = 0.0;

        // ini file - application
        public bool Application_Enable = true;
        /// <summary>
        /// Left edge and span of the application graph's visible x range;
        /// ApplicationView.UpdateScroll clamps the top into the scrollable range and treats a width
        /// of 0 as an empty range.
        /// </summary>
        public int Application_X_Top = 0;
        public int Application_X_Width = 100;
        /// <summary>
        /// Vertical range for the application graph's axis labels; if Y_MIN is not below Y_MAX,
        /// ApplicationView.DrawScaleYSample draws no labels.
        /// </summary>
        public float Application_Y_MAX = 100;
        public float Application_Y_MIN = -100;
        public string ApplicationFileName = "";


        // ini file - debug
        public bool DebugLog = false;




        public AppParam()
        {
            // The ini file sits beside the executable and takes the assembly's name, for example
            // "BELNONIA.ini".
            inifile = new Inifile(AppDomain.CurrentDomain.BaseDirectory + Assembly.GetExecutingAssembly().GetName().Name.ToString() + ".ini");
        }

        /// <summary>
        /// 　load file
        /// </summary>
        public void Load()
        {
            // window
            inifile.Get("Window", "FullScreen", ref FullScreen);
            // Numeric and bool fields go in by ref, so Get starts from each field's current value,
            // which on a first Load is the default above; the string fields use out and are always
            // assigned by Get.
            inifile.Get("Window", "Top", ref Top);
            inifile.Get("Window", "Left", ref Left);
            inifile.Get("Window", "Width", ref Width);
            inifile.Get("Window", "Height", ref Height);

            // COM
            inifile.Get("Configure", "Port", out Port);
            inifile.Get("Configure", "BaudRate", ref BaudRate);

            // wave
            inifile.Get("WaveForm", "X_TimeTop", ref X_TimeTop);
            inifile.Get("WaveForm", "X_TimeWidth", ref X_TimeWidth);
            inifile.Get("WaveForm", "Y_MAX", ref Y_MAX);
            inifile.Get("WaveForm", "Y_MIN", ref Y_MIN);
            inifile.Get("WaveForm", "filename", out WaveFileName);
            inifile.Get("WaveForm", "UpdateRestriction", ref UpdateRestriction);

            // histogram
            inifile.Get("HistoGram", "X_MIN", ref Histogram_X_MIN);
            // The histogram upper bound is stored under the key Y_MAX, the same key Save writes,
            // so the value round-trips.
            inifile.Get("HistoGram", "Y_MAX", ref Histogram_X_MAX);
            // Keep the upper bound above the lower one: X_MIN 5 with a stored upper bound of 5 or
            // less gives X_MAX 6.
            if (Histogram_X_MAX <= Histogram_X_MIN) Histogram_X_MAX = Histogram_X_MIN + 1;
            // Bins are read through a local copy seeded with the current count, then written back;
            // a stored 0 becomes 1, so the bin count is never zero after Load.
            uint bins = Histogram_X_Bins;
            inifile.Get("HistoGram", "Bins", ref bins);
            Histogram_X_Bins = bins;
            if (Histogram_X_Bins == 0) Histogram_X_Bins = 1;

            // Register
            inifile.Get("Register", "filename", out RegFileName);

            // Calibration
            inifile.Get("Calibration", "channel", ref CalibrationChannel);
            inifile.Get("Calibration", "RefVoltage1", ref CalibrationRefVoltage1);
            inifile.Get("Calibration", "RefVoltage2", ref CalibrationRefVoltage2);

            // application
            inifile.Get("Application", "Enable", ref Application_Enable);
            inifile.Get("Application", "X_Top", ref Application_X_Top);
            inifile.Get("Application", "X_Width", ref Application_X_Width);
            inifile.Get("Application", "Y_MAX", ref Application_Y_MAX);
            inifile.Get("Application", "Y_MIN", ref Application_Y_MIN);
            inifile.Get("Application", "filename", out ApplicationFileName);

            // debug
            inifile.Get("Debug", "Log", ref DebugLog);
        }

        /// <summary>
        /// debug log
        /// </summary>
        public void InitDebugLog()
        {
            // Nothing is set up unless DebugLog is on, so call this after Load.
            if (DebugLog)
            {
                // 一意の名前でログファイルを作成
                var fileStream = new StreamWriter(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(new[] { '\\' }) + "\\" + DateTime.Now.ToString("yy_MMdd_HHmm_ss") + ".log") { AutoFlush = true };
                // AutoFlush pushes each trace line straight to the file, and the synchronized
                // wrapper serializes writes so trace calls from several threads do not interleave
                // within a line.
                var writer = TextWriter.Synchronized(fileStream);
                var listener = new TextWriterTraceListener(writer, "LogFile");

                // Adding to the global Trace.Listeners sends every later Trace output in the
                // process to this file as well as to the other listeners; the first line written
                // is the VersionString application resource.
                Trace.Listeners.Add(listener);


                // debug version
                Trace.WriteLine(Application.Current.Resources["VersionString"]);
            }
        }

        /// <summary>
        /// save file
        /// </summary>
        public void Save()
        {
            // window
            inifile.Set("Window", "FullScreen", FullScreen);
            // Save mirrors Load key for key from Window through Application, and the string
            // settings are written with an extra true argument.
            inifile.Set("Window", "Top", Top);
            inifile.Set("Window", "Left", Left);
            inifile.Set("Window", "Width", Width);
            inifile.Set("Window", "Height", Height);

            // COM
            inifile.Set("Configure", "Port", Port, true);
            inifile.Set("Configure", "BaudRate", BaudRate);

            // wave
            inifile.Set("WaveForm", "X_TimeTop", X_TimeTop);
            inifile.Set("WaveForm", "X_TimeWidth", X_TimeWidth);
            inifile.Set("WaveForm", "Y_MAX", Y_MAX);
            inifile.Set("WaveForm", "Y_MIN", Y_MIN);
            inifile.Set("WaveForm", "filename", WaveFileName, true);
            inifile.Set("WaveForm", "UpdateRestriction", UpdateRestriction);

            // histogram
            inifile.Set("HistoGram", "X_MIN", Histogram_X_MIN);
            // Written under Y_MAX to match the key Load reads it from.
            inifile.Set("HistoGram", "Y_MAX", Histogram_X_MAX);
            inifile.Set("HistoGram", "Bins", Histogram_X_Bins);

            // Register
            inifile.Set("Register", "filename", RegFileName, true);

            // Calibration
            inifile.Set("Calibration", "channel", CalibrationChannel);
            inifile.Set("Calibration", "RefVoltage1", CalibrationRefVoltage1);
            inifile.Set("Calibration", "RefVoltage2", CalibrationRefVoltage2);

            // application
            inifile.Set("Application", "Enable", Application_Enable);
            inifile.Set("Application", "X_Top", Application_X_Top);
            inifile.Set("Application", "X_Width", Application_X_Width);
            inifile.Set("Application", "Y_MAX", Application_Y_MAX);
            inifile.Set("Application", "Y_MIN", Application_Y_MIN);
            inifile.Set("Application", "filename", ApplicationFileName, true);
        }
    }
}
