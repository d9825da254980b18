/*
 * For two plug-ins, checks that a config file with ShowDescription false hides the description
 * label. It also checks that the language command restores a cleared caption and column header,
 * and that disconnecting writes the setting back to a fresh config file.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace BelneVel.Tests
{
	public class SettingsTests
	{
		[Theory]
		[InlineData("CallerStack", "CallerStackConfig", "state Reset", "ip {0}main.src:1", "SDHeadline ", "SDInterrupt")]
		[InlineData("ErrorView", "ErrorViewConfig", "state Reset", "show {0}main.err", "EDHeadline main.err", "EDLine")]
		public void SettingsAndLanguage(string plugIn, string config, string state, string show, string title, string header)
		{
			using (Session session = new Session())
			{
				session.File(plugIn + ".xml", "<" + config + "><ShowDescription>false</ShowDescription></" + config + ">");
				session.File("main.src", "DEF main()\n");
				session.File("main.err", "1;1;1;" + session.Folder + "/main.src;\n");
				string folder = session.Folder + Path.DirectorySeparatorChar;
				// The folder plus a separator takes the place of {0} in the show line, giving the
				// path of the file written above.
				session.Start(plugIn).Do(state, string.Format(show, folder), "show");
				Assert.Null(session.Find<Label>());

				ListView list = session.Find<ListView>();
				list.Columns[0].Text = "";
				session.Host.PlugIn.Text = "";
				string dump = session.Do("language", "dump");
				Assert.Contains("caption: " + title + "\n", dump);
				Assert.Contains("columns: " + header + " |", dump);

				// The config file is deleted first, so the file read afterwards can only be the
				// one Disconnect wrote.
				File.Delete(Path.Combine(session.Folder, plugIn + ".xml"));
				session.Host.PlugIn.Disconnect();
				Assert.Contains("<ShowDescription>false</ShowDescription>", File.ReadAllText(Path.Combine(session.Folder, plugIn + ".xml")));
			}
		}
	}
}
