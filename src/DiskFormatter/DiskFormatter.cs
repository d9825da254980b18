/*
 * Formats a volume from a small form: a drive picked or typed in the combo box, a volume label and
 * a quick-format flag. The Format command hooks this object's handlers onto the single
 * FmifsWrapper instance, disables itself and starts FormatEx asynchronously through a delegate's
 * BeginInvoke. Progress callbacks drive the progress bar on the UI thread. The Done callback
 * removes the handlers and re-enables the command, so the command stays disabled until the wrapper
 * reports completion.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using BelneVel.KRCModel.Commands;
using BelneVel.PlugIn;

using FmifsUtil;

namespace BelneVel.FileServices.DiskFormatter
{
	/// <summary>
	/// Summary description for DiskFormater.
	/// </summary>
	[PlugInPlacement(DispPlacement.SystemDisplay, DisplayMode=DispMode.Normal, CommandBarMode=CmdBarMode.ContextClose)]
	public class DiskFormatter : PlugInBase
	{
		private System.Windows.Forms.Label labelVolume;
		private System.Windows.Forms.ComboBox comboBoxVolume;
		private System.Windows.Forms.Label labelName;
		private System.Windows.Forms.TextBox textBoxName;
		private System.Windows.Forms.CheckBox checkBoxQuick;
		private System.Windows.Forms.ProgressBar progressBar;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

    /// <summary>
    /// Command id registered in the constructor's command map.
    /// </summary>
    private enum MP
    {
      Format = 20,
    }

		public DiskFormatter(DispMode DisplayMode, CmdBarMode CommandBarMode)
      : base(DisplayMode, CommandBarMode)
    {
			//
			// Required for Windows Form Designer support
			//
      InitializeComponent();

      SetCommandMap (new CommandItem[] {
        new CommandItem((short)MP.Format, new CommandItem.CommandDelegate(Format)) });
    }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.OnDisconnection ();
				if (this.components != null)
				{
					this.components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.labelVolume = new System.Windows.Forms.Label();
			this.comboBoxVolume = new System.Windows.Forms.ComboBox();
			this.labelName = new System.Windows.Forms.Label();
			this.textBoxName = new System.Windows.Forms.TextBox();
			this.checkBoxQuick = new System.Windows.Forms.CheckBox();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.SuspendLayout();
			// 
			// labelVolume
			// 
			this.labelVolume.ImageAlign = System.Drawing.ContentAlignment.BottomCenter;
			this.labelVolume.Location = new System.Drawing.Point(8, 32);
			this.labelVolume.Name = "labelVolume";
			this.labelVolume.Size = new System.Drawing.Size(80, 16);
			this.labelVolume.TabIndex = 1;
			this.labelVolume.Text = "Volume";
			this.labelVolume.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// comboBoxVolume
			// 
			this.comboBoxVolume.DropDownWidth = 80;
			this.comboBoxVolume.Items.AddRange(new object[] {
																											"A:",
																											"B:"});
			this.comboBoxVolume.Location = new System.Drawing.Point(104, 32);
			this.comboBoxVolume.Name = "comboBoxVolume";
			this.comboBoxVolume.Size = new System.Drawing.Size(80, 21);
			this.comboBoxVolume.TabIndex = 2;
			this.comboBoxVolume.Text = "A:";
			// 
			// labelName
			// 
			this.labelName.Location = new System.Drawing.Point(8, 64);
			this.labelName.Name = "labelName";
			this.labelName.Size = new System.Drawing.Size(100, 16);
			this.labelName.TabIndex = 3;
			this.labelName.Text = "Name";
			// 
			// textBoxName
			// 
			this.textBoxName.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxName.Location = new System.Drawing.Point(8, 88);
			this.textBoxName.Name = "textBoxName";
			this.textBoxName.Size = new System.Drawing.Size(173, 20);
			this.textBoxName.TabIndex = 4;
			this.textBoxName.Text = "";
			// 
			// checkBoxQuick
			// 
			this.checkBoxQuick.Location = new System.Drawing.Point(8, 136);
			this.checkBoxQuick.Name = "checkBoxQuick";
			this.checkBoxQuick.TabIndex = 5;
			this.checkBoxQuick.Text = "Quick";
			// 
			// progressBar
			// 
			this.progressBar.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.progressBar.Location = new System.Drawing.Point(8, 178);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(173, 13);
			this.progressBar.Step = 1;
			this.progressBar.TabIndex = 6;
			// 
			// DiskFormater
			// 
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.checkBoxQuick);
			this.Controls.Add(this.textBoxName);
			this.Controls.Add(this.labelName);
			this.Controls.Add(this.comboBoxVolume);
			this.Controls.Add(this.labelVolume);
			this.Name = "DiskFormater";
			this.Size = new System.Drawing.Size(197, 284);
			this.ResumeLayout(false);

		}
		#endregion

    private void Format(object[] arguments)
    {
      // Instance() returns a shared wrapper, so the handlers added here must be removed in OnDone;
      // otherwise each later Format would add another set.
      FmifsWrapper fmifs = FmifsWrapper.Instance();
      fmifs.Done += new FmifsCallback(OnDone);
      fmifs.Output += new FmifsCallback(OnOutput);
      fmifs.Progress += new FmifsCallback(OnProgress);
      FormatExDelegate formatExDelegate = new FormatExDelegate(fmifs.FormatEx);
      // The Format command is disabled before the format starts and is re-enabled only by OnDone.
      EnableModulProcEventArgs ea = new EnableModulProcEventArgs(this.Name, (short)MP.Format, false);
      krcModel.Commands.EnableModulProc(this, ea);

      // The combo box text is used, so a typed drive works as well as a listed one.
      string volume = this.comboBoxVolume.Text;
      // Runs on a thread-pool thread with floppy media, the FAT file system, the entered label and
      // cluster size 0. No completion callback is passed, so the end is seen only through the Done
      // event.
      formatExDelegate.BeginInvoke(volume, Media.Floppy, "FAT", this.textBoxName.Text, checkBoxQuick.Checked, 0, null, null);          
    }
    /// <summary>
    /// Its signature mirrors fmifs.FormatEx so the call can be started with BeginInvoke.
    /// </summary>
    private delegate void FormatExDelegate(string driveRoot, Media MediaFlag, string Format, string Label, bool QuickFormat, uint ClusterSize);

    void OnDone(object sender, FmifsCallbackArgs args)
    {
      // The format is over, so its handlers leave the shared wrapper that Format added them to.
      FmifsWrapper fmifs = FmifsWrapper.Instance();
      fmifs.Done -= new FmifsCallback(OnDone);
      fmifs.Output -= new FmifsCallback(OnOutput);
      fmifs.Progress -= new FmifsCallback(OnProgress);
      // Re-enables the command that Format disabled.
      EnableModulProcEventArgs ea = new EnableModulProcEventArgs(this.Name, (short)MP.Format, true);
      this.krcModel.Commands.EnableModulProc(this, ea);
    }
    void OnProgress(object sender, FmifsCallbackArgs args)
    {
      // Progress comes on the format's thread-pool thread; the bar is set on the thread that owns it.
      if (progressBar.InvokeRequired)
      {
        progressBar.Invoke(new FmifsCallback(OnProgress), new object[] { sender, args });
        return;
      }
      // The bar keeps its default range of 0 to 100, so the percent value is used directly as the
      // bar value.
      progressBar.Value = (int)((FmifsPercentArgs)args).percent;
    }
    void OnOutput(object sender, FmifsCallbackArgs args)
    {
    }
  }
}
