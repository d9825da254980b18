using System;
using System.IO;
using Xunit;

namespace BelneVel.Tests
{
	public class CallerStackTests : IDisposable
	{
		readonly Session session = new Session();
		readonly string main, init;

		public CallerStackTests()
		{
			main = session.File("main.src", "DEF main()\n  init()\n  move()\nEND\n");
			init = session.File("init.src", "DEF init()\n  x=1\nEND\n");
			session.Start("CallerStack");
		}

		public void Dispose() { session.Dispose(); }

		[Fact]
		public void ShowListsTheCallerStackOfTheSelectedProgram()
		{
			// Before any program state arrives, show must not bring the view up.
			Assert.DoesNotContain("show request", session.Do("ip " + main + ":2 " + init + ":3:1", "show"));

			string dump = session.Do("state Reset", "show", "dump");
			Assert.Contains("> None | main.src | 2 |   init()\n  1 | init.src | 3 | END", dump);
			Assert.Contains("label: SDFrom " + main + " / SDSourceline   init()", dump);

			// Minus on the parameter key moves the selection down a row, and plus moves it back.
			Assert.Contains("  None | main.src | 2 |   init()\n> 1 | init.src | 3 | END", session.Do("param - 5", "dump"));
			Assert.Contains("> None | main.src", session.Do("param + 5", "dump"));

			File.WriteAllText(init, "DEF init()\n  x=1\n  y=2\n");
			Assert.Contains("1 | init.src | 3 |   y=2", session.Do("do 11", "dump"));
		}

		[Fact]
		public void TheViewFollowsTheProgram()
		{
			Assert.Contains("button miStackLog: enabled", session.Do("state Reset", "show"));

			string dump = session.Do("ip " + main + ":3", "dump");
			Assert.Contains("caption: SDHeadline Robot", dump);
			Assert.Contains("> None | main.src | 3 |   move()", dump);

			File.WriteAllText(main, "DEF main()\n  init()\n  halt()\n");
			Assert.Contains("> None | main.src | 3 |   halt()", session.Do("state StandBy", "dump"));

			string none = session.Do("state None", "dump");
			Assert.Contains("button miStackLog: disabled", none);
			Assert.Contains("displayed: False", none);
		}

		[Fact]
		public void AnAbortedProgramHidesTheView()
		{
			// The view is shown first because the host reports InitialOff only while the window is
			// visible.
			session.Do("state Interrupted", "show");
			string aborted = session.Do("state Aborted");
			Assert.Contains("button miStackLog: disabled", aborted);
			Assert.Contains("display mode InitialOff: hidden", aborted);
		}

		[Fact]
		public void ARuntimeErrorShowsItsStackUntilCancelled()
		{
			Assert.Contains("show request: displayed", session.Do("error " + init + ":2"));
			string dump = session.Do("ip " + main + ":3", "dump");
			Assert.Contains("> None | init.src | 2 |   x=1", dump);
			// While the error stack stands, a new instruction pointer does not replace it.
			Assert.DoesNotContain("main.src", dump);

			Assert.Contains("close request: hidden", session.Do("cancel"));
			Assert.Contains("> None | main.src | 3", session.Do("state Reset", "show", "ip " + main + ":3", "dump"));
		}

		[Fact]
		public void AMissingSourceFileLeavesTheSourceLineEmpty()
		{
			string missing = Path.Combine(session.Folder, "gone.src");
			Assert.Contains("> None | gone.src | 4 | \n", session.Do("state Reset", "ip " + missing + ":4", "show", "dump"));
		}

		[Fact]
		public void JumpToLineOpensTheSelectedCallerInThePrimaryEditor()
		{
			session.Do("state Reset", "ip " + main + ":2 " + init + ":3", "show", "param - 0");
			Assert.Contains("editor: " + init + " line 3 column 0", session.Do("do 12"));
		}
	}
}
