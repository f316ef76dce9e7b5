/*
 * Runs the calculator application and holds the state and helpers its forms share through static
 * members. Main reads Settings and WinSettings from files under the per-user settings folder,
 * loads unit data, builds the color-key image attributes and the embedded images, then blocks in
 * Application.Run until the main form closes. Shutdown later disposes the shared images, fonts and
 * brushes, which must not be drawn with afterward. The calculator stack lives in stackValues with
 * the newest entry (X) last, and RecallValue, AddValue, RemoveValue, ClearValues and RollStackDown
 * edit it together with MainDisplay's X and Y values. Unit-choice dialogs, culture number formats
 * cached on first use, currency symbol lookup and an exchange-rate table read from a local Rates
 * file complete the class, along with nested helpers for drawing and context-menu visibility.
 */
using System;
using System.IO;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.Globalization;
using System.Data;

using Microsoft.Win32;
using Microsoft.Win32.Security;

namespace Valsara.Advantage
{
	/// <summary>
	/// The Application Class
	/// </summary>
	internal class App
	{

        #region Private member(s)

        /// <summary>
        /// Caches for the culture number strings, filled on first read by NumberDecimalSeparator,
        /// NumberGroupSeparator, NegativeSign and NumberFormatString. A getter reads the current
        /// culture only while its cache still holds this initial value, so a culture change after
        /// the first read is not picked up.
        /// </summary>
        private static String numberDecimalSeparator = "";
        private static String numberGroupSeparator = "";
        private static String negativeSign = "";
        private static String numberFormatString = "";

        #endregion Private member(s)

        #region Public member(s)

        /// <summary>
        /// Created and filled in Main from the WinSettings file in ApplicationSettingsPath; it is
        /// null until Main reaches that step.
        /// </summary>
        public static CalculatorWinSettings WinSettings;

        /// <summary>
        /// Assigned in Main just before Application.Run; QuestionDialog passes it as the owner of
        /// every modal question dialog.
        /// </summary>
        public static Forms.frmMain MainForm;

        /// <summary>
        /// A one-character string holding the tab character (character code 9).
        /// </summary>
        public static string DataSeperator = (Convert.ToChar(9)).ToString();

        /// <summary>
        /// The display whose XValue and YValue the stack functions read and replace. RecallValue,
        /// RecallUnits, ValidateQuantityType and ConvertUnitsUsingPopup dereference it without a
        /// null check, so it must be assigned before any of them runs.
        /// </summary>
        public static Controls.CalcImageDisplay MainDisplay;

        /// <summary>
        /// Created when the type initializes, so it can be read before Main; its values come from
        /// the Settings file that Main reads first.
        /// </summary>
        public static CalculatorSettings Settings = new CalculatorSettings();

        public static Enums.RegistrationType RegistrationType;
        public static String RegistrationCode;
        public static int SerialNumber;
        /// <summary>
        /// Starts as the moment the App type was initialized, not the moment of any registration
        /// check.
        /// </summary>
        public static DateTime LastDemoRegistrationCheckDate = DateTime.Now;
        public static int EvaluationDaysRemaining;

        public static QuantityTypesCollection QuantityTypes = new QuantityTypesCollection();
        public static UnitDefinitionsCollection UnitDefinitions = new UnitDefinitionsCollection();
        public static Boolean recallPressed = false;
        public static UnitDefinition lastUnit;

        /// <summary>
        /// The calculator stack, keyed by each value's Key. Index 0 is the oldest entry and the
        /// last entry is the current X, which AddValue appends. RollStackDown replaces this field
        /// with a new collection, so code that keeps the old reference will see a stale stack.
        /// </summary>
        public static DimensionalValueCollection stackValues = new DimensionalValueCollection();

        public static Enums.KeyCommands lastKeyPressed = Enums.KeyCommands.KeyNone;
        public static Enums.KeyCommands lastActionKeyPressed = Enums.KeyCommands.KeyNone;
        /// <summary>
        /// Read and cleared by RecallValue in RPN mode. When it is set, the current X is removed
        /// from the stack so the recalled value takes its place instead of being added on top of
        /// it.
        /// </summary>
        public static bool doubleXOnStack = false;

        /// <summary>
        /// Upper bound enforced by AddValue. With 6 entries already present, adding a seventh drops
        /// the entry at index 0, leaving 6.
        /// </summary>
        public static int maxCalcStackSize = 6;

        #endregion Public member(s)

        /// <summary>
        /// Read from Application.ProductName when the type initializes; ApplicationSettingsPath
        /// also uses it as the name of the per-user settings folder.
        /// </summary>
        public static String Title = Application.ProductName;

        /// <summary>
        /// Loaded from the embedded wave resource when the type initializes and played by KeyClick.
        /// </summary>
        private static Sound keySound = new Sound(Assembly.GetExecutingAssembly().GetManifestResourceStream("Valsara.Advantage.KeySound.wav"));

        /// <summary>
        /// Created in Main, so PushCursor, PopCursor and RefreshCursor must not be called before
        /// Main has run.
        /// </summary>
        private static Stack cursorStack;

        /// <summary>
        /// Private so that App is used only through its static members.
        /// </summary>
        private App()
        {
        }

        #region Main method

        /// <summary>
        /// The single-threaded apartment is required by Windows Forms for the clipboard and modal
        /// dialogs used later. The setup order matters: Settings is read first, units data is
        /// loaded before the main form is built, and ImageAttributes.InitAttributes runs before any
        /// button image is drawn with its color key.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            // First read settings
            Settings.ReadSettings(ApplicationSettingsPath + "\\Settings");

            // WinSettings
            WinSettings = new CalculatorWinSettings();
            // Both settings files sit in the per-user folder, which the ApplicationSettingsPath
            // getter creates if it does not exist.
            WinSettings.ReadSettings(ApplicationSettingsPath + "\\WinSettings");

			// Unit data must be loaded before the main form is constructed and starts resolving
			// units.
			QuantityTypes.LoadUnitsData();

            // Initialize cursors
            cursorStack = new Stack();

            // Sets up the transparent color key that GetButtonImage passes to DrawImage; drawing a
            // button before this call would pass a null attributes object.
            App.ImageAttributes.InitAttributes();
            // Loads every embedded bitmap. A missing resource makes its Bitmap constructor throw
            // here, and nothing in Main catches that exception.
            Images.InitStaticData();

            // Start the app
            MainForm = new Forms.frmMain();
            // Blocks until the main form closes; the code after it runs only at exit.
            Application.Run(MainForm);

            // A forced collection at exit, with any exception from it swallowed.
            try
            {
                GC.Collect();
            }
            catch
            {
            }
        }

        #endregion Main method

        /// <summary>
        /// Disposes the shared images, fonts and brushes in one pass. Images.Shutdown dereferences
        /// each image field without a check, so InitStaticData must have run first. Any drawing
        /// with these objects afterward uses disposed GDI+ resources.
        /// </summary>
        public static void Shutdown()
        {
            App.Images.Shutdown();
            App.Fonts.Shutdown();
            App.Brushes.Shutdown();
        }

        #region Main App Section

        #region Image dimensions

        #region Colors

        /// <summary>
        /// Shared color values. Transparent (255,180,255) is the color key that
        /// ImageAttributes.Transparent makes see-through. GreyTransparent1 and GreyTransparent2 are
        /// black with alpha 10 and 64, and GetButtonCorners uses them to shade the inner curve of a
        /// corner.
        /// </summary>
        public class Colors
        {
			private Colors() {}

			public static Color Grey1 = Color.FromArgb(199,199,199);
			public static Color Grey2 = Color.FromArgb(155,155,155);
			public static Color Grey3 = Color.FromArgb(80,80,80);
			public static Color Grey4 = Color.FromArgb(41,41,41);
			public static Color Transparent = Color.FromArgb(255,180,255);
			public static Color TabHighlightPressed = Color.FromArgb(255,199,60);
			public static Color GreyTransparent1 = Color.FromArgb(10,0,0,0);
			public static Color GreyTransparent2 = Color.FromArgb(64,0,0,0);
        }

        #endregion Colors

        #region Brushes

        /// <summary>
        /// Shared brushes created once when the type initializes and handed out by reference.
        /// Callers must not dispose them; they are released together in Shutdown.
        /// </summary>
        public class Brushes
        {
            private Brushes() {}

            public static SolidBrush Black = new SolidBrush(Color.Black);
            public static SolidBrush White = new SolidBrush(Color.White);
            public static SolidBrush Blue = new SolidBrush(Color.Blue);
            public static SolidBrush Red = new SolidBrush(Color.Red);
            public static SolidBrush CaptionBlue = new SolidBrush(System.Drawing.Color.FromArgb(112, 134, 185));
            public static SolidBrush Transparent = new SolidBrush(Colors.Transparent);
            public static SolidBrush TabOutline = new SolidBrush(System.Drawing.Color.FromArgb(145, 167, 180));
            public static SolidBrush TabBackground = new SolidBrush(System.Drawing.Color.FromArgb(237, 236, 231));
            public static SolidBrush TabHighlightPressed = new SolidBrush(Colors.TabHighlightPressed);
            public static SolidBrush MiniPadBackground = new SolidBrush(System.Drawing.Color.FromArgb(255, 247, 213));
            public static SolidBrush SelectedItemBackground = new SolidBrush(Color.LemonChiffon);
            public static SolidBrush ListNumbers = new SolidBrush(Color.MediumSeaGreen);
            public static SolidBrush Gray159 = new SolidBrush(System.Drawing.Color.FromArgb(159, 159, 159));
            public static SolidBrush Gray193 = new SolidBrush(System.Drawing.Color.FromArgb(193, 193, 193));
            public static SolidBrush DDBackground = new SolidBrush(System.Drawing.Color.FromArgb(246, 248, 255));
            public static SolidBrush Yellow = new SolidBrush(Color.Yellow);

            /// <summary>
            /// Disposes every brush declared above. After this the brushes stay referenced but
            /// unusable, so it belongs at the end of the program's drawing.
            /// </summary>
            public static void Shutdown()
            {
                Black.Dispose();
                White.Dispose();
                Blue.Dispose();
                Red.Dispose();
                CaptionBlue.Dispose();
                Transparent.Dispose();
                TabOutline.Dispose();
                TabBackground.Dispose();
                TabHighlightPressed.Dispose();
                MiniPadBackground.Dispose();
                SelectedItemBackground.Dispose();
                ListNumbers.Dispose();
                Gray159.Dispose();
                Gray193.Dispose();
                DDBackground.Dispose();
                Yellow.Dispose();
            }
        }

        #endregion Brushes

        #region ImageAttributes
        /// <summary>
        /// Holds one GDI+ ImageAttributes object. This nested class hides the
        /// System.Drawing.Imaging type name, which is why the field and InitAttributes spell that
        /// type out in full.
        /// </summary>
        public class ImageAttributes
		{
            /// <summary>
            /// Null until InitAttributes runs; GetButtonImage passes it to every corner DrawImage
            /// call.
            /// </summary>
            public static System.Drawing.Imaging.ImageAttributes Transparent;

			private ImageAttributes() {}

			/// <summary>
			/// Passing the same color as both the low and the high key makes exactly that one
			/// color, Colors.Transparent, render as transparent.
			/// </summary>
			public static void InitAttributes()
			{
				App.ImageAttributes.Transparent = new System.Drawing.Imaging.ImageAttributes();
				App.ImageAttributes.Transparent.SetColorKey(App.Colors.Transparent,App.Colors.Transparent);
			}

		}

		#endregion ImageAttributes

		#region DrawUtilities
		public class DrawUtilities
		{
			private DrawUtilities() {}

			/// <summary>
			/// Draws a black rectangle, a 13-pixel caption band starting one pixel in, and a white
			/// body from y+15 that is height-16 tall, which leaves a one-pixel black border and a
			/// black line under the caption. For example, x=0, y=0, width 100, height 50 gives
			/// caption rows 1 to 13, black row 14, white rows 15 to 48 and black row 49. The
			/// caption text is drawn at y.
			/// </summary>
			public static void DrawFrameWithCaption( Graphics graphics, string caption, int x, int y, int width, int height )
			{
				graphics.FillRectangle( App.Brushes.Black, x, y, width, height );
				graphics.FillRectangle( App.Brushes.CaptionBlue, ( x + 1 ), ( y + 1 ), ( width - 2 ), 13 );
				graphics.FillRectangle( App.Brushes.White, ( x + 1 ), ( y + 15 ), ( width - 2 ), ( height - 16 ) );
				graphics.DrawString( caption, App.Fonts.FrameCaption, App.Brushes.White, ( x + 4 ), y );
			}

			/// <summary>
			/// The same layout with a chosen caption height: the body starts at y+captionHeight+2
			/// and is height-captionHeight-3 tall, so captionHeight 13 reproduces the first
			/// overload's y+15 and height-16. The text is drawn one pixel lower than in the first
			/// overload, in bold or regular size 9.
			/// </summary>
			public static void DrawFrameWithCaption( Graphics graphics, string caption, int x, int y, int width, int height, int captionHeight, bool boldText )
			{
				graphics.FillRectangle( App.Brushes.Black, x, y, width, height );
				graphics.FillRectangle( App.Brushes.CaptionBlue, ( x + 1 ), ( y + 1 ), ( width - 2 ), captionHeight );
				graphics.FillRectangle( App.Brushes.White, ( x + 1 ), ( y + captionHeight + 2 ), ( width - 2 ), ( height - captionHeight - 3 ) );
				if (boldText)
					graphics.DrawString( caption, App.Fonts.Bold9, App.Brushes.White, ( x + 4 ), ( y + 1 ) );
				else
					graphics.DrawString( caption, App.Fonts.Regular9, App.Brushes.White, ( x + 4 ), ( y + 1 ) );
			}

			/// <summary>
			/// Builds the four 5x5 corner pieces of a rounded button. The top-left piece is painted
			/// pixel by pixel; each other piece is a copy of the previous one rotated 90 degrees
			/// clockwise, giving top-right, then bottom-right, then bottom-left. Pixels left in the
			/// color key become transparent when drawn with ImageAttributes.Transparent. The caller
			/// owns all four bitmaps and must dispose them.
			/// </summary>
			public static void GetButtonCorners( out Bitmap topLeft, out Bitmap topRight, out Bitmap bottomRight, out Bitmap bottomLeft, SolidBrush padBackgroundBrush, bool blackOutsideEdge )
			{
				// top left
				topLeft = new Bitmap( 5, 5 );
				// The Graphics object is disposed before the SetPixel calls, which work on the
				// bitmap directly.
				Graphics g = Graphics.FromImage(topLeft);
				// Starts with every pixel set to the color key, then paints the 2x2 outer corner
				// in the pad background so the pad color shows outside the rounded edge.
				g.FillRectangle( App.Brushes.Transparent, 0, 0, 5, 5 );
				g.FillRectangle( padBackgroundBrush, 0, 0, 2, 2 );
	            g.Dispose();

				// (4,0) and (0,4) are black to meet the straight one-pixel border of the button at
				// the ends of the corner; the pixels near the diagonal form the curve itself.
				topLeft.SetPixel( 2 , 1, App.Colors.Grey4 );
				topLeft.SetPixel( 1, 2, App.Colors.Grey4 );
				topLeft.SetPixel( 4, 0, Color.Black );
				topLeft.SetPixel( 0, 4, Color.Black );
				// With blackOutsideEdge set, the outer arc is solid black; otherwise it is drawn
				// in graded greys, which softens the curve.
				if (blackOutsideEdge)
				{
					topLeft.SetPixel( 2, 0, Color.Black );
					topLeft.SetPixel( 3, 0, Color.Black );
					topLeft.SetPixel( 1, 1, Color.Black );
					topLeft.SetPixel( 0, 2, Color.Black );
					topLeft.SetPixel( 0, 3, Color.Black );
				}
				else
				{
					topLeft.SetPixel( 2, 0, App.Colors.Grey1 );
					topLeft.SetPixel( 3, 0, App.Colors.Grey3);
					topLeft.SetPixel( 1, 1, App.Colors.Grey2);
					topLeft.SetPixel( 0, 2, App.Colors.Grey1 );
					topLeft.SetPixel( 0, 3, App.Colors.Grey3 );
				}
				// Partly transparent dark pixels just inside the arc shade the face next to the
				// curve.
				topLeft.SetPixel( 4, 1, App.Colors.GreyTransparent1 );
				topLeft.SetPixel( 1, 4, App.Colors.GreyTransparent1 );
				topLeft.SetPixel( 3, 1, App.Colors.GreyTransparent2 );
				topLeft.SetPixel( 1, 3, App.Colors.GreyTransparent2 );

				// top right
				topRight = new Bitmap( topLeft );
				topRight.RotateFlip( RotateFlipType.Rotate90FlipNone );

				// bottomright
				bottomRight = new Bitmap( topRight );
				bottomRight.RotateFlip( RotateFlipType.Rotate90FlipNone );

				// bottom left
				bottomLeft = new Bitmap( bottomRight );
				bottomLeft.RotateFlip( RotateFlipType.Rotate90FlipNone );
			}

			/// <summary>
			/// Draws a black rectangle with the face brush inset by one pixel, then overlays the
			/// four corner pieces through the color key. Only the curved pixels and the outer
			/// pad-colored pixels replace what is underneath. Width and height below 10 make the
			/// corner pieces overlap. InitAttributes must have run, and the caller owns and
			/// disposes the returned bitmap.
			/// </summary>
			public static Bitmap GetButtonImage( int width, int height, SolidBrush buttonFaceBrush, SolidBrush padBackgroundBrush, bool blackOutsideCorners )
			{
				Bitmap bitmap = new Bitmap( width, height );
				Graphics g = Graphics.FromImage(bitmap);
				g.FillRectangle( App.Brushes.Black, 0, 0, width, height );
				g.FillRectangle( buttonFaceBrush, 1, 1, width - 2, height - 2 );

				Bitmap topLeft;
				Bitmap topRight;
				Bitmap bottomRight;
				Bitmap bottomLeft;

				GetButtonCorners( out topLeft, out topRight, out bottomRight, out bottomLeft, padBackgroundBrush, blackOutsideCorners);

				// Each corner is drawn at its own 5x5 cell: (0,0), (width-5,0), (width-5,height-5)
				// and (0,height-5).
				g.DrawImage(topLeft, new Rectangle( 0, 0, 5, 5 ), 0, 0, 5, 5, GraphicsUnit.Pixel, ImageAttributes.Transparent );
				g.DrawImage(topRight, new Rectangle( width - 5, 0, 5, 5 ), 0, 0, 5, 5, GraphicsUnit.Pixel, ImageAttributes.Transparent );
				g.DrawImage(bottomRight, new Rectangle( width - 5, height - 5, 5, 5 ), 0, 0, 5, 5, GraphicsUnit.Pixel, ImageAttributes.Transparent );
				g.DrawImage(bottomLeft, new Rectangle( 0, height - 5, 5, 5 ), 0, 0, 5, 5, GraphicsUnit.Pixel, ImageAttributes.Transparent );

	            // The Graphics object and the four temporary corner bitmaps are released here;
	            // only the finished button bitmap leaves the method.
	            g.Dispose();
				topLeft.Dispose(); topRight.Dispose(); bottomRight.Dispose(); bottomLeft.Dispose();

				return bitmap;
			}
		}
		#endregion DrawUtilities

		#region Images
		/// <summary>
		/// Embedded PNG images loaded once by InitStaticData, read by the forms and released by
		/// Shutdown. Each resource name is the namespace-qualified manifest name
		/// "Valsara.Advantage.Images." followed by the file name.
		/// </summary>
		public class Images
        {
			private Images() {}

            public static Bitmap Help;
            public static Bitmap HelpPressed;
            public static Bitmap Keypad;
            public static Bitmap Memory;
            public static Bitmap MiniDown;
            public static Bitmap MiniUp;
            public static Bitmap Options;
            public static Bitmap OptionsPressed;
            public static Bitmap Tape;
            public static Bitmap ArrowDDBlack;
            public static Bitmap ArrowDDWhite;
            public static Bitmap OptionButton;
            public static Bitmap OptionButtonPressed;
            public static Bitmap Ok;
            public static Bitmap OkPressed;
            public static Bitmap Backspace;
            public static Bitmap Pi;
            public static Bitmap RollDown;
            public static Bitmap SwapXandY;
            public static Bitmap BackspacePressed;
            public static Bitmap PiPressed;
            public static Bitmap RollDownPressed;
            public static Bitmap SwapXandYPressed;
            public static Bitmap SquareRoot;
            public static Bitmap SquareRootPressed;

            /// <summary>
            /// Loads each image from the executing assembly's manifest resources. No exception is
            /// caught, so a missing resource stops the load partway and leaves the remaining fields
            /// null.
            /// </summary>
            public static void InitStaticData()
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                Help = new Bitmap(assembly.GetManifestResourceStream("Valsara.Advantage.Images.Help.png"));
                HelpPressed = new Bitmap(assembly.GetManifestResourceStream("Valsara.Advantage.Images.HelpPressed.png"));
                Keypad = new Bitmap(assembly.GetManifestResourceStream("Valsara.Advantage.Images.Keypad.png"));
                Memory = new Bitmap(assembly.GetManifestResourceStream("Valsara.Advantage.Images.Memory.png"));
                MiniDown = new Bitmap(assembly.GetManifestResourceStream("Valsara.Advantage.Images.MiniDown.png"));
                MiniUp = new Bitmap(assembly.GetManifestResourceStream("Valsara.Advantage.Images.MiniUp.png"));
                Options = new Bitmap(assembly.GetManifestResourceStream("Valsara.Advantage.Images.Options.png"));
                OptionsPressed = new Bitmap(assembly.GetManifestResourceStream("Valsara.Advantage.Images.OptionsPressed.png"));
                Tape = new Bitmap(assembly.GetManifestResourceStream("Valsara.Advantage.Images.Tape.png"));
                ArrowDDBlack = new Bitmap(assembly.GetManifestResourceStream("Valsara.Advantage.Images.ArrowDDBlack.png"));
                ArrowDDWhite = new Bitmap(assembly.GetManifestResourceStream("Valsara.Advantage.Images.ArrowDDWhite.png"));
                OptionButton = new Bitmap(assembly.GetManifestResourceStream("Valsara.Advantage.Images.OptionButton.png"));
                OptionButtonPressed = new Bitmap(assembly.GetManifestResourceStream("Valsara.Advantage.Images.OptionButtonPressed.png"));
                Ok = new Bitmap(assembly.GetManifestResourceStream("Valsara.Advantage.Images.Ok.png"));
                OkPressed = new Bitmap(assembly.GetManifestResourceStream("Valsara.Advantage.Images.OkPressed.png"));
                Backspace = new Bitmap(assembly.GetManifestResourceStream("Valsara.Advantage.Images.Backspace.png"));
                Pi = new Bitmap(assembly.GetManifestResourceStream("Valsara.Advantage.Images.Pi.png"));
                RollDown = new Bitmap(assembly.GetManifestResourceStream("Valsara.Advantage.Images.RollDown.png"));
                SwapXandY = new Bitmap(assembly.GetManifestResourceStream("Valsara.Advantage.Images.SwapXandY.png"));
                BackspacePressed = new Bitmap(assembly.GetManifestResourceStream("Valsara.Advantage.Images.BackspacePressed.png"));
                PiPressed = new Bitmap(assembly.GetManifestResourceStream("Valsara.Advantage.Images.PiPressed.png"));
                RollDownPressed = new Bitmap(assembly.GetManifestResourceStream("Valsara.Advantage.Images.RollDownPressed.png"));
                SwapXandYPressed = new Bitmap(assembly.GetManifestResourceStream("Valsara.Advantage.Images.SwapXandYPressed.png"));
                SquareRoot = new Bitmap(assembly.GetManifestResourceStream("Valsara.Advantage.Images.SquareRoot.png"));
                SquareRootPressed = new Bitmap(assembly.GetManifestResourceStream("Valsara.Advantage.Images.SquareRootPressed.png"));
            }

            /// <summary>
            /// Loads a fresh bitmap for the named resource on each call, for example "Help.png" for
            /// the same image as the Help field but as a separate instance. The caller owns the
            /// result. Any failure, such as a missing resource, returns null, so callers must check
            /// for null.
            /// </summary>
            public static Bitmap GetImage(string name)
            {
                try
                {
                    return new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("Valsara.Advantage.Images." + name));
                }
                catch
                {
                    return null;
                }
            }

            /// <summary>
            /// Loads the application icon from its embedded resource, returning null on any failure
            /// instead of throwing.
            /// </summary>
            public static Icon GetAppIcon()
            {
                try
                {
                    return new Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream("Valsara.Advantage.Basic.ico"));
                }
                catch
                {
                    return null;
                }
            }

            /// <summary>
            /// Disposes each image loaded by InitStaticData; if InitStaticData never ran, the first
            /// dereference throws.
            /// </summary>
            public static void Shutdown()
            {
                Help.Dispose();
                HelpPressed.Dispose();
                Keypad.Dispose();
                Memory.Dispose();
                MiniDown.Dispose();
                MiniUp.Dispose();
                Options.Dispose();
                OptionsPressed.Dispose();
                Tape.Dispose();
                ArrowDDBlack.Dispose();
                ArrowDDWhite.Dispose();
                OptionButton.Dispose();
                OptionButtonPressed.Dispose();
                Ok.Dispose();
                OkPressed.Dispose();
                Backspace.Dispose();
                Pi.Dispose();
                RollDown.Dispose();
                SwapXandY.Dispose();
                BackspacePressed.Dispose();
                PiPressed.Dispose();
                RollDownPressed.Dispose();
                SwapXandYPressed.Dispose();
                SquareRoot.Dispose();
                SquareRootPressed.Dispose();
            }
        }
        #endregion Images 

		#region Fonts
		/// <summary>
		/// Shared fonts in regular and bold, where the digits in each name give the point size (75
		/// means 7.5). The role properties below map display roles to these instances, so one
		/// role's font can be changed in one place. All of them return the shared object itself,
		/// which callers must not dispose.
		/// </summary>
		public class Fonts
		{
			private Fonts() {}

            public static Font Regular18 = new Font("Tahoma", 18, FontStyle.Regular);
            public static Font Regular11 = new Font("Tahoma", 11, FontStyle.Regular);
            public static Font Regular9 = new Font("Tahoma", 9, FontStyle.Regular);
            public static Font Regular8 = new Font("Tahoma", 8, FontStyle.Regular);
            public static Font Regular75 = new Font("Tahoma", 7.5F, FontStyle.Regular);
            public static Font Regular7 = new Font("Tahoma", 7, FontStyle.Regular);
            public static Font Regular65 = new Font("Tahoma", 6.5F, FontStyle.Regular);
            public static Font Regular6 = new Font("Tahoma", 6, FontStyle.Regular);

            public static Font Bold11 = new Font("Tahoma", 11, FontStyle.Bold);
            public static Font Bold10 = new Font("Tahoma", 10, FontStyle.Bold);
            public static Font Bold9 = new Font("Tahoma", 9, FontStyle.Bold);
            public static Font Bold8 = new Font("Tahoma", 8, FontStyle.Bold);
            public static Font Bold75 = new Font("Tahoma", 7.5F, FontStyle.Bold);
            public static Font Bold7 = new Font("Tahoma", 7, FontStyle.Bold);
            public static Font Bold65 = new Font("Tahoma", 6.5F, FontStyle.Bold);
            public static Font Bold6 = new Font("Tahoma", 6, FontStyle.Bold);

            /// <summary>
            /// The X value uses the larger sizes (18, and 11 for fractions), while Y, labels and
            /// unit buttons use the size 9 and smaller fonts.
            /// </summary>
            public static Font XNormal
            {
                get
                {
                    return App.Fonts.Regular18;
                }
            }
            public static Font XFraction
            {
                get
                {
                    return App.Fonts.Regular11;
                }
            }
            public static Font YNormal
            {
                get
                {
                    return App.Fonts.Bold9;
                }
            }
            public static Font YPower
            {
                get
                {
                    return App.Fonts.Bold7;
                }
            }
            public static Font Label
            {
                get
                {
                    return App.Fonts.Regular9;
                }
            }
            public static Font LabelSuper
            {
                get
                {
                    return App.Fonts.Regular6;
                }
            }
            public static Font MemberLabel
            {
                get
                {
                    return App.Fonts.Bold9;
                }
            }
            public static Font UnitButton
            {
                get 
                {
                    return App.Fonts.Bold9;
                }
            }
            public static Font UnitButtonSmall
            {
                get
                {
                    return App.Fonts.Bold8;
                }
            }
            public static Font FrameCaption
            {
                get
                {
                    return App.Fonts.Regular9;
                }
            }

            /// <summary>
            /// Disposes all 16 fonts. The role properties then return disposed fonts.
            /// </summary>
            public static void Shutdown()
            {
                Regular18.Dispose();
                Regular11.Dispose();
                Regular9.Dispose();
                Regular8.Dispose();
                Regular75.Dispose();
                Regular7.Dispose();
                Regular65.Dispose();
                Regular6.Dispose();
                Bold11.Dispose();
                Bold10.Dispose();
                Bold9.Dispose();
                Bold8.Dispose();
                Bold75.Dispose();
                Bold7.Dispose();
                Bold65.Dispose();
                Bold6.Dispose();
            }
        }
 		#endregion Fonts

        #endregion Image dimensions
        #endregion Main App Section

        /// <summary>
        /// Plays the key sound only when Settings.Keyclick is on; otherwise the call does nothing.
        /// </summary>
        public static void KeyClick()
        {
            if(Settings.Keyclick)
                keySound.Play();
        }

        #region Cursors

		#region PushCursor
		/// <summary>
		/// Cursors nest: each push shows the new cursor at once, and a matching PopCursor returns
		/// to whichever cursor was pushed before it. The parameterless overload pushes the wait
		/// cursor.
		/// </summary>
		public static void PushCursor( Cursor cursor )
		{
			// Push the new Cursor onto the stack
			cursorStack.Push( cursor );

			// Set the new Cursor.
			Cursor.Current = cursor;
		}

		// Overload of PushCursor function for easier use.
		public static void PushCursor()
		{
			// Push the "Wait"Cursor onto the stack
			cursorStack.Push( Cursors.WaitCursor );

			// Set the "Wait" Cursor as currently active.
			Cursor.Current = Cursors.WaitCursor;
		}
		#endregion PushCursor

		#region PopCursor
		/// <summary>
		/// Safe to call with an empty stack. For example, pushing Wait then Hand and popping shows
		/// Wait; a second pop shows Default, and further pops keep showing Default.
		/// </summary>
		public static void PopCursor()
		{
			// Pop the Cursor off the top of the stack
			if(cursorStack.Count > 0)
				cursorStack.Pop();

			// Reset the Cursors, based on the Cursor on top of the stack.
			if ( cursorStack.Count > 0 )
				Cursor.Current = (Cursor)cursorStack.Peek();
			else
				Cursor.Current = Cursors.Default;
		}
		#endregion PopCursor

        #region RefreshCursor
        /// <summary>
        /// Reapplies the top cursor, or Default when the stack is empty, without changing the
        /// stack; this is useful after other code has changed Cursor.Current.
        /// </summary>
        public static void RefreshCursor()
		{
			// Reset the Cursors, based on the Cursor on top of the stack.
			if ( cursorStack.Count > 0 )
				Cursor.Current = (Cursor)cursorStack.Peek();
			else
				Cursor.Current = Cursors.Default;
		}
		#endregion RefreshCursor

		#region ClearCursorStack
		/// <summary>
		/// Drops every pushed cursor by replacing the stack, so earlier pushes no longer need
		/// matching pops.
		/// </summary>
		public static void ClearCursorStack()
		{
			// Clear out the Cursor stack
			cursorStack = new Stack();
			// Set the default cursor immediately
			Cursor.Current = Cursors.Default;
		}
		#endregion ClearCursorStack
		
		#endregion Cursors

        /// <summary>
        /// Builds the version text from the assembly version, using the culture's decimal separator
        /// between major and minor. Version 2.1.345 in a comma culture gives "Version: 2,1   Build:
        /// 345". The revision number is left out. GetExchangeRatesFromWeb sends this text to the
        /// rates service.
        /// </summary>
        public static string ProductVersion()
        {
            System.Version ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            return "Version: " + ver.Major.ToString() + NumberDecimalSeparator + ver.Minor.ToString()
                + "   Build: " + ver.Build.ToString();
        }

        /// <summary>
        /// The per-user folder under local application data, named after Title. It is created on
        /// any read where it is missing, so each access checks the disk. The Settings, WinSettings
        /// and Rates files live here.
        /// </summary>
        public static String ApplicationSettingsPath
        {
            get
            {
                String folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                folder = folder + "\\" + Title;
                if (!Directory.Exists(folder))
                    Directory.CreateDirectory(folder);
                return folder;
            }
        }

		/// <summary>
		/// A machine-wide folder under common application data. Only when this getter has to create
		/// the folder does it also rewrite the folder's access list. If that rewrite fails, it
		/// shows a message box and still returns the path.
		/// </summary>
		public static String CommonApplicationDataPath
		{
			get
			{
				String folder = Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData );
				folder = folder + "\\MSAppCommon";
				if ( !Directory.Exists( folder ) )
				{
					Directory.CreateDirectory( folder );
					try
					{
						// Reads the folder's DACL, removes the existing entries for the Users
						// group, adds one entry granting Users generic all access, and writes the
						// DACL back. Removing first leaves Users with a single allow-all entry
						// instead of several.
						SecurityDescriptor fileSd = SecurityDescriptor.GetFileSecurity(folder, SECURITY_INFORMATION.DACL_SECURITY_INFORMATION);
						Dacl dacl = fileSd.Dacl;
						dacl.RemoveAces( new Sid( "Users" ) );
						dacl.AddAce(new AceAccessAllowed( new Sid( "Users" ), AccessType.GENERIC_ALL )); 
						fileSd.SetDacl(dacl); 
						fileSd.SetFileSecurity(folder, SECURITY_INFORMATION.DACL_SECURITY_INFORMATION);
					}
					catch(Exception ex)
					{
						MessageBox.Show( "Error saving fast user switching settings.\r\n\r\nIf you have problem with fast user switching please contact support.\r\n\r\nError:" + ex.ToString() );
					}
				}
				return folder;
			}
		}


        #region GetUnitButtonIndex
        /// <summary>
        /// Maps KeyUnits1 through KeyUnits12 to indexes 0 through 11. Any other key also returns 0,
        /// the same result as KeyUnits1.
        /// </summary>
        public static int GetUnitButtonIndex(Enums.KeyCommands key)
        {
            int idx = 0;
            switch (key)
            {
                case Enums.KeyCommands.KeyUnits1:
                    idx = 0;
                    break;
                case Enums.KeyCommands.KeyUnits2:
                    idx = 1;
                    break;
                case Enums.KeyCommands.KeyUnits3:
                    idx = 2;
                    break;
                case Enums.KeyCommands.KeyUnits4:
                    idx = 3;
                    break;
                case Enums.KeyCommands.KeyUnits5:
                    idx = 4;
                    break;
                case Enums.KeyCommands.KeyUnits6:
                    idx = 5;
                    break;
                case Enums.KeyCommands.KeyUnits7:
                    idx = 6;
                    break;
                case Enums.KeyCommands.KeyUnits8:
                    idx = 7;
                    break;
                case Enums.KeyCommands.KeyUnits9:
                    idx = 8;
                    break;
                case Enums.KeyCommands.KeyUnits10:
                    idx = 9;
                    break;
                case Enums.KeyCommands.KeyUnits11:
                    idx = 10;
                    break;
                case Enums.KeyCommands.KeyUnits12:
                    idx = 11;
                    break;
            }
            return idx;
        }
        #endregion GetUnitButtonIndex

        #region CalcStack functions

        /// <summary>
        /// Rotates the stack by one place: the last entry (X) moves to index 0 and every other
        /// entry moves up one. For example, [A, B, C] becomes [C, A, B]. Every entry except the
        /// moved X is made non-editable. The result is a new collection assigned to stackValues. A
        /// stack with fewer than two entries is left alone.
        /// </summary>
        public static void RollStackDown()
        {
            if (stackValues.Count > 1)
            {
                DimensionalValueCollection newStack = new DimensionalValueCollection();
                DimensionalValue dv = stackValues[stackValues.Count - 1];
                newStack.Add(dv, dv.Key);

                for (int i = 0; i < stackValues.Count - 1; i++)
                {
                    dv = stackValues[i];
                    dv.Editable = false;
                    newStack.Add(dv, dv.Key);
                }
                stackValues = newStack;
            }
        }

        /// <summary>
        /// Pushes a copy of dvX as the new X, so the stack never shares the recalled object itself.
        /// The copy carries over the units, display mode, fraction denominator, SI value, divisor
        /// and remainder, and is non-editable. A null value, or one without units, is ignored.
        /// </summary>
        public static void RecallValue(DimensionalValue dvX)
        {
            if ((dvX != null) && (dvX.UnitDefinition != null))
            {
                DimensionalValue dvNewX = new DimensionalValue();
                dvNewX.UnitDefinition = dvX.UnitDefinition;
                dvNewX.DisplayAsDecimal = dvX.DisplayAsDecimal;
                dvNewX.fractionDenominator = dvX.fractionDenominator;
                dvNewX.SIValue = dvX.SIValue;
                dvNewX.Editable = false;
                dvNewX.Divisor = dvX.Divisor;
                dvNewX.Remainder = dvX.Remainder;

                // The old X is frozen before it becomes Y or is discarded, so later digit entry
                // cannot change it.
                MainDisplay.XValue.Editable = false;

                bool addValue = true;
                // In RPN mode the only special case is doubleXOnStack, where the current X is
                // removed and the recalled value replaces it rather than pushing it down.
                if (Settings.RPNMode)
                {
                    if (doubleXOnStack)
                    {
                        doubleXOnStack = false;
                        RemoveValue(MainDisplay.XValue);
                        addValue = false;
                    }
                }
                else
                {
                    // If not rpn mode:
                    //	If the recalled value is the last action taken(except last pressed was recall) 
                    //  and the X value is not in edit mode, then this is a calculator type operation
                    //  so clear out the existing digits et al.  If last key pressed was a digit or 
                    //  decimal point, then it means we need to enter into edit mode.
                    if (!MainDisplay.XValue.Editable &&
                        (Valsara.Advantage.App.lastActionKeyPressed == Enums.KeyCommands.KeyEqual ||
                         Valsara.Advantage.App.lastActionKeyPressed == Enums.KeyCommands.KeyNone))
                    {
                        // Clearing the whole stack means the recalled value becomes the only
                        // entry.
                        ClearValues();
                        addValue = false;
                    }
                }
    
                // When the old X is kept, it becomes Y unless its SI value is zero, in which case
                // Y is null. For example, X = 5 m with 2 m recalled gives Y = 5 m and X = 2 m.
                if (addValue)
                {
                    // Save the X value that existed before the recalled value was pushed on
                    // to the stack.  If X is zero, the set Y to nil.
                    if (MainDisplay.XValue.SIValue == 0)
                        MainDisplay.YValue = null;
                    else
                        MainDisplay.YValue = MainDisplay.XValue;
                }

                // Add the recalled value back into the equation
                MainDisplay.XValue = dvNewX;
                // AddValue appends the copy as the last stack entry. In non-RPN mode it also
                // removes a zero-valued entry directly below, and it trims the stack to
                // maxCalcStackSize.
                AddValue(dvNewX);
            }
        }

        /// <summary>
        /// Changes the units of the current X through SetUnitsForCurrentValue, and does nothing for
        /// null. That call is always made with Editable false. An X that was being edited gets
        /// Editable back afterward; otherwise X stays non-editable. The checkbox area and the
        /// display are then redrawn.
        /// </summary>
        public static void RecallUnits(UnitDefinition ud)
        {
            if(ud != null)
            {
                if(MainDisplay.XValue.Editable == true)
                {
                    MainDisplay.XValue.Editable = false;
                    MainDisplay.XValue.SetUnitsForCurrentValue(ud);
                    MainDisplay.XValue.Editable = true;
                }
                else
                {
                    MainDisplay.XValue.SetUnitsForCurrentValue(ud);
                    MainDisplay.XValue.Editable = false;
                }

                MainDisplay.UpdateCheckboxPartOfImage();

                MainDisplay.Invalidate();
            }
        }

        /// <summary>
        /// Reads dvX.UnitDefinition without a check, so dvX must not be null; a null unit
        /// definition passes through and the overload above ignores it.
        /// </summary>
        public static void RecallUnits(DimensionalValue dvX)
        {
            RecallUnits(dvX.UnitDefinition);
        }

        /// <summary>
        /// Appends dvX under its Key as the new top of the stack. In non-RPN mode, the entry just
        /// below it is removed when its SI value is zero. Afterward, at most one oldest entry is
        /// dropped, which keeps the stack at maxCalcStackSize when it was full before the add. Any
        /// exception along the way is swallowed, so a failure leaves the stack as far as it got.
        /// </summary>
        public static void AddValue(DimensionalValue dvX)
        {
            try
            {
                stackValues.Add(dvX, dvX.Key);

                // If not rpn mode
                //	Remove y if its value is zero
                if (!Settings.RPNMode && stackValues.Count > 1)
                {
                    DimensionalValue dvY = stackValues[stackValues.Count - 2];
                    if (dvY.SIValue == 0)
                        RemoveValue(dvY);
                }

                if(stackValues.Count > maxCalcStackSize)
                    stackValues.Remove(stackValues[0].Key);
            }
            catch
            {
                // Eliminate some flaky errors from keyboard over heating.
            }
        }

        /// <summary>
        /// Removes the entry stored under dvX's Key, swallowing any exception from the collection.
        /// </summary>
        public static void RemoveValue(DimensionalValue dvX)
        {
            try
            {
                stackValues.Remove(dvX.Key);
            }
            catch
            {
                // Eliminate some flaky errors from keyboard over heating.
            }
        }

        /// <summary>
        /// Empties the stack, swallowing any exception from the collection.
        /// </summary>
        public static void ClearValues()
        {
            try
            {
                stackValues.Clear();
            }
            catch
            {
                // Eliminate some flaky errors from keyboard over heating.
            }
        }

        #endregion CalcStack functions

        #region Question Dialog
        #region All parameters
        /// <summary>
        /// Shows a modal question dialog owned by MainForm and returns the index of the button
        /// pressed, counted in buttonText order. In ValidateQuantityType's call, "DEC" is 0, "%" is
        /// 1 and "Cancel" is 2, which is also passed as the cancel index.
        /// </summary>
        public static int QuestionDialog(string question, string caption,
            int defaultButtonIndex, int cancelButtonIndex, params string[] buttonText)
        {
            Forms.frmQuestionDialog qd =
                new Forms.frmQuestionDialog(question, caption, defaultButtonIndex,
                cancelButtonIndex, false, buttonText);
            qd.ShowDialog(App.MainForm);
            qd.Dispose();
            return qd.ButtonIndex;
        }
        #endregion All parameters
        #region QuantityType parameter
        /// <summary>
        /// Offers one button per unit: button 0 is the primary unit, then every other unit in
        /// collection order, then "Cancel" at index Count. The primary unit is the first unit's
        /// quantity type default, SI in Metric mode and English otherwise. The collection must be
        /// non-empty and must contain that primary unit; otherwise the button array is one slot
        /// short. Returns the chosen unit, or null for Cancel.
        /// </summary>
        public static UnitDefinition QuestionDialog(string question, string caption,
            UnitDefinitionsCollection unitDefinitions)
        {
            string[] buttonText = new string[unitDefinitions.Count+1];
            int i = 0;
            UnitDefinition primaryUnitDefinition = 
                unitDefinitions[0].QuantityType.DefaultEnglishUnitDefinition;
            if (App.Settings.UnitSystem.Equals(Enums.UnitSystems.Metric))
                primaryUnitDefinition = unitDefinitions[0].QuantityType.DefaultSIUnitDefinition;
            buttonText[i++] = primaryUnitDefinition.Symbol;
            int defaultButtonIndex = 0;
            // defaultButtonIndex ends up as the primary unit's position k in the collection,
            // because i-1 counts the units placed before it. Buttons 1 to k therefore map to
            // collection index b-1, and higher buttons map to index b. For [ft, m, in] with
            // primary m: buttons are [m, ft, in, Cancel], k = 1, button 1 gives ft and button 2
            // gives in.
            foreach (UnitDefinition ud in unitDefinitions)
                if (primaryUnitDefinition != ud)
                    buttonText[i++] = ud.Symbol;
                else
                    defaultButtonIndex = i-1;
            buttonText[unitDefinitions.Count] = "Cancel";
            Forms.frmQuestionDialog qd =
                new Forms.frmQuestionDialog(question, caption, 0,
                unitDefinitions.Count, true, buttonText);
            qd.ShowDialog(App.MainForm);
            qd.Dispose();
            if (qd.ButtonIndex < unitDefinitions.Count)
            {
                if (qd.ButtonIndex == 0)
                    return primaryUnitDefinition;
                else if (qd.ButtonIndex <= defaultButtonIndex)
                    return unitDefinitions[qd.ButtonIndex-1];
                else
                    return unitDefinitions[qd.ButtonIndex];
            }
            return null;
        }
        #endregion QuantityType parameter
    
        /// <summary>
        /// Returns true at once when dv's quantity type has the required name. Otherwise it asks
        /// the user to pick compatible units: DEC or % when a plain number is required, or any unit
        /// of the required type. It then resets dv's units, keeping its current value, and
        /// repaints. Returns false if the user cancels.
        /// </summary>
        public static bool ValidateQuantityType(DimensionalValue dv,
            QuantityType requiredQuantityType)
        {
            if (dv.UnitDefinition.QuantityType.Name == requiredQuantityType.Name)
                return true;
            else if (requiredQuantityType.Name == "Number")
            {
                int response = QuestionDialog("Decimal (scalar) value for X. Reset units below or cancel.",
                    "Number Required", 0, 2, "DEC", "%", "Cancel");
                if (response == 0)
                {
                    dv.SetUnitsForCurrentValue(UnitDefinitions["DEC"]);
                    MainDisplay.Invalidate();
                    return true;
                }
                else if (response == 1)
                {
                    dv.SetUnitsForCurrentValue(UnitDefinitions["%"]);
                    MainDisplay.Invalidate();
                    return true;
                }
                else
                    return false;
            }
            else
            {
                UnitDefinition ud =
                    QuestionDialog("'" + requiredQuantityType.Name + "' units required.  Select units below or cancel.",
                        "Reset Units", requiredQuantityType.UnitDefinitions);
                if (ud != null)
                {
                    dv.SetUnitsForCurrentValue(ud);
                    MainDisplay.Invalidate();
                    return true;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// Offers the units of dv's own quantity type and assigns the chosen one straight to
        /// UnitDefinition, then repaints. ValidateQuantityType and RecallUnits use
        /// SetUnitsForCurrentValue instead. Returns false on cancel.
        /// </summary>
        public static bool ConvertUnitsUsingPopup(DimensionalValue dv)
        {
            UnitDefinition ud =
                QuestionDialog("Select desired units or cancel.", "Convert Units",
                    dv.UnitDefinition.QuantityType.UnitDefinitions);
            if (ud != null)
            {
                dv.UnitDefinition = ud;
                MainDisplay.Invalidate();
                return true;
            }
            else
                return false;
        }
        #endregion Question Dialog

        #region NumberFormatInfo methods

        /// <summary>
        /// Each of these getters reads the current culture once and reuses the cached string
        /// afterward.
        /// </summary>
        public static string NumberDecimalSeparator
        {
            get
            {
                if (numberDecimalSeparator == "")
                    numberDecimalSeparator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                return numberDecimalSeparator;
            }
        }

        public static string NumberGroupSeparator
        {
            get
            {
                if (numberGroupSeparator == "")
                    numberGroupSeparator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator;
                return numberGroupSeparator;
            }
        }

        public static string NegativeSign
        {
            get
            {
                if (negativeSign == "")
                    negativeSign = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NegativeSign;
                return negativeSign;
            }
        }
		
        /// <summary>
        /// Builds a custom numeric format from the culture's group sizes. Each size adds a group of
        /// '#' to the left, and a single size is repeated so the pattern still shows one separator.
        /// The trailing '#' becomes '0' so zero prints as "0". Sizes [3] give "###,###" and then
        /// "###,##0"; sizes [3,2] give "##,###" and then "##,##0". Replacing the last character
        /// again on later reads leaves the cached string unchanged.
        /// </summary>
        public static string NumberFormatString
        {
            get
            {
                if (numberFormatString == "")
                {
                    int[] group = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberGroupSizes;
                    for (int i = 0; i < group.Length; i++)
                    {
                        if (numberFormatString != "")
                            numberFormatString = "," + numberFormatString;
                        numberFormatString = new string('#', group[i]) + numberFormatString;
                        if (group.Length == 1)
                        {
                            numberFormatString = "," + numberFormatString;
                            numberFormatString = new string('#', group[i]) + numberFormatString;
                        }
                    }
                }
                // last char will be a #, so it needs to be replaced with a zero...
                numberFormatString = numberFormatString.Substring(0, numberFormatString.Length - 1) + "0";
                return numberFormatString;
            }
        }

        /// <summary>
        /// Not cached, unlike the properties above; it reads the current culture on every call.
        /// </summary>
        public static int CurrencyDecimalDigits
        {
            get
            {
                return System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalDigits;
            }
        }
		#endregion NumberFormatInfo methods

		#region String Manipulation Methods
		/// <summary>
		/// Perform any required manipulations to the incoming unit string to make it display well on the OleDocument
		/// </summary>
		/// <param name="line"></param>
		/// <returns></returns>
		public static String CorrectUnitString(string line, string qt)
		{
			// Rewrites known unit names into their shorter display forms, for example "ton,
			// metric" becomes "tonne" and "none" becomes "DEC". "C", "F" and "R" get a degree sign
			// only when qt is "Temperature". "$ US" becomes "USD[$]". The three "[]" cases become
			// a currency code with its symbol, such as "VND[]" becoming "VND[D]"; "TDW[]" maps to
			// the TWD entry. Names not listed pass through unchanged.
			switch (line)
			{
				case "acre (US survey)":
					line = "acre US";
					break;
				case "circular mil":
					line = "circ mil";
					break;
                case "mi² (US survey)":
				case "mi² US survey":
					line = "mi^2^ US";
					break;
                case "$ US":
					line = Valsara.Advantage.App.FormatCurrencySymbolWithCode("USD");
					break;
				case "ft (US survey)":
					line = "ft US";
					break;
				case "lbmol":
					line = "lbmole";
					break;
				case "year":
					line = "yr";
					break;
				case "light year":
					line = "light yr";
					break;
				case "microinch":
					line = "microinch";
					break;
				case "ton, metric":
					line = "tonne";
					break;
				case "fluid ounce":
					line = "fl oz";
					break;
				case "gal (US)":
					line = "gal US";
					break;
				case "none":
					line = "DEC";
					break;
				case "C":
					if (qt == "Temperature")
						line = "°C";
					break;
				case "F":
					if (qt == "Temperature")
						line = "°F";
					break;
				case "R":
					if (qt == "Temperature")
						line = "°R";
					break;
				case "VND[]":
					line = Valsara.Advantage.App.FormatCurrencySymbolWithCode("VND");
					break;
				case "TDW[]":
					line = Valsara.Advantage.App.FormatCurrencySymbolWithCode("TWD");
					break;
				case "DOP[]":
					line = Valsara.Advantage.App.FormatCurrencySymbolWithCode("DOP");
					break;
			}
			// For currency names, spaces are removed and parentheses become brackets, so "A (B)"
			// becomes "A[B]".
			if (qt == "Currency")
			{
				line = line.Replace( " ", "" );
				line = line.Replace( "(", "[" );
				line = line.Replace( ")", "]" );
			}
			// Superscript digits become caret markup on every path, so "m³" becomes "m^3^".
			line = line.Replace( "²", "^2^" );
			line = line.Replace( "³", "^3^" );
			return line;
		}
        #endregion String Manipulation Methods

        #region Currency Information

		/// <summary>
		/// Exact, case-sensitive lookup of a display symbol by currency code; unknown codes return
		/// "". Several codes share "$" or "kr", so a symbol alone does not identify a currency, and
		/// FormatCurrencySymbolWithCode prefixes the code for that reason. The BRL symbol includes
		/// a trailing space.
		/// </summary>
		public static string GetCurrencySymbolByCode(string threeLetterCurrencyCode)
		{
			switch (threeLetterCurrencyCode)
			{
				case "ARS":
					return "$";
				case "AUD":
					return "$";
				case "BHD":
					return "BD";
				case "BWP":
					return "P";
				case "BRL":
					return "R$ ";
				case "BND":
					return "$";
				case "CAD":
					return "$";
				case "CLP":
					return "$";
				case "CNY":
					return "¥";
				case "COP":
					return "$";
				case "CYP":
					return "£C";
				case "CZK":
					return "Kč";
				case "DKK":
					return "kr";
				case "DOP":
					return "RD$";
				case "EUR":
					return "€";
				case "HUF":
					return "Ft";
				case "ISK":
					return "kr.";
				case "INR":
					return "Rs";
				case "IDR":
					return "Rp";
				case "IRR":
					return "Rls";
				case "ILS":
					return "NIS";
				case "JPY":
					return "¥";
				case "KRW":
					return "W";
				case "KWD":
					return "KD";
				case "MYR":
					return "R";
				case "MTL":
					return "Lm";
				case "MUR":
					return "Mau Rs";
				case "MXN":
					return "$";
				case "NPR":
					return "NRs";
				case "NZD":
					return "$";
				case "NOK":
					return "kr";
				case "OMR":
					return "RO";
				case "PKR":
					return "Rs";
				case "PLN":
					return "zł";
				case "GBP":
					return "£";
				case "QAR":
					return "QR";
				case "SAR":
					return "SRls";
				case "SGD":
					return "$";
				case "SIT":
					return "SIT";
				case "ZAR":
					return "R";
				case "LKR":
					return "SLRs";
				case "SEK":
					return "kr";
				case "CHF":
					return "SFr.";
				case "THB":
					return "Bt";
				case "TTD":
					return "TT$";
				case "TWD":
					return "NT$";
				case "AED":
					return "Dh";
				case "VEB":
					return "Bs";
				case "VND":
					return "D";
				case "USD":
					return "$";
				default:
					return "";
			}
		}

        #region ExchangeRates
        /// <summary>
        /// Reads the Rates file from the settings folder into a table with Name, Symbol and Value
        /// columns. If the file is missing, it is first copied from the folder of the executing
        /// assembly's first module; if it is still missing, a download from the rates service is
        /// tried. Returns null when no file exists after these steps.
        /// </summary>
        public static DataTable LoadExchangeRateList()
        {
            string fileName = App.ApplicationSettingsPath + "\\Rates";

            // Copy the initial rates file installed with the program to the
            // user's application settings folder if necessary.
                if(File.Exists(fileName) == false)
                {
                    string otherFileName =
                        Path.GetDirectoryName(
                        Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) + "\\Rates";
                    if(File.Exists(otherFileName))
                        File.Copy(otherFileName, fileName);
                
                    if (File.Exists(fileName) == false)
                        Valsara.Advantage.App.GetExchangeRatesFromWeb();
                }

            if (File.Exists(fileName))
            {
                StreamReader sr = new StreamReader(fileName);
                String exchangeRateList = sr.ReadToEnd();
                sr.Close();

                // The text is split on ';', and each piece after the first is split on ',' into
                // Name, Symbol and Value in that order; piece 0 is not read as a rate.
                string[] rateList = exchangeRateList.Split(';');
                char[] Comma = {','};

                DataTable dt = new DataTable("Rates");
                dt.Columns.Add("Name");
                dt.Columns.Add("Symbol");
                dt.Columns.Add("Value");

                // A culture whose decimal separator is not "." gets each Value with its dots
                // replaced, so "1.25" becomes "1,25".
                bool colloquial = (App.NumberDecimalSeparator != ".");
                DimensionalValue dv = new DimensionalValue();
                // With a default currency other than USD, dv holds one unit of that currency. Each
                // row then reassigns dv's unit, and the row's Value is replaced with
                // dv.CurrentValue formatted by MathSpecial.FormatSignificantFigures.
                bool changeDefaultCurrency = (App.Settings.DefaultCurrencyCode != "USD");
                if (changeDefaultCurrency)
                {
                    dv.SetUnitsForCurrentValue(UnitDefinitions[FormatCurrencySymbolWithCode(App.Settings.DefaultCurrencyCode)]);
                    dv.SetValueForCurrentUnits(1, false);
                }

                for (int i=1; i<rateList.Length; i++)
                {
                    string[] rate = rateList[i].Split(Comma);
                    if (changeDefaultCurrency)
                    {
                        // The Symbol field, rate[1], is used as a currency code to build the
                        // "CODE[symbol]" key into UnitDefinitions.
                        dv.UnitDefinition = UnitDefinitions[FormatCurrencySymbolWithCode(rate[1])];
                        rate[2] = MathSpecial.FormatSignificantFigures(dv.CurrentValue, false);
                    }
                    if (colloquial)
                        rate[2] = rate[2].Replace(".", NumberDecimalSeparator);
                    dt.Rows.Add(rate);
                }
                return dt;
            }
            return null;
        }
        /// <summary>
        /// Groups a rate's symbol, name and value strings.
        /// </summary>
        private struct RateDefinition
        {
            public String Symbol;
            public String Name;
            public String Value;
            public RateDefinition(String symbol, String name, String val)
            {
                Symbol = symbol;
                Name = name;
                Value = val;
            }
        };
        /// <summary>
        /// Fetches the rates text from the web service and saves it as the Rates file, replacing
        /// any existing file, then records the update time in Settings. Returns true only when a
        /// non-empty response was saved. A missing network connection or a failed call shows a
        /// message box and returns false.
        /// </summary>
        public static bool GetExchangeRatesFromWeb()
        {
            if (!HaveIPAddress())
            {
                MessageBox.Show("Unable to retrieve exchange rates from the web.\r\n\r\nCould not locate Internet connection.", "Update Not Completed",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
            // Turns off the Expect: 100-continue header, so the request body is sent without
            // waiting for an interim reply from the server.
            System.Net.ServicePointManager.Expect100Continue = false;

            Valsara.Advantage.AdvantageServices.Services updateService = new Valsara.Advantage.AdvantageServices.Services();
            updateService.Proxy = System.Net.WebProxy.GetDefaultProxy();
            updateService.Url = "http://www.calcservices.example/Services.asmx";
            string ratesList = "";
            try
            {
                // The request carries "Basic|" followed by the ProductVersion text. An exception
                // leaves ratesList empty, so nothing is written.
                ratesList = updateService.GetRates("Basic|" + App.ProductVersion());
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unable to retrieve exchange rates from the web.\r\n\r\n" + ex.Message, "Update Not Completed",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            if (ratesList.Length > 0)
            {
                string fileName = App.ApplicationSettingsPath + "\\Rates";
                if (File.Exists(fileName))
                {
                    FileInfo fi = new FileInfo(fileName);
                    // Clearing the attributes first lets File.Delete remove a read-only Rates
                    // file.
                    fi.Attributes = FileAttributes.Normal;
                    File.Delete(fileName);
                }
                StreamWriter sw = new StreamWriter(fileName);
                sw.Write(ratesList);
                sw.Close();
                Settings.LastExchangeRateUpdateDate = DateTime.Now;
                return true;
            }
            return false;
        }
        public static bool HaveIPAddress()
        {
            try
            {
                string hostName = System.Net.Dns.GetHostName();
                System.Net.IPHostEntry ipEntry = System.Net.Dns.GetHostByName(hostName);
                string ip = ipEntry.AddressList[0].ToString();

                return (ip != System.Net.IPAddress.Parse("127.0.0.1").ToString());
            }
            catch
            {
                return false;
            }
        }
		#endregion ExchangeRates

		/// <summary>
		/// Builds the unit key used for currencies, for example "EUR" gives "EUR[€]", and an
		/// unknown "XYZ" gives "XYZ[]". LoadExchangeRateList and CorrectUnitString rely on this
		/// exact form.
		/// </summary>
		public static string FormatCurrencySymbolWithCode( string currencyCode )
		{
			return currencyCode + "[" + Valsara.Advantage.App.GetCurrencySymbolByCode( currencyCode ) + "]";
		}

		#endregion Currency Information        

    #region ContextMenuUtilities
	/// <summary>
	/// Shows and hides context-menu items for a value display. Each item is found by its position
	/// in the menu, either through an enum value or a plain index.
	/// </summary>
	public class ContextMenuUtilities
	{
		private ContextMenuUtilities() {}

        /// <summary>
        /// showUnitSystem is true only when dv has units whose quantity type offers more than one
        /// unit; most items follow it. The fraction items are hidden for bin, oct and hex, and for
        /// some units the Fraction label is replaced, for example "ft" shows "F I F". With a null
        /// dv, only ClearAll, item 5 and RecallUnits stay visible.
        /// </summary>
        public static void UpdateMenu(ContextMenu cm, DimensionalValue dv, 
            bool showRecallMenu, bool allowPastes, bool showRecallUnits)
        {
            if (dv != null)
            {
                bool showUnitSystem = false;
                if (dv.UnitDefinition != null)
                    if (dv.UnitDefinition.QuantityType.UnitDefinitions.Count > 1)
                        showUnitSystem = true;

                bool showFractionMenu = showUnitSystem;
                string fractionOption = "Fraction";
                if (showUnitSystem)
                    switch (dv.UnitDefinition.Symbol.ToLower())
                    {
                        case "bin":
                        case "oct":
                        case "hex":
                            showFractionMenu = false;
                            break;
                        case "deg":
                            fractionOption = "D.M.S";
                            break;
                        case "hr":
                            fractionOption = "H:M:S";
                            break;
                        case "min":
                            fractionOption = "M:S";
                            break;
                        case "s":
                            fractionOption = "S";
                            break;
                        case "ft":
                            fractionOption = "F I F";
                            break;
                        case "in":
                            fractionOption = "I F";
                            break;
                    }

                SetMenuItemVisibleState(cm.MenuItems[(int)Enums.DVContextMenuItem.Copy], showUnitSystem);
                // Paste is shown only when pastes are allowed and the clipboard holds the
                // "SerializableDimensionalValue" format. If reading the clipboard throws,
                // including when it returns no data object, Paste keeps whatever visibility it had
                // before.
                if (allowPastes)
                {
                    try
                    {
                        IDataObject clipObject = System.Windows.Forms.Clipboard.GetDataObject();
                        if (clipObject.GetDataPresent("SerializableDimensionalValue"))
                            SetMenuItemVisibleState(cm.MenuItems[(int)Enums.DVContextMenuItem.Paste], true);
                        else
                            SetMenuItemVisibleState(cm.MenuItems[(int)Enums.DVContextMenuItem.Paste], false);
                    }
                    catch
                    {
                        // do nothing: causes error running on Windows 98
                    }
                }
                else
                    SetMenuItemVisibleState(cm.MenuItems[(int)Enums.DVContextMenuItem.Paste], false);
                // Item 2 is shown whenever Copy or Paste is shown.
                SetMenuItemVisibleState(cm.MenuItems[2], showUnitSystem || cm.MenuItems[(int)Enums.DVContextMenuItem.Paste].Visible);

                SetMenuItemVisibleState(cm.MenuItems[(int)Enums.DVContextMenuItem.Clear], true);
                SetMenuItemVisibleState(cm.MenuItems[(int)Enums.DVContextMenuItem.ClearAll], true);
                // Item 5 and RecallUnits are shown when showRecallMenu and showUnitSystem are both
                // true, and otherwise follow showRecallUnits. Recall itself needs both flags.
                SetMenuItemVisibleState(cm.MenuItems[5], showRecallMenu && showUnitSystem ? true : showRecallUnits);
                SetMenuItemVisibleState(cm.MenuItems[(int)Enums.DVContextMenuItem.Recall], showRecallMenu ? showUnitSystem : false);
                SetMenuItemVisibleState(cm.MenuItems[(int)Enums.DVContextMenuItem.RecallUnits], showRecallMenu && showUnitSystem ? true : showRecallUnits);
                SetMenuItemVisibleState(cm.MenuItems[8], showUnitSystem);
                SetMenuItemVisibleState(cm.MenuItems[(int)Enums.DVContextMenuItem.Convert], showUnitSystem);

                // When the fraction items are shown, Decimal is checked when dv displays as a
                // decimal and Fraction otherwise, so exactly one of the two carries a check mark.
                if (showFractionMenu)
                {
                    SetMenuItemVisibleState(cm.MenuItems[10], true);
                    SetMenuItemVisibleState(cm.MenuItems[(int)Enums.DVContextMenuItem.Decimal], true);
                    SetMenuItemVisibleState(cm.MenuItems[(int)Enums.DVContextMenuItem.Fraction], true);
                    cm.MenuItems[(int)Enums.DVContextMenuItem.Fraction].Text = fractionOption;
                    cm.MenuItems[(int)Enums.DVContextMenuItem.Decimal].Checked = dv.DisplayAsDecimal;
                    cm.MenuItems[(int)Enums.DVContextMenuItem.Fraction].Checked = !dv.DisplayAsDecimal;
                }
                else
                {
                    SetMenuItemVisibleState(cm.MenuItems[10], false);
                    SetMenuItemVisibleState(cm.MenuItems[(int)Enums.DVContextMenuItem.Decimal], false);
                    SetMenuItemVisibleState(cm.MenuItems[(int)Enums.DVContextMenuItem.Fraction], false);
                }
            }
            else
            {
                SetMenuItemVisibleState(cm.MenuItems[(int)Enums.DVContextMenuItem.Copy], false);
                SetMenuItemVisibleState(cm.MenuItems[(int)Enums.DVContextMenuItem.Paste], false);
                SetMenuItemVisibleState(cm.MenuItems[2], false);
                SetMenuItemVisibleState(cm.MenuItems[(int)Enums.DVContextMenuItem.Clear], false);
                SetMenuItemVisibleState(cm.MenuItems[(int)Enums.DVContextMenuItem.ClearAll], true);
                SetMenuItemVisibleState(cm.MenuItems[5], true);
                SetMenuItemVisibleState(cm.MenuItems[(int)Enums.DVContextMenuItem.Recall], false);
                SetMenuItemVisibleState(cm.MenuItems[(int)Enums.DVContextMenuItem.RecallUnits], true);
                SetMenuItemVisibleState(cm.MenuItems[8], false);
                SetMenuItemVisibleState(cm.MenuItems[(int)Enums.DVContextMenuItem.Convert], false);

                SetMenuItemVisibleState(cm.MenuItems[10], false);
                SetMenuItemVisibleState(cm.MenuItems[(int)Enums.DVContextMenuItem.Decimal], false);
                SetMenuItemVisibleState(cm.MenuItems[(int)Enums.DVContextMenuItem.Fraction], false);
            }
        }

		/// <summary>
		/// The main-display variant uses the MainDisplayDVContextMenuItem positions and always
		/// considers Paste. A null clipboard object hides Paste; any clipboard exception is shown
		/// in a message box and also hides Paste.
		/// </summary>
		public static void UpdateMenu(ContextMenu cm, DimensionalValue dv)
		{
			if ( dv != null)
			{
                bool showUnitSystem = false;
                if(dv.UnitDefinition != null)
                    if ( dv.UnitDefinition.QuantityType.UnitDefinitions.Count > 1 )
                        showUnitSystem = true;

				bool showFractionMenu = showUnitSystem;
				string fractionOption = "Fraction";
				if (showUnitSystem)
					switch ( dv.UnitDefinition.Symbol.ToLower() )
					{
						case "bin":
						case "oct":
						case "hex":
							showFractionMenu = false;
							break;
						case "deg":
							fractionOption = "D.M.S";
							break;
						case "hr":
							fractionOption = "H:M:S";
							break;
						case "min":
							fractionOption = "M:S";
							break;
						case "s":
							fractionOption = "S";
							break;
						case "ft":
							fractionOption = "F I F";
							break;
						case "in":
							fractionOption = "I F";
							break;
					}

				SetMenuItemVisibleState( cm.MenuItems[(int)Enums.MainDisplayDVContextMenuItem.Copy], showUnitSystem );
				try
				{
					IDataObject clipObject = System.Windows.Forms.Clipboard.GetDataObject();
					if ( clipObject != null && clipObject.GetDataPresent( "SerializableDimensionalValue" ) )
						SetMenuItemVisibleState( cm.MenuItems[(int)Enums.MainDisplayDVContextMenuItem.Paste], true );
					else
						SetMenuItemVisibleState( cm.MenuItems[(int)Enums.MainDisplayDVContextMenuItem.Paste], false );
				}
				catch ( Exception e) {
					MessageBox.Show( e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
					SetMenuItemVisibleState( cm.MenuItems[(int)Enums.MainDisplayDVContextMenuItem.Paste], false );
				}
				SetMenuItemVisibleState( cm.MenuItems[2], showUnitSystem || cm.MenuItems[(int)Enums.MainDisplayDVContextMenuItem.Paste].Visible );

				SetMenuItemVisibleState( cm.MenuItems[(int)Enums.MainDisplayDVContextMenuItem.Clear], true );
				// Item 6 is set from showUnitSystem here, but the fraction block below sets it
				// again, so its final visibility follows showFractionMenu.
				SetMenuItemVisibleState( cm.MenuItems[4], showUnitSystem );
				SetMenuItemVisibleState( cm.MenuItems[6], showUnitSystem );
				SetMenuItemVisibleState( cm.MenuItems[(int)Enums.MainDisplayDVContextMenuItem.Convert], showUnitSystem );

				if ( showFractionMenu )
				{
					SetMenuItemVisibleState( cm.MenuItems[6], true );
					SetMenuItemVisibleState( cm.MenuItems[(int)Enums.MainDisplayDVContextMenuItem.Decimal], true );
					SetMenuItemVisibleState( cm.MenuItems[(int)Enums.MainDisplayDVContextMenuItem.Fraction], true );
					cm.MenuItems[(int)Enums.MainDisplayDVContextMenuItem.Fraction].Text = fractionOption;
					cm.MenuItems[(int)Enums.MainDisplayDVContextMenuItem.Decimal].Checked = dv.DisplayAsDecimal;
					cm.MenuItems[(int)Enums.MainDisplayDVContextMenuItem.Fraction].Checked = !dv.DisplayAsDecimal;
				}
				else
				{
					SetMenuItemVisibleState( cm.MenuItems[6], false );
					SetMenuItemVisibleState( cm.MenuItems[(int)Enums.MainDisplayDVContextMenuItem.Decimal], false );
					SetMenuItemVisibleState( cm.MenuItems[(int)Enums.MainDisplayDVContextMenuItem.Fraction], false );
				}
			}
			else
			{
				// With a null value, item 4 is the only item left visible.
				SetMenuItemVisibleState( cm.MenuItems[(int)Enums.MainDisplayDVContextMenuItem.Copy], false );
				SetMenuItemVisibleState( cm.MenuItems[(int)Enums.MainDisplayDVContextMenuItem.Paste], false );
				SetMenuItemVisibleState( cm.MenuItems[2], false );
				SetMenuItemVisibleState( cm.MenuItems[(int)Enums.MainDisplayDVContextMenuItem.Clear], false );
				SetMenuItemVisibleState( cm.MenuItems[4], true );
				SetMenuItemVisibleState( cm.MenuItems[(int)Enums.MainDisplayDVContextMenuItem.Convert], false );
				SetMenuItemVisibleState( cm.MenuItems[6], false );
				SetMenuItemVisibleState( cm.MenuItems[(int)Enums.MainDisplayDVContextMenuItem.Decimal], false );
				SetMenuItemVisibleState( cm.MenuItems[(int)Enums.MainDisplayDVContextMenuItem.Fraction], false );
			}
		}
    
        /// <summary>
        /// Every visibility change in both overloads passes through here.
        /// </summary>
        private static void SetMenuItemVisibleState(MenuItem mi, bool show)
        {
            mi.Visible = show;
        }
	}
	#endregion ContextMenuUtilities

    } // end class
}
