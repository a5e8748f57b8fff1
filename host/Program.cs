// The start: does the host's part as the web framework would. It reads one user action a line from
// standard input, has the framework stand-in (WebSession) carry it out, and prints the screen.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Welririx.Billing;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.ConfigurationNew.Derived.Billing;
using Welririx.Core.Data.Paging;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.Host
{
	/// <summary>
	/// Drives one WebSession from a script of text actions: Main reads each line, Act turns it into
	/// one session call, and Show prints the screen that results, so the output reads as a
	/// transcript.
	/// </summary>
	public static class Program
	{
		/// <summary>
		/// Printed whenever Act returns null, which happens for an unknown verb, an unknown to-do
		/// name or an argument that does not parse.
		/// </summary>
		private const string m_Usage = "actions: todo collections|lien, refresh, more, select N..., command TEXT, set CONTROL VALUE, check RADIO, "
			+ "click METHOD, answer Yes|No|OK, pick N, view KEY, next KEY, previous KEY";

		/// <summary>
		/// For each page, how many of its page commands are already printed, so that ShowCommands
		/// prints only those added since the last action; entries are keyed by page reference and
		/// never removed.
		/// </summary>
		private static readonly Dictionary<Page, int> m_shownCommands = new Dictionary<Page, int>();

		public static int Main(string[] args)
		{
			// The first command-line argument names the data file; without one, the file under
			// stubs is loaded.
			BillingStore.Load(args.Length > 0 ? args[0] : "stubs/Billing.xml");
			ServerApplication.SysConfig.MaxBatchUpdateLimit = 100;
			var billing = new BillingConfig();
			billing.Config.MaximumRecords.EligibleAccounts = 500;
			ServerApplication.ConfigContext.Configs["Billing"] = billing;
			ServerApplication.LogEntry = message => Console.WriteLine("log: " + message);
			FreeFormPager.DefaultPageSize = 5;
			// Fixes the thread culture so culture-dependent formatting and parsing come out the
			// same whatever the machine's settings.
			System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");

			// One session serves the whole run, with a user named after the operating-system
			// login.
			var session = new WebSession(new AccessUser(Environment.UserName));
			string line;
			// Runs until standard input ends, when ReadLine gives null.
			while ((line = Console.ReadLine()) != null)
			{
				line = line.Trim();
				// Blank lines and lines starting with # are skipped without being echoed, so a
				// script can carry its own notes.
				if (line.Length == 0 || line.StartsWith("#"))
				{
					continue;
				}
				Console.WriteLine("> " + line);
				Result result = Act(session, line);
				if (result == null)
				{
					Console.WriteLine(m_Usage);
				}
				else
				{
					Show(session, result);
				}
			}
			return 0;
		}

		private static Result Act(WebSession session, string line)
		{
			// Splits at the first space only, so the rest keeps its inner spaces: "command Start
			// Collections" gives the verb "command" and the rest "Start Collections".
			string[] words = line.Split(new[] { ' ' }, 2);
			string rest = words.Length > 1 ? words[1].Trim() : string.Empty;
			int number;
			switch (words[0].ToLowerInvariant())
			{
				case "todo":
					// Only these two to-do names are known; any other rest gives null and so the
					// usage text.
					return rest == "collections" ? session.OpenToDo("Welririx.Billing.CollectionsToDoListApplet")
						: rest == "lien" ? session.OpenToDo("Welririx.Billing.LienToDoListApplet") : null;
				case "refresh": return session.Refresh();
				case "more": return session.More();
				case "select":
					// A word that does not parse becomes 0, and the next line rejects the whole
					// action when any 0 is present: "select 1 x 3" gives [1, 0, 3] and prints the
					// usage, so rows are counted from 1.
					int[] rows = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(w => int.TryParse(w, out number) ? number : 0).ToArray();
					return rows.Contains(0) ? null : session.Select(rows);
				case "command": return session.Command(rest);
				case "set":
					// The value is everything after the control name and may hold spaces; "set
					// ebComments" alone passes an empty string.
					string[] parts = rest.Split(new[] { ' ' }, 2);
					return session.Set(parts[0], parts.Length > 1 ? parts[1] : string.Empty);
				case "check": return session.Check(rest);
				case "click": return session.Click(rest);
				case "answer": return session.Answer(rest);
				case "pick": return int.TryParse(rest, out number) ? session.Pick(number) : null;
				case "view": return int.TryParse(rest, out number) ? session.OpenInfoViewer("Welririx.Billing.CollectionsInfoViewerApplet", number) : null;
				case "next": return int.TryParse(rest, out number) ? session.Next(number) : null;
				case "previous": return int.TryParse(rest, out number) ? session.Previous(number) : null;
				default: return null;
			}
		}

		private static void Show(WebSession session, Result result)
		{
			// An open window takes precedence over the to-do list; the message box and the result
			// are printed in either case.
			Window window = session.TopWindow;
			if (window != null)
			{
				// When more than one window is open, the title also names the second-to-last
				// window in session.Windows: windows [A, B] print "== B == (over A)".
				Console.WriteLine("== " + window.Title + " ==" + (session.Windows.Count > 1 ? " (over " + session.Windows[session.Windows.Count - 2].Title + ")" : ""));
				var buttons = new List<string>();
				foreach (System.Web.UI.Control control in WebSession.AllControls(window.View))
				{
					ShowControl(control, buttons);
				}
				if (buttons.Count > 0)
				{
					Console.WriteLine("  buttons: " + string.Join(" ", buttons));
				}
				ShowCommands(window.View as Page);
			}
			else if (session.ToDo != null)
			{
				Console.WriteLine("== To-do list: " + session.ToDo.GetType().Name + " ==");
				ShowGrid(session.ToDoGrid);
				Console.WriteLine("  commands: " + string.Join(" | ", session.ToDoCommands.Select(c => c.Text)));
			}
			if (session.MessageBox != null)
			{
				Console.WriteLine("[message] " + session.MessageBox.Text + "  " + string.Join(" ", session.MessageBox.Buttons.Select(b => "<" + b + ">")));
			}
			// Nothing is printed for the shared Result.Success instance, or for a success-severity
			// result with an empty description; the prefix is chosen by IsSuccess.
			if (!ReferenceEquals(result, Result.Success) && (result.Severity != ResultSeverity.Success || result.Description.Length > 0))
			{
				Console.WriteLine((result.IsSuccess ? "result: " : "error: ") + result);
			}
		}

		private static void ShowControl(System.Web.UI.Control control, List<string> buttons)
		{
			// Only WebControl subclasses can be marked disabled; other controls never are.
			var web = control as System.Web.UI.WebControls.WebControl;
			string disabled = web != null && !web.Enabled ? " (disabled)" : "";
			// The checks run in order and the first match wins; a group area without a title
			// prints nothing.
			if (control is GroupArea && !string.IsNullOrEmpty(((GroupArea)control).Title))
			{
				Console.WriteLine("  [" + ((GroupArea)control).Title + "]");
			}
			else if (control is EditBox)
			{
				var box = (EditBox)control;
				Console.WriteLine("  " + box.ID + (string.IsNullOrEmpty(box.LabelText) ? "" : " (" + box.LabelText + ")") + ": " + box.Text + disabled
					+ (box.DisabledCanEdit ? " (editable)" : "") + (box.Required ? " (required)" : ""));
			}
			else if (control is RadioButton)
			{
				var radio = (RadioButton)control;
				Console.WriteLine("  (" + (radio.Checked ? "x" : " ") + ") " + radio.ID + (string.IsNullOrEmpty(radio.Text) ? "" : ": " + radio.Text));
			}
			else if (control is Button)
			{
				buttons.Add(control.ID + disabled);
			}
			else if (control is Grid)
			{
				ShowGrid((Grid)control);
			}
		}

		private static void ShowGrid(Grid grid)
		{
			DataTable table = grid.State.Table;
			// Keeps the grid's columns, in grid order, that are not always hidden and exist in the
			// table; when none match, every table column is shown under its own name.
			var columns = grid.Columns.Where(c => !c.HideAlways && table.Columns.Contains(c.Name)).Select(c => new { c.Name, c.DisplayName }).ToList();
			if (columns.Count == 0)
			{
				columns = table.Columns.Cast<DataColumn>().Select(c => new { Name = c.ColumnName, DisplayName = c.ColumnName }).ToList();
			}
			Console.WriteLine("  " + grid.ID + ": " + table.Rows.Count + " rows");
			Console.WriteLine("       " + string.Join(" | ", columns.Select(c => c.DisplayName)));
			for (int i = 0; i < table.Rows.Count; i++)
			{
				DataRow row = table.Rows[i];
				// A row is starred when a selection refers to that very DataRow; the numbers
				// printed start at 1, as "select" expects.
				string mark = grid.State.SelectedRows.Any(r => r.Row == row) ? "*" : " ";
				Console.WriteLine("  " + mark + (i + 1).ToString().PadLeft(3) + "  " + string.Join(" | ", columns.Select(c => Format(row[c.Name]))));
			}
			// Selections whose row belongs to another table are counted here instead of being
			// starred.
			int past = grid.State.SelectedRows.Count(r => r.Row.Table != table);
			if (past > 0)
			{
				Console.WriteLine("  (" + past + " selected past the loaded rows)");
			}
		}

		private static void ShowCommands(Page page)
		{
			if (page == null)
			{
				return;
			}
			int shown;
			// For a page not seen before TryGetValue leaves shown at 0, so all of its commands
			// print the first time.
			m_shownCommands.TryGetValue(page, out shown);
			// Prints only when the list grew; if it shrank, nothing prints and the stored count
			// stays as it was.
			if (page.Commands.Count > shown)
			{
				Console.WriteLine("  page commands: " + string.Join("; ", page.Commands.Skip(shown)));
				m_shownCommands[page] = page.Commands.Count;
			}
		}

		private static string Format(object value)
		{
			// A DateTime at exactly midnight prints as yyyy-MM-dd, one with a time of day as
			// yyyy-MM-dd HH:mm (9:30 gives "09:30"); any other value goes through
			// Converter.CastToString.
			return value is DateTime ? ((DateTime)value).ToString(((DateTime)value).TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm") : Converter.CastToString(value);
		}
	}
}
