using Welririx.Core;
using Welririx.Core.Data.Paging;
using Xunit;

namespace Welririx.Billing.Tests
{
	public class CollectionsToDoListTests : Screen
	{
		private const string m_Applet = "Welririx.Billing.CollectionsToDoListApplet";

		public CollectionsToDoListTests()
		{
			Setup("PaymentArrangement", "Warn", "Warn");
			Setup("Bankruptcy", "DoNotAllow", "Disallow");
			Setup("BudgetBilling", "Warn", "Warn");
		}

		[Fact]
		public void OpensWithEligibleBalancesAndPagesOnAndRefreshes()
		{
			Account(2);
			LineItem(11, 2, 120m);
			LineItem(12, 2, 80m);
			Account(3, collections: false);
			LineItem(13, 3, 50m);
			Account(4);
			LineItem(14, 4, 70m, "CollectionsKey", 9);
			Account(5);
			LineItem(15, 5, 40m);
			FreeFormPager.DefaultPageSize = 2;

			Ok(Session.OpenToDo(m_Applet));
			Assert.Equal(new[] { "2", "4" }, Column("COLLECTIONAccountKey"));
			Assert.Equal(new[] { "200", "" }, Column("COLLECTIONTranAmt"));
			Ok(Session.More());
			Assert.Equal(new[] { "200", "", "40" }, Column("COLLECTIONTranAmt"));

			LineItem(16, 2, 5m);
			Ok(Session.Refresh());
			Assert.Equal(new[] { "205", "" }, Column("COLLECTIONTranAmt"));
		}

		[Fact]
		public void SelectingPastTheLoadedPageFetchesThoseRows()
		{
			for (int key = 2; key <= 5; key++)
			{
				Account(key);
			}
			FreeFormPager.DefaultPageSize = 2;
			Ok(Session.OpenToDo(m_Applet));

			Ok(Session.Select(1, 4));

			Assert.Equal(new[] { "2", "5" }, Selected("COLLECTIONAccountKey"));
		}

		[Fact]
		public void TotalsOnlyLineItemsWhoseMostRestrictiveActionAllowsCollections()
		{
			Account(2);
			LineItem(11, 2, 1m);
			LineItem(12, 2, 10m, "PaymentArrangementKey", 5);
			LineItem(13, 2, 100m, "PaymentArrangementKey", 5, "BankruptcyKey", 6);
			LineItem(14, 2, 1000m, "CollectionsKey", 8);
			LineItem(15, 2, 10000m, "DisputeKey", 7);

			Ok(Session.OpenToDo(m_Applet));

			Assert.Equal(new[] { "10011" }, Column("COLLECTIONTranAmt"));
		}

		[Fact]
		public void BudgetBillingAccountHasNoBalanceWhenItsSetupDisallowsCollections()
		{
			BillingStore.Table("PendingStateSetup").Rows[2]["CollectionsAction"] = "DoNotAllow";
			Account(2, budgetBilling: true);
			LineItem(11, 2, 60m);
			Account(3);
			LineItem(12, 3, 30m, "BudgetBillingKey", 4);

			Ok(Session.OpenToDo(m_Applet));

			Assert.Equal(new[] { "", "" }, Column("COLLECTIONTranAmt"));
		}

		[Fact]
		public void WithoutPendingStateSetupOpenAndRefreshShowTheNotSetUpMessage()
		{
			BillingStore.Table("PendingStateSetup").Clear();
			Account(2);
			LineItem(11, 2, 60m);

			Ok(Session.OpenToDo(m_Applet));

			Assert.Equal(Text("CollectionsToDoListApplet", "LIPSNotSetup"), Message);
			Assert.Equal(new[] { "" }, Column("COLLECTIONTranAmt"));
			Ok(Session.Answer("OK"));
			Ok(Session.Refresh());
			Assert.Equal(Text("CollectionsToDoListApplet", "LIPSNotSetup"), Message);
		}

		[Fact]
		public void BatchesSmallerThanThePageKeepEachAccountsTotal()
		{
			ServerApplication.SysConfig.MaxBatchUpdateLimit = 2;
			for (int key = 2; key <= 6; key++)
			{
				Account(key);
				LineItem(10 + key, key, key);
			}

			Ok(Session.OpenToDo(m_Applet));

			Assert.Equal(new[] { "2", "3", "4", "5", "6" }, Column("COLLECTIONTranAmt"));
		}
	}
}
