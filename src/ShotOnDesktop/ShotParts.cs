using System;
using System.IO;
using System.Drawing;

namespace ShotOnDesktop
{
	/// <summary>
	/// Status of an image or a frame. The default value, 0, means that no file is named.
	/// </summary>
	public enum ImageStatus
	{
		/// <summary>Named and there, not loaded.</summary>
		Found = 1,
		/// <summary>Loaded.</summary>
		Loaded,
		/// <summary>Ready: drawn, or the frame's bitmap held.</summary>
		Ready,
		/// <summary>Missing or undecodable.</summary>
		Failed
	}

	/// <summary>
	/// How an image is fitted; Default is the mode used when none is given.
	/// </summary>
	public enum FitMode
	{
		Default,
		Off,
		StretchToFit
	}

	/// <summary>
	/// A frame's description: Id is its id, the file name without folder, so one id names the
	/// frame in both the landscape and the portrait form of a frameset.
	/// </summary>
	public struct FrameDescription
	{
		public readonly String Id;

		public FrameDescription(String id)
		{
			Id = id;
		}
	}

	/// <summary>
	/// The caption's placing in its area: TextLayout.Format is the text layout it is drawn with.
	/// </summary>
	public class CaptionPlacing
	{
		public struct Layout
		{
			public StringFormat Format;
		}

		public Layout TextLayout;

		public CaptionPlacing(StringFormat format)
		{
			TextLayout.Format = format;
		}
	}

	/// <summary>
	/// A frame ("watermark"): a PNG with a transparent window for the photo, and room for the
	/// caption below that window.
	/// </summary>
	public class Frame : IDisposable
	{
		private static readonly CaptionPlacing centred = new CaptionPlacing(new StringFormat {
			Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center });

		private String file;
		private ImageStatus status;
		private Bitmap bitmap;
		/// <summary>
		/// The photo window as parts of the frame's width and height, found when the bitmap loads.
		/// </summary>
		private RectangleF window = new RectangleF(0, 0, 1, 1);

		public Frame(String file)
		{
			SetFileName(file);
		}

		public String GetFileName()
		{
			return file;
		}

		/// <summary>
		/// Names another file: the bitmap is let go and the status follows the new file.
		/// </summary>
		public void SetFileName(String file)
		{
			ReleaseBitmap();
			this.file = file;
			if( file.Length == 0 ) {
				status = default(ImageStatus);
			} else {
				status = File.Exists(file) ? ImageStatus.Found : ImageStatus.Failed;
			}
		}

		public ImageStatus GetStatus()
		{
			return status;
		}

		/// <summary>
		/// The frame's bitmap, loaded when needed; null when no frame is named or it does not load.
		/// </summary>
		public Bitmap GetBitmap()
		{
			if( ( bitmap == null ) && ( status == ImageStatus.Found ) ) {
				try {
					bitmap = new Bitmap(file);
					window = FindWindow(bitmap);
					status = ImageStatus.Ready;
				} catch( Exception ) {
					status = ImageStatus.Failed;
				}
			}
			return bitmap;
		}

		/// <summary>
		/// Lets the bitmap go; a failed frame stays failed.
		/// </summary>
		public void ReleaseBitmap()
		{
			if( bitmap != null ) {
				bitmap.Dispose();
				bitmap = null;
			}
			if( status == ImageStatus.Ready ) {
				status = ImageStatus.Found;
			}
		}

		public void Dispose()
		{
			ReleaseBitmap();
		}

		/// <summary>
		/// Takes another frame's file; none clears the frame.
		/// </summary>
		public void CopyFrom(Frame other)
		{
			SetFileName(( other == null ) ? "" : other.GetFileName());
		}

		public FrameDescription GetDescription()
		{
			return new FrameDescription(Path.GetFileName(file));
		}

		/// <summary>
		/// The frame itself, as a list row hands it on.
		/// </summary>
		protected Frame Self
		{
			get {
				return this;
			}
		}

		/// <summary>
		/// The value a list row carries in Tag: the frame, whose bitmap draws the thumbnail.
		/// </summary>
		public Frame ListTag()
		{
			return this;
		}

		/// <summary>
		/// The photo's rectangle when the frame covers (x, y, w, h).
		/// </summary>
		public Rectangle GetPhotoArea(int x, int y, int w, int h)
		{
			return Rectangle.Round(new RectangleF(x + window.X * w, y + window.Y * h, window.Width * w, window.Height * h));
		}

		/// <summary>
		/// The caption's rectangle: below the photo window while the frame's bitmap is held, else
		/// the lowest fifth of (x, y, w, h).
		/// </summary>
		public Rectangle GetCaptionArea(int x, int y, int w, int h)
		{
			if( bitmap == null ) {
				return new Rectangle(x, y + h * 4 / 5, w, h / 5);
			}
			return Rectangle.Round(new RectangleF(x + window.X * w, y + window.Bottom * h, window.Width * w, ( 1 - window.Bottom ) * h));
		}

		public CaptionPlacing GetCaptionPlacing()
		{
			return centred;
		}

		/// <summary>
		/// The transparent run through the frame's centre, along its middle row and column.
		/// </summary>
		private static RectangleF FindWindow(Bitmap frame)
		{
			int cx = frame.Width / 2;
			int cy = frame.Height / 2;
			int left = cx, right = cx, top = cy, bottom = cy;
			while( ( left > 0 ) && ( frame.GetPixel(left - 1, cy).A == 0 ) ) left--;
			while( ( right < frame.Width - 1 ) && ( frame.GetPixel(right + 1, cy).A == 0 ) ) right++;
			while( ( top > 0 ) && ( frame.GetPixel(cx, top - 1).A == 0 ) ) top--;
			while( ( bottom < frame.Height - 1 ) && ( frame.GetPixel(cx, bottom + 1).A == 0 ) ) bottom++;
			return new RectangleF((float) left / frame.Width, (float) top / frame.Height,
				(float) ( right + 1 - left ) / frame.Width, (float) ( bottom + 1 - top ) / frame.Height);
		}
	}

	/// <summary>
	/// The caption: its text, drawn into the area the frame gives it.
	/// </summary>
	public class Caption : IDisposable
	{
		private String text;

		public Caption() : this("")
		{
		}

		public Caption(String text)
		{
			this.text = text;
		}

		public String GetText()
		{
			return text;
		}

		public void SetText(String text)
		{
			this.text = text;
		}

		public void CopyFrom(Caption other)
		{
			text = other.text;
		}

		/// <summary>
		/// Draws the text in rect, its height a third of the rectangle's.
		/// </summary>
		public void Draw(Graphics graphics, StringFormat placing, Rectangle rect)
		{
			if( ( text.Length == 0 ) || ( rect.Height <= 0 ) ) {
				return;
			}
			using( Font font = new Font(FontFamily.GenericSansSerif, Math.Max(1f, rect.Height / 3f), GraphicsUnit.Pixel) ) {
				graphics.DrawString(text, font, Brushes.Black, rect, placing);
			}
		}

		/// <summary>
		/// Nothing is held between drawings.
		/// </summary>
		public void Dispose()
		{
		}
	}
}
