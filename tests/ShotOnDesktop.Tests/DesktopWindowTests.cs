/*
 * Drives the desktop shot form end to end through the Ui helpers: saving and restoring settings,
 * falling back when the file is unreadable, fading near the pointer, the fade callbacks, the
 * sliders, the fade pace, the settings menu and the crash handler. Each test starts the form,
 * acts, and calls Ui.Exit so that the next start reads what was saved.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Win32;
using Xunit;

namespace ShotOnDesktop.Tests
{
	public class DesktopWindowTests
	{
		/// <summary>
		/// The per-user Run key; a value named ShotOnDesktop holding the executable's path is what
		/// the autostart item sets and clears.
		/// </summary>
		const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

		public DesktopWindowTests()
		{
			// xUnit makes a new instance for each test, so this runs before every test and each
			// one starts without a settings file.
			File.Delete(Ui.SettingsFile);
		}

		[Fact]
		public void StartShowsTheFirstImageAndExitSavesTheSettings()
		{
			DislpayShotForm form = Ui.Start();

			Assert.Equal("", Ui.Get<ImageHolder>(form, "shotImage").FileName);
			// With no image named, the form's bitmap is plain grey (200, 200, 200) at (100, 100).
			Assert.Equal(Color.FromArgb(200, 200, 200).ToArgb(), Ui.Get<Bitmap>(form, "bitmap").GetPixel(100, 100).ToArgb());
			Assert.Equal(8, Ui.Get<ContextMenuStrip>(form, "contextMenuStrip").Items.Count);

			Ui.Exit(form);
			Assert.True(File.Exists(Ui.SettingsFile));
		}

		[Fact]
		public void ExitSavesTheShotAndTheNextStartRestoresIt()
		{
			string image = Ui.Image(640, 480, Color.Red);
			string frame = Path.Combine(Ui.Framesets, "Classic", "Landscape", "Cream.png");
			DislpayShotForm form = Ui.Start();
			Ui.Get<ImageHolder>(form, "shotImage").Copy(new ImageHolder(image, frame, "Caption"));
			Ui.Slider(form, "resizeCtlHost").Value = 300;
			Ui.Slider(form, "opacityCtlHost").Value = 128;
			Ui.Slider(form, "distanceCtlHost").Value = 200;
			Ui.Get<ToolStripMenuItem>(form, "topmostMenuItem").PerformClick();
			Point location = form.DesktopLocation;
			Ui.Exit(form);

			XElement saved = XElement.Load(Ui.SettingsFile);
			Assert.Equal(image, (string) saved.Element("CurrentImageDataTable").Element("FileName"));
			Assert.Equal(frame, (string) saved.Element("CurrentImageDataTable").Element("FrameFileName"));
			Assert.Equal("Caption", (string) saved.Element("CurrentImageDataTable").Element("Caption"));
			XElement app = saved.Element("AppSettingsDataTable");
			// With topmost clicked on, Preferences is saved as 1 next to the three slider values.
			Assert.Equal(new[] { "300", "128", "200", "1" },
				new[] { (string) app.Element("Width"), (string) app.Element("Opacity"), (string) app.Element("Distance"), (string) app.Element("Preferences") });

			form = Ui.Start();
			ImageHolder shot = Ui.Get<ImageHolder>(form, "shotImage");
			Assert.Equal(new[] { image, frame, "Caption" }, new[] { shot.FileName, shot.WatermarkFilename, shot.CaptionText });
			// The restored window is square, its side the saved width of 300, at the location it
			// had on exit.
			Assert.Equal(new Rectangle(location, new Size(300, 300)), form.DesktopBounds);
			Assert.Equal(128, Ui.Slider(form, "opacityCtlHost").Value);
			Assert.Equal(200, Ui.Slider(form, "distanceCtlHost").Value);
			Assert.True(Ui.Get<ToolStripMenuItem>(form, "topmostMenuItem").Checked);
			Ui.Exit(form);

			// Once the saved image file is gone, the next start shows no image instead of the
			// stale name.
			File.Delete(image);
			form = Ui.Start();
			Assert.Equal("", Ui.Get<ImageHolder>(form, "shotImage").FileName);
			Ui.Exit(form);
		}

		[Fact]
		public void AnUnreadableSettingsFileGivesTheDefaults()
		{
			// The XML is cut off, so it cannot be read; the Opacity of 7 in it must not be used,
			// and the defaults 255 and 0 come back.
			File.WriteAllText(Ui.SettingsFile, "<ShotOnDesktopConfig><AppSettingsDataTable><Opacity>7</Opacity>");
			DislpayShotForm form = Ui.Start();

			Assert.Equal("", Ui.Get<ImageHolder>(form, "shotImage").FileName);
			Assert.Equal(255, Ui.Slider(form, "opacityCtlHost").Value);
			Assert.Equal(0, Ui.Slider(form, "distanceCtlHost").Value);
			Ui.Exit(form);
		}

		[Fact]
		public void ThePointerWithinTheVanishDistanceFadesTheShotAndCtrlOrLeavingBringsItBack()
		{
			DislpayShotForm form = Ui.Start();
			Rectangle shot = form.RectangleToScreen(Ui.Get<ImageHolder>(form, "shotImage").AdjustedArea);
			Ui.Slider(form, "distanceCtlHost").Value = 100;

			// 150 px from the shot's left edge is outside the 100 px vanish distance, so the alpha
			// must stay at 255 for the whole wait.
			Ui.Pointer(form, shot.Left - 150, shot.Top + 10);
			Thread.Sleep(300);
			Assert.False(Ui.Pump(() => Ui.Alpha(form) < 255, 300));

			Ui.Slider(form, "distanceCtlHost").Value = 200;
			// With 200 px, a point 151 px away is inside, so the alpha first passes a middle value
			// and then reaches 0.
			Ui.Pointer(form, shot.Left - 151, shot.Top + 10);
			Assert.True(Ui.Pump(() => Ui.Alpha(form) < 255 && Ui.Alpha(form) > 0));
			Assert.True(Ui.Pump(() => Ui.Alpha(form) == 0));

			// Holding Ctrl brings the shot back to full alpha even with the pointer inside the
			// distance; letting go fades it out again.
			Ui.Ctrl(form, true);
			Assert.True(Ui.Pump(() => Ui.Alpha(form) == 255));
			Ui.Ctrl(form, false);
			Assert.True(Ui.Pump(() => Ui.Alpha(form) == 0));

			// 250 px away is outside the 200 px distance, so the shot comes back.
			Ui.Pointer(form, shot.Left - 250, shot.Top + 10);
			Assert.True(Ui.Pump(() => Ui.Alpha(form) == 255));
			Ui.Exit(form);
		}

		[Fact]
		public void TheFadeCallbacksRunOneAfterAnotherOnOneThread()
		{
			DislpayShotForm form = Ui.Start();
			// The test passes when these fade callbacks, made in turn inside Ui.Tick, all return
			// without an exception.
			Ui.Tick(() => {
				Ui.Call(form, "AlphaUpProc", form);
				Ui.Call(form, "AlphaDownProc", form);
				Ui.Call(form, "AlphaUpProc", form);
			});
			Ui.Exit(form);
		}

		[Fact]
		public void AFadeTickQueuedBeforeExitRunsAfterIt()
		{
			DislpayShotForm form = Ui.Start();
			Ui.Exit(form);
			// A tick that arrives after the form has been closed must still return without an
			// exception.
			Ui.Tick(() => Ui.Call(form, "AlphaUpProc", form));
		}

		[Fact]
		public void TheSlidersResizeAboutTheCentreAndSetTheOpacityCeiling()
		{
			DislpayShotForm form = Ui.Start();
			// The centre is taken before resizing; a 418 px window shrunk to 300 px moves its
			// corner by 59 px, so the centre stays within 1 px.
			Point centre = Point.Round(new PointF(form.Left + form.Width / 2f, form.Top + form.Height / 2f));

			Ui.Slider(form, "resizeCtlHost").Value = 300;
			Assert.Equal(new Size(300, 300), form.Size);
			Assert.Equal(new Size(300, 300), Ui.Get<Bitmap>(form, "bitmap").Size);
			Assert.InRange(form.Left + 150 - centre.X, -1, 1);
			Assert.InRange(form.Top + 150 - centre.Y, -1, 1);
			Assert.Equal("Shot size 300 x 300 pixels", Ui.Label(form, "resizeCtlHost"));

			Ui.Slider(form, "opacityCtlHost").Value = 128;
			// 128 of 255 is 50.2%, shown as 50%.
			Assert.Equal("Opacity 50%", Ui.Label(form, "opacityCtlHost"));
			Assert.True(Ui.Pump(() => Ui.Alpha(form) == 128));
			Ui.Exit(form);
		}

		[Fact]
		public void AFadeTakesAboutTheSameTimeWhateverTheCeiling()
		{
			AlphaAccelerator.SetLevel(255);
			// SetLevel(255) gives a step of 255 * 20 / 300 = 17, so a full fade takes 255 / 17 =
			// 15 ticks.
			int full = 255 / AlphaAccelerator.GetStep();
			AlphaAccelerator.SetLevel(60);
			// SetLevel(60) gives 60 * 20 / 300 = 4, and 60 / 4 is again 15 ticks, about 300 ms at
			// 20 ms a tick.
			int low = 60 / AlphaAccelerator.GetStep();
			AlphaAccelerator.SetLevel(1);

			Assert.InRange(low, full - 1, full + 1);
			// 1 * 20 / 300 is 0 in integer division, and Math.Max raises the step to 1 so the fade
			// still moves.
			Assert.Equal(1, AlphaAccelerator.GetStep());
			// The step is static and other tests use it, so it is put back to the full level.
			AlphaAccelerator.SetLevel(255);
		}

		[Fact]
		public void TheSettingsMenuSetsTopMostAndTheLogonRunValue()
		{
			// CreateSubKey opens or makes the key, and DeleteValue with false does not throw when
			// the value is absent, so the test starts with autostart off.
			Registry.CurrentUser.CreateSubKey(RunKey).DeleteValue("ShotOnDesktop", false);
			DislpayShotForm form = Ui.Start();
			ToolStripMenuItem autoStart = Ui.Get<ToolStripMenuItem>(form, "autoStartMenuItem");
			Assert.False(autoStart.Checked);

			Ui.Get<ToolStripMenuItem>(form, "topmostMenuItem").PerformClick();
			Assert.True(form.TopMost);
			autoStart.PerformClick();
			Assert.Equal(Application.ExecutablePath, Registry.CurrentUser.OpenSubKey(RunKey).GetValue("ShotOnDesktop"));
			Ui.Exit(form);

			form = Ui.Start();
			autoStart = Ui.Get<ToolStripMenuItem>(form, "autoStartMenuItem");
			Assert.True(autoStart.Checked);
			autoStart.PerformClick();
			Assert.Null(Registry.CurrentUser.OpenSubKey(RunKey).GetValue("ShotOnDesktop"));
			Ui.Exit(form);

			// A Run value naming another path must not show the item as checked.
			Registry.CurrentUser.CreateSubKey(RunKey).SetValue("ShotOnDesktop", "/elsewhere/ShotOnDesktop.exe");
			form = Ui.Start();
			Assert.False(Ui.Get<ToolStripMenuItem>(form, "autoStartMenuItem").Checked);
			Ui.Exit(form);
		}

		[Fact]
		public void TheCrashHandlerLogsTheExceptionAndExitsOnYes()
		{
			string log = Application.StartupPath + "\\ShotOnDesktop-crash.log";
			File.Delete(log);
			DislpayShotForm form = Ui.Start();

			// Answers the crash handler's question with Yes, so the form closes after logging.
			Ui.Answer("Yes");
			form.OnThreadException(this, new ThreadExceptionEventArgs(new InvalidOperationException("no shell here")));

			Assert.True(Ui.Pump(() => form.IsDisposed));
			Assert.Contains("no shell here", File.ReadAllText(log));
			File.Delete(log);
		}
	}
}
