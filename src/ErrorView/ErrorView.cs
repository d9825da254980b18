/*
 * Shows a document's error list in a panel, with an optional description pane below a splitter. On
 * connection it loads its saved settings. If the description is turned off, it removes the label
 * and splitter. Otherwise, a change of selection fills the label and enables or disables the jump
 * command. A non-empty first parameter to Show opens that document, refreshes the list and raises
 * the open event. Cancel, CloseDocument and Escape end in a close request. Soft keys reload the
 * list or send the active editor to the selected error's module, line and column.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections;
using System.Drawing;
using BelneVel.PlugIn;
using BelneVel.PlugIn.XEditor;
using BelneVel.PlugIn.Editor;
using BelneVel.KRCModel;
using BelneVel.Loader;
using BelneVel.KRCModel.Peripheries;
using BelneVel.KRCModel.Commands;
using BelneVel.KRCModel.Messages;

namespace BelneVel.FileServices.ErrorView {
	[PlugInPlacement(DispPlacement.DisplayRight, DisplayMode = default(DispMode), CommandBarMode=CmdBarMode.OkCancel)]
	[PlugInEditor("ERR")]
	public class ErrorView : PlugInBase, IEditorPlugIn
	{
		public enum ErrViewErrors { Unknown, NoErrorsToView, }

		/// <summary>
		/// These values are the command numbers registered in SetCommandMap and passed when
		/// enabling the jump command.
		/// </summary>
		enum MP { Refresh = 14, JumpToLine = 21 }
		Container components = null;
		Label descriptionLabel;
		ErrorListView errorListView;
		IPlugInLoader plugInLoader;
		Splitter splitter;
		ErrorViewConfig config;
		
		public ErrorView(DispMode DisplayMode, CmdBarMode CommandBarMode) : base(DisplayMode, CommandBarMode)
		{
			InitializeComponent();

			// The list is docked Fill, so bringing it to the front makes it lay out last and take
			// only the space the bottom-docked splitter and label leave.
			this.errorListView.BringToFront();
			this.descriptionLabel.Height = 80;

			SetCommandMap(new CommandItem[] {
				new CommandItem((short) MP.Refresh, new CommandItem.CommandDelegate(Refresh)),
				new CommandItem((short) MP.JumpToLine, new CommandItem.CommandDelegate(JumpToLine))});

			// Parameter key slot 4 gets a stepping button whose increments move the selected row
			// through OnIncParam.
			this.thisPlugInDisplay.ParamKeyBar[4] = new ParamKeyButton();
			this.thisPlugInDisplay.ParamKeyBar[4].Increment += new IncrementEventHandler(OnIncParam);
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
				if (this.components != null) 
					this.components.Dispose();
			base.Dispose (disposing);
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.splitter = new System.Windows.Forms.Splitter();
			this.descriptionLabel = new System.Windows.Forms.Label();
			this.errorListView = new ErrorListView(this);
			this.SuspendLayout();
			// 
			// splitter
			// 
			this.splitter.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.splitter.Location = new System.Drawing.Point(0, 267);
			this.splitter.Name = "Splitter";
			this.splitter.Size = new System.Drawing.Size(224, 5);
			this.splitter.TabIndex = 4;
			this.splitter.TabStop = false;
			// 
			// descriptionLabel
			// 
			this.descriptionLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.descriptionLabel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.descriptionLabel.Location = new System.Drawing.Point(0, 272);
			this.descriptionLabel.Name = "DescriptionLabel";
			this.descriptionLabel.Size = new System.Drawing.Size(224, 40);
			this.descriptionLabel.TabIndex = 2;
			// 
			// errorListView
			// 
			this.errorListView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.errorListView.FullRowSelect = true;
			this.errorListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.errorListView.Location = new System.Drawing.Point(0, 16);
			this.errorListView.MultiSelect = false;
			this.errorListView.Name = "ErrorListView";
			this.errorListView.Size = new System.Drawing.Size(224, 251);
			this.errorListView.TabIndex = 3;
			this.errorListView.View = System.Windows.Forms.View.Details;
			this.errorListView.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnErrorListViewKeyUp);
			// 
			// ErrorView
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                    this.errorListView,
                                                                    this.splitter,
                                                                    this.descriptionLabel});
			this.Name = "ErrorView";
			this.ResumeLayout(false);
		}
		#endregion

		#region Standard PlugIn Routines
		protected override void OnConnection()
		{
			base.OnConnection ();

			// LanguageString is static, and until its model is set, Get returns raw keys instead
			// of translated text.
			LanguageString.krcModel = this.krcModel;
			plugInLoader = (IPlugInLoader) krcModel.GetService(typeof(IPlugInLoader));

			// The setting read here is written back in OnDisconnection, so ShowDescription
			// persists across sessions.
			config = (ErrorViewConfig) krcModel.Persistence.Deserialize(this, typeof(ErrorViewConfig));

			// The selection handler is attached only when the description is shown, so with it off
			// the jump command is never toggled by selection.
			if (config.ShowDescription == false)
			{
				this.Controls.Remove(splitter);
				this.Controls.Remove(descriptionLabel);
			}
			else
				errorListView.SelectedIndexChanged += new EventHandler(OnErrorListViewSelectedIndexChanged);
		}

		protected override void OnDisconnection()
		{
			base.OnDisconnection ();

			krcModel.Persistence.Serialize(this, config);
		}

		public override void Show(object [] parameter)
		{
			base.Show (parameter);
			// An empty parameter array or an empty first string leaves the current list as it is.
			// Clearing the label drops the previous document's description.
			if (parameter.Length > 0 && parameter[0].ToString().Length > 0)
			{
				this.descriptionLabel.Text = string.Empty;
				OpenDocument(parameter[0].ToString(), BelneVel.PlugIn.Editor.EditModes.Forced);
			}
		}

		protected override void OnNewLanguage()
		{
			base.OnNewLanguage ();

			SetHeader();

			errorListView.LanguageChanged();
		}
		#endregion

		#region Event-Handler
		protected override void OnBackColorChanged(EventArgs e)
		{
			base.OnBackColorChanged(e);
			this.descriptionLabel.BackColor = this.BackColor;
			this.splitter.BackColor = SystemColors.Control;
		}

		protected override void OnShowHelp()
		{
			// With no row selected there is no error to ask for.
			if (errorListView.SelectedItems.Count == 0) return;
			// The help key is "M_" followed by the error number, the same form
			// LanguageString.GetErrorDescription builds, so error 17 asks for "M_17".
			string parameter = "M_" + ((ErrorListItem) errorListView.SelectedItems[0]).ErrorNumber;
			RaiseHelp("CrossMeld", parameter);
		}

		void OnIncParam(object sender, IncrementEventArgs ea)
		{
			// With no row selected, which an empty list always has, there is nothing to step from.
			if (errorListView.SelectedIndices.Count == 0) return;
			int index = errorListView.SelectedIndices[0];

			// Plus false moves down: from row 2, Step 0 goes to row 3, and Step 4 goes to row 7,
			// or to the last row if that is beyond the end. Plus true moves up the same distance
			// and stops at 0.
			if(ea.Plus == false)
			{
				index += ea.Step + 1;
				if(index > errorListView.Items.Count - 1)
					index = errorListView.Items.Count - 1;
			}
			else
			{
				index -= ea.Step + 1;
				if(index < 0)
					index = 0;
			}
			errorListView.Items[index].Selected = true;
			errorListView.Items[index].Focused = true;
		}

		void OnErrorListViewSelectedIndexChanged(object sender, EventArgs e)
		{
			if (errorListView.SelectedIndices.Count > 0) {
				ChangeDescriptionLabel();
			}
		}

		void OnErrorListViewKeyUp(object sender, KeyEventArgs e)
		{
			switch (e.KeyCode) {
				case Keys.Escape:
					// With a document open, Escape closes it through the document. With none open,
					// it asks the host to close the panel.
					if (CurrentDocument != null) {
						CurrentDocument.Close();
					}
					else {
						RaiseCloseRequest();
					}
					break;
			}
		}
		#endregion

		#region Help routines
		void SetHeader()
		{
			if (CurrentDocument != null) {
				Text = LanguageString.Get("EDHeadline", CurrentDocument.Name);
			}
		}

		void ChangeDescriptionLabel()
		{
			ErrorListItem errorItem = (ErrorListItem) errorListView.SelectedItems[0];
			descriptionLabel.Text = errorItem.ErrorDescription + "\n" + errorItem.Parameter;

			// A value of -1 in either the line or the column means the error has no position, so
			// the jump command is disabled.
			bool boolShow = errorItem.Line != -1 && errorItem.Column != -1;
			krcModel.Commands.EnableModulProc(this, new EnableModulProcEventArgs(moduleName, (short) MP.JumpToLine, boolShow));
		}

		IXEditor CurrentEditor
		{
			get {
				PlugInData data = plugInLoader.GetCurrentPlugIn(PlugInRole.IEditor);
				// An editor plug-in with no display yet is shown first, so the editor the caller
				// gets is visible.
				if (data.PlugInDisplay == null) {
					plugInLoader.ShowPlugIn(data);
				}
				return (IXEditor) data.PlugIn;
			}
		}
		#endregion

		#region Routines launched by softkey
		void Refresh(object [] args)
		{
			descriptionLabel.Text = string.Empty;
			// ChangeDescriptionLabel reads SelectedItems[0], so a true result has to leave a row
			// selected. A false result posts a NoErrorsToView error message and closes the panel.
			if (errorListView.RefreshErrors())
				ChangeDescriptionLabel();
			else
			{
				MessageData message = krcModel.Messages.CreateMessage(MessageData.MessageTypes.Error, "ErrView", (int) ErrViewErrors.NoErrorsToView, "SystemDisplay", ErrViewErrors.NoErrorsToView.ToString());
				krcModel.Messages.Add (message);

				RaiseCloseRequest();
			}
		}
		void JumpToLine(object [] args)
		{ 
			IXEditor editor = CurrentEditor;
			if (errorListView.SelectedItems.Count == 0 || editor == null) return;
			editor.OpenBuffer(((ErrorListItem) errorListView.SelectedItems[0]).Module, BelneVel.PlugIn.XEditor.EditModes.Forced, (short) ((ErrorListItem) errorListView.SelectedItems[0]).Line, (short) ((ErrorListItem) errorListView.SelectedItems[0]).Column, 
				OpenModes.FromCurrentProgram);
		}
		#endregion

		#region IEditorPlugin Member

		public void PrintDocument(string fullName, PrintModes printMode)
		{
		}

		IEditorDocument currentDocument;

		public IEditorDocument OpenDocument(string fullName, BelneVel.PlugIn.Editor.EditModes editMode)
		{
			// Reopening the same name keeps the existing document, but the list is still reloaded
			// from scratch.
			if (currentDocument == null || currentDocument.FullName != fullName) {
				currentDocument = new EditorDocument(fullName, this);
			}
			errorListView.RefreshErrors();
			SetHeader();
			RaiseShowRequest();
			if (DocumentOpend != null) {
				DocumentOpend(this, new DocumentEventEventArgs(currentDocument));
			}
			return currentDocument;
		}

		public void CloseDocument(string fullName)
		{ 
			CloseDocument(fullName, true);
		}

		public void CloseDocument(string fullName, bool save)
		{
			// The reference is kept before it is cleared so that DocumentClosed still carries the
			// document. It is null if nothing was open. The name passed in is not consulted.
			IEditorDocument closedDocument = currentDocument;
			if (currentDocument != null) {
				documents.Remove(currentDocument);
				currentDocument = null;
			}
			RaiseCloseRequest();
			if (DocumentClosed != null) {
				DocumentClosed(this, new DocumentEventEventArgs(closedDocument));
			}

		}

		public IEditorDocument CurrentDocument
		{
			get {
				return currentDocument;
			}
		}

		/// <summary>
		/// The view holds at most one document, so the array has either one entry or none.
		/// </summary>
		public IEditorDocument[] Documents
		{
			get {
				if (currentDocument != null) {
					return new IEditorDocument[] { currentDocument };
				} else {
					return new IEditorDocument[] {};
				}
			}
		}

		ArrayList documents = new ArrayList();

		public event DocumentEventHandler DocumentOpend;

		public event DocumentEventHandler DocumentClosed;

		#endregion

		protected override void OnCancel()
		{
			// The empty name is passed because CloseDocument always closes the current document,
			// raising the close request and the DocumentClosed event.
			CloseDocument("");
			base.OnCancel();
		}
	}
}
