/*
 * Runs the main MDI window of a house design editor. It shows a splash screen, builds the menu
 * bar, toolbar and context menu, loads saved settings, and then opens house designers as MDI
 * children that share one tool box. Menu and toolbar handlers act on ActiveDesigner, which
 * CoreMdiChildActivate keeps pointed at the focused designer. UpdateControls then matches enabled
 * states, level checks, status bar text and the autosave timer to that designer and to
 * MdiChildCount. Settings live in a small binary file that WriteConfig writes and LoadConfig reads
 * in the same field order. Two timers synchronized to the form drive periodic autosave and
 * short-lived status bar messages.
 */
using System;
using System.Resources;
using System.Reflection;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Timers;
using Reflector.UserInterface;

namespace Ultima
{
	public class Core : System.Windows.Forms.Form
	{
		#region Designer Vars

		private System.Windows.Forms.StatusBar statusBar;
		private System.Windows.Forms.StatusBarPanel sbpSize;
		private System.Windows.Forms.MenuItem miExit;
		private System.Windows.Forms.StatusBarPanel sbpModified;
		/// <summary>
		/// Fires the autosave pass. It stays disabled until UpdateControls sees a positive
		/// m_Autosave, and only then gets an interval in minutes and its Elapsed handler.
		/// </summary>
		private System.Timers.Timer TIAutoSave;
		private System.Windows.Forms.ToolBarButton tbSeperator1;
		private System.Windows.Forms.StatusBarPanel sbpPosition;
		/// <summary>
		/// One-shot timer, five seconds long, that puts back the status bar text replaced by
		/// StartStatusBarTI.
		/// </summary>
		private System.Timers.Timer TIStatusBar;
		private System.Windows.Forms.StatusBarPanel sbpFileName;
		private System.Windows.Forms.MenuItem menuItem;
		private System.Windows.Forms.OpenFileDialog openDialog;
		private System.Windows.Forms.StatusBarPanel sbpTiles;
		/// <summary>
		/// Text that sbpFileName showed before the current timed message, restored by
		/// TIStatusBarElapsed.
		/// </summary>
		private string OldStatusBarText;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Images are added in a fixed order, and the command bars pick them by index: 0 new, 1
		/// open, 2 save, 3 options, 4 build, 5 virtual floor, 6 properties, 7 about.
		/// </summary>
		private System.Windows.Forms.ImageList il = new System.Windows.Forms.ImageList();

		/// <summary>
		/// Hosts both command bars, and gets first look at key messages in ProcessCmdKey so the
		/// menu shortcuts work.
		/// </summary>
		private CommandBarManager commandBarManager = new CommandBarManager();

		private CommandBar menuBar = new CommandBar(CommandBarStyle.Menu);
		private CommandBar toolBar = new CommandBar(CommandBarStyle.ToolBar);

		private CommandBarMenu fileMenu;
		public CommandBarMenu designMenu;
		private CommandBarMenu levelMenu;
		private CommandBarMenu exportMenu;
		private CommandBarMenu backGroundMenu;
		private CommandBarMenu tileBackGroundMenu;
		/// <summary>
		/// Shares item objects with the File and Design menus rather than copying them, so it shows
		/// the same Save, Properties and Background entries.
		/// </summary>
		public CommandBarContextMenu DesignerContextMenu = new CommandBarContextMenu();
		private CommandBarMenu RGBBackMenu;
		private CommandBarMenu ImportMenu;

		private System.Windows.Forms.ColorDialog cd = new System.Windows.Forms.ColorDialog();

		private string m_ServerPrefix;
		public string ServerPrefix
		{
			get { return m_ServerPrefix; }
		}
		/// <summary>
		/// Autosave period in minutes. LoadConfig sets -1 when no config file exists, and
		/// UpdateControls treats any value of 0 or below as off.
		/// </summary>
		private int m_Autosave;

		/// <summary>
		/// Created once by CreateToolBox and kept for the life of the form. It is hidden rather
		/// than closed when no designer is open.
		/// </summary>
		public Form m_ToolBox;
		/// <summary>
		/// Count of open designers as reported through UpdateChildCount. Most enabled and visible
		/// states in UpdateControls test it for being above zero.
		/// </summary>
		private int MdiChildCount;
		/// <summary>
		/// Last HouseDesigner that was activated. Nearly every menu handler calls through it.
		/// </summary>
		private HouseDesigner ActiveDesigner;
		private static string Version = "House Builder RC 13";
		private static string ShortVersion = "Release Candidate 13";

		#endregion

		#region Constructor and Destructor

		#region Core()

		/// <summary>
		/// Builds the form in a fixed order. Components and command bars come first, then the
		/// hidden tool box, then the config, because LoadConfig writes straight into the tool box's
		/// colour and dock.
		/// </summary>
		public Core()
		{
			SplashScreen.SetStatusText("Initialize...");
			// Lets the splash screen repaint its new status text before the next slow step blocks
			// the UI thread.
			Application.DoEvents();

			InitializeComponent();

            m_ToolBox = null;
            MdiChildCount = 0;

			InitializeCommandBars();

			SplashScreen.SetStatusText("Loading Toolbox...");
			Application.DoEvents();

			// Passing true creates the tool box without showing it. It is shown later, when the
			// first design is opened.
			CreateToolBox(true);

			SplashScreen.SetStatusText("Loading config...");
			Application.DoEvents();

			LoadConfig();

			//Core is loaded >>>> close splash and activate core
			if (SplashScreen.SplashForm != null)
				SplashScreen.SplashForm.Owner = this;

			// Setting the splash screen's Owner to this form just above keeps it in front of the
			// maximized form until CloseForm removes it.
			WindowState = System.Windows.Forms.FormWindowState.Maximized;
			Activate();
			BringToFront();
			
			SplashScreen.CloseForm();

		}

		#endregion

		#region Main()

		/// <summary>
		/// Windows Forms dialogs and the clipboard need a single-threaded apartment on the UI
		/// thread.
		/// </summary>
		[STAThread]
		public static void Main(string[] args)
		{
			Application.EnableVisualStyles();

			//show splash
			SplashScreen.ShowSplashScreen();
			// The splash screen is shown before Core is built, so it stays visible through the
			// constructor's loading steps, and the constructor closes it.
			Application.DoEvents();

			//load core
			Application.Run(new Core());
		}

		#endregion

		#region Dispose()

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
				{
					components.Dispose();
				}
			}

			// Always called, so the base form frees its own controls whether or not disposing is
			// true.
			base.Dispose( disposing );
		}

		#endregion

		#endregion

		#region CommandBar

		#region Init

		private void InitializeCommandBars()
		{
			// Loads the icon bitmaps from the "Images" resource set of the calling assembly. The
			// casts assume every named entry is present with that type.
			ResourceManager rm = new ResourceManager( "Images", Assembly.GetCallingAssembly());

			// Blue pixels in the icons are drawn as transparent.
			il.TransparentColor = System.Drawing.Color.Blue;

			il.Images.Add((Bitmap)rm.GetObject("icon.new"));
			il.Images.Add((Bitmap)rm.GetObject("icon.open"));
			il.Images.Add((Bitmap)rm.GetObject("icon.save"));
			il.Images.Add((Bitmap)rm.GetObject("icon.options"));
			il.Images.Add((Bitmap)rm.GetObject("icon.build"));
			il.Images.Add((Bitmap)rm.GetObject("icon.virtualfloor"));
			il.Images.Add((Bitmap)rm.GetObject("icon.props"));
			il.Images.Add((Bitmap)rm.GetObject("icon.about"));
			il.Images.Add((Icon)rm.GetObject("icon.main"));

			this.Icon = (Icon)rm.GetObject("icon.main");

			// Each button object is created once and then added to the toolbar, the File menu and
			// sometimes the Design or context menu. Enabling it through one list therefore affects
			// it everywhere it appears.
			CommandBarButton		commandNew = new CommandBarButton(il.Images[0], "&New Design", new System.EventHandler(this.miNewDesign_Click ), Keys.Control | Keys.N );
			CommandBarButton		commandOpen = new CommandBarButton(il.Images[1], "&Open Design", new System.EventHandler(this.miLoadDesign_Click ), Keys.Control | Keys.O );
			CommandBarButton		commandSave = new CommandBarButton(il.Images[2], "&Save Design", new System.EventHandler(this.miSave_Click ), Keys.Control | Keys.S );

			CommandBarButton		commandConfig = new CommandBarButton(il.Images[3], "O&ptions", new System.EventHandler(this.miConfig_Click));
			CommandBarButton		commandBuild = new CommandBarButton(il.Images[4], "&Build", new System.EventHandler(this.miBuild_Click ), Keys.Control | Keys.B );

			// Save and Build start disabled, because no design is open. UpdateControls turns them
			// on once a designer exists.
			commandSave.IsEnabled = false;
			commandBuild.IsEnabled = false;

			// Toolbar positions matter: UpdateControls reads Items[2] as Save and Items[6] as
			// Build. The separators take positions 3 and 5.
			toolBar.Items.Add( commandNew );
			toolBar.Items.Add( commandOpen );
			toolBar.Items.Add( commandSave );
			toolBar.Items.AddSeparator();
			toolBar.Items.Add(commandConfig);
			toolBar.Items.AddSeparator();
			toolBar.Items.Add(commandBuild);

			fileMenu = menuBar.Items.AddMenu( "&File" );
			fileMenu.Items.Add( commandNew );
			fileMenu.Items.Add( commandOpen );
			fileMenu.Items.Add( commandSave );
			fileMenu.Items.AddSeparator();
				// The Tag of each import entry picks the branch in Import_Click: 0 opens the multi
				// picker, 1 opens a text file.
				ImportMenu = fileMenu.Items.AddMenu("Import");
					(ImportMenu.Items.AddButton("Multi", new System.EventHandler(this.Import_Click))).Tag = 0;
					(ImportMenu.Items.AddButton("Multi text file", new System.EventHandler(this.Import_Click))).Tag = 1;

			// File menu positions so far: 0 New, 1 Open, 2 Save, 3 separator, 4 Import, 5
			// separator. That makes the Render Image button position 6, which UpdateControls
			// enables through fileMenu.Items[6].
			fileMenu.Items.AddSeparator();
			(fileMenu.Items.AddButton("Render Image", new System.EventHandler(this.Render_Click))).IsEnabled = false;
				// Export Tags match Export_Click: 0 writes a RunUO script, 1 a multi text file.
				exportMenu = fileMenu.Items.AddMenu("Export");
					(exportMenu.Items.AddButton("RunUO script", new System.EventHandler(this.Export_Click))).Tag = 0;
					(exportMenu.Items.AddButton("Multi Text file", new System.EventHandler(this.Export_Click))).Tag = 1;
						
			fileMenu.Items.AddSeparator();
			fileMenu.Items.Add( commandConfig );
			fileMenu.Items.AddSeparator();
			fileMenu.Items.AddButton( "Exit", new System.EventHandler(this.miExit_Click) );

			exportMenu.IsEnabled = false;

			designMenu= menuBar.Items.AddMenu( "&Design" );
			// The whole Design menu stays hidden until UpdateControls sees at least one open
			// designer.
			designMenu.IsVisible = false;			
				levelMenu= designMenu.Items.AddMenu( "&Level" );
					levelMenu.Items.AddCheckBox("Foundation", Keys.F1);
					levelMenu.Items.AddCheckBox("1st Floor", Keys.F2 );
					levelMenu.Items.AddCheckBox("2nd Floor", Keys.F3 );
					levelMenu.Items.AddCheckBox("3rd Floor", Keys.F4 );
					levelMenu.Items.AddCheckBox("4th Floor", Keys.F5 );
					levelMenu.Items.AddCheckBox("Roof", Keys.F6 );
		
					((CommandBarCheckBox)(levelMenu.Items[0])).Click += new EventHandler(this.miLevelChange_Click);
					((CommandBarCheckBox)(levelMenu.Items[1])).Click += new EventHandler(this.miLevelChange_Click);
					((CommandBarCheckBox)(levelMenu.Items[2])).Click += new EventHandler(this.miLevelChange_Click);
					((CommandBarCheckBox)(levelMenu.Items[3])).Click += new EventHandler(this.miLevelChange_Click);
					((CommandBarCheckBox)(levelMenu.Items[4])).Click += new EventHandler(this.miLevelChange_Click);
					((CommandBarCheckBox)(levelMenu.Items[5])).Click += new EventHandler(this.miLevelChange_Click);

					// Each Tag is the level number. miLevelChange_Click passes it to ChangeLevel,
					// and UpdateControls checks the box whose number equals ActiveDesigner.Level.
					levelMenu.Items[0].Tag = 0;
					levelMenu.Items[1].Tag = 1;
					levelMenu.Items[2].Tag = 2;
					levelMenu.Items[3].Tag = 3;
					levelMenu.Items[4].Tag = 4;
					levelMenu.Items[5].Tag = 5;

				// This checkbox is Design menu position 1, which UpdateControls ticks from
				// ActiveDesigner.DrawVirtualFloor.
				CommandBarItem command = designMenu.Items.AddCheckBox(il.Images[5], "Draw Virtual Floor", Keys.F12 );
					command.Click += new EventHandler(this.miDrawVirtualFloor_Click);

			designMenu.Items.AddSeparator();
			designMenu.Items.AddButton( "Clear", new System.EventHandler(this.miClear_Click) );
			designMenu.Items.AddButton( "Rebuild Foundation", new System.EventHandler(this.miReBuildFoundation_Click) );
			designMenu.Items.AddSeparator();
			designMenu.Items.AddButton( il.Images[6], "Properties", new System.EventHandler(this.miDesignProperties_Click) );
			designMenu.Items.AddSeparator();
				// Design menu positions: 0 Level, 1 virtual floor, 2 separator, 3 Clear, 4 Rebuild
				// Foundation, 5 separator, 6 Properties, 7 separator, 8 Background. The context
				// menu below takes Items[6], the Properties button.
				backGroundMenu = designMenu.Items.AddMenu( "Background" );
				RGBBackMenu = backGroundMenu.Items.AddMenu( "RGB Color" );
					RGBBackMenuAddColor( Color.Silver, "Silver");
					RGBBackMenuAddColor( Color.Black, "Black");
					RGBBackMenuAddColor( Color.Blue, "Blue");
					RGBBackMenuAddColor( Color.Red, "Red");
					RGBBackMenuAddColor( Color.Yellow, "Yellow");
					RGBBackMenu.Items.AddSeparator();
					RGBBackMenu.Items.AddButton ( "Costume...", new EventHandler(CustomColor_Click));
				// Starts empty. FillTileBackGroundMenu adds one entry for each background in a
				// tile set.
				tileBackGroundMenu = backGroundMenu.Items.AddMenu( "Tile" );

			designMenu.Items.AddSeparator();
			designMenu.Items.Add( commandBuild );
			designMenu.Items.AddButton("Build Quick", new System.EventHandler(this.miBuildQuick_Click) );

			// Refreshes checks and enabled states each time the Design menu opens, so they match
			// the designer focused at that moment.
			designMenu.DropDown += new System.EventHandler(this.Menu_DropDown);

			CommandBarMenu helpMenu = menuBar.Items.AddMenu( "&Help" );
			helpMenu.Items.AddButton( il.Images[7], "About...", new System.EventHandler(this.miAbout_Click) );

			DesignerContextMenu.Items.Add(commandSave);
			DesignerContextMenu.Items.AddSeparator();
			DesignerContextMenu.Items.Add(designMenu.Items[6]);
			DesignerContextMenu.Items.Add(backGroundMenu);

			commandBarManager.CommandBars.Add( menuBar );
			commandBarManager.CommandBars.Add( toolBar );
			this.Controls.Add(commandBarManager);
		}

		#endregion

		#region Components

		/// <summary>
		/// Form designer layout. The status bar panels show, left to right, tile count, size,
		/// modified flag, file path (which takes the spare width) and cursor position.
		/// </summary>
		private void InitializeComponent()
		{
			this.sbpTiles = new System.Windows.Forms.StatusBarPanel();
			this.openDialog = new System.Windows.Forms.OpenFileDialog();
			this.menuItem = new System.Windows.Forms.MenuItem();
			this.sbpFileName = new System.Windows.Forms.StatusBarPanel();
			this.TIStatusBar = new System.Timers.Timer();
			this.sbpPosition = new System.Windows.Forms.StatusBarPanel();
			this.tbSeperator1 = new System.Windows.Forms.ToolBarButton();
			this.TIAutoSave = new System.Timers.Timer();
			this.sbpModified = new System.Windows.Forms.StatusBarPanel();
			this.miExit = new System.Windows.Forms.MenuItem();
			this.sbpSize = new System.Windows.Forms.StatusBarPanel();
			this.statusBar = new System.Windows.Forms.StatusBar();
			((System.ComponentModel.ISupportInitialize)(this.sbpTiles)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sbpFileName)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.TIStatusBar)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sbpPosition)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.TIAutoSave)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sbpModified)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sbpSize)).BeginInit();
			this.SuspendLayout();
			// 
			// sbpTiles
			// 
			this.sbpTiles.Alignment = System.Windows.Forms.HorizontalAlignment.Center;
			this.sbpTiles.Width = 80;
			// 
			// openDialog
			// 
			this.openDialog.DefaultExt = "uoh";
			this.openDialog.Filter = "House Design Files (*.uoh)|*.uoh";
			this.openDialog.Title = "Open Design";
			// 
			// menuItem
			// 
			this.menuItem.Index = -1;
			this.menuItem.Text = "-";
			// 
			// sbpFileName
			// 
			this.sbpFileName.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			this.sbpFileName.Width = 466;
			// 
			// TIStatusBar
			// 
			this.TIStatusBar.Interval = 5000;
			this.TIStatusBar.SynchronizingObject = this;
			// 
			// sbpPosition
			// 
			this.sbpPosition.Alignment = System.Windows.Forms.HorizontalAlignment.Center;
			this.sbpPosition.Width = 80;
			// 
			// tbSeperator1
			// 
			this.tbSeperator1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// TIAutoSave
			// 
			this.TIAutoSave.Interval = 1000;
			this.TIAutoSave.SynchronizingObject = this;
			// 
			// sbpModified
			// 
			this.sbpModified.Alignment = System.Windows.Forms.HorizontalAlignment.Center;
			this.sbpModified.Width = 70;
			// 
			// miExit
			// 
			this.miExit.Index = -1;
			this.miExit.Text = "";
			// 
			// sbpSize
			// 
			this.sbpSize.Alignment = System.Windows.Forms.HorizontalAlignment.Center;
			this.sbpSize.Width = 80;
			// 
			// statusBar
			// 
			this.statusBar.Location = new System.Drawing.Point(0, 551);
			this.statusBar.Name = "statusBar";
			this.statusBar.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																						 this.sbpTiles,
																						 this.sbpSize,
																						 this.sbpModified,
																						 this.sbpFileName,
																						 this.sbpPosition});
			this.statusBar.Size = new System.Drawing.Size(792, 22);
			this.statusBar.TabIndex = 2;
			// 
			// Core
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(792, 573);
			this.Controls.Add(this.statusBar);
			this.IsMdiContainer = true;
			this.Name = Version;
			this.Text = Version;
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.MdiChildActivate += new System.EventHandler(this.CoreMdiChildActivate);
			((System.ComponentModel.ISupportInitialize)(this.sbpTiles)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sbpFileName)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.TIStatusBar)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sbpPosition)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.TIAutoSave)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sbpModified)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sbpSize)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		#endregion

		#region Designer

		#region toolbar events

		private void miNewDesign_Click(object sender, System.EventArgs e)
		{
		
			// The dialog is disposed at the end whether or not the user confirmed.
			NewDesigner newdesigner = new NewDesigner(this);
			DialogResult result = newdesigner.ShowDialog();

			if (result == DialogResult.OK)
			{
				bool	HasFoundation = newdesigner.HasFoundation;
				bool	BuildF;

				// Building a foundation is only possible when the design has one. For example,
				// HasFoundation false forces BuildF false, whatever the dialog's other box says.
				if(HasFoundation == true)
					BuildF = newdesigner.BuildFoundation;
				else
					BuildF = false;
				
				// The count is raised before the designer is shown, so the UpdateControls run by
				// CoreMdiChildActivate when the new designer is activated already sees at least
				// one child.
				UpdateChildCount(true);

				CreateToolBox(false);

				HouseDesigner Designer = new HouseDesigner( new HouseDesign(newdesigner.DesignName, newdesigner.DesignWidth, newdesigner.DesignHeight, BuildF, HasFoundation, 5), this, (ToolBox)m_ToolBox);
				Designer.Show();

				// Reads the new design back through ActiveMdiChild, which relies on the designer
				// just shown being the active child.
				HouseDesign Design	   = ((HouseDesigner)ActiveMdiChild).m_Design;

				Design.Cost			   = newdesigner.Cost;
				Design.Storage		   = newdesigner.Storage;
				Design.LockDowns	   = newdesigner.LockDowns;
				Design.CoOwners		   = newdesigner.CoOwners;
				Design.Friends		   = newdesigner.Friends;
				Design.Bans			   = newdesigner.Bans;

			}
			newdesigner.Dispose();

		}

		private void miLoadDesign_Click(object sender, System.EventArgs e)
		{

			// The filter, extension and title are set again on every call, because Import_Click
			// reuses this dialog for text files.
			openDialog.DefaultExt = "uoh";
			openDialog.Filter = "House Design Files (*.uoh)|*.uoh";
			openDialog.Title = "Open Design";

			DialogResult result = openDialog.ShowDialog(this.Owner);

			// An empty file name is treated the same as Cancel.
			if (result == DialogResult.OK && openDialog.FileName != "")
			{
				HouseDesign Design = new HouseDesign(openDialog.FileName);

				CreateToolBox(false);

				HouseDesigner Designer = new HouseDesigner( Design, this, (ToolBox)m_ToolBox);
				Designer.Show();
				// Shown here as well as in CreateToolBox, so the tool box is visible even if it
				// was hidden when the last designer went away.
				m_ToolBox.Show();

				UpdateChildCount(true);
			}
		}
	
		public void miSave_Click(object sender, System.EventArgs e)
		{
			// Like the other design commands, this calls ActiveDesigner directly. The menus that
			// reach it stay disabled or hidden until UpdateControls has counted a designer.
			ActiveDesigner.Save();
		}

		private void miExit_Click(object sender, System.EventArgs e)
		{
			Application.Exit();
		}

		private void miAbout_Click(object sender, System.EventArgs e)
		{
			AboutBox Box = new AboutBox();
			Box.VersionText = ShortVersion;
			Box.ShowDialog();
			Box.Dispose();
		}

		#endregion

		#region low level design events

		private void miLevelChange_Click(object sender, System.EventArgs e)
		{
			CommandBarCheckBox ccb = (CommandBarCheckBox)sender;
			// Tag holds the level number, 0 for foundation up to 5 for roof, set in
			// InitializeCommandBars.
			ActiveDesigner.ChangeLevel((int)ccb.Tag);
		}

		private void miDrawVirtualFloor_Click(object sender, System.EventArgs e)
		{
			// Toggles the flag, repaints the designer so the change shows at once, then updates
			// the menu tick.
			ActiveDesigner.DrawVirtualFloor = !ActiveDesigner.DrawVirtualFloor;
			ActiveDesigner.Invalidate();
			UpdateControls();
		}

		private void miDesignProperties_Click(object sender, System.EventArgs e)
		{
			ActiveDesigner.DesignProperties();
		}

		private void miClear_Click(object sender, System.EventArgs e)
		{
			ActiveDesigner.Clear();
		}

		private void miReBuildFoundation_Click(object sender, System.EventArgs e)
		{
			// Rebuilds on the design model, then repaints the designer so the new foundation
			// shows.
			ActiveDesigner.m_Design.ReBuildFoundation();
			ActiveDesigner.Invalidate();
		}

		private void miBackGround_Click(object sender, EventArgs e)
		{
			int Index = (int)((CommandBarCheckBox)sender).Tag;

			ActiveDesigner.TileBackground = (Index != 0);
			ActiveDesigner.Invalidate();
		}

		private void miBuild_Click(object sender, System.EventArgs e)
		{
			ActiveDesigner.Build();
		}

		private void miBuildQuick_Click(object sender, System.EventArgs e)
		{
			ActiveDesigner.BuildQuick();
		}

		#endregion

		#region import/export/render

		private void Import_Click(object sender, System.EventArgs e)
		{
			// Tag 0 or 1 was set on the Import menu entries. Any other value matches no case, and
			// the click does nothing.
			int Index = (int)((CommandBarButton)sender).Tag;
			HouseDesign Design;
			switch(Index)
			{
				case 0:
				{
					MultiForm multiform = new MultiForm();
					multiform.LoadMultis();
					if(multiform.ShowDialog() == DialogResult.OK)
					{
						// Opens an empty 1 by 1 design without foundation. LoadMulti then replaces
						// its content with the chosen multi.
						HouseDesigner Designer = new HouseDesigner(new HouseDesign("", 1, 1, false, false, 5), this, (ToolBox)m_ToolBox);
						Designer.Show();

						CreateToolBox(false);
						m_ToolBox.Show();

						UpdateChildCount(true);

						Design = ActiveDesigner.m_Design;

						Design.LoadMulti(multiform.MultiIndex, multiform.Foundation);

						// The window title is set after loading, because the design's name only
						// becomes known from the imported data.
						ActiveDesigner.Text = Design.Name;

						UpdateControls();
					}
					multiform.Dispose();
					break;
				}
				case 1:
				{
					openDialog.DefaultExt = "txt";
					openDialog.Filter = "Multi text files (*.txt)|*.txt";
					openDialog.Title = "Import multi text";

					DialogResult result = openDialog.ShowDialog(this.Owner);

					if (result == DialogResult.OK && openDialog.FileName != "")
					{
						// Same empty design as the multi branch. Here LoadMultiText fills it from
						// the chosen text file.
						HouseDesigner Designer = new HouseDesigner(new HouseDesign("", 1, 1, false, false, 5), this, (ToolBox)m_ToolBox);
						Designer.Show();

						CreateToolBox(false);
						m_ToolBox.Show();

						UpdateChildCount(true);

						Design = ActiveDesigner.m_Design;

						Design.LoadMultiText(openDialog.FileName);

						ActiveDesigner.Text = Design.Name;

						UpdateControls();
					}
					break;
				}
			}
		}

		private void Export_Click(object sender, EventArgs e)
		{
			// The Tag sets both the dialog text here and the export call below. The dialog is
			// still shown for any other Tag, but then nothing is written.
			int Index = (int)((CommandBarButton)sender).Tag;
			SaveFileDialog sfd = new SaveFileDialog();

			switch(Index)
			{
				case 0:
				{
					sfd.Title = "Export RunUO Script";
					sfd.DefaultExt = "cs";
					sfd.Filter = "RunUO Scripts (*.cs)|*.cs";
					break;
				}
				case 1:
				{
					sfd.Title = "Export Multi text file";
					sfd.DefaultExt = "txt";
					sfd.Filter = "Multi Text Files (*.txt)|*.txt";
					break;
				}
			}

			if (sfd.ShowDialog() == DialogResult.OK)
			{
				if(Index == 0)
					ActiveDesigner.ExportScript(sfd.FileName);
				else if (Index == 1)
					ActiveDesigner.ExportText(sfd.FileName);
			}
		}

		private void Render_Click(object sender, System.EventArgs e)
		{
			SaveFileDialog sfd = new SaveFileDialog();

			sfd.Title = "Render Image";
			sfd.Filter = "PNG Images (*.png)|*.png|JPEG Images (*.jpg)|*.jpg|GIF Images (*.gif)|*.gif|Bitmap Images (*.bmp)|*.bmp";
			// FilterIndex counts from 1 in filter order, so 1 is PNG, 2 JPEG, 3 GIF and 4 BMP. The
			// switch below picks the renderer by it rather than by the file extension.
			sfd.FilterIndex = 1;

			if (sfd.ShowDialog() == DialogResult.OK)
			{
				switch(sfd.FilterIndex)
				{
					case 1:
					{
						ActiveDesigner.RenderPng(sfd.FileName);
						break;
					}
					case 2:
					{
						ActiveDesigner.RenderJpeg(sfd.FileName);
						break;
					}
					case 3:
					{
						ActiveDesigner.RenderGif(sfd.FileName);
						break;
					}
					case 4:
					{
						ActiveDesigner.RenderBitmap(sfd.FileName);
						break;
					}
				}
			}
		}
		#endregion
		#endregion

		#region Form events

		protected void Menu_DropDown(object sender, System.EventArgs e)
		{
			UpdateControls();
		}

		/// <summary>
		/// Creates the tool box on the first call only. Later calls reuse it, and startup false
		/// also shows it.
		/// </summary>
		public void CreateToolBox(bool startup)
		{

			if(m_ToolBox == null)
			{
				m_ToolBox = new ToolBox(this);
			}
			if (startup == false)
			{
				m_ToolBox.Show();
			}
		}

		private void CoreMdiChildActivate(object sender, System.EventArgs e)
		{
			// Other kinds of MDI child leave ActiveDesigner on the last designer, so the tool box
			// keeps editing that design.
			if(ActiveMdiChild is HouseDesigner)
			{
				ActiveDesigner = (HouseDesigner)ActiveMdiChild;
				((ToolBox)m_ToolBox).Designer = ActiveDesigner;
				UpdateControls();
			}
		}

		/// <summary>
		/// Callers pass true when a designer opens and false to lower the count. Controls are
		/// refreshed only while a designer is active.
		/// </summary>
		public void UpdateChildCount(bool AddChild)
		{
			if(AddChild)
				MdiChildCount++;
			else
				MdiChildCount--;

			if(ActiveMdiChild is HouseDesigner)
				UpdateControls();
		}
		
		public void UpdateControls()
		{
			// Reads the design before checking the count, so it needs ActiveDesigner to be set.
			HouseDesign Design		= ActiveDesigner.m_Design;

			// The same Save object also sits in the File menu and context menu, so this one line
			// greys it out in all three. It is enabled only when the design has unsaved changes.
			toolBar.Items[2].IsEnabled = Design.isModified && MdiChildCount > 0;

			toolBar.Items[6].IsEnabled = MdiChildCount > 0;

			designMenu.IsVisible = MdiChildCount > 0;

			exportMenu.IsEnabled = MdiChildCount > 0;

			fileMenu.Items[6].IsEnabled = MdiChildCount > 0;

			// With no designer open, the status bar shows only its plain text and the tool box is
			// hidden.
			statusBar.ShowPanels				= MdiChildCount > 0;
			if(MdiChildCount <= 0)
			{
				if(m_ToolBox != null)
					m_ToolBox.Hide();
			}
			else
			{

				// This branch also ticks the one level checkbox whose Tag equals
				// ActiveDesigner.Level and syncs the virtual floor tick.
				sbpTiles.Text				= Design.CountTiles.ToString()+" Tiles";
				// Shows the design's user size, for example "20 x 15" for a width of 20 and a
				// height of 15.
				sbpSize.Text				= string.Format("{0} x {1}", Design.UserWidth, Design.UserHeight);

				((CommandBarCheckBox)(levelMenu.Items[0])).IsChecked = ActiveDesigner.Level == 0;
				((CommandBarCheckBox)(levelMenu.Items[1])).IsChecked = ActiveDesigner.Level == 1;
				((CommandBarCheckBox)(levelMenu.Items[2])).IsChecked = ActiveDesigner.Level == 2;
				((CommandBarCheckBox)(levelMenu.Items[3])).IsChecked = ActiveDesigner.Level == 3;
				((CommandBarCheckBox)(levelMenu.Items[4])).IsChecked = ActiveDesigner.Level == 4;
				((CommandBarCheckBox)(levelMenu.Items[5])).IsChecked = ActiveDesigner.Level == 5;

				((CommandBarCheckBox)(designMenu.Items[1])).IsChecked = ActiveDesigner.DrawVirtualFloor;

				if (Design.isModified)
				{
					sbpModified.Text		= "Modified";
				}
				else
				{
					sbpModified.Text		= "";
				}

				// A design that has never been saved has no path and shows a blank field.
				if (Design.FilePath != null)
				{
					sbpFileName.Text		= Design.FilePath;
				}
				else
				{
					sbpFileName.Text		= "";
				}
				UpdateLevelMenu();
			}

			// Autosave is off when m_Autosave is -1 or 0, since System.Timers.Timer rejects an
			// interval of 0, and on for 1 or more minutes. The interval follows the minutes when
			// they change, and is left alone otherwise, since setting it restarts the countdown.
			// Example: m_Autosave = 5 gives an interval of 5 * 60000 = 300000 ms.
			if (m_Autosave > 0 && TIAutoSave.Interval != m_Autosave * 60000)
				TIAutoSave.Interval = m_Autosave * 60000;

			// The block runs only when the wanted state differs from the timer's current Enabled
			// state, so the Elapsed handler is attached once when autosave turns on and detached
			// once when it turns off. Without this guard, every UpdateControls call would add
			// another handler.
			if (m_Autosave > 0 != TIAutoSave.Enabled)
			{
				// System.Timers.Timer counts from when it is enabled, so the first autosave comes
				// one full period after autosave turns on.
				TIAutoSave.Enabled = m_Autosave > 0;

				if (m_Autosave > 0)
					TIAutoSave.Elapsed += new ElapsedEventHandler(TIAutoSaveElapsed);
				else
					TIAutoSave.Elapsed -= new ElapsedEventHandler(TIAutoSaveElapsed);
			}
		}

		private void UpdateLevelMenu()
		{
			HouseDesign Design = ActiveDesigner.m_Design;

			// Renames the first Levels - 1 level entries. For example, Levels = 7 renames entries
			// 0 to 5, while Levels = 6 renames 0 to 4 and the check below hides the roof entry.
			for (int i = 0; i < Design.Levels - 1; i++)
			{
				this.levelMenu.Items[i].Text = Design.LevelNames[i];
			}
			this.levelMenu.Items[5].IsVisible = (Design.Levels == 7);
		}

		public void SetPosition(int x, int y)
		{
			// Shows the cursor cell as "x : y", for example "12 : 4".
			sbpPosition.Text = String.Format("{0} : {1}", x, y);
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			// Returning true marks the key as handled, so a shortcut such as Ctrl+S or F1 that the
			// command bars own does not also reach the form.
			if (commandBarManager.PreProcessMessage(ref msg))
			{
				return true;
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}

		#endregion

		#region Background

		private void RGBBackMenuAddColor(Color c, string name)
		{
			// Draws a 16 by 16 swatch of the colour for the menu icon. The Tag keeps the colour
			// itself for RGBColor_Click.
			Image image = new Bitmap(16,16,System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			Graphics g = Graphics.FromImage(image);
			using (SolidBrush brush = new SolidBrush( c ))
				g.FillRectangle(brush, new Rectangle(0,0,16,16));
			g.Dispose();
			(RGBBackMenu.Items.AddButton(image, name, new System.EventHandler(this.RGBColor_Click))).Tag = c;
		}

		private void RGBColor_Click(object sender, EventArgs e)
		{
			CommandBarButton but = (CommandBarButton)sender;
			// Picking a colour also switches the designer from tile to plain colour background.
			ActiveDesigner.RGBColor = (Color)but.Tag;
			ActiveDesigner.TileBackground = false;
			ActiveDesigner.Invalidate();
		}

		private void CustomColor_Click(object sender, EventArgs e)
		{
			if (cd.ShowDialog() == DialogResult.OK)
			{
				// Only an OK from the colour dialog changes the background. The dialog instance is
				// kept, so it reopens on the last chosen colour.
				ActiveDesigner.RGBColor = cd.Color;
				ActiveDesigner.TileBackground = false;
				ActiveDesigner.Invalidate();
			}
		}

		/// <summary>
		/// Adds one menu entry for each background in the set. The entry's image is scaled down to
		/// a 16 by 16 icon, labelled with its BaseIndex, and the TileSetEntry itself is kept in the
		/// Tag.
		/// </summary>
		public void FillTileBackGroundMenu(TileSet bgset)
		{
			for( int i=0; i<bgset.Backgrounds.Count; ++i )
			{
				TileSetEntry entry = (TileSetEntry)bgset.Backgrounds[i];
				Image image = entry.Image;
				Image image2 = new Bitmap(16,16,System.Drawing.Imaging.PixelFormat.Format32bppArgb);
				Graphics g = Graphics.FromImage(image2);
				g.DrawImage(image, new Rectangle(0,0,16,16));
				g.Dispose();
				(tileBackGroundMenu.Items.AddButton(image2, String.Format("{0}",entry.BaseIndex), new System.EventHandler(this.miTileSetBG_Click))).Tag = entry;
			}
		}

		private void miTileSetBG_Click(object sender, EventArgs e)
		{
			CommandBarButton but = (CommandBarButton)sender;
			TileSetEntry entry = (TileSetEntry)but.Tag;
			// The background is regenerated only when a different entry is picked, since
			// GenerateBackGround rebuilds the whole background image.
			if(ActiveDesigner.BackgroundTile != entry)
			{
				ActiveDesigner.BackgroundTile = entry;
				ActiveDesigner.GenerateBackGround(entry);
				ActiveDesigner.TileBackground = true;
				ActiveDesigner.Invalidate();
			}
		}
		#endregion

		#region Config dialog

		private void miConfig_Click(object sender, System.EventArgs e)
		{

			// Fills the dialog from the current settings, so Cancel leaves everything as it was.
			ConfigDialog ConfigForm = new ConfigDialog();
			ConfigForm.ServerPrefix = m_ServerPrefix;
			ConfigForm.Autosave = m_Autosave;
			ConfigForm.TileSetColor = ((ToolBox)m_ToolBox).TileSetColor;
			// The dialog works with dock indices 0 to 4, so the tool box's DockStyle is turned
			// into that index here and back in WriteConfig.
			ConfigForm.ToolBoxDock = DockStyleToInt(m_ToolBox.Dock);
			
			DialogResult result = ConfigForm.ShowDialog();
			if(result == DialogResult.OK)
				WriteConfig(ConfigForm);
			ConfigForm.Dispose();
		}

		/// <summary>
		/// Applies the settings to the running tool box, then saves them. The file always holds
		/// exactly four fields: prefix string, autosave minutes, tile colour as ARGB, and dock
		/// index.
		/// </summary>
		private void WriteConfig(ConfigDialog cd)
		{
			int dock = cd.ToolBoxDock;

			m_ServerPrefix = cd.ServerPrefix;
			m_Autosave = cd.Autosave;
			if(m_ToolBox != null)
			{
				((ToolBox)m_ToolBox).TileSetColor		= cd.TileSetColor;
				m_ToolBox.Dock			= IntToDockStyle(dock);
				m_ToolBox.Refresh();
			}

			// A relative path, so the file lands in the process's current directory.
			// FileMode.Create replaces any earlier file.
			using (BinaryWriter bin = new BinaryWriter(new FileStream(@"config.cfg", System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None)))
			{

				// BinaryWriter stores the string with a length prefix, which
				// BinaryReader.ReadString in LoadConfig relies on to read it back.
				bin.Write(m_ServerPrefix);
				bin.Write(m_Autosave);
				bin.Write(cd.TileSetColor.ToArgb());
				bin.Write(dock);
			}
		}

		private void LoadConfig()
		{
			if (File.Exists(@"config.cfg") == true)
			{
				// The fields are read back in the order WriteConfig writes them, the dock index
				// last. A truncated file throws here.
				using (BinaryReader bin = new BinaryReader(File.Open(@"config.cfg", System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read)))
				{
					m_ServerPrefix = bin.ReadString();
					m_Autosave = bin.ReadInt32();
					((ToolBox)m_ToolBox).TileSetColor	= Color.FromArgb(bin.ReadInt32());
					// The stored index is mapped back through IntToDockStyle, so an unknown number
					// gives DockStyle.None.
					m_ToolBox.Dock			= IntToDockStyle(bin.ReadInt32());
				}
					
			}
			else
			{
				// Defaults for a first run: autosave -1 keeps the timer off in UpdateControls, and
				// the tool box dock is left as it was created.
				m_ServerPrefix = "[";
				m_Autosave = -1;
				((ToolBox)m_ToolBox).TileSetColor = Color.Black;
			}
		}

		#endregion

		#region AutoSave / statusbar time dependend controls

		private void TIAutoSaveElapsed(object sender, ElapsedEventArgs e)
		{
			// The timer is synchronized to the form, so this runs on the UI thread and can touch
			// the designers directly.
			if (MdiChildCount > 0)
			{
				StartStatusBarTI(String.Format("Start autosaving all designs every {0} minutes...", m_Autosave));

				for (int i = 0; i < MdiChildren.GetLength(0); i++)
				{
					// Lets pending paint and input messages run between saves, so each save's
					// visual effects appear.
					Application.DoEvents(); //allow save efects
					if(MdiChildren[i] is HouseDesigner)
					{
						HouseDesigner d = (HouseDesigner)MdiChildren[i];
						string path = d.m_Design.FilePath;
						bool modified = d.m_Design.isModified;

						// Only designs that already have a file path and unsaved changes are
						// written. A design never saved is skipped, since there is no path to
						// write to.
						if(path != null)
						{
							if(modified == true)
							{
								d.Save(path);
							}
						}
					}
				}
			}
		}

		private void TIStatusBarElapsed(object sender, ElapsedEventArgs e)
		{
			// Disabling stops further ticks, so each message is cleared once, five seconds after
			// it was shown.
			TIStatusBar.Enabled = false;
			sbpFileName.Text = OldStatusBarText;
		}

		public void StartStatusBarTI(string Text)
		{
			// With no designer open, the status bar shows no panels, so the message is dropped.
			if (MdiChildCount > 0)
			{
				// The previous text is restored when the timer fires. A second message within five
				// seconds keeps the text from before the first one as the text to restore.
				if (!TIStatusBar.Enabled)
					OldStatusBarText = sbpFileName.Text;
				sbpFileName.Text = Text;

				// Removing the handler before adding it keeps exactly one handler attached,
				// however many messages are shown. Removing a handler that was never attached does
				// nothing.
				TIStatusBar.Elapsed -=new ElapsedEventHandler(TIStatusBarElapsed);
				TIStatusBar.Enabled = true;
				TIStatusBar.Elapsed +=new ElapsedEventHandler(TIStatusBarElapsed);
			}
		}


		/// <summary>
		/// Inverse of DockStyleToInt: 0 None, 1 Top, 2 Bottom, 3 Right, 4 Left. Any other number,
		/// as from a damaged file, gives None.
		/// </summary>
		private DockStyle IntToDockStyle(int Index)
		{
			switch(Index)
			{
				case 0:
					return DockStyle.None;
				case 1:
					return DockStyle.Top;
				case 2:
					return DockStyle.Bottom;
				case 3:
					return DockStyle.Right;
				case 4:
					return DockStyle.Left;
				default:
					return DockStyle.None;
			}
		}
		
		/// <summary>
		/// Maps a DockStyle to the index stored in the config file. Fill, or any other style, is
		/// stored as 0, which reads back as None.
		/// </summary>
		private int DockStyleToInt(DockStyle DS)
		{
			switch(DS)
			{
				case DockStyle.None:
					return 0;
				case DockStyle.Top:
					return 1;
				case DockStyle.Bottom:
					return 2;
				case DockStyle.Right:
					return 3;
				case DockStyle.Left:
					return 4;
				default:
					return 0;
			}
		}
		#endregion
	}
}
