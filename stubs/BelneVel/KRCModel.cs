// Stand-in for the host program's model and its services: persistence of a plug-in's settings, the
// language texts, the commands and buttons of the command bar, and the message window.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using BelneVel.KRCModel.Commands;
using BelneVel.KRCModel.Display;
using BelneVel.KRCModel.Messages;
using BelneVel.KRCModel.Peripheries;

namespace BelneVel.KRCModel
{
	/// <summary>Made by the host and handed to each plug-in it connects.</summary>
	public interface IKRCModel
	{
		object GetService(Type serviceType);
		PersistenceService Persistence { get; }
		LanguageService Language { get; }
		CommandService Commands { get; }
		MessageService Messages { get; }
	}
}

namespace BelneVel.KRCModel.Display
{
	/// <summary>Keeps each plug-in's settings in a file named after its type, in the host's folder.</summary>
	public class PersistenceService
	{
		readonly string folder;

		public PersistenceService(string folder) { this.folder = folder; }

		string FileOf(object plugIn) { return Path.Combine(folder, plugIn.GetType().Name + ".xml"); }

		public object Deserialize(object plugIn, Type configType)
		{
			string file = FileOf(plugIn);
			if (!File.Exists(file))
				return Activator.CreateInstance(configType);
			using (Stream stream = File.OpenRead(file))
				return new XmlSerializer(configType).Deserialize(stream);
		}

		public void Serialize(object plugIn, object config)
		{
			using (Stream stream = File.Create(FileOf(plugIn)))
				new XmlSerializer(config.GetType()).Serialize(stream, config);
		}
	}
}

namespace BelneVel.KRCModel.Peripheries
{
	/// <summary>The texts belong to the host: this stand-in answers the key, then each parameter.</summary>
	public class LanguageService
	{
		public string GetLanguageString(string module, string key, params string[] parameters)
		{
			foreach (string parameter in parameters)
				key += " " + parameter;
			return key;
		}
	}
}

namespace BelneVel.KRCModel.Commands
{
	public class CommandItem
	{
		public delegate void CommandDelegate(object[] args);

		public CommandItem(short id, CommandDelegate command) { Id = id; Command = command; }
		public readonly short Id;
		public readonly CommandDelegate Command;
	}

	public class EnableButtonEventArgs : EventArgs
	{
		public EnableButtonEventArgs(string button, bool enable) { Button = button; Enable = enable; }
		public readonly string Button;
		public readonly bool Enable;
	}

	public class EnableModulProcEventArgs : EventArgs
	{
		public EnableModulProcEventArgs(string module, short id, bool enable) { Module = module; Id = id; Enable = enable; }
		public readonly string Module;
		public readonly short Id;
		public readonly bool Enable;
	}

	/// <summary>Records which buttons and plug-in commands are enabled, and tells the host each change.</summary>
	public class CommandService
	{
		readonly Dictionary<string, bool> enabled = new Dictionary<string, bool>();

		public event Action<string, bool> Changed;

		void Set(string name, bool enable)
		{
			lock (enabled)
				enabled[name] = enable;
			if (Changed != null)
				Changed(name, enable);
		}

		public void EnableButton(object sender, EnableButtonEventArgs ea) { Set("button " + ea.Button, ea.Enable); }
		public void EnableModulProc(object sender, EnableModulProcEventArgs ea) { Set("command " + ea.Module + " " + ea.Id, ea.Enable); }

		public bool IsEnabled(string module, short id)
		{
			bool enable;
			lock (enabled)
				return !enabled.TryGetValue("command " + module + " " + id, out enable) || enable;
		}

		public List<string> Disabled
		{
			get
			{
				List<string> names = new List<string>();
				lock (enabled)
					foreach (KeyValuePair<string, bool> pair in enabled)
						if (!pair.Value) names.Add(pair.Key);
				return names;
			}
		}
	}
}

namespace BelneVel.KRCModel.Messages
{
	public class MessageData
	{
		public enum MessageTypes { Error }

		public MessageData(MessageTypes type, string source, int number, string module, string key)
		{
			Type = type; Source = source; Number = number; Module = module; Key = key;
		}
		public readonly MessageTypes Type;
		public readonly string Source, Module, Key;
		public readonly int Number;
	}

	/// <summary>Makes messages and hands them to the host, which shows them.</summary>
	public class MessageService
	{
		public event Action<MessageData> Added;

		public MessageData CreateMessage(MessageData.MessageTypes type, string source, int number, string module, string key)
		{
			return new MessageData(type, source, number, module, key);
		}

		public void Add(MessageData message)
		{
			if (Added != null)
				Added(message);
		}
	}
}
