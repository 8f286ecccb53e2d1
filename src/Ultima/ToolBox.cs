/*
 * Runs a tool window for a house designer. The Tiles tab shows a tree of tile sets loaded from
 * XML. Picking a node lays out thumbnails of that set, and clicking a thumbnail either opens a
 * nested set or makes the entry the designer's tile cursor. The Properties tab shows the
 * designer's selected components and writes Z, hue and hued-flag edits back to every selected one.
 * Owner must be a Core, and Designer must be assigned before any tile or property handler runs,
 * because the handlers use m_Designer and m_Design.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Resources;
using System.Reflection;
using System.Windows.Forms;
using System.ComponentModel;

using Rage.Library;
using Reflector.UserInterface;

namespace Ultima
{
	public class ToolBox : Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label label;
		private System.Windows.Forms.Panel panel;
		private System.Windows.Forms.TextBox TBPos;
		private System.Windows.Forms.TabPage TBTiles;
		private System.Windows.Forms.Splitter splitter;
		private Rage.Library.ComboBoxEx cbSelTiles;
		private System.Windows.Forms.PictureBox PBProp;
		private System.Windows.Forms.NumericUpDown UDZLevel;
		private System.Windows.Forms.Button btHue;
		private System.Windows.Forms.ToolTip toolTip;
		private System.Windows.Forms.PictureBox picTileSet;
		private System.Windows.Forms.TextBox TBID;
		private System.Windows.Forms.Panel panel6;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TabPage TBProps;
		private System.Windows.Forms.Splitter splitter2;
		private System.Windows.Forms.Panel panel5;
		private System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Panel panel4;
		private System.Windows.Forms.TreeView treeView;
		private System.Windows.Forms.ComboBox cbHued;
		private System.Windows.Forms.ImageList imageList;
		public System.Windows.Forms.ToolBarButton tbbVirtualFloor;

		/// <summary>
		/// The set picked in the tree, laid out again on resize. It stays null until a tagged node
		/// is selected.
		/// </summary>
		private TileSet m_ActiveTileSet;
		/// <summary>
		/// Incremented by each SetTileSet call. A layout in progress compares its own number
		/// against this counter to learn that a newer layout has replaced it.
		/// </summary>
		private int m_Layouts;
		/// <summary>
		/// Root of the set tree built from the XML file. It is also handed to the owner to fill its
		/// background menu.
		/// </summary>
		private TileSet m_Root;
	
		/// <summary>
		/// il holds the toolbar icons at the indexes noted where they are added. SelIL holds 16x16
		/// art for the stacked-component combo and is rebuilt on every UpdateProperties.
		/// </summary>
		private ImageList il = new ImageList();
		private ImageList SelIL = new ImageList();
		private CommandBarManager commandBarManager = new CommandBarManager();
		private CommandBar toolBar = new CommandBar(CommandBarStyle.ToolBar);
		private CommandBarContextMenu EntryContextMenu = new CommandBarContextMenu();

        /// <summary>
        /// The entry under the right-click menu, recorded when the menu pops up so the menu item
        /// handlers know which thumbnail was used.
        /// </summary>
        private TileSetEntry tempEntry;
        /// <summary>
        /// Built-in cursor entries whose fields are filled in InitializeCommandBars.
        /// </summary>
        public TileSetEntry m_DestroyTile = new TileSetEntry(0);
        public TileSetEntry m_SelectTile = new TileSetEntry(0);
		public TileSetEntry m_RoofTile = new TileSetEntry(0);
		/// <summary>
		/// Setting this recolors both the thumbnail surface and the scrolling panel behind it, so
		/// the area below the last row matches.
		/// </summary>
		public Color TileSetColor
		{
			get{ return picTileSet.BackColor; }
			set
			{
				picTileSet.BackColor = value;
				panel2.BackColor = value;
			}
		}
        
		public HouseDesigner m_Designer;
		/// <summary>
		/// The setter also caches the designer's design, so m_Design is whatever that design was at
		/// the moment of assignment.
		/// </summary>
		public HouseDesigner Designer
		{
			get{ return m_Designer; }
			set{ m_Designer = value; m_Design = m_Designer.m_Design; }
		}
		public HouseDesign m_Design;
	
        
		/// <summary>
		/// Order matters here. Controls must exist before SelIL is attached, the tree loads before
		/// the owner fills its menu from m_Root, and Owner is set before InitializeCommandBars
		/// because that method pulls items from the owner's design menu.
		/// </summary>
		public ToolBox(Form parent)
		{
            InitializeComponent();

            SelIL.ImageSize = new Size(16,16);
			cbSelTiles.ImageList = SelIL;
			
			SetStyle(ControlStyles.FixedWidth | ControlStyles.FixedHeight, true);

			m_Root = new TileSet(null);
			m_Root.LoadFromXml("Internal/toolbox.xml",treeView);
            
			Owner=parent;
			BringToFront();

			((Core)Owner).FillTileBackGroundMenu(m_Root);

			InitializeCommandBars();
		}	
		
		private void InitializeCommandBars()
		{
			// Images come from the "Images" resource of the calling assembly, and the toolbar
			// buttons below refer to il by the indexes shown.
			ResourceManager im = new ResourceManager( "Images", Assembly.GetCallingAssembly());
			
			il.TransparentColor = Color.Blue;
			il.Images.Add( (Bitmap)im.GetObject( "icon.del" ) );		// 0
			il.Images.Add( (Bitmap)im.GetObject( "icon.down" ) );		// 1
			il.Images.Add( (Bitmap)im.GetObject( "icon.up" ) );			// 2
			il.Images.Add( (Bitmap)im.GetObject( "icon.props" ) );		// 3
			il.Images.Add( (Bitmap)im.GetObject( "icon.virtualfloor" ) );	// 4
			il.Images.Add( (Bitmap)im.GetObject( "icon.cursor" ) );		// 5

			// The destroy and select entries carry no tiles (Count 0). They are told apart only by
			// their Destroy and Select flags.
			m_DestroyTile.BaseIndex		= 0;
			m_DestroyTile.Count			= 0;
			m_DestroyTile.Destroy		= true;
			m_DestroyTile.Select		= false;
			m_DestroyTile.Image			= (Bitmap)im.GetObject( "cursor.del" );

			m_SelectTile.BaseIndex		= 0;
			m_SelectTile.Count			= 0;
			m_SelectTile.Destroy		= false;
			m_SelectTile.Select			= true;
			m_SelectTile.Image			= (Bitmap)im.GetObject( "cursor.select" );

			m_RoofTile.BaseIndex		= 10000;
			m_RoofTile.Count			= 1;
			m_RoofTile.Destroy			= false;
			m_RoofTile.Select			= false;
			m_RoofTile.Image			= (Bitmap)im.GetObject( "tile.roof" );


			toolBar.Items.AddButton(il.Images[5],"Select",new EventHandler(select_Click));
			toolBar.Items.AddButton(il.Images[0],"Destroy",new EventHandler(destroy_Click));
			toolBar.Items.AddSeparator();
			// Tag 0 or 1 selects the direction in ChangeZ_Click.
			toolBar.Items.AddButton(il.Images[1],"Z Value down",new EventHandler(ChangeZ_Click)).Tag=0;
			toolBar.Items.AddButton(il.Images[2],"Z Value up",new EventHandler(ChangeZ_Click)).Tag=1;
			toolBar.Items.AddSeparator();
			// These toolbar items are the owner's own design-menu items, added as they are rather
			// than as new buttons.
			toolBar.Items.Add(((Core)Owner).designMenu.Items[6]);
			toolBar.Items.AddSeparator();
			toolBar.Items.Add(((Core)Owner).designMenu.Items[1]);
			
			commandBarManager.CommandBars.Add(toolBar);
			Controls.Add(commandBarManager);

            // Item order matters, because ContextMenu_PopUp enables or disables the item at index
            // 1, "As Background", for each entry.
            EntryContextMenu.Items.AddButton("Select", new EventHandler(miSelect_Click));
            EntryContextMenu.Items.AddButton("As Background", new EventHandler(miAsBack_Click));
            EntryContextMenu.Popup += new EventHandler(ContextMenu_PopUp);
		}


		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.imageList = new System.Windows.Forms.ImageList(this.components);
			this.cbHued = new System.Windows.Forms.ComboBox();
			this.treeView = new System.Windows.Forms.TreeView();
			this.panel4 = new System.Windows.Forms.Panel();
			this.label4 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.tabControl = new System.Windows.Forms.TabControl();
			this.panel5 = new System.Windows.Forms.Panel();
			this.splitter2 = new System.Windows.Forms.Splitter();
			this.TBProps = new System.Windows.Forms.TabPage();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.panel2 = new System.Windows.Forms.Panel();
			this.panel3 = new System.Windows.Forms.Panel();
			this.panel6 = new System.Windows.Forms.Panel();
			this.TBID = new System.Windows.Forms.TextBox();
			this.picTileSet = new System.Windows.Forms.PictureBox();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.btHue = new System.Windows.Forms.Button();
			this.UDZLevel = new System.Windows.Forms.NumericUpDown();
			this.PBProp = new System.Windows.Forms.PictureBox();
			this.cbSelTiles = new Rage.Library.ComboBoxEx();
			this.splitter = new System.Windows.Forms.Splitter();
			this.TBTiles = new System.Windows.Forms.TabPage();
			this.TBPos = new System.Windows.Forms.TextBox();
			this.panel = new System.Windows.Forms.Panel();
			this.label = new System.Windows.Forms.Label();
			this.panel4.SuspendLayout();
			this.tabControl.SuspendLayout();
			this.panel5.SuspendLayout();
			this.TBProps.SuspendLayout();
			this.panel2.SuspendLayout();
			this.panel3.SuspendLayout();
			this.panel6.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.UDZLevel)).BeginInit();
			this.TBTiles.SuspendLayout();
			this.panel.SuspendLayout();
			this.SuspendLayout();
			// 
			// imageList
			// 
			this.imageList.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// cbHued
			// 
			this.cbHued.Dock = System.Windows.Forms.DockStyle.Top;
			this.cbHued.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbHued.Items.AddRange(new object[] {
														"True",
														"False"});
			this.cbHued.Location = new System.Drawing.Point(1, 61);
			this.cbHued.Name = "cbHued";
			this.cbHued.Size = new System.Drawing.Size(115, 21);
			this.cbHued.TabIndex = 3;
			this.cbHued.SelectedIndexChanged += new System.EventHandler(this.CbHuedSelectedIndexChanged);
			// 
			// treeView
			// 
			this.treeView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.treeView.ImageIndex = -1;
			this.treeView.Location = new System.Drawing.Point(0, 0);
			this.treeView.Name = "treeView";
			this.treeView.SelectedImageIndex = -1;
			this.treeView.Size = new System.Drawing.Size(184, 176);
			this.treeView.TabIndex = 8;
			this.treeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.TreeViewAfterSelect);
			// 
			// panel4
			// 
			this.panel4.Controls.Add(this.label5);
			this.panel4.Controls.Add(this.label4);
			this.panel4.Controls.Add(this.label3);
			this.panel4.Controls.Add(this.label2);
			this.panel4.Controls.Add(this.label);
			this.panel4.Dock = System.Windows.Forms.DockStyle.Left;
			this.panel4.DockPadding.All = 1;
			this.panel4.Location = new System.Drawing.Point(0, 184);
			this.panel4.Name = "panel4";
			this.panel4.Size = new System.Drawing.Size(64, 244);
			this.panel4.TabIndex = 1;
			// 
			// label4
			// 
			this.label4.BackColor = System.Drawing.Color.White;
			this.label4.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.label4.Dock = System.Windows.Forms.DockStyle.Top;
			this.label4.Location = new System.Drawing.Point(1, 61);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(62, 20);
			this.label4.TabIndex = 4;
			this.label4.Text = "Hued";
			this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label5
			// 
			this.label5.BackColor = System.Drawing.Color.White;
			this.label5.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.label5.Dock = System.Windows.Forms.DockStyle.Top;
			this.label5.Location = new System.Drawing.Point(1, 81);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(62, 20);
			this.label5.TabIndex = 5;
			this.label5.Text = "Hue";
			this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// tabControl
			// 
			this.tabControl.Controls.Add(this.TBTiles);
			this.tabControl.Controls.Add(this.TBProps);
			this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl.Location = new System.Drawing.Point(0, 0);
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			this.tabControl.Size = new System.Drawing.Size(192, 454);
			this.tabControl.SizeMode = System.Windows.Forms.TabSizeMode.FillToRight;
			this.tabControl.TabIndex = 9;
			// 
			// panel5
			// 
			this.panel5.Controls.Add(this.btHue);
			this.panel5.Controls.Add(this.cbHued);
			this.panel5.Controls.Add(this.UDZLevel);
			this.panel5.Controls.Add(this.TBPos);
			this.panel5.Controls.Add(this.TBID);
			this.panel5.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel5.DockPadding.All = 1;
			this.panel5.Location = new System.Drawing.Point(67, 184);
			this.panel5.Name = "panel5";
			this.panel5.Size = new System.Drawing.Size(117, 244);
			this.panel5.TabIndex = 3;
			// 
			// splitter2
			// 
			this.splitter2.Dock = System.Windows.Forms.DockStyle.Top;
			this.splitter2.Location = new System.Drawing.Point(0, 176);
			this.splitter2.Name = "splitter2";
			this.splitter2.Size = new System.Drawing.Size(184, 3);
			this.splitter2.TabIndex = 10;
			this.splitter2.TabStop = false;
			// 
			// TBProps
			// 
			this.TBProps.Controls.Add(this.panel5);
			this.TBProps.Controls.Add(this.splitter);
			this.TBProps.Controls.Add(this.panel4);
			this.TBProps.Controls.Add(this.panel3);
			this.TBProps.Location = new System.Drawing.Point(4, 22);
			this.TBProps.Name = "TBProps";
			this.TBProps.Size = new System.Drawing.Size(184, 428);
			this.TBProps.TabIndex = 1;
			this.TBProps.Text = "Properties";
			// 
			// label2
			// 
			this.label2.BackColor = System.Drawing.Color.White;
			this.label2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.label2.Dock = System.Windows.Forms.DockStyle.Top;
			this.label2.Location = new System.Drawing.Point(1, 21);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(62, 20);
			this.label2.TabIndex = 2;
			this.label2.Text = "Position";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label3
			// 
			this.label3.BackColor = System.Drawing.Color.White;
			this.label3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.label3.Dock = System.Windows.Forms.DockStyle.Top;
			this.label3.Location = new System.Drawing.Point(1, 41);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(62, 20);
			this.label3.TabIndex = 3;
			this.label3.Text = "Z-Level";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// panel2
			// 
			this.panel2.AutoScroll = true;
			this.panel2.BackColor = System.Drawing.Color.White;
			this.panel2.Controls.Add(this.picTileSet);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel2.Location = new System.Drawing.Point(0, 176);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(184, 252);
			this.panel2.TabIndex = 7;
			// 
			// panel3
			// 
			this.panel3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panel3.Controls.Add(this.panel6);
			this.panel3.Controls.Add(this.cbSelTiles);
			this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel3.Location = new System.Drawing.Point(0, 0);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(184, 184);
			this.panel3.TabIndex = 0;
			// 
			// panel6
			// 
			this.panel6.Controls.Add(this.PBProp);
			this.panel6.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel6.Location = new System.Drawing.Point(0, 21);
			this.panel6.Name = "panel6";
			this.panel6.Size = new System.Drawing.Size(182, 161);
			this.panel6.TabIndex = 2;
			// 
			// TBID
			// 
			this.TBID.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.TBID.Dock = System.Windows.Forms.DockStyle.Top;
			this.TBID.Location = new System.Drawing.Point(1, 1);
			this.TBID.Name = "TBID";
			this.TBID.ReadOnly = true;
			this.TBID.Size = new System.Drawing.Size(115, 20);
			this.TBID.TabIndex = 0;
			this.TBID.Text = "0";
			this.TBID.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// picTileSet
			// 
			this.picTileSet.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.picTileSet.BackColor = System.Drawing.Color.White;
			this.picTileSet.Location = new System.Drawing.Point(0, 0);
			this.picTileSet.Name = "picTileSet";
			this.picTileSet.Size = new System.Drawing.Size(184, 5);
			this.picTileSet.TabIndex = 5;
			this.picTileSet.TabStop = false;
			// 
			// btHue
			// 
			this.btHue.Dock = System.Windows.Forms.DockStyle.Top;
			this.btHue.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btHue.Location = new System.Drawing.Point(1, 82);
			this.btHue.Name = "btHue";
			this.btHue.Size = new System.Drawing.Size(115, 19);
			this.btHue.TabIndex = 4;
			this.btHue.Click += new System.EventHandler(this.BtHueClick);
			// 
			// UDZLevel
			// 
			this.UDZLevel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.UDZLevel.Dock = System.Windows.Forms.DockStyle.Top;
			this.UDZLevel.Location = new System.Drawing.Point(1, 41);
			this.UDZLevel.Name = "UDZLevel";
			this.UDZLevel.Size = new System.Drawing.Size(115, 20);
			this.UDZLevel.TabIndex = 2;
			this.UDZLevel.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.UDZLevel.ValueChanged += new System.EventHandler(this.UDZLevelValueChanged);
			// 
			// PBProp
			// 
			this.PBProp.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.PBProp.Dock = System.Windows.Forms.DockStyle.Fill;
			this.PBProp.Location = new System.Drawing.Point(0, 0);
			this.PBProp.Name = "PBProp";
			this.PBProp.Size = new System.Drawing.Size(182, 161);
			this.PBProp.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.PBProp.TabIndex = 0;
			this.PBProp.TabStop = false;
			// 
			// cbSelTiles
			// 
			this.cbSelTiles.Dock = System.Windows.Forms.DockStyle.Top;
			this.cbSelTiles.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.cbSelTiles.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbSelTiles.Location = new System.Drawing.Point(0, 0);
			this.cbSelTiles.Name = "cbSelTiles";
			this.cbSelTiles.Size = new System.Drawing.Size(182, 21);
			this.cbSelTiles.TabIndex = 1;
			// 
			// splitter
			// 
			this.splitter.Location = new System.Drawing.Point(64, 184);
			this.splitter.Name = "splitter";
			this.splitter.Size = new System.Drawing.Size(3, 244);
			this.splitter.TabIndex = 2;
			this.splitter.TabStop = false;
			// 
			// TBTiles
			// 
			this.TBTiles.Controls.Add(this.splitter2);
			this.TBTiles.Controls.Add(this.panel2);
			this.TBTiles.Controls.Add(this.panel);
			this.TBTiles.Location = new System.Drawing.Point(4, 22);
			this.TBTiles.Name = "TBTiles";
			this.TBTiles.Size = new System.Drawing.Size(184, 428);
			this.TBTiles.TabIndex = 0;
			this.TBTiles.Text = "Tiles";
			// 
			// TBPos
			// 
			this.TBPos.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.TBPos.Dock = System.Windows.Forms.DockStyle.Top;
			this.TBPos.Location = new System.Drawing.Point(1, 21);
			this.TBPos.Name = "TBPos";
			this.TBPos.ReadOnly = true;
			this.TBPos.Size = new System.Drawing.Size(115, 20);
			this.TBPos.TabIndex = 1;
			this.TBPos.Text = "0, 0";
			this.TBPos.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// panel
			// 
			this.panel.Controls.Add(this.treeView);
			this.panel.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel.Location = new System.Drawing.Point(0, 0);
			this.panel.Name = "panel";
			this.panel.Size = new System.Drawing.Size(184, 176);
			this.panel.TabIndex = 9;
			// 
			// label
			// 
			this.label.BackColor = System.Drawing.Color.White;
			this.label.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.label.Dock = System.Windows.Forms.DockStyle.Top;
			this.label.Location = new System.Drawing.Point(1, 1);
			this.label.Name = "label";
			this.label.Size = new System.Drawing.Size(62, 20);
			this.label.TabIndex = 1;
			this.label.Text = "ID";
			this.label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// ToolBox
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(192, 454);
			this.Controls.Add(this.tabControl);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.MaximizeBox = false;
			this.MaximumSize = new System.Drawing.Size(2000, 2000);
			this.MinimizeBox = false;
			this.Name = "ToolBox";
			this.ShowInTaskbar = false;
			this.Text = "Toolbox";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.ToolBoxClosing);
			this.SizeChanged += new System.EventHandler(this.ToolBoxSizeChanged);
			this.Load += new System.EventHandler(this.ToolBoxLoad);
			this.panel4.ResumeLayout(false);
			this.tabControl.ResumeLayout(false);
			this.panel5.ResumeLayout(false);
			this.TBProps.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.panel3.ResumeLayout(false);
			this.panel6.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.UDZLevel)).EndInit();
			this.TBTiles.ResumeLayout(false);
			this.panel.ResumeLayout(false);
			this.ResumeLayout(false);
		}


        /// <summary>
        /// Places one PictureBox per entry inside picTileSet, left to right with 10-pixel gaps,
        /// wrapping to a new row when the next image would pass the right edge.
        /// </summary>
        public void SetTileSet(TileSet tileSet, bool palette)
        {
            // Numbers this layout, so a layout started by the events below ends this one.
            int layout = ++m_Layouts;
            // The old thumbnails are disposed, which frees their windows; their images belong to
            // the sets and stay.
            for (int i = picTileSet.Controls.Count - 1; i >= 0; i--)
                picTileSet.Controls[i].Dispose();
            picTileSet.Controls.Clear();
            // Scrolling is turned off while thumbnails are added and picTileSet grows, then turned
            // back on after the loop.
            panel2.AutoScroll = false;

            if (tileSet != null)
            {
                int x = 10;
                int y = 10;
                int z = 0;

                for (int i = 0; i < tileSet.Entries.Count; i++)
                {
                    // Lets the UI repaint and handle input while a large set is laid out. This
                    // means other handlers can run in the middle of the loop; once one of them
                    // has laid out a set again, this layout stops.
                    Application.DoEvents();
                    if (layout != m_Layouts)
                        break;
                    PictureBox pb = new PictureBox();
                    // Nested sets and leaf entries both supply a bitmap, and its size becomes the
                    // thumbnail's bounds.
                    Bitmap b = (tileSet.Entries[i] is TileSet) ? ((TileSet)tileSet.Entries[i]).Image : ((TileSetEntry)tileSet.Entries[i]).Image;
                    pb.BackColor = Color.Transparent;
                    pb.Image = b;

                    // Example with width 184 and 44-pixel images: thumbnails go at x=10, 64 and
                    // 118. The next would need 172+44+10=226 > 184, so it wraps to x=10.
                    if (x + b.Width + 10 > picTileSet.Width)
                    {
                        // z is the tallest image in the finished row, so the next row starts 10
                        // pixels below that image.
                        y = y + 10 + z;
                        x = 10;
                        z = 0;
                    }

                    pb.SetBounds(x, y, b.Width, b.Height);
                    pb.Tag = tileSet.Entries[i];
                    // Nested sets open on a click. Leaf entries respond to mouse-up and carry the
                    // entry context menu.
                    if (tileSet.Entries[i] is TileSet)
                        pb.Click += new EventHandler(tileSet_Click);
                    else
                    {
                        pb.MouseUp += new System.Windows.Forms.MouseEventHandler(this.tileEntry_MouseUp);
                        pb.ContextMenu = EntryContextMenu;
                    }
                    if (tileSet.Entries[i] is TileSet)
                        toolTip.SetToolTip(pb, ((TileSet)tileSet.Entries[i]).Name);

                    picTileSet.Controls.Add(pb);

                    x += b.Width;
                    x += 10;

                    if (b.Height > z)
                        z = b.Height;

                    // Height grows row by row so the scrolling panel can reach the last row.
                    picTileSet.Height = y + z + 10;
                    Application.DoEvents();
                }
            }
            panel2.AutoScroll = true;
        }

        /// <summary>
        /// A set whose first entry is a destroy entry works as a tool: it becomes the cursor and is
        /// not opened.
        /// </summary>
        private void tileSet_Click(object sender, EventArgs e)
        {
            PictureBox pb = (PictureBox)sender;
            TileSet set = (TileSet)pb.Tag;
            if (set.Entries.Count > 0 && (set.Entries[0] is TileSetEntry) && ((TileSetEntry)set.Entries[0]).Destroy)
            {
                m_Designer.TileCursor = (TileSetEntry)set.Entries[0];
                return;
            }
            SetTileSet(set, false);
        }

        private void tileEntry_Click(object sender, EventArgs e)
        {
            PictureBox pb = (PictureBox)sender;
            TileSetEntry entry = (TileSetEntry)pb.Tag;
            m_Designer.TileCursor = entry;
        }

        /// <summary>
        /// picTileSet is shrunk first so it does not keep the previous set's height. Only nodes
        /// with a tag carry a TileSet, and the same destroy-entry rule as tileSet_Click applies.
        /// </summary>
        private void TreeViewAfterSelect(object sender, TreeViewEventArgs e)
        {
            TreeNode n = ((TreeView)sender).SelectedNode;
            picTileSet.Height = 1;
            if (n.Tag != null)
            {
                m_ActiveTileSet = (TileSet)n.Tag;
                if (m_ActiveTileSet.Entries.Count > 0 && (m_ActiveTileSet.Entries[0] is TileSetEntry) && ((TileSetEntry)m_ActiveTileSet.Entries[0]).Destroy)
                {
                    m_Designer.TileCursor = (TileSetEntry)m_ActiveTileSet.Entries[0];
                    return;
                }

                SetTileSet(m_ActiveTileSet, true);
            }
        }


		
		/// <summary>
		/// Closing is always cancelled, so the user cannot close this window and the same instance
		/// stays in use.
		/// </summary>
		private void ToolBoxClosing(object sender, CancelEventArgs e)
		{
			e.Cancel = true;
		}

		private void destroy_Click(object sender, EventArgs e)
		{
			m_Designer.TileCursor = m_DestroyTile;
		}

		private void select_Click(object sender, EventArgs e)
		{
			m_Designer.TileCursor = m_SelectTile;
		}
		private void ChangeZ_Click(object sender, EventArgs e)
		{
			// The tag comes from InitializeCommandBars: 0 lowers Z, 1 raises it, and any other
			// value does nothing.
			switch( (int)((CommandBarButton)sender).Tag )
			{
				case 0: m_Designer.ChangeCurrentZ(false); break;
				case 1: m_Designer.ChangeCurrentZ(true); break;
			}
		}
		
		/// <summary>
		/// Only the left button sets the cursor; the right button is left to the context menu.
		/// </summary>
		private void tileEntry_MouseUp(object sender, MouseEventArgs e)
		{
			PictureBox pb = (PictureBox)sender;
			TileSetEntry entry = (TileSetEntry)pb.Tag;

			if( e.Button == MouseButtons.Left)
			{
				m_Designer.TileCursor = entry;
			}
		}

        /// <summary>
        /// SourceControl is the thumbnail that opened the menu. "As Background" is disabled for
        /// entries whose UseAsBack is false.
        /// </summary>
        protected void ContextMenu_PopUp(object sender, EventArgs e)
        {
            CommandBarContextMenu menu = (CommandBarContextMenu)sender;
            PictureBox pb = (PictureBox)menu.SourceControl;
            TileSetEntry entry = (TileSetEntry)pb.Tag;
            EntryContextMenu.Items[1].IsEnabled = entry.UseAsBack;
            tempEntry = entry;
        }

        /// <summary>
        /// Builds the background from the stored entry, turns tiling on, repaints, and asks the
        /// owner to refresh its controls.
        /// </summary>
        private void miAsBack_Click(object sender, EventArgs e)
        {
            m_Designer.GenerateBackGround(tempEntry);
            m_Designer.TileBackground = true;
            m_Designer.Invalidate();
            ((Core)Owner).UpdateControls();
        }

        private void miSelect_Click(object sender, EventArgs e)
        {
            m_Designer.TileCursor = tempEntry;
            m_Designer.Invalidate();
        }

		private void ToolBoxLoad(object sender, EventArgs e)
		{
		
		}
		
		/// <summary>
		/// Shows the first selected component. When exactly one is selected, it also lists every
		/// component stacked in that cell at the current level, so the user can switch to another
		/// one.
		/// </summary>
		public void UpdateProperties()
		{
			// Detached while the list is rebuilt so that setting SelectedIndex below does not fire
			// the handler, which would clear the selection and call back into this method. The Z
			// and hue flag handlers are detached too, so showing the first piece's values writes
			// nothing to the selected pieces.
			cbSelTiles.SelectedIndexChanged -= new EventHandler(this.CbSelTilesSelectedIndexChanged);
			UDZLevel.ValueChanged -= new EventHandler(this.UDZLevelValueChanged);
			cbHued.SelectedIndexChanged -= new EventHandler(this.CbHuedSelectedIndexChanged);
			ArrayList list = m_Designer.SelectedHC;

			cbSelTiles.Items.Clear();
			SelIL.Images.Clear();

			btHue.Enabled = (list.Count>0);
			cbHued.Enabled = (list.Count>0);

			if (list.Count > 0)
			{
				HouseComponent pc = (HouseComponent)list[0];

				if (list.Count == 1)
				{
					// Components is indexed by X, then Y, then level, and each cell holds an
					// ordered list of stacked components.
					ArrayList vector = m_Design.Components[pc.X][pc.Y][ m_Designer.Level ];
					
					for (int i = 0; i < vector.Count; i++ )
					{
						HouseComponent c = (HouseComponent)vector[i];
						
						SelIL.Images.Add( Art.GetStatic( c.Index )  );

						ComboBoxExItem item = new ComboBoxExItem();
						item.ImageIndex = SelIL.Images.Count - 1;
						// Items are numbered from 1 in stack order; for example, the second
						// component with index 1234 shows as "2: 1234".
						item.Text = String.Format( "{0}: {1}", ( i+1 ), c.Index );
						item.Tag = c;
						
						cbSelTiles.Items.Add( item );

						// A stacked component flagged Selected replaces pc for the fields below
						// and becomes the combo's choice. If several are flagged, the last one
						// wins.
						if (c.Selected) 
						{
							pc = c;
							cbSelTiles.SelectedIndex = cbSelTiles.Items.Count - 1;
						}
					}
				}

				PBProp.Image = Art.GetStatic( pc.Index );
				
				// A hue of -1 or less means no hue, which shows a transparent button with no text.
				btHue.BackColor = (pc.Hue > -1) ? Hues.List[ pc.Hue ].GetColor( 23 ) : Color.Transparent;
				btHue.Text = (pc.Hue > -1) ? String.Format( "{0}", pc.Hue ) : "";

				// The items are "True" then "False", so index 0 means hued.
				cbHued.SelectedIndex = (pc.Hued) ? 0 : 1;

				if (list.Count > 1)
				{
					TBID.Text = "Multiselect";
					TBPos.Text = "Multiselect";
				}
				else
				{
					TBID.Text = String.Format( "{0}", pc.Index );
					TBPos.Text = String.Format( "{0}, {1}", pc.X, pc.Y );
				}

				UDZLevel.Enabled = true;
				// Z is bounded by the current level's LevelZ and the next level's, so LevelZ needs
				// an entry at Level + 1.
				UDZLevel.Maximum = m_Design.LevelZ[ m_Designer.Level + 1];
				UDZLevel.Minimum = m_Design.LevelZ[ m_Designer.Level ];
				UDZLevel.Value = pc.Z;
			}
			else
			{
				btHue.BackColor = Color.Transparent;
                PBProp.Image = null;

				TBID.Text = "0";
				TBPos.Text = "0, 0";

				// With nothing selected, the range collapses to 0 and the control is disabled.
				UDZLevel.Maximum = 0;
				UDZLevel.Minimum = 0;
				UDZLevel.Value = 0;
				UDZLevel.Enabled = false;

			}
			// Reattached only after the controls reflect the current selection, so from here on
			// only user picks reach the handlers.
			cbSelTiles.SelectedIndexChanged += new EventHandler(this.CbSelTilesSelectedIndexChanged);
			UDZLevel.ValueChanged += new EventHandler(this.UDZLevelValueChanged);
			cbHued.SelectedIndexChanged += new EventHandler(this.CbHuedSelectedIndexChanged);
		}

		/// <summary>
		/// Writes the same Z to every selected component, repaints, and marks the design as
		/// modified.
		/// </summary>
		private void UDZLevelValueChanged(object sender, EventArgs e)
		{
			ArrayList list = m_Designer.SelectedHC;

			if (list.Count > 0)
			{
				for (int i = 0; i < list.Count; i++)
				{
					((HouseComponent)list[i]).Z = Convert.ToInt32(UDZLevel.Value);
				}
				m_Designer.Invalidate();
				m_Design.isModified = true;
				((Core)Owner).UpdateControls();
			}
		}

		/// <summary>
		/// Lays the set out again so rows wrap to the new width. The layout counter in SetTileSet
		/// ends any earlier pass still running.
		/// </summary>
		private void ToolBoxSizeChanged(object sender, EventArgs e)
		{
			if (m_ActiveTileSet != null)
				SetTileSet(m_ActiveTileSet, true);
		}

		/// <summary>
		/// The chosen hue is applied to each selected component; cancelling the dialog changes
		/// nothing. The picker is disposed either way.
		/// </summary>
		private void BtHueClick(object sender, EventArgs e)
		{
			HuePickerForm hf = new HuePickerForm();
			hf.LoadHues();
			
			if (hf.ShowDialog() == DialogResult.OK)
			{
				ArrayList list = m_Designer.SelectedHC;

				if (list.Count > 0)
				{
					for (int i = 0; i < list.Count; i++)
					{
						((HouseComponent)list[i]).Hue = hf.SelectedHue.Index;
						btHue.BackColor = hf.SelectedHue.GetColor( 27 );
						btHue.Text =  String.Format( "{0}", hf.SelectedHue.Index );

					}
				}
				m_Designer.Invalidate();
			}
			hf.Dispose();
		}

		/// <summary>
		/// Index 0 ("True") sets Hued on every selected component, and any other index clears it.
		/// </summary>
		private void CbHuedSelectedIndexChanged(object sender, EventArgs e)
		{
			ArrayList list = m_Designer.SelectedHC;

			if (list.Count > 0)
			{
				for (int i = 0; i < list.Count; i++)
				{
					((HouseComponent)list[i]).Hued = (cbHued.SelectedIndex == 0);
				}
			}
			m_Designer.Invalidate();
		}

		/// <summary>
		/// Replaces the whole selection with the one component picked from the stack, then rebuilds
		/// the tab. This does not recurse, because UpdateProperties detaches this handler while it
		/// sets the combo.
		/// </summary>
		private void CbSelTilesSelectedIndexChanged(object sender, EventArgs e)
		{
			ArrayList list = m_Designer.SelectedHC;

			for (int i = 0; i < list.Count; i++)
			{
				HouseComponent c = (HouseComponent)list[i];
				c.Selected = false;
			}
			m_Designer.SelectedHC.Clear();

			HouseComponent sc = (HouseComponent)((ComboBoxExItem)cbSelTiles.SelectedItem).Tag;

			m_Designer.SelectedHC.Add( sc );
			sc.Selected = true;

			UpdateProperties();
			m_Designer.Invalidate();
		}

	}
}
