/*
 * Reads and writes values in a Windows INI file through the kernel32 profile-string functions,
 * with FilePath naming the file for every call. Each typed Get overload goes through GetString and
 * only overwrites its target when the text parses, so the caller's preset value acts as the
 * default. The register overloads parse hex and report failures to Trace instead of throwing. Each
 * typed Set overload formats its value as text and goes through SetString.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Controls;

namespace BELNONIA
{
  class Inifile
  {
    // 全角を 2 バイトとして数えることにする
    [DllImport("KERNEL32.DLL", SetLastError = true)]
    public static extern UInt32 GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, System.Text.StringBuilder lpReturnedString, UInt32 nSize, string lpFileName);

    /*
     kernel32.dll(Win32 API) WritePrivateProfileString()
     文字列　[セクション名] の後にある
     文字列　＝ の左
     文字列　KEY項目名 
     文字列　＝　の右　の文字列に書き込む
     */
    [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    private static extern int WritePrivateProfileString(
        string lpApplicationName,
        string lpKeyName,
        string lpstring,
        string lpFileName);

    // ファイルパスを使用してInifileクラスの新しいインスタンスを生成
    public Inifile(string fname)
    {
      FilePath = fname;
    }

    public string FilePath { get; set; }

    //// 指定したセクションとキーに割り当てられた文字列を取得し、引数で与えられたboolに格納
    public void Get(string section, string key, ref bool f)
    {
      // Matching ignores case, so the "True"/"False" written by Set(bool) reads back; any other
      // text, including the empty string of a missing key, leaves f unchanged.
      string val = GetString(section, key).ToLower();
      if (val == "true")
      {
        f = true;
      }
      else if (val == "false")
      {
        f = false;
      }
    }

    // 指定したセクションとキーに割り当てられた文字列を取得し、引数で与えられたdoubleに格納
    public void Get(string section, string key, ref double d)
    {
      double v;
      // A null provider means the current culture, the same culture d.ToString() uses in Set, so
      // the decimal separator written and the one expected on read agree only under the same
      // culture.
      if (double.TryParse(GetString(section, key), System.Globalization.NumberStyles.Float, null, out v)) d = v;
    }
    public void Get(string section, string key, ref float d)
    {
      float v;
      if (float.TryParse(GetString(section, key), System.Globalization.NumberStyles.Float, null, out v)) d = v;
    }
    public void Get(string section, string key, Reg8 r)
    {
      try
      {
        // Passing true makes GetString throw when the file is not found; that exception and any
        // hex parse failure such as "G1" are caught below, so r.Val keeps its old value, while
        // "1F" becomes 31.
        r.Val = Convert.ToByte(GetString(section, key, true), 16);
      }
      catch (Exception ex)
      {
        System.Diagnostics.Trace.Write(ex.Message);
      }
      return;
    }
    public void Get(string section, string key, Reg16 r)
    {

      try
      {
        r.Val = Convert.ToUInt16(GetString(section, key, true), 16);
      }
      catch (Exception ex)
      {
        System.Diagnostics.Trace.Write(ex.Message);
      }
      return;
    }
    public void Get(string section, string key, Reg32 r)
    {
      try
      {
        r.Val = Convert.ToUInt32(GetString(section, key, true), 16);
      }
      catch (Exception ex)
      {
        System.Diagnostics.Trace.Write(ex.Message);
      }
      return;
    }

    // 指定したセクションとキーに割り当てられた文字列を取得し、引数で与えられたintに格納
    public void Get(string section, string key, ref int v)
    {
      int d;
      // Default integer parsing is used, so hex text or a value outside the int range leaves v
      // unchanged.
      if (int.TryParse(GetString(section, key), out d)) v = d;
    }
    // 指定したセクションとキーに割り当てられた文字列を取得し、引数で与えられたuintに格納
    public void Get(string section, string key, ref uint v)
    {
      uint d;
      if (uint.TryParse(GetString(section, key), out d)) v = d;
    }

    // 指定したセクションとキーに割り当てられた文字列を取得し、引数で与えられたstringに格納
    public void Get(string section, string key, out string s)
    {
      s = System.Text.RegularExpressions.Regex.Replace(
        GetString(section, key),
        "^\"(.*)\"$",
        "$&"
      );
    }

    // 指定したセクションとキーに割り当てられた文字列を取得
    public string GetString(string section, string key, bool exception = false)
    {
      // The API truncates values longer than this buffer, and a missing key yields the empty
      // default passed below.
      System.Text.StringBuilder sb = new System.Text.StringBuilder(1024);
      UInt32 ret;
      ret = GetPrivateProfileString(section, key, "", sb, Convert.ToUInt32(sb.Capacity), FilePath);
      if (ret == 0)
      {
        int err = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
        // Error 2 is the Win32 file-not-found code; every other failure, and every call with
        // exception false, returns the possibly empty buffer without complaint.
        if(exception==true)
        {
          if (err == 2)
          {
            System.Exception up_ex = new System.Exception("FileNotFound or Invalid Value");
            throw up_ex;
          }
        }
      }
      return sb.ToString();
    }

    public void SetString(string section, string key, string val)
    {
      /*
       kernel32.dll(Win32 API) WritePrivateProfileString()
       文字列　[セクション名] の後にある
       文字列　＝ の左
       文字列　KEY項目名 
       文字列　＝　の右　の文字列に書き込む
       */
      if (WritePrivateProfileString(section, key, val, FilePath) == 0)
      {
        int err = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
      }
    }
    public void Set(string section, string key, bool f)
    {
      // Written capitalised; Get(bool) lowercases the text before comparing.
      SetString(section, key, f == true ? "True":"False");
    }
    public void Set(string section, string key, int v)
    {
      SetString(section, key, v.ToString());
    }
    public void Set(string section, string key, double d)
    {
      SetString(section, key, d.ToString());
    }
    public void Set(string section, string key, float d)
    {
      SetString(section, key, d.ToString());
    }

    /// <summary>
    /// With quote true the value is wrapped in double quotes, which GetPrivateProfileString
    /// discards on read, so leading or trailing spaces survive the round trip.
    /// </summary>
    public void Set(string section, string key, string s, bool quote = true)
    {
      if(quote==true)
      {
        SetString(section, key, "\"" + s + "\"");

      }
      else
      {
        SetString(section, key, s);
      }
    }
  }
}
