/*
 * Paints each list entry itself: the background first, then, for a ComboBoxExItem whose ImageIndex
 * falls within the assigned ImageList, that image at the entry's left edge, then the item's
 * ToString text beside it, and last the focus rectangle. The ImageList property only holds the
 * list that OnDrawItem reads.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Rage.Library
{
	/// <summary>
	/// A combo box that, owner-drawn, shows each ComboBoxExItem's image from ImageList beside its
	/// text.
	/// </summary>
	public class ComboBoxEx : ComboBox
	{
		private ImageList m_ImageList;
		public ImageList ImageList
		{
			get { return m_ImageList; }
			set { m_ImageList = value; }
		}

		protected override void OnDrawItem(DrawItemEventArgs e)
		{
			e.DrawBackground();
			// A negative index has no item, so only the background and the focus rectangle are
			// painted.
			if (e.Index >= 0)
			{
				object item = Items[e.Index];
				int x = e.Bounds.Left;
				ComboBoxExItem exItem = item as ComboBoxExItem;
				// Without a ComboBoxExItem, a list, or an index inside the list's images, no image
				// is drawn and the text starts at the left edge.
				if (exItem != null && m_ImageList != null && exItem.ImageIndex >= 0 && exItem.ImageIndex < m_ImageList.Images.Count)
				{
					m_ImageList.Draw(e.Graphics, x, e.Bounds.Top, exItem.ImageIndex);
					// The text starts 2 pixels past the image; a 16-wide image puts it at Left +
					// 18.
					x += m_ImageList.ImageSize.Width + 2;
				}
				using (Brush brush = new SolidBrush(e.ForeColor))
					e.Graphics.DrawString(item.ToString(), e.Font, brush, x, e.Bounds.Top);
			}
			e.DrawFocusRectangle();
			base.OnDrawItem(e);
		}
	}
}
