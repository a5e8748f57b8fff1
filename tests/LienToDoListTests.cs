using Xunit;

namespace Welririx.Billing.Tests
{
	public class LienToDoListTests : Screen
	{
		private const string m_Applet = "Welririx.Billing.LienToDoListApplet";

		public LienToDoListTests()
		{
			Setup("Collections", "DoNotAllow", "Allow");
			Setup("PaymentArrangement", "Warn", "Warn");
			Setup("Dispute", "DoNotAllow", "Disallow");
			Setup("BudgetBilling", "Warn", "Disallow");
		}

		[Fact]
		public void OpensWithLienEligibleAccountsAndTheirLienBalances()
		{
			Account(2);
			LineItem(11, 2, 100m);
			LineItem(12, 2, 20m, "CollectionsKey", 5);
			Account(3, lien: false);
			LineItem(13, 3, 50m);
			Account(4);
			LineItem(14, 4, 70m, "AddressLienKey", 6);

			Ok(Session.OpenToDo(m_Applet));

			Assert.Equal(new[] { "2", "4" }, Column("LIENAccountKey"));
			Assert.Equal(new[] { "120", "" }, Column("LIENTranAmt"));
		}

		[Fact]
		public void LienOnTheItemDisallowsAtOnceAndDisallowBeatsWarn()
		{
			Account(2);
			LineItem(11, 2, 1m, "PaymentArrangementKey", 5);
			LineItem(12, 2, 10m, "ParcelLienKey", 6);
			LineItem(13, 2, 100m, "PaymentArrangementKey", 5, "DisputeKey", 7);
			LineItem(14, 2, 1000m, "CollectionsKey", 8, "PaymentArrangementKey", 5);

			Ok(Session.OpenToDo(m_Applet));

			Assert.Equal(new[] { "1001" }, Column("LIENTranAmt"));
		}

		[Fact]
		public void BudgetBillingAccountHasNoBalanceWhenItsLienActionDisallows()
		{
			Account(2, budgetBilling: true);
			LineItem(11, 2, 60m);

			Ok(Session.OpenToDo(m_Applet));

			Assert.Equal(new[] { "" }, Column("LIENTranAmt"));
		}
	}
}
