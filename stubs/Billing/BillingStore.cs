// Part of the small working replacement of the Billing server, which is not to be had: the
// in-memory store (one DataSet, read from the data file the host names) and the criteria over it.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Welririx.Core;
using Welririx.Core.Data;

namespace Welririx.Billing
{
	public static class BillingStore
	{
		// Each table's columns, its key column first; a type follows a colon (text when none).
		private static readonly string[] m_Schema =
		{
			"Account AccountKey:int AccountNumber Address Route Cycle IsCollectionsEligible:bool IsLienEligible:bool OnBudgetBilling:bool",
			"LineItem LineItemKey:long AccountKey:int BillType BillNumber BillDate:date LineItemType LineItemNumber TranAmt:decimal Paid:bool "
				+ "CollectionsKey:int AddressLienKey:int ParcelLienKey:int PaymentArrangementKey:int BankruptcyKey:int DisputeKey:int BudgetBillingKey:int",
			"PendingStateSetup PendingProcess CollectionsAction LienAction",
			"DelinquencySetup DelinquencySetupKey:int IsCollectionsRecord",
			"DelinquencyGroup GroupKey:int DelinquencySetupKey:int MinimumEntryAmount:decimal",
			"DelinquencyScheme Code Comments SchemeKey:int GroupKey:int",
			"DelinquencyMilestone MilestoneKey:int SchemeKey:int Description",
			"Collections CollectionsKey:int AccountKey:int SchemeCode IsLien:bool CollectionsStatus CollectionsDate:date CollectionsCreditOfficer "
				+ "CollectionsAgency CollectionsManager InitiatedBy Resolution ResolvedBy ResolveDate:date Comments",
			"DelinquencyHistory DelinquencyHistoryKey:int CollectionsKey:int Status ResolvedBy ResolvedDate:date AddedDateTime:date",
			"CollectionsStatus Code Description",
			"LienFilingStatus Code Description"
		};

		private static readonly Dictionary<string, Type> m_Types = new Dictionary<string, Type>
		{
			{ "int", typeof(int) }, { "long", typeof(long) }, { "decimal", typeof(decimal) }, { "bool", typeof(bool) }, { "date", typeof(DateTime) }
		};

		public static DataSet Data = Create();

		/// <summary>An empty store with every table.</summary>
		public static DataSet Create()
		{
			var data = new DataSet("Billing");
			foreach (string[] spec in m_Schema.Select(s => s.Split(' ')))
			{
				DataTable table = data.Tables.Add(spec[0]);
				foreach (string[] column in spec.Skip(1).Select(c => c.Split(':')))
				{
					Type type = column.Length > 1 ? m_Types[column[1]] : typeof(string);
					DataColumn added = table.Columns.Add(column[0], type);
					if (type != typeof(DateTime))
					{
						added.DefaultValue = type == typeof(string) ? (object)string.Empty : Convert.ChangeType(0, type);
					}
				}
			}
			return data;
		}

		/// <summary>Loads the store from a DataSet XML file.</summary>
		public static void Load(string path)
		{
			DataSet data = Create();
			data.ReadXml(path, XmlReadMode.IgnoreSchema);
			data.AcceptChanges();
			Data = data;
		}

		public static DataTable Table(string name)
		{
			return Data.Tables[name];
		}

		public static DataRow Find(string table, object key)
		{
			DataTable rows = Table(table);
			return rows.Rows.Cast<DataRow>().FirstOrDefault(r => Converter.CastToString(r[0]) == Converter.CastToString(key));
		}

		/// <summary>Adds a row from column name and value pairs.</summary>
		public static DataRow Add(string table, params object[] namesAndValues)
		{
			DataRow row = Table(table).NewRow();
			for (int i = 0; i < namesAndValues.Length; i += 2)
			{
				row[(string)namesAndValues[i]] = namesAndValues[i + 1] ?? DBNull.Value;
			}
			Table(table).Rows.Add(row);
			return row;
		}

		/// <summary>The next key of a table: one above the highest, and never below 2 (a key above 1 is a present one).</summary>
		public static int NextKey(string table)
		{
			return Math.Max(2, Table(table).Rows.Cast<DataRow>().Select(r => Converter.CastToInt(r[0]) + 1).DefaultIfEmpty(2).Max());
		}

		/// <summary>The rows of a table that meet the criteria, in the order asked.</summary>
		public static DataRow[] Select(string table, DBOperativeCollection where, DBOperativeCollection orderBy)
		{
			IEnumerable<DataRow> rows = Table(table).Rows.Cast<DataRow>();
			foreach (IDOperativeByCommonID criterion in where ?? new DBOperativeCollection())
			{
				IDOperativeByCommonID test = criterion;
				rows = rows.Where(r => Meets(Converter.CastToString(Resolve(r, test.Path)), test));
			}
			foreach (IDOperativeByCommonID order in orderBy ?? new DBOperativeCollection())
			{
				IDOperativeByCommonID by = order;
				Func<DataRow, object> value = r => Resolve(r, by.Path) is DBNull ? null : Resolve(r, by.Path);
				rows = by.Direction == OrderByDirection.Descending ? rows.OrderByDescending(value) : rows.OrderBy(value);
			}
			return rows.ToArray();
		}

		private static bool Meets(string value, IDOperativeByCommonID criterion)
		{
			string wanted = Converter.CastToString(criterion.Value);
			switch (criterion.Operator)
			{
				case ComparisonOperator.Like:
					return value.StartsWith(wanted, StringComparison.OrdinalIgnoreCase);
				case ComparisonOperator.NotEqual:
					return !string.Equals(value, wanted, StringComparison.OrdinalIgnoreCase);
				default:
					return string.Equals(value, wanted, StringComparison.OrdinalIgnoreCase);
			}
		}

		/// <summary>The value a path "Entity.A.B.Column" names from a row: each step goes through the key column A + "Key".</summary>
		private static object Resolve(DataRow row, string path)
		{
			string[] steps = path.Split('.');
			for (int i = 1; row != null; i++)
			{
				bool last = i == steps.Length - 1;
				if (last && row.Table.Columns.Contains(steps[i]))
				{
					return row[steps[i]];
				}
				string keyColumn = steps[i] + "Key";
				if (last)
				{
					return row[keyColumn];
				}
				DataTable next = Data.Tables.Cast<DataTable>().First(t => t != row.Table && t.Columns[0].ColumnName == keyColumn);
				row = Find(next.TableName, row[keyColumn]);
			}
			return null;
		}
	}
}
