using System.Data;
using System.Linq;
using Welririx.Core;
using Xunit;

namespace Welririx.Billing.Tests
{
	public class CollectLienAllTests : Screen
	{
		private const string m_Collections = "Welririx.Billing.CollectionsToDoListApplet";

		public CollectLienAllTests()
		{
			Setup("PaymentArrangement", "Warn", "Warn");
			Setup("BudgetBilling", "Hold", "Allow");
			Schemes(50m, 2, "STD", "Liens", "NOMILE");
			Account(2);
			LineItem(12, 2, 100m);
			Account(3);
			LineItem(13, 3, 30m);
			Account(4);
			LineItem(14, 4, 80m, "PaymentArrangementKey", 5);
			LineItem(15, 4, 60m);
		}

		private Result Collect(string applet, string command, string scheme, string radio, params int[] rows)
		{
			Ok(Session.OpenToDo(applet));
			Ok(Session.Select(rows));
			Ok(Session.Command(command));
			if (scheme != null)
			{
				Ok(Session.Set("ebScheme", scheme));
			}
			Ok(Session.Set("ebStatus", "OPEN"));
			if (radio != null)
			{
				Ok(Session.Check(radio));
			}
			return Session.Click("OnClickCollectLienAccounts");
		}

		private static DataRow[] Cases(int account)
		{
			return BillingStore.Table("Collections").Rows.Cast<DataRow>().Where(c => (int)c["AccountKey"] == account).ToArray();
		}

		private static int[] ItemsIn(DataRow collectionsCase, string keyColumn)
		{
			return BillingStore.Table("LineItem").Rows.Cast<DataRow>().Where(i => Converter.CastToInt(i[keyColumn]) == (int)collectionsCase["CollectionsKey"]).Select(i => (int)(long)i["LineItemKey"]).ToArray();
		}

		[Fact]
		public void CollectsAccountsAboveTheMinimumAndHandsBackTheSkippedOnes()
		{
			Ok(Collect(m_Collections, "Collect", "STD", null, 1, 2));

			Assert.Equal(string.Format(Text("CollectSubsetApplet", "SkippedAcctsWithLessCollsOrLienEntryAmt"), 50m.ToString("C")), Message);
			DataRow opened = Cases(2).Single();
			Assert.Equal(new object[] { "STD", "OPEN", false, "tester" }, new[] { "SchemeCode", "CollectionsStatus", "IsLien", "InitiatedBy" }.Select(c => opened[c]).ToArray());
			Assert.Single(BillingStore.Table("DelinquencyHistory").Rows.Cast<DataRow>(), h => (int)h["CollectionsKey"] == (int)opened["CollectionsKey"]);
			Assert.Equal(new[] { 12 }, ItemsIn(opened, "CollectionsKey"));
			Assert.False((bool)Stored("Account", 2)["IsCollectionsEligible"]);
			Assert.Empty(Cases(3));

			Ok(Session.Answer("OK"));
			Assert.Null(Session.TopWindow);
			Assert.Equal(new[] { "N3", "N4" }, Column("COLLECTIONAccountNumber"));
			Assert.Equal(new[] { "3" }, Selected("COLLECTIONAccountKey"));
		}

		[Fact]
		public void SkipWarnAccountsLeavesOutAnAccountWithAWarnLineItem()
		{
			Ok(Collect(m_Collections, "Collect", "STD", "rcSkipAccount", 1, 3));

			Assert.Equal(string.Format(Text("CollectSubsetApplet", "SkippedWarnAcctsWithLessCollsOrLienEntryAmt"), 50m.ToString("C")), Message);
			Assert.Single(Cases(2));
			Assert.Empty(Cases(4));
		}

		[Fact]
		public void WarnLineItemsGoInUnlessLeftOut()
		{
			Ok(Collect(m_Collections, "Collect", "STD", null, 3));

			Assert.Equal(Text("CollectSubsetApplet", "CollectCompleted").Replace("{0}", ""), Message);
			Assert.Equal(new[] { 14, 15 }, ItemsIn(Cases(4).Single(), "CollectionsKey"));
		}

		[Fact]
		public void BudgetBillingHoldSkipsTheAccount()
		{
			Stored("Account", 2)["OnBudgetBilling"] = true;

			Ok(Collect(m_Collections, "Collect", "STD", null, 1));

			Assert.Equal(Text("CollectSubsetApplet", "SkippedDuetoBBAlone"), Message);
			Assert.Empty(Cases(2));
		}

		[Theory]
		[InlineData("Allow", 1)]
		[InlineData("Warn", 0)]
		public void SkippingWarnSkipsABudgetBillingAccountOnlyWhenItsSetupWarns(string action, int cases)
		{
			Stored("PendingStateSetup", "BudgetBilling")["CollectionsAction"] = action;
			Stored("Account", 2)["OnBudgetBilling"] = true;

			Ok(Collect(m_Collections, "Collect", "STD", "rcSkipWarnLineItem", 1, 2));

			Assert.Equal(cases, Cases(2).Length);
		}

		[Fact]
		public void SchemeMustExistAndHaveMilestones()
		{
			Ok(Collect(m_Collections, "Collect", "NOMILE", null, 1));
			Assert.Equal(Text("CollectSubsetApplet", "INVALIDSCHEME"), Message);

			Ok(Session.Set("ebScheme", "XYZ"));
			Assert.True(Session.Click("OnClickCollectLienAccounts").HasFailed);
			Assert.Empty(Cases(2));
		}

		[Fact]
		public void LienWindowLocksTheSchemeToLiensAndOpensLienCases()
		{
			Ok(Collect("Welririx.Billing.LienToDoListApplet", "Lien", null, null, 1));

			Assert.True(Session.Set("ebScheme", "STD").HasFailed);
			Assert.Equal("Liens", Box("ebScheme").Text);
			Assert.Equal(Text("CollectSubsetApplet", "LienCompleted").Replace("{0}", ""), Message);
			DataRow opened = Cases(2).Single();
			Assert.Equal(new object[] { "Liens", true }, new[] { "SchemeCode", "IsLien" }.Select(c => opened[c]).ToArray());
			Assert.Equal(new[] { 12 }, ItemsIn(opened, "AddressLienKey"));
			Assert.False((bool)Stored("Account", 2)["IsLienEligible"]);
			Assert.True((bool)Stored("Account", 2)["IsCollectionsEligible"]);
		}

		[Fact]
		public void RemoveClearsEveryAccountOfTheSubset()
		{
			Ok(Session.OpenToDo(m_Collections));
			Ok(Session.Select(1, 2));
			Ok(Session.Command("Collect"));
			Ok(Session.Click("OnClickRemoveAccountsFromCollectOrLien"));
			Assert.Equal(Text("CollectSubsetApplet", "RemoveCollect"), Message);
			Ok(Session.Answer("Yes"));

			Assert.Null(Session.TopWindow);
			Assert.Equal(new[] { "N4" }, Column("COLLECTIONAccountNumber"));
		}
	}
}
