namespace Valsara.Advantage.Controls
{
	using System.Drawing;
	using System.Windows.Forms;
	using Valsara.Advantage.Enums;
	using ContentAlignment = Valsara.Advantage.Enums.ContentAlignment;

	/// <summary>
	/// A column of tabs, drawn as an image, beside the keypads they switch.
	/// A click selects a tab before the MouseDown event is raised.
	/// </summary>
	public class CalcImageTabs : Control
	{
		const int tabWidth = 37;

		private string[] tabNames;
		private int tabHeight;
		private TabAlignment alignment;
		private int selectedTab;
		private Bitmap bitmap;

		/// <param name="tabHeight">Height of each tab; the column is a pixel taller at top and bottom.</param>
		/// <param name="rightSide">Whether the tabs are right of their keypads instead of left.</param>
		/// <param name="selectedTab">Index of the tab selected at first.</param>
		public CalcImageTabs(Control parent, TabTypes tabType, int left, int top, int tabCount, int tabHeight, 
			bool rightSide, int selectedTab)
		{
			switch(tabType)
			{
				case TabTypes.Mini:
					tabNames = new string[] { "Units", "Math", "Mini" };
					break;
			}

			this.tabHeight = tabHeight;
			this.alignment = rightSide ? TabAlignment.Right : TabAlignment.Left;
			this.selectedTab = selectedTab;

			Parent = parent;
			Bounds = new Rectangle(left, top, tabWidth, tabCount * tabHeight + 2);

			DrawTabImage();
		}

		protected override void Dispose(bool disposing)
		{
			if(bitmap != null)
			{
				bitmap.Dispose();
			}
			base.Dispose(disposing);
		}

		public int SelectedTab
		{
			get { return selectedTab; }
			set
			{
				selectedTab = value;
				DrawTabImage();
				Invalidate();
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			e.Graphics.DrawImage(bitmap, 0, 0, Width, Height);
			base.OnPaint(e);
		}

		/// <summary>
		/// Selects the clicked tab, then raises MouseDown.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			if(e.Y > 0 && e.Y <= tabNames.Length * tabHeight)
			{
				SelectedTab = (e.Y - 1) / tabHeight;
			}
			base.OnMouseDown(e);
		}

		/// <summary>
		/// Draws the other tabs, the edge line along the keypads, then the
		/// selected tab over that line, so it opens into the keypad.
		/// </summary>
		private void DrawTabImage()
		{
			if(bitmap != null)
			{
				bitmap.Dispose();
			}
			bitmap = new Bitmap(Width, Height);
			Graphics g = Graphics.FromImage(bitmap);

			g.FillRectangle(App.Brushes.MiniPadBackground, 0, 0, Width, Height);

			for(int i = 0; i < tabNames.Length; i++)
			{
				if(i != selectedTab)
				{
					DrawTab(g, i, false);
				}
			}

			int edge = (alignment == TabAlignment.Left) ? Width - 1 : 0;
			g.FillRectangle(App.Brushes.TabOutline, edge, 0, 1, Height);

			DrawTab(g, selectedTab, true);

			g.Dispose();
		}

		private void DrawTab(Graphics g, int index, bool selected)
		{
			Rectangle rect = new Rectangle(0, 1 + index * tabHeight, Width, tabHeight);

			Bitmap tab = DrawTabs.DrawSingleTab(Width, tabHeight, alignment, App.Brushes.MiniPadBackground, selected);
			g.DrawImage(tab, rect);
			tab.Dispose();

			DrawText.DrawString(g, tabNames[index], App.Fonts.Bold7, App.Brushes.Black, rect, 
				ContentAlignment.MiddleCenter, false, false);
		}
	}
}
