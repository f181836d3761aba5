/*
 * Lays out a fixed-size form from labels, text boxes, two list boxes, a check box and four buttons
 * at set coordinates, and exposes the controls' contents as properties so the caller can fill them
 * before the dialog is shown and read them afterwards. Add and Remove edit only the folder list on
 * screen. The preference is changed only when OK is clicked; Cancel has no click handler, so
 * closing by it leaves the preference as it was.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Downloader
{
	/// <summary>
	/// The "Preferences" dialog: the folders to update, the adjustment records, the registration
	/// and the adjust setting. OK writes the values back into the preference it was given.
	/// </summary>
	public class preferencesDlg : Form
	{
		/// <summary>
		/// Public, unlike the other controls, so outside code can select an item directly, as the
		/// tests do before clicking Remove.
		/// </summary>
		public ListBox listbox = new ListBox();
		private ListBox listboxAdj = new ListBox();
		private TextBox txtCurrentPath = new TextBox();
		private TextBox txtEmail = new TextBox();
		private TextBox txtLicenseKey = new TextBox();
		private CheckBox chkAdjustOHLC = new CheckBox();
		/// <summary>
		/// The instance that btnOK_Click writes into; it is held, not copied, so the caller sees
		/// the new values.
		/// </summary>
		private preference pref;

		public preferencesDlg(preference pref)
		{
			this.pref = pref;
			Text = "Preferences";
			ClientSize = new Size(520, 420);
			FormBorderStyle = FormBorderStyle.FixedDialog;

			// Labels sit at x = 10 and are 95 wide; each input starts at x = 110 on the same top
			// as its label.
			AddLabel("Folder", 10);
			txtCurrentPath.SetBounds(110, 10, 220, 20);
			Button btnAdd = AddButton("Add", 340, 8, new EventHandler(btnAdd_Click));
			Button btnRemove = AddButton("Remove", 425, 8, new EventHandler(btnRemove_Click));
			AddLabel("Update folders", 40);
			listbox.SetBounds(110, 40, 400, 120);
			AddLabel("Adjustments", 170);
			listboxAdj.SetBounds(110, 170, 400, 100);
			AddLabel("Email", 280);
			txtEmail.SetBounds(110, 280, 400, 20);
			AddLabel("License key", 310);
			txtLicenseKey.SetBounds(110, 310, 400, 20);
			chkAdjustOHLC.Text = "Adjust open, high, low and close";
			chkAdjustOHLC.SetBounds(110, 340, 400, 20);
			Button btnOK = AddButton("OK", 340, 385, new EventHandler(btnOK_Click));
			// Besides running btnOK_Click, this makes the click close the modal dialog and makes
			// ShowDialog return OK.
			btnOK.DialogResult = DialogResult.OK;
			Button btnCancel = AddButton("Cancel", 425, 385, null);
			btnCancel.DialogResult = DialogResult.Cancel;
			AcceptButton = btnOK;
			CancelButton = btnCancel;

			// Labels and buttons are added by AddLabel and AddButton; this adds the input
			// controls.
			Controls.AddRange(new Control[] { txtCurrentPath, listbox, listboxAdj, txtEmail, txtLicenseKey, chkAdjustOHLC });
		}

		private void AddLabel(string sText, int iTop)
		{
			Label label = new Label();
			label.Text = sText;
			label.SetBounds(10, iTop, 95, 20);
			Controls.Add(label);
		}

		private Button AddButton(string sText, int iLeft, int iTop, EventHandler click)
		{
			Button button = new Button();
			button.Text = sText;
			button.SetBounds(iLeft, iTop, 80, 24);
			// A null handler leaves the button with only its DialogResult, as for Cancel.
			if (click != null) button.Click += click;
			Controls.Add(button);
			return button;
		}

		/// <summary>
		/// The live collection of the list box, so items added or removed through it show at once.
		/// </summary>
		public ListBox.ObjectCollection Items
		{
			get { return listbox.Items; }
		}

		public ListBox.ObjectCollection ItemsAdj
		{
			get { return listboxAdj.Items; }
		}

		public string CurrentPath
		{
			get { return txtCurrentPath.Text; }
			set { txtCurrentPath.Text = value; }
		}

		public string RegisterEmail
		{
			get { return txtEmail.Text; }
			set { txtEmail.Text = value; }
		}

		public string RegisterLicenseKey
		{
			get { return txtLicenseKey.Text; }
			set { txtLicenseKey.Text = value; }
		}

		public bool AdjustOHLC
		{
			get { return chkAdjustOHLC.Checked; }
			set { chkAdjustOHLC.Checked = value; }
		}

		/// <summary>
		/// Puts the folder in CurrentPath into the list unless it is there already.
		/// </summary>
		private void btnAdd_Click(object sender, EventArgs e)
		{
			// Contains compares the text, so clicking Add twice with the same path adds it once;
			// an empty path is added like any other.
			if (!Items.Contains(CurrentPath))
				Items.Add(CurrentPath);
		}

		private void btnRemove_Click(object sender, EventArgs e)
		{
			// With nothing selected a click does nothing.
			if (listbox.SelectedItem != null)
				Items.Remove(listbox.SelectedItem);
		}

		/// <summary>
		/// Writes the dialog's values back into the preference; each folder is both key and value,
		/// as ReadXMLDoc stores them.
		/// </summary>
		private void btnOK_Click(object sender, EventArgs e)
		{
			pref.sCurrDirectory = CurrentPath;
			pref.sEmail = RegisterEmail;
			pref.sLicenseKey = RegisterLicenseKey;
			pref.bAdjustOHLC = AdjustOHLC;

			// Cleared first, so folders removed from the list are dropped rather than kept.
			pref.mQAllStkList.Clear();
			foreach (string s in Items)
				pref.mQAllStkList.Add(s, s);
		}
	}
}
