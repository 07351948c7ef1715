/*
 * Tests the customer, facility, transcriber and related entity set caches against the cds server.
 * Each entity is saved, read back, looked up by external id, renamed or deleted, and listed under
 * its parent. One test shows the customer listing still answered from the cache after a save
 * through that same cache. Another shows that a transcriber's own saves and deletes reach its
 * listing at once.
 */
using System;
using System.Linq;
using SyteLio.ServerAccess;
using Xunit;
using static SyteLio.ServerAccess.Tests.CdsFixture;

namespace SyteLio.ServerAccess.Tests
{
	/// <summary>
	/// Customers, facilities, transcribers and related entities.
	/// </summary>
	[Collection("cds")]
	public class SetTests
	{
		private CdsFixture cds_;

		public SetTests(CdsFixture cds)
		{
			cds_ = cds;
		}

		[Fact]
		public void customersAreSavedFoundRenamedAndListed()
		{
			CustomerSetCache customers = new CustomerSetCache(cds_.url + "WSCustomerSetImplService", "user", "pwd");
			// Company 1 is shared with other tests, so the listing below is checked with Contains
			// rather than an exact count.
			customers.saveCustomer(id("31~Customer"), new Customer { parentId = id("1~Company"), externalId = "acme" });
			customers.saveCustomer(id("32~Customer"), new Customer { parentId = id("1~Company"), externalId = "globex" });
			Assert.Equal("acme", customers.getCustomer(id("31~Customer")).externalId);
			Assert.Equal("32~Customer", customers.getCustomerForExternalId(id("1~Company"), "globex").objectId.extension);
			// updateExternalId looks the customer up by its old external id and returns its id.
			Assert.Equal("32~Customer", customers.updateExternalId(id("1~Company"), "globex", "initech").extension);
			ContentDescriptor[] listing = customers.listContent(id("1~Company"));
			Assert.Contains(listing, d => d.externalId == "acme");
			Assert.Contains(listing, d => d.externalId == "initech");
		}

		[Fact]
		public void theCustomerListingIsServedFromItsCacheUntilOutdateMinPasses()
		{
			CustomerSetCache customers = new CustomerSetCache(cds_.url + "WSCustomerSetImplService", "user", "pwd");
			customers.saveCustomer(id("41~Customer"), new Customer { parentId = id("40~Company"), externalId = "north" });
			Assert.Single(customers.listContent(id("40~Company")));
			customers.saveCustomer(id("42~Customer"), new Customer { parentId = id("40~Company"), externalId = "south" });
			// Even a second save through the same cache leaves the cached list of company 40 at
			// one entry, unlike the transcriber listing further down.
			Assert.Single(customers.listContent(id("40~Company")));
			// The check handed to outdated is the first to expect both customers.
			outdated(() => Assert.Equal(2, customers.listContent(id("40~Company")).Length));
		}

		[Fact]
		public void facilitiesAreSavedFoundRenamedAndListed()
		{
			FacilitySetServiceCache facilities = new FacilitySetServiceCache(cds_.url + "WSFacilitySetImplService", "user", "pwd");
			facilities.saveFacility(id("51~Facility"), new Facility { parentId = id("50~Customer"), externalId = "east wing" });
			facilities.saveFacility(id("52~Facility"), new Facility { parentId = id("50~Customer"), externalId = "west wing" });
			Assert.Equal("east wing", facilities.getFacility(id("51~Facility")).externalId);
			Assert.Equal("52~Facility", facilities.updateExternalId(id("50~Customer"), "west wing", "annex").extension);
			Assert.Equal("52~Facility", facilities.getFacilityForExternalId(id("50~Customer"), "annex").objectId.extension);
			// Sorting in descending order puts east wing before annex, so the checked order does
			// not depend on the server.
			Assert.Equal(new[] { "east wing", "annex" }, facilities.listContent(id("50~Customer")).Select(d => d.externalId).OrderByDescending(e => e));
		}

		[Fact]
		public void transcribersAreSavedFoundListedAndDeletedAndEachChangeOutdatesTheirListing()
		{
			TranscriberSetCache transcribers = new TranscriberSetCache(cds_.url + "WSTranscriberSetImplService", "user", "pwd");
			transcribers.saveTranscriber(id("61~TranscriberProfile"), new TranscriberProfile { parentId = id("60~Department"), externalId = "anna" });
			transcribers.saveTranscriber(id("62~TranscriberProfile"), new TranscriberProfile { parentId = id("60~Department"), externalId = "ben" });
			Assert.Equal("anna", transcribers.getTranscriber(id("61~TranscriberProfile")).externalId);
			Assert.Equal("ben", transcribers.getTranscriber(id("62~TranscriberProfile")).externalId);
			Assert.Equal("62~TranscriberProfile", transcribers.getTranscriberByExternalId(id("60~Department"), "ben").objectId.extension);
			Assert.Equal(2, transcribers.listContent(id("60~Department")).Length);
			// Saving 62 again under a new name updates both the listing and the single read.
			transcribers.saveTranscriber(id("62~TranscriberProfile"), new TranscriberProfile { parentId = id("60~Department"), externalId = "benjamin" });
			Assert.Contains(transcribers.listContent(id("60~Department")), d => d.externalId == "benjamin");
			Assert.Equal("benjamin", transcribers.getTranscriber(id("62~TranscriberProfile")).externalId);
			transcribers.deleteTranscriber(id("61~TranscriberProfile"));
			// A deleted transcriber reads back as null.
			Assert.Null(transcribers.getTranscriber(id("61~TranscriberProfile")));
			Assert.Equal("benjamin", Assert.Single(transcribers.listContent(id("60~Department"))).externalId);
		}

		[Fact]
		public void relatedEntitiesAreSavedListedBundledAndDeleted()
		{
			RelatedEntitySetCache related = new RelatedEntitySetCache(cds_.url + "WSRelatedEntitySetImplService", "user", "pwd");
			RelatedEntity entity = new RelatedEntity();
			entity.externalId = "project";
			entity.related = new[] { id("70~Customer") };
			related.saveObject(id("71~RelatedEntity"), entity);
			// The same entity object is saved twice with only the external id changed, so both
			// related entities point at customer 70.
			entity.externalId = "contract";
			related.saveObject(id("72~RelatedEntity"), entity);
			Assert.Equal("project", related.getObject(id("71~RelatedEntity")).externalId);
			Assert.Equal(2, related.listContent(id("70~Customer")).Length);
			BundleDescriptor bundle = related.buildBundle(id("71~RelatedEntity"));
			// The bundle lists the entity first, followed by the ids it is related to.
			Assert.Equal(new[] { "71~RelatedEntity", "70~Customer" }, bundle.members.Select(m => m.extension));
			// Building the bundle again for the same entity gives the same bundle id.
			Assert.Equal(bundle.objectId, related.buildBundle(id("71~RelatedEntity")).objectId);
			// Customer 70 has one bundle, the one just built.
			Assert.Equal(bundle.objectId, Assert.Single(related.listBundles(id("70~Customer"))).objectId);
			related.deleteObject(id("72~RelatedEntity"));
			// After 72 is deleted, only project remains under customer 70.
			Assert.Equal("project", Assert.Single(related.listContent(id("70~Customer"))).externalId);
		}
	}
}
