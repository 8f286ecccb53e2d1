/*
 * Asks for a new design's name, size, foundation choices and six house figures. Each row goes
 * through AddRow, which stacks it 26 pixels below the previous one. Each spinner gets its bounds
 * and start value from Range. The public properties read the controls live, so callers read them
 * after ShowDialog returns OK. The second constructor first builds the whole form through the
 * first. It then loads an existing design's values and disables the size and foundation controls,
 * so only the name and the figures can be edited.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Ultima
{
	/// <summary>
	/// Asks for a new design's name, size, foundation and house figures. Given a design, it edits
	/// that design's name and figures only.
	/// </summary>
	public class NewDesigner : Form
	{
		private TextBox tbName = new TextBox();
		private NumericUpDown udWidth = new NumericUpDown(), udHeight = new NumericUpDown();
		private CheckBox cbFoundation = new CheckBox(), cbBuildFoundation = new CheckBox();
		private NumericUpDown udCost = new NumericUpDown(), udStorage = new NumericUpDown(), udLockDowns = new NumericUpDown();
		private NumericUpDown udCoOwners = new NumericUpDown(), udFriends = new NumericUpDown(), udBans = new NumericUpDown();
		/// <summary>
		/// This is the top of the next row, advanced 26 by each AddRow. With the 11 rows below it
		/// ends at 8 + 11 × 26 = 294, so the buttons sit at 302 and the client is 334 high.
		/// </summary>
		private int m_Top = 8;

		public string DesignName { get { return tbName.Text; } }
		public int DesignWidth { get { return (int)udWidth.Value; } }
		public int DesignHeight { get { return (int)udHeight.Value; } }
		public bool HasFoundation { get { return cbFoundation.Checked; } }
		public bool BuildFoundation { get { return cbBuildFoundation.Checked; } }
		public int Cost { get { return (int)udCost.Value; } }
		public int Storage { get { return (int)udStorage.Value; } }
		public int LockDowns { get { return (int)udLockDowns.Value; } }
		public int CoOwners { get { return (int)udCoOwners.Value; } }
		public int Friends { get { return (int)udFriends.Value; } }
		public int Bans { get { return (int)udBans.Value; } }

		public NewDesigner(Core core)
		{
			Owner = core;
			Text = "New Design";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;

			tbName.Text = "New House";
			AddRow("Name", tbName);
			AddRow("Width", Range(udWidth, 1, 32, 7));
			AddRow("Height", Range(udHeight, 1, 32, 7));
			cbFoundation.Text = "Foundation";
			cbFoundation.Checked = true;
			// Building the foundation can be chosen only while the design has one.
			cbFoundation.CheckedChanged += delegate { cbBuildFoundation.Enabled = cbFoundation.Checked; };
			AddRow("", cbFoundation);
			cbBuildFoundation.Text = "Build the foundation";
			cbBuildFoundation.Checked = true;
			AddRow("", cbBuildFoundation);
			AddRow("Cost", Range(udCost, 0, 100000000, 0));
			AddRow("Storage", Range(udStorage, 0, 100000, 0));
			AddRow("Lock-downs", Range(udLockDowns, 0, 100000, 0));
			AddRow("Co-owners", Range(udCoOwners, 0, 1000, 0));
			AddRow("Friends", Range(udFriends, 0, 1000, 0));
			AddRow("Bans", Range(udBans, 0, 1000, 0));

			Button ok = new Button(), cancel = new Button();
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			ok.SetBounds(120, m_Top + 8, 75, 23);
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			cancel.SetBounds(200, m_Top + 8, 75, 23);
			Controls.Add(ok);
			Controls.Add(cancel);
			AcceptButton = ok;
			CancelButton = cancel;
			ClientSize = new Size(290, m_Top + 40);
		}

		/// <summary>Edits the design's name and figures; its size and foundation stay.</summary>
		public NewDesigner(Core core, HouseDesign design) : this(core)
		{
			Text = "Design Properties";
			tbName.Text = design.Name;
			// Math.Min keeps the shown size within the spinner's maximum of 32, so a 40-wide
			// design shows as 32. These spinners are disabled below, so their values are for
			// display only.
			udWidth.Value = Math.Min(udWidth.Maximum, design.UserWidth);
			udHeight.Value = Math.Min(udHeight.Maximum, design.UserHeight);
			cbFoundation.Checked = design.HasFoundation;
			// Disabling the controls keeps the size and foundation unchanged, while the figure
			// spinners stay editable.
			udWidth.Enabled = udHeight.Enabled = cbFoundation.Enabled = cbBuildFoundation.Enabled = false;
			udCost.Value = design.Cost;
			udStorage.Value = design.Storage;
			udLockDowns.Value = design.LockDowns;
			udCoOwners.Value = design.CoOwners;
			udFriends.Value = design.Friends;
			udBans.Value = design.Bans;
		}

		/// <summary>
		/// Minimum and Maximum are set before Value because NumericUpDown rejects a value outside
		/// its current range. Its default maximum of 100 would otherwise refuse larger start
		/// values.
		/// </summary>
		private static NumericUpDown Range(NumericUpDown ud, int min, int max, int value)
		{
			ud.Minimum = min;
			ud.Maximum = max;
			ud.Value = value;
			return ud;
		}

		/// <summary>
		/// Unlike the options dialog's AddRow, this one adds the label even when its text is empty
		/// and always uses the 155 width, so the check boxes line up with the other controls.
		/// </summary>
		private void AddRow(string text, Control control)
		{
			Label label = new Label();
			label.Text = text;
			label.SetBounds(8, m_Top + 3, 100, 20);
			control.SetBounds(120, m_Top, 155, 20);
			Controls.Add(label);
			Controls.Add(control);
			m_Top += 26;
		}
	}
}
