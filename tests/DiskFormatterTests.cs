using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace BelneVel.Tests
{
	public class DiskFormatterTests : IDisposable
	{
		readonly Session session = new Session();

		public DiskFormatterTests()
		{
			Environment.SetEnvironmentVariable("FMIFS_ROOT", session.Folder);
			// Makes WinForms throw when a control is touched off the thread that created it, so
			// progress updates from the format thread must be marshalled.
			Control.CheckForIllegalCrossThreadCalls = true;
			session.Start("DiskFormatter");
		}

		public void Dispose()
		{
			// Environment variables are process-wide, so it is cleared for the other tests.
			Environment.SetEnvironmentVariable("FMIFS_ROOT", null);
			session.Dispose();
		}

		/// <summary>The format runs on another thread; waits until it enables Format again.</summary>
		string FormatAndWait()
		{
			string printed = session.Do("show", "do 20");
			Stopwatch clock = Stopwatch.StartNew();
			while (!printed.Contains("command DiskFormater 20: enabled") && clock.ElapsedMilliseconds < 10000)
			{
				Thread.Sleep(20);
				Application.DoEvents();   // the plug-in sets its progress bar on this, the window's thread
				printed += session.Printed();
			}
			return printed;
		}

		[Fact]
		public void FormatEmptiesTheVolumeAndLabelsIt()
		{
			string drive = Path.Combine(session.Folder, "A");
			Directory.CreateDirectory(Path.Combine(drive, "old"));
			session.Find<TextBox>().Text = "BACKUP";

			string printed = FormatAndWait();
			// Format is disabled while it runs and enabled after it ends.
			Assert.True(printed.IndexOf("20: disabled") < printed.IndexOf("20: enabled"), printed);
			Assert.Equal(new[] { Path.Combine(drive, "LABEL") }, Directory.GetFileSystemEntries(drive));
			Assert.Equal("BACKUP", File.ReadAllText(Path.Combine(drive, "LABEL")));
			Assert.Contains("progress: 100", session.Do("dump"));
		}

		[Fact]
		public void AVolumeWithoutItsDriveIsNotFormatted()
		{
			session.Find<ComboBox>().Text = "B:";
			Assert.Contains("command DiskFormater 20: enabled", FormatAndWait());
			Assert.Contains("progress: 0", session.Do("dump"));
			Assert.Empty(Directory.GetFileSystemEntries(session.Folder));
		}
	}
}
