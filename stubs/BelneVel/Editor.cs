// Stand-in for the host program's editor interfaces and its plug-in loader. The editor behind
// IXEditor and the loader are the host's.
using System;
using BelneVel.PlugIn;

namespace BelneVel.PlugIn.Editor
{
	public enum EditModes { NoEdit, Forced }
	public enum PrintModes { }

	public class DocumentEventEventArgs : EventArgs
	{
		public DocumentEventEventArgs(IEditorDocument document) { Document = document; }
		public readonly IEditorDocument Document;
	}
	public delegate void DocumentEventHandler(object sender, DocumentEventEventArgs e);

	public interface IEditorDocument
	{
		void SaveAs(string newName);
		void Close(bool save);
		void Close();
		bool PrintFile(PrintModes flags);
		bool IsClosed { get; }
		string FullName { get; }
		bool Modified { get; }
		string Name { get; }
		EditModes EditMode { get; }
		bool IsAutoLoaded { get; }
		event DocumentEventHandler Closed;
	}

	/// <summary>A plug-in that the host opens files of its extension with.</summary>
	public interface IEditorPlugIn
	{
		void PrintDocument(string fullName, PrintModes printMode);
		IEditorDocument OpenDocument(string fullName, EditModes editMode);
		void CloseDocument(string fullName);
		void CloseDocument(string fullName, bool save);
		IEditorDocument CurrentDocument { get; }
		IEditorDocument[] Documents { get; }
		event DocumentEventHandler DocumentOpend;
		event DocumentEventHandler DocumentClosed;
	}
}

namespace BelneVel.PlugIn.XEditor
{
	public enum EditModes { IsUserWindow, Forced }
	public enum OpenModes { Default, FromCurrentProgram }

	public interface IXEditor
	{
		void OpenBuffer(string fullName, EditModes editMode, short line, short column, OpenModes openMode);
	}
}

namespace BelneVel.Loader
{
	public class PlugInData
	{
		public PlugInData(object plugIn) { PlugIn = plugIn; }
		public readonly object PlugIn;
		/// <summary>Null until the loader shows the plug-in.</summary>
		public PlugInDisplay PlugInDisplay;
	}

	public interface IPlugInLoader
	{
		PlugInData GetCurrentPlugIn(PlugInRole role);
		void ShowPlugIn(PlugInData data);
	}
}
