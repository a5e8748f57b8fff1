/*
 * Drives the collections and lien to-do screens through a session: open the list, select rows, run
 * a command, answer the confirmation, then check the store and the grid. Every test starts with
 * three accounts, keys 2 to 4, each holding one line item of 100 keyed 12 to 14. A budget-billing
 * pending setup warns for both collections and liens. Theories run the same steps on both screens,
 * with the flag column, command name and resource file passed in.
 */
using System.Linq;
using Welririx.Core;
using Welririx.UI.Web.Controls;
using Xunit;

namespace Welririx.Billing.Tests
{
	public class ToDoCommandsTests : Screen
	{
		private const string m_Collections = "Welririx.Billing.CollectionsToDoListApplet";
		private const string m_Lien = "Welririx.Billing.LienToDoListApplet";

		public ToDoCommandsTests()
		{
			// With both actions at Warn, budget-billing accounts lead to a question. The disallow
			// test overwrites these columns.
			Setup("BudgetBilling", "Warn", "Warn");
			for (int key = 2; key <= 4; key++)
			{
				Account(key);
				LineItem(10 + key, key, 100m);
			}
		}

		[Theory]
		[InlineData(m_Collections, "IsCollectionsEligible")]
		[InlineData(m_Lien, "IsLienEligible")]
		public void RemoveYesClearsTheSelectedAccountsEligibility(string applet, string flag)
		{
			Ok(Session.OpenToDo(applet));
			// Rows count from 1 here: row 1 is account 2 and row 3 is account 4. That is why
			// accounts 2 and 4 lose the flag while account 3 keeps it.
			Ok(Session.Select(1, 3));
			Ok(Session.Command("Remove"));
			Ok(Session.Answer("Yes"));

			Assert.Equal(new object[] { false, true, false }, new[] { 2, 3, 4 }.Select(k => Stored("Account", k)[flag]).ToArray());
			// Reopening reloads the list, and only account 3, shown as "N3", is still eligible.
			Ok(Session.OpenToDo(applet));
			Assert.Equal(new[] { "N3" }, Column(applet == m_Lien ? "LIENAccountNumber" : "COLLECTIONAccountNumber"));
		}

		[Fact]
		public void RemoveNeedsASelectionAndChangesNothingOnNo()
		{
			Ok(Session.OpenToDo(m_Collections));
			// With nothing selected, Remove shows the AccountNotSelected text.
			Ok(Session.Command("Remove"));
			Assert.Equal(Text("CollectionsToDoListApplet", "AccountNotSelected"), Message);

			Ok(Session.Select(1));
			Ok(Session.Command("Remove"));
			Ok(Session.Answer("No"));
			// Answering No leaves all three rows and the flag on account 2.
			Assert.Equal(3, Grid.State.Table.Rows.Count);
			Assert.True((bool)Stored("Account", 2)["IsCollectionsEligible"]);
		}

		[Theory]
		[InlineData(m_Collections, "IsCollectionsEligible")]
		[InlineData(m_Lien, "IsLienEligible")]
		public void RemoveNamesAnAccountThatCannotBeLoadedAndRemovesTheOthers(string applet, string flag)
		{
			Ok(Session.OpenToDo(applet));
			Ok(Session.Select(2, 3));
			// Rows 2 and 3 are accounts 3 and 4. Deleting account 3 after selecting it makes it
			// unloadable. The command and answer results are not asserted; the test checks the
			// message naming key 3 and that account 4 was still cleared.
			Stored("Account", 3).Delete();
			Session.Command("Remove");
			Session.Answer("Yes");

			Assert.Equal("Cannot load accounts having following AccountsKeys 3.", Message);
			Assert.False((bool)Stored("Account", 4)[flag]);
		}

		[Fact]
		public void CollectOpensTheSubsetWindowAndClosingRefreshesTheList()
		{
			Ok(Session.OpenToDo(m_Collections));
			Ok(Session.Select(1, 2));
			Ok(Session.Command("Collect"));

			Assert.Equal("Collect Accounts", ((GroupArea)Session.TopWindow.Applet.FindControl("gaHeader")).Title);
			Assert.Equal("Collection Scheme", Box("ebScheme").LabelText);
			// This line item is added while the subset window is open. The first row then reads
			// 101 (100 plus 1), which shows the list was reloaded on close.
			LineItem(20, 2, 1m);
			Ok(Session.Click("OnCloseWindow"));

			Assert.Null(Session.TopWindow);
			Assert.Equal(new[] { "101", "100", "100" }, Column("COLLECTIONTranAmt"));
		}

		[Fact]
		public void LienSpecificOpensOnTheAccountWithTheSchemeLockedToLiens()
		{
			// Account 3 gets two more items. Item 30 carries a lien key and does not appear, so
			// the grid lists only 13 and 31.
			LineItem(30, 3, 25m, "AddressLienKey", 9);
			LineItem(31, 3, 35m);
			Ok(Session.OpenToDo(m_Lien));
			Ok(Session.Select(2));
			Ok(Session.Command("Lien Specific"));

			Assert.Equal("Lien Specific Line Items", ((GroupArea)Session.TopWindow.Applet.FindControl("gaHeader")).Title);
			Assert.Equal("Liens", Box("ebScheme").Text);
			Assert.False(Box("ebScheme").Enabled);
			Assert.Equal("N3", Box("ebAccountNo").Text);
			Assert.Equal(new[] { "13", "31" }, Column("gcLineItemKey"));
		}

		[Theory]
		[InlineData(m_Collections, "Collect Specific", "CollectionsToDoListApplet")]
		[InlineData(m_Lien, "Lien Specific", "LienToDoListApplet")]
		public void SpecificTakesASingleAccount(string applet, string command, string strings)
		{
			Ok(Session.OpenToDo(applet));
			// Selecting two rows gives the SelectIndividualAccount text and opens no window.
			Ok(Session.Select(1, 2));
			Ok(Session.Command(command));

			Assert.Equal(Text(strings, "SelectIndividualAccount"), Message);
			Assert.Null(Session.TopWindow);
		}

		[Theory]
		[InlineData(m_Collections, "Collect Specific", "CollectionsToDoListApplet", "BBToCollectionDisallow", "DoNotAllow")]
		[InlineData(m_Lien, "Lien Specific", "LienToDoListApplet", "BBToLienDisallow", "Disallow")]
		public void BudgetBillingDisallowStopsSpecific(string applet, string command, string strings, string key, string action)
		{
			// There is one setup row, so both action columns get the value. Collections uses
			// "DoNotAllow" and liens use "Disallow".
			BillingStore.Table("PendingStateSetup").Rows[0]["CollectionsAction"] = action;
			BillingStore.Table("PendingStateSetup").Rows[0]["LienAction"] = action;
			Stored("Account", 3)["OnBudgetBilling"] = true;
			Ok(Session.OpenToDo(applet));
			Ok(Session.Select(2));

			Result result = Session.Command(command);

			Assert.Equal(Text(strings, key), result.Description);
			Assert.Null(Session.TopWindow);
		}

		[Theory]
		[InlineData(m_Collections, "Collect Specific")]
		[InlineData(m_Lien, "Lien Specific")]
		public void BudgetBillingWarnAsksAndYesOpensSpecificOnTheAccount(string applet, string command)
		{
			Stored("Account", 3)["OnBudgetBilling"] = true;
			Ok(Session.OpenToDo(applet));
			Ok(Session.Select(2));
			Ok(Session.Command(command));
			// No opens nothing. Running the command again and answering Yes opens on account 3
			// with its single item, 13.
			Ok(Session.Answer("No"));
			Assert.Null(Session.TopWindow);

			Ok(Session.Command(command));
			Ok(Session.Answer("Yes"));

			Assert.Equal("N3", Box("ebAccountNo").Text);
			Assert.Equal(new[] { "13" }, Column("gcLineItemKey"));
		}
	}
}
