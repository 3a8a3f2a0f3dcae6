/*
 * Drives the setup dialog, ComposeShotMaster, over a shot: its steps, framesets and frames list,
 * image choice, caption and clearing, the open-image filter, and finishing or cancelling from the
 * main form's menu. The constructor puts the local framesets in place and removes the settings
 * file before each test.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ShotOnDesktop.Tests
{
	public class SetupDialogTests
	{
		public SetupDialogTests()
		{
			Ui.InstallLocalFramesets();
			File.Delete(Ui.SettingsFile);
		}

		/// <summary>
		/// Returns only once the frames list has rows, since the tests that follow select and count
		/// them.
		/// </summary>
		static ComposeShotMaster Open(ImageHolder shot)
		{
			ComposeShotMaster dialog = new ComposeShotMaster(shot, new Point(900, 700));
			dialog.Show();
			Assert.True(Ui.Pump(() => Ui.Get<ListView>(dialog, "framesListView").VirtualListSize > 0));
			return dialog;
		}

		/// <summary>
		/// Picks a file without showing the open dialog: sets its FileName and calls the dialog's
		/// FileOk handler directly.
		/// </summary>
		static void Choose(ComposeShotMaster dialog, string file)
		{
			Ui.Get<OpenFileDialog>(dialog, "imageDialog").FileName = file;
			Ui.Call(dialog, "ImageDialogFileOk", dialog, new CancelEventArgs());
		}

		[Fact]
		public void TheStepsSetImageFrameAndCaptionOnACopyOfTheShot()
		{
			string landscape = Ui.Image(640, 480, Color.Red);
			string portrait = Ui.Image(480, 640, Color.Blue);
			ImageHolder shot = new ImageHolder(landscape, "", "");
			ComposeShotMaster dialog = Open(shot);
			ComboBox framesets = Ui.Get<ComboBox>(dialog, "framesetsComboBox");
			ListView frames = Ui.Get<ListView>(dialog, "framesListView");
			Button back = Ui.Get<Button>(dialog, "backStepBtn"), next = Ui.Get<Button>(dialog, "nextStepBtn");
			Button clear = Ui.Get<Button>(dialog, "clearFrameBtn");

			// Classic comes first and is selected, and its landscape form lists 2 frames.
			Assert.Equal(new object[] { "Classic", "Pastel" }, framesets.Items.Cast<object>().ToArray());
			Assert.Equal("Classic", framesets.Text);
			Assert.Equal(2, frames.VirtualListSize);
			Assert.False(back.Enabled);
			next.PerformClick();
			Assert.Equal("2. Turn image in frame", Ui.Get<Label>(dialog, "stepTextLabel").Text);
			Assert.True(back.Enabled);

			framesets.SelectedIndex = 1;
			frames.Items[1].Selected = true;
			// The 640 x 480 image is landscape, so choosing Pastel's second row names its
			// landscape Rose frame.
			Assert.True(Ui.Pump(() => dialog.ShotMasterData.WatermarkFilename.Length > 0));
			Assert.EndsWith(Path.Combine("Pastel", "Landscape", "Rose.png"), dialog.ShotMasterData.WatermarkFilename);
			Assert.True(clear.Enabled);

			Choose(dialog, portrait);
			Assert.Equal(portrait, Ui.Get<Label>(dialog, "currentImagePathLabel").Text);
			// A portrait image swaps the frame for the same file in the Portrait form, and the
			// frameset stays Pastel.
			Assert.EndsWith(Path.Combine("Pastel", "Portrait", "Rose.png"), dialog.ShotMasterData.WatermarkFilename);
			Assert.Equal("Pastel", framesets.Text);

			next.PerformClick();
			// Step three is the last, so next is turned off there.
			Assert.False(next.Enabled);
			Ui.Get<TextBox>(dialog, "captionTextBox").Text = "Hello";
			Assert.Equal("Hello", dialog.ShotMasterData.CaptionText);

			back.PerformClick();
			clear.PerformClick();
			Assert.Equal("", dialog.ShotMasterData.WatermarkFilename);
			Assert.False(clear.Enabled);

			// The dialog worked on a copy, so the shot passed in still has its first image, no
			// frame and no caption.
			Assert.Equal(new[] { landscape, "", "" }, new[] { shot.FileName, shot.WatermarkFilename, shot.CaptionText });
			dialog.Close();
		}

		[Fact]
		public void AFileThatIsNoImageSaysSoAndReadsNone()
		{
			ComposeShotMaster dialog = Open(new ImageHolder(Ui.Image(640, 480, Color.Red), "", ""));

			Ui.Answer("OK");
			Choose(dialog, Ui.NotAnImage());

			// A file that does not decode shows None and leaves the status Failed.
			Assert.Equal("None", Ui.Get<Label>(dialog, "currentImagePathLabel").Text);
			Assert.Equal(ImageStatus.Failed, dialog.ShotMasterData.ImageStatus);
			dialog.Close();
		}

		[Fact]
		public void TheOpenImageFilterListsEachDecoderAndAllOfThem()
		{
			string filter = StockFileFilter.Multiple("files", "All image files");
			string[] parts = filter.Split('|');
			ImageCodecInfo[] decoders = ImageCodecInfo.GetImageDecoders();
			string all = String.Join(";", decoders.Select(d => d.FilenameExtension));

			// Each filter entry is a description and a pattern, so n decoders plus the all-images
			// entry make 2(n + 1) parts; with 5 decoders that is 12 parts.
			Assert.Equal(2 * ( decoders.Length + 1 ), parts.Length);
			// FilterIndex counts entries from 1, so n + 1 picks the all-images entry at the end.
			Assert.Equal(decoders.Length + 1, StockFileFilter.MultipleIndex);
			Assert.Equal(decoders[0].FormatDescription + " files (" + decoders[0].FilenameExtension + ")", parts[0]);
			Assert.Equal(new[] { "All image files (" + all + ")", all }, parts.Skip(parts.Length - 2));
		}

		[Fact]
		public void FinishPutsTheNewShotOnTheDesktopAndCancelChangesNothing()
		{
			string image = Ui.Image(640, 480, Color.Blue);
			DislpayShotForm form = Ui.Start();
			ToolStripMenuItem setup = Ui.Get<ToolStripMenuItem>(form, "composeImageMenuItem");

			// This action runs on the setup dialog once it opens from the menu click below.
			Ui.When(f => f is ComposeShotMaster, f => {
				Choose((ComposeShotMaster) f, image);
				Ui.Get<Button>(f, "cancelBtn").PerformClick();
			});
			setup.PerformClick();
			// Cancel leaves the shot on the desktop unchanged.
			Assert.Equal("", Ui.Get<ImageHolder>(form, "shotImage").FileName);

			Ui.When(f => f is ComposeShotMaster, f => {
				Choose((ComposeShotMaster) f, image);
				Ui.Get<Button>(f, "okBtn").PerformClick();
			});
			setup.PerformClick();
			ImageHolder shot = Ui.Get<ImageHolder>(form, "shotImage");
			Assert.Equal(image, shot.FileName);
			// The photo spans the window's full client width.
			Assert.Equal(form.ClientSize.Width, shot.AdjustedArea.Width);
			Assert.Equal(Color.Blue.ToArgb(), Ui.Get<Bitmap>(form, "bitmap").GetPixel(100, 100).ToArgb());
			Ui.Exit(form);
		}
	}
}
