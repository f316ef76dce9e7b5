namespace Valsara.Advantage.Controls
{
	using System.Drawing;
	using Valsara.Advantage.Enums;

	public partial class CalcImageKeypad
	{
		/// <summary>
		/// Finds the button under a point: first the column by its left and
		/// right edges, then the button in it by its top and bottom.
		/// Sets pressedRect to that button.
		/// </summary>
		/// <returns>The button's key, or KeyNone when the point is on no button.</returns>
		private KeyCommands GetKeyPressed(int x, int y)
		{
			// The first column whose edges hold x, then the first button in it whose edges hold y,
			// wins. When nothing matches, pressedRect keeps its previous value.
			foreach(KeypadColumn column in this.columns)
			{
				if(x >= column.left && x <= column.right)
				{
					foreach(KeypadButton button in column.Buttons)
					{
						if(y >= button.top && y <= button.bottom)
						{
							// Edges are inclusive but a Rectangle's right and bottom are
							// exclusive, hence the +1. For example, column 82..117 with button
							// 2..36 gives a 36 by 35 rectangle.
							pressedRect = Rectangle.FromLTRB(column.left, button.top, column.right + 1, button.bottom + 1);
							return button.keyID;
						}
					}
				}
			}
			return KeyCommands.KeyNone;
		}
	}
}
