/*
 * Checks the department set cache against the cds server: the round trip of save, list, lookup by
 * external id, rename and delete. It also checks that a listing stays as first read after another
 * cache writes to the same parent.
 */
using System;
using SyteLio.ServerAccess;
using Xunit;
using static SyteLio.ServerAccess.Tests.CdsFixture;

namespace SyteLio.ServerAccess.Tests
{
	[Collection("cds")]
	public class DepartmentTests
	{
		private CdsFixture cds_;

		public DepartmentTests(CdsFixture cds)
		{
			cds_ = cds;
		}

		private DepartmentSetServiceCache newCache()
		{
			return new DepartmentSetServiceCache(cds_.url + "WSDepartmentSetImplService", "user", "pwd");
		}

		[Fact]
		public void departmentsAreSavedListedFoundRenamedAndDeleted()
		{
			DepartmentSetServiceCache departments = newCache();
			// saveDepartment returns the id it was given.
			Assert.Equal("11~Department", departments.saveDepartment(id("11~Department"), new Department { parentId = id("10~Customer"), externalId = "cardiology" }).extension);
			departments.saveDepartment(id("12~Department"), new Department { parentId = id("10~Customer"), externalId = "radiology" });
			Assert.Equal(2, departments.listContent(id("10~Customer")).Length);
			Assert.Equal("cardiology", departments.getDepartment(id("11~Department")).externalId);
			Assert.Equal("12~Department", departments.getDepartmentForExternalId(id("10~Customer"), "radiology").objectId.extension);
			// updateExternalId finds the department by its old external id under the parent and
			// returns its id; afterwards the old name no longer resolves.
			Assert.Equal("12~Department", departments.updateExternalId(id("10~Customer"), "radiology", "imaging").extension);
			Assert.Null(departments.getDepartmentForExternalId(id("10~Customer"), "radiology"));
			// After 11 is deleted, the listing read through the same cache holds only the renamed
			// 12.
			departments.deleteDepartment(id("11~Department"));
			ContentDescriptor[] left = departments.listContent(id("10~Customer"));
			Assert.Equal("imaging", Assert.Single(left).externalId);
		}

		[Fact]
		public void aListingNotMarkedIsServedFromTheCacheUntilOutdateMinPasses()
		{
			DepartmentSetServiceCache departments = newCache();
			departments.saveDepartment(id("21~Department"), new Department { parentId = id("20~Customer"), externalId = "surgery" });
			Assert.Single(departments.listContent(id("20~Customer")));
			// Saving through a second cache leaves the first cache's list for customer 20 as it
			// was. It still has one entry until the check handed to outdated expects both.
			newCache().saveDepartment(id("22~Department"), new Department { parentId = id("20~Customer"), externalId = "oncology" });
			Assert.Single(departments.listContent(id("20~Customer")));
			outdated(() => Assert.Equal(2, departments.listContent(id("20~Customer")).Length));
		}
	}
}
