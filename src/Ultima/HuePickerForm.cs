/*
 * Draws the hue list as a grid of 10×5 swatches, lets the user click one, and shows its name and a
 * strip of its colors. LoadHues must run before the form is used, since it draws the palette and
 * attaches the selection box that clicks move. Mouse moves store the pointer, and a click snaps it
 * to a swatch, turns that into a hue index and sets SelectedHue.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Ultima
{
    public class HuePickerForm : Form
    {
        private Label lbHueName;
        private Button btCancel;
        private Button btOK;
        private PictureBox pbHues;
        private PictureBox pbSelected;
        private PictureBox m_SelBox;

        private int m_x, m_y;
        private Hue m_SelHue;
        public Hue SelectedHue
        {
            get { return m_SelHue; }
        }

        public HuePickerForm()
        {
            InitializeComponent();

            // The marker is a white outline on a transparent background, so the swatch under it
            // stays visible.
            Bitmap bmp = new Bitmap(12, 7);
            Graphics g = Graphics.FromImage(bmp);

            g.DrawRectangle(new Pen(Color.White), 0, 0, 9, 4);

            m_SelBox = new PictureBox();
            m_SelBox.Size = new Size(12, 7);
            m_SelBox.Image = bmp;
            m_SelBox.BackColor = Color.Transparent;
        }

        private void InitializeComponent()
        {
            this.pbSelected = new System.Windows.Forms.PictureBox();
            this.pbHues = new System.Windows.Forms.PictureBox();
            this.btOK = new System.Windows.Forms.Button();
            this.btCancel = new System.Windows.Forms.Button();
            this.lbHueName = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // pbSelected
            // 
            this.pbSelected.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pbSelected.Location = new System.Drawing.Point(8, 320);
            this.pbSelected.Name = "pbSelected";
            this.pbSelected.Size = new System.Drawing.Size(128, 24);
            this.pbSelected.TabIndex = 1;
            this.pbSelected.TabStop = false;
            // 
            // pbHues
            // 
            this.pbHues.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pbHues.Location = new System.Drawing.Point(8, 8);
            this.pbHues.Name = "pbHues";
            this.pbHues.Size = new System.Drawing.Size(450, 301);
            this.pbHues.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pbHues.TabIndex = 0;
            this.pbHues.TabStop = false;
            this.pbHues.Click += new System.EventHandler(this.PbHuesClick);
            this.pbHues.MouseMove += new System.Windows.Forms.MouseEventHandler(this.PbHuesMouseMove);
            // 
            // btOK
            // 
            this.btOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btOK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btOK.Location = new System.Drawing.Point(296, 320);
            this.btOK.Name = "btOK";
            this.btOK.TabIndex = 2;
            this.btOK.Text = "OK";
            // 
            // btCancel
            // 
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btCancel.Location = new System.Drawing.Point(384, 320);
            this.btCancel.Name = "btCancel";
            this.btCancel.TabIndex = 3;
            this.btCancel.Text = "Cancel";
            // 
            // lbHueName
            // 
            this.lbHueName.Location = new System.Drawing.Point(144, 324);
            this.lbHueName.Name = "lbHueName";
            this.lbHueName.Size = new System.Drawing.Size(144, 16);
            this.lbHueName.TabIndex = 4;
            this.lbHueName.Text = "Hue name";
            // 
            // HuePickerForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
            // Not scaled to the font: the palette bitmap is drawn at the picture box's first size
            // and mouse positions must fall on it.
            this.AutoScale = false;
            this.ClientSize = new System.Drawing.Size(466, 360);
            this.ControlBox = false;
            this.Controls.Add(this.lbHueName);
            this.Controls.Add(this.btCancel);
            this.Controls.Add(this.btOK);
            this.Controls.Add(this.pbSelected);
            this.Controls.Add(this.pbHues);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "HuePickerForm";
            this.ShowInTaskbar = false;
            this.Text = "Hue Picker";
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Loads and draws the hue palette.
        /// </summary>
        public void LoadHues()
        {
            int x = 0, y = 0;
            Bitmap bmp = new Bitmap(pbHues.Width, pbHues.Height);
            Graphics g = Graphics.FromImage(bmp);

            for (int i = 0; i < Hues.List.GetLength(0); i++)
            {
                // Keeps the form responsive while the loop walks the whole hue list.
                Application.DoEvents();

                Hue h = Hues.List[i];
                using (SolidBrush brush = new SolidBrush(h.GetColor(33)))
                    g.FillRectangle(brush, x, y, 10, 5);

                y += 5;

                // A column wraps before a swatch would cross the bottom edge; with the 301-pixel
                // box that gives 60 rows per column (y from 0 to 295).
                if (y + 5 >= pbHues.Height)
                {
                    x += 10;
                    y = 0;
                }
            }

            g.Dispose();
            pbHues.Image = bmp;
            // As a child of the palette box, the marker's bounds are in palette coordinates, the
            // ones GetHueIndex reads.
            pbHues.Controls.Add(m_SelBox);
        }

        private void PbHuesClick(object sender, EventArgs e)
        {
            // Click events carry no position, so the last position from PbHuesMouseMove is snapped
            // to the swatch corner: (25, 12) gives (20, 10).
            int x = m_x / 10 * 10;
            int y = m_y / 5 * 5;

            // Starting one pixel up and left, the 11×6 box frames the 10×5 swatch.
            m_SelBox.SetBounds(x - 1, y - 1, 11, 6);
            // GetHueIndex gives one less than the swatch's index, so adding one selects it.
            m_SelHue = Hues.List[this.GetHueIndex() + 1];
            lbHueName.Text = m_SelHue.Name;

            this.DrawPreview();
        }

        private void PbHuesMouseMove(object sender, MouseEventArgs e)
        {
            m_x = e.X;
            m_y = e.Y;
        }

        /// <summary>
        /// Computes the current hue index based from the x and y locations of the selection box.
        /// </summary>
        /// <returns>One less than the index of the hue under the box: -1 at the top left corner.</returns>
        private int GetHueIndex()
        {
            if (m_SelBox.Bounds.Y <= 0 && m_SelBox.Bounds.X <= 0)
                return -1;

            int rowsPerColumn = pbHues.Height / 5;
            // Example: a box at (19, 9) gives 29/10*60 + 5/5 = 121, and the caller's +1 picks hue
            // 122, the third swatch of the third column.
            return ((m_SelBox.Bounds.X + 10) / 10 * rowsPerColumn) + ((m_SelBox.Bounds.Y - 4) / 5);
        }

        private void DrawPreview()
        {
            // For the 128-pixel preview, divide is 4, so strip i starts at x = 4*i.
            int divide = pbSelected.Width / 32;
            int x = 0;

            Bitmap bmp = new Bitmap(pbSelected.Width, pbSelected.Height);
            Graphics g = Graphics.FromImage(bmp);

            for (int i = 0; i <= 32; i++)
            {
                using (SolidBrush brush = new SolidBrush(m_SelHue.GetColor(i)))
                    g.FillRectangle(brush, x, 0, divide, pbSelected.Height);
                x += divide;
            }
            g.Dispose();

            // The previous preview is disposed once it is replaced.
            Image old = pbSelected.Image;
            pbSelected.Image = bmp;
            if (old != null)
                old.Dispose();
        }
    }
}
