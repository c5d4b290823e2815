/*
 * Dialog that lists serial ports found through WMI and edits the port and baud rate stored in the
 * shared AppParam. The constructor fills the combo box and preselects the saved port; OK writes
 * the selection back, and Cancel closes without changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Management;

using System.Text.RegularExpressions;

namespace BELNONIA
{
  /// <summary>
  /// connectsetting.xaml の相互作用ロジック
  /// </summary>
  public partial class ConnectSetting : System.Windows.Window
  {
    AppParam appParam;
    SerialCom serialCom;
    bool Caption2Port(string caption, ref string port)
    {
      // The greedy leading .* makes the last "(COMn)" in the caption win, so "USB Serial Port
      // (COM3)" yields "COM3"; with no match, port stays unchanged.
      string pattern = @".*\((COM\d+)\).*";

      Match m = Regex.Match(caption, pattern);
      if (m.Success)
      {
        port = m.Groups[1].Captures[0].Value.ToString();
        return true;
      }
      else
      {
        return false;
      }
    }
    public ConnectSetting()
    {            
      InitializeComponent();
      appParam = ((App)Application.Current).appParam;
      serialCom = ((App)Application.Current).serialCom;

      ManagementClass mc = new ManagementClass("Win32_PnPEntity");

      // PnPEntityからデバイス情報を取得する
      ManagementObjectCollection instances = mc.GetInstances();
      foreach (ManagementBaseObject mo in instances)
      {
        using (mo)
        {
          string caption = mo.GetPropertyValue("Caption")?.ToString();
          string port = "";
          // Devices without a COM port in their caption are skipped; the full caption is listed
          // and is reduced back to the port name when OK is clicked.
          if (caption != null && Caption2Port(caption, ref port))
          {
            CB_COMPORT.Items.Add(caption);
            if(port == appParam.Port)
            {
              CB_COMPORT.SelectedValue = caption;
            }
          }
        }
      }
      instances.Dispose();
      mc.Dispose();
      ED_BAUDRATE.Text = appParam.BaudRate.ToString();
    }

    private void OKbutton_Click(object sender, RoutedEventArgs e)
    {
      if (CB_COMPORT.SelectedValue != null)
      {
        // Port is a field of appParam, which is what allows passing it by ref; with no selection
        // the stored port is kept.
        Caption2Port(CB_COMPORT.SelectedValue.ToString(), ref appParam.Port);
      }
      appParam.BaudRate = ED_BAUDRATE.NumberInt;
      Close();
    }

    private void Cancelbutton_Click(object sender, RoutedEventArgs e)
    {
      Close();
    }
  }
}
