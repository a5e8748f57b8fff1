using System.Data;
using System.Linq;
using Welririx.UI.Web.Controls;
using Xunit;

namespace Welririx.Billing.Tests
{
	public class CollectLienSpecificTests : Screen
	{
		public CollectLienSpecificTests()
		{
			Setup("Dispute", "DoNotAllow", "Disallow");
			Schemes(50m, 2, "STD", "Liens");
			Account(2);
			LineItem(11, 2, 30m);
			LineItem(12, 2, 21m);
			LineItem(13, 2, 20m);
			LineItem(14, 2, 99m, "CollectionsKey", 7);
		}

		private void Open(string applet, string command)
		{
			Ok(Session.OpenToDo(applet));
			Ok(Session.Select(1));
			Ok(Session.Command(command));
			if (command == "Collect Specific")
			{
				Ok(Session.Set("ebScheme", "STD"));
			}
			Ok(Session.Set("ebStatus", "OPEN"));
		}

		private static int[] ItemsInCase(string keyColumn)
		{
			int[] cases = BillingStore.Table("Collections").Rows.Cast<DataRow>().Select(c => (int)c["CollectionsKey"]).ToArray();
			return BillingStore.Table("LineItem").Rows.Cast<DataRow>().Where(i => cases.Contains((int)i[keyColumn])).Select(i => (int)(long)i["LineItemKey"]).ToArray();
		}

		private bool Disabled(string button)
		{
			return !((Button)Session.TopWindow.Applet.FindControl(button)).Enabled;
		}

		[Fact]
		public void CollectsTheSelectedLineItemsOfTheAccountAndClosesAfterTheLast()
		{
			Open("Welririx.Billing.CollectionsToDoListApplet", "Collect Specific");

			Assert.Equal(new[] { "11", "12", "13" }, Column("gcLineItemKey"));
			Assert.Equal("Collections Amount", Grid.Columns["gcDelinquentBalance"].DisplayName);
			Assert.True(Disabled("btnPrev") && Disabled("btnNext"));
			Ok(Session.Click("OnClickShowPreviousAccount"));
			Ok(Session.Click("OnClickShowNextAccount"));
			Assert.Equal("N2", Box("ebAccountNo").Text);
			Ok(Session.Select(1, 2));
			Ok(Session.Click("OnClickCollectLienAccounts"));

			Assert.Equal(new[] { 11, 12 }, ItemsInCase("CollectionsKey"));
			Assert.Equal(Text("CollectSubsetApplet", "LeftNoCollect"), Message);
			Assert.Null(Session.TopWindow);
			Assert.Empty(Column("COLLECTIONAccountKey"));
		}

		[Fact]
		public void SelectedTotalMustBeAboveTheMinimum()
		{
			Open("Welririx.Billing.CollectionsToDoListApplet", "Collect Specific");
			Ok(Session.Click("OnClickCollectLienAccounts"));
			Assert.Equal(Text("CollectSubsetApplet", "NOLINEITEMSELECTED"), Message);

			Ok(Session.Select(1, 3));
			Ok(Session.Click("OnClickCollectLienAccounts"));

			Assert.Equal(string.Format(Text("CollectSubsetApplet", "LessCollsOrLienEntryAmount"), 50m.ToString("C"), 50m.ToString("C")), Message);
			Assert.Empty(ItemsInCase("CollectionsKey"));
			Assert.NotNull(Session.TopWindow);
		}

		[Fact]
		public void LienSpecificLiensTheSelectedLineItems()
		{
			Open("Welririx.Billing.LienToDoListApplet", "Lien Specific");

			Assert.Equal("Lien Amount", Grid.Columns["gcDelinquentBalance"].DisplayName);
			Ok(Session.Select(3, 4));
			Ok(Session.Click("OnClickCollectLienAccounts"));

			Assert.Equal(new[] { 13, 14 }, ItemsInCase("AddressLienKey"));
			Assert.Equal(Text("CollectSubsetApplet", "LeftNoLien"), Message);
			Assert.False((bool)Stored("Account", 2)["IsLienEligible"]);
		}

		[Fact]
		public void RemoveClearsTheCurrentAccountAndClosesAfterTheLast()
		{
			Open("Welririx.Billing.CollectionsToDoListApplet", "Collect Specific");
			Ok(Session.Click("OnClickRemoveAccountsFromCollectOrLien"));
			Assert.Equal(Text("CollectSubsetApplet", "RemoveCollectSpecific"), Message);
			Ok(Session.Answer("Yes"));

			Assert.Null(Session.TopWindow);
			Assert.Null(Message);
			Assert.False((bool)Stored("Account", 2)["IsCollectionsEligible"]);
		}
	}
}
