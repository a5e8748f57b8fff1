// Stand-in for the maker's framework data layer (Welririx.Core.Data and Welririx.Core.Data.Paging),
// which is not to be had: query criteria, and the pagers that the to-do lists fill their grids from.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Welririx.Core.Data
{
	public enum ComparisonOperator { Equal, Equals = Equal, NotEqual, Like }

	public enum OrderByDirection { Ascending, Descending }

	/// <summary>One criterion or order-by on a path "Entity.Column" (a longer path follows key columns).</summary>
	public class IDOperativeByCommonID
	{
		public IDOperativeByCommonID(string productFamily, string path, ComparisonOperator op, object value)
		{
			Path = path;
			Operator = op;
			Value = value;
		}

		public IDOperativeByCommonID(string productFamily, string path, OrderByDirection direction)
		{
			Path = path;
			Direction = direction;
		}

		public string Path { get; private set; }
		public ComparisonOperator Operator { get; private set; }
		public object Value { get; private set; }
		public OrderByDirection? Direction { get; private set; }
	}

	public class DBOperativeCollection : List<IDOperativeByCommonID>
	{
	}
}

namespace Welririx.Core.Data.Paging
{
	public class PagerEventArgs : EventArgs
	{
		public PagerEventArgs(object pager) { Pager = pager; }
		public object Pager { get; private set; }
	}

	/// <summary>
	/// Pages a DataTable: DataTable holds the rows loaded so far, Rows the page loaded last.
	/// </summary>
	public class FreeFormPager
	{
		/// <summary>Rows a page; the host sets it.</summary>
		public static int DefaultPageSize = 50;

		private readonly DataTable m_source;
		private bool m_autoPage = true;

		public FreeFormPager(DataTable source)
		{
			m_source = source;
			DataTable = source.Clone();
			LoadRows(0, DefaultPageSize);
		}

		public event EventHandler<PagerEventArgs> AfterPage;

		public DataTable DataTable { get; private set; }
		public IList<DataRow> Rows { get; private set; }
		public bool HasMorePages { get { return DataTable.Rows.Count < m_source.Rows.Count; } }

		public void DisableAutoPage() { m_autoPage = false; }
		public void EnableAutoPage() { m_autoPage = true; }
		public void AcceptChanges() { DataTable.AcceptChanges(); }
		public void SetClean() { DataTable.AcceptChanges(); }

		/// <summary>Loads the next page when auto paging is on, and raises AfterPage for it.</summary>
		public bool NextPage()
		{
			if (!m_autoPage || !HasMorePages)
			{
				return false;
			}
			LoadRows(DataTable.Rows.Count, DefaultPageSize);
			if (AfterPage != null)
			{
				AfterPage(this, new PagerEventArgs(this));
			}
			return true;
		}

		/// <summary>Fetches count rows from the one-based start, loaded or not.</summary>
		public DataTable GetPage(int start, int count)
		{
			DataTable page = m_source.Clone();
			foreach (DataRow row in m_source.Rows.Cast<DataRow>().Skip(start - 1).Take(count))
			{
				page.ImportRow(row);
			}
			return page;
		}

		private void LoadRows(int start, int count)
		{
			var page = new List<DataRow>();
			foreach (DataRow row in m_source.Rows.Cast<DataRow>().Skip(start).Take(count))
			{
				DataTable.ImportRow(row);
				page.Add(DataTable.Rows[DataTable.Rows.Count - 1]);
			}
			Rows = page;
		}
	}

	/// <summary>Yields the keys in order, at most MaxRecords a batch (all in one when it is not set).</summary>
	public class ListPager<T>
	{
		private readonly List<T> m_items;

		public ListPager(IEnumerable<T> items) { m_items = items.ToList(); }

		public int MaxRecords { get; set; }

		public IEnumerable<ICollection> Batches
		{
			get
			{
				int size = MaxRecords > 0 ? MaxRecords : Math.Max(m_items.Count, 1);
				for (int i = 0; i < m_items.Count; i += size)
				{
					yield return m_items.Skip(i).Take(size).ToList();
				}
			}
		}
	}
}
