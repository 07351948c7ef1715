/*
 * Tests the user manager cache and the server access dialog against the cds server. The enter
 * helper fills the fields of the singleton dialog. The static current-user and layout-setting
 * calls then work from the login and customer entered there, so each test that needs a current
 * user calls enter first. Other tests show when getUserAccount and getUserAccountFor answer from
 * their cache and when they ask the server again.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using SyteLio.ServerAccess;
using Xunit;
using static SyteLio.ServerAccess.Tests.CdsFixture;

namespace SyteLio.ServerAccess.Tests
{
	/// <summary>
	/// User accounts and groups, the current user, layout settings and the server access dialog.
	/// </summary>
	[Collection("cds")]
	public class UserTests
	{
		private CdsFixture cds_;
		private UserManagerServiceCache users_;

		public UserTests(CdsFixture cds)
		{
			cds_ = cds;
			// There is one cache per test instance; tests that must get past its cache build a
			// second one with users.
			users_ = users(cds.url);
		}

		private static UserManagerServiceCache users(String url)
		{
			return new UserManagerServiceCache(url + "WSUserManagerImplService", "user", "pwd");
		}

		private static UserAccount account(String login)
		{
			UserAccount account = new UserAccount();
			account.login = login;
			return account;
		}

		private static void enter(String url, String login, String customer, String domain)
		{
			// The dialog is a singleton, so the entered values stay in its controls after this
			// returns and are seen by later calls in the same run.
			ServerAccessConfigDialog dialog = ServerAccessConfigDialog.getSingleton();
			dialog.Controls["serverUrl"].Text = url;
			dialog.Controls["login"].Text = login;
			dialog.Controls["password"].Text = "pwd";
			dialog.Controls["customer"].Text = customer;
			dialog.Controls["domain"].Text = domain;
		}

		[Fact]
		public void accountsAndGroupsAreSavedListedFoundAndDeleted()
		{
			ObjectId customer = id("200~Customer");
			ObjectId anna = users_.saveUserAccount(customer, account("anna"));
			ObjectId ben = users_.saveUserAccount(customer, account("ben"));
			ObjectId typists = users_.saveUserGroup(customer, new UserGroup { externalId = "typists" });
			Assert.Equal(new[] { "anna", "ben" }, users_.listAccounts(customer).Select(a => a.login).OrderBy(l => l));
			Assert.Equal("typists", Assert.Single(users_.listGroups(customer)).externalId);
			Assert.Equal("anna", users_.getUserAccount(anna, false).login);
			Assert.Equal(ben, users_.getUserAccountFor(customer, "ben").objectId);
			Assert.Equal("ben", users_.getUserAccount(ben, false).login);
			users_.resetPassword(anna, "secret");
			// After the reset to secret, a change with the wrong old password returns false and
			// one with secret returns true.
			Assert.False(users_.changePassword(anna, "wrong", "better"));
			Assert.True(users_.changePassword(anna, "secret", "better"));
			users_.deleteUserAccount(ben);
			Assert.Null(users_.getUserAccount(ben, false));
			Assert.Null(users_.getUserAccountFor(customer, "ben"));
			users_.deleteUserGroup(typists);
			Assert.Equal("anna", Assert.Single(users_.listAccounts(customer)).login);
			Assert.Empty(users_.listGroups(customer));
		}

		[Fact]
		public void getUserAccountServesItsCacheAndRefetchesAfterASaveOrWhenBypassed()
		{
			ObjectId customer = id("210~Customer");
			UserAccount carl = account("carl");
			// The saved id is stored on carl, so the later saves update the same account.
			ObjectId oid = carl.objectId = users_.saveUserAccount(customer, carl);
			Assert.Equal("carl", users_.getUserAccount(oid, false).login);
			carl.login = "carla";
			users(cds_.url).saveUserAccount(customer, carl);
			// A save through another cache leaves users_ still holding carl.
			Assert.Equal("carl", users_.getUserAccount(oid, false).login);
			// Passing true skips the cache and fetches carla from the server.
			Assert.Equal("carla", users_.getUserAccount(oid, true).login);
			carl.login = "carlo";
			users_.saveUserAccount(customer, carl);
			// A save through users_ itself refreshes its entry, so the cached read gives carlo.
			Assert.Equal("carlo", users_.getUserAccount(oid, false).login);
		}

		[Fact]
		public void getUserAccountForKeepsFoundAccountsAndAsksAgainForAnUnknownLogin()
		{
			ObjectId customer = id("220~Customer");
			// An unknown login is not remembered: once dora is saved elsewhere, the next call
			// finds her.
			Assert.Null(users_.getUserAccountFor(customer, "dora"));
			users(cds_.url).saveUserAccount(customer, account("dora"));
			UserAccount dora = users_.getUserAccountFor(customer, "dora");
			users(cds_.url).deleteUserAccount(dora.objectId);
			// Once found, dora stays cached: the same object comes back even after the account was
			// deleted on the server.
			Assert.Same(dora, users_.getUserAccountFor(customer, "dora"));
		}

		[Fact]
		public void theCurrentUsersAccountIsLoadedAndSavedThroughTheDialogsLoginAndCustomer()
		{
			users_.saveUserAccount(id("230~Customer"), account("erin"));
			enter(cds_.url, "erin", "230~Customer", "CORP");
			UserAccount erin = UserManagerServiceCache.getUserAccountForCurrentUser();
			Assert.Equal("erin", erin.login);
			erin.preferences = new[] { new Property { name = "theme", value = "dark" } };
			UserManagerServiceCache.saveUserAccountForCurrentUser(erin);
			// Reading with true skips the cache, so the preference is shown to have reached the
			// server.
			Assert.Equal("dark", users_.getUserAccount(erin.objectId, true).preferences[0].value);
		}

		[Fact]
		public void aFailingServerGivesNoAccountsAndNoCurrentUser()
		{
			// The failing service gives an empty list rather than null.
			Assert.Empty(users(cds_.url + "NoSuchService/").listAccounts(id("200~Customer")));
			// Replacing /cds/ points the dialog at a path where no service answers.
			enter(cds_.url.Replace("/cds/", "/none/"), "anna", "200~Customer", "CORP");
			Assert.Null(UserManagerServiceCache.getUserAccountForCurrentUser());
		}

		[Fact]
		public void aLayoutSettingIsKeptInTheAccountWhileItsVersionMatchesOrInAPerLoginFile()
		{
			UserAccount fay = account("fay");
			UserManagerServiceCache.saveUserSetting(fay, "UI", "2", "Main", "<layout/>");
			Assert.Equal("<layout/>", UserManagerServiceCache.loadUserSetting(fay, "UI", "2", "Main"));
			// The setting saved on the account for version 2 loads back for version 2 but gives
			// null when version 3 is asked for.
			Assert.Null(UserManagerServiceCache.loadUserSetting(fay, "UI", "3", "Main"));

			// The tick count makes the login new on every run, so no saved setting exists yet and
			// the first load returns an empty string.
			enter(cds_.url, "fay" + DateTime.Now.Ticks, "240~Customer", "CORP");
			// With a null account, the setting is loaded and saved for the login entered in the
			// dialog.
			Assert.Equal("", UserManagerServiceCache.loadUserSetting(null, "UI", "2", "Main"));
			UserManagerServiceCache.saveUserSetting(null, "UI", "2", "Main", "<panel/>");
			Assert.Equal("<panel/>", UserManagerServiceCache.loadUserSetting(null, "UI", "2", "Main"));
		}

		[Fact]
		public void theDialogHandsOnWhatIsEnteredAndConfirmed()
		{
			ServerAccessConfigDialog dialog = ServerAccessConfigDialog.getSingleton();
			Timer timer = new Timer();
			timer.Interval = 100;
			// A Windows Forms timer ticks on the message loop that ShowDialog runs. The handler
			// stops the timer so it fires only once, then fills the fields and clicks ok while the
			// modal dialog is showing.
			timer.Tick += delegate
			{
				timer.Stop();
				enter(cds_.url, "gus", "250~Customer", "LAB");
				((Button)dialog.Controls["ok"]).PerformClick();
			};
			timer.Start();
			Assert.Equal(DialogResult.OK, dialog.ShowDialog());
			Assert.Equal(new[] { "gus", "250~Customer", "LAB" }, new[] { dialog.Login, dialog.Customer, dialog.Domain });
			// The account saved through the dialog's own user manager is found through users_, so
			// both reach the same server.
			UserManagerServiceCache users = dialog.getServerAccess().getUserManagerImplService();
			users.saveUserAccount(id("250~Customer"), account("gus"));
			Assert.Equal("gus", users_.getUserAccountFor(id("250~Customer"), "gus").login);
		}
	}
}
