using System;
using System.Drawing;

namespace ShotOnDesktop
{
	/// <summary>
	/// Image entry that can be shown in a list view.
	/// </summary>
	public class ImageInformation:Frame
	{
		/// <summary>
		/// The file name passes straight through; every list behavior comes from the base type.
		/// </summary>
		public ImageInformation(String fileName):base(fileName)
		{
		}

		/// <summary>
		/// Returns image info in a format that can be displayed in the List header control
		/// </summary>
        public System.Windows.Forms.ListViewItem View
		{
			get
			{
				// define variables
				System.Windows.Forms.ListViewItem retVal = null;
				System.Windows.Forms.ListViewItem.ListViewSubItem retValitem = null;

				//Copy ID
				retVal = new System.Windows.Forms.ListViewItem("");
				// The first column's text is empty; the row carries this value in Tag.
				retVal.Tag = Self.ListTag();


				// set name
				retValitem = new System.Windows.Forms.ListViewItem.ListViewSubItem();
				FrameDescription pImageInfo = GetDescription();
				// The same value that name lookups in ImageInformationList compare against.
				retValitem.Text = pImageInfo.Id;
				retVal.SubItems.Add(retValitem);

				return retVal;
			}
		}
	}
}
