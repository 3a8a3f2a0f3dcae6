/*
 * Shows a picture as a borderless, per-pixel layered window on the desktop, controlled from a tray
 * icon whose context menu has drop-downs with sliders for size, opacity and vanish distance.
 * Low-level mouse and keyboard hooks set flag bits in interlockedBits (mouse inside the shot's
 * area grown by the vanish distance; Ctrl held), and CheckMouseCondition turns those bits into
 * starting or stopping one of two thread-pool timers. Each timer tick passes fadeGate, moves
 * desiredAlphaLevel one step toward 0 or toward the ceiling alphaLevel, and ChangeOpacity redraws
 * on the UI thread. OnLoad must run before OnFormShown, and OnFormClosing unhooks, stops the
 * timers and saves settings.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Resources;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;

namespace ShotOnDesktop
{
	public partial class DislpayShotForm : Form
	{
		/// <summary>
		/// Handles returned by SetWindowsHookEx; zero means the hook was not installed. They are
		/// passed back to CallNextHookEx and UnhookWindowsHookEx.
		/// </summary>
		private static int keyboardHookId = 0;
		private static int mouseHookId = 0;
		private IntPtr screenDc;
		private IntPtr memoryDc;
		private IntPtr bitmapHandle;
		private IntPtr oldBitmapHandle;
		/// <summary>
		/// The hook delegates are kept in fields so the garbage collector cannot reclaim them while
		/// native code still holds pointers to them.
		/// </summary>
		private HookProc keyboardHookProc;
		private HookProc mouseHookProc;
		private System.Threading.Timer timerAlphaUp;
		private TimerCallback timerCallbackAlphaUp;
		private System.Threading.Timer timerAlphaDown;
		private TimerCallback timerCallbackAlphaDown;
		/// <summary>
		/// The alpha currently shown. Only the fade callbacks change it while fading, and each
		/// holds fadeGate while doing so; redraws read it as the level to draw with.
		/// </summary>
		private byte desiredAlphaLevel = 255;
		/// <summary>
		/// Flag bits: 1 means the mouse is inside the vanish area, 2 means Ctrl is down, 3 means
		/// the fade-down timer is running, 4 means the fade-up timer is running, and 5 means the
		/// opacity slider just moved.
		/// </summary>
		private InterlockedInt32 interlockedBits;
		private AutoResetEvent fadeGate;
		private ResourceManager resourceManager;
		private ShotOnDesktop.ImageHolder shotImage;
		private Bitmap bitmap;
		private Graphics graphics;
		private ComposeShotMaster shotComposer;
		private SettingsDataSet shotSettings;
		/// <summary>
		/// rc64 is the 64x64 preview box in each slider panel. rc64diagram is a 56x40 screen map
		/// inside it, which the constructor moves to (7,7).
		/// </summary>
		private Rectangle rc64;
		private Rectangle rc64diagram;
		/// <summary>
		/// Set when mouse capture changes while the window's top is above the screen, so that only
		/// the next position change has its move stripped.
		/// </summary>
		private bool needToShow;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ContextMenuStrip contextMenuStrip;
		private System.Windows.Forms.ToolStripMenuItem resizeMenuItem;
		private System.Windows.Forms.ToolStripMenuItem composeImageMenuItem;
		private System.Windows.Forms.ToolStripMenuItem closeMenuItem;
		private System.Windows.Forms.ToolStripMenuItem exitMenuItem;
		private System.Windows.Forms.NotifyIcon shotNotifyIcon;
		private System.Windows.Forms.ToolStripMenuItem opacityLevelMenuItem;
		private System.Windows.Forms.ToolStripMenuItem settingsMenuItem;
		private System.Windows.Forms.ToolStripMenuItem topmostMenuItem;
		private System.Windows.Forms.ToolStripMenuItem autoStartMenuItem;
		private System.Windows.Forms.ToolStripMenuItem vanishDistanceMenuItem;
		private System.Windows.Forms.ToolStripMenuItem helpMenuItem;
		private System.Windows.Forms.ToolStripMenuItem feedbackMenuItem;
		private System.Windows.Forms.ToolStripMenuItem webPageMenuItem;
		private ToolStripControlHost resizeCtlHost;
		private ToolStripControlHost opacityCtlHost;
		private ToolStripControlHost distanceCtlHost;
		/// <summary>
		/// The opacity ceiling, from 1 to 255. It is a long so that Interlocked.Read and Exchange
		/// can share it between the UI thread and the timer threads.
		/// </summary>
		private long alphaLevel = 255;

		#region Application events

		public DislpayShotForm()
		{
			try
			{
				// Registered before anything else that can fail, so exceptions on the UI thread
				// reach OnThreadException.
				Application.ThreadException += new ThreadExceptionEventHandler(this.OnThreadException);
				InitializeComponent();
				interlockedBits.BitsValue = 0;
				desiredAlphaLevel = 255;
				alphaLevel = 255;

				// Created signaled, so the first fade tick passes the gate at once.
				fadeGate = new AutoResetEvent(true);

				rc64 = new Rectangle(3, 3, 64, 64);
				rc64diagram = new Rectangle(4, 4, 56, 40);
				rc64diagram.Offset(rc64.Location);
			}
			catch
			{
				// Releases what the base form already holds, then rethrows the original exception
				// to the caller.
				base.Dispose(true);
				throw;
			}
		}

		/// <summary>
		/// Called only from Dispose(true). It frees the drawing surface and the menu objects.
		/// </summary>
		private void ReleaseResources()
		{
			if (graphics != null)
			{
				graphics.Dispose();
			}
			if (bitmap != null)
			{
				bitmap.Dispose();
			}
			if (this.components != null)
			{
				this.components.Dispose();
			}
			// Mono's NotifyIcon does not join the components container, and the slider hosts sit in
			// drop-downs of their own, so they are disposed here too; left to their finalizers, they
			// reach for a display that is already closed.
			if (shotNotifyIcon != null)
			{
				shotNotifyIcon.Dispose();
			}
			if (resizeCtlHost != null)
			{
				resizeCtlHost.Dispose();
			}
			if (opacityCtlHost != null)
			{
				opacityCtlHost.Dispose();
			}
			if (distanceCtlHost != null)
			{
				distanceCtlHost.Dispose();
			}

		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DislpayShotForm));

			this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.composeImageMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.resizeMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.opacityLevelMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.vanishDistanceMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.settingsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.topmostMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.autoStartMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.helpMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.feedbackMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.webPageMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.closeMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.exitMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.shotNotifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
			contextMenuStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// contextMenuStrip
			// 
			this.contextMenuStrip.ImageScalingSize = new System.Drawing.Size(32, 32);
			this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.composeImageMenuItem,
				this.resizeMenuItem,
				this.opacityLevelMenuItem,
				this.vanishDistanceMenuItem,
				this.settingsMenuItem,
				this.helpMenuItem,
				this.closeMenuItem,
				this.exitMenuItem});
			this.contextMenuStrip.Name = "contextMenuStrip";
			this.contextMenuStrip.ShowItemToolTips = false;
			this.contextMenuStrip.Size = new System.Drawing.Size(182, 202);
			this.contextMenuStrip.Closed += new System.Windows.Forms.ToolStripDropDownClosedEventHandler(this.OnMenuClosed);
			// 
			// composeImageMenuItem
			// 
			this.composeImageMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.composeImageMenuItem.Name = "composeImageMenuItem";
			this.composeImageMenuItem.Size = new System.Drawing.Size(181, 22);
			this.composeImageMenuItem.Text = "Setup new shot";
			this.composeImageMenuItem.Click += new System.EventHandler(this.OnShotMenuClicked);
			// 
			// resizeMenuItem
			// 
			this.resizeMenuItem.Name = "resizeMenuItem";
			this.resizeMenuItem.Size = new System.Drawing.Size(181, 22);
			this.resizeMenuItem.Text = "Resize shot";
			this.resizeMenuItem.DropDownOpening += new System.EventHandler(this.OnResizeMenuDropDownOpening);
			// 
			// opacityLevelMenuItem
			// 
			this.opacityLevelMenuItem.Name = "opacityLevelMenuItem";
			this.opacityLevelMenuItem.Size = new System.Drawing.Size(181, 22);
			this.opacityLevelMenuItem.Text = "Opacity level";
			// 
			// vanishDistanceMenuItem
			// 
			this.vanishDistanceMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.vanishDistanceMenuItem.Name = "vanishDistanceMenuItem";
			this.vanishDistanceMenuItem.Size = new System.Drawing.Size(181, 22);
			this.vanishDistanceMenuItem.Text = "Vanish distance";
			this.vanishDistanceMenuItem.DropDownOpening += new System.EventHandler(this.OnVanishDistanceMenuDropDownOpening);
			// 
			// settingsMenuItem
			// 
			this.settingsMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.topmostMenuItem,
				this.autoStartMenuItem});
			this.settingsMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.settingsMenuItem.Name = "settingsMenuItem";
			this.settingsMenuItem.Size = new System.Drawing.Size(181, 22);
			this.settingsMenuItem.Text = "Settings";
			// 
			// topmostMenuItem
			// 
			this.topmostMenuItem.CheckOnClick = true;
			this.topmostMenuItem.Name = "topmostMenuItem";
			this.topmostMenuItem.Size = new System.Drawing.Size(197, 22);
			this.topmostMenuItem.Text = "Always on top";
			this.topmostMenuItem.CheckedChanged += new System.EventHandler(this.OnAlwaysOnTopMenuItemCheckedChanged);
			// 
			// autoStartMenuItem
			// 
			this.autoStartMenuItem.CheckOnClick = true;
			this.autoStartMenuItem.Name = "autoStartMenuItem";
			this.autoStartMenuItem.Size = new System.Drawing.Size(197, 22);
			this.autoStartMenuItem.Text = "Start at Windows logon";
			this.autoStartMenuItem.CheckedChanged += new System.EventHandler(this.OnAutoStartMenuItemOnCheckedChanged);
			// 
			// helpMenuItem
			// 
			this.helpMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.feedbackMenuItem,
				this.webPageMenuItem});
			this.helpMenuItem.Name = "helpMenuItem";
			this.helpMenuItem.Size = new System.Drawing.Size(181, 22);
			this.helpMenuItem.Text = "Help";
			// 
			// feedbackMenuItem
			// 
			this.feedbackMenuItem.Name = "feedbackMenuItem";
			this.feedbackMenuItem.Size = new System.Drawing.Size(210, 22);
			this.feedbackMenuItem.Text = "Send feedback";
			this.feedbackMenuItem.Click += new System.EventHandler(this.OnFeedbackMenuItemClick);
			// 
			// webPageMenuItem
			// 
			this.webPageMenuItem.Name = "webPageMenuItem";
			this.webPageMenuItem.Size = new System.Drawing.Size(210, 22);
			this.webPageMenuItem.Text = "ShotOnDesktop web page";
			this.webPageMenuItem.Click += new System.EventHandler(this.OnWebPageMenuItemClick);
			// 
			// closeMenuItem
			// 
			this.closeMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.closeMenuItem.Name = "closeMenuItem";
			this.closeMenuItem.Size = new System.Drawing.Size(181, 22);
			this.closeMenuItem.Text = "Close menu";
			this.closeMenuItem.Click += new System.EventHandler(this.OnCloseMenuClick);
			// 
			// exitMenuItem
			// 
			this.exitMenuItem.Name = "exitMenuItem";
			this.exitMenuItem.Size = new System.Drawing.Size(181, 22);
			this.exitMenuItem.Text = "Exit ShotOnDesktop";
			this.exitMenuItem.Click += new System.EventHandler(this.OnExitMenuClick);
			// 
			// shotNotifyIcon
			// 
			this.shotNotifyIcon.ContextMenuStrip = this.contextMenuStrip;
			this.shotNotifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("shotNotifyIcon.Icon")));
			this.shotNotifyIcon.Visible = true;
			// 
			// DislpayShotForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(418, 418);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "DislpayShotForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "ShotOnDesktop";
			this.Load += new EventHandler(this.OnLoad);
			this.Shown += new EventHandler(this.OnFormShown);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosing);
			contextMenuStrip.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// WinForms reads this when it creates the handle, so the layered style is present from the
		/// first handle on.
		/// </summary>
		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams cp = base.CreateParams;
				// The layered style makes Windows take the window's pixels from DrawToBitmap
				// rather than from paint messages.
				cp.ExStyle |= 0x00080000; // Set WS_EX_LAYERED on this control's handle.
				return cp;
			}
		}

		protected override void WndProc(ref Message m)
		{
			// Both bits must be on: the mouse is inside the vanish area and Ctrl is held.
			if (m.Msg == (int) WindowsMessage.WM_LBUTTONDOWN && interlockedBits.IsBitOn(1) && interlockedBits.IsBitOn(2))
			{
				// Mouse is over the form and ctrl is held: we compose window message 
				// WM_NCLBUTTONDOWN with argument HTCAPTION and send it to our window
				// so the user can drag it
				// Windows treats a left press on HTCAPTION as a press on the title bar, so it
				// starts its own move loop even though the form has no border.
				NativeMethods.SendMessage(this.Handle, (uint) WindowsMessage.WM_NCLBUTTONDOWN, 
					(IntPtr) NativeConstants.HTCAPTION, 0);
			}
			else
			{
				// This only applies while the window's top edge is above the screen. A capture
				// change arms needToShow, and the next WM_WINDOWPOSCHANGING gets SWP NOMOVE
				// written back into its WINDOWPOS. needToShow is then cleared, so only that one
				// position change is blocked.
				if (this.Top < 0)
				{ 
					if (m.Msg == (int) WindowsMessage.WM_CAPTURECHANGED)
					{
						needToShow = true;
					}
					if (m.Msg == (int) WindowsMessage.WM_WINDOWPOSCHANGING && needToShow)
					{ 
						// Keep the window from being moved
						WINDOWPOS winpos = (WINDOWPOS) Marshal.PtrToStructure(m.LParam, typeof(WINDOWPOS));
						winpos.flags |= (uint) SWP.NOMOVE ;
						Marshal.StructureToPtr(winpos, m.LParam, true);
						needToShow = false;
					}
				}

				// The layered window draws itself, background erasing is skipped. WM_PAINT goes on
				// to the base, which validates it; Mono repeats a paint that is not validated.
				if (m.Msg == 0x14)
				{
					return;
				}

				base.WndProc(ref m);
			}
		}

		#region Event/Delegate handle methods

		private void OnLoad(object sender, EventArgs e)
		{
			mouseHookProc = new HookProc(this.MouseHookProc);
			// Installs a global low-level mouse hook (thread id 0). Low-level hook callbacks run
			// on the installing thread, which is the UI thread here, so MouseHookProc may read
			// controls directly.
			mouseHookId = Emulation.SetWindowsHookEx(
				HookType.WH_MOUSE_LL,
				mouseHookProc,
				Marshal.GetHINSTANCE(Assembly.GetExecutingAssembly().GetModules()[0]),
				0);

			keyboardHookProc = new HookProc(this.KeyboardHookProc);
			keyboardHookId = Emulation.SetWindowsHookEx(
				HookType.WH_KEYBOARD_LL,
				keyboardHookProc,
				Marshal.GetHINSTANCE(Assembly.GetExecutingAssembly().GetModules()[0]),
				0);

			shotSettings = new SettingsDataSet("ShotOnDesktopConfig");
			// Only saved settings change the opacity. Without them, the ceiling and the starting
			// alpha both stay at 255.
			if (shotSettings.Load())
			{
				alphaLevel = shotSettings.GetOpacity();
				desiredAlphaLevel = (byte) alphaLevel;
				// AlphaAccelerator receives the ceiling; its GetDelay and GetStep set the pace of
				// both fades.
				AlphaAccelerator.SetLevel((byte) alphaLevel);
			}
		
			timerCallbackAlphaUp = new TimerCallback(this.AlphaUpProc);
			// Both timers start disabled, with an infinite due time. Only CheckMouseCondition starts them.
			timerAlphaUp = new System.Threading.Timer(timerCallbackAlphaUp, this, Timeout.Infinite, Timeout.Infinite);
			timerCallbackAlphaDown = new TimerCallback(this.AlphaDownProc);
			timerAlphaDown = new System.Threading.Timer(timerCallbackAlphaDown, this, Timeout.Infinite, Timeout.Infinite);
		}

		private void OnFormShown(Object sender, EventArgs e)
		{
			// Load initial shape
			resourceManager = new ResourceManager("ShotOnDesktop.ShotOnDesktop", Assembly.GetExecutingAssembly());
			Bitmap optBitmap = null;
			if (shotSettings.IsLoaded() == true)
			{
				// Location and size are restored before the bitmap is created, so the bitmap
				// matches the restored client area.
				this.DesktopLocation = shotSettings.GetLocation();
				this.Size = shotSettings.GetSize();
				this.shotImage = new ShotOnDesktop.ImageHolder(shotSettings.GetFileName(),
					shotSettings.GetFrameFileName(),
					shotSettings.GetCaption());

				bitmap = new Bitmap(this.ClientRectangle.Width, this.ClientRectangle.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

				Size sz = bitmap.Size;
				Point pt = new Point(0, 0);
				Rectangle rc = new Rectangle(pt, sz);
				// A saved shot that can no longer be drawn falls back to the built-in
				// FirstImage.
				if (!shotImage.Draw(rc))
				{
					// Failed to restore from saved settings
					optBitmap = (Bitmap) resourceManager.GetObject("FirstImage");
					shotImage = new ShotOnDesktop.ImageHolder(optBitmap);
				}
					
			}
			else
			{
				optBitmap = (Bitmap) resourceManager.GetObject("FirstImage");
				shotImage = new ShotOnDesktop.ImageHolder(optBitmap);
				bitmap = new Bitmap(this.ClientRectangle.Width, this.ClientRectangle.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			}

			// The surface is cleared to fully transparent black, so pixels the picture does not
			// cover stay see-through in the layered window.
			this.graphics = Graphics.FromImage(bitmap);
			Color clr = Color.FromArgb(0x00000000);
			this.graphics.Clear(clr);
			Size size = bitmap.Size;
			Point point = new Point(0, 0);
			Rectangle rectangle = new Rectangle(point, size);
			// If Draw succeeds, its ResizedImage is copied unscaled at AdjustedArea and then
			// pushed to the window at the current alpha. If it fails, the window keeps no picture.
			if (shotImage.Draw(rectangle))
			{
				Rectangle offScreenRect = shotImage.AdjustedArea;
				this.graphics.DrawImageUnscaled(shotImage.ResizedImage, offScreenRect);
				DrawToBitmap( bitmap, (byte) desiredAlphaLevel );
			}

			// The screen is taken once here and used for the maxima of both the resize and
			// distance sliders.
			Screen screen = null;

			{
				var resizePanel = new Panel();
				MenuPanelStyler.Apply(resizePanel);
				resizePanel.Size = new Size(324, 70);
				var resizeLabel  = new Label() { Location = new Point(70 , 3), Size = new System.Drawing.Size(250, 17),
					AutoSize = false, TextAlign = ContentAlignment.MiddleCenter };
				// The label is added first and the trackbar second. Every handler below relies on
				// Controls[0] being the label and Controls[1] the trackbar.
				resizePanel.Controls.Add(resizeLabel);

				screen = Screen.FromControl(this);
				
				// TrackBar requires Value to lie between Minimum and Maximum. The range runs from
				// 128 up to the working-area height, and the value starts at the current bitmap
				// width.
				var resizeTrackbar = new TrackBar()
				{
					Orientation = Orientation.Horizontal,
					TickStyle = TickStyle.Both,
					Minimum = 128,
					Maximum = screen.WorkingArea.Height,
					Value = this.bitmap.Width,
					Location = new Point(70, 21),
					Size = new System.Drawing.Size(250, 45),
					SmallChange = 20, 
					TickFrequency = 20,
					LargeChange = 100
				};
				resizeTrackbar.ValueChanged += new System.EventHandler(this.ResizeTrackBarChanged);
				
				// The same number is shown for both dimensions because resizing sets width and
				// height alike.
				resizeLabel.Text = resourceManager.GetString("BoundsTextStart") + " " 
				+ resizeTrackbar.Value.ToString() + resourceManager.GetString("BoundsDividerText") + resizeTrackbar.Value.ToString() + " " 
				+ resourceManager.GetString("BoundsTextEnd");

				resizePanel.Controls.Add(resizeTrackbar);
				resizePanel.Paint += new PaintEventHandler(this.ResizePictureBoxPaint);

				this.resizeCtlHost = new ToolStripControlHost(resizePanel);
				var toolStripResizeDropDown = new ToolStripDropDown();
				toolStripResizeDropDown.Items.Add( this.resizeCtlHost );
				resizeMenuItem.DropDown = toolStripResizeDropDown;
				this.resizeMenuItem.DropDownItems.Add( this.resizeCtlHost );
			}

			{
				var opacityPanel = new Panel();
				MenuPanelStyler.Apply(opacityPanel);
				opacityPanel.Size = new Size(324, 70);
				var opacityLabel = new Label() { Location = new Point(70 , 3), Size = new System.Drawing.Size(250, 17),
					AutoSize = false, TextAlign = ContentAlignment.MiddleCenter };
				opacityPanel.Controls.Add( opacityLabel );

				// The minimum is 1, so the ceiling can never be 0 and a fade-up always makes the
				// shot at least faintly visible.
				var opacityTrackbar = new TrackBar()
				{
					Orientation = Orientation.Horizontal,
					TickStyle = TickStyle.Both,
					Minimum = 1,
					Maximum = 255,
					Value = (Int32) Interlocked.Read(ref alphaLevel),
					Location = new Point(70, 21),
					Size = new System.Drawing.Size(250, 45),
					SmallChange = 2, 
					TickFrequency = 25,
					LargeChange = 25
				};
				
				// Integer percentage of the maximum; for example, 128 gives 12800 / 255 = 50.
				int lvl = (opacityTrackbar.Value * 100) / opacityTrackbar.Maximum;
				opacityLabel.Text = resourceManager.GetString("OpacityTextStart") + " " 
					+ lvl.ToString() + resourceManager.GetString("OpacityTextEnd");

				opacityTrackbar.ValueChanged += new System.EventHandler(this.AlphaTrackBarChanged);
				opacityPanel.Controls.Add(opacityTrackbar);
				opacityPanel.Paint += new PaintEventHandler(this.OpacityPanelPaint);

				this.opacityCtlHost = new ToolStripControlHost(opacityPanel);
				var toolStripOpacityDropDown = new ToolStripDropDown();
				toolStripOpacityDropDown.Items.Add( this.opacityCtlHost );
				this.opacityLevelMenuItem.DropDown = toolStripOpacityDropDown;
			}

			{
				var distancePanel = new Panel();
				MenuPanelStyler.Apply(distancePanel);
				distancePanel.Size = new Size(324, 70);
				var distanceLabel = new Label() { Location = new Point(70 , 3), Size = new System.Drawing.Size(250, 17),
					AutoSize = false, TextAlign = ContentAlignment.MiddleCenter };
				distancePanel.Controls.Add(distanceLabel);

				// A saved distance larger than the current work area is clipped by Math.Min,
				// because the TrackBar rejects a Value above Maximum.
				var distanceTrackbar = new TrackBar()
				{
					Orientation = Orientation.Horizontal,
					TickStyle = TickStyle.Both,
					Minimum = 0,
					Maximum = screen.WorkingArea.Height,
					Value = Math.Min(shotSettings.GetDistance(), screen.WorkingArea.Height),
					Location = new Point(70, 21),
					Size = new System.Drawing.Size(250, 45),
					SmallChange = 10, 
					TickFrequency = 100,
					LargeChange = 100
				};
				
				distanceLabel.Text = resourceManager.GetString("DistanceTextStart") + " " 
					+ distanceTrackbar.Value.ToString() + " " + resourceManager.GetString("BoundsTextEnd");

				distanceTrackbar.ValueChanged += new System.EventHandler(this.DistanceTrackBarChanged);
				distancePanel.Controls.Add(distanceTrackbar);
				distancePanel.Paint += new PaintEventHandler(this.DistancePanelPaint);

				this.distanceCtlHost = new ToolStripControlHost(distancePanel);
				var distanceResizeDropDown = new ToolStripDropDown();
				distanceResizeDropDown.Items.Add( this.distanceCtlHost );
				this.vanishDistanceMenuItem.DropDown = distanceResizeDropDown;
			}


			// In the saved preferences word, bit 0 is "always on top". When the bit is on, setting
			// Checked raises CheckedChanged, which applies TopMost.
			InterlockedInt32 settings = new InterlockedInt32();
			settings.BitsValue = shotSettings.GetPreferences();
			topmostMenuItem.Checked = settings.IsBitOn(0);
			// Autostart state is read from the registry rather than from the saved settings.
			// Checking the item rewrites the same registry value through its handler.
			autoStartMenuItem.Checked  = IsAppInAutoStart();
		}

		#endregion
	
		#region Hooking methods

		/// <summary>
		/// Mouse inside, Ctrl up, menu hidden and no slider change together mean fade down; any
		/// other state means fade up. Bits 3 and 4 mark which timer runs, so an already running
		/// timer is not rescheduled. For example, with the mouse inside, pressing Ctrl stops the
		/// down timer and starts the up timer.
		/// </summary>
		private void CheckMouseCondition()
		{
			if (interlockedBits.IsBitOn(1)) // Mouse is over the form
			{
				if (interlockedBits.IsBitOn(2) == false && contextMenuStrip.Visible == false && interlockedBits.IsBitOn(5) == false) // if ctrl isn't pressed >> make transparent 
				{
					if (interlockedBits.IsBitOn(4))
					{
						// Change(Infinite, 0) stops the timer without disposing it.
						timerAlphaUp.Change(Timeout.Infinite, 0);
						interlockedBits.SetOn(4, false);
					}

					if (interlockedBits.IsBitOn(3) == false)
					{
						interlockedBits.SetOn(3, true);
						// Due time and period are both AlphaAccelerator's delay, so ticks repeat
						// at that interval until a callback or this method stops them.
						timerAlphaDown.Change(AlphaAccelerator.GetDelay(), AlphaAccelerator.GetDelay());
					}
				}
				else
				{
					if (interlockedBits.IsBitOn(3))
					{
						timerAlphaDown.Change(Timeout.Infinite, 0);
						interlockedBits.SetOn(3, false);
					}
					// After a slider change, bit 4 is cleared so the up timer is restarted even if
					// it was running. The new ceiling then takes effect even while the shot is
					// already fully shown.
					if (interlockedBits.IsBitOn(5))
					{
						interlockedBits.SetOn(5, false);
						interlockedBits.SetOn(4, false);
					}
					if (interlockedBits.IsBitOn(4) == false)
					{
						interlockedBits.SetOn(4, true);
						timerAlphaUp.Change(AlphaAccelerator.GetDelay(), AlphaAccelerator.GetDelay());
					}
				}
			}
			else // Mouse isn't over the form
			{
				if (interlockedBits.IsBitOn(3))
				{
					timerAlphaDown.Change(Timeout.Infinite, 0);
					interlockedBits.SetOn(3, false);
				}
				if (interlockedBits.IsBitOn(5))
				{
					interlockedBits.SetOn(5, false);
					interlockedBits.SetOn(4, false);
				}
				if (interlockedBits.IsBitOn(4) == false)
				{
					interlockedBits.SetOn(4, true);
					timerAlphaUp.Change(AlphaAccelerator.GetDelay(), AlphaAccelerator.GetDelay());
				}
			}
		}


		private int MouseHookProc(int code, int wParam, IntPtr lParam)
		{
			Panel panel = null;
			TrackBar trackbar = null;
			
			// Every low-level mouse event passes through here, including moves that happen outside
			// this window.
			MSLLHOOKSTRUCT hookStruct = (MSLLHOOKSTRUCT) Marshal.PtrToStructure(lParam, typeof(MSLLHOOKSTRUCT));
			// shotImage is assigned in OnFormShown; events arriving earlier are only passed on.
			if (code >= 0 && shotImage != null)
			{
				Rectangle rect = shotImage.AdjustedArea;
				panel = (Panel) distanceCtlHost.Control;
				trackbar = (TrackBar) panel.Controls[1];
				// The shot area grows by the distance slider's value on each side. For example, an
				// area of 0,0,418,418 with distance 50 becomes -50,-50,518,518 before conversion
				// to screen coordinates.
				rect.Inflate(trackbar.Value, trackbar.Value);
				Rectangle rc = this.RectangleToScreen(rect);
				// Mouse entered or left the vanish area
				bool mouseInRect = rc.Contains(hookStruct.pt.x, hookStruct.pt.y);
				// The conditions are re-evaluated only when the mouse crosses the area's edge, not
				// on every move.
				if (interlockedBits.IsBitOn(1) != mouseInRect)
				{
					interlockedBits.SetOn(1, mouseInRect);
					CheckMouseCondition();
				}
			}
			
			// Every event is passed on to the next hook, whatever the outcome.
			return Emulation.CallNextHookEx(mouseHookId, code, wParam, lParam);
		}

		private int KeyboardHookProc(int code, int wParam, IntPtr lParam)
		{
			KBDLLHOOKSTRUCT hookStruct = (KBDLLHOOKSTRUCT) Marshal.PtrToStructure(lParam, typeof(KBDLLHOOKSTRUCT));
			
			if (code >= 0)
			{
				// The generic, left and right Ctrl codes all count. The SYS variants cover Ctrl
				// pressed together with Alt.
				if ( hookStruct.vkCode == (int) VirtualKeyCodes.VK_CONTROL
					|| hookStruct.vkCode == (int) VirtualKeyCodes.VK_LCONTROL
					|| hookStruct.vkCode == (int) VirtualKeyCodes.VK_RCONTROL) 
				{
					if (wParam == NativeConstants.WM_KEYDOWN || wParam == NativeConstants.WM_SYSKEYDOWN) 
					{
						// Held-key auto-repeat sends repeated key-downs; the bit check lets only
						// the first one reach CheckMouseCondition.
						if (interlockedBits.IsBitOn(2) == false) 
						{
							interlockedBits.SetOn(2, true);
							CheckMouseCondition();
						}
						
					}
					if (wParam == NativeConstants.WM_KEYUP || wParam == NativeConstants.WM_SYSKEYUP) 
					{
						if(interlockedBits.IsBitOn(2)) 
						{
							interlockedBits.SetOn(2, false);
							CheckMouseCondition();
						}
						
					}
				}
			}
			
			return Emulation.CallNextHookEx(keyboardHookId, code, wParam, lParam);
		}

		/// <summary>
		/// Runs on a thread-pool thread. It raises desiredAlphaLevel toward the ceiling by one step
		/// per tick.
		/// </summary>
		private void AlphaUpProc(Object obj)
		{
			long ceiling;

			// Pool threads are reused and a thread's Name can be set only once, hence the null
			// check.
			if (Thread.CurrentThread.Name == null) Thread.CurrentThread.Name = "ProcessAlphaUp Thread";

			// fadeGate resets itself as a tick passes it, so only one of the two fade callbacks changes
			// desiredAlphaLevel at a time. A tick that cannot get it within twice the delay is skipped.
			if (fadeGate.WaitOne(AlphaAccelerator.GetDelay() * 2) == false)
			{
				return ;
			}

			ceiling = Interlocked.Read(ref alphaLevel);
			if (desiredAlphaLevel == (byte)ceiling)
			{
				// The timer may already be disposed by OnFormClosing while this tick was queued.
				try { timerAlphaUp.Change(Timeout.Infinite, 0); } catch (ObjectDisposedException) {}
			}
			else if (((byte)ceiling - desiredAlphaLevel) < AlphaAccelerator.GetStep() || desiredAlphaLevel > (byte)ceiling)
			{
				desiredAlphaLevel = (byte) ceiling;
			}
			else
			{
				// This branch is reached only when the gap is at least one step, so the sum stays
				// at most the ceiling and cannot overflow the byte. For example, level 100 with
				// step 30 gives 130.
				desiredAlphaLevel = (byte) (desiredAlphaLevel + AlphaAccelerator.GetStep());
			}
			ChangeOpacity();

			// The gate is released only after ChangeOpacity, which blocks until the UI thread has
			// redrawn, so the two fades never interleave their steps.
			fadeGate.Set();
			Thread.Sleep(0);
		}

		/// <summary>
		/// The mirror of AlphaUpProc: it lowers desiredAlphaLevel toward 0 through the same gate.
		/// </summary>
		private void AlphaDownProc(Object obj)
		{
			if (Thread.CurrentThread.Name == null) Thread.CurrentThread.Name = "ProcessAlphaDown Thread";

			if (fadeGate.WaitOne(AlphaAccelerator.GetDelay() * 2) == false)
			{
				return ;
			}

			if (desiredAlphaLevel == 0)
			{
				try { timerAlphaDown.Change(Timeout.Infinite, 0); } catch (ObjectDisposedException) {}
			}
			else if (desiredAlphaLevel < AlphaAccelerator.GetStep())
			{
				desiredAlphaLevel = 0;
			}
			else
			{
				desiredAlphaLevel = (byte) (desiredAlphaLevel - AlphaAccelerator.GetStep());
			}
			ChangeOpacity();

			fadeGate.Set();
			Thread.Sleep(0);
		}

		/// <summary>
		/// Called on timer threads. Invoke runs this same method synchronously on the UI thread,
		/// which then applies desiredAlphaLevel.
		/// </summary>
		public void ChangeOpacity()
		{
			if (this.InvokeRequired)
			{
				try
				{
					// Exceptions from Invoke, such as one raised when the handle is gone during
					// closing, are swallowed so the timer thread keeps running.
					this.Invoke(new TransparencyDelegate(this.ChangeOpacity));
				}
				catch (Exception)
				{}
			}
			else
			{
				this.ApplyOpacity(desiredAlphaLevel);
			}
		}


		/// <summary>
		/// The order is: unhook, then stop and dispose the timers, then gather state and save.
		/// </summary>
		private void OnFormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			if (keyboardHookId != 0) 
			{
				Emulation.UnhookWindowsHookEx(keyboardHookId);
			}
			if (mouseHookId != 0) 
			{
				Emulation.UnhookWindowsHookEx(mouseHookId);
			}

			// Stop alpha timers
			timerAlphaUp.Change(Timeout.Infinite, 0);
			timerAlphaDown.Change(Timeout.Infinite, 0);
			// The timers are stopped before they are disposed, so no further fade ticks are
			// queued; a tick already queued still runs, and leaves the disposed timer alone.
			if (timerAlphaUp != null) timerAlphaUp.Dispose();
			if (timerAlphaDown != null) timerAlphaDown.Dispose();

			InterlockedInt32 settings = new InterlockedInt32();
			// Bit 0 stores TopMost and bit 1 stores whether the form is hidden from the taskbar.
			// OnFormShown reads bit 0 back.
			settings.SetOn(0, this.TopMost);
			settings.SetOn(1, ShowInTaskbar == false);

			Panel panel = (Panel) distanceCtlHost.Control;
			TrackBar distanceTrackBar = (TrackBar)  panel.Controls[1];

			// The saved opacity is the slider ceiling, not the level currently faded to.
			long lvl = Interlocked.Read(ref alphaLevel);
			shotSettings.SetAppSettings(this, (byte) lvl, distanceTrackBar.Value, (byte) settings.BitsValue);

			shotSettings.SetCurrentImage(this.shotImage);

			shotSettings.Save();
		}

		private void OnExitMenuClick(object sender, EventArgs e)
		{
			Close();
		}

		#region Menu click handlers

		private void OnShotMenuClicked(object sender, EventArgs e)
		{
			// shotComposer is non-null only while its modal dialog is open. A click arriving then
			// brings that dialog forward instead of opening a second one.
			if (shotComposer != null)
			{
				shotComposer.Activate();
			}
			else
			{
				shotComposer = new ComposeShotMaster(this.shotImage, this.contextMenuStrip.Bounds.Location);
				
				DialogResult result = shotComposer.ShowDialog();
				if (result == DialogResult.OK)
				{
					// Take over new shot
					shotImage.Copy(shotComposer.ShotMasterData);
					
					Size size = bitmap.Size;
					Point point = new Point(0, 0);
					Rectangle rect = new Rectangle(point, size);
					// The new shot is laid out at the current bitmap size. The surface is cleared
					// and redrawn only when Redraw succeeds; otherwise the old picture stays.
					if (shotImage.Redraw(rect))
					{
						Color clr = Color.FromArgb(0x00000000);
						this.graphics.Clear(clr);
						Rectangle offScreenRect = shotImage.AdjustedArea;
						this.graphics.DrawImageUnscaled(shotImage.ResizedImage, offScreenRect);
						DrawToBitmap(bitmap, (byte) desiredAlphaLevel);
					}
				}

				// The composer is disposed and cleared whatever the dialog result was.
				shotComposer.Dispose();
				shotComposer = null;
			}
		}

		private void AlphaTrackBarChanged(object sender, EventArgs e)
		{
			Panel panel = null;
			Label opacityLabel = null;
			TrackBar opacityTrackBar = null;

			panel = (Panel) opacityCtlHost.Control;
			opacityLabel = (Label) panel.Controls[0];
			opacityTrackBar = (TrackBar) panel.Controls[1];
			int new_value = opacityTrackBar.Value;
			// This becomes the new fade ceiling. The fade-up timer moves the shown level to it,
			// dropping straight down when the new ceiling is lower.
			Interlocked.Exchange(ref alphaLevel, new_value);
			Int64 ceiling = Interlocked.Read(ref alphaLevel);
			
			AlphaAccelerator.SetLevel((byte) ceiling);
			
			// notify that we're changing transparency outside of timer events
			// to avoid write vs. write conflict
			interlockedBits.SetOn(5, true);
			CheckMouseCondition();

			int lvl = (new_value * 100) / opacityTrackBar.Maximum;
			opacityLabel.Text = resourceManager.GetString("OpacityTextStart") + " " 
				+ lvl.ToString() + resourceManager.GetString("OpacityTextEnd");

			panel.Invalidate();
		}


		private void ResizeTrackBarChanged(object sender, EventArgs e)
		{
			Panel panel = null;
			Label resizeLabel = null;
			TrackBar resizeTrackBar = null;

			panel = (Panel) resizeCtlHost.Control;
			resizeLabel = (Label) panel.Controls[0];
			resizeTrackBar = (TrackBar) panel.Controls[1];

			int new_value = resizeTrackBar.Value;
			// The value is rounded down to an even number, for example 301 becomes 300. The
			// inflate below then splits the change evenly: 418 to 300 gives (300 - 418) / 2 = -59
			// per side, which keeps the centre fixed.
			new_value = new_value >> 1;
			new_value = new_value << 1;

			// No change is made when the even value equals the current width, which is the case
			// when the drop-down sets the slider to the current width on opening.
			if (new_value == this.bitmap.Width)
			{
				return ;
			}
			
			// The label shows the raw slider value, not the rounded even one.
			resizeLabel.Text = resourceManager.GetString("BoundsTextStart") + " " 
				+ resizeTrackBar.Value.ToString() + resourceManager.GetString("BoundsDividerText") + resizeTrackBar.Value.ToString() + " " 
				+ resourceManager.GetString("BoundsTextEnd");

			// The old surface is freed before the window is resized, and a new one is created at
			// the new client size.
			if (this.graphics != null) 
			{
				graphics.Dispose();
				graphics = null;
			}
			if (bitmap != null) 
			{
				bitmap.Dispose();
				bitmap = null;
			}
			
			Rectangle rc = this.DesktopBounds;
			rc.Inflate((new_value - this.Width) / 2, (new_value - this.Height) / 2);
			this.DesktopBounds = rc;
			
			this.bitmap = new Bitmap(this.ClientRectangle.Width, this.ClientRectangle.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			
			this.graphics = Graphics.FromImage(bitmap);
			Color clr = Color.FromArgb(0x00000000);
			this.graphics.Clear(clr);
			Size bitmapsz = bitmap.Size;
			Point bmppoint = new Point(0, 0);
			Rectangle bitmaprect = new Rectangle(bmppoint, bitmapsz);
			if (shotImage.Redraw(bitmaprect))
			{
				Rectangle offscreenrect = shotImage.AdjustedArea;
				this.graphics.DrawImageUnscaled(shotImage.ResizedImage, offscreenrect);
				DrawToBitmap(bitmap, (byte) desiredAlphaLevel );
			}
			panel.Invalidate();
		}

		private void OnResizeMenuDropDownOpening(Object sender, EventArgs e)
		{
			Panel panel = null;
			Label resizeLabel = null;
			TrackBar resizeTrackBar = null;

			Screen screen = Screen.FromControl(this);
			panel = (Panel) resizeCtlHost.Control;
			resizeLabel = (Label) panel.Controls[0];
			resizeTrackBar= (TrackBar) panel.Controls[1];
			
			// The maximum follows the current working-area height, rounded down to an even number;
			// for example, 1041 becomes 1040.
			resizeTrackBar.Maximum = screen.WorkingArea.Height;
			resizeTrackBar.Maximum = resizeTrackBar.Maximum >> 1;
			resizeTrackBar.Maximum = resizeTrackBar.Maximum << 1;
			// Setting Value raises ValueChanged, and ResizeTrackBarChanged returns early when the
			// value equals the bitmap width.
			resizeTrackBar.Value = this.Width;
			resizeLabel.Text = resourceManager.GetString("BoundsTextStart") + " " 
				+ resizeTrackBar.Value.ToString() + resourceManager.GetString("BoundsDividerText") + resizeTrackBar.Value.ToString() + " " 
				+ resourceManager.GetString("BoundsTextEnd");
		}

		private void DistanceTrackBarChanged(object sender, EventArgs e)
		{
			Panel panel = null;
			Label distanceLabel = null;
			TrackBar distanceTrackBar = null;

			panel = (Panel) distanceCtlHost.Control;
			distanceLabel = (Label) panel.Controls[0];
			distanceTrackBar = (TrackBar) panel.Controls[1];

			// Only the label and the preview change. MouseHookProc reads the slider's value on
			// each event, so there is no stored copy to update.
			int lvl = distanceTrackBar.Value;
			distanceLabel.Text = resourceManager.GetString("DistanceTextStart") + " " 
				+ lvl.ToString() + " " + resourceManager.GetString("BoundsTextEnd");

			panel.Invalidate();
		}

		private void OnVanishDistanceMenuDropDownOpening(Object sender, EventArgs e)
		{
			Screen screen = Screen.FromControl(this);
			Panel panel = null;
			TrackBar distanceTrackBar = null;

			panel = (Panel) distanceCtlHost.Control;
			distanceTrackBar= (TrackBar) panel.Controls[1];
			// The value is clipped before the maximum is lowered, so it already lies inside the
			// new range when Maximum is set.
			distanceTrackBar.Value = Math.Min(distanceTrackBar.Value, screen.WorkingArea.Height);
			distanceTrackBar.Maximum = screen.WorkingArea.Height;
		}

		private void OnCloseMenuClick(object sender, EventArgs e)
		{
			this.contextMenuStrip.Close();
		}

		private void OnMenuClosed(object sender, ToolStripDropDownClosedEventArgs e)
		{
			// Menu visibility is one of the fade conditions, so closing the menu can start a
			// fade-out while the mouse is over the shot.
			CheckMouseCondition();
		}

		#endregion

		#region Panel paint handlers
		
		private void DrawClosedShotPicture(PaintEventArgs e)
		{
			Bitmap img = (Bitmap) resourceManager.GetObject("display64");
			e.Graphics.DrawImageUnscaled(img, this.rc64);
			img.Dispose();
		}

		/// <summary>
		/// Draws a small map of the work area showing where the shot sits, plus a green outline
		/// grown by new_value. The resize panel passes 0, so its outline is the shot's own bounds.
		/// </summary>
		private void DrawOpenedShotPicture(PaintEventArgs e, int new_value)
		{
			e.Graphics.SetClip(this.rc64diagram);
			Screen screen = Screen.FromControl(this);

			// Calculate scale

			double dx = (double) this.rc64diagram.Width / (double) screen.WorkingArea.Width;
			double dy = (double) this.rc64diagram.Height / (double) screen.WorkingArea.Height;

			RectangleF rcf = new RectangleF(
				(float) ((DesktopLocation.X - screen.WorkingArea.X) * dx), 
				(float) ((DesktopLocation.Y - screen.WorkingArea.Y) * dy), 
				(float) (this.Width * dx),
				(float) (this.Height * dy));
			
			rcf.Offset(rc64diagram.Location);

			e.Graphics.DrawImage(bitmap, rcf);
			
			double w = new_value * dx;
			double h = new_value * dy;
			rcf.Inflate((float) w, (float) h);
			e.Graphics.DrawRectangle(Pens.LimeGreen, Rectangle.Round(rcf));
		}

		private void ResizePictureBoxPaint(object sender, PaintEventArgs e)
		{
			DrawClosedShotPicture(e);
			
			DrawOpenedShotPicture(e, 0);
		}

		private void OpacityPanelPaint(object sender, PaintEventArgs e)
		{
			Panel panel = null;
			TrackBar opacityTrackBar = null;

			panel = (Panel) opacityCtlHost.Control;
			opacityTrackBar = (TrackBar) panel.Controls[1];
             
			// create a color matrix object  
			ColorMatrix matrix = new ColorMatrix();
			
			// set the oppacity 
			matrix.Matrix33 = (float) ((double) opacityTrackBar.Value / opacityTrackBar.Maximum);
			
			// create image attributes  
			ImageAttributes attributes = new ImageAttributes();
			
			// set the color(opacity) of the image  
			attributes.SetColorMatrix(matrix);
			// The whole shot bitmap is scaled into the 64x64 preview box with that alpha.
			e.Graphics.DrawImage(bitmap, rc64, 0, 0, bitmap.Width, bitmap.Height, GraphicsUnit.Pixel, attributes);
			attributes.Dispose();
		}

		private void DistancePanelPaint(object sender, PaintEventArgs e)
		{
			Panel panel = null;
			TrackBar distanceTrackBar = null;

			DrawClosedShotPicture(e);

			panel = (Panel) distanceCtlHost.Control;
			distanceTrackBar = (TrackBar) panel.Controls[1];

			DrawOpenedShotPicture(e, distanceTrackBar.Value);
		}
		
		#endregion

		private void OnAlwaysOnTopMenuItemCheckedChanged(object sender, EventArgs e)
		{
			this.TopMost = this.topmostMenuItem.Checked;
		}

		private Boolean IsAppInAutoStart()
		{
			// The Run key under the current user. Autostart counts as on only if the value matches
			// this executable's path, compared without regard to case.
			RegistryKey registryKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", true);
			if (null == registryKey) return false;

			String loc = (String) registryKey.GetValue("ShotOnDesktop");
			registryKey.Close();
			return loc != null 
				&& loc.Length > 0 
				&& loc.ToLowerInvariant () == Application.ExecutablePath.ToLowerInvariant ();
		}

		/// <summary>
		/// Writes this executable's path to the Run value, or deletes the value. Exceptions, such
		/// as deleting a value that does not exist, are swallowed, and the key is closed either
		/// way.
		/// </summary>
		private void SetAppAutoStart(Boolean bStart)
		{
			RegistryKey registryKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", true);
			if (null == registryKey) return ;
			try
			{
				if (bStart) 
				{
					registryKey.SetValue("ShotOnDesktop", Application.ExecutablePath);
				}
				else
				{
					registryKey.DeleteValue("ShotOnDesktop");
				}
			}
			catch (Exception)
			{
			}
			registryKey.Close();
		}

		private void OnAutoStartMenuItemOnCheckedChanged(object sender, EventArgs e)
		{
			SetAppAutoStart(this.autoStartMenuItem.Checked);
		}

		private void OnWebPageMenuItemClick(object sender, EventArgs e)
		{
			// Hands the resource string to Process.Start for the system to open.
			System.Diagnostics.Process.Start(resourceManager.GetString ("WebSiteLink"));
		}

		private void OnFeedbackMenuItemClick(object sender, EventArgs e)
		{
			// The mail-to and subject resource strings are joined into one string for
			// Process.Start.
			System.Diagnostics.Process.Start(resourceManager.GetString ("FeedbackMailTo") + 
				resourceManager.GetString ("FeedbackSubj"));
		}
		#endregion

		/// <summary>
		/// The result starts as Yes, so if the message box or the log write throws, for example
		/// because resourceManager is still unset before OnFormShown, the finally block still exits
		/// the application.
		/// </summary>
		public void OnThreadException(object sender, System.Threading.ThreadExceptionEventArgs t)
		{
			System.Windows.Forms.DialogResult result = System.Windows.Forms.DialogResult.Yes;
			try
			{
				result = System.Windows.Forms.MessageBox.Show(resourceManager.GetString("FatalText"), 
					resourceManager.GetString("FatalCaption"), 
					System.Windows.Forms.MessageBoxButtons.YesNo, 
					System.Windows.Forms.MessageBoxIcon.Stop);
				// Appends a crash record to a log file in the startup folder.
				System.IO.File.AppendAllText(Application.StartupPath + "\\ShotOnDesktop-crash.log", "Time: " 
					+ Convert.ToString(DateTime.Now) + "\n"
					+ "Assembly version: " + Assembly.GetExecutingAssembly().GetName().Version.ToString() + "\n\n"
					+ "Exception source: "+ t.Exception.Source + "\n"
					+ "Exception: " + t.Exception.ToString() + "\n"
					+ "Stack trace: " + t.Exception.StackTrace + "\n\n");
			}
			finally
			{
				if (result == System.Windows.Forms.DialogResult.Yes)
				{
					Application.Exit();
				}
			}
		}
		/// <summary>
		/// Managed resources are released first, and the finally block makes sure the base form is
		/// disposed even if that release throws.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					ReleaseResources();
				}
				finally
				{
					base.Dispose(true);
				}
			}
			else
			{
				base.Dispose(false);
			}
		}

		#endregion
	}
}
