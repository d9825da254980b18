/*
 * Runs one plug-in in the example host inside a random temporary folder and collects everything it
 * prints in a StringWriter. Do and Printed return only the output added since the last read, and
 * Dispose closes the host window and deletes the folder.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelneVel.Tests
{
	/// <summary>One plug-in started by the example host, with its files in a temporary folder.</summary>
	sealed class Session : IDisposable
	{
		public readonly string Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		readonly StringWriter output = new StringWriter();
		/// <summary>
		/// Length of output already handed back, so each printed line is returned once.
		/// </summary>
		int read;
		Host.Host host;

		public Session() { Directory.CreateDirectory(Folder); }

		public Session Start(string plugIn)
		{
			host = new Host.Host(plugIn, output, Folder);
			return this;
		}

		public Host.Host Host { get { return host; } }

		public string File(string name, string text)
		{
			string path = Path.Combine(Folder, name);
			System.IO.File.WriteAllText(path, text);
			return path;
		}

		/// <summary>Runs the typed lines and answers what they printed.</summary>
		public string Do(params string[] lines)
		{
			foreach (string line in lines)
				host.Execute(line);
			return Printed();
		}

		public string Printed()
		{
			string all = output.ToString();
			string printed = all.Substring(read);
			read = all.Length;
			return printed;
		}

		/// <summary>
		/// Only the plug-in's direct child controls are searched; the first one of type T is
		/// returned, and null means there is none.
		/// </summary>
		public T Find<T>() where T : Control
		{
			foreach (Control control in host.PlugIn.Controls)
				if (control is T) return (T)control;
			return null;
		}

		public void Dispose()
		{
			// host is null when Start was never called, and then only the folder is removed.
			if (host != null) host.Window.Dispose();
			Directory.Delete(Folder, true);
		}
	}
}
