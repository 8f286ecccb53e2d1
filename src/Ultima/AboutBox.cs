/*
 * Shows a fixed-size dialog holding one label, whose text callers set and read through
 * VersionText, and an OK button whose DialogResult closes the form when it is shown with
 * ShowDialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Ultima
{
	/// <summary>Help > About: the version text Core gives it.</summary>
	public class AboutBox : Form
	{
		private Label m_Version = new Label();

		public string VersionText
		{
			get { return m_Version.Text; }
			set { m_Version.Text = value; }
		}

		public AboutBox()
		{
			Text = "About";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(280, 80);

			m_Version.SetBounds(12, 14, 256, 20);
			Button ok = new Button();
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			ok.SetBounds(193, 46, 75, 23);
			Controls.Add(m_Version);
			Controls.Add(ok);
			// Pressing Enter clicks OK.
			AcceptButton = ok;
		}
	}
}
