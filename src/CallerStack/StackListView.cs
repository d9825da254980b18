/*
 * Provides the list control for the caller stack, along with its language-aware column headers and
 * its row type. LANDALIAColumnHeader keeps a text key and sets its caption through LanguageString,
 * which translates from the model's SystemDisplay texts once a model is set. RefreshStack turns
 * each CallerStackItem into a StackItem. Each StackItem reads its own source line from the program
 * file while it is built, so a refresh opens one file per stack entry.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using BelneVel.Archive;
using BelneVel.KRCModel;
using BelneVel.KRCModel.Commands;
using BelneVel.KRCModel.Display;
using BelneVel.KRCModel.Robot;
using BelneVel.KRCModel.Robot.Interpreter;
using BelneVel.KrcFileLib;

namespace BelneVel.FileServices.CallerStack
{
  /// <summary>
  /// Declaration of internal columns of ListView-Control
  /// DB-Keys and descripton automaticly changed Version German/English
  /// </summary>
  public class LANDALIAColumnHeader : ColumnHeader
  {
    private string dbKey = "";

    public LANDALIAColumnHeader() {}
    /// <summary>
    /// Only stores the key; the caption is not set until RefreshText runs, for example through
    /// LanguageChanged or the DBKey setter.
    /// </summary>
    public LANDALIAColumnHeader(string dbKey)
    {
      this.dbKey = dbKey;
    }

    public string DBKey
    {
      get{return dbKey;}
      set
      {
        dbKey = value;
        RefreshText();
      }
    }

    /// <summary>
    /// Sets Text of Controls to Database depending text. Called after 
    /// changing language.
    /// </summary>
    public void RefreshText()
    {
      Text = LanguageString.Get(dbKey);
    }
  }

  internal sealed class LanguageString
  {
    /// <summary>
    /// Shared by every caller of Get; CallerStack sets it on connection.
    /// </summary>
    internal static IKRCModel krcModel = null;

    internal static string Get(string strDBKey, params string[] DBParams)
    {
      // Without a model the key is returned unchanged and DBParams are ignored, so captions show
      // raw keys such as SDFrom.
      if(krcModel == null) {
        return strDBKey;
      }
      return krcModel.Language.GetLanguageString("SystemDisplay", strDBKey, DBParams);
    }
  }

  public class StackItem : ListViewItem
  {
    private CallerStackItem callerStackItem;

    public StackItem(CallerStackItem ci)
    {
      this.callerStackItem = ci;
      this.InitSubItems();
    }

    private void InitSubItems()
    {         
      if(callerStackItem.Interrupt == true)
        this.Text = "1";                             
      else
        this.Text = "None";                             

      // Subitems follow the column order: index 1 is the file name without directory, 2 the line
      // number and 3 the source text. Caller, InstrPtrNumber and SourceLine read them back by
      // these indices.
      this.SubItems.Add(System.IO.Path.GetFileName(callerStackItem.LinePragma.FullName));
      this.SubItems.Add(callerStackItem.LinePragma.LineNumber.ToString());
      this.SubItems.Add(GetKRLLine());
    }

    public bool Interrupt
    {
      get { return callerStackItem.Interrupt; }
    }

    public string CallerPath
    {
      get { return callerStackItem.LinePragma.FullName; }
    }

    public string Caller
    {
      get { return SubItems[1].Text; }
    }

    public int InstrPtrNumber
    {
      // Parses the line number back from its display text; for example, "12" gives 12.
      get { return int.Parse(SubItems[2].Text); }
    }

    public string SourceLine
    {
      get { return SubItems[3].Text; }
    }

    private string GetKRLLine()
    {
      KRCFileContent content = null;
      try
      {
        content = KRCFile.OpenContent(callerStackItem.LinePragma.FullName, OpenModes.ReadOnly);
        string[] lines = content.GetLines(callerStackItem.LinePragma.LineNumber-1, 1);
        return lines[0];
      }
      catch(Exception ex)
			{
				// A missing or unreadable file yields an empty source text, and the message is
				// traced when error tracing is on.
				if(TraceSwitches.General.TraceError)
					Trace.WriteLine("FileServices.CallerStack GetKRLLine", ex.Message);
      }
      finally
      {
        // The file content is disposed on both the success path and the failure path.
        if(content != null)
          content.Dispose();
      }
      return "";
    }
  }                                             

  /// <summary>
	/// Summary description for StackListView.
	/// </summary>
	public class StackListView : ListView
	{
    private LANDALIAColumnHeader headerInterrupt;
    private LANDALIAColumnHeader headerCaller;
    private LANDALIAColumnHeader headerSNumber;
    private LANDALIAColumnHeader headerSourceLine;
    private string callerName;

    public StackListView()
    {
      this.headerInterrupt= new LANDALIAColumnHeader("SDInterrupt");
      this.headerCaller = new LANDALIAColumnHeader("SDFrom");
      this.headerSNumber = new LANDALIAColumnHeader("SDSNr");
      this.headerSourceLine = new LANDALIAColumnHeader("SDSourceline");

      // Fixed pixel widths; captions come from RefreshText, not from these constructors.
      this.headerInterrupt.Width = 60;
      this.headerCaller.Width = 80;
      this.headerSNumber.Width = 30;
      this.headerSourceLine.Width = 60;

      Columns.AddRange(new LANDALIAColumnHeader[] { this.headerInterrupt, this.headerCaller, this.headerSNumber, this.headerSourceLine });
    }

    public void LanguageChanged()
    {
      foreach(LANDALIAColumnHeader column in this.Columns)
      {
        column.RefreshText();
      }
    }

    public void RefreshStack(CallerStackItem[] callerStack)
    {
      // BeginUpdate stops redrawing while rows are rebuilt, and EndUpdate in finally resumes it
      // even if building a row throws.
      this.BeginUpdate();
      try
      {
        // Old rows are dropped first; an empty stack leaves an empty list with nothing selected.
        Items.Clear();

      	for(int i=0; i<callerStack.Length; i++)
	      {
          StackItem stackItem = new StackItem(callerStack[i]);
          Items.Add(stackItem);
        }
        if(Items.Count > 0)
        {
          // Selecting the first entry lets a subscribed selection handler fill the description.
          Items[0].Selected = true;
        }
        Invalidate();
      }
      finally { this.EndUpdate(); }
    }

    public string CallerName
    {
    	get { return callerName; }
    	set { callerName = value; }
    }
  }
}
