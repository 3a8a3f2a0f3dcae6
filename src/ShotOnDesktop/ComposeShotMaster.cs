/*
 * A three-step wizard form (pick an image, pick a frame from a frameset, type a caption) edits its
 * own ImageHolder and repaints a preview after each change. Two helpers sit beside it: a cached
 * open-file filter built from the installed GDI+ image decoders, and a DataTable whose columns
 * come from pipe-separated lists. The constructor fills _baseFrames from the caller's holder. The
 * Shown handler then builds the filter, creates the Framesets object and registers its loaded and
 * filled callbacks. Those callbacks are moved onto the UI thread with Invoke when needed. After
 * the form closes, the caller reads the edited holder through ShotMasterData.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using Timer = System.Timers.Timer;

namespace ShotOnDesktop
{
	#region Class ComposeShotMaster

	public class ComposeShotMaster : Form
	{
		#region Instance attributes

		/// <summary>
		/// The form's working image state, filled from the caller's holder through Copy. Every
		/// handler reads or changes this instance, and ShotMasterData returns it.
		/// </summary>
		private ImageHolder _baseFrames;

		/// <summary>
		/// The current wizard page. SetupStep keeps it between SelectImageStep and
		/// WriteCaptionStep.
		/// </summary>
		private Int32 _step;

		private System.Windows.Forms.OpenFileDialog imageDialog;
		private System.Windows.Forms.ImageList frameImages;
		private System.Windows.Forms.Button openImageBtn;
		private System.Windows.Forms.GroupBox framesGroupBox;
		private System.Windows.Forms.ListView framesListView;
		private System.Windows.Forms.GroupBox framesetsGroupBox;
		private System.Windows.Forms.ComboBox framesetsComboBox;
		private System.Windows.Forms.GroupBox readyShotGroupBox;
		private System.Windows.Forms.Panel previewPanel;
		private System.Windows.Forms.TextBox captionTextBox;
		private System.Windows.Forms.Button okBtn;
		private System.Windows.Forms.GroupBox currentPathGroupBox;
		private System.Windows.Forms.Label currentImagePathLabel;
		private System.Windows.Forms.Panel setupImagePanel;
		private System.Windows.Forms.Panel setupFramePanel;
		private System.Windows.Forms.Panel setupCaptionPanel;
		private System.Windows.Forms.Button nextStepBtn;
		private System.Windows.Forms.Button backStepBtn;
		private System.Windows.Forms.Button cancelBtn;
		private System.Windows.Forms.Label stepTextLabel;
		private System.Windows.Forms.Button clearFrameBtn;
		private System.ComponentModel.IContainer components;

		#endregion

		#region Instance methods

		public ComposeShotMaster(
			ImageHolder data,
			Point location)
		{
			// Stays false if any step below throws. The finally block then disposes the half-built
			// form before the exception propagates.
			bool success = false;

			try {
				InitializeComponent();
				ShotSetups.FormUtilities.DoubleBufferDrawing(previewPanel);
				ShotSetups.FormUtilities.DoubleBufferDrawing(framesListView);
				this._baseFrames = new ImageHolder();
				this._baseFrames.Copy(data);
				this._baseFrames.Redraw(previewPanel.ClientRectangle);
				// Clear frame is enabled only when the watermark status is above the default value
				// and is not Failed. ClearFrameBtnClick repeats the same test.
				this.clearFrameBtn.Enabled =
					( this._baseFrames.WatermarkProperties.GetStatus() > default(ImageStatus) )
						&& ( this._baseFrames.WatermarkProperties.GetStatus() != ImageStatus.Failed );
				this._step = ComposeShotMaster.SelectImageStep;
				Point windowLocation = location;
				// Moving the point by minus the window size puts the form's bottom-right corner at
				// the given point. For example, a 600x450 window with location (800,600) opens at
				// (200,150).
				windowLocation.Offset(-Width, -Height);
				DesktopLocation = windowLocation;
				success = true;
			} finally {
				if( !success ) {
					base.Dispose(true);
				}
			}
		}

		/// <summary>
		/// The container's components are disposed first. base.Dispose sits in finally, so the form
		/// is still torn down if that throws.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if( disposing ) {
				try {
					if( this.components != null ) {
						this.components.Dispose();
					}
				} finally {
					base.Dispose(true);
				}
			} else {
				base.Dispose(false);
			}
		}

		#region Form

		/// <summary>
		/// The three setup panels share one location and size and are stacked on each other.
		/// SetupStep keeps exactly one of them visible. framesListView runs in virtual mode with
		/// owner draw, so its items come from FramesListViewRetrieveVirtualItem instead of an Items
		/// collection.
		/// </summary>
		[SuppressMessage("Microsoft.Maintainability",
		                 "CA1502:AvoidExcessiveComplexity", Justification="Cyclomatic complexity acceptable")]
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ComposeShotMaster));
			this.imageDialog = new System.Windows.Forms.OpenFileDialog();
			this.frameImages = new System.Windows.Forms.ImageList(this.components);
			this.currentPathGroupBox = new System.Windows.Forms.GroupBox();
			this.currentImagePathLabel = new System.Windows.Forms.Label();
			this.openImageBtn = new System.Windows.Forms.Button();
			this.framesGroupBox = new System.Windows.Forms.GroupBox();
			this.framesListView = new System.Windows.Forms.ListView();
			this.framesetsGroupBox = new System.Windows.Forms.GroupBox();
			this.framesetsComboBox = new System.Windows.Forms.ComboBox();
			this.captionTextBox = new System.Windows.Forms.TextBox();
			this.readyShotGroupBox = new System.Windows.Forms.GroupBox();
			this.previewPanel = new System.Windows.Forms.Panel();
			this.okBtn = new System.Windows.Forms.Button();
			this.setupImagePanel = new System.Windows.Forms.Panel();
			this.setupFramePanel = new System.Windows.Forms.Panel();
			this.clearFrameBtn = new System.Windows.Forms.Button();
			this.setupCaptionPanel = new System.Windows.Forms.Panel();
			this.nextStepBtn = new System.Windows.Forms.Button();
			this.backStepBtn = new System.Windows.Forms.Button();
			this.cancelBtn = new System.Windows.Forms.Button();
			this.stepTextLabel = new System.Windows.Forms.Label();
			this.currentPathGroupBox.SuspendLayout();
			this.framesGroupBox.SuspendLayout();
			this.framesetsGroupBox.SuspendLayout();
			this.readyShotGroupBox.SuspendLayout();
			this.setupImagePanel.SuspendLayout();
			this.setupFramePanel.SuspendLayout();
			this.setupCaptionPanel.SuspendLayout();
			this.SuspendLayout();
			//
			// imageDialog
			//
			this.imageDialog.RestoreDirectory = true;
			this.imageDialog.SupportMultiDottedExtensions = true;
			this.imageDialog.FileOk += new System.ComponentModel.CancelEventHandler(this.ImageDialogFileOk);
			//
			// frameImages
			//
			this.frameImages.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.frameImages.ImageSize = new System.Drawing.Size(128, 128);
			this.frameImages.TransparentColor = System.Drawing.Color.Transparent;
			//
			// currentPathGroupBox
			//
			this.currentPathGroupBox.Anchor = ( (System.Windows.Forms.AnchorStyles)(( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left ) | System.Windows.Forms.AnchorStyles.Right) );
			this.currentPathGroupBox.Controls.Add(this.currentImagePathLabel);
			this.currentPathGroupBox.Location = new System.Drawing.Point(3, 3);
			this.currentPathGroupBox.Name = "currentPathGroupBox";
			this.currentPathGroupBox.Size = new System.Drawing.Size(280, 67);
			this.currentPathGroupBox.TabIndex = 1;
			this.currentPathGroupBox.TabStop = false;
			this.currentPathGroupBox.Text = "Current image";
			//
			// currentImagePathLabel
			//
			this.currentImagePathLabel.Anchor = ( (System.Windows.Forms.AnchorStyles)(( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left ) | System.Windows.Forms.AnchorStyles.Right) );
			this.currentImagePathLabel.AutoEllipsis = true;
			this.currentImagePathLabel.Location = new System.Drawing.Point(6, 26);
			this.currentImagePathLabel.Name = "currentImagePathLabel";
			this.currentImagePathLabel.Size = new System.Drawing.Size(268, 23);
			this.currentImagePathLabel.TabIndex = 0;
			this.currentImagePathLabel.Text = "None";
			this.currentImagePathLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			//
			// openImageBtn
			//
			this.openImageBtn.Location = new System.Drawing.Point(81, 118);
			this.openImageBtn.Name = "openImageBtn";
			this.openImageBtn.Size = new System.Drawing.Size(75, 23);
			this.openImageBtn.TabIndex = 0;
			this.openImageBtn.Text = "Open image";
			this.openImageBtn.UseVisualStyleBackColor = true;
			this.openImageBtn.Click += new System.EventHandler(this.OpenImageBtnClick);
			//
			// framesGroupBox
			//
			this.framesGroupBox.Anchor = ( (System.Windows.Forms.AnchorStyles)(((( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom ) | System.Windows.Forms.AnchorStyles.Left ) | System.Windows.Forms.AnchorStyles.Right) ) );
			this.framesGroupBox.Controls.Add(this.framesListView);
			this.framesGroupBox.Location = new System.Drawing.Point(3, 62);
			this.framesGroupBox.Name = "framesGroupBox";
			this.framesGroupBox.Size = new System.Drawing.Size(280, 229);
			this.framesGroupBox.TabIndex = 2;
			this.framesGroupBox.TabStop = false;
			this.framesGroupBox.Text = "Frames";
			//
			// framesListView
			//
			this.framesListView.Activation = System.Windows.Forms.ItemActivation.OneClick;
			this.framesListView.Alignment = System.Windows.Forms.ListViewAlignment.Left;
			this.framesListView.Anchor = ( (System.Windows.Forms.AnchorStyles)(((( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom ) | System.Windows.Forms.AnchorStyles.Left ) | System.Windows.Forms.AnchorStyles.Right) ) );
			this.framesListView.BackColor = System.Drawing.SystemColors.Window;
			this.framesListView.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.framesListView.HideSelection = false;
			this.framesListView.LargeImageList = this.frameImages;
			this.framesListView.Location = new System.Drawing.Point(6, 19);
			this.framesListView.MultiSelect = false;
			this.framesListView.Name = "framesListView";
			this.framesListView.OwnerDraw = true;
			this.framesListView.Size = new System.Drawing.Size(268, 204);
			this.framesListView.TabIndex = 0;
			this.framesListView.UseCompatibleStateImageBehavior = false;
			this.framesListView.VirtualMode = true;
			this.framesListView.VisibleChanged += new System.EventHandler(this.FramesListViewVisibleChanged);
			this.framesListView.DrawItem += new System.Windows.Forms.DrawListViewItemEventHandler(this.FramesListViewDrawItem);
			this.framesListView.SelectedIndexChanged += new System.EventHandler(this.FramesListViewSelectedIndexChanged);
			this.framesListView.RetrieveVirtualItem += new System.Windows.Forms.RetrieveVirtualItemEventHandler(this.FramesListViewRetrieveVirtualItem);
			//
			// framesetsGroupBox
			//
			this.framesetsGroupBox.Controls.Add(this.framesetsComboBox);
			this.framesetsGroupBox.Location = new System.Drawing.Point(3, 3);
			this.framesetsGroupBox.Name = "framesetsGroupBox";
			this.framesetsGroupBox.Size = new System.Drawing.Size(177, 53);
			this.framesetsGroupBox.TabIndex = 1;
			this.framesetsGroupBox.TabStop = false;
			this.framesetsGroupBox.Text = "Framesets";
			//
			// framesetsComboBox
			//
			this.framesetsComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.framesetsComboBox.FormattingEnabled = true;
			this.framesetsComboBox.Location = new System.Drawing.Point(6, 19);
			this.framesetsComboBox.Name = "framesetsComboBox";
			this.framesetsComboBox.Size = new System.Drawing.Size(165, 21);
			this.framesetsComboBox.TabIndex = 0;
			this.framesetsComboBox.SelectedIndexChanged += new System.EventHandler(this.FramesetsComboBoxSelectedIndexChanged);
			//
			// captionTextBox
			//
			this.captionTextBox.AcceptsReturn = true;
			this.captionTextBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.captionTextBox.Location = new System.Drawing.Point(9, 32);
			this.captionTextBox.Multiline = true;
			this.captionTextBox.Name = "captionTextBox";
			this.captionTextBox.Size = new System.Drawing.Size(268, 58);
			this.captionTextBox.TabIndex = 0;
			//
			// readyShotGroupBox
			//
			this.readyShotGroupBox.Controls.Add(this.previewPanel);
			this.readyShotGroupBox.Location = new System.Drawing.Point(12, 66);
			this.readyShotGroupBox.Name = "readyShotGroupBox";
			this.readyShotGroupBox.Size = new System.Drawing.Size(256, 272);
			this.readyShotGroupBox.TabIndex = 4;
			this.readyShotGroupBox.TabStop = false;
			this.readyShotGroupBox.Text = "Shot preview";
			//
			// previewPanel
			//
			this.previewPanel.Anchor = ( (System.Windows.Forms.AnchorStyles)(((( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom ) | System.Windows.Forms.AnchorStyles.Left ) | System.Windows.Forms.AnchorStyles.Right) ) );
			this.previewPanel.Location = new System.Drawing.Point(3, 19);
			this.previewPanel.Margin = new System.Windows.Forms.Padding(0);
			this.previewPanel.Name = "shotPreviewPanel";
			this.previewPanel.Size = new System.Drawing.Size(250, 250);
			this.previewPanel.TabIndex = 0;
			this.previewPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.PreviewPanelPaint);
			//
			// okBtn
			//
			this.okBtn.Anchor = ( (System.Windows.Forms.AnchorStyles)(( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right) ) );
			this.okBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okBtn.Image = ( (System.Drawing.Image)(resources.GetObject("okBtn.Image")) );
			this.okBtn.Location = new System.Drawing.Point(368, 366);
			this.okBtn.Name = "okBtn";
			this.okBtn.Size = new System.Drawing.Size(88, 40);
			this.okBtn.TabIndex = 5;
			this.okBtn.Text = "Finish";
			this.okBtn.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
			this.okBtn.UseVisualStyleBackColor = true;
			this.okBtn.Click += new System.EventHandler(this.OkBtnClick);
			//
			// setupImagePanel
			//
			this.setupImagePanel.Anchor = ( (System.Windows.Forms.AnchorStyles)(((( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom ) | System.Windows.Forms.AnchorStyles.Left ) | System.Windows.Forms.AnchorStyles.Right) ) );
			this.setupImagePanel.Controls.Add(this.openImageBtn);
			this.setupImagePanel.Controls.Add(this.currentPathGroupBox);
			this.setupImagePanel.Location = new System.Drawing.Point(274, 66);
			this.setupImagePanel.Name = "setupImagePanel";
			this.setupImagePanel.Size = new System.Drawing.Size(286, 294);
			this.setupImagePanel.TabIndex = 6;
			this.setupImagePanel.VisibleChanged += new System.EventHandler(this.SetupPanelVisibleChanged);
			//
			// setupFramePanel
			//
			this.setupFramePanel.Anchor = ( (System.Windows.Forms.AnchorStyles)(((( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom ) | System.Windows.Forms.AnchorStyles.Left ) | System.Windows.Forms.AnchorStyles.Right) ) );
			this.setupFramePanel.Controls.Add(this.clearFrameBtn);
			this.setupFramePanel.Controls.Add(this.framesGroupBox);
			this.setupFramePanel.Controls.Add(this.framesetsGroupBox);
			this.setupFramePanel.Location = new System.Drawing.Point(274, 66);
			this.setupFramePanel.Name = "setupFramePanel";
			this.setupFramePanel.Size = new System.Drawing.Size(286, 294);
			this.setupFramePanel.TabIndex = 7;
			this.setupFramePanel.Visible = false;
			this.setupFramePanel.VisibleChanged += new System.EventHandler(this.SetupPanelVisibleChanged);
			//
			// clearFrameBtn
			//
			this.clearFrameBtn.Enabled = false;
			this.clearFrameBtn.Location = new System.Drawing.Point(186, 19);
			this.clearFrameBtn.Name = "crearFrameBtn";
			this.clearFrameBtn.Size = new System.Drawing.Size(91, 24);
			this.clearFrameBtn.TabIndex = 3;
			this.clearFrameBtn.Text = "Clear frame";
			this.clearFrameBtn.UseVisualStyleBackColor = true;
			this.clearFrameBtn.Click += new System.EventHandler(this.ClearFrameBtnClick);
			//
			// setupCaptionPanel
			//
			this.setupCaptionPanel.Anchor = ( (System.Windows.Forms.AnchorStyles)(((( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom ) | System.Windows.Forms.AnchorStyles.Left ) | System.Windows.Forms.AnchorStyles.Right) ) );
			this.setupCaptionPanel.Controls.Add(this.captionTextBox);
			this.setupCaptionPanel.Location = new System.Drawing.Point(274, 66);
			this.setupCaptionPanel.Name = "setupCaptionPanel";
			this.setupCaptionPanel.Size = new System.Drawing.Size(286, 294);
			this.setupCaptionPanel.TabIndex = 8;
			this.setupCaptionPanel.Visible = false;
			this.setupCaptionPanel.VisibleChanged += new System.EventHandler(this.SetupPanelVisibleChanged);
			//
			// nextStepBtn
			//
			this.nextStepBtn.Anchor = ( (System.Windows.Forms.AnchorStyles)(( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right) ) );
			this.nextStepBtn.Image = ( (System.Drawing.Image)(resources.GetObject("nextStepBtn.Image")) );
			this.nextStepBtn.Location = new System.Drawing.Point(287, 366);
			this.nextStepBtn.Name = "nextStepBtn";
			this.nextStepBtn.Size = new System.Drawing.Size(75, 40);
			this.nextStepBtn.TabIndex = 9;
			this.nextStepBtn.Text = "Next";
			this.nextStepBtn.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
			this.nextStepBtn.UseVisualStyleBackColor = true;
			this.nextStepBtn.Click += new System.EventHandler(this.NextStep);
			//
			// backStepBtn
			//
			this.backStepBtn.Anchor = ( (System.Windows.Forms.AnchorStyles)(( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right) ) );
			this.backStepBtn.Enabled = false;
			this.backStepBtn.Image = ( (System.Drawing.Image)(resources.GetObject("backStepBtn.Image")) );
			this.backStepBtn.Location = new System.Drawing.Point(206, 366);
			this.backStepBtn.Name = "backStepBtn";
			this.backStepBtn.Size = new System.Drawing.Size(75, 40);
			this.backStepBtn.TabIndex = 10;
			this.backStepBtn.Text = "Back";
			this.backStepBtn.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.backStepBtn.UseVisualStyleBackColor = true;
			this.backStepBtn.Click += new System.EventHandler(this.BackStep);
			//
			// cancelBtn
			//
			this.cancelBtn.Anchor = ( (System.Windows.Forms.AnchorStyles)(( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right) ) );
			this.cancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelBtn.Image = ( (System.Drawing.Image)(resources.GetObject("cancelBtn.Image")) );
			this.cancelBtn.Location = new System.Drawing.Point(112, 366);
			this.cancelBtn.Name = "cancelBtn";
			this.cancelBtn.Size = new System.Drawing.Size(88, 40);
			this.cancelBtn.TabIndex = 11;
			this.cancelBtn.Text = "Cancel";
			this.cancelBtn.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.cancelBtn.UseVisualStyleBackColor = true;
			//
			// stepTextLabel
			//
			this.stepTextLabel.BackColor = System.Drawing.SystemColors.ControlDark;
			this.stepTextLabel.Dock = System.Windows.Forms.DockStyle.Top;
			this.stepTextLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 24F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)( 204 )));
			this.stepTextLabel.Image = ( (System.Drawing.Image)(resources.GetObject("stepTextLabel.Image")) );
			this.stepTextLabel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.stepTextLabel.Location = new System.Drawing.Point(0, 0);
			this.stepTextLabel.Name = "stepTextLabel";
			this.stepTextLabel.Size = new System.Drawing.Size(578, 52);
			this.stepTextLabel.TabIndex = 12;
			this.stepTextLabel.Text = "1. Select image";
			this.stepTextLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			//
			// ComposeShotMaster
			//
			this.AcceptButton = this.okBtn;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.CancelButton = this.cancelBtn;
			this.ClientSize = new System.Drawing.Size(578, 418);
			this.ControlBox = false;
			this.Controls.Add(this.stepTextLabel);
			this.Controls.Add(this.setupCaptionPanel);
			this.Controls.Add(this.cancelBtn);
			this.Controls.Add(this.backStepBtn);
			this.Controls.Add(this.nextStepBtn);
			this.Controls.Add(this.setupFramePanel);
			this.Controls.Add(this.setupImagePanel);
			this.Controls.Add(this.okBtn);
			this.Controls.Add(this.readyShotGroupBox);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.Icon = ( (System.Drawing.Icon)(resources.GetObject("$this.Icon")) );
			this.Name = "ComposeShotMaster";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Setup shot master";
			this.Shown += new System.EventHandler(this.ComposeShotMasterShown);
			this.currentPathGroupBox.ResumeLayout(false);
			this.framesGroupBox.ResumeLayout(false);
			this.framesetsGroupBox.ResumeLayout(false);
			this.readyShotGroupBox.ResumeLayout(false);
			this.setupImagePanel.ResumeLayout(false);
			this.setupFramePanel.ResumeLayout(false);
			this.setupCaptionPanel.ResumeLayout(false);
			this.setupCaptionPanel.PerformLayout();
			this.ResumeLayout(false);
		}

		private void PreviewPanelPaint(Object sender, PaintEventArgs paintEvent)
		{
			Rectangle panelBounds = previewPanel.ClientRectangle;
			Rectangle shotBounds;

			// When Draw returns false nothing is painted. Otherwise the holder has already sized
			// ResizedImage to fit the panel, so it is drawn unscaled at AdjustedArea.
			if( !( this._baseFrames.Draw(panelBounds) ) ) {
				return;
			}

			shotBounds = this._baseFrames.AdjustedArea;
			paintEvent.Graphics.DrawImageUnscaled(
				this._baseFrames.ResizedImage,
				shotBounds);
		}

		private void OpenImageBtnClick(Object sender, EventArgs e)
		{
			imageDialog.ShowDialog();
		}

		private void ImageDialogFileOk(Object sender, CancelEventArgs e)
		{
			// The orientation is read before Load so the check below can detect a change caused by
			// the new image.
			bool wasLandscape = this._baseFrames.IsOrentationLandscape;

			// Both a failed load and a load that leaves no image count as failure. The label is
			// reset and the preview is not refreshed.
			if( !( this._baseFrames.Load(imageDialog.FileName) )
			    || !( this._baseFrames.ImageLoaded() ) ) {
				MessageBox.Show("Could not open image");
				this.currentImagePathLabel.Text = "None";
			} else {
				this.currentImagePathLabel.Text = this._baseFrames.FileName;
				// The frameset is re-chosen only when the image went from landscape to portrait or
				// back. The current frame is then looked up again by its id in the new set.
				if( wasLandscape != this._baseFrames.IsOrentationLandscape ) {
					if( this._FramemasterFramesets.SelectBestFrameset(this._baseFrames.IsOrentationLandscape) ) {
						FrameDescription desc =
							this._baseFrames.WatermarkProperties.GetDescription();
						// The frame with the same id is taken from the newly chosen frameset,
						// keeping the user's frame choice across the orientation switch.
						this._baseFrames.WatermarkProperties.CopyFrom(this._FramemasterFramesets.CurrentFrameset[desc.Id]);
					}

					// If the watermark still has no status or failed, the first frameset in the
					// combo box is selected, and its SelectedIndexChanged handler runs.
					if( ( this._baseFrames.WatermarkProperties.GetStatus() == default(ImageStatus) )
					    || ( this._baseFrames.WatermarkProperties.GetStatus() == ImageStatus.Failed ) ) {
						this.framesetsComboBox.SelectedIndex = 0;
					}
				}
				previewPanel.Refresh();
			}
		}

		private void OkBtnClick(Object sender, EventArgs e)
		{
			// okBtn carries DialogResult.OK, so closing here returns OK to a ShowDialog caller.
			// captionTextBox accepts Return, so Enter inside the caption adds a new line instead
			// of pressing Finish.
			Close();
		}

		private void NextStep(Object sender, EventArgs e)
		{
			this.SetupStep(this._step + 1);
		}

		private void BackStep(Object sender, EventArgs e)
		{
			this.SetupStep(this._step - 1);
		}

		private void SetupStep(Int32 step)
		{
			// The request is clamped. Back on page 0 asks for -1 and stays at 0, and Next on page
			// 2 asks for 3 and stays at 2.
			Int32 newStep = Math.Max(ComposeShotMaster.SelectImageStep, step);
			newStep = Math.Min(ComposeShotMaster.WriteCaptionStep, newStep);

			this._step = newStep;
			switch(this._step) {
				case ComposeShotMaster.SelectImageStep:
					// Changing panel visibility raises SetupPanelVisibleChanged, which enables or
					// disables Back and Next for the new page.
					setupImagePanel.Visible = true;
					setupFramePanel.Visible = false;
					setupCaptionPanel.Visible = false;
					this.stepTextLabel.Text = "1. Select image";
					break;
				case ComposeShotMaster.FrameImageStep:
					setupImagePanel.Visible = false;
					setupFramePanel.Visible = true;
					setupCaptionPanel.Visible = false;
					this.stepTextLabel.Text = "2. Turn image in frame";
					break;
				case ComposeShotMaster.WriteCaptionStep:
					setupImagePanel.Visible = false;
					setupFramePanel.Visible = false;
					setupCaptionPanel.Visible = true;
					this.stepTextLabel.Text = "3. Type in caption";
					break;
			}
		}

		private void SetupPanelVisibleChanged(Object sender, EventArgs e)
		{
			// The state is taken from which panel is visible, not from _step. Back is off on the
			// first page and Next is off on the last.
			this.backStepBtn.Enabled = !( setupImagePanel.Visible );
			this.nextStepBtn.Enabled = !( setupCaptionPanel.Visible );
		}

		private void ClearFrameBtnClick(Object sender, EventArgs e)
		{
			this._baseFrames.WatermarkFilename = String.Empty;
			this.framesListView.SelectedIndices.Clear();
			// After the filename is cleared, the button state is worked out again from the
			// watermark status instead of simply being switched off.
			this.clearFrameBtn.Enabled =
				( this._baseFrames.WatermarkProperties.GetStatus() > default(ImageStatus) )
					&& ( this._baseFrames.WatermarkProperties.GetStatus() != ImageStatus.Failed );
			this.previewPanel.Refresh();
		}

		#endregion

		#region Frames list

		private void FramesListViewVisibleChanged(Object sender, EventArgs e)
		{
			if( !( this.framesListView.Visible ) ) {
				return;
			}

			// When the list becomes visible it scrolls to the selected frame. If nothing is
			// selected, it scrolls to the current watermark's id in the current frameset.
			if( this.framesListView.SelectedIndices.Count > 0 ) {
				this.framesListView.EnsureVisible(this.framesListView.SelectedIndices[0]);
			} else {
				try {
					FrameDescription desc = this._baseFrames.WatermarkProperties.GetDescription();
					Int32 targetIndex =
						this._FramemasterFramesets.CurrentFrameset.GetIndexFromName(desc.Id);
					this.framesListView.EnsureVisible(targetIndex);
				} catch( Exception ) {
				}
			}
		}

		private void FramesListViewRetrieveVirtualItem(Object sender, RetrieveVirtualItemEventArgs retrieveEvent)
		{
			// Virtual mode asks for each row by index, and the row is built from the current
			// frameset.
			retrieveEvent.Item = this._FramemasterFramesets.CurrentFrameset.GetImageListView(retrieveEvent.ItemIndex);
		}

		private void FramesListViewSelectedIndexChanged(Object sender, EventArgs e)
		{
			ImageInformation selectedFrame = null;

			if( this.framesListView.SelectedIndices.Count == 0 ) {
				return;
			}

			// MultiSelect is off, so only the first selected index matters.
			selectedFrame = this._FramemasterFramesets.CurrentFrameset[this.framesListView.SelectedIndices[0]];
			if( selectedFrame == null ) {
				return;
			}

			// The preview is redrawn only when a different frame file is chosen. Selecting the
			// current frame again does nothing.
			if( this._baseFrames.WatermarkFilename != selectedFrame.GetFileName() ) {
				this._baseFrames.WatermarkFilename = selectedFrame.GetFileName();
				this.clearFrameBtn.Enabled = true;
				this.previewPanel.Refresh();
			}
		}

		private void FramesetsComboBoxSelectedIndexChanged(Object sender, EventArgs e)
		{
			// The virtual list is emptied before switching framesets so no rows are requested from
			// the old set. FramesetsFilledHandler sets the new size.
			this.FillListViewFrameSet(0);
			this._FramemasterFramesets.Select(this.framesetsComboBox.Text, this._baseFrames.IsOrentationLandscape);
		}

		private void FramesListViewDrawItem(Object sender, DrawListViewItemEventArgs listEvent)
		{
			// While nothing is selected, a row whose second sub-item equals the current watermark
			// id is marked selected. The comparison ignores case. This makes the current frame
			// appear highlighted.
			if( this.framesListView.SelectedIndices.Count == 0 ) {
				FrameDescription frameDesc = this._baseFrames.WatermarkProperties.GetDescription();
				if( listEvent.Item.SubItems[1].Text.ToLowerInvariant() == frameDesc.Id.ToLowerInvariant() ) {
					listEvent.Item.Selected = true;
				}
			}
			ShotSetups.ListViewItemUtilities.DrawListItem(listEvent);
		}

		private void FillListViewFrameSet(Int32 totalItems)
		{
			try {
				// When the retry in the catch also throws, that exception propagates to the
				// caller.
				this.framesListView.VirtualListSize = totalItems;
			} catch( System.Exception ) {
				// sometimes, e.g. when enabling custom draw mode, an
				// overflow error is triggered... That error doesn't
				// seem to have negative repercussions, so just ignore it.
				this.framesListView.VirtualListSize = totalItems;
			}
		}

		private void FramesetsLoadedHandler(Object sender, EventArgs loadedEvent)
		{
			// Invoke runs this same handler again on the UI thread. The return stops the body from
			// running a second time on the calling thread.
			if( this.InvokeRequired ) {
				Object[] args = { sender, loadedEvent };
				this.Invoke(new EventHandler(this.FramesetsLoadedHandler), args);
				return;
			}
			this.framesetsComboBox.Items.AddRange(this._FramemasterFramesets.Names);
			// With no watermark status the first frameset is chosen. Otherwise the frameset that
			// contains the current watermark file is chosen, and its name is shown in the combo
			// box.
			if( this._baseFrames.WatermarkProperties.GetStatus() == default(ImageStatus) ) {
				this.framesetsComboBox.SelectedIndex = 0;
			} else if( this._FramemasterFramesets.SelectFramesetOf(this._baseFrames.WatermarkFilename, this._baseFrames.IsOrentationLandscape) ) {
				this.framesetsComboBox.Text = this._FramemasterFramesets.CurrentFrameset.Name;
			}
		}

		private void FramesetsFilledHandler(Object sender, FramesetsFilledEventArgs filledEvent)
		{
			if( this.InvokeRequired ) {
				Object[] args = { sender, filledEvent };
				this.Invoke(new FramesetsFilledEventHandler(this.FramesetsFilledHandler), args);
				return;
			}
			// The list is resized to the new item count, then the visible-changed logic is reused
			// to scroll to the current frame.
			this.FillListViewFrameSet(filledEvent.TotalItems);
			this.FramesListViewVisibleChanged(this, new EventArgs());
		}

		#endregion

		#region Caption

		private void CaptionTextBoxTextChanged(Object sender, EventArgs e)
		{
			// Each keystroke copies the caption into the holder and repaints the preview.
			this._baseFrames.CaptionText = this.captionTextBox.Text;
			this.previewPanel.Refresh();
		}

		#endregion

		#region ShotMasterData accessors

		public ImageHolder ShotMasterData
		{
			get {
				// This is the same holder the wizard edited, not a copy. Pressing Cancel does not
				// undo changes already made to it.
				return this._baseFrames;
			}
		}

		#endregion

		#region Event handlers

		private void ComposeShotMasterShown(Object sender, EventArgs e)
		{
			String noImageFile = "None";

			// Filter texts come from the assembly's resources, so the filter words follow the
			// resource strings.
			ResourceManager resources = new ResourceManager("ShotOnDesktop.ShotOnDesktop", Assembly.GetExecutingAssembly());

			this.imageDialog.Filter =
				StockFileFilter.Multiple(
					resources.GetString("ImageDialogFilterFiles"),
					resources.GetString("ImageDialogFilterAllFiles"));
			this.imageDialog.FilterIndex = StockFileFilter.MultipleIndex;

			if( this._baseFrames.FileName.Length > 0 ) {
				noImageFile = this._baseFrames.FileName;
			}
			this.currentImagePathLabel.Text = noImageFile;

			this.frameImages.ImageSize = ShotSetups.ListViewItemUtilities.StockFrameImageSize;

			// _FramemasterFramesets is created here, so the frames-list and image-dialog handlers
			// that use it depend on Shown having run first. The loaded handler is registered
			// before LoadSystemFramesets is called.
			this._FramemasterFramesets = new Framesets();
			this._FramemasterFramesets.SetFramesetsLoadedHandler(
				new EventHandler(this.FramesetsLoadedHandler));
			this._FramemasterFramesets.LoadSystemFramesets();
			this._FramemasterFramesets.SetupLocalFramesets(
				new FramesetsFilledEventHandler(this.FramesetsFilledHandler));

			this.captionTextBox.Text = this._baseFrames.CaptionText;
			// The handler is attached after the initial caption is set, so loading the caption
			// does not trigger a repaint.
			this.captionTextBox.TextChanged += new EventHandler(this.CaptionTextBoxTextChanged);

		}

		#endregion

		#endregion

		#region Instance properties

		private Framesets _FramemasterFramesets;

		#endregion

		#region Class attributes

		/// <summary>
		/// The step numbers are consecutive, so Next and Back can move by plus or minus one and be
		/// clamped between the first and last values.
		/// </summary>
		private const Int32 SelectImageStep = 0;
		private const Int32 FrameImageStep = 1;
		private const Int32 WriteCaptionStep = 2;

		#endregion
	}

	#endregion

	#region Class StockFileFilter

	public class StockFileFilter
	{
		#region Class methods

		#region StockFileFilter

		/// <summary>
		/// The result is cached on the first call, and later calls return it unchanged whatever
		/// their arguments. Suppose two decoders are described X and Y with extensions *.x and *.y,
		/// imageFilter is "files" and allFilesFilter is "all". The result is then "X files
		/// (*.x)|*.x|Y files (*.y)|*.y|all (*.x;*.y)|*.x;*.y".
		/// </summary>
		public static String Multiple(String imageFilter, String allFilesFilter)
		{
			if( ( StockFileFilter._DialogFilter ).Length > 0 ) {
				return( StockFileFilter._DialogFilter );
			}

			foreach(ImageCodecInfo encoder in StockFileFilter._Encoders) {
				StockFileFilter._AllImageFilters =
					StockFileFilter._AllImageFilters + encoder.FilenameExtension + ";";
				StockFileFilter._DialogFilter =
					StockFileFilter._DialogFilter + encoder.FormatDescription;
				StockFileFilter._DialogFilter =
					StockFileFilter._DialogFilter + " " + imageFilter + " (";
				StockFileFilter._DialogFilter =
					StockFileFilter._DialogFilter + encoder.FilenameExtension + ")|";
				StockFileFilter._DialogFilter =
					StockFileFilter._DialogFilter + encoder.FilenameExtension + "|";
			}

			StockFileFilter._DialogFilter =
				StockFileFilter._DialogFilter + allFilesFilter + " (";
			// Substring drops the trailing semicolon left by the loop above.
			StockFileFilter._DialogFilter =
				StockFileFilter._DialogFilter + StockFileFilter._AllImageFilters.Substring(
					0, StockFileFilter._AllImageFilters.Length - 1);
			StockFileFilter._DialogFilter =
				StockFileFilter._DialogFilter + ")|";
			StockFileFilter._DialogFilter =
				StockFileFilter._DialogFilter + StockFileFilter._AllImageFilters.Substring(
					0, StockFileFilter._AllImageFilters.Length - 1);

			return StockFileFilter._DialogFilter;
		}

		#endregion

		#endregion

		#region Class accessors

		/// <summary>
		/// The combined entry comes after one entry per decoder. Its 1-based FilterIndex is
		/// therefore the decoder count plus one; with 8 decoders it is 9.
		/// </summary>
		public static Int32 MultipleIndex
		{
			get {
				return StockFileFilter._AllEncoders;
			}
		}

		/// <summary>
		/// Stays empty until Multiple has run once.
		/// </summary>
		public static String AllImageFilters
		{
			get {
				return StockFileFilter._AllImageFilters;
			}
		}

		#endregion

		#region Class variables

		private static String _DialogFilter = "";
		private static Int32 _AllEncoders;
		private static String _AllImageFilters = "";
		private static ImageCodecInfo[] _Encoders = ImageCodecInfo.GetImageDecoders();

		#endregion

		#region Class constructor

		static StockFileFilter()
		{
			// Static field initializers run before this body, so _Encoders is already filled when
			// it is read.
			StockFileFilter._AllEncoders = StockFileFilter._Encoders.Length + 1;
		}

		#endregion
	}

	#endregion

	#region Class SourceFrameSetCoder

	public class SourceFrameSetCoder: DataTable
	{
		#region Instance methods

		/// <summary>
		/// Builds a table named sourceName plus "DataTable". Its columns come from two parallel
		/// pipe-separated lists of names and type names.
		/// </summary>
		public SourceFrameSetCoder(String sourceName, String columnNames, String columnTypes)
			: base(sourceName + "DataTable")
		{
			Int32 index;
			String[] names = null;
			String[] types = null;
			DataColumn col = null;
			char[] strSeparator = null;
			Boolean success = false;

			try {
				this._SourceName = sourceName;
				strSeparator = new char[] {'|'};
				names = columnNames.Split(strSeparator);
				types = columnTypes.Split(strSeparator);
				// Extra entries in the longer list are ignored.
				Int32 minCols = Math.Min(names.Length, types.Length);
				for(index = 0; index < minCols; index++) {
					// The type name is prefixed with "System.", so "Int32" resolves to
					// System.Int32.
					col = new DataColumn(names[index], System.Type.GetType("System." + types[index]));
					col.Caption = names[index];
					this.Columns.Add(col);
				}
				success = true;
			} finally {
				// The table is disposed before the exception from a failed column setup
				// propagates.
				if( !success ) {
					Dispose();
				}
			}
		}

		/// <summary>
		/// The class has no resources of its own, so both paths hand straight to the DataTable's
		/// Dispose.
		/// </summary>
		protected override void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
		{
			if( disposing ) {
				try {
				} finally {
					base.Dispose(true);
				}
			} else {
				base.Dispose(false);
			}
		}

		#endregion

		#region Instance attributes

		/// <summary>
		/// Keeps the sourceName as given, without the "DataTable" suffix used for the table name.
		/// </summary>
		private String _SourceName;

		#endregion
	}

	#endregion
}
