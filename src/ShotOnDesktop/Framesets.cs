using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace ShotOnDesktop
{
	public delegate void FramesetsFilledEventHandler(Object sender, FramesetsFilledEventArgs e);

	public class FramesetsFilledEventArgs : EventArgs
	{
		public FramesetsFilledEventArgs(Int32 totalItems)
		{
			TotalItems = totalItems;
		}

		/// <summary>
		/// The selected frameset's frame count.
		/// </summary>
		public Int32 TotalItems { get; private set; }
	}

	/// <summary>
	/// The framesets the setup dialog offers: the system ones beside the program and the local ones
	/// under the user's settings folder. A frameset is a folder whose Landscape and Portrait
	/// subfolders hold the same frame files in the two forms.
	/// </summary>
	public class Framesets
	{
		private readonly List<String> names = new List<String>();
		private readonly Dictionary<String, String> folders = new Dictionary<String, String>();
		private EventHandler loadedHandler;
		private FramesetsFilledEventHandler filledHandler;

		public void SetFramesetsLoadedHandler(EventHandler handler)
		{
			loadedHandler = handler;
		}

		public void LoadSystemFramesets()
		{
			Add(Path.Combine(Application.StartupPath, "Framesets"));
		}

		/// <summary>
		/// Adds the local framesets; with them every name is known, so the loaded handler runs.
		/// </summary>
		public void SetupLocalFramesets(FramesetsFilledEventHandler handler)
		{
			filledHandler = handler;
			Add(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
				"Magibead.com", "ShotOnDesktop", "Framesets"));
			if( loadedHandler != null ) {
				loadedHandler(this, EventArgs.Empty);
			}
		}

		private void Add(String root)
		{
			if( !Directory.Exists(root) ) {
				return;
			}
			String[] sets = Directory.GetDirectories(root);
			Array.Sort(sets, StringComparer.OrdinalIgnoreCase);
			foreach( String folder in sets ) {
				String name = Path.GetFileName(folder);
				if( !folders.ContainsKey(name) ) {
					names.Add(name);
				}
				folders[name] = folder;
			}
		}

		public String[] Names
		{
			get {
				return names.ToArray();
			}
		}

		public ImageInformationList CurrentFrameset { get; private set; }

		/// <summary>
		/// Makes the named frameset, in its landscape or portrait form, the current one and reports
		/// its frame count to the filled handler.
		/// </summary>
		public bool Select(String name, bool landscape)
		{
			String folder;
			if( !folders.TryGetValue(name, out folder) ) {
				return false;
			}
			String form = Path.Combine(folder, landscape ? "Landscape" : "Portrait");
			ImageInformationList frameset = new ImageInformationList();
			frameset.Name = name;
			if( Directory.Exists(form) ) {
				String[] files = Directory.GetFiles(form, "*.png");
				Array.Sort(files, StringComparer.OrdinalIgnoreCase);
				frameset.AddImages(form, files);
			}
			if( CurrentFrameset != null ) {
				CurrentFrameset.Dispose();
			}
			CurrentFrameset = frameset;
			if( filledHandler != null ) {
				filledHandler(this, new FramesetsFilledEventArgs(frameset.Count));
			}
			return true;
		}

		/// <summary>
		/// The current frameset in the form that suits the image.
		/// </summary>
		public bool SelectBestFrameset(bool landscape)
		{
			return ( CurrentFrameset != null ) && Select(CurrentFrameset.Name, landscape);
		}

		/// <summary>
		/// The frameset whose folder holds the frame file, in the form that suits the image.
		/// </summary>
		public bool SelectFramesetOf(String frameFile, bool landscape)
		{
			String folder = Path.GetDirectoryName(Path.GetDirectoryName(frameFile));
			foreach( String name in names ) {
				if( String.Equals(folders[name], folder, StringComparison.OrdinalIgnoreCase) ) {
					return Select(name, landscape);
				}
			}
			return false;
		}
	}
}
