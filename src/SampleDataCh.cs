using System;
using System.IO;
using System.Security.Cryptography;
using System.Windows;

namespace BELNONIA
{
  /// <summary>
  /// DSAD,DSAD,ALL
  /// </summary>
  [Serializable]
  public class SampleDataCh
  {
    public enum SampleType
    {
      SIGNED24=0x0,
      UNSIGNED24=0x1
    }

    public Action updateAction = null;
    /// <summary>Data Array's Expression</summary>

    public uint[] sample = null;
    /// <summary>Sampling Rate [data/s]</summary>
    public double[] Sps = new double[6];
    /// <summary>Sample Data's Type </summary>
    public SampleType[] sampleType = new SampleType[6];
    /// <summary>Sample's MAX Index </summary>
    public int[] sampleCount = new int[6];
    /// <summary>
    /// Separate from sampleCount; Clear resets both.
    /// </summary>
    public int[] writeSampleCount = new int[6];

    /// <summary>Location of data in Array</summary>
    public uint[] ch_offset = new uint[6];
    /// <summary>Size of data in Array</summary>
    public uint[] ch_size = new uint[6];


    /// <summary>Total Time[s] ALL CH</summary>
    public double Total_Time = 0;
    /// <summary>Time[s] 各CHごとの総算出時間</summary>
    public double[] Sum_Time = new double[6];
    /// <summary>ALL CH SPS[data/s]</summary>
    public double ALLSPS = 0;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="sample_wf"></param>
    public SampleDataCh(uint[] sample_wf)
    {
      sample = sample_wf;
      InitType();
      InitOffset();
    }

    public void InitType()  // typeの全初期化
    {
      for (uint i = 0; i < 6; ++i)
      {
        sampleType[i] = SampleType.SIGNED24;
      }
    }
    public void InitOffset()    // Offsetの全初期化
    {
      for (uint i = 0; i < 6; ++i)
      {
        ch_size[i] = 0;
        ch_offset[i] = 0;
      }
    }

    /// <summary>
    /// 時間インデックス算出
    /// </summary>
    /// <param name="msec"></param>
    /// <param name="ch"></param>
    /// <returns></returns>
    public int Msec2index(double msec, uint ch)
    {
      int index = 0;
      if (msec != 0)
      {
        index = (int)(ALLSPS * (msec - Sum_Time[(int)ch]) / 1000);
      }

      return index;
    }
    /// <summary>
    /// インデックスから時間算出
    /// </summary>
    /// <param name="index"></param>
    /// <param name="ch"></param>
    /// <returns></returns>
    public double Index2msec(int index, uint ch)
    {
      double msec = index * 1000 / ALLSPS + Sum_Time[(int)ch];

      return msec;
    }

    /// <summary>
    /// サンプルデータをAD値へ変換
    /// </summary>
    /// <param name="sample"></param>
    /// <param name="ch"></param>
    /// <returns></returns>
    public int Sample2AD(uint sample, uint ch)
    {
      if (sampleType[(int)ch] != SampleType.SIGNED24)
      {
        return (int)(sample & 0xFFFFFF);
      }

      // The shift left then arithmetic shift right sign-extends bit 23, e.g. 0xFFFFFF becomes -1.
      return (int)(sample << 8) >> 8;
    }
    public int GetSample(int index, uint ch)
    {
      return Sample2AD(sample[index + ch_offset[ch]], ch);
    }

    #region "ファイル処理"
    /// <summary>
    /// Fileへの書き込み
    /// </summary>
    /// <param name="stream"></param>
    /// <param name="ch"></param>
    public void Save(Stream stream, uint ch)
    {
      stream.Write(BitConverter.GetBytes(Sps[ch]), 0, 8);
      stream.Write(BitConverter.GetBytes((int)sampleType[ch]), 0, 4);
      stream.Write(BitConverter.GetBytes(sampleCount[ch]), 0, 4);
      for (int i = 0; i < sampleCount[ch]; ++i)
      {
        stream.Write(BitConverter.GetBytes(sample[i + ch_offset[ch]]), 0, 4);
      }
    }
    /// <summary>
    /// Fileからの読み込み
    /// </summary>
    /// <param name="stream"></param>
    /// <param name="ch"></param>
    public void Load(Stream stream, uint ch)
    {
      byte[] b = new byte[10];

      stream.Read(b, 0, 8);
      Sps[ch] = BitConverter.ToDouble(b, 0);
      stream.Read(b, 0, 4);
      sampleType[ch] = (SampleType)BitConverter.ToInt32(b, 0);
      stream.Read(b, 0, 4);
      int count = BitConverter.ToInt32(b, 0);
      // Rejects a count that would read past the shared array from this channel's offset; uint
      // plus int adds as long, so the sum cannot overflow.
      if (count < 0 || ch_offset[ch] + count > sample.Length)
      {
        throw new Exception("sample count error");
      }
      sampleCount[ch] = count;
      for (int i = 0; i < sampleCount[ch]; ++i)
      {
        // A file that ends early has no more samples to give.
        if (stream.Read(b, 0, 4) != 4)
        {
          throw new Exception("sample data error");
        }
        sample[i + ch_offset[ch]] = BitConverter.ToUInt32(b, 0);
      }
    }

    /// <summary>
    /// Dsad_mr bits 8 to 13 mark reference channels; those get a rate but are kept out of
    /// Total_Time. Total_Time is reset at ch 0 and summed over ch 0 to 5, so callers must go in
    /// that order.
    /// </summary>
    public void UpdateSps(double fMod, int ratio, int averageNum, uint ch, uint Dsad_mr)
    {
      uint refSettingCH = (Dsad_mr & 0x00003F00) >> 8; // Referenceを起動chフラグ
      uint refFlag = (refSettingCH >> (int)ch) & 0x01;    // Reference設定ならtrue

      int channelCount = 0;

      if (ch == 0)
      {
        Total_Time = 0;
      }

      for (int i = 0; i < 6; ++i)
      {
        if((refSettingCH & (1 << i)) == 0)
        {
          ++channelCount;
        }
      }
      
      double dwTemp;

      // Example: ratio 256 at fMod 4e6 Hz gives 64 µs per conversion.
      double refCH = ratio / fMod;  // Modulator1周期[sec]×OSR

      // channelCount counts channels whose bit is clear in the reference mask, not the channels
      // actually enabled.
      if (channelCount == 1)
      {
        dwTemp = refCH * averageNum;
        Sps[ch] = (1 / dwTemp);

        if (refFlag == 0)
        {
          Total_Time = dwTemp;
        }
      }
      else
      {
        // Multi-channel example: 128/4e6 + 4*64e-6 + 64e-6*(2-1) = 352 µs, about 2841 sps.
        dwTemp = 128 / fMod     // Filterの出力周期
                + (4 * refCH)    // ch切替りの補正時間
                + (refCH * (averageNum-1));     // 各種Regに設定されたAverage回数
        Sps[ch] = (1 / dwTemp);

        if (refFlag == 0)
        {
          Total_Time += dwTemp; // Total SamplingTime [s]
        }
      }
    }

    #endregion
    /// <summary>
    /// App record differs from Save: a float rate replaces the double Sps and type is not stored.
    /// </summary>
    public void AppSave(Stream stream, uint ch, float sps)
    {
      stream.Write(BitConverter.GetBytes(sps), 0, 4);

      stream.Write(BitConverter.GetBytes(sampleCount[ch]), 0, 4);
      for (int i = 0; i < sampleCount[ch]; ++i)
      {
        stream.Write(BitConverter.GetBytes(sample[i + ch_offset[ch]]), 0, 4);
      }
    }
    public void AppLoad(Stream stream, uint ch, uint fver, ref float floatSps)
    {
      byte[] b = new byte[10];
      // Files before version 2 carry no rate; NaN marks it as unknown.
      if (fver >= 2)
      {
        stream.Read(b, 0, 4);
        floatSps = BitConverter.ToSingle(b, 0);
      }
      else
      {
        floatSps = float.NaN;
      }

      stream.Read(b, 0, 4);
      int count = BitConverter.ToInt32(b, 0);
      if (count < 0 || ch_offset[ch] + count > sample.Length)
      {
        throw new Exception("sample count error");
      }
      sampleCount[ch] = count;
      for (int i = 0; i < sampleCount[ch]; ++i)
      {
        // A file that ends early has no more samples to give.
        if (stream.Read(b, 0, 4) != 4)
        {
          throw new Exception("sample data error");
        }
        sample[i + ch_offset[ch]] = BitConverter.ToUInt32(b, 0);
      }
    }
  }
}
