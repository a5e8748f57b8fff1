// Stand-in for the Billing server's business component interfaces, which are not to be had: only
// the members the collections applets call. The classes in Components.cs implement them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;
using Welririx.Resources;

namespace Welririx.Billing
{
	/// <summary>What a pending state does to a line item. Disallow and DoNotAllow are one value, and
	/// Exclude_LineItem and Suspend_LineItem are the line-item names of Allow and Warn.</summary>
	public enum LineItemPendingStateAction
	{
		Allow = 0,
		Exclude_LineItem = Allow,
		Warn = 1,
		Suspend_LineItem = Warn,
		Hold = 2,
		Disallow = 3,
		DoNotAllow = Disallow
	}

	public enum LineItemPendingStatus
	{
		Collections,
		Lien,
		LegalHold,
		PaymentArrangement,
		Bankruptcy,
		Dispute,
		BudgetBilling,
		PayUpToDate,
		Warn,
		Stop
	}

	public enum CollectionsProcessType { CollectFromAll }

	public interface IAccount
	{
		int AccountKey { get; set; }
		bool OnBudgetBilling { get; }
		bool IsCollectionsEligible { get; set; }
		bool IsLienEligible { get; set; }
		Result LoadByKey();
		Result Update();
		Result LoadCycleRoutes(List<int> accountKeys, string routeColumn, string cycleColumn, ref DataSet routes);
	}

	public interface IAccountCollection
	{
		Result LoadCollectionEligibleAccounts(int accountKey, DateTime asOf, ref FreeFormPager accounts);
		Result LoadCollectionEligibleAccounts(IEnumerable<int> accountKeys, DateTime asOf, ref DataTable lineItems);
		Result LoadLienEligibleAccounts(int accountKey, DateTime asOf, out FreeFormPager accounts);
		Result LoadLienEligibleAccounts(IEnumerable<int> accountKeys, DateTime asOf, out DataTable lineItems);
	}

	public interface ILineItemPendingStatesSetup
	{
		LineItemPendingStatus PendingProcess { get; }
		LineItemPendingStateAction CollectionsAction { get; }
		LineItemPendingStateAction LienAction { get; }
	}

	public interface ILineItemPendingStatesSetupCollection : IEnumerable
	{
		Result Load();
	}

	public interface ILineItemPendingStates
	{
		Result GetBudgetBillingPendingStateAction(LineItemPendingStatus status, ref LineItemPendingStateAction action);
	}

	public interface IBillCollection
	{
		decimal TotalCollectionOrLienEntryAmount { get; }
		Result GetUnPaidBillsForCollections(ref bool skipAccount, int accountKey, bool skipWarnAccounts, bool skipWarnLineItems, ref DataTable lineItems, ref ArrayList lineItemKeys, string action);
	}

	public interface IAccountDelinquency
	{
		Result InitiateCollectionsForAccount(int accountKey, string schemeCode, ArrayList lineItemKeys, CollectionsProcessType processType, string status, bool isLien);
	}

	public interface IDelinquencyGroup
	{
		int GroupKey { get; set; }
		decimal MinimumEntryAmount { get; }
	}

	public interface IDelinquencySetup
	{
		IList<IDelinquencyGroup> DelinquencyGroups { get; }
		Result Load(DBOperativeCollection where);
	}

	public interface IDelinquencyScheme
	{
		IDelinquencyGroup Group { get; }
		string Code { get; set; }
		ICollection DelinquencyMilestones { get; }
		Result LoadByID();
	}

	public interface ICollectionsBase
	{
		int CollectionsKey { get; set; }
		DateTime ResolvedDateTime { get; }
	}

	public interface ICollections : ICollectionsBase
	{
		IEmployeeBase ResolvedBy { get; }
		IComponentCode Resolution { get; }
		Result LoadByKey();
		Result Update();
		Result UpdateCollections(IDelinquencyHistory history);
	}

	public interface IDelinquencyHistory
	{
		IEmployeeBase ResolvedBy { get; }
		DateTime ResolvedDate { get; set; }
		void CopyFrom(IDelinquencyHistory history);
	}

	public interface IDelinquencyHistoryCollection
	{
		IDelinquencyHistory this[int index] { get; }
		Result Load(DBOperativeCollection select, DBOperativeCollection where, DBOperativeCollection orderBy);
	}
}
