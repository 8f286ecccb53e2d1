/*
 * Lists every multi that has tiles by its index, and on selection shows its image with a tile
 * count, a floor estimate and whether it has a foundation. LoadMultis fills the list first; each
 * selection then reloads the chosen multi by the index in its item text. After the dialog closes,
 * callers read MultiIndex and Foundation, the latter true only when the checkbox was both enabled
 * and ticked.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Ultima
{
    public delegate void DesignEventHandler(object sender, System.EventArgs e);

    public class MultiForm : Form
    {
        private PictureBox pbPreview;
        private Button btCancel;
        private Label lbTiles;
        private Panel panel;
        private Button btImport;
        private ListBox MultiList;
        private CheckBox cbFoundation;
        private Splitter splitter;

        private int m_ID;
        public int MultiIndex { get { return m_ID; } }
        public bool Foundation { get { return cbFoundation.Enabled && cbFoundation.Checked; } }

        public MultiForm()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.splitter = new System.Windows.Forms.Splitter();
            this.cbFoundation = new System.Windows.Forms.CheckBox();
            this.MultiList = new System.Windows.Forms.ListBox();
            this.btImport = new System.Windows.Forms.Button();
            this.panel = new System.Windows.Forms.Panel();
            this.lbTiles = new System.Windows.Forms.Label();
            this.btCancel = new System.Windows.Forms.Button();
            this.pbPreview = new System.Windows.Forms.PictureBox();
            this.panel.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitter
            // 
            this.splitter.Location = new System.Drawing.Point(152, 0);
            this.splitter.Name = "splitter";
            this.splitter.Size = new System.Drawing.Size(3, 488);
            this.splitter.TabIndex = 1;
            this.splitter.TabStop = false;
            // 
            // cbFoundation
            // 
            this.cbFoundation.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cbFoundation.Enabled = false;
            this.cbFoundation.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cbFoundation.Location = new System.Drawing.Point(280, 496);
            this.cbFoundation.Name = "cbFoundation";
            this.cbFoundation.Size = new System.Drawing.Size(144, 24);
            this.cbFoundation.TabIndex = 4;
            this.cbFoundation.Text = "Import with Foundation";
            // 
            // MultiList
            // 
            this.MultiList.Dock = System.Windows.Forms.DockStyle.Left;
            this.MultiList.Location = new System.Drawing.Point(0, 0);
            this.MultiList.Name = "MultiList";
            this.MultiList.Size = new System.Drawing.Size(152, 485);
            this.MultiList.TabIndex = 0;
            this.MultiList.SelectedIndexChanged += new System.EventHandler(this.MultiListSelectedIndexChanged);
            // 
            // btImport
            // 
            this.btImport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btImport.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btImport.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btImport.Location = new System.Drawing.Point(432, 496);
            this.btImport.Name = "btImport";
            this.btImport.TabIndex = 1;
            this.btImport.Text = "Import";
            // 
            // panel
            // 
            this.panel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel.Controls.Add(this.pbPreview);
            this.panel.Controls.Add(this.splitter);
            this.panel.Controls.Add(this.MultiList);
            this.panel.Location = new System.Drawing.Point(0, 0);
            this.panel.Name = "panel";
            this.panel.Size = new System.Drawing.Size(608, 488);
            this.panel.TabIndex = 0;
            // 
            // lbTiles
            // 
            this.lbTiles.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lbTiles.Location = new System.Drawing.Point(8, 498);
            this.lbTiles.Name = "lbTiles";
            this.lbTiles.Size = new System.Drawing.Size(256, 16);
            this.lbTiles.TabIndex = 3;
            // 
            // btCancel
            // 
            this.btCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btCancel.Location = new System.Drawing.Point(520, 496);
            this.btCancel.Name = "btCancel";
            this.btCancel.TabIndex = 2;
            this.btCancel.Text = "Cancel";
            // 
            // pbPreview
            // 
            this.pbPreview.BackColor = System.Drawing.Color.White;
            this.pbPreview.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pbPreview.Location = new System.Drawing.Point(155, 0);
            this.pbPreview.Name = "pbPreview";
            this.pbPreview.Size = new System.Drawing.Size(453, 488);
            this.pbPreview.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pbPreview.TabIndex = 2;
            this.pbPreview.TabStop = false;
            // 
            // MultiForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(608, 526);
            this.Controls.Add(this.cbFoundation);
            this.Controls.Add(this.lbTiles);
            this.Controls.Add(this.btCancel);
            this.Controls.Add(this.btImport);
            this.Controls.Add(this.panel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.MinimizeBox = false;
            this.Name = "MultiForm";
            this.ShowInTaskbar = false;
            this.Text = "Import MULTI";
            this.panel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Loads all multis.
        /// Will not load empty multis.
        /// </summary>
        public void LoadMultis()
        {
            int i = 0;

            MultiComponentList mcl = Multis.Load(0);
            
            // Reads the stream again each pass; the loop ends once the multi just listed has read
            // the stream to its end.
            for (System.IO.Stream s = Multis.FileIndex.Stream; ; s = Multis.FileIndex.Stream)
            {
                // Multis without tiles are skipped, so list positions can differ from multi
                // indices; the item text keeps the index.
                if (mcl.Tiles.GetLength(0) > 0)
                    MultiList.Items.AddRange(new object[] { string.Format("{0}", i) });

                if (s.Length <= s.Position)
                    break;
                i++;
                mcl = Multis.Load(i);
            }
        }

        private void MultiListSelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Parsing the item text recovers the multi index even after empty multis were skipped.
            int idx = Convert.ToInt32(MultiList.SelectedItem.ToString());
            m_ID = idx;

            MultiComponentList mcl = Multis.Load(idx);

            pbPreview.Image = mcl.GetImage();
            DisplayData(mcl);
        }

        private void DisplayData(MultiComponentList mcl)
        {
            // high starts at 0, so tiles with negative Z never raise it.
            int count = 0, high = 0, floors = 0;
            bool foundation = false;

            for (int x = 0; x < mcl.Width; x++)
            {
                for (int y = 0; y < mcl.Height; y++)
                {
                    Tile[] tiles = mcl.Tiles[x][y];

                    // A cell can hold several tiles; all of them are counted.
                    count += tiles.Length;

                    for (int i = 0; i < tiles.Length; i++)
                    {
                        if (tiles[i].Z > high)
                            high = tiles[i].Z;

                        // Any tile at Z exactly 7 marks the multi as having a foundation.
                        if (tiles[i].Z == 7 && !foundation)
                            foundation = true;
                    }
                }
            }

            // A floor starts at heights 20, 40 and 60, as a design's levels do; anything from 80
            // upward also gives 5 floors.
            if (high == 0)
                floors = 1;
            else if (high < 20 && high > 0)
                floors = 2;
            else if (high < 40 && high >= 20)
                floors = 3;
            else if (high < 60 && high >= 40)
                floors = 4;
            else if (high < 80 && high >= 60)
                floors = 5;
            else
                floors = 5;

            // Only multis with a foundation get the checkbox enabled and ticked, which keeps
            // Foundation false for the rest.
            cbFoundation.Enabled = cbFoundation.Checked = foundation;
            // Example: 120 tiles whose highest Z is 45, one of them at Z 7, give "120 Tiles, 4
            // Floors with Foundation".
            lbTiles.Text = string.Format("{0} Tiles, {1} Floor{2} {3}",
                count, floors, (floors > 1 ? "s" : ""), (foundation ? "with Foundation" : ""));
        }
    }
}
