/*
 * Checks the shot's pieces without the main form: how ImageHolder lays out the photo, frame and
 * caption, how it fails on bad files and copies, how a Frame's status and areas follow its file,
 * how ImageInformationList and Framesets find frames, and when SettingsDataSet loads or gives
 * defaults.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;

namespace ShotOnDesktop.Tests
{
	public class ShotPictureTests
	{
		/// <summary>
		/// The Classic landscape frame; its photo window is (20, 20, 360, 260) when the frame
		/// covers 400 x 340.
		/// </summary>
		static readonly string Cream = Path.Combine(Ui.Framesets, "Classic", "Landscape", "Cream.png");

		/// <summary>
		/// Counts visible pixels below 100 on all three channels; the caption is black, while red
		/// (255, 0, 0) and the cream frame have R above 100, so only caption text is counted.
		/// </summary>
		static int DarkPixels(Bitmap bitmap, Rectangle area)
		{
			int dark = 0;
			for( int y = area.Top; y < area.Bottom; y++ ) {
				for( int x = area.Left; x < area.Right; x++ ) {
					Color c = bitmap.GetPixel(x, y);
					if( c.A > 0 && c.R < 100 && c.G < 100 && c.B < 100 ) {
						dark++;
					}
				}
			}
			return dark;
		}

		[Fact]
		public void ThePhotoFillsTheFrameWindowAndTheCaptionLiesBelowIt()
		{
			// One landscape and one portrait image, each fitted into the same 400 x 400 area.
			foreach( Size size in new[] { new Size(400, 300), new Size(300, 400) } ) {
				ImageHolder shot = new ImageHolder(Ui.Image(size.Width, size.Height, Color.Red), Cream, "Caption");
				Assert.True(shot.Draw(new Rectangle(0, 0, 400, 400)));
				Bitmap picture = shot.ResizedImage;

				Assert.Equal(size, picture.Size);
				// The corner pixel is the frame's cream, so the frame is drawn over the photo.
				Assert.Equal(Color.FromArgb(239, 228, 200).ToArgb(), picture.GetPixel(2, 2).ToArgb());
				Assert.Equal(Color.Red.ToArgb(), picture.GetPixel(size.Width / 10, size.Height / 10).ToArgb());
				Assert.Equal(Color.Red.ToArgb(), picture.GetPixel(size.Width * 9 / 10, size.Height * 4 / 5).ToArgb());
				// With Cream the window's bottom is at 280 / 340, about 82%, so the caption lies
				// from there down; the strip checked starts at 83%.
				Rectangle below = new Rectangle(0, size.Height * 83 / 100, size.Width, size.Height * 17 / 100);
				Assert.True(DarkPixels(picture, below) > 20);
				Assert.Equal(0, DarkPixels(picture, new Rectangle(0, 0, size.Width, size.Height * 3 / 4)));
			}
		}

		[Fact]
		public void WithoutAFrameThePhotoStandsAloneWithTheCaptionOnItsLowestFifth()
		{
			ImageHolder shot = new ImageHolder(Ui.Image(400, 300, Color.Red), "", "Caption");
			Assert.True(shot.Draw(new Rectangle(0, 0, 400, 400)));

			Assert.Equal(Color.Red.ToArgb(), shot.ResizedImage.GetPixel(1, 1).ToArgb());
			// Without a frame the caption takes the lowest fifth: the 400 x 300 picture gives y
			// from 300 * 4 / 5 = 240, 60 px high.
			Assert.True(DarkPixels(shot.ResizedImage, new Rectangle(0, 240, 400, 60)) > 20);
			Assert.Equal(0, DarkPixels(shot.ResizedImage, new Rectangle(0, 0, 400, 240)));
		}

		[Fact]
		public void DrawKeepsADrawnShotRedrawLaysItOutAgainAndOnlyOffAndStretchCentre()
		{
			ImageHolder shot = new ImageHolder(Ui.Image(400, 300, Color.Red), "", "");
			shot.Draw(new Rectangle(0, 0, 400, 400));
			// Draw keeps a shot already drawn, so the larger area changes nothing.
			shot.Draw(new Rectangle(0, 0, 800, 800));
			Assert.Equal(new Rectangle(0, 0, 400, 300), shot.AdjustedArea);

			shot.Redraw(new Rectangle(0, 0, 800, 800));
			// Redraw lays out again: 400 x 300 scaled into 800 x 800 is 800 x 600, placed at the
			// top.
			Assert.Equal(new Rectangle(0, 0, 800, 600), shot.AdjustedArea);
			shot.Redraw(FitMode.Off, new Rectangle(0, 0, 800, 800));
			// Off centres the 600 px height in 800: y = (800 - 600) / 2 = 100.
			Assert.Equal(new Rectangle(0, 100, 800, 600), shot.AdjustedArea);
			shot.Redraw(FitMode.StretchToFit, new Rectangle(0, 0, 300, 800));
			// Stretching to width 300 scales by 0.75 to 300 x 225, and (800 - 225) / 2 = 287.5
			// gives y 287.
			Assert.Equal(new Rectangle(0, 287, 300, 225), shot.AdjustedArea);
		}

		[Fact]
		public void AMissingOrUndecodableImageFails()
		{
			ImageHolder missing = new ImageHolder(Path.Combine(Ui.Folder(), "gone.png"), "", "");
			Assert.Equal(ImageStatus.Failed, missing.ImageStatus);
			Assert.False(missing.Draw(new Rectangle(0, 0, 100, 100)));

			ImageHolder broken = new ImageHolder();
			// Load accepts a file that is there but does not decode; the failure shows in
			// ImageLoaded and the status instead.
			Assert.True(broken.Load(Ui.NotAnImage()));
			Assert.False(broken.ImageLoaded());
			Assert.Equal(ImageStatus.Failed, broken.ImageStatus);
			Assert.False(broken.Load(""));
			// An empty name and a path longer than 260 characters are both refused.
			Assert.False(broken.Load("/" + new string('a', 260)));

			StandaloneImageHolder again = new StandaloneImageHolder(new Bitmap(1, 1));
			Assert.False(again.UnCachedLoad(Path.Combine(Ui.Folder(), "gone.png")));
			Assert.True(again.UnCachedLoad(Ui.Image(40, 30, Color.Red)));
		}

		[Fact]
		public void CopyKeepsTheDialogsCopyApartFromTheShot()
		{
			string image = Ui.Image(400, 300, Color.Red);
			ImageHolder shot = new ImageHolder(image, Cream, "A");
			shot.Draw(new Rectangle(0, 0, 400, 400));
			ImageHolder copy = new ImageHolder();
			copy.Copy(shot);

			Assert.Equal(new[] { image, Cream, "A" }, new[] { copy.FileName, copy.WatermarkFilename, copy.CaptionText });
			copy.WatermarkFilename = "";
			copy.CaptionText = "B";
			copy.Redraw(new Rectangle(0, 0, 200, 200));
			// Changing the copy's frame and caption and redrawing it leaves the shot's values and
			// its 400 x 300 picture as they were.
			Assert.Equal(new[] { Cream, "A" }, new[] { shot.WatermarkFilename, shot.CaptionText });
			Assert.Equal(new Size(400, 300), shot.ResizedImage.Size);
		}

		[Fact]
		public void AFramesStatusFollowsItsFile()
		{
			Assert.Equal(default(ImageStatus), new Frame("").GetStatus());
			Assert.Equal(ImageStatus.Failed, new Frame(Path.Combine(Ui.Folder(), "gone.png")).GetStatus());

			Frame frame = new Frame(Cream);
			Assert.Equal(ImageStatus.Found, frame.GetStatus());
			Assert.NotNull(frame.GetBitmap());
			Assert.Equal(ImageStatus.Ready, frame.GetStatus());
			// The window is 5% to 95% of the width and 20 to 280 of 340 of the height, so 400 x
			// 340 gives (20, 20, 360, 260).
			Assert.Equal(new Rectangle(20, 20, 360, 260), frame.GetPhotoArea(0, 0, 400, 340));
			// The caption fills the rest below the window: y = 280, height 340 - 280 = 60.
			Assert.Equal(new Rectangle(20, 280, 360, 60), frame.GetCaptionArea(0, 0, 400, 340));
			frame.ReleaseBitmap();
			Assert.Equal(ImageStatus.Found, frame.GetStatus());
			Assert.Equal("Cream.png", frame.GetDescription().Id);
			frame.CopyFrom(null);
			Assert.Equal(default(ImageStatus), frame.GetStatus());

			Frame broken = new Frame(Ui.NotAnImage());
			// The decode error is caught in GetBitmap, which gives null and sets Failed;
			// ReleaseBitmap keeps Failed.
			Assert.Null(broken.GetBitmap());
			broken.ReleaseBitmap();
			Assert.Equal(ImageStatus.Failed, broken.GetStatus());
		}

		[Fact]
		public void AFramesetListKeepsTheFramesThatLoadAndFindsThemByName()
		{
			string folder = Ui.Folder();
			File.Copy(Cream, Path.Combine(folder, "Cream.png"));
			File.WriteAllText(Path.Combine(folder, "Note.png"), "not an image");
			ImageInformationList list = new ImageInformationList();
			// Only each name's file part is joined to the folder; Note.png does not decode and
			// Gone.png is missing, so only Cream.png stays.
			list.AddImages(folder, new[] { "x/Cream.png", "x/Note.png", "x/Gone.png" });

			Assert.Equal(Path.Combine(folder, "Cream.png"), ((ImageInformation) Assert.Single(list)).GetFileName());
			// Lookups by name ignore case.
			Assert.Same(list[0], list["CREAM.PNG"]);
			Assert.Equal(0, list.GetIndexFromName("cream.png"));
			Assert.Equal(-1, list.GetIndexFromName("Gone.png"));
			// An index past the end gives null instead of throwing.
			Assert.Null(list[1]);
			Assert.Null(list.GetImageListView(1));
			Assert.Same(list[0], list.GetImageListView(0).Tag);
			Assert.Equal("Cream.png", list.GetImageListView(0).SubItems[1].Text);
		}

		[Fact]
		public void FramesetsOfferTheLocalSetsInBothForms()
		{
			Ui.InstallLocalFramesets();
			Framesets framesets = new Framesets();
			int loaded = 0, filled = -1;
			framesets.SetFramesetsLoadedHandler((s, e) => loaded++);
			framesets.LoadSystemFramesets();
			framesets.SetupLocalFramesets((s, e) => filled = e.TotalItems);

			// The loaded handler runs once, after the local framesets are added.
			Assert.Equal(1, loaded);
			Assert.Equal(new[] { "Classic", "Pastel" }, framesets.Names);
			Assert.True(framesets.Select("Pastel", true));
			Assert.Equal(2, filled);
			Assert.Equal("Pastel", framesets.CurrentFrameset.Name);
			// Reselects the current set, Pastel, in its portrait form.
			Assert.True(framesets.SelectBestFrameset(false));
			Assert.Equal("Portrait", Path.GetFileName(Path.GetDirectoryName(framesets.CurrentFrameset[0].GetFileName())));
			string cream = Path.Combine(Path.GetDirectoryName(framesets.CurrentFrameset[0].GetFileName()), "..", "..", "Classic", "Landscape", "Cream.png");
			// The set is found two folders up from the frame file; GetFullPath resolves the ".."
			// parts so the folders compare equal.
			Assert.True(framesets.SelectFramesetOf(Path.GetFullPath(cream), true));
			Assert.Equal("Classic", framesets.CurrentFrameset.Name);
			Assert.False(framesets.Select("Gone", true));
		}

		[Fact]
		public void SettingsLoadOnlyWithBothTablesAndElseGiveTheDefaults()
		{
			string file = Path.Combine(Ui.Folder(), "settings.xml");
			SettingsDataSet settings = new SettingsDataSet("ShotOnDesktopConfig");
			Assert.False(settings.Load(file));

			File.WriteAllText(file, "<ShotOnDesktopConfig><AppSettingsDataTable><Opacity>7</Opacity></AppSettingsDataTable></ShotOnDesktopConfig>");
			// A file with only the app table does not count as loaded.
			Assert.False(settings.Load(file));
			Assert.False(settings.IsLoaded());

			settings = new SettingsDataSet("ShotOnDesktopConfig");
			// A new set gives the defaults: a 418 x 418 window, opacity 255, distance 0 and no
			// image.
			Assert.Equal(new Size(418, 418), settings.GetSize());
			Assert.Equal(255, settings.GetOpacity());
			Assert.Equal(0, settings.GetDistance());
			Assert.Equal("", settings.GetFileName());
		}
	}
}
