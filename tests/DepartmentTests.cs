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

		private static Department department(String parent, String externalId)
		{
			Department department = new Department();
			department.parentId = id(parent);
			department.externalId = externalId;
			return department;
		}

		[Fact]
		public void departmentsAreSavedListedFoundRenamedAndDeleted()
		{
			DepartmentSetServiceCache departments = newCache();
			Assert.Equal("11~Department", departments.saveDepartment(id("11~Department"), department("10~Customer", "cardiology")).extension);
			departments.saveDepartment(id("12~Department"), department("10~Customer", "radiology"));
			Assert.Equal(2, departments.listContent(id("10~Customer")).Length);
			Assert.Equal("cardiology", departments.getDepartment(id("11~Department")).externalId);
			Assert.Equal("12~Department", departments.getDepartmentForExternalId(id("10~Customer"), "radiology").objectId.extension);
			Assert.Equal("12~Department", departments.updateExternalId(id("10~Customer"), "radiology", "imaging").extension);
			Assert.Null(departments.getDepartmentForExternalId(id("10~Customer"), "radiology"));
			departments.deleteDepartment(id("11~Department"));
			ContentDescriptor[] left = departments.listContent(id("10~Customer"));
			Assert.Equal("imaging", Assert.Single(left).externalId);
		}

		[Fact]
		public void aListingNotMarkedIsServedFromTheCacheUntilOutdateMinPasses()
		{
			DepartmentSetServiceCache departments = newCache();
			departments.saveDepartment(id("21~Department"), department("20~Customer", "surgery"));
			Assert.Single(departments.listContent(id("20~Customer")));
			newCache().saveDepartment(id("22~Department"), department("20~Customer", "oncology"));
			Assert.Single(departments.listContent(id("20~Customer")));
			outdated(() => Assert.Equal(2, departments.listContent(id("20~Customer")).Length));
		}
	}
}
