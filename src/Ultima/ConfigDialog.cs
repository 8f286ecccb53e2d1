/*
 * Edits four options. Each property reads or writes its control directly, so values set before
 * ShowDialog appear as the starting state and are read back after OK. Autosave folds the check box
 * and the spinner into one number. AddRow lays a row out at each fixed top (8, 34, 60, 86), with
 * labels in the left column and controls starting at x 120.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Ultima
{
	/// <summary>
	/// The options: the server's command prefix, autosave (minutes, or -1 for off), the tile
	/// set's background colour and where the toolbox docks (0 None, 1 Top, 2 Bottom, 3 Right,
	/// 4 Left).
	/// </summary>
	public class ConfigDialog : Form
	{
		private TextBox tbPrefix = new TextBox();
		private CheckBox cbAutosave = new CheckBox();
		private NumericUpDown udAutosave = new NumericUpDown();
		private Button btColor = new Button();
		private ComboBox cbDock = new ComboBox();
		private ColorDialog colorDialog = new ColorDialog();

		public string ServerPrefix
		{
			get { return tbPrefix.Text; }
			set { tbPrefix.Text = value; }
		}

		public int Autosave
		{
			// Unchecked gives -1, whatever the spinner holds.
			get { return cbAutosave.Checked ? (int)udAutosave.Value : -1; }
			set
			{
				// Any value of 0 or below unchecks the box. Math.Max keeps the spinner at or above
				// its Minimum of 1, so setting -1 leaves it unchecked at 1, and setting 30 checks
				// it at 30.
				cbAutosave.Checked = value > 0;
				udAutosave.Value = Math.Max(1, value);
			}
		}

		public Color TileSetColor
		{
			get { return btColor.BackColor; }
			set { btColor.BackColor = value; }
		}

		public int ToolBoxDock
		{
			get { return cbDock.SelectedIndex; }
			// The index follows the order of the items added below: 0 None through 4 Left.
			set { cbDock.SelectedIndex = value; }
		}

		public ConfigDialog()
		{
			Text = "Options";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;

			AddRow("Server prefix", tbPrefix, 8);
			cbAutosave.Text = "Autosave every";
			cbAutosave.SetBounds(8, 34, 110, 20);
			// The spinner is enabled only while the box is checked. It starts disabled because the
			// box starts unchecked.
			cbAutosave.CheckedChanged += delegate { udAutosave.Enabled = cbAutosave.Checked; };
			Controls.Add(cbAutosave);
			udAutosave.Minimum = 1;
			udAutosave.Maximum = 1440;
			udAutosave.Enabled = false;
			// An empty label makes AddRow use the narrow width of 95, ending at x 215, just before
			// the "minutes" label at 220.
			AddRow("", udAutosave, 34);
			Label minutes = new Label();
			minutes.Text = "minutes";
			minutes.SetBounds(220, 37, 60, 20);
			Controls.Add(minutes);
			btColor.FlatStyle = FlatStyle.Flat;
			// The dialog opens on the current colour. The button's BackColor holds the chosen
			// value and changes only on OK.
			btColor.Click += delegate
			{
				colorDialog.Color = btColor.BackColor;
				if (colorDialog.ShowDialog() == DialogResult.OK)
					btColor.BackColor = colorDialog.Color;
			};
			AddRow("Tile set colour", btColor, 60);
			cbDock.DropDownStyle = ComboBoxStyle.DropDownList;
			cbDock.Items.AddRange(new object[] { "None", "Top", "Bottom", "Right", "Left" });
			cbDock.SelectedIndex = 0;
			AddRow("Toolbox dock", cbDock, 86);

			Button ok = new Button(), cancel = new Button();
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			ok.SetBounds(120, 120, 75, 23);
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			cancel.SetBounds(205, 120, 75, 23);
			Controls.Add(ok);
			Controls.Add(cancel);
			AcceptButton = ok;
			CancelButton = cancel;
			ClientSize = new Size(290, 152);
		}

		private void AddRow(string text, Control control, int top)
		{
			Label label = new Label();
			label.Text = text;
			label.SetBounds(8, top + 3, 110, 20);
			// A labelled row's control is 160 wide, from 120 to 280, inside the 290 client width.
			// An unlabelled one is 95 wide and adds no label.
			control.SetBounds(120, top, text == "" ? 95 : 160, 20);
			if (text != "")
				Controls.Add(label);
			Controls.Add(control);
		}
	}
}
