using System;
using System.Data;
using System.Linq;
using Xunit;

namespace Welririx.Billing.Tests
{
	public class CollectionsInfoViewerTests : Screen
	{
		private static readonly DateTime m_Resolved = new DateTime(2026, 10, 1);

		public CollectionsInfoViewerTests()
		{
			Case(2, "", "", null);
			Case(3, "PAID", "", null);
			Case(4, "PAID", "JSMITH", m_Resolved);
			BillingStore.Add("CollectionsStatus", "Code", "OPEN");
			BillingStore.Add("CollectionsStatus", "Code", "AGENCY");
		}

		private static void Case(int key, string resolution, string resolvedBy, DateTime? resolved)
		{
			BillingStore.Add("Collections", "CollectionsKey", key, "CollectionsStatus", "OPEN", "Resolution", resolution, "ResolvedBy", resolvedBy, "ResolveDate", resolved);
			BillingStore.Add("DelinquencyHistory", "DelinquencyHistoryKey", key * 10, "CollectionsKey", key, "AddedDateTime", new DateTime(2026, 1, 1));
		}

		private static DataRow[] History(int key)
		{
			return BillingStore.Table("DelinquencyHistory").Rows.Cast<DataRow>().Where(h => (int)h["CollectionsKey"] == key).ToArray();
		}

		private bool[] Editing()
		{
			return new[] { "ebResolution", "ebResolvedBy", "ebResolveDate" }.SelectMany(b => new[] { Box(b).DisabledCanEdit, Box(b).Required }).ToArray();
		}

		[Fact]
		public void ResolutionBoxesAreEditableAndRequiredWhenAnyResolutionIsSet()
		{
			Ok(Session.OpenInfoViewer("Welririx.Billing.CollectionsInfoViewerApplet", 2));
			Assert.Equal("OPEN", Box("ebCollectionsStatus").Text);
			Assert.All(Editing(), Assert.False);

			Ok(Session.Next(3));
			Assert.Equal("PAID", Box("ebResolution").Text);
			Assert.All(Editing(), Assert.True);

			Ok(Session.Previous(2));
			Assert.All(Editing(), Assert.False);
		}

		[Theory]
		[InlineData("ebResolvedBy", "CLARA", "ResolvedBy", 3)]
		[InlineData("ebComments", "Called twice", "Comments", 2)]
		public void SaveStoresWhatWasTypedAndAddsAHistoryEntryOnlyWhenTheResolverChanged(string box, string typed, string column, int entries)
		{
			BillingStore.Add("DelinquencyHistory", "DelinquencyHistoryKey", 41, "CollectionsKey", 4, "ResolvedBy", "JSMITH", "ResolvedDate", m_Resolved, "AddedDateTime", new DateTime(2026, 2, 1));
			Ok(Session.OpenInfoViewer("Welririx.Billing.CollectionsInfoViewerApplet", 4));
			Ok(Session.Set(box, typed));

			Ok(Session.Click("OnClickSaveCollections"));

			Assert.Equal(typed, Stored("Collections", 4)[column]);
			Assert.Equal(entries, History(4).Length);
			DataRow newest = History(4).OrderBy(h => (DateTime)h["AddedDateTime"]).Last();
			Assert.Equal(new[] { Stored("Collections", 4)["ResolvedBy"], m_Resolved }, new[] { newest["ResolvedBy"], newest["ResolvedDate"] });
		}

		[Fact]
		public void SaveWritesTheFirstHistoryEntryOfACaseWithoutHistory()
		{
			BillingStore.Add("Collections", "CollectionsKey", 5, "Resolution", "PAID", "ResolvedBy", "JSMITH", "ResolveDate", m_Resolved);
			Ok(Session.OpenInfoViewer("Welririx.Billing.CollectionsInfoViewerApplet", 5));

			Ok(Session.Click("OnClickSaveCollections"));

			DataRow entry = History(5).Single();
			Assert.Equal(new object[] { "JSMITH", m_Resolved }, new[] { entry["ResolvedBy"], entry["ResolvedDate"] });
		}

		[Fact]
		public void StatusLookupFillsTheStatusBox()
		{
			Ok(Session.OpenInfoViewer("Welririx.Billing.CollectionsInfoViewerApplet", 2));
			Ok(Session.Click("OnClickShowCollectionStatusPopup"));
			Ok(Session.Pick(2));

			Assert.Equal("AGENCY", Box("ebCollectionsStatus").Text);
		}
	}
}
