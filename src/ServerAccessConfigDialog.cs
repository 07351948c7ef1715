/*
 * A settings form whose five text boxes are filled from ConfigReader values when it is built, and
 * whose OK and Cancel buttons set its DialogResult. Callers then read Login, Customer and Domain,
 * or call getServerAccess to get a CdsServerAccess built from the URL, login and password as
 * typed. getSingleton creates the one instance on first use, so the stored settings are read into
 * the boxes only once.
 */
using System;
using System.Windows.Forms;
using EvnoRex.ConfigurationManager;

namespace SyteLio.ServerAccess
{
	/// <summary>
	/// Asks for the server URL, login, password, customer and domain, prefilled from the settings
	/// ServerUrl, Login, Password, Customer and Domain. One instance serves the program.
	/// </summary>
	public class ServerAccessConfigDialog : Form
	{
		private static ServerAccessConfigDialog singleton_;
		private TextBox serverUrlBox_;
		private TextBox loginBox_;
		private TextBox passwordBox_;
		private TextBox customerBox_;
		private TextBox domainBox_;

		public static ServerAccessConfigDialog getSingleton()
		{
			if (singleton_ == null)
			{
				singleton_ = new ServerAccessConfigDialog();
			}
			return singleton_;
		}

		private ServerAccessConfigDialog()
		{
			Text = "Server Access";
			ClientSize = new System.Drawing.Size(380, 200);
			// Rows are 30 pixels apart. Row 4, the domain box, has its top at 130, which leaves
			// room for the buttons at 165.
			serverUrlBox_ = addBox("serverUrl", "Server URL", "ServerUrl", 0);
			loginBox_ = addBox("login", "Login", "Login", 1);
			passwordBox_ = addBox("password", "Password", "Password", 2);
			passwordBox_.PasswordChar = '*';
			customerBox_ = addBox("customer", "Customer", "Customer", 3);
			domainBox_ = addBox("domain", "Domain", "Domain", 4);
			// AcceptButton makes Enter press OK and CancelButton makes Esc press Cancel. Each
			// button's DialogResult closes a form shown with ShowDialog.
			AcceptButton = addButton("ok", "OK", DialogResult.OK, 200);
			CancelButton = addButton("cancel", "Cancel", DialogResult.Cancel, 290);
		}

		private TextBox addBox(String name, String label, String setting, int row)
		{
			Label text = new Label();
			text.Text = label;
			text.SetBounds(10, 13 + row * 30, 90, 20);
			TextBox box = new TextBox();
			box.Name = name;
			box.Text = ConfigReader.GetValue(setting, "");
			box.SetBounds(100, 10 + row * 30, 270, 20);
			Controls.Add(text);
			Controls.Add(box);
			return box;
		}

		private Button addButton(String name, String label, DialogResult result, int left)
		{
			Button button = new Button();
			button.Name = name;
			button.Text = label;
			button.DialogResult = result;
			button.SetBounds(left, 165, 80, 25);
			Controls.Add(button);
			return button;
		}

		public String Login
		{
			get { return loginBox_.Text; }
		}

		public String Customer
		{
			get { return customerBox_.Text; }
		}

		public String Domain
		{
			get { return domainBox_.Text; }
		}

		/// <summary>
		/// Each call builds a new object from the boxes' current text. Customer and Domain are not
		/// passed in, so callers read them from the properties.
		/// </summary>
		public CdsServerAccess getServerAccess()
		{
			return new CdsServerAccess(serverUrlBox_.Text, loginBox_.Text, passwordBox_.Text);
		}
	}
}
