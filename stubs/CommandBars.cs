// Stand-in for the Reflector.UserInterface command bar library, which no registry serves: a small
// working replacement built on Windows Forms' own tool strips and menus, with the members that
// this program calls. One item object may stand on several bars; each change shows on all of them.
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace Reflector.UserInterface
{
	public enum CommandBarStyle { Menu, ToolBar }

	public class CommandBarItem
	{
		private string m_Text;
		private bool m_Enabled = true, m_Visible = true;
		internal Image m_Image;
		internal Keys m_Shortcut;
		// The tool strip items that show this item on a bar; menus are built anew each time they open.
		internal ArrayList m_Views = new ArrayList();

		public object Tag { get; set; }
		public event EventHandler Click;

		public string Text { get { return m_Text; } set { m_Text = value; Update(); } }
		public bool IsEnabled { get { return m_Enabled; } set { m_Enabled = value; Update(); } }
		public bool IsVisible { get { return m_Visible; } set { m_Visible = value; Update(); } }
		public Keys Shortcut { get { return m_Shortcut; } }

		internal void PerformClick()
		{
			if (Click != null)
				Click(this, EventArgs.Empty);
		}

		protected void Update()
		{
			foreach (ToolStripItem view in m_Views)
				Apply(view);
		}

		internal virtual void Apply(ToolStripItem view)
		{
			view.Text = m_Text;
			view.Enabled = m_Enabled;
			if (view.Available != m_Visible)
			{
				view.Available = m_Visible;
				if (view.Owner != null)
					view.Owner.PerformLayout();
			}
		}

		internal virtual ToolStripItem CreateView(bool inMenu)
		{
			ToolStripItem view;
			if (inMenu)
			{
				ToolStripMenuItem mi = new ToolStripMenuItem();
				if (m_Shortcut != Keys.None)
					mi.ShortcutKeyDisplayString = new KeysConverter().ConvertToString(m_Shortcut);
				view = mi;
			}
			else
			{
				view = new ToolStripButton();
				view.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			}
			view.Image = m_Image;
			view.Click += delegate { PerformClick(); };
			Apply(view);
			return view;
		}

		internal virtual MenuItem CreateMenuItem()
		{
			MenuItem mi = new MenuItem(m_Text, delegate { PerformClick(); });
			mi.Enabled = m_Enabled;
			mi.Visible = m_Visible;
			return mi;
		}
	}

	public class CommandBarSeparator : CommandBarItem
	{
		internal override ToolStripItem CreateView(bool inMenu) { return new ToolStripSeparator(); }
		internal override MenuItem CreateMenuItem() { return new MenuItem("-"); }
	}

	public class CommandBarButton : CommandBarItem
	{
		public CommandBarButton(Image image, string text, EventHandler handler)
			: this(image, text, handler, Keys.None) { }

		public CommandBarButton(Image image, string text, EventHandler handler, Keys shortcut)
		{
			m_Image = image;
			Text = text;
			m_Shortcut = shortcut;
			if (handler != null)
				Click += handler;
		}
	}

	public class CommandBarCheckBox : CommandBarButton
	{
		private bool m_Checked;
		public bool IsChecked { get { return m_Checked; } set { m_Checked = value; Update(); } }

		public CommandBarCheckBox(Image image, string text, Keys shortcut) : base(image, text, null, shortcut) { }

		internal override void Apply(ToolStripItem view)
		{
			base.Apply(view);
			if (view is ToolStripMenuItem)
				((ToolStripMenuItem)view).Checked = m_Checked;
			else if (view is ToolStripButton)
				((ToolStripButton)view).Checked = m_Checked;
		}

		internal override MenuItem CreateMenuItem()
		{
			MenuItem mi = base.CreateMenuItem();
			mi.Checked = m_Checked;
			return mi;
		}
	}

	public class CommandBarMenu : CommandBarItem
	{
		public CommandBarItemCollection Items = new CommandBarItemCollection();
		public event EventHandler DropDown;

		public CommandBarMenu(string text) { Text = text; }

		private void OnDropDown()
		{
			if (DropDown != null)
				DropDown(this, EventArgs.Empty);
		}

		internal override ToolStripItem CreateView(bool inMenu)
		{
			ToolStripMenuItem view = new ToolStripMenuItem();
			Fill(view);
			view.DropDownOpening += delegate { OnDropDown(); Fill(view); };
			Apply(view);
			return view;
		}

		private void Fill(ToolStripMenuItem view)
		{
			view.DropDownItems.Clear();
			foreach (CommandBarItem item in Items)
				view.DropDownItems.Add(item.CreateView(true));
		}

		internal override MenuItem CreateMenuItem()
		{
			OnDropDown();
			MenuItem mi = base.CreateMenuItem();
			foreach (CommandBarItem item in Items)
				mi.MenuItems.Add(item.CreateMenuItem());
			return mi;
		}
	}

	public class CommandBarItemCollection : IEnumerable
	{
		private ArrayList m_Items = new ArrayList();
		internal EventHandler Changed;

		public CommandBarItem this[int index] { get { return (CommandBarItem)m_Items[index]; } }
		public int Count { get { return m_Items.Count; } }
		public IEnumerator GetEnumerator() { return m_Items.GetEnumerator(); }

		public CommandBarItem Add(CommandBarItem item)
		{
			m_Items.Add(item);
			if (Changed != null)
				Changed(this, EventArgs.Empty);
			return item;
		}

		public CommandBarItem AddSeparator() { return Add(new CommandBarSeparator()); }
		public CommandBarMenu AddMenu(string text) { return (CommandBarMenu)Add(new CommandBarMenu(text)); }
		public CommandBarButton AddButton(string text, EventHandler handler) { return AddButton(null, text, handler); }
		public CommandBarButton AddButton(Image image, string text, EventHandler handler) { return (CommandBarButton)Add(new CommandBarButton(image, text, handler)); }
		public CommandBarCheckBox AddCheckBox(string text, Keys shortcut) { return AddCheckBox(null, text, shortcut); }
		public CommandBarCheckBox AddCheckBox(Image image, string text, Keys shortcut) { return (CommandBarCheckBox)Add(new CommandBarCheckBox(image, text, shortcut)); }
	}

	public class CommandBar
	{
		public CommandBarItemCollection Items = new CommandBarItemCollection();
		internal ToolStrip m_Strip;

		public CommandBar(CommandBarStyle style)
		{
			m_Strip = (style == CommandBarStyle.Menu) ? new MenuStrip() : new ToolStrip();
			m_Strip.Dock = DockStyle.Top;
			Items.Changed += delegate { Fill(); };
		}

		internal void Fill()
		{
			foreach (ToolStripItem view in m_Strip.Items)
				((CommandBarItem)view.Tag).m_Views.Remove(view);
			m_Strip.Items.Clear();
			foreach (CommandBarItem item in Items)
			{
				ToolStripItem view = item.CreateView(false);
				view.Tag = item;
				item.m_Views.Add(view);
				m_Strip.Items.Add(view);
			}
		}
	}

	public class CommandBarCollection
	{
		private CommandBarManager m_Manager;
		internal ArrayList m_Bars = new ArrayList();

		internal CommandBarCollection(CommandBarManager manager) { m_Manager = manager; }

		public void Add(CommandBar bar)
		{
			m_Bars.Add(bar);
			bar.Fill();
			m_Manager.Controls.Add(bar.m_Strip);
			bar.m_Strip.BringToFront();
			bar.m_Strip.SizeChanged += delegate { m_Manager.FitHeight(); };
			m_Manager.FitHeight();
		}
	}

	/// <summary>
	/// Holds the bars at the top of its form and runs the item whose shortcut key is pressed.
	/// </summary>
	public class CommandBarManager : Control
	{
		public readonly CommandBarCollection CommandBars;

		public CommandBarManager()
		{
			CommandBars = new CommandBarCollection(this);
			Dock = DockStyle.Top;
			Height = 0;
		}

		internal void FitHeight()
		{
			int height = 0;
			foreach (CommandBar bar in CommandBars.m_Bars)
				height += bar.m_Strip.Height;
			Height = height;
		}

		public override bool PreProcessMessage(ref Message msg)
		{
			const int WM_KEYDOWN = 0x100, WM_SYSKEYDOWN = 0x104;
			if (msg.Msg != WM_KEYDOWN && msg.Msg != WM_SYSKEYDOWN)
				return false;
			Keys key = ((Keys)(int)msg.WParam.ToInt64() & Keys.KeyCode) | Control.ModifierKeys;
			foreach (CommandBar bar in CommandBars.m_Bars)
				if (Run(bar.Items, key))
					return true;
			return false;
		}

		private static bool Run(CommandBarItemCollection items, Keys key)
		{
			foreach (CommandBarItem item in items)
			{
				if (!item.IsEnabled || !item.IsVisible)
					continue;
				if (item is CommandBarMenu)
				{
					if (Run(((CommandBarMenu)item).Items, key))
						return true;
				}
				else if (item.Shortcut != Keys.None && item.Shortcut == key)
				{
					item.PerformClick();
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// A context menu whose items are built from Items each time it pops up, after its Popup
	/// handlers have run, so what they set shows in that popup.
	/// </summary>
	public class CommandBarContextMenu : ContextMenu
	{
		public CommandBarItemCollection Items = new CommandBarItemCollection();

		public CommandBarContextMenu()
		{
			Items.Changed += delegate { Fill(); };
		}

		protected override void OnPopup(EventArgs e)
		{
			base.OnPopup(e);
			Fill();
		}

		private void Fill()
		{
			MenuItems.Clear();
			foreach (CommandBarItem item in Items)
				MenuItems.Add(item.CreateMenuItem());
		}
	}
}
