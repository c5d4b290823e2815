/*
 * Maps between combo-box selections and bit fields of 8-, 16- and 32-bit register values. A
 * CbCollection carries a field description (regbits_) and a list of choices. Cb2Reg writes the
 * selected choice into the register's current value through BitOps, and Reg2Cb reads the field
 * back and selects the matching choice through CbOps.Val2Cb. Each subclass stores the value at its
 * own width and truncates it on store.
 */
using System;
using System.Windows.Media.Media3D;

namespace BELNONIA
{
	public class CbOps
	{
		/// <summary>
		/// Selects the first entry whose Val equals v; if no entry matches, sel_ keeps its previous
		/// index.
		/// </summary>
		public static void Val2Cb(int v,CbCollection cb)
		{
			for (int i = 0; i < cb.collection_.Count; i++)
			{
				if (cb.collection_[i].Val == v)
				{
					cb.sel_ = i;
					return;
				}
			}
		}
	}

	public abstract class RegBase
	{
		public uint Addr { get; set; }
		public int BitWidth { get; set; }

		protected RegBase(int b)
		{
			BitWidth = b;
		}

		public abstract uint GetVal();
		public abstract void SetVal(uint val);

		public uint Cb2Reg(CbCollection cb)
		{
			// Non-sync fields bind the register to their address: a register still at address 0
			// takes on that address, and a register already bound to a different address trips the
			// assertion.
			if (RegBits.RegType.sync != cb.regbits_.type_ )
			{
				System.Diagnostics.Trace.Assert(((Addr == 0) || (Addr == cb.regbits_.addr_)));
				Addr = cb.regbits_.addr_;
			}

			return BitOps.ReplaceBits(GetVal(),
				cb.regbits_.bit_pos_,
				cb.regbits_.bit_width_,
				cb.collection_[cb.sel_].Val);
		}

		public void Reg2Cb(CbCollection cb)
		{
			CbOps.Val2Cb(BitOps.GetBits(GetVal(), cb.regbits_.bit_pos_, cb.regbits_.bit_width_),cb);
		}

	}

	public class Reg8 : RegBase
	{
		public Reg8() :
			base(8)
		{ ; }

		public byte Val { get; set; }

		public void SetReg(CbCollection cb)
		{
			// The cast keeps only the low 8 bits, so 0x1FF becomes 0xFF.
			Val = (byte)Cb2Reg(cb);
		}

		public void SetCb(CbCollection cb)
		{
			Reg2Cb(cb);
		}

		public override uint GetVal()
		{
			return Val;
		}

		public override void SetVal(uint val)
		{
			Val = (byte)val;
		}

	}

	public class Reg16 : RegBase
	{
		public Reg16() :
			base(16)
		{ ; }

		public ushort Val { get; set; }

		public void SetReg(CbCollection cb)
		{
			Val = (UInt16)Cb2Reg(cb);
		}
		public void SetCb(CbCollection cb)
		{
			Reg2Cb(cb);
		}

		public override uint GetVal()
		{
			return Val;
		}

		public override void SetVal(uint val)
		{
			Val = (UInt16)val;
		}
	}

	public class Reg32 : RegBase
	{
		public Reg32() :
			base(32)
		{ ; }

		public uint Val { get; set; }

		public override uint GetVal()
		{
			return Val;
		}

		public override void SetVal(uint val)
		{
			Val = val;
		}

		public void SetReg(CbCollection cb)
		{
			Val = Cb2Reg(cb);
		}

		public uint SetReg(RegVal<uint> v)
		{
			return Val = v.val_;
		}

		public uint SetReg(RegVal<int> v)
		{
			return Val = (uint)v.val_;
		}

		/// <summary>
		/// Copies in the opposite direction from SetReg: the register value is written into v.
		/// </summary>
		public uint SetVal(RegVal<uint> v)
		{
			return v.val_ = Val;
		}

		public int SetVal(RegVal<int> v)
		{
			return v.val_ = (int)Val;
		}
		public void SetCb(CbCollection cb)
		{
			Reg2Cb(cb);
		}
	}
}
