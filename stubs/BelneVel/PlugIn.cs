// Stand-in for the host program's plug-in interface: the base class of a plug-in, its display, its
// parameter keys and the attributes that tell the host how to load and place it.
using System;
using System.Diagnostics;
using System.Windows.Forms;
using BelneVel.KRCModel;
using BelneVel.KRCModel.Commands;

namespace BelneVel
{
	public sealed class TraceSwitches
	{
		public static readonly TraceSwitch General = new TraceSwitch("General", "Plug-in trace output");
	}
}

namespace BelneVel.PlugIn
{
	public enum PlugInRole { ControlStack, PrimaryEditor, IEditor }
	public enum PlugInLoadingType { Static }
	public enum DispPlacement { SystemDisplay, DisplayRight }
	public enum DispMode { Normal, InitialOff }
	public enum CmdBarMode { ContextClose, OkCancel }

	[AttributeUsage(AttributeTargets.Class)]
	public class PlugInQualityAttribute : Attribute
	{
		public PlugInQualityAttribute(PlugInRole role) { Role = role; }
		public PlugInRole Role;
		public PlugInLoadingType LoadingType;
		public bool CanUnLoad;
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class PlugInPlacementAttribute : Attribute
	{
		public PlugInPlacementAttribute(DispPlacement placement) { Placement = placement; }
		public DispPlacement Placement;
		public DispMode DisplayMode;
		public CmdBarMode CommandBarMode;
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class PlugInEditorAttribute : Attribute
	{
		public PlugInEditorAttribute(string extension) { Extension = extension; }
		public string Extension;
	}

	public class IncrementEventArgs : EventArgs
	{
		public IncrementEventArgs(bool plus, int step) { Plus = plus; Step = step; }
		public readonly bool Plus;
		public readonly int Step;
	}
	public delegate void IncrementEventHandler(object sender, IncrementEventArgs ea);

	public class ParamKeyButton
	{
		public event IncrementEventHandler Increment;

		public void Press(bool plus, int step)
		{
			if (Increment != null)
				Increment(this, new IncrementEventArgs(plus, step));
		}
	}

	public class PlugInDisplay
	{
		DispMode displayMode;
		public readonly ParamKeyButton[] ParamKeyBar = new ParamKeyButton[5];

		public PlugInDisplay(DispMode displayMode) { this.displayMode = displayMode; }

		/// <summary>Tells the host each change, so that it hides a plug-in that turns InitialOff.</summary>
		public event EventHandler DisplayModeChanged;

		public DispMode DisplayMode
		{
			get { return displayMode; }
			set
			{
				if (value == displayMode) return;
				displayMode = value;
				if (DisplayModeChanged != null)
					DisplayModeChanged(this, EventArgs.Empty);
			}
		}
	}

	public delegate void HelpEventHandler(object sender, string module, string key);

	public class PlugInBase : UserControl
	{
		protected IKRCModel krcModel;
		protected string moduleName;
		protected PlugInDisplay thisPlugInDisplay;
		CommandItem[] commandMap = new CommandItem[0];
		bool isPlugInVisible;

		public PlugInBase(DispMode DisplayMode, CmdBarMode CommandBarMode)
		{
			thisPlugInDisplay = new PlugInDisplay(DisplayMode);
		}

		protected void SetCommandMap(CommandItem[] commandMap) { this.commandMap = commandMap; }

		protected virtual void OnConnection() { }
		protected virtual void OnDisconnection() { }
		protected virtual void OnNewLanguage() { }
		protected virtual void OnShowHelp() { }
		protected virtual void OnIsPlugInVisibleChanged() { }
		protected virtual void OnCancel() { RaiseCloseRequest(); }
		public virtual void Show(object[] parameter) { RaiseShowRequest(); }
		protected virtual bool CanBeDisplayed
		{
			get { return thisPlugInDisplay.DisplayMode != DispMode.InitialOff; }
		}
		protected bool IsPlugInVisible { get { return isPlugInVisible; } }

		public event EventHandler ShowRequest;
		public event EventHandler CloseRequest;
		public event HelpEventHandler HelpRequest;

		protected void RaiseShowRequest() { if (ShowRequest != null) ShowRequest(this, EventArgs.Empty); }
		protected void RaiseCloseRequest() { if (CloseRequest != null) CloseRequest(this, EventArgs.Empty); }
		protected void RaiseHelp(string module, string key) { if (HelpRequest != null) HelpRequest(this, module, key); }

		#region For the host
		public PlugInDisplay Display { get { return thisPlugInDisplay; } }
		public bool Displayable { get { return CanBeDisplayed; } }

		public void Connect(IKRCModel krcModel)
		{
			this.krcModel = krcModel;
			moduleName = Name;
			OnConnection();
		}
		public void Disconnect() { OnDisconnection(); }
		public void NewLanguage() { OnNewLanguage(); }
		public void ShowHelp() { OnShowHelp(); }
		public void Cancel() { OnCancel(); }
		public void PressParamKey(int slot, bool plus, int step) { thisPlugInDisplay.ParamKeyBar[slot].Press(plus, step); }

		/// <summary>Runs the command with that id; false where the map has none.</summary>
		public bool RunCommand(short id)
		{
			foreach (CommandItem item in commandMap)
				if (item.Id == id)
				{
					item.Command(new object[0]);
					return true;
				}
			return false;
		}

		public void SetPlugInVisible(bool visible)
		{
			if (visible == isPlugInVisible) return;
			isPlugInVisible = visible;
			OnIsPlugInVisibleChanged();
		}
		#endregion
	}
}
