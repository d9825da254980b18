/*
 * Presents an ErrorView to the editor framework as a read-only document: it reports no edit mode,
 * is never modified and is not auto-loaded. Closing is forwarded to ErrorView.CloseDocument with
 * the document's full name. After that, the document marks itself closed and raises Closed.
 */
using System.IO;
using BelneVel.PlugIn.Editor;

namespace BelneVel.FileServices.ErrorView
{
	/// <summary>
	/// This class wraps the ErrorView class and makes it a EditDocument.
	/// BASIS uses this bridge to display the ErrorView.
	/// </summary>
	public class EditorDocument : IEditorDocument
	{
    #region member variables
    private ErrorView errorView;
    private bool closed = false;
    private string fullName;
    #endregion

    #region initiatialization

    public EditorDocument(string fullName, ErrorView errorView)
		{
      this.fullName = fullName;
      this.errorView = errorView;
    }
    #endregion

    #region Methods
    public void SaveAs(string newName)
    {
    }
    public void Close(bool save)
    {
      // The view closes the document before the flag is set and listeners are notified, so Closed
      // handlers see IsClosed as true.
      errorView.CloseDocument(FullName, save);
      closed = true;

      if(Closed != null)
      {
        Closed(this, new DocumentEventEventArgs(this));
      }
    }
    public void Close()
    {
      // Closing without arguments asks for save set to true.
      Close(true);
    }
    public bool PrintFile(PrintModes flags)
    {
      return true;
    }
    #endregion

    #region Properties
    public bool IsClosed
    {
      get { return closed; }
    }
    public string FullName
    {
      get { return fullName; }
    }
    public bool Modified
    {
      get { return false; }
    }
    public string Name
    {
      // Only the file-name part of fullName, without the directory.
      get { return System.IO.Path.GetFileName(fullName); }
    }
    #endregion

    #region IEditorDocument Members

    public event DocumentEventHandler Closed;
  
    public EditModes EditMode
    {
      get
      {
        return EditModes.NoEdit;
      }
    }
    public bool IsAutoLoaded
    {
      get
      {
        return false;
      }
    }

    #endregion
  }
}
