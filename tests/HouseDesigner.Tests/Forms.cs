/*
 * Drives the hue picker and multi chooser dialogs without a user. Reflection reads their private
 * controls and invokes their private handlers, and Answer polls for a dialog to respond to. The
 * assembly attribute runs the test collections one at a time.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ultima.Tests
{
	/// <summary>Reaches a form's private controls and handlers, as a user's clicks would.</summary>
	static class Forms
	{
		/// <summary>
		/// Public and non-public instance members alike, so private designer fields are found; an
		/// unknown name makes GetField return null and the cast or invoke then throws.
		/// </summary>
		const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

		public static T Get<T>(object form, string field) { return (T)form.GetType().GetField(field, Any).GetValue(form); }

		public static object Call(object form, string method, params object[] args) { return form.GetType().GetMethod(method, Any).Invoke(form, args); }

		/// <summary>Answers the next dialog of type T, as a user would, once it shows.</summary>
		public static void Answer<T>(Action<T> answer) where T : Form
		{
			// A Forms timer ticks only while a message loop runs on this thread, so Answer must be
			// called before the call that shows the modal dialog. It stops at the first visible T.
			Timer timer = new Timer();
			timer.Interval = 50;
			timer.Tick += delegate
			{
				foreach (Form f in Application.OpenForms)
				{
					if (f is T && f.Visible)
					{
						timer.Stop();
						answer((T)f);
						return;
					}
				}
			};
			timer.Start();
		}
	}

	public class DialogTests
	{
		[Fact]
		public void HuePickerDrawsTheHuesAndAClickSelectsTheSwatchUnderTheMouse()
		{
			HuePickerForm form = new HuePickerForm();
			form.LoadHues();
			PictureBox hues = Forms.Get<PictureBox>(form, "pbHues");
			// Pixel (15,7) lies inside hue 61's swatch, drawn with shade 33.
			Assert.Equal(Hues.List[61].GetColor(33).ToArgb(), ((System.Drawing.Bitmap)hues.Image).GetPixel(15, 7).ToArgb());

			// The top swatch of the second column is hue 60; the one below it 61; the first 0.
			int[][] clicks = { new[] { 15, 2, 60 }, new[] { 15, 7, 61 }, new[] { 3, 2, 0 }, new[] { 3, 7, 1 } };
			foreach (int[] c in clicks)
			{
				// The click handler gets no position, so the move must come first to set the
				// swatch under the mouse.
				Forms.Call(form, "PbHuesMouseMove", hues, new MouseEventArgs(MouseButtons.None, 0, c[0], c[1], 0));
				Forms.Call(form, "PbHuesClick", hues, System.EventArgs.Empty);
				Assert.Equal(c[2], form.SelectedHue.Index);
				Assert.Equal(form.SelectedHue.Name, Forms.Get<Label>(form, "lbHueName").Text);
			}
		}

		[Fact]
		public void MultiFormListsMultisWithTilesAndDescribesThePickedOne()
		{
			MultiForm form = new MultiForm();
			form.LoadMultis();
			ListBox list = Forms.Get<ListBox>(form, "MultiList");
			// Only multis 0 and 2 are listed, as strings.
			Assert.Equal(new object[] { "0", "2" }, new System.Collections.ArrayList(list.Items).ToArray());

			list.SelectedIndex = 0;
			Assert.Equal(0, form.MultiIndex);
			Assert.NotNull(Forms.Get<PictureBox>(form, "pbPreview").Image);
			Assert.Equal("115 Tiles, 3 Floors with Foundation", Forms.Get<Label>(form, "lbTiles").Text);
			Assert.True(form.Foundation);

			list.SelectedIndex = 1;
			Assert.Equal(2, form.MultiIndex);
			Assert.StartsWith("44 Tiles,", Forms.Get<Label>(form, "lbTiles").Text);
			Assert.False(form.Foundation);
		}
	}
}
