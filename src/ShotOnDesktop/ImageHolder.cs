using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ShotOnDesktop
{
    /// <summary>
    /// Holds an image, its resized copy and its watermark settings.
    /// </summary>
    public class ImageHolder : IDisposable
    {
        /// <summary>
        /// Owned by this holder: disposed on Clear, Copy, Redraw and Dispose.
        /// </summary>
        private System.String fileName;
        /// <summary>
        /// Scaled copy rebuilt by every Redraw; sized exactly to adjRect.
        /// </summary>
        private System.Drawing.Bitmap resizedImage;
        /// <summary>
        /// Full-size source image. Owned by this holder: Clear, Copy, ImageLoaded and Dispose
        /// dispose it.
        /// </summary>
        private System.Drawing.Bitmap fitToFrameImage;
        /// <summary>
        /// Size of the scaled image, plus its offset within the target rectangle for the centering
        /// fit modes.
        /// </summary>
        private System.Drawing.Rectangle adjRect;
        private ImageStatus mImageStatus;
        private Frame queuedWatermark;
        private Caption mCaption;
        /// <summary>
        /// Shared by every holder. The first constructor to run creates it, and later holders reuse
        /// it.
        /// </summary>
        private static ImageAttributes mImageAttributes;

        /// ------------------------------------------------------------------------
        /// <summary>
        /// Creates an image holder
        /// </summary>
        /// <param name="bitmap">Image to put into holder</param>
        /// ------------------------------------------------------------------------
        public ImageHolder(System.Drawing.Bitmap bitmap)
        {
            adjRect = System.Drawing.Rectangle.Empty;
            // The sentinel keeps Redraw's empty-name check from failing when there is no file.
            // FileName hides it by returning "".
            fileName = mrsLoadedFromResource;
            mImageStatus = ImageStatus.Found;
            queuedWatermark = new Frame("");
            resizedImage = null;
            // The holder takes ownership of the caller's bitmap and disposes it on Clear or
            // Dispose, so the caller must not dispose it.
            fitToFrameImage = bitmap;
            mCaption = new Caption();

            //if ImageAttribute is not already initialised
            //Initial adjustments to image
            if (mImageAttributes == null)
            {
                mImageAttributes = new ImageAttributes();

                //Set wrapping of image
                mImageAttributes.SetWrapMode(WrapMode.TileFlipXY);
            }
        }


        /// ------------------------------------------------------------------------
        /// <summary>
        /// Creates an image holder
        /// </summary>
        /// <param name="imageFilename">Image to use</param>
        /// <param name="watermarkFilename">Watermark to use</param>
        /// <param name="caption">Caption to use</param>
        /// ------------------------------------------------------------------------
        public ImageHolder(string imageFilename, string watermarkFilename, string caption)
        {
            adjRect = System.Drawing.Rectangle.Empty;
            mImageStatus = ImageStatus.Found;

            // The result is ignored. A missing file leaves status ImageStatus.Failed, but the holder is
            // still built. The pixels are read later, in Redraw or ImageLoaded.
            Load(imageFilename);

            queuedWatermark = new Frame(watermarkFilename);
            mCaption = new Caption(caption);

            //if ImageAttribute is not already initialised
            //Initial adjustments to image
            if (mImageAttributes == null)
            {
                mImageAttributes = new ImageAttributes();

                //Set wrapping of image
                mImageAttributes.SetWrapMode(WrapMode.TileFlipXY);
            }
        }

        /// ------------------------------------------------------------------------
        /// <summary>
        /// Creates an image holder
        /// </summary>
        /// ------------------------------------------------------------------------
        public ImageHolder()
        {
            adjRect = System.Drawing.Rectangle.Empty;
            fileName = "";
            mImageStatus = ImageStatus.Found;
            queuedWatermark = new Frame("");
            resizedImage = null;
            fitToFrameImage = null;
            mCaption = new Caption();

            //if ImageAttribute is not already initialised
            //Initial adjustments to image
            if (mImageAttributes == null)
            {
                mImageAttributes = new ImageAttributes();

                //Set wrapping of image
                mImageAttributes.SetWrapMode(WrapMode.TileFlipXY);
            }
        }

        /// ------------------------------------------------------------------------
        /// <summary>
        /// Frees up the memory allocated for the images and the watermarks
        /// </summary>
        /// ------------------------------------------------------------------------
        private void Delete()
        {
            if (resizedImage != null)
                resizedImage.Dispose();
            if (fitToFrameImage != null)
                fitToFrameImage.Dispose();
            if (queuedWatermark != null)
                queuedWatermark.Dispose();
            if (mCaption != null)
                mCaption.Dispose();
        }


        /// ------------------------------------------------------------------------
        /// <summary>
        /// Sets the filename of the image
        /// </summary>
        /// <param name="path">The path of the file</param>
        /// <returns>true if succesfull, otherwise false. Fails if filename is larger the 260 chars
        /// or the file does not exist</returns>
        /// ------------------------------------------------------------------------
        public bool Load(string path)
        {
            // The path is stored even when the check fails, so a later Redraw still attempts this
            // file.
            fileName = path;
            // 260 is the classic Windows path limit. Failure sets ImageStatus.Failed; success clears an
            // earlier failure and leaves any other status unchanged.
            if ((fileName.Length == 0) || (fileName.Length > 260) || !System.IO.File.Exists(fileName))
            {
                mImageStatus = ImageStatus.Failed;
                return false;
            }
            else
            {
                if (mImageStatus == ImageStatus.Failed)
                    mImageStatus = ImageStatus.Found;
                return true;
            }
        }


        /// ------------------------------------------------------------------------
        /// <summary>
        /// Draws the image squeezing it to fit within the supplied rectangle,
        /// unless it has already been drawn
        /// </summary>
        /// <param name="fitMode">How the image is fitted</param>
        /// <param name="rect">Rectangle to control</param>
        /// <returns>True if successfull, otherwise false</returns>
        /// ------------------------------------------------------------------------
        public bool Draw(FitMode fitMode, System.Drawing.Rectangle rect)
        {

            // Redraw sets ImageStatus.Ready on success. ClearResizedImage resets it, so changing a
            // watermark forces a rebuild on the next Draw.
            if (mImageStatus == ImageStatus.Ready)
            {
                //already drawn
                return true;
            }
            else
            {
                return this.Redraw(fitMode, rect);
            }
        }

        /// ------------------------------------------------------------------------
        /// <summary>
        /// Draws the image squeezing it to fit within the supplied rectangle,
        /// unless it has already been drawn
        /// </summary>
        /// <param name="rect">Rectangle to control</param>
        /// <returns>True if successfull, otherwise false</returns>
        /// ------------------------------------------------------------------------
        public bool Draw(System.Drawing.Rectangle rect)
        {
            // FitMode.Default is the fit mode used when none is given.
            return Draw(FitMode.Default, rect);
        }

        /// ------------------------------------------------------------------------
        /// <summary>
        /// Draws the image squeezing it to fit within the supplied rectangle
        /// </summary>
        /// <param name="fitMode">How the image is fitted</param>
        /// <param name="rect">Rectangle to control</param>
        /// <returns>True if successfull, otherwise false</returns>
        /// ------------------------------------------------------------------------
        public bool Redraw(FitMode fitMode, System.Drawing.Rectangle rect)
        {

            System.Drawing.Graphics graphics = null;
            System.Drawing.Bitmap watermark = null;
            System.Drawing.Rectangle localRect;

            // Only an empty name fails here; the bitmap constructor's sentinel passes.
            if (fileName.Length == 0)
            {
                mImageStatus = ImageStatus.Failed;
                return false;
            }

            // The previous scaled image is disposed before a new one replaces it, even if this
            // call later fails.
            if (resizedImage != null)
            {
                resizedImage.Dispose();
                resizedImage = null;
            }
            adjRect = System.Drawing.Rectangle.Empty;

            // A held source is reused even if Load changed the path since. Call Clear first to
            // pick up a new file, as UnCachedLoad does.
            if (fitToFrameImage == null)
            {
                //load image
                try
                {
                    // Any decode or IO error marks the holder ImageStatus.Failed, and the old scaled image
                    // is already gone.
                    fitToFrameImage = new System.Drawing.Bitmap(fileName);
                }
                catch (System.Exception)
                {
                    mImageStatus = ImageStatus.Failed;
                    return false;
                }
            }

            // rect must have a positive width and height. A zero gives an infinite ratio, a
            // zero-sized bitmap and an ArgumentException below.
            double xRatio = (double)fitToFrameImage.Width / (double)rect.Width;
            double yRatio = (double)fitToFrameImage.Height / (double)rect.Height;
            // The larger ratio makes both sides fit while keeping the aspect ratio. A 4000x3000
            // image in 800x800 gives ratios 5 and 3.75, so 800x600. A 400x300 image gives 0.5, so
            // it is enlarged to 800x600.
            double ratio = Math.Max(xRatio, yRatio);

            adjRect.Width = (int)Math.Round(fitToFrameImage.Width / ratio);
            adjRect.Height = (int)Math.Round(fitToFrameImage.Height / ratio);

            // Only these two modes center the image. Other modes keep X and Y at 0 from the reset
            // above. For 800x600 in 800x800 the offset is X 0, Y 100.
            switch (fitMode)
            {
                case FitMode.Off:
                case FitMode.StretchToFit:
                    adjRect.X = (rect.Width - adjRect.Width) / 2;
                    adjRect.Y = (rect.Height - adjRect.Height) / 2;
                    break;
            }

            // Alpha keeps transparent watermark pixels blending over the image instead of painting
            // black.
            resizedImage = new System.Drawing.Bitmap(adjRect.Width, adjRect.Height, PixelFormat.Format32bppArgb);
            graphics = Graphics.FromImage(resizedImage);
            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;

            //find a watermark if exists.
            watermark = LinkWatermarkIfExists(resizedImage);

            if (watermark != null)
            {
                // draw into the area given by the watermark
                Rectangle localstretch = queuedWatermark.GetPhotoArea(0, 0, adjRect.Width, adjRect.Height);
                // The image is squeezed into the area the watermark settings return, not the full
                // scaled size.
                graphics.DrawImage(
                                    fitToFrameImage,
                                    localstretch,
                                    0,
                                    0,
                                    fitToFrameImage.Width,
                                    fitToFrameImage.Height,
                                    GraphicsUnit.Pixel,
                                    mImageAttributes);
            }
            else
            {
                graphics.DrawImage(
                                    fitToFrameImage,
                                    new Rectangle(0, 0, adjRect.Width, adjRect.Height),
                                    0,
                                    0,
                                    fitToFrameImage.Width,
                                    fitToFrameImage.Height,
                                    GraphicsUnit.Pixel,
                                    mImageAttributes);
            }

            // Drawn after the image so the watermark lies on top of it.
            if (watermark != null)
            {
                localRect = new Rectangle(0, 0, adjRect.Width, adjRect.Height);
                graphics.DrawImage(
                                    watermark,
                                    localRect,
                                    0,
                                    0,
                                    watermark.Width,
                                    watermark.Height,
                                    GraphicsUnit.Pixel,
                                    mImageAttributes);
            }
            // The watermark bitmap is drawn last, over both the image and the watermark.
            localRect = queuedWatermark.GetCaptionArea(0, 0, adjRect.Width, adjRect.Height);
            CaptionPlacing positioning = queuedWatermark.GetCaptionPlacing();
            mCaption.Draw(graphics, positioning.TextLayout.Format, localRect);
            graphics.Dispose();
            // Set only after every drawing step completes; Draw uses it to skip repeat work.
            mImageStatus = ImageStatus.Ready;
            queuedWatermark.ReleaseBitmap();
            return true;
        }

        /// ------------------------------------------------------------------------
        /// <summary>
        /// Draws the image squeezing it to fit within the supplied rectangle
        /// </summary>
        /// <param name="rect">Rectangle to control</param>
        /// <returns>True if successfull, otherwise false</returns>
        /// ------------------------------------------------------------------------
        public bool Redraw(System.Drawing.Rectangle rect)
        {
            return Redraw(FitMode.Default, rect);
        }

        /// ------------------------------------------------------------------------
        /// <summary>
        /// Gets the watermark bitmap if the watermark is available
        /// </summary>
        /// <param name="sourceBitmap"></param>
        /// <returns>Any watermark found or null</returns>
        /// ------------------------------------------------------------------------
        protected System.Drawing.Bitmap LinkWatermarkIfExists(System.Drawing.Bitmap sourceBitmap)
        {
            // A watermark is used only in these two states; in any other state the image is drawn
            // without one.
            if ((queuedWatermark.GetStatus() == ImageStatus.Ready) || (queuedWatermark.GetStatus() == ImageStatus.Found))
            {
                return queuedWatermark.GetBitmap();
            }
            else
            {
                return null;
            }
        }


        /// ------------------------------------------------------------------------
        /// <summary>
        /// Gets the resized image
        /// </summary>
        /// ------------------------------------------------------------------------
        public System.Drawing.Bitmap ResizedImage
        {
            get
            {
                return resizedImage;
            }
        }

        /// ------------------------------------------------------------------------
        /// <summary>
        /// Resized area of the image
        /// </summary>
        /// ------------------------------------------------------------------------
        public System.Drawing.Rectangle AdjustedArea
        {
            get
            {
                return adjRect;
            }
        }

        /// ------------------------------------------------------------------------
        /// <summary>
        /// Deletes the loaded and the resized image.
        /// </summary>
        /// ------------------------------------------------------------------------
        public void Clear()
        {
            // Dropping the source makes the next Redraw read the file again.
            if (fitToFrameImage != null)
            {
                fitToFrameImage.Dispose();
                fitToFrameImage = null;
            }
            ClearResizedImage();
        }

        /// ------------------------------------------------------------------------
        /// <summary>
        /// Delete resized image.
        /// </summary>
        /// ------------------------------------------------------------------------
        private void ClearResizedImage()
        {
            if (resizedImage != null)
            {
                resizedImage.Dispose();
                resizedImage = null;
            }
            adjRect = System.Drawing.Rectangle.Empty;
            // A failed load stays failed after clearing, so callers still see the error.
            if (mImageStatus != ImageStatus.Failed)
            {
                mImageStatus = ImageStatus.Found;
            }
            queuedWatermark.ReleaseBitmap();
        }

        /// ------------------------------------------------------------------------
        /// <summary>
        /// Loads the image from its file
        /// </summary>
        /// <returns>true if the image could be loaded, otherwise false</returns>
        /// ------------------------------------------------------------------------
        public bool ImageLoaded()
        {
            //ensure deleted
            if (fitToFrameImage != null)
            {
                // Always re-reads from disk. On failure the source stays null and the status
                // becomes ImageStatus.Failed.
                fitToFrameImage.Dispose();
                fitToFrameImage = null;
            }

            //Load
            try
            {
                fitToFrameImage = new System.Drawing.Bitmap(fileName);
                mImageStatus = ImageStatus.Loaded;
                return true;
            }
            catch (System.Exception)
            {
                mImageStatus = ImageStatus.Failed;
            }
            return false;
        }

        /// ------------------------------------------------------------------------
        /// <summary>
        /// Gets the status of the image
        /// </summary>
        /// ------------------------------------------------------------------------
        public ImageStatus ImageStatus
        {
            get
            {
                return mImageStatus;
            }
        }

        /// ------------------------------------------------------------------------
        /// <Summary>
        /// Let's you act like an operator=(ImageHolder &src)
        /// </Summary>
        /// <param name="src">Image holder to copy from</param>
        /// ------------------------------------------------------------------------
        public void Copy(ImageHolder src)
        {
            //Copy over filename
            fileName = src.fileName;
            //Copy over image
            if (resizedImage != null)
            {
                resizedImage.Dispose();
                resizedImage = null;
            }
            if (src.resizedImage != null)
            {
                // Deep copies, so each holder owns and disposes its own bitmaps independently.
                resizedImage = new Bitmap(src.resizedImage);
            }
            //Copy over image
            if (fitToFrameImage != null)
            {
                fitToFrameImage.Dispose();
                fitToFrameImage = null;
            }
            if (src.fitToFrameImage != null)
            {
                fitToFrameImage = new Bitmap(src.fitToFrameImage);
            }
            //Copy over rect
            adjRect = src.adjRect;
            // The status is copied as well, so a drawn source keeps Draw from redrawing in this
            // copy.
            mImageStatus = src.mImageStatus;

            //Copy over watermark settings
            if (src.queuedWatermark != null)
            {
                queuedWatermark.CopyFrom(src.queuedWatermark);
            }

            //Copy over watermark settings
            if (src.mCaption != null)
            {
                mCaption.CopyFrom(src.mCaption);
            }
        }

        /// ------------------------------------------------------------------------
        /// <summary>
        /// Returns true if the image is a landscape format (or whitespace)
        /// </summary>
        /// ------------------------------------------------------------------------
        public bool IsOrentationLandscape
        {

            get
            {
                // The source image is preferred over the scaled one. A square image counts as
                // landscape, and no image at all reports true.
                if (fitToFrameImage != null)
                    return (fitToFrameImage.Width >= fitToFrameImage.Height);
                else
                    if (resizedImage != null)
                        return (resizedImage.Width >= resizedImage.Height);
                    else
                        return true;//no image
            }
        }

        /// ------------------------------------------------------------------------
        /// <summary>
        /// Gets the watermark properties object
        /// </summary>
        /// <returns>Watermark data</returns>
        /// ------------------------------------------------------------------------
        public Frame WatermarkProperties
        {
            get
            {
                return queuedWatermark;
            }
        }
        public System.String FileName
        {
            get
            {
                // Hides the sentinel used for holders built from a bitmap.
                if (fileName == mrsLoadedFromResource)
                {
                    return "";
                }

                return fileName;
            }
        }
        public System.String WatermarkFilename
        {
            get
            {
                return queuedWatermark.GetFileName();

            }
            set
            {
                // Clearing first makes the next Draw rebuild with the new watermark.
                ClearResizedImage();
                queuedWatermark.SetFileName(value);
            }
        }

        public System.String CaptionText
        {
            get
            {
                return mCaption.GetText();
            }
            set
            {
                // Same rule as WatermarkFilename: the scaled image is rebuilt with the new caption.
                ClearResizedImage();
                mCaption.SetText(value);
            }
        }

        #region IDisposable

        /// <summary>
        /// Frees up the memory allocated for the images
        /// </summary>
        /// ------------------------------------------------------------------------
        protected virtual void Dispose(System.Boolean disposing)
        {
            // Called with false, nothing is released.
            if (disposing)
                // get rid of managed resources
                Delete();
        }

        /// ------------------------------------------------------------------------
        /// <summary>
        /// Dispose on exit
        /// </summary>
        /// ------------------------------------------------------------------------
        public void Dispose()
        {
            Dispose(true);
            // Take yourself off the Finalization queue 
            // to prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>
        /// Asterisks are not allowed in Windows file names, so this value cannot match a real path.
        /// </summary>
        private static String mrsLoadedFromResource = "*loaded*from*resource*";
    }

    /// <summary>
    /// Contains a standalone image.
    /// It can be loaded and deloaded independantly.
    /// </summary>
    public class StandaloneImageHolder : ImageHolder
    {

        /// ----------------------------------------------------------
        /// <summary>
        /// Default
        /// </summary>
        /// ----------------------------------------------------------
        public StandaloneImageHolder(string imageFilename, string watermarkFilename, string caption) : base(imageFilename, watermarkFilename, caption) { }

        /// ----------------------------------------------------------
        /// <summary>
        /// Default
        /// </summary>
        /// ----------------------------------------------------------
        public StandaloneImageHolder(System.Drawing.Bitmap bitmap) : base(bitmap) { }

        /// ------------------------------------------------------------------------
        /// <summary>
        /// Sets the filename and loads the image
        /// </summary>
        /// <param name="path">The path of the file</param>
        /// <returns>true if succesfull, otherwise false. Fails if filename is larger the 260 chars</returns>
        /// ------------------------------------------------------------------------
        public System.Boolean UnCachedLoad(System.String path)
        {
            //Clear cached images
            this.Clear();

            //set filename
            this.Load(path);

            //test image if exists
            if (this.ImageStatus == ImageStatus.Failed)
                return false;

            //load
            this.ImageLoaded();
            // The first check catches a missing or over-long path; this one catches a file that
            // exists but cannot be decoded.
            if (this.ImageStatus == ImageStatus.Failed)
                return false;

            return true;
        }

    }
}
