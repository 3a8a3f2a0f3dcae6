/*
 * Two fixed-size structs expose the bits of a Byte or Int16 as booleans through an indexer, with
 * bit 0 as the least significant bit; reads test a one-bit mask and writes set or clear only that
 * bit.
 */
using System;
using System.Runtime.InteropServices;

namespace PriveFen.Utils.ObjectModel
{
	[StructLayout(LayoutKind.Sequential, Size = 1, CharSet = CharSet.Ansi, Pack = 1)]
	internal struct BitIndexer8
	{
		public Byte Byte;

		public Boolean this[Byte index]
		{
			get
			{
				if (index < 0 || index > 7)
					throw new ArgumentOutOfRangeException("Index", "Value must be from 0 to 7");

				// Index 3 gives mask 0x08, so the bit reads true when Byte & 0x08 is nonzero.
				Byte bitMask = (Byte)(1 << index);
				return ((this.Byte & bitMask) != 0 ? 1 : 0) != 0;
			}
			set
			{
				if (index < 0 || index > 7)
					throw new ArgumentOutOfRangeException("Index", "Value must be from 0 to 7");

				Byte bitMask = (Byte)(1 << index);
				if (value)
					this.Byte |= bitMask;
				else
					this.Byte &= (Byte)~bitMask;
			}
		}
	}

	[StructLayout(LayoutKind.Sequential, Size = 2, CharSet = CharSet.Ansi, Pack = 1)]
	internal struct BitIndexer16
	{
		public Int16 Int16;

		public Boolean this[Byte index]
		{
			get
			{
				if (index < 0 || index > 15)
					throw new ArgumentOutOfRangeException("Index", "Value must be from 0 to 15");

				// Index 15 gives mask 0x8000, the sign bit of the Int16.
				Int16 bitMask = (Int16)(1 << index);
				return ((this.Int16 & bitMask) != 0 ? 1 : 0) != 0;
			}
			set
			{
				if (index < 0 || index > 15)
					throw new ArgumentOutOfRangeException("Index", "Value must be from 0 to 15");

				Int16 bitMask = (Int16)(1 << index);
				if (value)
					this.Int16 |= bitMask;
				else
					this.Int16 &= (Int16)~bitMask;
			}
		}
	}
}
