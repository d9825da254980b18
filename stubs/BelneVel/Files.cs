// Working replacement for the controller's file library (program files and .ERR error lists), and
// stand-in for the floppy drive and the system's format library: a folder stands for each drive.
using System;
using System.Collections.Generic;
using System.IO;
using BelneVel.Archive;

namespace BelneVel.Archive
{
	public enum OpenModes { ReadOnly }
}

namespace BelneVel.KrcFileLib
{
	public class KRCFile
	{
		/// <summary>Throws where the file can't be read.</summary>
		public static KRCFileContent OpenContent(string fullName, OpenModes openMode)
		{
			return new KRCFileContent(File.ReadAllLines(fullName));
		}
	}

	public class KRCFileContent : IDisposable
	{
		readonly string[] lines;

		internal KRCFileContent(string[] lines) { this.lines = lines; }

		/// <summary>The lines from first, counted from 0; throws where they are not all in the file.</summary>
		public string[] GetLines(int first, int count)
		{
			string[] part = new string[count];
			Array.Copy(lines, first, part, 0, count);
			return part;
		}

		public void Dispose() { }
	}

	public class ErrorItem
	{
		public int Line, Column, ErrorNumber;
		public string KrlModule, Parameter;
	}

	public class CodeError
	{
		/// <summary>One error a line: line;column;number;module;parameter, -1 for an unknown line or column.</summary>
		public static ErrorItem[] GetList(string errorFile)
		{
			List<ErrorItem> items = new List<ErrorItem>();
			foreach (string line in File.ReadAllLines(errorFile))
			{
				if (line.Trim().Length == 0) continue;
				string[] fields = line.Split(new char[] { ';' }, 5);
				ErrorItem item = new ErrorItem();
				item.Line = int.Parse(fields[0]);
				item.Column = int.Parse(fields[1]);
				item.ErrorNumber = int.Parse(fields[2]);
				item.KrlModule = fields[3];
				item.Parameter = fields.Length > 4 ? fields[4] : "";
				items.Add(item);
			}
			return items.ToArray();
		}
	}
}

namespace FmifsUtil
{
	public enum Media { Floppy }

	public class FmifsCallbackArgs : EventArgs { }

	public class FmifsPercentArgs : FmifsCallbackArgs
	{
		public FmifsPercentArgs(float percent) { this.percent = percent; }
		public readonly float percent;
	}

	public delegate void FmifsCallback(object sender, FmifsCallbackArgs args);

	public class FmifsWrapper
	{
		static readonly FmifsWrapper instance = new FmifsWrapper();

		public static FmifsWrapper Instance() { return instance; }

		public event FmifsCallback Done;
		public event FmifsCallback Output;
		public event FmifsCallback Progress;

		/// <summary>
		/// Drive A: is the folder A under the folder that FMIFS_ROOT names, else under the current
		/// folder. It is emptied and given the label in a file LABEL.
		/// </summary>
		public void FormatEx(string driveRoot, Media mediaFlag, string format, string label, bool quickFormat, uint clusterSize)
		{
			string root = Environment.GetEnvironmentVariable("FMIFS_ROOT") ?? Directory.GetCurrentDirectory();
			DirectoryInfo drive = new DirectoryInfo(Path.Combine(root, driveRoot.TrimEnd(':', '\\', '/')));
			if (!drive.Exists)
			{
				Raise(Output, new FmifsCallbackArgs());
			}
			else
			{
				foreach (FileSystemInfo entry in drive.GetFileSystemInfos())
				{
					if (entry is DirectoryInfo) ((DirectoryInfo)entry).Delete(true);
					else entry.Delete();
				}
				File.WriteAllText(Path.Combine(drive.FullName, "LABEL"), label);
				for (int percent = 25; percent <= 100; percent += 25)
					Raise(Progress, new FmifsPercentArgs(percent));
			}
			Raise(Done, new FmifsCallbackArgs());
		}

		void Raise(FmifsCallback callback, FmifsCallbackArgs args)
		{
			if (callback != null)
				callback(this, args);
		}
	}
}
