using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace ShotOnDesktop.ShotSetups
{
	public static class FormUtilities
	{
		/// <summary>
		/// Turns on the control's own double buffering, which Control keeps protected.
		/// </summary>
		public static void DoubleBufferDrawing(Control control)
		{
			typeof(Control).GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic)
				.SetValue(control, true, null);
		}
	}

	public static class ListViewItemUtilities
	{
		/// <summary>
		/// The size of a frame's thumbnail in the frames list.
		/// </summary>
		public static Size StockFrameImageSize
		{
			get {
				return new Size(96, 96);
			}
		}

		/// <summary>
		/// Draws a row of the owner-drawn frames list: the selection, then the frame (the row's
		/// Tag) scaled into the row, keeping its aspect.
		/// </summary>
		public static void DrawListItem(DrawListViewItemEventArgs e)
		{
			if( e.Item.Selected ) {
				e.Graphics.FillRectangle(SystemBrushes.Highlight, e.Bounds);
			}
			Frame frame = (Frame) e.Item.Tag;
			Bitmap image = frame.GetBitmap();
			if( image != null ) {
				Rectangle area = e.Bounds;
				area.Inflate(-4, -4);
				double ratio = Math.Max((double) image.Width / area.Width, (double) image.Height / area.Height);
				Size size = new Size((int) ( image.Width / ratio ), (int) ( image.Height / ratio ));
				e.Graphics.DrawImage(image, area.X + ( area.Width - size.Width ) / 2,
					area.Y + ( area.Height - size.Height ) / 2, size.Width, size.Height);
			}
			frame.ReleaseBitmap();
		}
	}
}
