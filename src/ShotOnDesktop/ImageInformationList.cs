using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;


namespace ShotOnDesktop
{
	/// <summary>
	/// Maintains a list of all images you add.  Not a list visually.
	/// </summary>
	public class ImageInformationList:ArrayList,IDisposable
	{
		public ImageInformationList()
		{
		}

		/// <summary>
		/// The frameset's name, as the setup dialog lists it.
		/// </summary>
		public String Name { get; set; }

		/// <summary>
		/// Each entry gets ReleaseBitmap() and then Dispose().
		/// </summary>
		private void Delete()
		{
			for(int index=0;index<this.Count;index++)
			{
                ImageInformation pDoc = (ImageInformation)this[index];
				pDoc.ReleaseBitmap();
				pDoc.Dispose();
				pDoc = null;
			}
		}

		/// <summary>
		/// Only the name part of each file is kept and joined to path by Path.Combine, so dir with
		/// x/a.jpg gives dir/a.jpg. Entries that fail either status check are skipped silently.
		/// </summary>
		public void AddImages(string path,string[] files)
		{
			//Create new item
			ImageInformation pDoc = null;
			string filepath=null;

			foreach(string file in files)
			{
				//Store temp name
                filepath = Path.Combine(path, Path.GetFileName(file));

				//Create a new item to add
                pDoc = new ImageInformation(filepath);
				//test if file existed (if not, the image is corrupt or never existed)
				if((pDoc.GetStatus()==ImageStatus.Failed) || (pDoc.GetStatus() == default(ImageStatus)))
				{
					continue;
				}
                pDoc.GetBitmap();
				pDoc.ReleaseBitmap();

                //Test if file existed (if not, the image is corrupt or never existed)
				if (pDoc.GetStatus() == ImageStatus.Failed)
				{
					continue;
				}
	
				Add (pDoc);
            }
		}

		/// <summary>
		/// Gets the image with a particular file name (case insensetive)
		/// </summary>
		/// <param name="name">File name</param>
		/// <returns>Image or null</returns>
        public ImageInformation this[string name]
        {
            // Case-insensitive linear scan; with duplicate names the first match wins. A null name
            // throws NullReferenceException.
            get
            {
                String pFindObjectName;
                ImageInformation pItem;
                for (int index = 0; index < this.Count; index++)
                {
                    pItem = (ImageInformation)this[index];
                    FrameDescription pi = pItem.GetDescription();
                    pFindObjectName = pi.Id;
                    if (pFindObjectName.ToLowerInvariant() == name.ToLowerInvariant())
                    {
                        return pItem;
                    }
                }
                return null;
            }
        }

		/// <summary>
		/// Gets the image of a particular index
		/// </summary>
		/// <param name="index">Index</param>
		/// <returns>Image</returns>
        public new ImageInformation this[Int32 index]
        {
            get
            {
                // Out of range returns null instead of throwing. Since this hides the base
                // indexer, calls through an ArrayList reference still throw.
                if (index < 0 | index >= Count)
                    return null;
                return (ImageInformation)base[index];
            }
        }

        /// ------------------------------------------------------------------------
        /// <summary>
        /// Returns the list view item outlining the image info of the
        /// specified image so it can be displayed in a list.
        /// </summary>
        /// <param name="index">Index of document to get info on</param>
        /// <returns>Image information</returns>
        /// ------------------------------------------------------------------------
        public System.Windows.Forms.ListViewItem GetImageListView(int index)
        {
            if (index < 0 | index >= Count)
                return null;
            // Resolves to the Int32 indexer; the range check above already guards it.
            return ((ImageInformation)this[index]).View;
        }

        /// ------------------------------------------------------------------------
        /// <summary>
        /// Searches the collection looking for the specified filename (case insensetive)
        /// and returns the index of that value or -1 if not found
        /// </summary>
        /// <param name="name">Name of file to search for</param>
        /// <returns>Index of object or -1</returns>
        /// ------------------------------------------------------------------------
        public int GetIndexFromName(String name)
        {
            int index;
            ImageInformation pItem;
            // Same matching rule as the string indexer, first match first; -1 when none.
            for (index = 0; index < Count; index++)
            {
                pItem = (ImageInformation)this[index];
                FrameDescription pi = pItem.GetDescription();
                if (pi.Id.ToLowerInvariant() == name.ToLowerInvariant())
                {
                    return index;
                }
            }
            return -1;
        }

        #region IDisposable

		protected virtual void Dispose(bool disposing)
		{
			if (disposing) 
				Delete();          // get rid of managed resources
		}

		public void Dispose()
		{
         Dispose(true);
         GC.SuppressFinalize(this);
		}

        #endregion
    }
}
