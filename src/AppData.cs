/*
 * Stores per-sub-channel samples and rates for two SampleDataCh groups of six sub-channels each,
 * addressed by a flat index 0–11 where index / 6 picks the group and index % 6 the sub-channel.
 * Both groups share one static array, and ch_offset and ch_size mark each slice within it.
 * UpdateOffset divides the array by rate, while Load packs loaded slices end to end and sets State
 * flags for them.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Linq;
using System.Windows;


namespace BELNONIA
{
  public class AppData
  {
    // Properties
    private const int MAXSPSS = 1600 * 10;   // Queue size for 10ch : Num * 10 
    private const int MAXSEC = 3600;                // Max MAXSEC sec
    private static readonly Guid UUIDV4 = new Guid("4d15a5fe-37dd-4dff-b8b2-9f0927ab3037");
    private static readonly uint FileVersion = 2;       // File Format Version
    /// <summary>
    /// The format yields 20 characters, which Save pads with spaces to UtcLen bytes; the value is
    /// formatted as held, not converted to UTC first.
    /// </summary>
    private static readonly string FmtRFC3339 = "yyyy-MM-dd'T'HH:mm:ss'Z'"; // RFC 3339
    private static readonly int UtcLen = 24;
    /// <summary>
    /// 16,000 × 3,600 = 57,600,000 entries; static, so every AppData instance and both Channel
    /// entries write into this one array.
    /// </summary>
    public static uint[] sample_application = new uint[MAXSPSS * MAXSEC];

    public DateTime StartUtc { get; set; }     // measure start
    public DateTime StopUtc { get; set; }     // measure stop

    /// <summary>
    /// Flat indices of sub-channels holding data, ascending; only the first `channels` entries are
    /// valid.
    /// </summary>
    public uint[] chList = new uint[2 * 6];
    /// <summary>
    /// Rate per flat index; NaN means unknown, and UpdateOffset then sizes that slice as if it ran
    /// at MAXSPSS.
    /// </summary>
    public float[] floatSps = new float[2 * 6];
    public uint channels = 0;                 // batched actual measured no.
    public SampleDataCh[] Channel = new SampleDataCh[] { new SampleDataCh(sample_application), new SampleDataCh(sample_application) };

    /// <summary>
    /// Constructor
    /// </summary>
    public AppData()
    {
    }
    public void InitDate()
    {
      StartUtc = DateTime.MinValue;     // time unknown
      StopUtc = DateTime.MinValue;
    }

    public void Save(string fname)
    {
      uint i;
      uint chNo;
      uint ch;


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
        // Rebuilds chList from nonzero sampleCount values; e.g. data only at flat indices 2 and 7
        // gives chList {2, 7} and channels 2.
        for (i = 0; i < (2 * 6); ++i)
        {
          ch = i / 6;
          chNo = i % 6;
          if (Channel[ch].sampleCount[chNo] != 0)
          {
            chList[channels] = i; // store actual index
            ++channels;
          }
        }

        // write number of data chunks (actual measured progression)
        stream.Write(BitConverter.GetBytes(channels), 0, 4);
        for (i = 0; i < channels; ++i)
        {
          chNo = chList[i];
          // Each chunk is the flat index, then AppSave's rate, count and samples from this slice.
          stream.Write(BitConverter.GetBytes(chNo), 0, 4);
          ch = chNo / 6;
          chNo = chNo % 6;
          Channel[ch].AppSave(stream, chNo, floatSps[chList[i]]);
        }
      }
      finally
      {
        stream.Close();
      }
    }

    public void Load(string fname)
    {
      uint i;
      uint ch;
      uint chNo;
      uint fver;
      byte[] b = new byte[32];
      Stream stream = new FileStream(fname, FileMode.Open, FileAccess.Read, FileShare.Read);

      try
      {
        // Clear runs before the checks, so even a rejected file leaves counts zeroed and times at
        // MinValue.
        Clear();                          // Clear current sample

        // uuid
        stream.Read(b, 0, 16);
        if (new Guid(b.Take<byte>(16).ToArray()) != UUIDV4)
        {
          throw new Exception("uuid not match");
        }

        // FileVersion
        stream.Read(b, 0, 4);
        fver = BitConverter.ToUInt32(b, 0);
        // Older versions are read; only newer ones are rejected.
        if (fver > FileVersion)
        {
          throw new Exception("FileVersion not match");
        }

        // Sample start time [UTC]
        stream.Read(b, 0, UtcLen);
        StartUtc = DateTime.Parse(Encoding.ASCII.GetString(b), null, DateTimeStyles.AdjustToUniversal);
        stream.Read(b, 0, UtcLen);
        StopUtc = DateTime.Parse(Encoding.ASCII.GetString(b), null, DateTimeStyles.AdjustToUniversal);

        stream.Read(b, 0, 4);         // Number of valid data
        channels = BitConverter.ToUInt32(b, 0);

        if (channels > (2 * 6))
        {
          throw new Exception("channel number error");
        }

        // Offsets restart at zero because loaded slices are packed end to end below, not placed by
        // rate.
        Channel[0].InitOffset();
        Channel[1].InitOffset();
        for (i = 0; i < (2 * 6); ++i)
        {
          floatSps[i] = float.NaN;
        }
        // AppSpsFlag ends true only if at least one chunk loads and every loaded chunk has a rate;
        // version 1 chunks carry none, so AppLoad gives NaN and clears it.
        State.AppSpsFlag = false;
        if (channels > 0)
        {
          State.AppSpsFlag = true;
        }
        Array.Clear(State.App_Ch_checked, 0, (2 * 6));
        for (i = 0; i < channels; ++i)
        {
          stream.Read(b, 0, 4);         // Load data's CH index
          chNo = BitConverter.ToUInt32(b, 0);
          if (chNo >= (2 * 6))
          {
            throw new Exception("channel No error");
          }
          State.App_Ch_checked[chNo] = true;
          chList[i] = chNo;
          ch = chNo / 6;
          chNo = chNo % 6;
          Channel[ch].AppLoad(stream, chNo, fver, ref floatSps[chList[i]]);
          if (float.IsNaN(floatSps[chList[i]]))
          {
            State.AppSpsFlag = false;
          }
          Channel[ch].ch_size[chNo] = (uint)Channel[ch].sampleCount[chNo];

          // Update Offset
          {
            uint c;
            uint p;
            // Moves every later flat index to just past this slice; e.g. index 2 at offset 0 with
            // 100 samples sets indices 3–11 to offset 100.
            for (uint j = (chList[i] + 1); j < (2 * 6); ++j)
            {
              c = j / 6;
              p = j % 6;
              Channel[c].ch_offset[p] = Channel[ch].ch_offset[chNo] + Channel[ch].ch_size[chNo];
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
    /// Resets times and both counters of all 12 sub-channels; sample contents stay.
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
          Channel[i].sampleCount[j] = Channel[i].writeSampleCount[j] = 0;
        }
      }
    }
    public void UpdateOffset()
    {
      uint ch, i, cnt;
      float total = 0;
      double sps = 0;

      // Sums the rates of sub-channels set in State.CanAPPCh, counting an unknown rate as MAXSPSS.
      for (cnt = 0; cnt < (2 * 6); ++cnt)
      {
        // App-CHでなければなにもしない
        if (!State.CanAPPCh[cnt])
        {
          continue;
        }

        if (float.IsNaN(floatSps[cnt]))
        {
          total += MAXSPSS;
        }
        else
        {
          total += floatSps[cnt];
        }
      }
      // With total 0 the previous sizes stay. Otherwise each App sub-channel gets array length ×
      // rate / total; e.g. rates 1000 and NaN give total 17,000 and sizes about 3,388,235 and
      // 54,211,764.
      if (total != 0)
      {
        for (cnt = 0; cnt < (2 * 6); ++cnt)
        {
          ch = cnt / 6;
          i = cnt % 6;
          sps = Channel[ch].sample.Length / total;
          if (State.CanAPPCh[cnt])   // App-CHの時だけしか計算しない
          {
            if (float.IsNaN(floatSps[cnt]))  // 表示用データがなければ内部SPS参照
            {
              Channel[ch].ch_size[i] = (uint)(sps * (MAXSPSS));
            }
            else
            {                              // 表示用データを参照
              Channel[ch].ch_size[i] = (uint)(sps * floatSps[cnt]);
            }
          }
          else
          {
            Channel[ch].ch_size[i] = 0;  // App-CHどうぞなければ初期化
          }
        }
      }
      // Offsets are running sums of sizes in flat order, Channel[1] starting after Channel[0]'s
      // last slice.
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
    /// Returns the smallest known rate, or NaN when all 12 are NaN.
    /// </summary>
    public float MinSps()
    {
      float minSps = float.NaN;
      for (uint i = 0; i < 2 * 6; ++i)
      {
        if (!float.IsNaN(floatSps[i]))
        {
          if (float.IsNaN(minSps) || (floatSps[i] < minSps))
          {
            minSps = floatSps[i];
          }
        }
      }
      return minSps;
    }
  }
}
