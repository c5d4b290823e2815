/*
 * combobox等デバイスの表示 =====================================
 * 
 * CbEntry 入力に使われる構造体
 * CbCollection
 */
using System;
using System.Collections.Generic;

namespace BELNONIA
{
  /// <summary>
  /// Pairs a display name with the integer value it stands for, one entry per choice in a
  /// CbCollection.
  /// </summary>
  public class CbEntry
  {
    public CbEntry(string n, int v)
    {
      Name = n;
      Val = v;
    }
    public string Name { get; set; }
    public int Val { get; set; }
  }

  /*
   *  コンボボックスやラジオボタン、チェックボックスはCbCollecitonクラスを使用する 
   */

  /// <summary>
  /// Register access parameter
  /// </summary>
  public class RegBits
  {
    public RegBits() { }
    public enum RegType
    {
      nml,
      gain,
      sync,
    }

    /// <summary>
    /// addr_, access_size_, bit_pos_ and bit_width_ together locate a bit field inside a register.
    /// </summary>
    public uint addr_ { get; set; }
    public uint sync_addr_ { get; set; }    //読み込み用のシンクロレジスタアドレス


    public uint access_size_ { get; set; }
    public Int32 bit_pos_ { get; set; }
    public Int32 bit_width_ { get; set; }


    public RegType type_ { get; set; }
    /// <summary>
    /// Sets all six fields at once; CbCollection and RegVal forward their SetReg calls here.
    /// </summary>
    public void SetReg(uint addr, uint access_size, Int32 bit_pos, Int32 bit_width, RegType type, uint sync_addr)
    {
      addr_ = addr;
      access_size_ = access_size;
      bit_pos_ = bit_pos;
      bit_width_ = bit_width;
      type_ = type;
      sync_addr_ = sync_addr;
    }
  }

  /*
   * コンボボックスで使われる。ラジオボタン、チェックボックスでも使用できる。
   * エントリが2つだけの場合は入力としてビット値を許す
   */
  public class CbCollection : System.Collections.IEnumerable
  {
    public CbCollection() { }
    public List<CbEntry> collection_ = new List<CbEntry>();
    public int sel_ { get; set; }
    public RegBits regbits_ = new RegBits();

    /// <summary>
    /// Implementing IEnumerable together with Add lets a CbCollection be filled with
    /// collection-initializer syntax; entries keep insertion order.
    /// </summary>
    public void Add(CbEntry entry)
    {
      collection_.Add(entry);
    }
    public System.Collections.IEnumerator GetEnumerator()
    {
      return collection_.GetEnumerator();
    }

    /// <summary>
    /// The defaults describe a single bit of a normal register with no sync address.
    /// </summary>
    public void SetReg(uint addr, uint access_size, Int32 bit_pos, Int32 bit_width = 1, RegBits.RegType type = RegBits.RegType.nml, uint sync_addr = 0)
    {
      regbits_.SetReg(addr, access_size, bit_pos, bit_width, type, sync_addr);
    }
    //リストを名前だけ文字列で取得
    public string[] names()
    {
      // Names come back in insertion order, so an index into this array is also an index into
      // collection_.
      List<string> name_list = new List<string>();
      foreach (var entry in collection_)
      {
        name_list.Add(entry.Name);
      }
      return name_list.ToArray();
    }
  }

  /*
   * NumberBoxウィジェットからの入力に対して連動して値をセットする。
   */
  public class RegVal<T> where T : System.IComparable
  {
    public RegVal(T val, T min, T max)
    {
      val_ = val;
      min_ = min;
      max_ = max;
    }

    public T val_ { get; set; }
    public T min_ { get; set; }
    public T max_ { get; set; }

    public RegBits regbits_ = new RegBits();

    /// <summary>
    /// Same defaults as CbCollection.SetReg.
    /// </summary>
    public void SetReg(uint addr, uint access_size, Int32 bit_pos, Int32 bit_width = 1, RegBits.RegType type = RegBits.RegType.nml, uint sync_addr = 0)
    {
      regbits_.SetReg(addr, access_size, bit_pos, bit_width, type, sync_addr);
    }
    public bool IsValid()
    {
      // Both bounds are exclusive: with min 0 and max 10, a val of 5 is valid, but a val of 0 or
      // 10 is not.
      if (min_.CompareTo(val_) < 0 && val_.CompareTo(max_) < 0)
      {
        return true;
      }
      else
      {
        return false;
      }
    }
  }
}
