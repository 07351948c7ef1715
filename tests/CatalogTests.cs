/*
 * Exercises the two catalog caches against the cds server, building a small customer tree per test
 * through the set caches and then checking what each catalog lists at and below a node. Each test
 * uses its own numeric block of ids (80, 90, 100, 110), so entries saved by other tests do not
 * disturb its exact assertions. Several steps write through a separate cache after a first read,
 * to show that a catalog answers later calls from what it already holds. Caches pointed at
 * NoSuchService show how each call behaves when the server call fails.
 */
using System;
using System.Linq;
using SyteLio.ServerAccess;
using Xunit;
using static SyteLio.ServerAccess.Tests.CdsFixture;

namespace SyteLio.ServerAccess.Tests
{
	/// <summary>
	/// Classes in the same xUnit collection do not run in parallel with each other, so these tests'
	/// saves and reads against the one server do not interleave with those of the other test
	/// classes.
	/// </summary>
	[Collection("cds")]
	public class CatalogTests
	{
		private CdsFixture cds_;

		public CatalogTests(CdsFixture cds)
		{
			cds_ = cds;
		}

		/// <summary>
		/// Saves, for n = 80: customer 81 under the company, facility 82 in it, department 83 in
		/// that, transcriber 84 in the department and transcriber 85 in the customer.
		/// </summary>
		private void tree(int n)
		{
			// Every save goes through a fresh cache built from the fixture url plus the service
			// name, so building the tree never fills the caches that the tests later query.
			new CustomerSetCache(cds_.url + "WSCustomerSetImplService", "user", "pwd").saveCustomer(id(n + 1 + "~Customer"), new Customer { parentId = id("1~Company"), externalId = "customer " + n });
			new FacilitySetServiceCache(cds_.url + "WSFacilitySetImplService", "user", "pwd").saveFacility(id(n + 2 + "~Facility"), new Facility { parentId = id(n + 1 + "~Customer"), externalId = "facility " + n });
			new DepartmentSetServiceCache(cds_.url + "WSDepartmentSetImplService", "user", "pwd").saveDepartment(id(n + 3 + "~Department"), new Department { parentId = id(n + 2 + "~Facility") });
			// The two transcribers give the customer one service directly at it (n + 5) and one
			// three levels down under the department (n + 4); that difference is what separates
			// the at listings from the below listings.
			transcribers().saveTranscriber(id(n + 4 + "~TranscriberProfile"), new TranscriberProfile { parentId = id(n + 3 + "~Department"), externalId = "t" + n });
			transcribers().saveTranscriber(id(n + 5 + "~TranscriberProfile"), new TranscriberProfile { parentId = id(n + 1 + "~Customer"), externalId = "u" + n });
		}

		private TranscriberSetCache transcribers()
		{
			return new TranscriberSetCache(cds_.url + "WSTranscriberSetImplService", "user", "pwd");
		}

		/// <summary>
		/// Sorting the extensions makes each comparison independent of the order in which the
		/// server or the cache returns ids.
		/// </summary>
		private static String[] extensions(ObjectId[] ids)
		{
			return ids.Select(i => i.extension).OrderBy(e => e).ToArray();
		}

		[Fact]
		public void theCatalogListsPartitionsAndServicesAtAndBelow()
		{
			tree(80);
			CatalogServiceCache catalog = new CatalogServiceCache(cds_.url + "WSCatalogImplService", "user", "pwd");
			// Only a subset check is possible, because company 1 also holds customers saved by
			// other tests on the same server.
			String[] below = catalog.getDataPartitionContentBelow(id("1~Company")).Select(d => d.objectId.extension).ToArray();
			Assert.Subset(below.ToHashSet(), new[] { "81~Customer", "82~Facility", "83~Department" }.ToHashSet());
			// Only 85 hangs directly on customer 81; 84 sits under department 83.
			Assert.Equal(new[] { "85~TranscriberProfile" }, extensions(catalog.listServicesAt(null, id("81~Customer"))));
			// With "84" as the name, only transcriber 84 remains of the two below customer 81.
			Assert.Equal(new[] { "84~TranscriberProfile" }, extensions(catalog.listAllServicesBelow("84", id("81~Customer"))));
			// Only the facility is a direct child partition; the department lies one level deeper.
			Assert.Equal(new[] { "82~Facility" }, extensions(catalog.listDataPartitionsAt(id("81~Customer"))));
			Assert.Equal(2, catalog.listServicesBelow(null, id("81~Customer")).Length);
			// cached by an equal id and name
			transcribers().saveTranscriber(id("86~TranscriberProfile"), new TranscriberProfile { parentId = id("81~Customer"), externalId = "v80" });
			// Transcriber 86, saved since the first call, does not appear, so the count stays at
			// 2: the second call is answered from what the first call cached.
			Assert.Equal(2, catalog.listServicesBelow(null, id("81~Customer")).Length);
		}

		[Fact]
		public void theServiceCatalogListsPartitionsServicesAndTheCompany()
		{
			tree(90);
			ServiceCatalogServiceCache catalog = new ServiceCatalogServiceCache(cds_.url + "WSServiceCatalogImplService", "user", "pwd");
			// Customer 91 directly holds only facility 92.
			Assert.Equal("92~Facility", Assert.Single(catalog.getDataPartitionContentAt(id("91~Customer"))).objectId.extension);
			// Under 91 the tree has facility 92 and department 93 as partitions, and the listing
			// below has exactly two entries.
			Assert.Equal(2, catalog.getDataPartitionContentBelow(id("91~Customer")).Length);
			Assert.Equal(new[] { "95~TranscriberProfile" }, extensions(catalog.listServicesAt(null, id("91~Customer"))));
			Assert.Equal(new[] { "94~TranscriberProfile", "95~TranscriberProfile" }, extensions(catalog.listServicesBelow(null, id("91~Customer"))));
			// The name "94" keeps one of the two transcribers.
			Assert.Equal(new[] { "94~TranscriberProfile" }, extensions(catalog.listServicesBelow("94", id("91~Customer"))));
			// Several names can be passed at once; "94" and "95" together match both transcribers.
			Assert.Equal(2, catalog.listMultipleServicesBelow(new[] { "94", "95" }, id("91~Customer")).Length);
			Assert.Equal(new[] { "92~Facility" }, extensions(catalog.listDataPartitionsAt(id("91~Customer"))));
			// The company id is the same 1~Company that tree hangs every customer on.
			Assert.Equal("1~Company", catalog.getCompanyObjectId().extension);
		}

		[Fact]
		public void theTranscriptionistShortCutAnswersNullWithoutAskingTheServer()
		{
			CatalogServiceCache catalog = new CatalogServiceCache(cds_.url + "NoSuchService", "user", "pwd");
			ServiceCatalogServiceCache serviceCatalog = new ServiceCatalogServiceCache(cds_.url + "NoSuchService", "user", "pwd");
			ObjectId transcriptionist = id("8~Transcriptionist");
			// listServicesBelow on a failing server gives an empty array, as the next test shows,
			// so the nulls here show that an id ending in Transcriptionist is answered before any
			// request is made.
			Assert.Null(catalog.listServicesAt(null, transcriptionist));
			Assert.Null(catalog.listAllServicesBelow(null, transcriptionist));
			Assert.Null(catalog.listServicesBelow(null, transcriptionist));
			Assert.Null(serviceCatalog.listServicesAt(null, transcriptionist));
			Assert.Null(serviceCatalog.listServicesBelow(null, transcriptionist));
		}

		[Fact]
		public void listServicesBelowFiltersTheCachedListByNameAndAFailingServerGivesAnEmptyArray()
		{
			tree(100);
			ServiceCatalogServiceCache catalog = new ServiceCatalogServiceCache(cds_.url + "WSServiceCatalogImplService", "user", "pwd");
			// An empty name and a null name both give both transcribers below customer 101.
			Assert.Equal(2, catalog.listServicesBelow("", id("101~Customer")).Length);
			Assert.Equal(2, catalog.listServicesBelow(null, id("101~Customer")).Length);
			transcribers().saveTranscriber(id("106~TranscriberProfile"), new TranscriberProfile { parentId = id("101~Customer"), externalId = "w100" });
			// Transcriber 106 was saved after the list was cached, so filtering by "106" finds
			// nothing: the name filter runs over the cached list.
			Assert.Empty(catalog.listServicesBelow("106", id("101~Customer")));
			Assert.Equal(new[] { "104~TranscriberProfile" }, extensions(catalog.listServicesBelow("104", id("101~Customer"))));
			ServiceCatalogServiceCache failing = new ServiceCatalogServiceCache(cds_.url + "NoSuchService", "user", "pwd");
			// Unlike the transcriptionist case, a failing server yields an empty array here, not
			// null.
			Assert.Empty(failing.listServicesBelow("104", id("101~Customer")));
		}

		[Fact]
		public void partitionContentAtIsCachedChangedInTheCacheAndBypassed()
		{
			tree(110);
			ServiceCatalogServiceCache catalog = new ServiceCatalogServiceCache(cds_.url + "WSServiceCatalogImplService", "user", "pwd");
			// The first read caches facility 112, the only one under customer 111.
			ContentDescriptor facility = Assert.Single(catalog.getDataPartitionContentAt(id("111~Customer")));
			new FacilitySetServiceCache(cds_.url + "WSFacilitySetImplService", "user", "pwd").saveFacility(id("116~Facility"), new Facility { parentId = id("111~Customer"), externalId = "clinic" });
			// Facility 116, saved through another cache, is not seen; the cached list stays at one
			// entry.
			Assert.Single(catalog.getDataPartitionContentAt(id("111~Customer")));
			catalog.addToGetDataPartitionContentAtCache(id("111~Customer"), new ContentDescriptor { objectId = id("117~Facility"), externalId = "lab" });
			// The update carries facility 112's externalId with a new object id, and the result
			// below shows 118 in 112's place ahead of the appended 117. Entries are therefore
			// matched by externalId, and the order is kept.
			catalog.updateGetDataPartitionContentAtCache(id("111~Customer"), new ContentDescriptor { objectId = id("118~Facility"), externalId = facility.externalId });
			Assert.Equal(new[] { "118~Facility", "117~Facility" }, catalog.getDataPartitionContentAt(id("111~Customer")).Select(d => d.objectId.extension));
			// The bypass asks the server, which knows 112 and 116 but neither entry added only to
			// the cache.
			Assert.Equal(new[] { "112~Facility", "116~Facility" }, extensions(catalog.getDataPartitionContentAtBypassCache(id("111~Customer")).Select(d => d.objectId).ToArray()));
			// Both lists have two entries, so this checks only that the cached read still returns
			// two after the bypass.
			Assert.Equal(2, catalog.getDataPartitionContentAt(id("111~Customer")).Length);

			ServiceCatalogServiceCache failing = new ServiceCatalogServiceCache(cds_.url + "NoSuchService", "user", "pwd");
			// With nothing cached and the server failing, the read gives null; adding to the cache
			// afterwards still leaves the read null.
			Assert.Null(failing.getDataPartitionContentAt(id("111~Customer")));
			failing.addToGetDataPartitionContentAtCache(id("111~Customer"), facility);
			Assert.Null(failing.getDataPartitionContentAt(id("111~Customer")));
		}
	}
}
