namespace Valsara.Advantage.Controls
{
	/// <summary>
	/// A menu item that remembers the index of the item it stands for.
	/// </summary>
	public class CalcMenuItem : System.Windows.Forms.MenuItem
	{
		public int index;

		public CalcMenuItem(string text, int index) : base(text)
		{
			this.index = index;
		}
	}
}
