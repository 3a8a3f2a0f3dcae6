/*
 * Declares the Win32 surface the program talks to: delegates and structs laid out to match
 * user32's own, message and flag values, and P/Invoke entry points for low-level hooks, messages,
 * device contexts and layered-window drawing. InterlockedInt32 holds one word of flag bits that
 * several threads read and change without a lock.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;

namespace ShotOnDesktop
{
	public delegate int HookProc(int code, int wParam, IntPtr lParam);

	public delegate void TransparencyDelegate();

	/// <summary>
	/// Bits shared by the UI thread, the hooks and the fade timers; each change is atomic.
	/// </summary>
	public struct InterlockedInt32
	{
		/// <summary>
		/// Being a struct, a copy carries its own bits, so keep it in a field and call its members
		/// on that field, or the changes land on the copy.
		/// </summary>
		private int bits;

		public int BitsValue
		{
			get {
				return Thread.VolatileRead(ref bits);
			}
			set {
				Interlocked.Exchange(ref bits, value);
			}
		}

		public bool IsBitOn(int bit)
		{
			// Valid bits are 0 to 31; C# masks an int shift count to five bits, so 32 would test
			// bit 0. Bit 3 tests mask 8.
			return ( BitsValue & ( 1 << bit ) ) != 0;
		}

		public void SetOn(int bit, bool on)
		{
			int old, now;
			// Compare-and-swap loop: the new word is stored only if no other thread changed it
			// since the read, else the loop reads again, so a change to another bit is not
			// overwritten. With old 0b0101, SetOn(1, true) stores 0b0111.
			do {
				old = BitsValue;
				now = on ? ( old | ( 1 << bit ) ) : ( old & ~( 1 << bit ) );
			} while( Interlocked.CompareExchange(ref bits, now, old) != old );
		}
	}

	public enum HookType
	{
		WH_KEYBOARD_LL = 13,
		WH_MOUSE_LL = 14
	}

	public enum WindowsMessage
	{
		WM_WINDOWPOSCHANGING = 0x0046,
		WM_NCLBUTTONDOWN = 0x00A1,
		WM_LBUTTONDOWN = 0x0201,
		WM_CAPTURECHANGED = 0x0215
	}

	public static class NativeConstants
	{
		public const int HTCAPTION = 2;
		public const int WM_KEYDOWN = 0x0100;
		public const int WM_KEYUP = 0x0101;
		public const int WM_SYSKEYDOWN = 0x0104;
		public const int WM_SYSKEYUP = 0x0105;
		public const byte AC_SRC_OVER = 0x00;
		public const byte AC_SRC_ALPHA = 0x01;
		public const int ULW_ALPHA = 0x00000002;
	}

	[Flags]
	public enum SWP : uint
	{
		NOMOVE = 0x0002
	}

	public enum VirtualKeyCodes
	{
		VK_CONTROL = 0x11,
		VK_LCONTROL = 0xA2,
		VK_RCONTROL = 0xA3
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct POINT
	{
		public int x;
		public int y;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct WINDOWPOS
	{
		public IntPtr hwnd;
		public IntPtr hwndInsertAfter;
		public int x;
		public int y;
		public int cx;
		public int cy;
		public uint flags;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct MSLLHOOKSTRUCT
	{
		public POINT pt;
		public uint mouseData;
		public uint flags;
		public uint time;
		public IntPtr dwExtraInfo;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct KBDLLHOOKSTRUCT
	{
		public int vkCode;
		public int scanCode;
		public int flags;
		public int time;
		public IntPtr dwExtraInfo;
	}

	/// <summary>
	/// Pack = 1 keeps the four bytes in the native order with no padding; BlendFlags is left at 0.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct BLENDFUNCTION
	{
		public byte BlendOp;
		public byte BlendFlags;
		public byte SourceConstantAlpha;
		public byte AlphaFormat;
	}

	/// <summary>
	/// The low-level hooks of user32.
	/// </summary>
	public static class Emulation
	{
		/// <summary>
		/// Returns the hook handle, or 0 on failure; the delegate passed as lpfn must stay
		/// referenced while the hook is set, since the garbage collector does not see the native
		/// side's use of it.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern int SetWindowsHookEx(HookType idHook, HookProc lpfn, IntPtr hMod, int dwThreadId);

		[DllImport("user32.dll")]
		public static extern int CallNextHookEx(int idHook, int nCode, int wParam, IntPtr lParam);

		[DllImport("user32.dll")]
		public static extern bool UnhookWindowsHookEx(int idHook);
	}

	public static class NativeMethods
	{
		[DllImport("user32.dll")]
		public static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, int lParam);

		[DllImport("user32.dll")]
		public static extern IntPtr GetDC(IntPtr hWnd);

		[DllImport("user32.dll")]
		public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

		/// <summary>
		/// Size marshals as two ints, the layout of the native SIZE; crKey only matters with a
		/// colour-key flag.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern bool UpdateLayeredWindow(IntPtr hwnd, IntPtr hdcDst, ref POINT pptDst, ref Size psize,
			IntPtr hdcSrc, ref POINT pptSrc, int crKey, ref BLENDFUNCTION pblend, int dwFlags);

		[DllImport("gdi32.dll")]
		public static extern IntPtr CreateCompatibleDC(IntPtr hDC);

		[DllImport("gdi32.dll")]
		public static extern bool DeleteDC(IntPtr hdc);

		[DllImport("gdi32.dll")]
		public static extern IntPtr SelectObject(IntPtr hDC, IntPtr hObject);

		[DllImport("gdi32.dll")]
		public static extern bool DeleteObject(IntPtr hObject);
	}
}
