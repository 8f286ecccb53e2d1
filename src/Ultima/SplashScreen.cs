using System;
using System.Drawing;
using System.Windows.Forms;

namespace Ultima
{
	/// <summary>
	/// The start-up splash: a plain form on the main thread that shows each start-up step until
	/// the main window is up. Core pumps DoEvents between its steps so it repaints.
	/// </summary>
	public class SplashScreen : Form
	{
		private static SplashScreen m_Form;
		private Label m_Status = new Label();

		public static Form SplashForm { get { return m_Form; } }

		private SplashScreen()
		{
			FormBorderStyle = FormBorderStyle.None;
			StartPosition = FormStartPosition.CenterScreen;
			ShowInTaskbar = false;
			ClientSize = new Size(320, 100);
			BackColor = Color.White;

			m_Status.SetBounds(16, 40, 288, 20);
			Controls.Add(m_Status);
		}

		public static void ShowSplashScreen()
		{
			if (m_Form == null)
			{
				m_Form = new SplashScreen();
				m_Form.Show();
			}
		}

		public static void SetStatusText(string text)
		{
			if (m_Form != null)
			{
				m_Form.m_Status.Text = text;
				m_Form.m_Status.Refresh();
			}
		}

		public static void CloseForm()
		{
			if (m_Form != null)
			{
				m_Form.Close();
				m_Form = null;
			}
		}
	}
}
