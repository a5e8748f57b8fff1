// Stand-in for the maker's applet framework (Welririx.UI.Web, its Applets and Events namespaces and
// Welririx.Search), which is not to be had: applet state, components, controls, message boxes,
// child applets and windows, the info viewer and the search popup. Plain: no HTML, HTTP or script.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using Welririx.Billing;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using MessageBoxType = Welririx.UI.Web.Controls.CmdShowMessageBox.MessageBoxType;
using MessageBoxButton = Welririx.UI.Web.Controls.CmdShowMessageBox.MessageBoxButton;
using Control = System.Web.UI.Control;

namespace Welririx.UI.Web.Events
{
	public delegate Result EventDelegate(params object[] args);
}

namespace Welririx.UI.Web.Applets
{
	public interface IToDoList
	{
		Result InitializeToDoListGrid(Grid oGrid, IAccessUser oUser, StringDictionary oParameters);
		Result PopulateToDoListActionCommands(MenuCommandCollection oCommands);
		Result UpdateToDoListGrid(string sGridId, GridState oGridState, IAccessUser oUser, StringDictionary oParameters);
	}
}

namespace Welririx.UI.Web
{
	/// <summary>The components an applet keeps, by id.</summary>
	public class CompList
	{
		private readonly Dictionary<string, object> m_components = new Dictionary<string, object>();

		public void Add(object component, string id) { m_components[id] = component; }
		public void Add(string id, object component) { m_components[id] = component; }

		public object GetByID(string id)
		{
			object component;
			return m_components.TryGetValue(id, out component) ? component : null;
		}
	}

	public abstract class Applet
	{
		private readonly Dictionary<string, object> m_state = new Dictionary<string, object>();
		internal readonly Dictionary<Control, string> RegisteredControls = new Dictionary<Control, string>();

		public CompList CompList = new CompList();

		public WebSession Session { get; internal set; }
		internal EventDelegate ParentCallback { get; set; }
		internal Window Window { get; set; }

		public IAccessUser CurrentUser { get { return Session.User; } }
		public string PagePath { get { return "~/Billing"; } }
		public string DefaultTitle { get; set; }
		public Page Page { get { return Window == null ? null : Window.View as Page; } }

		protected virtual Result SetDefaultValues() { return Result.Success; }
		protected virtual void CleanUpStateSettings() { }
		protected virtual Result InitialLoad() { return Result.Success; }

		internal Result RunSetDefaultValues() { return SetDefaultValues(); }

		#region State
		public object GetStateValue(string key)
		{
			object value;
			return m_state.TryGetValue(key, out value) ? value : null;
		}

		public T GetStateValue<T>(string key) where T : class { return GetStateValue(key) as T; }
		public void SaveStateValue(string key, object value) { m_state[key] = value; }
		public void ClearStateValue(string key) { m_state.Remove(key); }
		#endregion

		#region Components
		public object NewComponent(string moniker, IAccessUser user) { return ServerApplication.NewComponent(moniker, user); }
		public T NewComponent<T>() { return ServerApplication.NewComponent<T>(CurrentUser); }
		#endregion

		#region Controls
		/// <summary>The controls this applet sees, by client id: its window's and those registered to it.</summary>
		internal IEnumerable<KeyValuePair<string, Control>> Controls()
		{
			var controls = RegisteredControls.Select(c => new KeyValuePair<string, Control>(c.Value + "_" + c.Key.ID, c.Key));
			if (Window != null)
			{
				controls = controls.Concat(WebSession.AllControls(Window.View).Select(c => new KeyValuePair<string, Control>(c.ID, c)));
			}
			return controls.ToList();
		}

		public Control FindControl(string id)
		{
			return Controls().Where(c => c.Value.ID == id).Select(c => c.Value).FirstOrDefault();
		}

		private Control FindControlContaining(string name)
		{
			var controls = Controls().Where(c => c.Key != null && c.Key.Contains(name)).ToList();
			return controls.Where(c => c.Key == name).Concat(controls).Select(c => c.Value).FirstOrDefault();
		}

		internal static object ValueOf(Control control)
		{
			if (control is EditBox) return ((EditBox)control).Text;
			if (control is RadioButton) return ((RadioButton)control).Checked;
			if (control is Grid) return ((Grid)control).State;
			return null;
		}

		internal static Result SetValue(Control control, object value)
		{
			if (control is EditBox) ((EditBox)control).Text = Converter.CastToString(value);
			else if (control is RadioButton) ((RadioButton)control).Checked = Convert.ToBoolean(value);
			else return new Result(1, ResultSeverity.Error, "Control " + (control == null ? "" : control.ID) + " takes no value.");
			return Result.Success;
		}

		public object GetControlValueContaining(string name) { return ValueOf(FindControlContaining(name)); }
		public Result SetControlValueContaining(string name, object value) { return SetValue(FindControlContaining(name), value); }
		public Result SetControlValue(string id, object value) { return SetValue(FindControl(id), value); }

		/// <summary>True when every required edit box of the window holds text.</summary>
		public bool ValidatePageControls()
		{
			return Window == null || WebSession.AllControls(Window.View).OfType<EditBox>().All(e => !e.Required || e.Text.Trim().Length > 0);
		}
		#endregion

		#region Message boxes
		public Result OpenMessageBox(string message)
		{
			return OpenMessageBox(message, MessageBoxType.OK);
		}

		public Result OpenMessageBox(string message, MessageBoxType type)
		{
			return OpenMessageBox(message, type, null, type == MessageBoxType.YesNo ? MessageBoxButton.Yes : MessageBoxButton.OK);
		}

		public Result OpenMessageBox(string message, MessageBoxType type, EventDelegate callback, MessageBoxButton defaultButton)
		{
			Session.MessageBox = new MessageBox(message, type, callback);
			return Result.Success;
		}
		#endregion

		#region Child applets and windows
		public Result CallChildApplet(string moniker, EventDelegate callback, params object[] args)
		{
			Applet child = Session.CreateApplet(moniker);
			child.ParentCallback = callback;
			Result result = child.SetDefaultValues();
			if (result.IsSuccess)
			{
				result += (Result)WebSession.Invoke(child, "InitView", args);
			}
			return result;
		}

		public Result OpenModalWindow(string url, int width, int height, string title)
		{
			Window = new Window(this, Session.BuildView(this, url), title);
			Session.Windows.Add(Window);
			return InitialLoad();
		}

		public Result CloseModalView(params object[] values)
		{
			Session.Windows.Remove(Window);
			Window = null;
			CleanUpStateSettings();
			return ParentCallback == null ? Result.Success : ParentCallback(values);
		}

		/// <summary>Opens a lookup window listing the rows of the entity that the path names.</summary>
		public Result OpenGenericSearchWindow(EventDelegate callback, bool show, bool autoSearch, string moniker, string path)
		{
			var lookup = new Welririx.Search.GenericSearchApplet(path.Split('.')[0]) { Session = Session, ParentCallback = callback };
			return lookup.InitView(null);
		}
		#endregion
	}

	public abstract class VisualApplet : Applet
	{
		public static Result OpenMessageBox(string title, string message, Page page)
		{
			return page.Applet.OpenMessageBox(message);
		}
	}

	/// <summary>Shows one component; Next and Previous load the registered component with another key.</summary>
	public abstract class InfoViewerApplet : VisualApplet
	{
		private string m_componentId;

		protected abstract string PageUrl { get; }

		public abstract Result InitView(object key);

		protected Result InitInfoViewer(object key, string componentId)
		{
			m_componentId = componentId;
			return CompList.GetByID(componentId) is IBusinessComponent ? Result.Success : new Result(this, 1, ResultSeverity.Error, "No component " + componentId + " to view.");
		}

		protected Result OpenWindow(string url, int width, int height)
		{
			Result result = OpenModalWindow(url, width, height, DefaultTitle ?? m_componentId);
			Show();
			return result;
		}

		public virtual Result InfoNextButtonClicked(object key, bool windowClosed) { return Load(key); }
		public virtual Result InfoPreviousButtonClicked(object key, bool windowClosed) { return Load(key); }

		private Result Load(object key)
		{
			Result result = (Result)WebSession.Invoke(CompList.GetByID(m_componentId), "LoadByKey", key);
			Show();
			return result;
		}

		/// <summary>The edit boxes named "eb" + a field of the component's row.</summary>
		private IEnumerable<EditBox> Boxes(DataRow row)
		{
			return WebSession.AllControls(Window.View).OfType<EditBox>().Where(b => row != null && row.Table.Columns.Contains(b.ID.Substring(2)));
		}

		/// <summary>Shows the component's fields in their edit boxes.</summary>
		private void Show()
		{
			DataRow row = ((IBusinessComponent)CompList.GetByID(m_componentId)).Row;
			foreach (EditBox box in Boxes(row))
			{
				box.Text = Converter.CastToString(row[box.ID.Substring(2)]);
			}
		}

		/// <summary>Writes the edit boxes back into the component's fields, as the page posts them; an empty box gives no value.</summary>
		internal void Post()
		{
			DataRow row = ((IBusinessComponent)CompList.GetByID(m_componentId)).Row;
			foreach (EditBox box in Boxes(row))
			{
				DataColumn column = row.Table.Columns[box.ID.Substring(2)];
				row[column] = box.Text.Length == 0 ? DBNull.Value : Convert.ChangeType(box.Text, column.DataType);
			}
		}
	}
}

namespace Welririx.UI.Web.Controls
{
	public abstract class ChildVisualApplet : VisualApplet
	{
	}
}

namespace Welririx.Search
{
	/// <summary>A lookup popup: lists the store's rows that meet the criteria in the popup's grid.</summary>
	public abstract class SearchApplet : Welririx.UI.Web.VisualApplet
	{
		protected virtual string PageUrl { get { return null; } }

		public abstract Result InitView(object initialText);

		public Result InitView(bool show, bool autoSearch, string url)
		{
			Result result = OpenModalWindow(url, 0, 0, DefaultTitle);
			if (result.IsSuccess && autoSearch)
			{
				result += OnClickSearch();
			}
			return result;
		}

		/// <summary>Searches again with the popup's boxes as they stand.</summary>
		public Result OnClickSearch()
		{
			return PerformSearch(new DBOperativeCollection(), false);
		}

		protected virtual string Entity { get { return null; } }

		protected virtual Result PerformSearch(DBOperativeCollection where, bool substitute)
		{
			string entity = Entity ?? where[0].Path.Split('.')[0];
			DataRow[] rows = BillingStore.Select(entity, where, null);
			if (rows.Length == 0)
			{
				return new Result(this, 6006, ResultSeverity.Error, "No " + entity + " records found.");
			}
			Grid grid = Welririx.UI.Web.WebSession.AllControls(Window.View).OfType<Grid>().First();
			return grid.AddData(rows.CopyToDataTable());
		}
	}

	/// <summary>The framework's lookup window over one entity; a pick closes it and hands back its grid.</summary>
	public class GenericSearchApplet : SearchApplet
	{
		private readonly string m_entity;

		public GenericSearchApplet(string entity)
		{
			m_entity = entity;
			DefaultTitle = entity + " Lookup";
		}

		protected override string Entity { get { return m_entity; } }

		/// <summary>Opens the lookup listing every row.</summary>
		public override Result InitView(object initialText)
		{
			return InitView(true, true, null);
		}
	}
}
