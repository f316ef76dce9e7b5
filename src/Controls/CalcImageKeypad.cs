/*
 * Draws a calculator keypad from two prebuilt bitmaps, one normal and one pressed, and turns mouse
 * clicks into key commands that it raises through the KeypadKeyPressed event. The keypadIndex
 * chosen at construction selects two things: a picture, built by DrawKeypadImages through
 * DrawKeypad, and a hit-test layout, built by LoadKeypad as an array of columns. In that layout, x
 * edges per column and y edges per button map each region to a KeyCommands value. A press records
 * the key and repaints only its area from the pressed bitmap; a release over the same key raises
 * the event and repaints that area from the normal bitmap. The number base (main keypad) and
 * App.Settings.RPNMode (main and tab mini keypads) change which keys appear, so SetBase rebuilds
 * both the layout and the pictures for those two keypads.
 */
namespace Valsara.Advantage.Controls
{
	using System.Drawing;
	using System.Windows.Forms;
	using Valsara.Advantage.Enums;
	using ContentAlignment = Valsara.Advantage.Enums.ContentAlignment;

	/// <summary>
	/// A panel that draws an image based keypad and raises an event when a key is pressed.
	/// </summary>
	public partial class CalcImageKeypad : Panel
	{
		/// <summary>
		/// Set only in the constructors. Every switch in LoadKeypad and DrawKeypadImages keys off
		/// it, and the MiniUnits value also turns on the unit-name labels drawn in OnPaint.
		/// </summary>
		private KeypadIndex keypadIndex;
		/// <summary>
		/// Full keypad picture in its released state, painted at the origin whenever no key is
		/// held. It belongs to this control and is disposed when it is replaced or when the control
		/// is disposed.
		/// </summary>
		private Image kpImage;
		/// <summary>
		/// Same layout drawn in the pressed state. OnPaint copies only the held key's rectangle
		/// from it, so this bitmap and kpImage must share one coordinate space.
		/// </summary>
		private Image kpPressed;
		/// <summary>
		/// Starts as decimal, so the main keypad first shows the 0 to 9 layout until SetBase
		/// changes it.
		/// </summary>
		private Bases currentBase = Bases.Dec;

		/// <summary>
		/// KeyNone means no key is held. OnMouseDown sets it to the key under the pointer,
		/// OnMouseUp resets it, and OnPaint reads it to choose between the normal and pressed
		/// bitmaps.
		/// </summary>
		private KeyCommands lastKeyPressed = KeyCommands.KeyNone;

		/// <summary>
		/// Hit-test layout filled by LoadKeypad. Each column holds left and right x edges and an
		/// array of buttons; each button has top and bottom y edges and the command it sends.
		/// </summary>
		private KeypadColumn[] columns;

		/// <summary>
		/// Copy of pressedRect taken on mouse down, so the release repaints exactly the area that
		/// was drawn pressed.
		/// </summary>
		private Rectangle lastRect;
		/// <summary>
		/// Area of the held key. OnMouseDown invalidates it, and OnPaint uses it both as the source
		/// and destination when copying from kpPressed and as the label box on the mini units
		/// keypad.
		/// </summary>
		private Rectangle pressedRect;

		/// <summary>
		/// Create, at run time, a new Keypad.
		/// We have to pass it the Panel that
		/// will be its parent, and the index of
		/// the Keypad to use.
		/// </summary>
		/// <param name="parent">Panel which will be this keypad's parent.</param>
		/// <param name="keypadTypeIndex">Index number of the keypad we want to use.</param>
		public CalcImageKeypad(Control parent, KeypadIndex keypadTypeIndex)
		{
			// Parent is assigned before sizing because the bounds come from the parent's size; for
			// example, a 240 by 160 parent gives bounds (0, 0, 240, 160), filling it completely.
			Parent = parent;
			Bounds = new Rectangle(0, 0, parent.Width, parent.Height);
			this.keypadIndex = keypadTypeIndex;
			
			// Pictures are built before the layout, but neither step reads what the other
			// produces: both depend only on keypadIndex, currentBase and RPN mode.
			DrawKeypadImages();
			LoadKeypad();
		}

		/// <summary>
		/// Places the keypad in an explicit rectangle of the parent's client area instead of
		/// filling the parent.
		/// </summary>
		public CalcImageKeypad(Control parent, KeypadIndex keypadTypeIndex, Rectangle bounds)
		{
			Parent = parent;
			Bounds = bounds;
			this.keypadIndex = keypadTypeIndex;
			
			DrawKeypadImages();
			LoadKeypad();
		}

		/// <summary>
		/// Sizes the keypad from its own picture: the width runs from left to the parent's right
		/// edge and the height is the bitmap's height.
		/// </summary>
		public CalcImageKeypad(Control parent, KeypadIndex keypadTypeIndex, int top, int left)
		{
			Parent = parent;
			this.keypadIndex = keypadTypeIndex;
			
			// The images must be built before Bounds is set, because the height below is read from
			// kpImage.
			DrawKeypadImages();

			// The parameters arrive as (top, left), but Rectangle takes x first, so left becomes X
			// and top becomes Y. For example, left 10 and top 20 in a 240-wide parent give x 10, y
			// 20 and width 230.
			Bounds = new Rectangle(left, top, parent.Width - left, kpImage.Height);
			LoadKeypad();
		}

		/// <summary>
		/// Memory is not properly garbage collected,
		/// so we have to dispose of the Images on it.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Both bitmaps are owned by this control and are released here before the base panel
			// disposes itself; the null checks cover images that were never built.
			if(kpImage != null)
			{
				kpImage.Dispose();
			}

			if(kpPressed != null)
			{
				kpPressed.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Read-only; change the base through SetBase so the layout and pictures are rebuilt
		/// together with it.
		/// </summary>
		public Bases CurrentBase
		{
			get
			{
				return currentBase;
			}
		}
		
		/// <summary>
		/// We want one to be able to change the text "Label"
		/// on the fly. When that is done, we invalidate the keypad
		/// so it will redraw.
		/// </summary>
		public override string Text 
		{
			get
			{
				return base.Text;
			}
			set 
			{
				// Invalidate only queues a repaint, so calling it before the assignment still
				// paints the new value. OnPaint draws non-empty text in an 18-pixel strip across
				// the top, starting 4 pixels in.
				base.Invalidate();
				base.Text = value;
			}
		}

		/// <summary>
		/// So we can change bases.
		/// </summary>
		/// <param name="newBase">New base.</param>
		/// <param name="forceUpdate">Force an update or not.</param>
		public void SetBase (Bases newBase, bool forceUpdate) 
		{
			// Does nothing when the base is unchanged. forceUpdate lets callers rebuild anyway,
			// for example after RPN mode changes, since the Enter or equals key depends on
			// App.Settings.RPNMode rather than on the base.
			if(newBase != currentBase || forceUpdate)
			{
				currentBase = newBase;

				//deal with different sized hex keypads, because it won't change otherwise
				if(keypadIndex == KeypadIndex.MainKeypadWithTabs || keypadIndex == KeypadIndex.TabMini)
				{
					// Only the main keypad and the tab mini keypad read currentBase or RPN mode
					// when building, so only they need their columns and pictures rebuilt. For the
					// other keypads a base change only repaints.
					LoadKeypad();
					DrawKeypadImages();
				}

				// Repaints the whole control so the new picture replaces the old one everywhere.
				base.Invalidate();
			}
		}

		/// <summary>
		/// Rebuilds only the pictures; the hit-test columns keep their current commands. A setting
		/// that changes which command a region sends therefore needs SetBase with forceUpdate to
		/// rebuild the columns as well.
		/// </summary>
		public void RedrawKeypad()
		{
			DrawKeypadImages();
			base.Invalidate();
		}
		/// <summary>
		/// Load of the arrays that hold the information about the size and
		/// placement of the various buttons.
		/// 
		/// It is so we don't have to save all the rectangle values (left,
		/// top, bottom, right) for the 20 buttons on the Mini Unit Keypad,
		/// or calculate them at run time. All we need to know is
		/// the edges (the constants), the number of buttons in each
		/// column, and the height of the buttons (the constant). This lets
		/// us share a lot of code for loading the Keypads.
		/// </summary>
		private void LoadKeypad() 
		{
			// Each case allocates a fresh column array and fills every element in place with
			// InitColumn(left, right, buttonCount), then fills each button with InitButton(top,
			// bottom, command). A keypadIndex that matches no case leaves columns as it was.
			switch (this.keypadIndex) 
			{
				case KeypadIndex.MiniUnits:
					this.columns = new KeypadColumn[4];

					// Column 0 spans x 4 to 49 and its second button spans y 21 to 36, so that
					// region maps to KeyUnits5. Commands run across the rows: 1 to 4 on the top
					// row, 5 to 8 in the middle and 9 to 12 at the bottom.
					this.columns[0].InitColumn(4, 49, 3);
					
					this.columns[0].Buttons[0].InitButton(3, 18, KeyCommands.KeyUnits1);
					this.columns[0].Buttons[1].InitButton(21, 36, KeyCommands.KeyUnits5);
					this.columns[0].Buttons[2].InitButton(39, 54, KeyCommands.KeyUnits9);


					this.columns[1].InitColumn(53, 99, 3);
					this.columns[1].Buttons[0].InitButton(3, 18, KeyCommands.KeyUnits2);
					this.columns[1].Buttons[1].InitButton(21, 36, KeyCommands.KeyUnits6);
					this.columns[1].Buttons[2].InitButton(39, 54, KeyCommands.KeyUnits10);


					this.columns[2].InitColumn(103, 149, 3);
					this.columns[2].Buttons[0].InitButton(3, 18, KeyCommands.KeyUnits3);
					this.columns[2].Buttons[1].InitButton(21, 36, KeyCommands.KeyUnits7);
					this.columns[2].Buttons[2].InitButton(39, 54, KeyCommands.KeyUnits11);


					this.columns[3].InitColumn(153, 199, 3);
					this.columns[3].Buttons[0].InitButton(3, 18, KeyCommands.KeyUnits4);
					this.columns[3].Buttons[1].InitButton(21, 36, KeyCommands.KeyUnits8);
					this.columns[3].Buttons[2].InitButton(39, 54, KeyCommands.KeyUnits12);
					break;
				// Math1 and MiniMath share this layout and also share one picture in
				// DrawKeypadImages.
				case KeypadIndex.Math1:
				case KeypadIndex.MiniMath:
					this.columns = new KeypadColumn[5];
					
					this.columns[0].InitColumn(3, 39, 3);
					
					this.columns[0].Buttons[0].InitButton(3, 18, KeyCommands.KeySquare);
					this.columns[0].Buttons[1].InitButton(21, 36, KeyCommands.KeySquareRoot);
					this.columns[0].Buttons[2].InitButton(39, 54, KeyCommands.KeyYToTheXPower);

					this.columns[1].InitColumn(43, 79, 3);

					this.columns[1].Buttons[0].InitButton(3, 18, KeyCommands.KeyLog);
					this.columns[1].Buttons[1].InitButton(21, 36, KeyCommands.Key10ToTheXPower);
					this.columns[1].Buttons[2].InitButton(39, 54, KeyCommands.KeyInverse);


					this.columns[2].InitColumn(83, 119, 3);
					this.columns[2].Buttons[0].InitButton(3, 18, KeyCommands.KeyLn);
					this.columns[2].Buttons[1].InitButton(21, 36, KeyCommands.KeyEToTheXPower);
					this.columns[2].Buttons[2].InitButton(39, 54, KeyCommands.KeyFactorial);


					this.columns[3].InitColumn(123, 159, 3);
					this.columns[3].Buttons[0].InitButton(3, 18, KeyCommands.KeySIN);
					this.columns[3].Buttons[1].InitButton(21, 36, KeyCommands.KeyCOS);
					this.columns[3].Buttons[2].InitButton(39, 54, KeyCommands.KeyTAN);


					this.columns[4].InitColumn(163, 199, 3);
					this.columns[4].Buttons[0].InitButton(3, 18, KeyCommands.KeyASIN);
					this.columns[4].Buttons[1].InitButton(21, 36, KeyCommands.KeyACOS);
					this.columns[4].Buttons[2].InitButton(39, 54, KeyCommands.KeyATAN);
					break;
				// Memory and Tape have identical hit layouts; only their button colours differ in
				// DrawKeypadImages.
				case KeypadIndex.Memory:
					this.columns = new KeypadColumn[4];
					
					// The first three columns each hold one button spanning y 17 to 32, while the
					// fourth column's toggle button sits higher, at y 1 to 14.
					this.columns[0].InitColumn(4, 41, 1);

					this.columns[0].Buttons[0].InitButton(17, 32, KeyCommands.KeyRecall);
					
					this.columns[1].InitColumn(46, 94, 1);

					this.columns[1].Buttons[0].InitButton(17, 32, KeyCommands.KeyConvertUnits);

					this.columns[2].InitColumn(99, 132, 1);

					this.columns[2].Buttons[0].InitButton(17, 32, KeyCommands.KeyClear);

					this.columns[3].InitColumn(205, 237, 1);

					this.columns[3].Buttons[0].InitButton(1, 14, KeyCommands.KeyToggleKeypad);
					break;
				case KeypadIndex.Tape:
					this.columns = new KeypadColumn[4];
					
					this.columns[0].InitColumn(4, 41, 1);
					this.columns[0].Buttons[0].InitButton(17, 32, KeyCommands.KeyRecall);
					
					this.columns[1].InitColumn(46, 94, 1);
					this.columns[1].Buttons[0].InitButton(17, 32, KeyCommands.KeyConvertUnits);


					this.columns[2].InitColumn(99, 132, 1);
					this.columns[2].Buttons[0].InitButton(17, 32, KeyCommands.KeyClear);


					this.columns[3].InitColumn(205, 237, 1);
					this.columns[3].Buttons[0].InitButton(1, 14, KeyCommands.KeyToggleKeypad);
					break;
				// A single OK button at the right edge, spanning x 206 to 230.
				case KeypadIndex.PopupDialog:
					this.columns = new KeypadColumn[1];

					this.columns[0].InitColumn(206, 230, 1);

					this.columns[0].Buttons[0].InitButton(1, 18, KeyCommands.KeyOK);
					break;
				case KeypadIndex.TabsOptionsHelp:
					this.columns = new KeypadColumn[2];

					this.columns[0].InitColumn(6, 27, 1);

					this.columns[0].Buttons[0].InitButton(2, 20, KeyCommands.KeySettings);


					this.columns[1].InitColumn(29, 51, 1);

					this.columns[1].Buttons[0].InitButton(2, 20, KeyCommands.KeyHelp);
					break;
				
				// Six columns: the memory keys, the stack and function keys, three digit columns
				// that depend on currentBase, and the operator column.
				case KeypadIndex.MainKeypadWithTabs:
					this.columns = new KeypadColumn[6];
					
					this.columns[0].InitColumn(2, 37, 4);
					this.columns[0].Buttons[0].InitButton(2, 36, KeyCommands.KeyMemory);
					this.columns[0].Buttons[1].InitButton(41, 75, KeyCommands.KeyRecall);
					this.columns[0].Buttons[2].InitButton(80, 114, KeyCommands.KeyMemoryPlus);
					this.columns[0].Buttons[3].InitButton(119, 153, KeyCommands.KeyMemorySubtract);


					this.columns[1].InitColumn(42, 77, 6);
					this.columns[1].Buttons[0].InitButton(2, 23, KeyCommands.KeyToggleSign);
					this.columns[1].Buttons[1].InitButton(28, 49, KeyCommands.KeyEEX);
					this.columns[1].Buttons[2].InitButton(54, 75, KeyCommands.KeySwapXandY);
					this.columns[1].Buttons[3].InitButton(80, 101, KeyCommands.KeyRollStackDown);
					this.columns[1].Buttons[4].InitButton(106, 127, KeyCommands.KeyPercent);
					this.columns[1].Buttons[5].InitButton(132, 153, KeyCommands.KeyPI);

					// The number of buttons per digit column follows the base: 1 for binary, 3 for
					// octal, 4 for decimal and 6 for hex, all spread over the same vertical span.
					// In every base, the bottom slot of the third digit column is Enter in RPN
					// mode and equals otherwise.
					switch(currentBase)
					{
						// Binary gives each digit column one tall button covering y 2 to 153, so
						// the whole height sends one command.
						case Bases.Bin:
							this.columns[2].InitColumn(82, 117, 1);
							this.columns[2].Buttons[0].InitButton(2, 153, KeyCommands.Key0);

							this.columns[3].InitColumn(122, 157, 1);
							this.columns[3].Buttons[0].InitButton(2, 153, KeyCommands.Key1);
							
							this.columns[4].InitColumn(162, 197, 1);

							if(App.Settings.RPNMode)
							{
								this.columns[4].Buttons[0].InitButton(2, 153, KeyCommands.KeyEnter);
							}
							else
							{
								this.columns[4].Buttons[0].InitButton(2, 153, KeyCommands.KeyEqual);
							}
						
							break;
						
					
						// Octal fills a 3 by 3 grid: 5, 6, 7 on the top row, 2, 3, 4 in the
						// middle, and 0, 1 plus Enter or equals at the bottom.
						case Bases.Oct:
							this.columns[2].InitColumn(82, 117, 3);
							this.columns[2].Buttons[0].InitButton(3, 50, KeyCommands.Key5);
							this.columns[2].Buttons[1].InitButton(54, 101, KeyCommands.Key2);
							this.columns[2].Buttons[2].InitButton(105, 153, KeyCommands.Key0);

							this.columns[3].InitColumn(122, 157, 3);
							this.columns[3].Buttons[0].InitButton(3, 50, KeyCommands.Key6);
							this.columns[3].Buttons[1].InitButton(54, 101, KeyCommands.Key3);
							this.columns[3].Buttons[2].InitButton(105, 153, KeyCommands.Key1);

							this.columns[4].InitColumn(162, 197, 3);
							this.columns[4].Buttons[0].InitButton(3, 50, KeyCommands.Key7);
							this.columns[4].Buttons[1].InitButton(54, 101, KeyCommands.Key4);
						
							if(App.Settings.RPNMode)
							{
								this.columns[4].Buttons[2].InitButton(105, 153, KeyCommands.KeyEnter);
							}
							else
							{
								this.columns[4].Buttons[2].InitButton(105, 153, KeyCommands.KeyEqual);
							}
						
							break;
						
						
						// Decimal uses a 4 by 3 grid in phone-pad order with 7, 8, 9 on top, and
						// KeyDecimal beside 0 on the bottom row.
						case Bases.Dec:
							this.columns[2].InitColumn(82, 117, 4);
							this.columns[2].Buttons[0].InitButton(2, 36, KeyCommands.Key7);
							this.columns[2].Buttons[1].InitButton(41, 75, KeyCommands.Key4);
							this.columns[2].Buttons[2].InitButton(80, 114, KeyCommands.Key1);
							this.columns[2].Buttons[3].InitButton(119, 153, KeyCommands.Key0);

							this.columns[3].InitColumn(122, 157, 4);
							this.columns[3].Buttons[0].InitButton(2, 36, KeyCommands.Key8);
							this.columns[3].Buttons[1].InitButton(41, 75, KeyCommands.Key5);
							this.columns[3].Buttons[2].InitButton(80, 114, KeyCommands.Key2);
							this.columns[3].Buttons[3].InitButton(119, 153, KeyCommands.KeyDecimal);
						
							this.columns[4].InitColumn(162, 197, 4);
							this.columns[4].Buttons[0].InitButton(2, 36, KeyCommands.Key9);
							this.columns[4].Buttons[1].InitButton(41, 75, KeyCommands.Key6);
							this.columns[4].Buttons[2].InitButton(80, 114, KeyCommands.Key3);
						
							if(App.Settings.RPNMode)
							{
								this.columns[4].Buttons[3].InitButton(119, 153, KeyCommands.KeyEnter);
							}
							else
							{
								this.columns[4].Buttons[3].InitButton(119, 153, KeyCommands.KeyEqual);
							}
						
							break;

						// Hex uses six rows: Key13 to Key15 on the top row and Key10 to Key12 on
						// the second, above the decimal digits. The middle column's bottom slot
						// stays KeyDecimal as in decimal mode.
						case Bases.Hex:
							this.columns[2].InitColumn(82, 117, 6);
							this.columns[2].Buttons[0].InitButton(2, 24, KeyCommands.Key13);
							this.columns[2].Buttons[1].InitButton(27, 49, KeyCommands.Key10);
							this.columns[2].Buttons[2].InitButton(52, 74, KeyCommands.Key7);
							this.columns[2].Buttons[3].InitButton(77, 100, KeyCommands.Key4);
							this.columns[2].Buttons[4].InitButton(103, 126, KeyCommands.Key1);
							this.columns[2].Buttons[5].InitButton(129, 154, KeyCommands.Key0);

							this.columns[3].InitColumn(122, 157, 6);
							this.columns[3].Buttons[0].InitButton(2, 24, KeyCommands.Key14);
							this.columns[3].Buttons[1].InitButton(27, 49, KeyCommands.Key11);
							this.columns[3].Buttons[2].InitButton(52, 74, KeyCommands.Key8);
							this.columns[3].Buttons[3].InitButton(77, 100, KeyCommands.Key5);
							this.columns[3].Buttons[4].InitButton(103, 126, KeyCommands.Key2);
							this.columns[3].Buttons[5].InitButton(129, 154, KeyCommands.KeyDecimal);
							
							this.columns[4].InitColumn(162, 197, 6);
							this.columns[4].Buttons[0].InitButton(2, 24, KeyCommands.Key15);
							this.columns[4].Buttons[1].InitButton(27, 49, KeyCommands.Key12);
							this.columns[4].Buttons[2].InitButton(52, 74, KeyCommands.Key9);
							this.columns[4].Buttons[3].InitButton(77, 100, KeyCommands.Key6);
							this.columns[4].Buttons[4].InitButton(103, 126, KeyCommands.Key3);
						
							if(App.Settings.RPNMode)
							{
								this.columns[4].Buttons[5].InitButton(129, 154, KeyCommands.KeyEnter);
							}
							else
							{
								this.columns[4].Buttons[5].InitButton(129, 154, KeyCommands.KeyEqual);
							}										
						
							break;
					}

					// The operator column sits at x 202 to 237 in every base, so it is set after
					// the base switch.
					this.columns[5].InitColumn(202, 237, 6);
					this.columns[5].Buttons[0].InitButton(2, 23, KeyCommands.KeyBackspace);
					this.columns[5].Buttons[1].InitButton(28, 49, KeyCommands.KeyCE);
					this.columns[5].Buttons[2].InitButton(54, 75, KeyCommands.KeyDivide);
					this.columns[5].Buttons[3].InitButton(80, 101, KeyCommands.KeyMultiply);
					this.columns[5].Buttons[4].InitButton(106, 127, KeyCommands.KeySubtract);
					this.columns[5].Buttons[5].InitButton(132, 153, KeyCommands.KeyAdd);	
					
					break;
				// Eight narrow columns of three buttons each. Only the bottom button of column 5
				// depends on RPN mode, so this layout ignores currentBase even though SetBase
				// rebuilds it.
				case KeypadIndex.TabMini:

					this.columns = new KeypadColumn[8];

					this.columns[0].InitColumn(2, 24, 3);
					this.columns[0].Buttons[0].InitButton(3, 18, KeyCommands.KeyToggleSign);
					this.columns[0].Buttons[1].InitButton(21, 36, KeyCommands.KeyEEX);
					this.columns[0].Buttons[2].InitButton(39, 54, KeyCommands.KeyDecimal);

					this.columns[1].InitColumn(27, 49, 3);	
					this.columns[1].Buttons[0].InitButton(3, 18, KeyCommands.KeySwapXandY);
					this.columns[1].Buttons[1].InitButton(21, 36, KeyCommands.KeyRollStackDown);
					this.columns[1].Buttons[2].InitButton(39, 54, KeyCommands.Key0);

					this.columns[2].InitColumn(52, 74, 3);	
					this.columns[2].Buttons[0].InitButton(3, 18, KeyCommands.Key7);
					this.columns[2].Buttons[1].InitButton(21, 36, KeyCommands.Key4);
					this.columns[2].Buttons[2].InitButton(39, 54, KeyCommands.Key1);

					this.columns[3].InitColumn(77, 99, 3);	
					this.columns[3].Buttons[0].InitButton(3, 18, KeyCommands.Key8);
					this.columns[3].Buttons[1].InitButton(21, 36, KeyCommands.Key5);
					this.columns[3].Buttons[2].InitButton(39, 54, KeyCommands.Key2);


					this.columns[4].InitColumn(102, 124, 3);	
					this.columns[4].Buttons[0].InitButton(3, 18, KeyCommands.Key9);
					this.columns[4].Buttons[1].InitButton(21, 36, KeyCommands.Key6);
					this.columns[4].Buttons[2].InitButton(39, 54, KeyCommands.Key3);

					this.columns[5].InitColumn(127, 149, 3);	
					this.columns[5].Buttons[0].InitButton(3, 18, KeyCommands.KeySubtract);
					this.columns[5].Buttons[1].InitButton(21, 36, KeyCommands.KeyAdd);				
					if(App.Settings.RPNMode)
					{
						this.columns[5].Buttons[2].InitButton(39, 54, KeyCommands.KeyEnter);
					}
					else
					{
						this.columns[5].Buttons[2].InitButton(39, 54, KeyCommands.KeyEqual);
					}



					this.columns[6].InitColumn(152, 174, 3);	
					this.columns[6].Buttons[0].InitButton(3, 18, KeyCommands.KeyDivide);
					this.columns[6].Buttons[1].InitButton(21, 36, KeyCommands.KeyMultiply);
					this.columns[6].Buttons[2].InitButton(39, 54, KeyCommands.KeyPercent);

					this.columns[7].InitColumn(177, 199, 3);	
					this.columns[7].Buttons[0].InitButton(3, 18, KeyCommands.KeyBackspace);
					this.columns[7].Buttons[1].InitButton(21, 36, KeyCommands.KeyCE);
					this.columns[7].Buttons[2].InitButton(39, 54, KeyCommands.KeyPI);
					break;
			}
		}

		/// <summary>
		/// When the Panel gets invaliated, this draws the Keypad.
		/// </summary>
		/// <param name="e">PaintEventArgs</param>
		protected override void OnPaint (PaintEventArgs e) 
		{
			// While a key is held, only that key's rectangle is copied from the pressed bitmap,
			// with the same rectangle as source and destination so the pixels stay aligned.
			// Otherwise the whole normal bitmap is drawn at the origin.
			if(this.lastKeyPressed != KeyCommands.KeyNone)
			{
				e.Graphics.DrawImage(this.kpPressed, pressedRect, pressedRect, GraphicsUnit.Pixel);
			}
			else
			{
				e.Graphics.DrawImage(this.kpImage, 0, 0);
			}

			//this only shows the names of the mini unit button images
			if(this.keypadIndex == KeypadIndex.MiniUnits)
			{
				// Unit labels are drawn over the bitmap because the mini units picture has blank
				// buttons. While a key is held, only its label is redrawn, in white over the
				// pressed area; otherwise every label is drawn in black.
				if(this.lastKeyPressed != KeyCommands.KeyNone)
				{
					int unitButtonIndex = App.GetUnitButtonIndex(this.lastKeyPressed);
					string name = App.Settings.quickPickUnits[unitButtonIndex];
					// Names longer than 6 characters use the smaller font and are cut to 8
					// characters. For example, a 10-character name keeps only its first 8, while a
					// 6-character name keeps the normal font and its full text.
					if(name.Length > 6)
					{
						if(name.Length > 8)
						{
							name = name.Substring(0, 8);
						}
					
						DrawText.DrawString(e.Graphics, name, App.Fonts.UnitButtonSmall, App.Brushes.White, 
							this.pressedRect, ContentAlignment.MiddleCenter, false, true);
					}
					else
					{
						DrawText.DrawString(e.Graphics, name, App.Fonts.UnitButton, App.Brushes.White, 
							this.pressedRect, ContentAlignment.MiddleCenter, false, true);
					}
				}
				else
				{
					this.DrawUnitsOnButtons(e.Graphics);
				}
			}
			

			// Text is drawn after the keypad and labels so it sits on top of them.
			if(this.Text.Length > 0)
			{
				e.Graphics.DrawString(this.Text, App.Fonts.Label, App.Brushes.White, new Rectangle(4, 0, 
                    this.Width, 18));
			}

			// Calling the base raises the Paint event for any outside handlers once the keypad is
			// fully drawn.
			base.OnPaint (e);
		}

		/// <summary>
		/// Draws every unit name on its button of the mini units keypad. The check repeats
		/// OnPaint's guard, so the method does nothing for any other keypad.
		/// </summary>
		private void DrawUnitsOnButtons(Graphics graphics)
		{
			if(this.keypadIndex == KeypadIndex.MiniUnits)
			{
				Rectangle buttonRect;
				KeypadColumn column;
				KeypadButton currButton;

				for(int i = 0; i < this.columns.Length; i++)
				{
					column = this.columns[i];
					for (int j = 0; j < column.Buttons.Length; j++ )
					{
						// The label box comes from the column's x edges and the button's y edges;
						// for column 1 and its first button that is x 53, y 3, width 46 and height
						// 15.
						currButton = column.Buttons[j];
						//only need to mess with Buttons, since that is what the
						//unit buttons are on the MiniKeypad
						buttonRect = new Rectangle(column.left, currButton.top, column.right - column.left,
							currButton.bottom - currButton.top);
				
						// App.GetUnitButtonIndex maps the button's command to a slot in
						// App.Settings.quickPickUnits, so each label is read from that settings
						// list on every paint.
						int unitButtonIndex = App.GetUnitButtonIndex(currButton.keyID);
						string name = App.Settings.quickPickUnits[unitButtonIndex];
						if(name.Length > 6)
						{
							if(name.Length > 8)
							{
								name = name.Substring(0, 8);
							}
					
							DrawText.DrawString(graphics, name, App.Fonts.UnitButtonSmall, App.Brushes.Black, 
								buttonRect, ContentAlignment.MiddleCenter, false, true);
						}
						else
						{
							DrawText.DrawString(graphics, name, App.Fonts.UnitButton, App.Brushes.Black, 
								buttonRect, ContentAlignment.MiddleCenter, false, true);
						}
					}			
				}
			}
		}
		/// <summary>
		/// When the mouse is pressed, we need to see, again by reapeated
		/// use of the KeypadColumn struct, which key was pressed.
		/// Again, it only checks the "up and down" values, since this is
		/// all column based, and not row based.
		/// </summary>
		/// <param name="e">MouseEventArgs</param>
		protected override void OnMouseDown (MouseEventArgs e) 
		{
			// The entry found in the parent's collection is this control, and focus is requested
			// if it is missing. A press is handled only if the control holds focus afterwards, so
			// when the focus request fails the click is ignored and no MouseDown event is raised.
			int i = base.Parent.Controls.IndexOf(this);
			bool result = base.Parent.Controls[i].Focused;

			if(!result)
			{
				result = base.Focus();
			}

			if(base.Parent.Controls[i].Focused)
			{
				// A press outside every button leaves lastKeyPressed at KeyNone, and nothing is
				// repainted.
				this.lastKeyPressed = this.GetKeyPressed(e.X, e.Y);
				if(lastKeyPressed != KeyCommands.KeyNone)
				{
					// The rectangle is saved so the release restores exactly the area that was
					// drawn pressed.
					this.lastRect = pressedRect;
					Invalidate(pressedRect);
				}
				base.OnMouseDown (e);
			}
		}

		/// <summary>
		/// Fires off event ImageKeypadEventHandler when the mouse has been raised.
		/// </summary>
		/// <param name="e">MouseEventArgs</param>
		protected override void OnMouseUp (MouseEventArgs e) 
		{
			// Responds only while focused, matching the condition used in OnMouseDown.
			if(base.Parent.Controls[base.Parent.Controls.IndexOf(this)].Focused)
			{
				if(lastKeyPressed != KeyCommands.KeyNone)
				{
					// The key is sent only if the release lands on the same key as the press, so
					// dragging off a key before letting go cancels it.
					if(lastKeyPressed == this.GetKeyPressed(e.X, e.Y))
					{
						ImageKeypadEventArgs args = new ImageKeypadEventArgs(this.lastKeyPressed,e.X,e.Y);
						OnKeypressed(args);
						
					}
					
					// The held state is cleared whether or not the key was sent, and lastRect is
					// repainted from the normal bitmap.
					this.lastKeyPressed = KeyCommands.KeyNone;
					Invalidate(lastRect);
				}
				else
				{
					// When no key was held, the event still fires, carrying KeyNone together with
					// the release position.
					ImageKeypadEventArgs args = new ImageKeypadEventArgs(this.lastKeyPressed,e.X,e.Y);
					OnKeypressed(args);
				}

				base.OnMouseUp (e);
			}
		}

		/// <summary>
		/// Standard code to dispatch an event handler.
		/// </summary>
		public event ImageKeypadEventHandler KeypadKeyPressed;
		/// <summary>
		/// Raises KeypadKeyPressed with this control as the sender; with no subscribers nothing
		/// happens.
		/// </summary>
		protected virtual void OnKeypressed(ImageKeypadEventArgs e)
		{
			if(KeypadKeyPressed != null)
			{
				KeypadKeyPressed(this, e);
			}
		}

		/// <summary>
		/// Builds the normal and pressed keypad images with the DrawKeypad class.
		/// </summary>
		private void DrawKeypadImages()
		{
			// Each case builds a DrawKeypad, draws every button onto it, then hands over its
			// normal and pressed bitmaps. The drawn positions and sizes line up with the column
			// and button edges in LoadKeypad, so moving or resizing a button means changing both
			// methods.
			DrawKeypad makeKeypadImage = null;

			
			switch (keypadIndex)
			{
				case KeypadIndex.Memory:
					makeKeypadImage  = new DrawKeypad(240, 34, 1, Color.White, Color.FromArgb(100,100,100), Color.FromArgb(250,250, 230),
						false, 16, Color.FromArgb(112, 134, 185));
					makeKeypadImage.FontBold = false;	
					makeKeypadImage.DrawButton("Recall", 4, 17, 38, 16, Color.Black, Color.FromArgb(0, 255, 0), false);
					makeKeypadImage.DrawButton("Convert", 46, 17, 49, 16, Color.Black, Color.FromArgb(0, 255, 0), false);
					makeKeypadImage.DrawButton("Clear", 99, 17, 34, 16, Color.Black, Color.FromArgb(0,255,0), false);
					// This image button is drawn at x 205, y 1, the same spot as the fourth
					// column's toggle button in LoadKeypad.
					makeKeypadImage.DrawButton(App.Images.MiniUp,  App.Images.MiniDown, 205, 1);
					break;
				
				case KeypadIndex.Tape:
					makeKeypadImage  = new DrawKeypad(240, 34, 1, Color.White, Color.FromArgb(100, 100, 100), 
						Color.FromArgb(250, 250, 230), false, 16, Color.FromArgb(112, 134, 185));
					makeKeypadImage.FontBold = false;	
					makeKeypadImage.DrawButton("Recall", 4, 17, 38, 16, Color.White, Color.Blue, false);
					makeKeypadImage.DrawButton("Convert", 46, 17, 49, 16, Color.White, Color.Blue, false);
					makeKeypadImage.DrawButton("Clear", 99, 17, 34, 16, Color.White, Color.Blue, false);
					makeKeypadImage.DrawButton(App.Images.MiniUp,  App.Images.MiniDown, 205, 1);
					break;
				
				case KeypadIndex.TabsOptionsHelp:
					makeKeypadImage  = new DrawKeypad(52, 21, 1, Color.White, Color.Black, Color.White, 
						false, 1, Color.Black);
					
					makeKeypadImage.DrawButton(App.Images.Options, App.Images.OptionsPressed, 6, 2);
					makeKeypadImage.DrawButton(App.Images.Help, App.Images.HelpPressed, 29, 2);
					break;
				
				case KeypadIndex.PopupDialog:
					makeKeypadImage  = new DrawKeypad(230, 23, 1, Color.FromArgb(112, 134, 185), Color.Black, 
						Color.White, false, 0, Color.White);
					
					makeKeypadImage.DrawButton(App.Images.Ok, App.Images.OkPressed, 210, 1);
					break;
				
				case KeypadIndex.MainKeypadWithTabs:
					// The left two columns are drawn first, then the digit block chosen by
					// currentBase, then the operator column at x 202. LoadKeypad follows the same
					// branches and the same RPN choice.
					makeKeypadImage  = new DrawKeypad(240, 155, 1, Color.White, Color.FromArgb(100, 100, 100), 
						Color.FromArgb(250, 250, 230), false, 0, Color.White);

					// Left Side buttons		
					makeKeypadImage.DrawButton("MEM", 2, 1, 36, 35, Color.Black, Color.FromArgb(0, 255, 0), false);
					makeKeypadImage.DrawButton("RCL", 2, 40, 36, 35, Color.Black, Color.FromArgb(0, 255, 0), false);
					makeKeypadImage.DrawButton("M+", 2, 79, 36, 35, Color.Black, Color.FromArgb(0, 255, 0), false);
					makeKeypadImage.DrawButton("M-", 2, 118, 36, 35, Color.Black, Color.FromArgb(0, 255,0), false);

					// Right Side buttons
					makeKeypadImage.DrawButton("CHS", 42, 1, 36, 22, Color.Black, Color.FromArgb(179, 214, 214), false);
					makeKeypadImage.DrawButton("EEX", 42, 27, 36, 22, Color.Black, Color.FromArgb(179, 214, 214), false);
					makeKeypadImage.DrawButton(App.Images.SwapXandY,  App.Images.SwapXandYPressed, 42, 53, 36, 22, 
						Color.Black, Color.FromArgb(179, 214, 214));
					makeKeypadImage.DrawButton(App.Images.RollDown, App.Images.RollDownPressed, 42, 79, 36, 22, 
						Color.Black, Color.FromArgb(179, 214, 214));
					makeKeypadImage.DrawButton("%", 42, 105, 36, 22, Color.Black, Color.FromArgb(179, 214, 214), false);
					makeKeypadImage.DrawButton(App.Images.Pi, App.Images.PiPressed, 42, 131, 36, 22, 
						Color.Black, Color.FromArgb(179, 214, 214));
					
					// Digit key heights shrink as the number of buttons per column grows: 151 for
					// binary, 48 for octal, 35 for decimal and 23 for hex.
					switch(currentBase)
					{
						case Bases.Bin:
							makeKeypadImage.DrawButton("0", 82, 2, 35, 151, Color.White, Color.Black, true);
							
							makeKeypadImage.DrawButton("1", 122, 2, 35, 151, Color.White, Color.Black, true);
							if(App.Settings.RPNMode)
							{
								makeKeypadImage.DrawButton("Enter", 162, 2, 35, 151, Color.Yellow, Color.Blue, false);
							}
							else
							{
								makeKeypadImage.DrawButton("=", 162, 2, 35, 151, Color.Yellow, Color.Blue, true);
							}
							break;
						
					
						case Bases.Oct:
							makeKeypadImage.DrawButton("5", 82, 1, 35, 48, Color.White, Color.Black, true);
							makeKeypadImage.DrawButton("2", 82, 53, 35, 48, Color.White, Color.Black, true);							
							makeKeypadImage.DrawButton("0", 82, 105, 35, 48, Color.White, Color.Black, true);

							makeKeypadImage.DrawButton("6", 122, 1, 35, 48, Color.White, Color.Black, true);
							makeKeypadImage.DrawButton("3", 122, 53, 35, 48, Color.White, Color.Black, true);
							makeKeypadImage.DrawButton("1", 122, 105, 35, 48, Color.White, Color.Black, true);

							makeKeypadImage.DrawButton("7", 162, 1, 35, 48, Color.White, Color.Black, true);
							makeKeypadImage.DrawButton("4", 162, 53, 35, 48, Color.White, Color.Black, true);
						
							if(App.Settings.RPNMode)
							{
								makeKeypadImage.DrawButton("Enter", 162, 105, 35, 48, Color.Yellow, Color.Blue, false);
							}
							else
							{
								makeKeypadImage.DrawButton("=", 162, 105, 35, 48, Color.Yellow, Color.Blue, true);
							}

							break;
					
						case Bases.Dec:
							makeKeypadImage.DrawButton("7", 82, 1, 36, 35, Color.White, Color.Black, true);
							makeKeypadImage.DrawButton("4", 82, 40, 36, 35, Color.White, Color.Black, true);
							makeKeypadImage.DrawButton("1", 82, 79, 36, 35, Color.White, Color.Black, true);							
							makeKeypadImage.DrawButton("0", 82, 118, 36, 35, Color.White, Color.Black, true);
							
							makeKeypadImage.DrawButton("8", 122, 1, 36, 35, Color.White, Color.Black, true);
							makeKeypadImage.DrawButton("5", 122, 40, 36, 35, Color.White, Color.Black, true);
							makeKeypadImage.DrawButton("2", 122, 79, 36, 35, Color.White, Color.Black, true);
							// The separator key's label is taken from App.NumberDecimalSeparator,
							// so its text follows that value, while its hit region still sends
							// KeyDecimal.
							makeKeypadImage.DrawButton(App.NumberDecimalSeparator, 122, 118, 36, 35, Color.White, 
								Color.Black, true);

							makeKeypadImage.DrawButton("9", 162, 1, 36, 35, Color.White, Color.Black, true);
							makeKeypadImage.DrawButton("6", 162, 40, 36, 35, Color.White, Color.Black, true);
							makeKeypadImage.DrawButton("3", 162, 79, 36, 35, Color.White, Color.Black, true);
							if(App.Settings.RPNMode)
							{
								makeKeypadImage.DrawButton("Enter", 162, 118, 36, 35, Color.Yellow, Color.Blue, false);
							}
							else
							{
								makeKeypadImage.DrawButton("=", 162, 118, 36, 35, Color.Yellow, Color.Blue, true);
							}
							break;

						case Bases.Hex:					
							// The lower-case letters sit where LoadKeypad places Key10 to Key15,
							// with d, e, f on the top row and a, b, c below them.
							makeKeypadImage.DrawButton("d", 82, 1, 35, 23, Color.White, Color.Black, false);
							makeKeypadImage.DrawButton("a", 82, 27, 35, 23, Color.White, Color.Black, false);
							makeKeypadImage.DrawButton("7", 82, 53, 35, 23, Color.White, Color.Black, false);
							makeKeypadImage.DrawButton("4", 82, 79, 35, 23, Color.White, Color.Black, false);							
							makeKeypadImage.DrawButton("1", 82, 105, 35, 23, Color.White, Color.Black, false);
							makeKeypadImage.DrawButton("0", 82, 131, 35, 23, Color.White, Color.Black, false);

							
							makeKeypadImage.DrawButton("e", 122, 1, 35, 23, Color.White, Color.Black, false);
							makeKeypadImage.DrawButton("b", 122, 27, 35, 23, Color.White, Color.Black, false);
							makeKeypadImage.DrawButton("8", 122, 53, 35, 23, Color.White, Color.Black, false);
							makeKeypadImage.DrawButton("5", 122, 79, 35, 23, Color.White, Color.Black, false);
							makeKeypadImage.DrawButton("2", 122, 105, 35, 23, Color.White, Color.Black, false);
							makeKeypadImage.DrawButton(App.NumberDecimalSeparator, 122, 131, 35, 23, Color.White, 
								Color.Black, false);
							
							makeKeypadImage.DrawButton("f", 162, 1, 35, 23, Color.White, Color.Black, false);
							makeKeypadImage.DrawButton("c", 162, 27, 35, 23, Color.White, Color.Black, false);
							makeKeypadImage.DrawButton("9", 162, 53, 35, 23, Color.White, Color.Black, false);
							makeKeypadImage.DrawButton("6", 162, 79, 35, 23, Color.White, Color.Black, false);
							makeKeypadImage.DrawButton("3", 162, 105, 35, 23, Color.White, Color.Black, false);
							if(App.Settings.RPNMode)
							{
								makeKeypadImage.DrawButton("Enter", 162, 131, 35, 23, Color.Yellow, Color.Blue, false);
							}
							else
							{
								makeKeypadImage.DrawButton("=", 162, 131, 35, 23, Color.Yellow, Color.Blue, true);
							}					
							break;
					}

					makeKeypadImage.DrawButton(App.Images.Backspace, App.Images.BackspacePressed, 202, 1, 36, 22, 
						Color.Black, Color.FromArgb(216, 216, 152));
					makeKeypadImage.DrawButton("CLR", 202, 27, 36, 22, Color.Black, Color.FromArgb(216, 216, 152), false);
					makeKeypadImage.DrawButton("÷", 202, 53, 36, 22, Color.Yellow, Color.Blue, true);
					makeKeypadImage.DrawButton("×", 202, 79, 36, 22, Color.Yellow, Color.Blue, true);
					makeKeypadImage.DrawButton("–", 202, 105, 36, 22, Color.Yellow, Color.Blue, true);
					makeKeypadImage.DrawButton("+", 202, 131, 36, 22, Color.Yellow, Color.Blue, true);

					break;
					
				// The mini units picture draws plain buttons with no text. OnPaint and
				// DrawUnitsOnButtons add the unit names on each paint, so a changed name needs
				// only a repaint, not a rebuild.
				case KeypadIndex.MiniUnits:
					makeKeypadImage  = new DrawKeypad(203, 59, 1, Color.FromArgb(255, 247, 213), Color.White, Color.FromArgb(100, 100, 100), true, 0, Color.White);
					//row 1
					makeKeypadImage.DrawButton(3, 3, 47, 16, Color.FromArgb(246, 248, 255));
					makeKeypadImage.DrawButton(53, 3, 47, 16, Color.FromArgb(246, 248, 255));
					makeKeypadImage.DrawButton(103, 3, 47, 16, Color.FromArgb(246, 248, 255));
					makeKeypadImage.DrawButton(153, 3, 47, 16, Color.FromArgb(246, 248, 255));
					
					//row 2
					makeKeypadImage.DrawButton(3, 21, 47, 16, Color.FromArgb(246, 248, 255));
					makeKeypadImage.DrawButton(53, 21, 47, 16, Color.FromArgb(246, 248, 255));
					makeKeypadImage.DrawButton(103, 21, 47, 16, Color.FromArgb(246, 248, 255));
					makeKeypadImage.DrawButton(153, 21, 47, 16, Color.FromArgb(246, 248, 255));
					
					//row 3
					makeKeypadImage.DrawButton(3, 39, 47, 16, Color.FromArgb(246, 248, 255));
					makeKeypadImage.DrawButton(53, 39, 47, 16, Color.FromArgb(246, 248, 255));
					makeKeypadImage.DrawButton(103, 39, 47, 16, Color.FromArgb(246, 248, 255));
					makeKeypadImage.DrawButton(153, 39, 47, 16, Color.FromArgb(246, 248, 255));
					break;
				
				case KeypadIndex.Math1:
				case KeypadIndex.MiniMath:
					makeKeypadImage  = new DrawKeypad(203, 59, 1, Color.FromArgb(255, 247, 213), Color.White, 
						Color.FromArgb(100, 100, 100), true, 0, Color.White);	
					makeKeypadImage.DrawButton("x^2^", 3, 3, 37, 16, Color.Black, Color.Yellow, false);
					makeKeypadImage.DrawButton(App.Images.SquareRoot, App.Images.SquareRootPressed, 3, 21, 37, 16, 
						Color.Black, Color.Yellow);
					makeKeypadImage.DrawButton("y^x^", 3, 39, 37, 16, Color.Black, Color.Yellow, false);
					
					makeKeypadImage.DrawButton("LOG", 43, 3, 37, 16, Color.Black, Color.FromArgb(245, 42, 245), false);
					makeKeypadImage.DrawButton("10^x^", 43, 21, 37, 16, Color.Black, Color.FromArgb(245, 42, 245), false);
					makeKeypadImage.DrawButton("1/x", 43, 39, 37, 16, Color.Black, Color.FromArgb(125, 167, 217), false);
					
					makeKeypadImage.DrawButton("LN", 83, 3, 37, 16, Color.Black, Color.FromArgb(245, 42, 245), false);
					makeKeypadImage.DrawButton("e^x^", 83, 21, 37, 16, Color.Black, Color.FromArgb(245, 42, 245), false);
					makeKeypadImage.DrawButton("x !", 83, 39, 37, 16, Color.Black, Color.FromArgb(130, 202, 156), false);
					
					makeKeypadImage.DrawButton("sin", 123, 3, 37, 16, Color.Black, Color.FromArgb(255, 64, 64), false);
					makeKeypadImage.DrawButton("cos", 123, 21, 37, 16, Color.Black, Color.FromArgb(255, 64, 64), false);
					makeKeypadImage.DrawButton("tan", 123, 39, 37, 16, Color.Black, Color.FromArgb(255, 64, 64), false);
					
					makeKeypadImage.DrawButton("asin", 163, 3, 37, 16, Color.Black, Color.FromArgb(255, 64, 64), false);
					makeKeypadImage.DrawButton("acos", 163, 21, 37, 16, Color.Black, Color.FromArgb(255, 64, 64), false);
					makeKeypadImage.DrawButton("atan", 163, 39, 37, 16, Color.Black, Color.FromArgb(255, 64, 64), false);
					
					break;
				
				// The column order here matches LoadKeypad: sign, exponent and separator at the
				// left, digits in the middle, and operators and clear keys at the right.
				case KeypadIndex.TabMini:
					makeKeypadImage = new DrawKeypad(203, 59, 1, Color.FromArgb(255, 247, 213), 
						Color.FromArgb(100, 100, 100), Color.FromArgb(250, 250, 250), true, 0, Color.White);
					//column 1
					makeKeypadImage.DrawButton("+/-", 2, 3, 23, 16, Color.Black, Color.FromArgb(179, 214, 214), false);
					makeKeypadImage.DrawButton("EEX", 2, 21, 23, 16, Color.Black, Color.FromArgb(179, 214, 214), false);
					makeKeypadImage.DrawButton(App.NumberDecimalSeparator, 2, 39, 23, 16, Color.White, Color.Black, 
						false);
					
					//column 2
					makeKeypadImage.DrawButton( App.Images.SwapXandY,  App.Images.SwapXandYPressed, 27, 3, 23, 16, 
						Color.Black, Color.FromArgb(179, 214, 214));
					makeKeypadImage.DrawButton( App.Images.RollDown,  App.Images.RollDownPressed, 27, 21, 23, 16, 
						Color.Black, Color.FromArgb(179, 214, 214));
					makeKeypadImage.DrawButton("0", 27, 39, 23, 16, Color.White, Color.Black, false);
					
					//column 3
					makeKeypadImage.DrawButton("7", 52, 3, 23, 16, Color.White, Color.Black, false);
					makeKeypadImage.DrawButton("4", 52, 21, 23, 16, Color.White, Color.Black, false);
					makeKeypadImage.DrawButton("1", 52, 39, 23, 16, Color.White, Color.Black, false);
					
					//column 4
					makeKeypadImage.DrawButton("8", 77, 3, 23, 16, Color.White, Color.Black, false);
					makeKeypadImage.DrawButton("5", 77, 21, 23, 16, Color.White, Color.Black, false);
					makeKeypadImage.DrawButton("2", 77, 39, 23, 16, Color.White, Color.Black, false);
					
					//column 5
					makeKeypadImage.DrawButton("9", 102, 3, 23, 16, Color.White, Color.Black, false);
					makeKeypadImage.DrawButton("6", 102, 21, 23, 16, Color.White, Color.Black, false);
					makeKeypadImage.DrawButton("3", 102, 39, 23, 16, Color.White, Color.Black, false);
					
					//column 6
					makeKeypadImage.DrawButton("–", 127, 3, 23, 16, Color.Yellow, Color.Blue, false);
					makeKeypadImage.DrawButton("+", 127, 21, 23, 16, Color.Yellow, Color.Blue, false);
					// Must agree with the RPN choice that LoadKeypad makes for the same slot, or
					// the label and the command sent will differ.
					if(App.Settings.RPNMode)
					{
						makeKeypadImage.DrawButton("Ent", 127, 39, 23, 16, Color.Yellow, Color.Blue, false);
					}
					else
					{
						makeKeypadImage.DrawButton("=", 127, 39, 23, 16, Color.Yellow, Color.Blue, false);
					}
					
					//column 7
					makeKeypadImage.DrawButton("÷", 152, 3, 23, 16, Color.Yellow, Color.Blue, false);
					makeKeypadImage.DrawButton("×", 152, 21, 23, 16, Color.Yellow, Color.Blue, false);
					makeKeypadImage.DrawButton("%", 152, 39, 23, 16, Color.Black, Color.FromArgb(179, 214, 214), false);
					
					//column 8
					makeKeypadImage.DrawButton( App.Images.Backspace,  App.Images.BackspacePressed, 177, 3, 23, 
						16, Color.Black, Color.FromArgb(216, 216, 152));
					makeKeypadImage.DrawButton("CLR", 177, 21, 23, 16, Color.Black, Color.FromArgb(216, 212, 152), false);
					makeKeypadImage.DrawButton( App.Images.Pi,  App.Images.PiPressed, 177, 39, 23, 16, Color.Black, 
						Color.FromArgb(179, 214, 214));
					break;
			}

			//set KeypadImage and KeypadPressed image to be what DrawKeypad returns
			if(makeKeypadImage != null)
			{
				// Old bitmaps are disposed before they are replaced, since each rebuild from
				// SetBase or RedrawKeypad creates new ones. When no case matched, makeKeypadImage
				// stays null and the current pictures are kept.
				if(kpImage != null) kpImage.Dispose();
				if(kpPressed != null) kpPressed.Dispose();
				kpImage = makeKeypadImage.KeypadBitmap;
				kpPressed = makeKeypadImage.KeypadPressedBitmap;
				// The builder is disposed only after both bitmaps have been taken from it.
				makeKeypadImage.Dispose();
			}
		}
	}
}
