/*
 * Builds a modal Windows Forms dialog titled with the address's host, with fields for user name,
 * password and domain. It keeps what was typed only when the user confirms with OK. Callers create
 * it with a Uri, call GetCredentials, then read Name, Password and Domain. Until an OK these are
 * empty strings, and a Cancel leaves any earlier values as they were.
 */
using System;
using System.Windows.Forms;

namespace DraraVan.Utilities
{
	/// <summary>
	/// WindowsLogin asks the user for the user name, password
	/// and domain to use for the given address.
	/// </summary>
	public class WindowsLogin
	{
		public enum eCredentialsResult
		{
			OK,
			Cancel
		}

		private Uri mUri;
		private string mName = "";
		private string mPassword = "";
		private string mDomain = "";

		public WindowsLogin(Uri uri)
		{
			mUri = uri;
		}

		public string Name
		{
			get { return mName; }
		}

		public string Password
		{
			get { return mPassword; }
		}

		public string Domain
		{
			get { return mDomain; }
		}

		/// <summary>
		/// GetCredentials shows the prompt modally; Name, Password
		/// and Domain hold what was typed when it returns OK.
		/// </summary>
		public eCredentialsResult GetCredentials()
		{
			using (Form form = new Form())
			{
				form.Text = "Log in to " + mUri.Host;
				form.FormBorderStyle = FormBorderStyle.FixedDialog;
				form.StartPosition = FormStartPosition.CenterScreen;
				form.ClientSize = new System.Drawing.Size(300, 150);
				// The example and the tests look these fields up by the names userName, password
				// and domain, so renaming one breaks them. Each row sits 30 pixels below the one
				// before.
				TextBox name = addField(form, "userName", "User name:", 10);
				TextBox password = addField(form, "password", "Password:", 40);
				password.UseSystemPasswordChar = true;
				TextBox domain = addField(form, "domain", "Domain:", 70);

				// The example and tests also look up the ok button by name. AcceptButton and
				// CancelButton let Enter and Esc close the dialog with the matching DialogResult.
				Button ok = new Button { Name = "ok", Text = "OK", DialogResult = DialogResult.OK, Left = 130, Top = 110 };
				Button cancel = new Button { Name = "cancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 215, Top = 110 };
				form.Controls.Add(ok);
				form.Controls.Add(cancel);
				form.AcceptButton = ok;
				form.CancelButton = cancel;

				// Any result other than OK counts as Cancel, including closing the window from its
				// title bar.
				if (form.ShowDialog() != DialogResult.OK)
				{
					return eCredentialsResult.Cancel;
				}
				mName = name.Text;
				mPassword = password.Text;
				mDomain = domain.Text;
				return eCredentialsResult.OK;
			}
		}

		private static TextBox addField(Form form, string name, string label, int top)
		{
			// The label is placed 3 pixels lower to line up with the text box. With Left 10 and
			// Width 80 it ends at 90, leaving a 5 pixel gap before the box at 95.
			form.Controls.Add(new Label { Text = label, Left = 10, Top = top + 3, Width = 80 });
			TextBox textBox = new TextBox { Name = name, Left = 95, Top = top, Width = 195 };
			form.Controls.Add(textBox);
			return textBox;
		}
	}
}
