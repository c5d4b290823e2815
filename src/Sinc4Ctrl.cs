/*
 * Converts between an OSR0 register value and a ratio in steps of 16, and holds public numeric
 * fields that the methods shown here do not use.
 */
using System.Windows;

namespace BELNONIA
{
  public class Sinc4Ctrl
  {
    public double planeWidth;
    public double planeHeight;
    public int grid_no_x;
    public int grid_no_y;
    public double grid_w;
    public double grid_h;
    public double ratioX;
    public double ratioY;
    public double x_axis_norm_min;
    public double x_axis_norm_max;
    public double x_axis_phy_min;
    public double x_axis_phy_max;
    public double x_axis_min;
    public double x_axis_max;
    public double y_axis_min;
    public double y_axis_max;
    public double fMod;
    public bool LinearFlg; //linear, log切り替え
    public bool PhysicalFlg;
    public uint Ratio;

    public Sinc4Ctrl()
    {
    }    

    public uint ChgOSR02Ratio(uint osr0)
    {
      uint ratio;
      // Zero and one both map to 32, so ChgRatio2OSR0 never returns 0 for a ratio made here; 3
      // gives (3+1)*16 = 64.
      if(osr0==0)
      {
        ratio=32;
      }
      else
      {
        uint ar = osr0 + 1;
        ratio = ar * 16;
      }

      return ratio;
    }
    public uint ChgRatio2OSR0(uint ratio)
    {
      uint osr0;

      // This inverts the mapping for multiples of 16: 64 gives 3, 40 truncates to 1, and a ratio
      // below 16 wraps 0-1 to uint.MaxValue in an unchecked context.
      osr0 = (ratio/16)-1;

      return osr0;
    }
  }
}
