using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ShotOnDesktop.Tests
{
	/// <summary>
	/// Reaches the program's private parts, pumps its messages and makes test files.
	/// </summary>
	static class Ui
	{
		const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

		public static T Get<T>(object o, string field)
		{
			return (T) o.GetType().GetField(field, Any).GetValue(o);
		}

		public static object Call(object o, string method, params object[] args)
		{
			return o.GetType().GetMethod(method, Any).Invoke(o, args);
		}

		public static bool Pump(Func<bool> done, int ms = 5000)
		{
			DateTime end = DateTime.Now.AddMilliseconds(ms);
			while( !done() && DateTime.Now < end ) {
				Application.DoEvents();
				Thread.Sleep(10);
			}
			return done();
		}

		/// <summary>Runs the action on a thread-pool thread, as a fade timer's tick runs, and pumps until it ends.</summary>
		public static void Tick(Action action)
		{
			Task tick = Task.Run(action);
			Assert.True(Pump(() => tick.IsCompleted));
			Assert.Null(tick.Exception);
		}

		public static string SettingsFile
		{
			get {
				return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
					+ @"\Magibead.com\ShotOnDesktop\ShotOnDesktop-Settings.xml";
			}
		}

		/// <summary>The framesets the build copies beside the tests.</summary>
		public static string Framesets
		{
			get {
				return Path.Combine(Path.GetDirectoryName(typeof(Ui).Assembly.Location), "Framesets");
			}
		}

		/// <summary>Copies the framesets to the local folder, where the dialog finds them.</summary>
		public static void InstallLocalFramesets()
		{
			string local = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
				"Magibead.com", "ShotOnDesktop", "Framesets");
			foreach( string file in Directory.GetFiles(Framesets, "*.png", SearchOption.AllDirectories) ) {
				string target = local + file.Substring(Framesets.Length);
				Directory.CreateDirectory(Path.GetDirectoryName(target));
				File.Copy(file, target, true);
			}
		}

		public static string Folder()
		{
			string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			return folder;
		}

		public static string Image(int width, int height, Color color)
		{
			string file = Path.Combine(Folder(), "photo.png");
			using( Bitmap bitmap = new Bitmap(width, height) ) {
				using( Graphics g = Graphics.FromImage(bitmap) ) {
					g.Clear(color);
				}
				bitmap.Save(file, ImageFormat.Png);
			}
			return file;
		}

		public static string NotAnImage()
		{
			string file = Path.Combine(Folder(), "note.png");
			File.WriteAllText(file, "not an image");
			return file;
		}

		public static DislpayShotForm Start()
		{
			DislpayShotForm form = new DislpayShotForm();
			form.Show();
			Assert.True(Pump(() => Get<object>(form, "distanceCtlHost") != null));
			return form;
		}

		public static void Exit(DislpayShotForm form)
		{
			Get<ToolStripMenuItem>(form, "exitMenuItem").PerformClick();
			Assert.True(Pump(() => form.IsDisposed));
		}

		public static TrackBar Slider(DislpayShotForm form, string host)
		{
			return (TrackBar) ((Panel) Get<ToolStripControlHost>(form, host).Control).Controls[1];
		}

		public static string Label(DislpayShotForm form, string host)
		{
			return ((Panel) Get<ToolStripControlHost>(form, host).Control).Controls[0].Text;
		}

		public static byte Alpha(DislpayShotForm form)
		{
			return Get<byte>(form, "desiredAlphaLevel");
		}

		/// <summary>What the low-level mouse hook hands the form when the pointer moves.</summary>
		public static void Pointer(DislpayShotForm form, int x, int y)
		{
			MSLLHOOKSTRUCT s = new MSLLHOOKSTRUCT();
			s.pt.x = x;
			s.pt.y = y;
			Hook(form, "MouseHookProc", 0x0200, s);
		}

		/// <summary>What the low-level keyboard hook hands the form for the left Ctrl key.</summary>
		public static void Ctrl(DislpayShotForm form, bool down)
		{
			KBDLLHOOKSTRUCT s = new KBDLLHOOKSTRUCT();
			s.vkCode = (int) VirtualKeyCodes.VK_LCONTROL;
			Hook(form, "KeyboardHookProc", down ? NativeConstants.WM_KEYDOWN : NativeConstants.WM_KEYUP, s);
		}

		static void Hook(DislpayShotForm form, string proc, int message, object s)
		{
			IntPtr p = Marshal.AllocHGlobal(Marshal.SizeOf(s));
			Marshal.StructureToPtr(s, p, false);
			Call(form, proc, 0, message, p);
			Marshal.FreeHGlobal(p);
		}

		/// <summary>Answers the next message box with the button of that text.</summary>
		public static void Answer(string button)
		{
			When(f => f.GetType().Name == "MessageBoxForm", f => {
				foreach( Control c in f.Controls ) {
					if( c.Text == button ) {
						((Button) c).PerformClick();
					}
				}
			});
		}

		/// <summary>Runs the action on the UI thread once a form that fits opens, even in a modal loop.</summary>
		public static void When(Func<Form, bool> fits, Action<Form> action)
		{
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
			timer.Tick += (s, e) => {
				foreach( Form f in Application.OpenForms ) {
					if( fits(f) && f.Visible ) {
						timer.Dispose();
						action(f);
						return;
					}
				}
			};
			timer.Start();
		}
	}
}
