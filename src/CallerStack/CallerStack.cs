/*
 * Hosts a system-display plug-in that lists the caller stack of robot interpreter 1 and lets the
 * user jump from a stack entry to its source line in the primary editor. OnConnection fetches the
 * robot and loader services, restores the config and subscribes to interpreter 1's program-state
 * changes and to runtime errors; OnDisconnection removes these handlers and saves the config. Each
 * state change updates currentState, which decides whether the display is switched off or the list
 * is refreshed. ProIPChanged is followed only while the plug-in is visible. A runtime error sets
 * runtimeError, which keeps the display from being switched off and, if the view was hidden,
 * forces it on; the flag is cleared on reset, hide or cancel.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using BelneVel.KRCModel.Commands;
using BelneVel.KRCModel.Display;
using BelneVel.KRCModel.Robot;
using BelneVel.KRCModel.Robot.Interpreter;
using BelneVel.Loader;
using BelneVel.PlugIn;
using BelneVel.PlugIn.XEditor;

namespace BelneVel.FileServices.CallerStack
{
  /// <summary>
	/// Summary description for ControlStack.
	/// </summary>
  [PlugInQuality(PlugInRole.ControlStack, LoadingType = PlugInLoadingType.Static, CanUnLoad = false)]
  [PlugInPlacement(DispPlacement.SystemDisplay, DisplayMode = DispMode.InitialOff, CommandBarMode = CmdBarMode.ContextClose)]
  public class CallerStack : PlugInBase
	{
		private System.ComponentModel.Container components;
    private IPlugInLoader plugInLoader;

    /// <summary>
    /// Persisted settings, deserialized in OnConnection and written back in OnDisconnection, so the
    /// field is null before connection.
    /// </summary>
    private CallerStackConfig config;
    private StackListView stackList;
    private Splitter horizontalSplitter;
    private Label         descriptionLabel;
    /// <summary>
    /// Null until OnConnection; OnIsPlugInVisibleChanged returns early while it is still null.
    /// </summary>
    private IRobot robot;
    /// <summary>
    /// Set when a runtime error arrives while the plug-in is hidden. While it is set, program-state
    /// changes neither switch the display off nor refresh the list, and becoming visible adds no
    /// ProIPChanged subscription. Reset, hiding and cancel clear it.
    /// </summary>
    private bool runtimeError;

    private enum MP
    {
      Refresh = 11,
      JumpToLine = 12,
    }

    /// <summary>
    /// Interpreter type name last shown; CSTitle formats it into the window text.
    /// </summary>
    private string csTitle = "";
    /// <summary>
    /// Last state reported by interpreter 1. It starts at None, which keeps CanBeDisplayed false
    /// until a state change or a runtime error.
    /// </summary>
    private ProStates currentState = ProStates.None;

    public CallerStack(DispMode DisplayMode, CmdBarMode CommandBarMode) : base(DisplayMode, CommandBarMode)
    {
      Visible=false;     // no display

	    //
	    // Required for Windows Form Designer support
	    //
	    InitializeComponent();

      // Keeps the Fill-docked list at the front of the z-order, so it is docked after the bottom
      // splitter and label and takes the space they leave.
      this.stackList.BringToFront();

      // Overrides the designer height of 40 for the bottom-docked description label.
      this.descriptionLabel.Height = 30;

      this.SetCommandMap(new CommandItem[] {
        new CommandItem((short)MP.Refresh, new CommandItem.CommandDelegate(Refresh)),
        new CommandItem((short)MP.JumpToLine, new CommandItem.CommandDelegate(JumpToLine)) });

      // Slot 4 of the parameter key bar gets an increment button whose steps move the list
      // selection through OnIncParam.
      this.thisPlugInDisplay.ParamKeyBar[4] = new ParamKeyButton();
      this.thisPlugInDisplay.ParamKeyBar[4].Increment += new IncrementEventHandler(OnIncParam);
    }                                                    

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if( disposing )
      {
        if(components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }

    #region Component Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.horizontalSplitter = new System.Windows.Forms.Splitter();
      this.descriptionLabel = new System.Windows.Forms.Label();
      this.stackList = new StackListView();
      this.SuspendLayout();
      // 
      // horizontalSplitter
      // 
      this.horizontalSplitter.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.horizontalSplitter.Location = new System.Drawing.Point(0, 267);
      this.horizontalSplitter.Name = "horizontalSplitter";
      this.horizontalSplitter.Size = new System.Drawing.Size(224, 5);
      this.horizontalSplitter.TabIndex = 4;
      this.horizontalSplitter.TabStop = false;
      // 
      // descriptionLabel
      // 
      this.descriptionLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.descriptionLabel.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.descriptionLabel.Location = new System.Drawing.Point(0, 272);
      this.descriptionLabel.Name = "descriptionLabel";
      this.descriptionLabel.Size = new System.Drawing.Size(224, 40);
      this.descriptionLabel.TabIndex = 2;
      // 
      // stackList
      // 
      this.stackList.Dock = System.Windows.Forms.DockStyle.Fill;
      this.stackList.FullRowSelect = true;
      this.stackList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
      this.stackList.Location = new System.Drawing.Point(0, 16);
      this.stackList.MultiSelect = false;
      this.stackList.Name = "stackList";
      this.stackList.Size = new System.Drawing.Size(224, 251);
      this.stackList.TabIndex = 3;
      this.stackList.View = System.Windows.Forms.View.Details;
      // 
      // CallerStack
      // 
      this.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                  this.stackList,
                                                                  this.horizontalSplitter,
                                                                  this.descriptionLabel});
      this.Name = "CallerStack";
      this.ResumeLayout(false);

    }
    #endregion

    protected override void OnConnection()
    {
      base.OnConnection ();
      // LanguageString is static, and until this is set its Get returns the key itself instead of
      // translated text.
      LanguageString.krcModel = this.krcModel;
      robot = (IRobot)this.krcModel.GetService(typeof(IRobot));
      this.plugInLoader = (IPlugInLoader)krcModel.GetService(typeof(IPlugInLoader));

      this.config =
        (CallerStackConfig)krcModel.Persistence.Deserialize(this, typeof(CallerStackConfig));

      // With ShowDescription off, the splitter and label leave the layout and the list fills their
      // space; only with it on does a selection update the label text.
      if(this.config.ShowDescription == false)
      {
        base.Controls.Remove(this.horizontalSplitter);
        base.Controls.Remove(this.descriptionLabel);
      }
      else
      {
        this.stackList.SelectedIndexChanged +=
          new EventHandler(OnStackListSelectedIndexChanged);
      }
      // Runtime errors come from the whole interpreter collection, but state changes only from
      // interpreter 1; ProIPChanged is hooked separately by OnIsPlugInVisibleChanged.
      this.robot.Interpreters.RuntimeError += new ProIPChangedEventHandler(OnRunRuntimeError);
      this.robot.Interpreters[1].ProgramStateChanged +=
        new ProgramStateChangedEventHandler(OnProgramState1Changed);
    }

		protected override void OnDisconnection() 
    {
      // Unhooks all three handlers, including ProIPChanged, which OnIsPlugInVisibleChanged may
      // have added.
      robot.Interpreters.RuntimeError -= new ProIPChangedEventHandler(OnRunRuntimeError);
      robot.Interpreters[1].ProgramStateChanged -=
        new ProgramStateChangedEventHandler(OnProgramState1Changed);
      robot.Interpreters[1].ProIPChanged -= new ProIPChangedEventHandler(OnIPChanged);


      // Writes config back so that ShowDescription carries over to the next connection.
      krcModel.Persistence.Serialize(this, this.config);

      base.OnDisconnection();
    }

    public override void Show(object[] parameter)
    {
      // Showing is refused while interpreter 1 is in state None or Aborted; in that case only a
      // trace warning is written.
      if(IsRobotInterpreterSelected)
      {
        // A display still in InitialOff is switched to Normal before base.Show; other modes are
        // kept.
        if(thisPlugInDisplay.DisplayMode == DispMode.InitialOff)
        {
          thisPlugInDisplay.DisplayMode = DispMode.Normal;
        }
        base.Show(parameter);
        // The list is rebuilt from interpreter 1's current caller stack every time it is shown.
        Refresh(new object[0]);
      }
      else
      {
        if(TraceSwitches.General.TraceWarning)
          Trace.WriteLine("CallerStack.Show not possible!");
      }
    }

    internal string CSTitle
    {
      get { return csTitle; }
      set
      {
        // The window text is reformatted even when the value is unchanged, so OnNewLanguage can
        // re-translate the headline by assigning the same title.
        if(value != csTitle) {
          csTitle = value;
        }
        this.Text = LanguageString.Get("SDHeadline", this.csTitle);
      }
    }

    protected override void OnNewLanguage()
    {
      base.OnNewLanguage ();
      this.CSTitle = csTitle;
      // Column captions are translated separately from the headline.
      this.stackList.LanguageChanged();
    }

    protected override void OnBackColorChanged(EventArgs e)
    {
      base.OnBackColorChanged(e);
      descriptionLabel.BackColor = this.BackColor;
      // The label follows the plug-in's back color, while the splitter stays the system control
      // color.
      horizontalSplitter.BackColor = System.Drawing.SystemColors.Control;
    }

    private void OnIncParam(object sender, IncrementEventArgs ea)
    {
      // Without a selection there is no start row, so the key does nothing.
      if(this.stackList.SelectedIndices.Count == 0)
        return;

      int index = this.stackList.SelectedIndices[0];

      // Plus false moves down by Step+1 rows and Plus true moves up, clamped to the ends. Example
      // with five rows, row 3 selected and Step 1: a minus step gives 5, which is clamped to 4.
      if(ea.Plus == false)
      {
        index += ea.Step+1;
        if(index > this.stackList.Items.Count-1)
          index = this.stackList.Items.Count-1;
      }
      else
      {
        index -= ea.Step+1;
        if(index < 0)
          index = 0;
      }
      // Selecting the row can fire SelectedIndexChanged, which rewrites the description when it is
      // shown.
      this.stackList.Items[index].Selected = true;
      this.stackList.Items[index].Focused = true;
    }

    private void OnStackListSelectedIndexChanged(object sender, EventArgs e)
    {
      // Acts only on a non-empty selection, so deselecting leaves the previous description text in
      // place.
      if(stackList.SelectedIndices.Count > 0)
      {
        // Two lines: the caller's full path and its source text, each after a translated caption.
        this.descriptionLabel.Text = 
          LanguageString.Get("SDFrom") + " " +
          ((StackItem)(stackList.SelectedItems[0])).CallerPath + "\n" +
          LanguageString.Get("SDSourceline") + " " +
          ((StackItem)(stackList.SelectedItems[0])).SourceLine;
      }
    }

    private void Refresh(object[] args)
    {
      // The description is cleared first; RefreshStack then selects the first row, which can write
      // it again when descriptions are shown.
      descriptionLabel.Text = "";

      this.stackList.RefreshStack(robot.Interpreters[1].CallerStack);
    }

    private void JumpToLine(object[] args)
    {
      // Reading CurrentEditor can show the primary editor through the loader even before the
      // selection is checked.
      IXEditor editor = CurrentEditor;
      if(stackList.SelectedItems.Count == 0 || editor == null) return;

        // Opens the caller's file at the line number parsed from the row, cast to short, with
        // column 0.
        editor.OpenBuffer(((StackItem)(stackList.SelectedItems[0])).CallerPath,
            EditModes.IsUserWindow, (short)(((StackItem)(stackList.SelectedItems[0])).InstrPtrNumber), 0,
            OpenModes.Default);

      // Focus moves to the editor only when it is a WinForms control.
      Control control = editor as Control;
      if (control != null)
      {
        control.Select();
      }
  }

    protected override bool CanBeDisplayed
    {
      get
      {
        // Displayable only while interpreter 1 reports a state other than None, or after a runtime
        // error even if the state is None.
        return base.CanBeDisplayed && 
          (currentState != ProStates.None || runtimeError);
      }
    }
  
    protected bool IsRobotInterpreterSelected
    {
      // Aborted counts as not selected, just like None.
      get { return currentState != ProStates.None && currentState != ProStates.Aborted; }
    }
    protected bool IsRobotInterpreterStopped
    {
      get
      {
        return currentState == ProStates.Interrupted ||
               currentState == ProStates.StandBy     ||
               currentState == ProStates.BreakPoint  ;
      }
    }

    private void OnProgramState1Changed(object sender, ProgramStateChangedEventArgs ea)
    {
      // Any exception in these steps is caught and dropped, so it never reaches the code that
      // raised the event.
      try
      {
        // Stored first because IsRobotInterpreterSelected and IsRobotInterpreterStopped both read
        // currentState.
        currentState = ea.NewProState;
        // The miStackLog button is enabled for every state except None and Aborted.
        this.krcModel.Commands.EnableButton(this,
          new EnableButtonEventArgs("miStackLog", IsRobotInterpreterSelected));

        // Reset ends runtime-error mode, so the branches below treat this state as ordinary.
        if(currentState == ProStates.Reset)
        {
          runtimeError = false;
        }

        // Example: Aborted with runtimeError false switches the display off, and Aborted with
        // runtimeError true leaves it as it is. BreakPoint while visible and without an error
        // refreshes the list.
        if((currentState == ProStates.None))
        {
          thisPlugInDisplay.DisplayMode = DispMode.InitialOff;
        }
        else if(!IsRobotInterpreterSelected && !runtimeError)
        {
          thisPlugInDisplay.DisplayMode = DispMode.InitialOff;
        }
        else if(IsPlugInVisible && IsRobotInterpreterStopped && !runtimeError)
        {
		      Refresh(new object[0]);
        }
      }
      catch
      {
      }    
    }

    private void OnIPChanged(object sender, ProIPChangedEventArgs ea)
    {
      // Hidden views ignore pointer changes; the stack is read again when the view is shown.
      if(IsPlugInVisible)
      {
        this.descriptionLabel.Text = "";
        // The title becomes the type of the interpreter that raised the event; any other sender
        // keeps the old title.
        if(sender is IInterpreter)
        {
          CSTitle = ((IInterpreter)sender).Type.ToString();
        }

  			// Shows the stack carried by the event rather than reading interpreter 1 again; for
  			// runtime errors, the event comes from the interpreter collection.
  			this.stackList.RefreshStack(ea.CallerStack);
      }
    }

    private void OnRunRuntimeError(object sender, ProIPChangedEventArgs ea)
    {
      // A hidden view is switched on and asked to show itself. runtimeError is set before the
      // request, so when the view becomes visible OnIsPlugInVisibleChanged skips hooking
      // ProIPChanged and later pointer moves of interpreter 1 don't replace the error's stack.
      if(!IsPlugInVisible)
      {
        if(thisPlugInDisplay.DisplayMode == DispMode.InitialOff)
        {
          thisPlugInDisplay.DisplayMode = DispMode.Normal;
        }
        runtimeError = true;
        RaiseShowRequest();
      }        
      // Forwarded in every case; OnIPChanged updates the view only if it is already visible at
      // this point.
      OnIPChanged(sender, ea);
    }

    private IXEditor CurrentEditor
    {
      get 
      {
        PlugInData plugInData = plugInLoader.GetCurrentPlugIn(PlugInRole.PrimaryEditor);
        // A primary editor without a display is shown through the loader first.
        if(plugInData.PlugInDisplay == null) 
        {
          plugInLoader.ShowPlugIn(plugInData);
        }

        return (IXEditor)plugInData.PlugIn;
      }
    }

    private PlugInData PrimaryEditorData
    {
      get { return plugInLoader.GetCurrentPlugIn(PlugInRole.PrimaryEditor); }
    }

    protected override void OnIsPlugInVisibleChanged()
    {
      base.OnIsPlugInVisibleChanged ();

      // Visibility can change before OnConnection has set robot; in that case there is nothing to
      // hook.
      if(robot == null) return;

      if(IsPlugInVisible)
      {
        // While runtimeError is set, no ProIPChanged subscription is added, so the error's stack
        // stays in place.
        if(!runtimeError)
        {
          robot.Interpreters[1].ProIPChanged += new ProIPChangedEventHandler(OnIPChanged);
        }
      }
      else 
      {
        // Hiding ends runtime-error mode and stops following pointer changes.
        runtimeError = false;
        robot.Interpreters[1].ProIPChanged -= new ProIPChangedEventHandler(OnIPChanged);
      }
    }

    protected override void OnCancel()
    {
      // Cancel performs the same reset as hiding before the base handling runs.
      runtimeError = false;
      robot.Interpreters[1].ProIPChanged -= new ProIPChangedEventHandler(OnIPChanged);
      base.OnCancel ();
    }
  }
}
