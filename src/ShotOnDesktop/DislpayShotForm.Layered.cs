using System;
using System.Drawing;
using System.Windows.Forms;

namespace ShotOnDesktop
{
	public partial class DislpayShotForm
	{
		/// <summary>
		/// Puts the bitmap on the layered window at the given alpha. The bitmap stays selected in
		/// memoryDc, so that ApplyOpacity can show it again at another alpha.
		/// </summary>
		public void DrawToBitmap(Bitmap bitmap, byte alpha)
		{
			if( memoryDc != IntPtr.Zero ) {
				NativeMethods.SelectObject(memoryDc, oldBitmapHandle);
				NativeMethods.DeleteObject(bitmapHandle);
				NativeMethods.DeleteDC(memoryDc);
				NativeMethods.ReleaseDC(IntPtr.Zero, screenDc);
			}
			screenDc = NativeMethods.GetDC(IntPtr.Zero);
			memoryDc = NativeMethods.CreateCompatibleDC(screenDc);
			bitmapHandle = bitmap.GetHbitmap(Color.FromArgb(0));
			oldBitmapHandle = NativeMethods.SelectObject(memoryDc, bitmapHandle);
			ApplyOpacity(alpha);
		}

		/// <summary>
		/// Shows the picture last put on the window at another alpha.
		/// </summary>
		public void ApplyOpacity(byte alpha)
		{
			POINT source = new POINT();
			POINT position = new POINT { x = this.Left, y = this.Top };
			Size size = this.Size;
			BLENDFUNCTION blend = new BLENDFUNCTION {
				BlendOp = NativeConstants.AC_SRC_OVER,
				SourceConstantAlpha = alpha,
				AlphaFormat = NativeConstants.AC_SRC_ALPHA };
			NativeMethods.UpdateLayeredWindow(this.Handle, screenDc, ref position, ref size,
				memoryDc, ref source, 0, ref blend, NativeConstants.ULW_ALPHA);
		}
	}

	/// <summary>
	/// The fade's pace: a fade between 0 and the user's ceiling takes about FadeTime ms, whatever
	/// the ceiling.
	/// </summary>
	public static class AlphaAccelerator
	{
		private const int FadeTime = 300;
		private const int Delay = 20;
		private static int step = 255 * Delay / FadeTime;

		public static void SetLevel(byte level)
		{
			step = Math.Max(1, level * Delay / FadeTime);
		}

		/// <summary>
		/// Milliseconds between fade ticks.
		/// </summary>
		public static int GetDelay()
		{
			return Delay;
		}

		/// <summary>
		/// Alpha per fade tick.
		/// </summary>
		public static int GetStep()
		{
			return step;
		}
	}

	/// <summary>
	/// The look of the menu's slider panels: the menu's colour, and the dialog font, whose line fits
	/// the panels' 17 px labels.
	/// </summary>
	public static class MenuPanelStyler
	{
		public static void Apply(Panel panel)
		{
			panel.BackColor = SystemColors.Menu;
			panel.Font = SystemFonts.DefaultFont;
		}
	}
}
