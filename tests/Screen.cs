/*
 * Gives the billing screen tests a shared base. The constructor replaces the global billing store
 * with a new one, writes global limits, the billing config and the default page size, and then
 * opens a session for one user. Static helpers add rows to that store before a test opens a
 * screen. Instance helpers read back the session's current grid, selection, message box and
 * controls. The constructor writes static state, so the assembly attribute turns off parallel test
 * runs; otherwise one test could swap the store under another.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Welririx.Billing;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.ConfigurationNew.Derived.Billing;
using Welririx.Core.Data.Paging;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Welririx.Billing.Tests
{
	/// <summary>A fresh store that each test fills, and a user's session over it, set up as the host sets it up.</summary>
	public abstract class Screen
	{
		protected readonly WebSession Session;

		/// <summary>
		/// xUnit builds a new instance for each test, so every test starts with an empty store and
		/// these same limits.
		/// </summary>
		protected Screen()
		{
			BillingStore.Data = BillingStore.Create();
			ServerApplication.SysConfig.MaxBatchUpdateLimit = 100;
			var billing = new BillingConfig();
			billing.Config.MaximumRecords.EligibleAccounts = 500;
			ServerApplication.ConfigContext.Configs["Billing"] = billing;
			FreeFormPager.DefaultPageSize = 50;
			Session = new WebSession(new AccessUser("tester"));
		}

		protected static void Account(int key, bool collections = true, bool lien = true, bool budgetBilling = false)
		{
			// The account number is "N" followed by the key, so key 3 shows as "N3". Both
			// eligibility flags default to true.
			BillingStore.Add("Account", "AccountKey", key, "AccountNumber", "N" + key, "IsCollectionsEligible", collections, "IsLienEligible", lien, "OnBudgetBilling", budgetBilling);
		}

		/// <summary>An unpaid line item, with pending keys given as column and key pairs.</summary>
		protected static DataRow LineItem(int key, int account, decimal amount, params object[] pendingKeys)
		{
			// The key is stored as a long and the account as an int. Any pending keys are appended
			// as further column and value pairs, such as "AddressLienKey", 9.
			return BillingStore.Add("LineItem", new object[] { "LineItemKey", (long)key, "AccountKey", account, "TranAmt", amount, "BillDate", new DateTime(2026, 1, 1) }.Concat(pendingKeys).ToArray());
		}

		protected static void Setup(string process, string collectionsAction, string lienAction)
		{
			BillingStore.Add("PendingStateSetup", "PendingProcess", process, "CollectionsAction", collectionsAction, "LienAction", lienAction);
		}

		/// <summary>The collections setup: group 10 with a minimum entry amount, and its schemes (the first ones with a milestone).</summary>
		protected static void Schemes(decimal minimum, int withMilestones, params string[] codes)
		{
			// The setup key 2 and group key 10 are fixed. Scheme keys are 100 plus the index, so
			// codes "A", "B" with withMilestones 1 give schemes 100 and 101, and only scheme 100
			// gets milestone 200.
			BillingStore.Add("DelinquencySetup", "DelinquencySetupKey", 2, "IsCollectionsRecord", "Y");
			BillingStore.Add("DelinquencyGroup", "GroupKey", 10, "DelinquencySetupKey", 2, "MinimumEntryAmount", minimum);
			for (int i = 0; i < codes.Length; i++)
			{
				BillingStore.Add("DelinquencyScheme", "Code", codes[i], "Comments", codes[i] + " scheme", "SchemeKey", 100 + i, "GroupKey", 10);
				if (i < withMilestones)
				{
					BillingStore.Add("DelinquencyMilestone", "MilestoneKey", 200 + i, "SchemeKey", 100 + i);
				}
			}
		}

		protected static DataRow Stored(string table, object key)
		{
			return BillingStore.Find(table, key);
		}

		protected static void Ok(Result result)
		{
			Assert.True(result.IsSuccess, result.ToString());
		}

		protected Grid Grid { get { return Session.CurrentGrid; } }

		/// <summary>The open grid's column as text, row by row.</summary>
		protected string[] Column(string name)
		{
			// Each cell is turned into text, so tests can compare columns as string arrays
			// whatever the column type.
			return Grid.State.Table.Rows.Cast<DataRow>().Select(r => Converter.CastToString(r[name])).ToArray();
		}

		protected string[] Selected(string name)
		{
			return Grid.State.SelectedRows.Select(r => Converter.CastToString(r.Cells[name].Value)).ToArray();
		}

		/// <summary>
		/// This is null when no message box is open.
		/// </summary>
		protected string Message { get { return Session.MessageBox == null ? null : Session.MessageBox.Text; } }

		protected EditBox Box(string id)
		{
			// The cast throws if the control with this id is not an EditBox. The lookup fails if
			// no window is open.
			return (EditBox)Session.TopWindow.Applet.FindControl(id);
		}

		protected static string Text(string resourceOwner, string key)
		{
			// Loads Resources/<owner>.xml beside the test binaries and returns the first String
			// element whose Key matches. First throws when the key is absent, so a missing
			// resource fails the test instead of comparing against null.
			return System.Xml.Linq.XDocument.Load(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", resourceOwner + ".xml"))
				.Root.Elements("String").First(e => (string)e.Attribute("Key") == key).Value;
		}
	}
}
