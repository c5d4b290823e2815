/*
 * A WPF TextBox that accepts only text parsing as an int, a uint (IsPositive) or a double
 * (IsDouble). Typed and pasted edits are checked before they apply: the text as it would look
 * after the edit goes to CheckInputNum, whose true result rejects the edit. On Enter or focus
 * loss, Check parses the whole text, replaces an unparsable value with "0", then calls
 * CheckFunction. The CheckFunc dependency property reaches that field through its change callback.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;                // KeyEventArgs
using System;

namespace BELNONIA
{
    /// <summary>
    /// NumberBox.xaml の相互作用ロジック
    /// </summary>
    public partial class NumberBox : TextBox
    {
        /// <summary>
        /// Called by Check with this box after the text is validated; filled from CheckFunc by
        /// CheckFuncChanged.
        /// </summary>
        public Func<NumberBox, bool> CheckFunction;
        #region "DependencyProperty"
        public static readonly DependencyProperty CheckFuncProperty =
            DependencyProperty.Register(@"CheckFunc", typeof(Func<NumberBox, bool>), typeof(NumberBox),
               new PropertyMetadata(null, (sender, e) =>
               {
                   (sender as NumberBox).CheckFuncChanged(sender, e);
               }));
        public static readonly DependencyProperty IsDoubleProperty =
            DependencyProperty.Register(@"IsDouble", typeof(bool), typeof(NumberBox),
               new PropertyMetadata(false, (sender, e) =>
               {
                   (sender as NumberBox).IsDoubleChanged(sender, e);
               }));
        public static readonly DependencyProperty IsPositiveProperty =
            DependencyProperty.Register(@"IsPositive", typeof(bool), typeof(NumberBox),
               new PropertyMetadata(false, (sender, e) =>
               {
                   (sender as NumberBox).IsPositiveChanged(sender, e);
               }));
        #endregion
        #region
        /// <summary>
        /// Bindable form of CheckFunction; Check calls the field, so a value set here acts only
        /// once the change callback has copied it.
        /// </summary>
        public Func<NumberBox, bool> CheckFunc
        {
            set { SetValue(CheckFuncProperty, value); }
            get { return (Func<NumberBox, bool>)GetValue(CheckFuncProperty); }
        }
        private void CheckFuncChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as NumberBox).CheckFunction = (sender as NumberBox).CheckFunc;
        }
        #endregion

        public bool IsDouble
        {
            set { SetValue(IsDoubleProperty, value); }
            get { return (bool)GetValue(IsDoubleProperty); }
        }
        private void IsDoubleChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }
        /// <summary>
        /// Parses Text with the current culture and gives 0 when it does not parse, so an empty box
        /// reads as 0; the float, uint and int forms below behave the same.
        /// </summary>
        public double NumberDouble { 
            set {
                Text = value.ToString();
            }
            get {
                double data;
                if (double.TryParse(Text, out data))
                {
                   return data;
                }
                return 0;
            }
        }
        public float NumberFloat
        {
            set
            {
                Text = value.ToString();
            }
            get
            {
                float data;
                if (float.TryParse(Text, out data))
                {
                    return data;
                }
                return 0;
            }
        }
        public uint NumberUint
        {
            set
            {
                Text = value.ToString();
            }
            get
            {
                uint data;
                if (uint.TryParse(Text, out data))
                {
                    return data;
                }
                return 0;
            }
        }
        public int NumberInt
        {
            set
            {
                Text = value.ToString();
            }
            get
            {
                int data;
                if (int.TryParse(Text, out data))
                {
                    return data;
                }
                return 0;
            }
        }
        public bool IsPositive
        {
            set { SetValue(IsPositiveProperty, value); }
            get { return (bool)GetValue(IsPositiveProperty); }
        }
        private void IsPositiveChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }

        public NumberBox()
        {
            InitializeComponent();

            // Spaces are blocked at key-down, typed and pasted text is filtered, and Return key-up
            // and focus loss run the final Check.
            PreviewKeyDown  += OnPreviewKeyDown;
            PreviewTextInput += OnPreviewTextInput;
            KeyUp           += OnKeyUp;
            LostFocus       += OnLostFocus;
            DataObject.AddPastingHandler(this, PastingHandler);
        }
        private static void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }
        private static void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Handled = true cancels the typed text, so CheckInputNum returns true to reject.
            e.Handled = CheckInputNum(sender, e.Text, (sender as NumberBox).IsDouble, (sender as NumberBox).IsPositive);
        }
        private static void OnKeyUp(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Return)
            {
                Check(sender);
            }
        }
        private static void OnLostFocus(object sender, RoutedEventArgs e)
        {
            Check(sender);
        }
        private static void PastingHandler(object sender, DataObjectPastingEventArgs e)
        {
            string text = e.DataObject.GetData(typeof(string)) as string;
            bool   flag = CheckInputNum(sender, text, (sender as NumberBox).IsDouble, (sender as NumberBox).IsPositive);
            if (flag)
            {
                // A rejected paste is cancelled as a whole; nothing of it is inserted.
                e.CancelCommand();
            }
            e.Handled = flag;
        }
        private static void Check(object sender)
        {
            bool flag;
            NumberBox nb = (NumberBox)sender;
            // IsDouble takes precedence over IsPositive, the same order CheckInputNum uses.
            if ((sender as NumberBox).IsDouble)
            {
                double tmp;
                flag = double.TryParse(nb.Text, out tmp);
            }
            else if ((sender as NumberBox).IsPositive)
            {
                uint tmp;
                flag = uint.TryParse(nb.Text, out tmp);
            }
            else
            {
                int tmp;
                flag = int.TryParse(nb.Text, out tmp);
            }
            if (!flag)
            {
                // Unparsable text, an empty box included, becomes "0" before CheckFunction runs,
                // so the callback never sees it.
                nb.Text = "0";
            }
            if ((sender as NumberBox).CheckFunction != null)
            {
                flag = (sender as NumberBox).CheckFunction(nb);
            }
        }
        /// <summary>
        /// Returns true when the edit should be rejected.
        /// </summary>
        public static bool CheckInputNum(object sender, string eText, bool doubleFlg = false, bool positiveFlg = false)
        {
            NumberBox numberBox = (NumberBox)sender;
            if (numberBox == null)
            {
                return true;
            }

            int len = numberBox.Text.Length;
            int start = numberBox.SelectionStart;
            int slen = numberBox.SelectionLength;
            // Builds the resulting text: before the selection + new text + after it. E.g. Text
            // "12", caret at 1, no selection, typing "5" gives "152"; typing over a selection
            // replaces it.
            string w1 = numberBox.Text.Substring(0, start);
            string w2 = numberBox.Text.Substring(start + slen, len - (start + slen));
            string cc = w1 + eText + w2;

            // A minus is refused on a positive-only box and a dot on an integer box, wherever
            // typed.
            if (eText == "-" && positiveFlg)
            {
                return true;
            }

            if (eText == "." && doubleFlg == false)
            {
                return true;
            }

            // A lone "-" or "." is allowed as the start of a number even though it does not parse
            // yet.
            if (cc == "-" || cc == ".")
            {
                return false;
            }

            bool flag;
            if (doubleFlg)
            {
                double tmp;
                flag = double.TryParse(cc, out tmp);
                if (flag == true)
                {
                    // Values beyond ±4,294,967,295 are refused even as doubles.
                    if (tmp > 4.294967295e9 || tmp < -4.294967295e9)
                    {
                        return true;
                    }
                }

                // When parsing failed tmp is 0, so this rejects only a parsed negative; a failed
                // parse is rejected by the return below.
                if (positiveFlg == true && tmp < 0)
                {
                    return true;
                }
            }
            else if (positiveFlg)
            {
                uint tmp;
                flag = uint.TryParse(cc, out tmp);
            }
            else
            {
                int tmp;
                flag = int.TryParse(cc, out tmp);
            }

      // Rejects when the candidate does not parse as the chosen type; e.g. "-5" parses as int but
      // not as uint.
      return !flag;
    }
  }
}
