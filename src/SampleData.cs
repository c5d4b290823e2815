/*
 * Keeps waveform samples for two SampleDataCh groups of six sub-channels, addressed by flat index
 * 0–11 where index / 6 picks the group, all in one static array. UpdateSPS derives each
 * sub-channel's rate and each group's ALLSPS from the register objects given to the constructor;
 * UpdateOffset then divides the array among enabled sub-channels by rate, and UpdateType reads
 * each sample type. Save and Load write and read a binary file of a GUID, a version, two
 * fixed-width times and one chunk per sub-channel with data, Load packing slices end to end.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Linq;
using System.Windows;

namespace BELNONIA
{
  public class SampleData
  {
    private const int MAXSPSS = 1600 * 10;   // Queue size for 10ch 
    private const int MAXSEC = 3600;                // Max MAXSEC sec
    private static readonly Guid UUIDV4 = new Guid("4b831277-b298-464b-965c-62ef44463390");
    private static readonly uint FileVersion = 2;       // File Format Version

    private static readonly string FmtRFC3339 = "yyyy-MM-dd'T'HH:mm:ss'Z'"; // RFC 3339
    private static readonly int UtcLen = 24;

    /// <summary>
    /// 16,000 × 3,600 = 57,600,000 entries, static and shared by both Channel entries, whose slices
    /// are kept apart only by ch_offset and ch_size.
    /// </summary>
    public static uint[] sample_waveform = new uint[MAXSPSS * MAXSEC];
    public static bool FilePrint = false;

    #region "Param定義"
    public DateTime StartUtc { get; set; }     // measure start
    public DateTime StopUtc { get; set; }     // measure stop

    /// <summary>
    /// Source of the modulator frequencies and the DSAD enable selections.
    /// </summary>
    private RegParam regParam;
    /// <summary>
    /// Source of per-sub-channel mode, oversampling and enable settings and the afe_opcr value.
    /// </summary>
    private Rx23reg rx23Reg;

    public uint[] chList = new uint[2 * 6];
    public uint channels = 0;                 // batched actual measured no.
    public SampleDataCh[] Channel = new SampleDataCh[] { new SampleDataCh(sample_waveform), new SampleDataCh(sample_waveform) };
    #endregion

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="regParam"></param>
    /// <param name="rx23Reg"></param>
    public SampleData(RegParam regParam, Rx23reg rx23Reg)
    {
      this.regParam = regParam;
      this.rx23Reg = rx23Reg;
    }

    /// <summary>
    /// 時間初期化
    /// </summary>
    public void InitDate()
    {
      StartUtc = DateTime.MinValue;     // time unknown
      StopUtc = DateTime.MinValue;
    }

    /// <summary>
    /// 収録データをファイルに保存する
    /// </summary>
    /// <param name="fname"></param>
    public void Save(string fname)
    {
      uint chNo, ch, i;
      // FileMode.Create replaces an existing file; the finally block closes the stream even when a
      // write throws.
      Stream stream = new FileStream(fname, FileMode.Create, FileAccess.Write, FileShare.None);
      try
      {
        stream.Write(UUIDV4.ToByteArray(), 0, 16);
        stream.Write(BitConverter.GetBytes(FileVersion), 0, 4);
        stream.Write(Encoding.ASCII.GetBytes(StartUtc.ToString(FmtRFC3339).PadRight(UtcLen)), 0, UtcLen);
        stream.Write(Encoding.ASCII.GetBytes(StopUtc.ToString(FmtRFC3339).PadRight(UtcLen)), 0, UtcLen);

        // Update Channel List
        channels = 0;
        // Lists flat indices with nonzero sampleCount in ascending order; e.g. data in
        // sub-channels 0 and 8 gives chList {0, 8}.
        for (i = 0; i < 2 * 6; ++i)
        {
          ch = i / 6;
          chNo = i % 6;
          if (Channel[ch].sampleCount[chNo] != 0)
          {
            chList[channels] = i;     // store actual index
            ++channels;
          }
        }

        // write number of data chunks (actual measured progression)
        stream.Write(BitConverter.GetBytes(channels), 0, 4);
        for (i = 0; i < channels; ++i)
        {
          chNo = chList[i];
          ch = chNo / 6;
          chNo = chNo % 6;
          // Version 2 stores the group in the upper 16 bits and the sub-channel in the lower 16;
          // e.g. Channel[1] sub-channel 3 is written as 0x00010003.
          uint index = (ch << 16) + chNo;
          stream.Write(BitConverter.GetBytes(index), 0, 4);
          // Writes the rate as a double, the type, the count and this slice's samples.
          Channel[ch].Save(stream, chNo);
        }
      }
      finally
      {
        stream.Close();
      }
    }

    /// <summary>
    /// ファイルから波形データのロード
    /// </summary>
    /// <param name="fname"></param>
    public void Load(string fname)
    {
      uint i, ch, chNo, fver;
      byte[] b = new byte[32];
      Stream stream = new FileStream(fname, FileMode.Open, FileAccess.Read, FileShare.Read);

      try
      {
        // Clear runs before the header checks, so a rejected file still leaves counts zeroed,
        // times at MinValue and FilePrint false.
        Clear();                          // Clear current sample

        stream.Read(b, 0, 16);

        if (new Guid(b.Take<byte>(16).ToArray()) != UUIDV4)
        {
          throw new Exception("uuid not match");
        }

        stream.Read(b, 0, 4);
        // Version 1 files use a different chunk header.
        fver = BitConverter.ToUInt32(b, 0);
        // Versions up to FileVersion are read; newer ones are rejected.
        if (fver > FileVersion)
        {
          throw new Exception("FileVersion not match");
        }

        stream.Read(b, 0, UtcLen);
        // The trailing Z with AdjustToUniversal returns the stored clock time as a UTC value.
        StartUtc = DateTime.Parse(Encoding.ASCII.GetString(b), null, DateTimeStyles.AdjustToUniversal);
        stream.Read(b, 0, UtcLen);
        StopUtc = DateTime.Parse(Encoding.ASCII.GetString(b), null, DateTimeStyles.AdjustToUniversal);

        stream.Read(b, 0, 4);         // Number of data chunk
        channels = BitConverter.ToUInt32(b, 0);

        if (channels > 2 * 6)
        {
          throw new Exception("channel number error");
        }

        // Offsets restart at zero because loaded slices are packed end to end below, not placed by
        // rate.
        Channel[0].InitOffset();
        Channel[1].InitOffset();
        for (i = 0; i < channels; ++i)
        {
          uint index;
          // A version 1 chunk carries one number, mapped to sub-channel 0 of a group; e.g. 6
          // becomes group 1, index 6. Results of 12 or more are rejected below.
          if (fver == 0x01)
          {
            stream.Read(b, 0, 4);         // Load dummy data's CH index
            ch = BitConverter.ToUInt32(b, 0);
            if (ch > 5)
            {
              ch -= 5;
            }
            chNo = 0;
            index = ch * 6 + chNo;
          }
          else
          {
            stream.Read(b, 0, 4);         // Load data's CH index
            uint tmp = BitConverter.ToUInt32(b, 0);
            ch = tmp >> 16;
            chNo = tmp & 0xFFFF;
            index = ch * 6 + chNo;
          }

          // Runs before Channel[ch] is used, so a group beyond 1 (index 12 or more) throws instead
          // of indexing past Channel.
          if (index >= 2 * 6)
          {
            throw new Exception("channel No error");
          }
          chList[i] = index;
          // Reads samples into this slice starting at its ch_offset, set by earlier chunks.
          Channel[ch].Load(stream, chNo);
          Channel[ch].ch_size[chNo] = (uint)Channel[ch].sampleCount[chNo];

          // Update Offset
          {
            uint c;
            uint p;
            // Moves every later flat index to just past this slice; e.g. index 6 at offset 500
            // with 200 samples sets indices 7–11 to offset 700.
            for (uint j = (index + 1); j < (2 * 6); ++j)
            {
              c = j / 6;
              p = j % 6;
              Channel[c].ch_offset[p] = Channel[ch].ch_offset[chNo] + (uint)Channel[ch].sampleCount[chNo];
            }
          }
        }
      }
      finally
      {
        stream.Close();
      }
    }

    /// <summary>
    /// Smaple Data 全初期化
    /// </summary>
    public void Clear()
    {
      // time
      InitDate();

      // data reset
      for (uint i = 0; i < 2; ++i)
      {
        for (uint j = 0; j < 6; ++j)
        {
          // Zeroes both counters for all 12 sub-channels; sample contents and offsets are kept.
          Channel[i].sampleCount[j] = Channel[i].writeSampleCount[j] = 0;
        }
      }
      FilePrint = false;
    }

    /// <summary>
    /// 各CHSPS情報の更新
    /// </summary>
    public void UpdateSPS()
    {
      // SPS更新

      for (uint ch = 0; ch < 6; ++ch)
      {
        // ch runs upward from 0 because UpdateSps resets Total_Time at sub-channel 0 and adds to
        // it after; the frequency is scaled by 1,000,000 before UpdateSps divides by it.
        Channel[0].UpdateSps(regParam.dsad0_fmod_ * 1000000, rx23Reg.GetOverSamplingRatioSub(rx23Reg.dsad0_mrCH_val[ch], rx23Reg.dsad0_osrCH_val[ch]),
          rx23Reg.GetAvgNumSub(rx23Reg.dsad0_mrCH_val[ch]), ch, rx23Reg.dsad0_mr_val);

        Channel[1].UpdateSps(regParam.dsad1_fmod_ * 1000000, rx23Reg.GetOverSamplingRatioSub(rx23Reg.dsad1_mrCH_val[ch], rx23Reg.dsad1_osrCH_val[ch]),
          rx23Reg.GetAvgNumSub(rx23Reg.dsad1_mrCH_val[ch]), ch, rx23Reg.dsad1_mr_val);
      }

      uint adsetting = rx23Reg.afe_opcr.GetVal();
      // Bit 0x10 clear zeroes Channel[0]'s total time and bit 0x20 clear does so for Channel[1],
      // giving that group ALLSPS 0.
      if ((adsetting & 0x00000010) == 0)
      {
        Channel[0].Total_Time = 0;
      }
      if ((adsetting & 0x00000020) == 0)
      {
        Channel[1].Total_Time = 0;
      }

      for (uint ch = 0; ch < 2; ++ch)
      {
        // Zero total time gives ALLSPS 0 instead of an infinite rate; e.g. Total_Time 0.002 s
        // gives 500.
        if (Channel[ch].Total_Time == 0)
        {
          Channel[ch].ALLSPS = 0;
        }
        else
        {
          Channel[ch].ALLSPS = 1 / Channel[ch].Total_Time;
        }
      }
    }

    public void UpdateOffset()
    {
      int ch, i;
      double total = 0;
      double sps = 0;

      // Sizes and offsets all restart at zero; only sub-channels enabled in rx23Reg add to the
      // total rate.
      for (ch = 0; ch < 2; ++ch)
      {
        for (i = 0; i < 6; ++i)
        {
          Channel[ch].ch_size[i] = 0;
          Channel[ch].ch_offset[i] = 0;


          if (!rx23Reg.IsEnableCh((6 * ch) + i))
          {
            continue;
          }

          total += Channel[ch].Sps[i];
        }
      }
      if (total != 0)
      {
        // Each enabled sub-channel gets array length × its share of the total rate; e.g. rates
        // 1000 and 3000 give 14,400 per unit, so sizes 14,400,000 and 43,200,000. With total 0
        // every size stays 0.
        sps = sample_waveform.Length / total;
        for (ch = 0; ch < 2; ++ch)
        {
          for (i = 0; i < 6; ++i)
          {

            if (!rx23Reg.IsEnableCh(6 * ch + i))
            {
              continue;
            }

            Channel[ch].ch_size[i] = (uint)(sps * Channel[ch].Sps[i]);
          }
        }
      }
      // Offsets are running sums in flat order, Channel[1] starting right after Channel[0]'s last
      // slice.
      ch = 0;
      Channel[ch].ch_offset[0] = 0;
      i = 1;
      for (; i < 6; ++i)
      {
        Channel[ch].ch_offset[i] = Channel[ch].ch_offset[i - 1] + Channel[ch].ch_size[i - 1];
      }
      ch = 1;
      Channel[ch].ch_offset[0] = Channel[0].ch_offset[5] + Channel[0].ch_size[5];
      i = 1;
      for (; i < 6; ++i)
      {
        Channel[ch].ch_offset[i] = Channel[ch].ch_offset[i - 1] + Channel[ch].ch_size[i - 1];
      }
    }

    /// <summary>
    /// Dsad Modeによる型を取得する。
    /// </summary>
    public void UpdateType()
    {
      int ch;
      int i;
      ch = 0;
      for (i = 0; i < 6; ++i)
      {
        // Bit 2 of the mode value picks the type: e.g. 0x05 gives (0x04 >> 2) = 1, UNSIGNED24, and
        // 0x01 gives 0, SIGNED24.
        Channel[ch].sampleType[i] = (SampleDataCh.SampleType)((rx23Reg.dsad0_mrCH_val[i] & 0x04) >> 2);
      }
      ch = 1;
      for (i = 0; i < 6; ++i)
      {
        Channel[ch].sampleType[i] = (SampleDataCh.SampleType)((rx23Reg.dsad1_mrCH_val[i] & 0x04) >> 2);
      }
    }
    /// <summary>
    /// Channel 0 reads the dsad0 selection; any other value reads dsad1.
    /// </summary>
    public bool IsEnableDSAD(int channel)
    {
      if (channel == 0)
      {
        return (regParam.afe_opcr_dsad0_en_.sel_ == 1);
      }

      return (regParam.afe_opcr_dsad1_en_.sel_ == 1);
    }
    /// <summary>
    /// Sums ALLSPS of the groups enabled in regParam, so UpdateSPS must have run for a current
    /// result.
    /// </summary>
    public double TotalSps()
    {
      return (IsEnableDSAD(0) ? Channel[0].ALLSPS : 0) + (IsEnableDSAD(1) ? Channel[1].ALLSPS : 0);
    }
  }
}
