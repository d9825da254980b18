/*
 * Drives the ErrorView plug-in through a Session and checks the text the example host prints. The
 * constructor writes a source file and an error file, then starts the plug-in. Each test sends
 * host commands and checks the dump, help, message, editor and close-request lines that come back.
 * Every test gets its own Session, whose temporary folder Dispose removes.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using BelneVel.FileServices.ErrorView;
using BelneVel.PlugIn.Editor;
using Xunit;

namespace BelneVel.Tests
{
	public class ErrorViewTests : IDisposable
	{
		readonly Session session = new Session();
		readonly string program, errors;

		public ErrorViewTests()
		{
			program = session.File("main.src", "DEF main()\n  x=1\n  y=z\nEND\n");
			// Each row holds line, column, error number, module path and a last text, split by
			// semicolons; the second row has line and column -1, so it points at no position.
			errors = session.File("main.err", "3;5;2057;" + program + ";z\n-1;-1;2100;" + program + ";\n");
			session.Start("ErrorView");
		}

		public void Dispose() { session.Dispose(); }

		[Fact]
		public void ShowListsTheErrorsOfTheFile()
		{
			string shown = session.Do("show " + errors, "dump");
			Assert.Contains("command ErrorView 21: enabled", shown);
			Assert.Contains("caption: EDHeadline main.err", shown);
			Assert.Contains("columns: EDLine | EDCol. | EDErr.No. | EDDescription\n> 3 | 5 | 2057 | M_2057\n  -1 | -1 | 2100 | M_2100", shown);
			// The label shows the description followed by the row's last field, here z.
			Assert.Contains("label: M_2057 / z", shown);

			// param - 0 selects the -1 row, for which command 21 turns disabled and is refused.
			string unknown = session.Do("param - 0", "do 21");
			Assert.Contains("command ErrorView 21: disabled", unknown);
			Assert.Contains("command 21 refused: disabled", unknown);
		}

		[Fact]
		public void JumpToLineOpensTheModuleAtTheError()
		{
			session.Do("show " + errors);
			Assert.Contains("editor: " + program + " line 3 column 5", session.Do("do 21"));
		}

		[Fact]
		public void RefreshWithoutErrorsClosesTheView()
		{
			// Both an empty file and a row whose numbers don't parse leave no error to show.
			foreach (string text in new[] { "", "not;a;number\n" })
			{
				session.Do("show " + session.File("other.err", text));
				string refreshed = session.Do("do 14");
				Assert.Contains("message: Error ErrView 1 NoErrorsToView", refreshed);
				Assert.Contains("close request: hidden", refreshed);
			}
		}

		[Fact]
		public void HelpAsksForTheSelectedError()
		{
			Assert.Contains("help: CrossMeld M_2057", session.Do("show " + errors, "help"));
			Assert.Contains("help: CrossMeld M_2100", session.Do("param - 0", "help"));
			// An empty list has no row selected: help asks for nothing and the step key does nothing.
			Assert.DoesNotContain("help:", session.Do("show " + session.File("other.err", ""), "help", "param - 0"));
		}

		[Fact]
		public void EscapeCancelAndCloseCloseTheDocument()
		{
			ErrorView view = (ErrorView)session.Host.PlugIn;
			// OnKeyUp is protected on Control, so the Escape key reaches the list through
			// reflection.
			MethodInfo keyUp = typeof(Control).GetMethod("OnKeyUp", BindingFlags.NonPublic | BindingFlags.Instance);
			Action[] closes = {
				() => keyUp.Invoke(session.Find<ErrorListView>(), new object[] { new KeyEventArgs(Keys.Escape) }),
				() => session.Host.Execute("cancel"),
				() => view.CurrentDocument.Close() };
			foreach (Action close in closes)
			{
				session.Do("show " + errors);
				// The handler records the document the close reported and is removed again, so the
				// next close path starts without it.
				IEditorDocument closed = null;
				DocumentEventHandler handler = (sender, e) => closed = e.Document;
				view.DocumentClosed += handler;
				close();
				view.DocumentClosed -= handler;
				Assert.Equal(errors, closed.FullName);
				Assert.Null(view.CurrentDocument);
				Assert.Contains("close request: hidden", session.Printed());
			}
		}
	}
}
