/*
 * Shows the error list for the current document of an editor plug-in. ErrorListItem keeps every
 * value as subitem text: setters format numbers, getters parse them back, and setting ErrorNumber
 * also fills the translated description. RefreshErrors rebuilds the list from CodeError.GetList
 * for the current document's full name. It drops all rows if building fails, then selects the
 * first row and sizes the description column.
 */
using System;
using System.Windows.Forms;
using BelneVel.Archive;
using BelneVel.KrcFileLib;
using BelneVel.PlugIn.Editor;

namespace BelneVel.FileServices.ErrorView
{
	public class ErrorListItem : ListViewItem
	{
    public ErrorListItem()
    {
      // insert empty subitems
      SubItems.AddRange(new string[] {"", "", "", "", ""});
    }
    public ErrorListItem(ErrorItem item)
    {
      // insert empty subitems
      SubItems.AddRange(new string[] {"", "", "", "", ""});

      // The ErrorNumber setter writes both the number and its looked-up description, filling
      // indices 2 and 3.
      Line = item.Line;
      Column = item.Column;
      ErrorNumber = item.ErrorNumber;
      Parameter = item.Parameter;
      Module = item.KrlModule;
    }
    public int Line
    {
      // Line lives in the item text itself, which is index 0 of the row.
      get {return int.Parse(this.Text);}
      set {this.Text = value.ToString();}
    }
    public int Column
    {
      get {return int.Parse(SubItems[1].Text);}
      set {SubItems[1].Text = value.ToString();}
    }
    public int ErrorNumber
    {
      get {return int.Parse(SubItems[2].Text);}
      set 
      {
        SubItems[2].Text = value.ToString();
        SubItems[3].Text = LanguageString.GetErrorDescription(value);
      }
    }
    public string ErrorDescription
    {
      get {return SubItems[3].Text;}
    }
    /// <summary>
    /// Parameter and Module use indices 4 and 5, past the four columns, so they are stored on the
    /// row without being shown.
    /// </summary>
    public string Parameter
    {
      get {return SubItems[4].Text;}
      set {SubItems[4].Text = value;}
    }
    public string Module
    {
      get {return SubItems[5].Text;}
      set {SubItems[5].Text = value;}
    }
  }

  /// <summary>
	/// Summary description for ErrorListView.
	/// </summary>
	public class ErrorListView : ListView
	{
    private LANDALIAColumnHeader headerLine;
    private LANDALIAColumnHeader headerColumn;
    private LANDALIAColumnHeader headerNumber;
    private LANDALIAColumnHeader headerDescription;

    // reference to error view plug in
    private IEditorPlugIn errorView;

    public ErrorListView (IEditorPlugIn errorView)
    {
      this.errorView = errorView;

      this.headerColumn = new LANDALIAColumnHeader("EDCol.");
      this.headerLine   = new LANDALIAColumnHeader("EDLine");
      this.headerNumber = new LANDALIAColumnHeader("EDErr.No.");
      this.headerDescription = new LANDALIAColumnHeader("EDDescription");
      
      // The adding order, not the creation order, sets the column order: Line, Column, Number and
      // Description match subitem indices 0 to 3.
      this.Columns.AddRange(new LANDALIAColumnHeader[] { this.headerLine, this.headerColumn, this.headerNumber, this.headerDescription});
      this.headerColumn.Width = -2;  //resize to large header
      this.headerLine.Width = -2;    //resize to large header
      this.headerNumber.Width = -2;  //resize to large header
      this.headerDescription.Width = -2;  //resize to large header
    }
    public void LanguageChanged()
    {
      // "build" headers
      foreach(LANDALIAColumnHeader column in this.Columns)
      {
        column.RefreshText();
      }

      RefreshErrors(); // descriptions might have changed
    }
    /****
        * RefreshErrors
        *    refresh list of error descripition
    *****/
    public bool RefreshErrors()
    {
      // Rows are cleared first, so a missing document or a failed read leaves an empty list and a
      // false result.
      this.Items.Clear();

      if (errorView.CurrentDocument == null)
      {
        return false;
      }
      try
      {
        FillList();
      }
      catch (Exception)
      {
        // If adding rows throws partway through, the partial list is removed as well.
        this.Items.Clear();
      }

      if (this.Items.Count == 0)
      {
        // no errors at all
        return false;
      }
      this.Items[0].Selected = true;
      this.Items[0].Focused = true;

      DetermineHeaderDescrWidth ();
      
      return true;
    }
    /// <summary>
    /// FillList
    /// </summary>
    private void FillList()
    {
      ErrorItem[] errorItems = null;

      try
      {
        // A failure while reading the error list simply leaves the list empty.
        errorItems = CodeError.GetList(errorView.CurrentDocument.FullName);
      }
      catch(Exception)
      {
        return;
      }

      // A null result counts as no errors.
      if(errorItems != null)
      {
        for(int i=0; i<errorItems.Length; ++i)
        {
          ErrorListItem item = new ErrorListItem(errorItems[i]);
          this.Items.Add(item);
        }
      }
    }
    private void DetermineHeaderDescrWidth()
    {
      // Starts by fitting the header (-2); if any description is longer than the header caption,
      // it fits the content (-1) instead. Example: an 11-character caption and a 30-character
      // description give -1.
      this.headerDescription.Width = -2;
      foreach(ErrorListItem item in Items)
      {
        if(item.ErrorDescription.Length > this.headerDescription.Text.Length)
        {
          this.headerDescription.Width = -1;
        }
      }
    }
  }
}
