// Stand-in for the maker's web controls (Welririx.UI.Web.Controls), which are not to be had. The
// controls derive from the real System.Web.UI classes; there is no HTML, HTTP or client script.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Welririx.Core;
using Welririx.Core.Data.Paging;

namespace Welririx.UI.Web.Controls
{
	public enum DataType { Integer, Long, String, Decimal, Currency }

	public enum GridColumnSortMethod { Server, DropDownList }

	public class EditBox : System.Web.UI.WebControls.TextBox
	{
		public enum TextFormats { None, Text, NoCommas, AlphaNumeric, Decimal, CurrencyComma }

		public string LabelText { get; set; }
		public bool Required { get; set; }
		public bool DisabledCanEdit { get; set; }
	}

	public class RadioButton : System.Web.UI.WebControls.RadioButton
	{
	}

	public class Button : System.Web.UI.WebControls.Button
	{
		public string TooltipText { get; set; }
	}

	public class GroupArea : System.Web.UI.WebControls.Panel
	{
		public string Title { get; set; }
	}

	public class NavigationBar : System.Web.UI.WebControls.Panel
	{
	}

	public class SearchGridLayout : System.Web.UI.WebControls.Panel
	{
	}

	public class GridColumn
	{
		public GridColumn(string name, string displayName)
		{
			Name = name;
			DisplayName = displayName;
		}

		public string Name { get; private set; }
		public string DisplayName { get; set; }
		public DataType DataType { get; set; }
		public EditBox.TextFormats Format { get; set; }
		public bool HideAlways { get; set; }
		public string ToolTip { get; set; }
		public System.Web.UI.WebControls.Unit Width { get; set; }
		public int ZoomAccessID { get; set; }
		public string ZoomColumn { get; set; }
		public string Zoom { get; set; }
		public string SortProviderAs { get; set; }
		public int DecimalPlaces { get; set; }
		public GridColumnSortMethod SortMethod { get; set; }
	}

	public class GridColumnCollection : List<GridColumn>
	{
		public GridColumn this[string name]
		{
			get { return this.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase)); }
		}
	}

	public class Grid : System.Web.UI.WebControls.WebControl
	{
		private GridState m_state;

		public GridColumnCollection Columns = new GridColumnCollection();
		public bool MultiSelect { get; set; }
		public bool CanSort { get; set; }
		public string KeyColumn { get; set; }
		public int MaxSelectCount { get; set; }
		public string SortColumn { get; set; }
		public bool SortAscending { get; set; }
		public string OnDoubleClickRuleId { get; set; }
		public bool SendSelectedRow { get; set; }

		public GridState State
		{
			get { return m_state ?? (m_state = new GridState(this)); }
		}

		public Result AddData(FreeFormPager pager)
		{
			return State.AddData(pager, false, false, false);
		}

		public Result AddData(DataTable table)
		{
			return State.AddData(table);
		}
	}

	/// <summary>Bounds (zero-based, inclusive) of rows to select past the loaded ones.</summary>
	public class RecordSelectionArgs
	{
		public int From { get; set; }
		public int To { get; set; }
	}

	/// <summary>A grid's rows and selection, as the framework hands them to the applets.</summary>
	public class GridState
	{
		private readonly Grid m_grid;
		private FreeFormPager m_pager;
		private DataTable m_table = new DataTable();

		public GridState(Grid grid) { m_grid = grid; }

		public Func<RecordSelectionArgs, DataTable> RecordSelectionDelegate { get; set; }
		public List<GridRow> SelectedRows = new List<GridRow>();
		public DataTable Table { get { return m_table; } }

		public Result AddData(FreeFormPager pager, bool append, bool keepSelection, bool keepSort)
		{
			m_pager = pager;
			m_table = pager.DataTable;
			return Result.Success;
		}

		public Result AddData(DataTable table)
		{
			m_pager = null;
			m_table = table;
			SelectedRows.Clear();
			return Result.Success;
		}

		public Result ClearData()
		{
			return AddData(m_table.Clone());
		}

		public void Refresh(bool full) { }

		public void ClearSelections()
		{
			SelectedRows.Clear();
		}

		/// <summary>Loads the next page of the pager, when there is one.</summary>
		public bool NextPage()
		{
			return m_pager != null && m_pager.NextPage();
		}

		/// <summary>Selects rows by zero-based index; rows past the loaded ones come from RecordSelectionDelegate. More than MaxSelectCount is refused.</summary>
		public Result SelectRows(ICollection<int> indexes)
		{
			if (m_grid.MaxSelectCount > 0 && indexes.Count > m_grid.MaxSelectCount)
			{
				return new Result(1, ResultSeverity.Error, "At most " + m_grid.MaxSelectCount + " rows can be selected.");
			}
			SelectedRows.Clear();
			foreach (int index in indexes)
			{
				if (index < m_table.Rows.Count)
				{
					SelectedRows.Add(new GridRow(m_table.Rows[index]));
				}
				else if (RecordSelectionDelegate != null)
				{
					SelectedRows.AddRange(RecordSelectionDelegate(new RecordSelectionArgs { From = index, To = index }).Rows.Cast<DataRow>().Select(r => new GridRow(r)));
				}
			}
			return Result.Success;
		}

		public void SelectRowByKey(int key, bool select)
		{
			foreach (DataRow row in m_table.Rows)
			{
				if (Converter.CastToInt(row[m_grid.KeyColumn]) == key && select && !SelectedRows.Any(r => r.Row == row))
				{
					SelectedRows.Add(new GridRow(row));
				}
			}
		}

		public class GridRow
		{
			public GridRow(DataRow row) { Row = row; }
			public DataRow Row { get; private set; }
			public GridCells Cells { get { return new GridCells(Row); } }
		}

		public class GridCells
		{
			private readonly DataRow m_row;
			public GridCells(DataRow row) { m_row = row; }
			public GridCell this[string name] { get { return new GridCell(m_row[name]); } }
			public GridCell this[int index] { get { return new GridCell(m_row[index]); } }
		}

		public class GridCell
		{
			public GridCell(object value) { Value = value is DBNull ? null : value; }
			public object Value { get; private set; }
		}
	}

	public class MenuCommand
	{
		public MenuCommand(string text, string method)
		{
			Text = text;
			Method = method;
		}

		public string Text { get; private set; }
		public string Method { get; private set; }
	}

	public class MenuCommandCollection : List<MenuCommand>
	{
	}

	/// <summary>A command an applet adds to its page; the stand-in applies it to the page's controls.</summary>
	public abstract class PageCommand
	{
		public abstract void Apply(System.Web.UI.Control view);
	}

	public class CmdSetControlAttribute : PageCommand
	{
		private readonly string m_control, m_attribute;
		private readonly object m_value;

		public CmdSetControlAttribute(string control, string attribute, object value)
		{
			m_control = control;
			m_attribute = attribute;
			m_value = value;
		}

		public override void Apply(System.Web.UI.Control view)
		{
			System.Web.UI.Control control = view.FindControl(m_control);
			control.GetType().GetProperty(m_attribute).SetValue(control, m_value, null);
		}

		public override string ToString() { return m_control + "." + m_attribute + " = " + m_value; }
	}

	public class CmdSetInternalButtonDisabled : PageCommand
	{
		private readonly string m_button;
		private readonly bool m_disabled;

		public CmdSetInternalButtonDisabled(string button, bool disabled)
		{
			m_button = button;
			m_disabled = disabled;
		}

		public override void Apply(System.Web.UI.Control view)
		{
			((Button)view.FindControl(m_button)).Enabled = !m_disabled;
		}

		public override string ToString() { return m_button + (m_disabled ? " disabled" : " enabled"); }
	}

	public class CmdShowMessageBox
	{
		public enum MessageBoxType { OK, YesNo, Error }

		public enum MessageBoxButton { OK, Yes, No }
	}

	public class Page : System.Web.UI.Page
	{
		public readonly List<PageCommand> Commands = new List<PageCommand>();

		/// <summary>The applet the page belongs to.</summary>
		public Applet Applet { get; internal set; }

		public Result AddCommand(PageCommand command)
		{
			Commands.Add(command);
			command.Apply(this);
			return Result.Success;
		}
	}

	public class InfoViewerPage : Page
	{
	}
}
