using System;
using System.Windows.Forms;
using SyteLio.ServerAccess;

namespace SyteLio.ServerAccess.Example
{
	/// <summary>
	/// Shows how the pieces join: the server access dialog, the current user's account and a
	/// customer's departments.
	/// </summary>
	public class Program
	{
		[STAThread]
		public static void Main()
		{
			ServerAccessConfigDialog dialog = ServerAccessConfigDialog.getSingleton();
			if (dialog.ShowDialog() != DialogResult.OK)
			{
				return;
			}
			ObjectId customer = ObjectIdTools.construct(dialog.Customer);
			UserManagerServiceCache users = dialog.getServerAccess().getUserManagerImplService();
			if (users.getUserAccountFor(customer, dialog.Login) == null)
			{
				UserAccount account = new UserAccount();
				account.login = dialog.Login;
				users.saveUserAccount(customer, account);
			}
			UserAccount current = UserManagerServiceCache.getUserAccountForCurrentUser();
			Console.WriteLine("Account " + current.objectId.extension + ", login " + current.login);

			// The dialog has no property for the URL and password: they are read from its boxes.
			String url = dialog.Controls["serverUrl"].Text;
			DepartmentSetServiceCache departments = new DepartmentSetServiceCache(url + "WSDepartmentSetImplService", dialog.Login, dialog.Controls["password"].Text);
			Department cardiology = new Department();
			cardiology.parentId = customer;
			cardiology.externalId = "cardiology";
			departments.saveDepartment(ObjectIdTools.construct("100~Department"), cardiology);
			Console.WriteLine("Departments of " + dialog.Customer + ":");
			foreach (ContentDescriptor department in departments.listContent(customer))
			{
				Console.WriteLine("  " + department.objectId.extension + " " + department.externalId);
			}
		}
	}
}
