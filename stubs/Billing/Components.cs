// Part of the small working replacement of the Billing server, which is not to be had: one class
// per component moniker, each doing its work on the rows of the in-memory store (BillingStore).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;
using Welririx.Resources;

namespace Welririx.Billing
{
	/// <summary>A component over a copy of one row of the table named as its class; Update writes the copy back.</summary>
	public abstract class BillingComponent : IBusinessComponent
	{
		public IAccessUser User { get; set; }
		public DataRow Row { get; protected set; }

		protected Result LoadRow(string table, object key)
		{
			DataRow stored = BillingStore.Find(table, key);
			if (stored == null)
			{
				return new Result(this, 3, ResultSeverity.Error, table + " " + key + " not found.");
			}
			Row = Copy(stored);
			return Result.Success;
		}

		protected static DataRow Copy(DataRow row)
		{
			DataTable copy = row.Table.Clone();
			copy.ImportRow(row);
			return copy.Rows[0];
		}

		protected Result UpdateRow()
		{
			BillingStore.Find(Row.Table.TableName, Row[0]).ItemArray = Row.ItemArray;
			return Result.Success;
		}

		protected DateTime DateOf(string column)
		{
			return Row[column] is DBNull ? NullDefault.DateTimeDefault : (DateTime)Row[column];
		}
	}

	/// <summary>A text field of a row seen as an employee or as a code.</summary>
	public class RowField : IEmployeeBase, IComponentCode
	{
		private readonly DataRow m_row;
		private readonly string m_column;

		public RowField(DataRow row, string column)
		{
			m_row = row;
			m_column = column;
		}

		public string EmployeeID
		{
			get { return Converter.CastToString(m_row[m_column]); }
			set { m_row[m_column] = value; }
		}

		public string Code { get { return EmployeeID; } }

		public override string ToString() { return EmployeeID; }
	}

	public class Account : BillingComponent, IAccount
	{
		public int AccountKey { get; set; }
		public bool OnBudgetBilling { get { return (bool)Row["OnBudgetBilling"]; } }

		public bool IsCollectionsEligible
		{
			get { return (bool)Row["IsCollectionsEligible"]; }
			set { Row["IsCollectionsEligible"] = value; }
		}

		public bool IsLienEligible
		{
			get { return (bool)Row["IsLienEligible"]; }
			set { Row["IsLienEligible"] = value; }
		}

		public Result LoadByKey() { return LoadRow("Account", AccountKey); }
		public Result Update() { return UpdateRow(); }

		public Result LoadCycleRoutes(List<int> accountKeys, string routeColumn, string cycleColumn, ref DataSet routes)
		{
			var table = new DataTable();
			table.Columns.Add("AccountKey", typeof(int));
			table.Columns.Add(routeColumn);
			table.Columns.Add(cycleColumn);
			foreach (DataRow account in BillingStore.Table("Account").Rows.Cast<DataRow>().Where(a => accountKeys.Contains((int)a["AccountKey"])))
			{
				table.Rows.Add(account["AccountKey"], account["Route"], account["Cycle"]);
			}
			routes = new DataSet();
			routes.Tables.Add(table);
			return Result.Success;
		}
	}

	public class AccountCollection : IAccountCollection
	{
		private static readonly string[] m_PendingKeys = { "COLLECTIONSKEY", "ADDRESSLIENKEY", "PARCELLIENKEY", "PAYMENTARRANGEMENTKEY", "BANKRUPTCYKEY", "DISPUTEKEY", "BUDGETBILLINGKEY" };

		public Result LoadCollectionEligibleAccounts(int accountKey, DateTime asOf, ref FreeFormPager accounts)
		{
			accounts = new FreeFormPager(EligibleAccounts("COLLECTION", "IsCollectionsEligible"));
			return Result.Success;
		}

		public Result LoadCollectionEligibleAccounts(IEnumerable<int> accountKeys, DateTime asOf, ref DataTable lineItems)
		{
			lineItems = UnpaidLineItems(accountKeys, asOf);
			return Result.Success;
		}

		public Result LoadLienEligibleAccounts(int accountKey, DateTime asOf, out FreeFormPager accounts)
		{
			accounts = new FreeFormPager(EligibleAccounts("LIEN", "IsLienEligible"));
			return Result.Success;
		}

		public Result LoadLienEligibleAccounts(IEnumerable<int> accountKeys, DateTime asOf, out DataTable lineItems)
		{
			lineItems = UnpaidLineItems(accountKeys, asOf);
			return Result.Success;
		}

		/// <summary>The flagged accounts, in the grid's columns.</summary>
		private static DataTable EligibleAccounts(string prefix, string flag)
		{
			var table = new DataTable();
			table.Columns.Add(prefix + "AccountKey", typeof(int));
			table.Columns.Add(prefix + "AccountNumber");
			table.Columns.Add(prefix + "TranAmt", typeof(decimal));
			table.Columns.Add(prefix + "Route");
			table.Columns.Add(prefix + "Cycle");
			table.Columns.Add(prefix + "Address");
			foreach (DataRow account in BillingStore.Table("Account").Rows.Cast<DataRow>().Where(a => (bool)a[flag]))
			{
				table.Rows.Add(account["AccountKey"], account["AccountNumber"], null, null, null, account["Address"]);
			}
			table.AcceptChanges();
			return table;
		}

		/// <summary>The unpaid line items billed by the as-of date of the accounts, with their pending keys.</summary>
		private static DataTable UnpaidLineItems(IEnumerable<int> accountKeys, DateTime asOf)
		{
			var table = new DataTable();
			table.Columns.Add("ACCOUNTKEY", typeof(int));
			table.Columns.Add("TRANAMT", typeof(decimal));
			table.Columns.Add("BUDGETBILLINGFLAG");
			foreach (string key in m_PendingKeys)
			{
				table.Columns.Add(key, typeof(int));
			}
			foreach (int accountKey in accountKeys)
			{
				string budgetBilling = (bool)BillingStore.Find("Account", accountKey)["OnBudgetBilling"] ? "Y" : "N";
				foreach (DataRow item in BillCollection.UnpaidItems(accountKey).Where(i => i["BillDate"] is DBNull || (DateTime)i["BillDate"] <= asOf))
				{
					table.Rows.Add(new object[] { accountKey, item["TranAmt"], budgetBilling }.Concat(m_PendingKeys.Select(k => item[k])).ToArray());
				}
			}
			return table;
		}
	}

	public class LineItemPendingStatesSetup : ILineItemPendingStatesSetup
	{
		public LineItemPendingStatesSetup(DataRow row)
		{
			PendingProcess = (LineItemPendingStatus)Enum.Parse(typeof(LineItemPendingStatus), (string)row["PendingProcess"]);
			CollectionsAction = (LineItemPendingStateAction)Enum.Parse(typeof(LineItemPendingStateAction), (string)row["CollectionsAction"]);
			LienAction = (LineItemPendingStateAction)Enum.Parse(typeof(LineItemPendingStateAction), (string)row["LienAction"]);
		}

		public LineItemPendingStatus PendingProcess { get; private set; }
		public LineItemPendingStateAction CollectionsAction { get; private set; }
		public LineItemPendingStateAction LienAction { get; private set; }
	}

	public class LineItemPendingStatesSetupCollection : List<ILineItemPendingStatesSetup>, ILineItemPendingStatesSetupCollection
	{
		public Result Load()
		{
			Clear();
			AddRange(BillingStore.Table("PendingStateSetup").Rows.Cast<DataRow>().Select(r => new LineItemPendingStatesSetup(r)));
			return Count == 0 ? Result.NoDataFound("No line item pending states are set up.") : Result.Success;
		}
	}

	public class LineItemPendingStates : ILineItemPendingStates
	{
		/// <summary>The Budget Billing setup's lien action for the lien statuses (Lien, Stop), its collections action otherwise.</summary>
		public Result GetBudgetBillingPendingStateAction(LineItemPendingStatus status, ref LineItemPendingStateAction action)
		{
			var setups = new LineItemPendingStatesSetupCollection();
			setups.Load();
			ILineItemPendingStatesSetup budgetBilling = setups.FirstOrDefault(s => s.PendingProcess == LineItemPendingStatus.BudgetBilling);
			if (budgetBilling != null)
			{
				action = status == LineItemPendingStatus.Lien || status == LineItemPendingStatus.Stop ? budgetBilling.LienAction : budgetBilling.CollectionsAction;
			}
			return Result.Success;
		}
	}

	public class BillCollection : IBillCollection
	{
		// The pending state each pending key of a line item stands for.
		private static readonly Dictionary<string, LineItemPendingStatus> m_PendingStates = new Dictionary<string, LineItemPendingStatus>
		{
			{ "CollectionsKey", LineItemPendingStatus.Collections },
			{ "AddressLienKey", LineItemPendingStatus.LegalHold },
			{ "ParcelLienKey", LineItemPendingStatus.LegalHold },
			{ "PaymentArrangementKey", LineItemPendingStatus.PaymentArrangement },
			{ "BankruptcyKey", LineItemPendingStatus.Bankruptcy },
			{ "DisputeKey", LineItemPendingStatus.Dispute },
			{ "BudgetBillingKey", LineItemPendingStatus.BudgetBilling }
		};

		public decimal TotalCollectionOrLienEntryAmount { get; private set; }

		internal static IEnumerable<DataRow> UnpaidItems(int accountKey)
		{
			return BillingStore.Table("LineItem").Rows.Cast<DataRow>().Where(i => (int)i["AccountKey"] == accountKey && !(bool)i["Paid"]);
		}

		/// <summary>
		/// The account's unpaid line items that may go to collections or lien, with each one's most
		/// restrictive pending action. Disallowed and held items stay out, Warn items too when asked;
		/// the account is skipped when asked to skip Warn accounts and it has one, or when its Budget
		/// Billing setup disallows the process.
		/// </summary>
		public Result GetUnPaidBillsForCollections(ref bool skipAccount, int accountKey, bool skipWarnAccounts, bool skipWarnLineItems, ref DataTable lineItems, ref ArrayList lineItemKeys, string action)
		{
			bool isLien = action.StartsWith("Lien");
			var setups = new LineItemPendingStatesSetupCollection();
			setups.Load();
			TotalCollectionOrLienEntryAmount = NullDefault.DecimalDefault;
			LineItemPendingStateAction budgetBilling = LineItemPendingStateAction.Allow;
			new LineItemPendingStates().GetBudgetBillingPendingStateAction(isLien ? LineItemPendingStatus.Lien : LineItemPendingStatus.PayUpToDate, ref budgetBilling);
			if ((bool)BillingStore.Find("Account", accountKey)["OnBudgetBilling"] && budgetBilling == LineItemPendingStateAction.Disallow)
			{
				skipAccount = true;
				return Result.Success;
			}
			var items = new List<KeyValuePair<DataRow, LineItemPendingStateAction>>();
			foreach (DataRow item in UnpaidItems(accountKey))
			{
				LineItemPendingStateAction itemAction = MostRestrictiveAction(item, isLien, setups);
				if (itemAction == LineItemPendingStateAction.Warn && skipWarnAccounts)
				{
					skipAccount = true;
					return Result.Success;
				}
				if (itemAction == LineItemPendingStateAction.Allow || (itemAction == LineItemPendingStateAction.Warn && !skipWarnLineItems))
				{
					items.Add(new KeyValuePair<DataRow, LineItemPendingStateAction>(item, itemAction));
				}
			}
			foreach (var item in items)
			{
				DataRow row = item.Key;
				lineItems.Rows.Add(row["LineItemKey"], row["BillType"], row["BillNumber"], row["BillDate"], row["LineItemType"], row["LineItemNumber"], row["TranAmt"], item.Value == LineItemPendingStateAction.Warn ? "Warn" : "Allow");
				lineItemKeys.Add(row["LineItemKey"]);
				TotalCollectionOrLienEntryAmount += (decimal)row["TranAmt"];
			}
			return Result.Success;
		}

		/// <summary>An item already in a case of the process is disallowed; else the most restrictive setup action of its pending keys.</summary>
		private static LineItemPendingStateAction MostRestrictiveAction(DataRow item, bool isLien, IEnumerable<ILineItemPendingStatesSetup> setups)
		{
			string[] ownKeys = isLien ? new[] { "AddressLienKey", "ParcelLienKey" } : new[] { "CollectionsKey" };
			if (ownKeys.Any(k => Converter.CastToInt(item[k]) > 1))
			{
				return LineItemPendingStateAction.Disallow;
			}
			LineItemPendingStateAction action = LineItemPendingStateAction.Allow;
			foreach (KeyValuePair<string, LineItemPendingStatus> pending in m_PendingStates.Where(p => Converter.CastToInt(item[p.Key]) > 1))
			{
				ILineItemPendingStatesSetup setup = setups.FirstOrDefault(s => s.PendingProcess == pending.Value);
				LineItemPendingStateAction setupAction = setup == null ? action : isLien ? setup.LienAction : setup.CollectionsAction;
				action = setupAction > action ? setupAction : action;
			}
			return action;
		}
	}

	public class AccountDelinquency : BillingComponent, IAccountDelinquency
	{
		/// <summary>Opens a collections or lien case with its first history entry, stamps the line items with its key, and clears the account's eligibility for the process.</summary>
		public Result InitiateCollectionsForAccount(int accountKey, string schemeCode, ArrayList lineItemKeys, CollectionsProcessType processType, string status, bool isLien)
		{
			DataRow account = BillingStore.Find("Account", accountKey);
			if (account == null)
			{
				return new Result(this, 3, ResultSeverity.Error, "Account " + accountKey + " not found.");
			}
			int caseKey = BillingStore.NextKey("Collections");
			DateTime now = DateTime.Now;
			BillingStore.Add("Collections", "CollectionsKey", caseKey, "AccountKey", accountKey, "SchemeCode", schemeCode, "IsLien", isLien,
				"CollectionsStatus", status, "CollectionsDate", now, "InitiatedBy", User == null ? string.Empty : User.UserName);
			BillingStore.Add("DelinquencyHistory", "DelinquencyHistoryKey", BillingStore.NextKey("DelinquencyHistory"), "CollectionsKey", caseKey, "Status", status, "AddedDateTime", now);
			foreach (object lineItemKey in lineItemKeys)
			{
				BillingStore.Find("LineItem", lineItemKey)[isLien ? "AddressLienKey" : "CollectionsKey"] = caseKey;
			}
			account[isLien ? "IsLienEligible" : "IsCollectionsEligible"] = false;
			return Result.Success;
		}
	}

	public class DelinquencyGroup : IDelinquencyGroup
	{
		public int GroupKey { get; set; }
		public decimal MinimumEntryAmount { get; set; }
	}

	public class DelinquencySetup : IDelinquencySetup
	{
		public IList<IDelinquencyGroup> DelinquencyGroups { get; private set; }

		/// <summary>Loads the first setup that meets the criteria, with its groups.</summary>
		public Result Load(DBOperativeCollection where)
		{
			DataRow setup = BillingStore.Select("DelinquencySetup", where, null).FirstOrDefault();
			if (setup == null)
			{
				return Result.NoDataFound("No delinquency setup found.");
			}
			DelinquencyGroups = BillingStore.Table("DelinquencyGroup").Rows.Cast<DataRow>()
				.Where(g => (int)g["DelinquencySetupKey"] == (int)setup["DelinquencySetupKey"])
				.Select(g => (IDelinquencyGroup)new DelinquencyGroup { GroupKey = (int)g["GroupKey"], MinimumEntryAmount = (decimal)g["MinimumEntryAmount"] })
				.ToList();
			return Result.Success;
		}
	}

	public class DelinquencyScheme : IDelinquencyScheme
	{
		public DelinquencyScheme()
		{
			Group = new DelinquencyGroup();
			DelinquencyMilestones = new ArrayList();
		}

		public IDelinquencyGroup Group { get; private set; }
		public string Code { get; set; }
		public ICollection DelinquencyMilestones { get; private set; }

		/// <summary>Loads the scheme of the group with the code, and its milestones.</summary>
		public Result LoadByID()
		{
			DataRow scheme = BillingStore.Table("DelinquencyScheme").Rows.Cast<DataRow>()
				.FirstOrDefault(s => (int)s["GroupKey"] == Group.GroupKey && (string)s["Code"] == Code);
			if (scheme == null)
			{
				return Result.NoDataFound("No scheme " + Code + " found.");
			}
			DelinquencyMilestones = BillingStore.Table("DelinquencyMilestone").Rows.Cast<DataRow>().Where(m => (int)m["SchemeKey"] == (int)scheme["SchemeKey"]).ToList();
			return Result.Success;
		}
	}

	/// <summary>A collections or lien case.</summary>
	public class Collections : BillingComponent, ICollections
	{
		public int CollectionsKey { get; set; }
		public IEmployeeBase ResolvedBy { get { return new RowField(Row, "ResolvedBy"); } }
		public IComponentCode Resolution { get { return new RowField(Row, "Resolution"); } }
		public DateTime ResolvedDateTime { get { return DateOf("ResolveDate"); } }

		public Result LoadByKey() { return LoadRow("Collections", CollectionsKey); }

		public Result LoadByKey(object key)
		{
			CollectionsKey = Converter.CastToInt(key);
			return LoadByKey();
		}

		public Result Update() { return UpdateRow(); }

		/// <summary>Updates the case and adds the history entry to it.</summary>
		public Result UpdateCollections(IDelinquencyHistory history)
		{
			Result result = Update();
			DataRow entry = BillingStore.Table("DelinquencyHistory").Rows.Add(((DelinquencyHistory)history).Row.ItemArray);
			entry["DelinquencyHistoryKey"] = BillingStore.NextKey("DelinquencyHistory");
			entry["CollectionsKey"] = CollectionsKey;
			entry["AddedDateTime"] = DateTime.Now;
			return result;
		}
	}

	public class DelinquencyHistory : BillingComponent, IDelinquencyHistory
	{
		/// <summary>A new entry starts as an empty row.</summary>
		public DelinquencyHistory()
		{
			Row = BillingStore.Table("DelinquencyHistory").NewRow();
		}

		public IEmployeeBase ResolvedBy { get { return new RowField(Row, "ResolvedBy"); } }

		public DateTime ResolvedDate
		{
			get { return DateOf("ResolvedDate"); }
			set { Row["ResolvedDate"] = value == NullDefault.DateTimeDefault ? (object)DBNull.Value : value; }
		}

		public void CopyFrom(IDelinquencyHistory history)
		{
			Row = Copy(((DelinquencyHistory)history).Row);
		}

		internal static DelinquencyHistory Of(DataRow row)
		{
			return new DelinquencyHistory { Row = Copy(row) };
		}
	}

	public class DelinquencyHistoryCollection : List<IDelinquencyHistory>, IDelinquencyHistoryCollection
	{
		public Result Load(DBOperativeCollection select, DBOperativeCollection where, DBOperativeCollection orderBy)
		{
			Clear();
			AddRange(BillingStore.Select("DelinquencyHistory", where, orderBy).Select(DelinquencyHistory.Of));
			return Count == 0 ? Result.NoDataFound("No delinquency history found.") : Result.Success;
		}
	}
}
