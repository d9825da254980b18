// Stand-in for the host program: it loads one plug-in, hands it the model (the robot stand-in, the
// loader, persistence, language, commands and messages), holds it in a window beside an editor, and
// takes typed commands, one a line, for the plug-in and for the robot stand-in.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using BelneVel.KRCModel;
using BelneVel.KRCModel.Commands;
using BelneVel.KRCModel.Display;
using BelneVel.KRCModel.Messages;
using BelneVel.KRCModel.Peripheries;
using BelneVel.KRCModel.Robot;
using BelneVel.KRCModel.Robot.Interpreter;
using BelneVel.Loader;
using BelneVel.PlugIn;
using BelneVel.PlugIn.XEditor;

namespace BelneVel.Host
{
	public class Host : IKRCModel, IPlugInLoader
	{
		static readonly Type[] PlugIns = {
			typeof(BelneVel.FileServices.CallerStack.CallerStack),
			typeof(BelneVel.FileServices.ErrorView.ErrorView),
			typeof(BelneVel.FileServices.DiskFormatter.DiskFormatter) };

		readonly TextWriter output;
		readonly RobotController robot = new RobotController();
		readonly PersistenceService persistence;
		readonly LanguageService language = new LanguageService();
		readonly CommandService commands = new CommandService();
		readonly MessageService messages = new MessageService();
		readonly Editor editor;
		readonly PlugInData editorData;
		public readonly PlugInBase PlugIn;
		public readonly Form Window = new Form();

		public static int Main(string[] args)
		{
			if (args.Length != 1 || !PlugIns.Any(type => type.Name == args[0]))
			{
				Console.Error.WriteLine("usage: Host.exe CallerStack|ErrorView|DiskFormatter");
				return 2;
			}
			Host host = new Host(args[0], Console.Out, Directory.GetCurrentDirectory());
			IntPtr handle = host.Window.Handle;   // commands run on the thread that made the window
			Thread reader = new Thread(() =>
			{
				string line;
				while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
					host.Window.Invoke((Action)(() =>
					{
						try { host.Execute(line); }
						catch (Exception e) { host.Print("failed: " + e.Message); }
					}));
				host.Window.Invoke((Action)(() => { host.PlugIn.Disconnect(); Application.ExitThread(); }));
			});
			reader.IsBackground = true;
			reader.Start();
			Application.Run();
			return 0;
		}

		/// <summary>Makes the plug-in named so, connects it in a hidden window and tells it the language.</summary>
		public Host(string name, TextWriter output, string settingsFolder)
		{
			this.output = TextWriter.Synchronized(output);
			persistence = new PersistenceService(settingsFolder);
			Type type = PlugIns.First(t => t.Name == name);
			PlugInPlacementAttribute placement =
				(PlugInPlacementAttribute)Attribute.GetCustomAttribute(type, typeof(PlugInPlacementAttribute));
			PlugIn = (PlugInBase)Activator.CreateInstance(type, placement.DisplayMode, placement.CommandBarMode);
			editor = new Editor(this);
			editorData = new PlugInData(editor);

			PlugIn.Dock = DockStyle.Fill;
			editor.Dock = DockStyle.Right;
			editor.Visible = false;
			Window.Width = 700;
			Window.Controls.Add(PlugIn);
			Window.Controls.Add(editor);
			PlugIn.TextChanged += (sender, e) => Window.Text = PlugIn.Text;
			PlugIn.ShowRequest += OnShowRequest;
			PlugIn.CloseRequest += (sender, e) => { Display(false); Print("close request: hidden"); };
			PlugIn.HelpRequest += (sender, module, key) => Print("help: " + module + " " + key);
			PlugIn.Display.DisplayModeChanged += OnDisplayModeChanged;
			commands.Changed += (item, enable) => Print(item + ": " + (enable ? "enabled" : "disabled"));
			messages.Added += message => Print(string.Format("message: {0} {1} {2} {3}",
				message.Type, message.Source, message.Number, message.Key));

			PlugIn.Connect(this);
			PlugIn.NewLanguage();
		}

		/// <summary>Runs one typed command; the README lists them.</summary>
		public void Execute(string line)
		{
			string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0) return;
			string[] rest = words.Skip(1).ToArray();
			ProgramInterpreter interpreter = (ProgramInterpreter)robot.Interpreters[1];
			switch (words[0])
			{
				case "show": PlugIn.Show(rest); break;
				case "do":
					short id = short.Parse(rest[0]);
					if (!commands.IsEnabled(PlugIn.Name, id)) Print("command " + id + " refused: disabled");
					else if (!PlugIn.RunCommand(id)) Print("command " + id + " refused: unknown");
					break;
				case "param": PlugIn.PressParamKey(4, rest[0] == "+", int.Parse(rest[1])); break;
				case "help": PlugIn.ShowHelp(); break;
				case "cancel": PlugIn.Cancel(); break;
				case "language": PlugIn.NewLanguage(); break;
				case "state": interpreter.SetProgramState((ProStates)Enum.Parse(typeof(ProStates), rest[0])); break;
				case "ip": interpreter.MoveInstructionPointer(CallerStack(rest)); break;
				case "error": robot.Interpreters.RaiseRuntimeError(1, CallerStack(rest)); break;
				case "dump": Dump(PlugIn); break;
				default: Print("unknown command: " + line); break;
			}
		}

		/// <summary>Each word FILE:LINE, or FILE:LINE:1 for an interrupt level.</summary>
		static CallerStackItem[] CallerStack(string[] words)
		{
			return words.Select(word => word.Split(':'))
				.Select(parts => new CallerStackItem(parts[0], int.Parse(parts[1]), parts.Length > 2 && parts[2] == "1"))
				.ToArray();
		}

		void Print(string line) { output.WriteLine(line); }

		void Display(bool show)
		{
			Window.Visible = show;
			PlugIn.Visible = show;
			PlugIn.SetPlugInVisible(show);
		}

		void OnShowRequest(object sender, EventArgs e)
		{
			if (PlugIn.Displayable) Display(true);
			Print("show request: " + (Window.Visible ? "displayed" : "not displayed"));
		}

		void OnDisplayModeChanged(object sender, EventArgs e)
		{
			if (PlugIn.Display.DisplayMode != DispMode.InitialOff || !Window.Visible) return;
			Display(false);
			Print("display mode InitialOff: hidden");
		}

		void Dump(Control plugIn)
		{
			Print("caption: " + Window.Text);
			Print("displayed: " + Window.Visible);
			foreach (Control control in plugIn.Controls)
			{
				ListView list = control as ListView;
				if (list != null)
				{
					Print("columns: " + string.Join(" | ", list.Columns.Cast<ColumnHeader>().Select(column => column.Text)));
					foreach (ListViewItem item in list.Items)
						Print((item.Selected ? "> " : "  ") + string.Join(" | ",
							item.SubItems.Cast<ListViewItem.ListViewSubItem>().Take(list.Columns.Count).Select(sub => sub.Text)));
				}
				else if (control is Label) Print("label: " + control.Text.Replace("\n", " / "));
				else if (control is ProgressBar) Print("progress: " + ((ProgressBar)control).Value);
			}
			foreach (string item in commands.Disabled)
				Print("disabled: " + item);
		}

		#region IKRCModel, IPlugInLoader
		public object GetService(Type serviceType)
		{
			if (serviceType == typeof(IRobot)) return robot;
			if (serviceType == typeof(IPlugInLoader)) return this;
			return null;
		}
		public PersistenceService Persistence { get { return persistence; } }
		public LanguageService Language { get { return language; } }
		public CommandService Commands { get { return commands; } }
		public MessageService Messages { get { return messages; } }

		/// <summary>The editor is registered for the primary editor and the IEditor role.</summary>
		public PlugInData GetCurrentPlugIn(PlugInRole role)
		{
			return role == PlugInRole.PrimaryEditor || role == PlugInRole.IEditor ? editorData : null;
		}

		public void ShowPlugIn(PlugInData data)
		{
			data.PlugInDisplay = new PlugInDisplay(DispMode.Normal);
			((Control)data.PlugIn).Visible = true;
		}
		#endregion

		/// <summary>Stand-in for the host's program editor: a text box showing the opened file.</summary>
		class Editor : TextBox, IXEditor
		{
			readonly Host host;

			public Editor(Host host)
			{
				this.host = host;
				Multiline = true;
				Width = 300;
			}

			public void OpenBuffer(string fullName, EditModes editMode, short line, short column, OpenModes openMode)
			{
				Text = File.ReadAllText(fullName);
				SelectionStart = GetFirstCharIndexFromLine(Math.Max(line - 1, 0)) + column;
				host.Print("editor: " + fullName + " line " + line + " column " + column);
			}
		}
	}
}
