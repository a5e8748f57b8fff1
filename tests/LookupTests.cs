using Xunit;

namespace Welririx.Billing.Tests
{
	public class LookupTests : Screen
	{
		public LookupTests()
		{
			Schemes(50m, 0, "STD", "STDAGY", "AGENCY", "Liens");
			BillingStore.Add("DelinquencySetup", "DelinquencySetupKey", 3, "IsCollectionsRecord", "N");
			BillingStore.Add("DelinquencyGroup", "GroupKey", 20, "DelinquencySetupKey", 3);
			BillingStore.Add("DelinquencyScheme", "Code", "STMETER", "Comments", "Meter notices", "SchemeKey", 150, "GroupKey", 20);
			BillingStore.Add("CollectionsStatus", "Code", "OPEN");
			BillingStore.Add("CollectionsStatus", "Code", "AGENCY");
			BillingStore.Add("LienFilingStatus", "Code", "FILED");
			Account(2);
		}

		private void OpenWindow(string applet, string command)
		{
			Ok(Session.OpenToDo(applet));
			Ok(Session.Select(1));
			Ok(Session.Command(command));
		}

		[Fact]
		public void SchemeLookupSearchesTheTypedCodeAndPutsThePickInTheSchemeBox()
		{
			OpenWindow("Welririx.Billing.CollectionsToDoListApplet", "Collect");
			Ok(Session.Set("ebScheme", "st"));
			Ok(Session.Click("OnClickCollectionSchemePopup"));

			Assert.Equal("st", Box("SearchEdit_ebScheme").Text);
			Assert.Equal(new[] { "STD", "STDAGY" }, Column("Code"));
			Ok(Session.Pick(2));

			Assert.Equal("STDAGY", Box("ebScheme").Text);
		}

		[Fact]
		public void SchemeLookupListsCollectionsGroupsOnlyAndNeverLiens()
		{
			OpenWindow("Welririx.Billing.CollectionsToDoListApplet", "Collect");
			Ok(Session.Click("OnClickCollectionSchemePopup"));
			Assert.Equal(new[] { "STD", "STDAGY", "AGENCY" }, Column("Code"));

			Ok(Session.Set("SearchEdit_ebComments", "agency"));
			Ok(Session.Click("OnClickSearch"));
			Assert.Equal(new[] { "AGENCY" }, Column("Code"));
		}

		[Fact]
		public void SchemeLookupFindingNothingEmptiesTheGrid()
		{
			OpenWindow("Welririx.Billing.CollectionsToDoListApplet", "Collect");
			Ok(Session.Click("OnClickCollectionSchemePopup"));
			Ok(Session.Set("SearchEdit_ebScheme", "zz"));

			Ok(Session.Click("OnClickSearch"));

			Assert.Empty(Column("Code"));
		}

		[Theory]
		[InlineData("Welririx.Billing.CollectionsToDoListApplet", "Collect", 2, "AGENCY")]
		[InlineData("Welririx.Billing.LienToDoListApplet", "Lien", 1, "FILED")]
		public void StatusLookupOfTheProcessFillsTheStatusBox(string applet, string command, int pick, string status)
		{
			OpenWindow(applet, command);
			Ok(Session.Click("OnClickShowCollectionStatusPopup"));
			Ok(Session.Pick(pick));

			Assert.Equal(status, Box("ebStatus").Text);
		}
	}
}
