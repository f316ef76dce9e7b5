/*
 * Runs the main calculator window. It builds the menus, the display, the keypads, the tab strip
 * and the popup panels, and it turns every keypad press and keyboard key into a KeyCommands value
 * that ProcessKeyCommand applies to the shared App.stackValues list. The last item of that list is
 * X and the one before it is Y, and displayMain.XValue and YValue are reset from it after each
 * command. The tape and memory lists sit beside the stack, and one popup panel (dialogPanel) is
 * reused for memory actions and for unit selection by moving memoryPanel or qtutOutterPanel into
 * it. Stack, tape and memory are written to text files in the settings folder when the form closes
 * and read back at start-up, and the display and keypads must exist before any of that data is
 * loaded.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Forms;
using Valsara.Advantage.Controls;
using Valsara.Advantage.Enums;
using Valsara.Advantage.Forms;

namespace Valsara.Advantage.Forms
{
   /// <summary>
   /// A fixed-size window 240 pixels wide that cannot be maximized; all layout below uses absolute
   /// pixel positions inside that client area.
   /// </summary>
   public class frmMain : Form 
   {


      /// <summary>
      /// contains information about the newly created process and its threads
      /// </summary>
      public class PROCESS_INFORMATION
      {
         public IntPtr hProcess = IntPtr.Zero;
         public IntPtr hThread = IntPtr.Zero;
         public int dwProcessID = 0;
         public int dwThreadID = 0;
      }

      /// <summary>
      /// Non-null only while the registration panel is on screen; ProcessKey and GeneralGotFocus
      /// test it for null to send keys and focus to that panel instead of the calculator.
      /// </summary>
      private CalcRegister calcRegister;
      /// <summary>
      /// Replaced by a new instance on every CheckRegistration call; RegisterButtonClicked uses the
      /// latest one to register the entered code.
      /// </summary>
      private Registration registration;
      /// <summary>
      /// Set by miPrint_Click and miPrintAll_Click just before printing and read by pd_PrintPage on
      /// every page.
      /// </summary>
      private Font printFont;
      /// <summary>
      /// Opened on the temporary print file; pd_PrintPage reads it line by line, so its position
      /// carries over from one printed page to the next.
      /// </summary>
      private StreamReader streamToPrint;

      private MainMenu formMainMenu;
      private MenuItem miFile;
      private MenuItem miView;
      private MenuItem miMainMenuHelp;
      private MenuItem miSave;
      private MenuItem miSaveAll;
      private MenuItem miPrint;
      private MenuItem miPrintAll;
      private MenuItem menuItem1;
      private MenuItem miEntryOptions;
      private MenuItem miPreferences;
      private MenuItem miDefaultDecimalDisplay;
      private MenuItem miTabOrder;
      private MenuItem miExchangeRates;
      private MenuItem miOptionsUnits;
      private MenuItem menuItem2;
      private MenuItem miTopMost;
      private MenuItem menuItem5;
      private MenuItem miExit;
      private MenuItem miTabMiniUnits;
      private MenuItem miTabMiniMath;
      private MenuItem miTabMiniKeypad;
      private MenuItem menuItem4;
      private MenuItem miTabKeypad;
      private MenuItem miOptionsTopMost;
      private MenuItem miTabTape;
      private MenuItem miTabMemory;
      private MenuItem menuItem3;
      private MenuItem miMiniKeypad;
      private MenuItem miRegister;
      private MenuItem miAbout;
      private MenuItem miHelpContents;

      /// <summary>
      /// A new list box is built on each ShowStackMenu call and removed from the form again when it
      /// loses focus.
      /// </summary>
      private Valsara.Advantage.Controls.DimensionalValueListBox stackListBox;
      /// <summary>
      /// Tells ProcessUnitSelection which value a ConvertUnits popup changes: the main display, a
      /// label, the display popup value, the selected tape item or the selected memory slot.
      /// </summary>
      private UnitConvertTypes convertType = UnitConvertTypes.MainDisplay;
      /// <summary>
      /// Last quantity type picked from the cmnuQTs context menu; SelectQuantityType falls back to
      /// the Number type when nothing has been picked yet.
      /// </summary>
      private QuantityType selectedQuantityType;
      private ContextMenu cmnuQTs;
      /// <summary>
      /// Quantity type whose units currently fill unitsListBox; UpdateDisplayForUnitsDialog
      /// compares against it so the units list is only refilled when the type changes.
      /// </summary>
      private QuantityType quantityTypeForUnitMenu;
      /// <summary>
      /// Unit chosen in the units popup; ProcessUnitSelection applies it to whichever value
      /// convertType names.
      /// </summary>
      private UnitDefinition selectedUnitDefinition;

      /// <summary>
      /// Main Panel controls
      /// </summary>
      private CalcImageDisplay displayMain;

      /// <summary>
      /// The popup panel to display when a memory or convert units request it
      /// </summary>
      private Panel dialogPanel;
      /// <summary>
      /// Header keypad of the popup panel, created once by SetupPanelDialog; its OK key applies the
      /// unit selection.
      /// </summary>
      private CalcImageKeypad dialogKeypad;
      /// <summary>
      /// Value being converted when the units popup was opened for a label; ProcessUnitSelection
      /// writes the new unit into it.
      /// </summary>
      private Valsara.Advantage.DimensionalValue panelDialogValue;
      /// <summary>
      /// Label whose text is redrawn after a label conversion; HidePanelDialog sets it back to null
      /// every time, so it only lives for one popup.
      /// </summary>
      private CalcLabel panelDialogLabel;
      /// <summary>
      /// True from ShowPanelDialog or ShowUnitsPanelDialog until HidePanelDialog; while set, memory
      /// list clicks store or recall and keyboard keys are routed to the popup.
      /// </summary>
      private bool popupVisible = false;
      /// <summary>
      /// Guards SetupPanelDialog so the popup keypad and paint handler are created and hooked only
      /// once.
      /// </summary>
      private bool dialogSetup = false;

      /// <summary>
      /// Decides which child panel HidePanelDialog detaches and hides, and whether the digit keys
      /// select memory slots while the popup is up.
      /// </summary>
      private PanelDialogType dialogType = PanelDialogType.Memory;

      /// <summary>
      /// Main tab strip (Keypad, Tape, Memory) along the bottom of the window; its SelectedTab
      /// drives UpdateTabs.
      /// </summary>
      private MainTabs tabs;

      /// <summary>
      /// Strip of mini tabs under the display; its visibility moves the top of the tape and memory
      /// keypads (see GetTabsTop).
      /// </summary>
      private MiniTabs miniTabs;

      /// <summary>
      /// Full keypad shown on the Keypad tab; it is disposed and rebuilt when the entry mode
      /// changes in ShowEntryOptionsDialog.
      /// </summary>
      private CalcImageKeypad mainKeypad;
      /// <summary>
      /// Created the first time the Tape tab is shown, then reused and only moved.
      /// </summary>
      private CalcImageKeypad tapeKeypad;
      /// <summary>
      /// Created by SetupMemoryControls the first time memory is shown, either on the Memory tab or
      /// in the memory popup.
      /// </summary>
      private CalcImageKeypad memoryKeypad;

      /// <summary>
      /// Pad of row buttons drawn at the left of memoryPanel, one per memory slot; its Top is
      /// shifted to follow memoryDVList's scrolling so each button lines up with its slot.
      /// </summary>
      private CalcListImagePad memoryListPad;
      /// <summary>
      /// Container for memoryListPad and memoryDVList; it lives on the form for the Memory tab and
      /// is moved into dialogPanel for the memory popup.
      /// </summary>
      private Panel memoryPanel;

      private DimensionalValueListBox tapeDVList;
      private DimensionalValueListBox memoryDVList;
      private Panel qtutOutterPanel;
      private System.Windows.Forms.Label pickQuantitiesLabel;
      private System.Windows.Forms.Label pickUnitsLabel;
      private SuperscriptListBox quantitiesListBox;
      private SuperscriptListBox unitsListBox;
      /// <summary>
      /// Set while the units and quantities lists are being filled, so their selection handlers do
      /// not apply a unit for a selection made by code.
      /// </summary>
      private bool loadingUnitsLists = false;

      /// <summary>
      /// Current main tab; it is also cast to int to index App.Settings.DisplayMiniKeypad, which
      /// holds one mini keypad flag per tab.
      /// </summary>
      private MainTabTypes selectedTab = MainTabTypes.Keypad;
      private ContextMenu helpMenu;
      private ContextMenu optionsMenu;

      /// <summary>
      /// Each of the three data files holds one value per line with fields joined by
      /// App.DataSeperator: index, quantity type name, unit symbol, SI value, fraction denominator
      /// and DisplayAsDecimal.
      /// </summary>
      private string memoryDataFile = App.ApplicationSettingsPath + @"\Memory.txt";
      private string tapeDataFile = App.ApplicationSettingsPath + @"\Tape.txt";
      private string stackDataFile = App.ApplicationSettingsPath + @"\Stack.txt";

      /// <summary>
      /// Set by ProcessMemoryCommand for M+ and M- and read by ProcessMemoryAction when a slot is
      /// picked; at most one of the two is true at a time.
      /// </summary>
      private bool memoryPlusPressed = false;
      private bool memorySubtractPressed = false;

      /// <summary>
      /// Builds the controls and menus, then InitDisplay, CheckRegistration, ReadStack and ReadTape
      /// in that order, because the later calls use displayMain and mainKeypad.
      /// </summary>
      public frmMain()
      {
         memoryPanel = new Panel();
         qtutOutterPanel = new Panel();
         unitsListBox = new SuperscriptListBox();
         quantitiesListBox = new SuperscriptListBox();
         pickUnitsLabel = new Label();
         pickQuantitiesLabel = new Label();
         tapeDVList = new DimensionalValueListBox();
         tapeDVList.AllowPastes = false;
         // Tape and memory lists raise ConvertValue with the value itself as sender; the handlers
         // further down pass it to ConvertUnitsOfValue.
         tapeDVList.ConvertValue += new EventHandler(tapeDVList_ConvertValue);
         memoryDVList = new DimensionalValueListBox();
         memoryDVList.NumberedList = false;
         memoryDVList.RemoveOnClear = false;
         memoryDVList.Click += new EventHandler(memoryDVList_Click);
         memoryDVList.ScrollChanged += new EventHandler(memoryDVList_ScrollChanged);
         memoryDVList.ConvertValue += new EventHandler(memoryDVList_ConvertValue);
         dialogPanel = new Panel();

         // memoryListPad from panel
         memoryPanel.Location = new System.Drawing.Point(8, 56);
         // These bounds are only a starting point; SetupMemoryControls, UpdateTabs and
         // ShowPanelDialog recompute the real bounds from keypad and tab positions.
         memoryPanel.Size = new System.Drawing.Size(100, 36);
         memoryPanel.Visible = false;
         memoryPanel.BackColor = Color.White;

         // qtutOutterPanel
         qtutOutterPanel.BackColor = Color.White;
         // The two list boxes and their labels used by the units popup live in this panel;
         // ShowUnitsPanelDialog moves it into dialogPanel and HidePanelDialog moves it back out.
         qtutOutterPanel.Controls.Add(this.unitsListBox);
         qtutOutterPanel.Controls.Add(this.quantitiesListBox);
         qtutOutterPanel.Controls.Add(this.pickUnitsLabel);
         qtutOutterPanel.Controls.Add(this.pickQuantitiesLabel);
         qtutOutterPanel.Location = new System.Drawing.Point(8, 104);
         qtutOutterPanel.Size = new System.Drawing.Size(224, 48);
         qtutOutterPanel.Visible = false;

         // unitsListBox
         unitsListBox.Location = new System.Drawing.Point(96, 16);
         unitsListBox.Size = new System.Drawing.Size(112, 30);
         this.unitsListBox.SelectedIndexChanged += new System.EventHandler(this.unitsListBox_SelectedIndexChanged);
         this.unitsListBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.unitsListBox_KeyDown);
         this.unitsListBox.Click += new EventHandler(unitsListBox_Click);


         // quantitiesListBox
         quantitiesListBox.Location = new System.Drawing.Point(0, 16);
         quantitiesListBox.Size = new System.Drawing.Size(88, 30);
         quantitiesListBox.SelectedIndexChanged += new System.EventHandler(this.quantitiesListBox_SelectedIndexChanged);

         // pickUnitsLabel
         pickUnitsLabel.Location = new System.Drawing.Point(96, 0);
         pickUnitsLabel.Size = new System.Drawing.Size(40, 16);
         pickUnitsLabel.Text = "Units";

         // pickQuantitiesLabel
         pickQuantitiesLabel.Location = new System.Drawing.Point(3, 0);
         pickQuantitiesLabel.Size = new System.Drawing.Size(64, 16);
         pickQuantitiesLabel.Text = "Quantities";

         // tape dimensional value list box
         tapeDVList.Location = new System.Drawing.Point(8, 160);
         // Like the memory panel, the tape list is resized by UpdateTabs to fill the space between
         // the tape keypad and the tab strip.
         tapeDVList.Size = new System.Drawing.Size(100, 36);
         tapeDVList.Visible = false;
         tapeDVList.BackColor = Color.White;
         tapeDVList.IntegralHeight = false;

         // memory d v list box
         memoryDVList.Location = new System.Drawing.Point(8, 160);
         memoryDVList.Size = new System.Drawing.Size(100, 36);
         // The memory list itself stays visible; whether memory shows on screen is governed by its
         // parent memoryPanel.
         memoryDVList.Visible = true;
         memoryDVList.BackColor = Color.White;
         memoryDVList.IntegralHeight = false;

         // SetupPanelDialog later moves the popup to (4, 62) and makes it 232 by 229, the size
         // used whenever it is shown.
         dialogPanel.Location = new System.Drawing.Point(5, 208);
         dialogPanel.Size = new System.Drawing.Size(230, 64);
         dialogPanel.Visible = false;



         this.MaximizeBox = false;
         this.FormBorderStyle = FormBorderStyle.FixedSingle;
         // Manual start position lets the Left and Top values restored from App.WinSettings below
         // take effect.
         this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
         this.Icon = App.Images.GetAppIcon();
			
         this.ClientSize = new System.Drawing.Size(240, 294);
         // forms

         Controls.Add(qtutOutterPanel);
         Controls.Add(dialogPanel);
         Controls.Add(tapeDVList);
         Controls.Add(memoryPanel);
         // memoryListPad from panel
         memoryPanel.Controls.Add(memoryDVList);

         Text = App.Title;

         this.Closing += new CancelEventHandler(frmMain_Closing);
         this.GotFocus += new EventHandler(frmMain_GotFocus);
         // With a menu font larger than 11 points the menu bar takes more height, so the client
         // area grows by the menu height to keep the 294 pixels of calculator layout; for example
         // with a 12 point font the height becomes 294 plus SystemInformation.MenuHeight.
         if (SystemInformation.MenuFont.Size > 11)
         {
            this.ClientSize = new System.Drawing.Size(240, 294 + SystemInformation.MenuHeight);
         }
         else
         {
            this.ClientSize = new System.Drawing.Size(240, 294);
         }
         // Restores the window position saved by frmMain_Closing.
         this.Left = App.WinSettings.MainFormLeft;
         this.Top = App.WinSettings.MainFormTop;
			
         // menu
         this.formMainMenu = new MainMenu();
         this.miFile = new MenuItem();
         this.miView = new MenuItem();
         this.miMainMenuHelp = new MenuItem();
         this.miSave = new System.Windows.Forms.MenuItem();
         this.miSaveAll = new System.Windows.Forms.MenuItem();
         this.miPrint = new System.Windows.Forms.MenuItem();
         this.miPrintAll = new System.Windows.Forms.MenuItem();
         this.menuItem1 = new System.Windows.Forms.MenuItem();
         this.miEntryOptions = new System.Windows.Forms.MenuItem();
         this.miPreferences = new System.Windows.Forms.MenuItem();
         this.miDefaultDecimalDisplay = new System.Windows.Forms.MenuItem();
         this.miTabOrder = new System.Windows.Forms.MenuItem();
         this.miExchangeRates = new System.Windows.Forms.MenuItem();
         this.miOptionsUnits = new System.Windows.Forms.MenuItem();
         this.menuItem2 = new System.Windows.Forms.MenuItem();
         this.miTopMost = new System.Windows.Forms.MenuItem();
         this.menuItem5 = new System.Windows.Forms.MenuItem();
         this.miExit = new System.Windows.Forms.MenuItem();
         this.miTabMiniUnits = new System.Windows.Forms.MenuItem();
         this.miTabMiniMath = new System.Windows.Forms.MenuItem();
         this.miTabMiniKeypad = new System.Windows.Forms.MenuItem();
         this.menuItem4 = new System.Windows.Forms.MenuItem();
         this.miTabKeypad = new System.Windows.Forms.MenuItem();
         this.miTabTape = new System.Windows.Forms.MenuItem();
         this.miTabMemory = new System.Windows.Forms.MenuItem();
         this.menuItem3 = new System.Windows.Forms.MenuItem();
         this.miMiniKeypad = new System.Windows.Forms.MenuItem();
         this.miRegister = new System.Windows.Forms.MenuItem();
         this.miAbout = new System.Windows.Forms.MenuItem();
         this.miHelpContents = new System.Windows.Forms.MenuItem();
         // Three top-level menus: File, View and Help; the Index values set below match the order
         // of the arrays given to AddRange.
         this.formMainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miFile,
            this.miView,
            this.miMainMenuHelp});
         // 
         // miFile
         // 
         this.miFile.Index = 0;
         // The File menu holds save, print, the option dialogs, Always on Top and Exit; entries
         // whose text is "-" are separators.
         this.miFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miSave,
            this.miSaveAll,
            this.miPrint,
            this.miPrintAll,
            this.menuItem1,
            this.miEntryOptions,
            this.miOptionsUnits,
            this.miPreferences,
            this.miDefaultDecimalDisplay,
            this.miTabOrder,
            this.miExchangeRates,
            this.menuItem2,
            this.miTopMost,
            this.menuItem5,
            this.miExit});
         this.miFile.Text = "&File";
         // 
         // miView
         // 
         this.miView.Index = 1;
         this.miView.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miTabMiniUnits,
            this.miTabMiniMath,
            this.miTabMiniKeypad,
            this.menuItem4,
            this.miTabKeypad,
            this.miTabTape,
            this.miTabMemory,
            this.menuItem3,
            this.miMiniKeypad});
         this.miView.Text = "&View";
         // 
         // miMainMenuHelp
         // 
         int index = 2;
         this.miMainMenuHelp.Index = index;
         this.miMainMenuHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miRegister,
            this.miAbout,
            this.miHelpContents});
         this.miMainMenuHelp.Text = "&Help";
         // 
         // miSave
         // 
         this.miSave.Index = 0;
         this.miSave.Text = "&Save As...";
         this.miSave.Click += new System.EventHandler(this.miSave_Click);
         // 
         // miSaveAll
         // 
         this.miSaveAll.Index = 1;
         this.miSaveAll.Text = "Save &All As...";
         this.miSaveAll.Click += new System.EventHandler(this.miSaveAll_Click);
         // 
         // miPrint
         // 
         this.miPrint.Index = 2;
         this.miPrint.Text = "&Print";
         this.miPrint.Click += new System.EventHandler(this.miPrint_Click);
         // 
         // miPrintAll
         // 
         this.miPrintAll.Index = 3;
         this.miPrintAll.Text = "P&rint All";
         this.miPrintAll.Click += new System.EventHandler(this.miPrintAll_Click);
         // 
         // menuItem1
         // 
         this.menuItem1.Index = 4;
         this.menuItem1.Text = "-";
         // 
         // miEntryOptions
         // 
         this.miEntryOptions.Index = 5;
         this.miEntryOptions.Text = "Entry &Options...";
         this.miEntryOptions.Click += new EventHandler(handleEntryOptionsClick);
         // 
         // miOptionsUnits
         // 
         this.miOptionsUnits.Index = 6;
         this.miOptionsUnits.Text = "&Unit Buttons...";
         this.miOptionsUnits.Click += new EventHandler(handleUnitButtonOptionsClick);
         // 
         // miPreferences
         // 
         this.miPreferences.Index = 7;
         this.miPreferences.Text = "Pre&ferences...";
         this.miPreferences.Click += new EventHandler(handlePreferencesClick);
         // 
         // miDefaultDecimalDisplay
         // 
         this.miDefaultDecimalDisplay.Index = 8;
         this.miDefaultDecimalDisplay.Text = "&Default Decimal Display...";
         this.miDefaultDecimalDisplay.Click += new EventHandler(handleDefaultDecimalDisplayClick);
         // 
         // miTabOrder
         // 
         this.miTabOrder.Index = 9;
         this.miTabOrder.Text = "Main &Tab Order...";
         this.miTabOrder.Click += new EventHandler(handleSetTabOrderClick);
         // 
         // miExchangeRates
         // 
         this.miExchangeRates.Index = 10;
         this.miExchangeRates.Text = "&Currency Exchange Rates...";
         this.miExchangeRates.Click += new EventHandler(handleExchangeRateClick);
         // 
         this.menuItem2.Index = 11;
         this.menuItem2.Text = "-";
         // 
         // miTopMost
         // 
         this.miTopMost.Index = 12;
         this.miTopMost.Text = "Always o&n Top";
         this.miTopMost.Click += new EventHandler(handleTopMostClick);
         // Starts in step with the saved setting; handleTopMostClick keeps this item,
         // miOptionsTopMost and the form's TopMost in step afterwards.
         this.miTopMost.Checked = App.WinSettings.TopMost;
         // 
         this.menuItem5.Index = 13;
         this.menuItem5.Text = "-";
         // 
         // miExit
         // 
         this.miExit.Index = 14;
         this.miExit.Text = "E&xit";
         this.miExit.Click += new EventHandler(handleExitClick);
         // 
         // miTabMiniUnits
         // 
         this.miTabMiniUnits.Checked = true;
         this.miTabMiniUnits.Index = 0;
         this.miTabMiniUnits.Text = "&Units";
         this.miTabMiniUnits.Click += new System.EventHandler(this.miTabMiniUnits_Click);
         // 
         // miTabMiniMath
         // 
         this.miTabMiniMath.Index = 1;
         this.miTabMiniMath.Text = "&Math";
         this.miTabMiniMath.Click += new System.EventHandler(this.miTabMiniMath_Click);
         // 
         // miTabMiniKeypad
         // 
         this.miTabMiniKeypad.Index = 2;
         this.miTabMiniKeypad.Text = "&Mini Keypad";
         this.miTabMiniKeypad.Click += new System.EventHandler(this.miTabMiniKeypad_Click);
         // 
         // menuItem4
         // 
         this.menuItem4.Index = 3;
         this.menuItem4.Text = "-";
         // 
         // miTabKeypad
         // 
         this.miTabKeypad.Checked = true;
         this.miTabKeypad.Index = 4;
         this.miTabKeypad.Text = "&Keypad";
         this.miTabKeypad.Click += new System.EventHandler(this.miTabKeypad_Click);
         // 
         // miTabTape
         // 
         this.miTabTape.Text = "&Tape";
         this.miTabTape.Click += new System.EventHandler(this.miTabTape_Click);
         // 
         // miTabMemory
         // 
         this.miTabMemory.Text = "&Memory";
         this.miTabMemory.Click += new System.EventHandler(this.miTabMemory_Click);
         // 
         // menuItem3
         // 
         this.menuItem3.Text = "-";
         // 
         // miMiniKeypad
         // 
         this.miMiniKeypad.Text = "M&ini Keypad";
         this.miMiniKeypad.Click += new System.EventHandler(this.miMiniKeypad_Click);
         // 
         // miRegister
         // 
         index = 0;
         this.miRegister.Index = index;
         this.miRegister.Text = "&Register...";
         this.miRegister.Click += new System.EventHandler(this.registerItem_Click);
         // 
         // miAbout
         // 
         this.miAbout.Index = ++index;
         this.miAbout.Text = "&About " + App.Title + "...";
         this.miAbout.Click += new System.EventHandler(this.aboutItem_Click);
         // 
         // miHelpContents
         // 
         this.miHelpContents.Index = ++index;
         this.miHelpContents.Text = "&Help Contents...";
         this.miHelpContents.Click += new System.EventHandler(this.contentsItem_Click);

         // Base size for form auto scaling against a 5 by 13 font cell.
         this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
         this.Menu = this.formMainMenu;

         // Must come first: CheckRegistration focuses displayMain, and ReadStack writes
         // displayMain.XValue and calls UpdateKeypad, which reads mainKeypad.
         InitDisplay();
         // An empty string means the registration panel, if shown, opens with no code filled in.
         CheckRegistration(string.Empty);
         // Memory is not read here; ClearMemoryValues reads the memory file the first time the
         // memory slots are built.
         ReadStack();
         ReadTape();
         
         this.displayMain.Focus();
         // Applied last, after all controls are built, from the saved setting.
         this.TopMost = App.WinSettings.TopMost;
      }

      /// <summary>
      /// Builds a new Registration and validates it; an invalid registration shows an error, and
      /// either an invalid registration or a demo registration puts the CalcRegister panel over the
      /// calculator, pre-filled with lastCodeEntry so a retry keeps what the user typed, while a
      /// valid full registration hides the Register menu item.
      /// </summary>
      private void CheckRegistration(string lastCodeEntry)
      {
         registration = new Registration();

         bool registrationOkay = registration.ValidateRegistration();
         if (!registrationOkay)
         {
            MessageBox.Show(App.Title + " encountered an error reading your registration information.\r\n\r\nPlease enter your serial number again.\r\n\r\nIf you continue to receive this message, contact technical support.", "Registration Error");
         }
         if (!registrationOkay || (App.RegistrationType == RegistrationType.Demo))
         {
            calcRegister = new CalcRegister();
            calcRegister.ButtonClick += new EventHandler(RegisterButtonClicked);
            calcRegister.RegistrationCode = lastCodeEntry;
            calcRegister.GotFocus += new EventHandler(GeneralGotFocus);
            calcRegister.LostFocus += new EventHandler(GeneralLostFocus);
            // While this panel is up, GeneralGotFocus pulls focus back to it and ProcessKey treats
            // Escape as closing the form.
            this.Controls.Add(calcRegister);
            calcRegister.Visible = true;
            calcRegister.BringToFront();
         }
         else
         {
            miRegister.Visible = false;
            this.displayMain.Focus();
         }
      }

      /// <summary>
      /// Reads the choice and the typed code before removing the panel, because calcRegister is set
      /// to null straight after; Evaluate and Register failures call CheckRegistration again with
      /// the old code, and any other result closes the form.
      /// </summary>
      private void RegisterButtonClicked(object sender, EventArgs e)
      {
         RegisterDialogResult res = calcRegister.RegisterDialogResult;
         string oldRegCode = calcRegister.RegistrationCode;
         string cleanedRegCode = calcRegister.CleanedRegistrationCode;
         Controls.Remove(calcRegister);
         calcRegister = null;

         switch (res)
         {
            case RegisterDialogResult.Evaluate:
               // The evaluation choice only goes ahead while App.EvaluationDaysRemaining is above
               // zero; at zero or below the panel comes back.
               if (App.EvaluationDaysRemaining <= 0)
               {
                  MessageBox.Show("Error starting in evaluation mode.\n\r"
                     + "\n\r"
                     + "Evaluation period has passed.", "Registration Error");
                  CheckRegistration(oldRegCode);
               }
               else
               {
                  this.displayMain.Focus();
               }
               break;

            case RegisterDialogResult.Register:
               // The cleaned code is the one checked; the raw code is only kept to refill the
               // panel if the check fails.
               if (registration.RegisterCode(cleanedRegCode))
               {
                  MessageBox.Show("Registration complete.\n\r"
                     + "\n\r"
                     + "Thank you for using " + App.Title + "!", "Registration");
                  miRegister.Visible = false;
               }
               else
               {
                  MessageBox.Show("Invalid serial number.\n\r"
                     + "\n\r"
                     + "Please check the code that you entered.", "Registration Error");
                  CheckRegistration(oldRegCode);
               }
               break;

            // Any other dialog result, such as dismissing the panel, ends the program by closing
            // the main form.
            default:
               this.Close();
               break;
         }
      }

      /// <summary>
      /// The order is fixed by positions: the mini tabs are placed at displayMain.Bottom, the main
      /// keypad at miniTabs.Bottom, and LoadTabs ends with UpdateMiniCheckMenu.
      /// </summary>
      private void InitDisplay()
      {
         LoadMainDisplay();
         LoadMiniTabs();
         LoadMainKeypad();
         LoadTabs();
      }

      /// <summary>
      /// Returns the Y coordinate where the tape or memory keypad should start: below the mini tabs
      /// when they are visible, otherwise directly below the display.
      /// </summary>
      private int GetTabsTop()
      {
         int top = displayMain.Bottom;

         if (miniTabs != null)
            if (miniTabs.Visible)
            {
               top = miniTabs.Bottom;
            }
         return top;
      }

      private void LoadMiniTabs()
      {
         // The mini tabs sit at the left edge directly under the display, and their key presses go
         // through the same ImageKeypadKeyPressed path as the main keypad.
         miniTabs = new MiniTabs(this, 0, this.displayMain.Bottom);
         miniTabs.KeypadKeyPressed += new ImageKeypadEventHandler(this.ImageKeypadKeyPressed);
         miniTabs.Visible = true;
         miniTabs.GotFocus += new EventHandler(GeneralGotFocus);
         miniTabs.LostFocus += new EventHandler(GeneralLostFocus);
         miniTabs.KeyUp += new KeyEventHandler(this.ProcessKeyUp);
      }

      private void LoadMainKeypad()
      {
         // Placed below the mini tabs at the left edge; ShowEntryOptionsDialog calls this again to
         // rebuild the keypad after an entry mode change.
         mainKeypad = new CalcImageKeypad(this, KeypadIndex.MainKeypadWithTabs, this.miniTabs.Bottom, 0);
         mainKeypad.KeypadKeyPressed += new ImageKeypadEventHandler(this.ImageKeypadKeyPressed);
         mainKeypad.GotFocus += new EventHandler(GeneralGotFocus);
         mainKeypad.LostFocus += new EventHandler(GeneralLostFocus);
         mainKeypad.KeyUp += new KeyEventHandler(this.ProcessKeyUp);

      }

      /// <summary>
      /// Creates the display and publishes it as App.MainDisplay so code outside this form can
      /// reach it.
      /// </summary>
      private void LoadMainDisplay()
      {
         displayMain = new CalcImageDisplay(this);
         displayMain.CalcDisplayPressed += new CalcImageDisplayEventHandler(this.displayMain_CalcDisplayPressed);
         displayMain.CalcDisplayClicked += new CalcImageDisplayEventHandler(this.displayMain_CalcDisplayClicked);
         displayMain.GotFocus += new EventHandler(GeneralGotFocus);
         displayMain.LostFocus += new EventHandler(GeneralLostFocus);
         displayMain.KeyUp += new KeyEventHandler(this.ProcessKeyUp);
         displayMain.ConvertValue += new EventHandler(displayMain_ConvertValue);
         App.MainDisplay = displayMain;
      }

      private void LoadTabs()
      {
         tabs = new MainTabs();
         tabs.SelectedTab = selectedTab;
         // The tab strip is fixed at y 273, 188 pixels wide and 21 high, leaving room on its right
         // for the options and help keypad created below.
         tabs.Bounds = new System.Drawing.Rectangle(0, 273, 188, 21);
         tabs.SelectedIndexChanged += new EventHandler(this.tabs_SelectedIndexChanged);
         tabs.GotFocus += new EventHandler(GeneralGotFocus);
         tabs.LostFocus += new EventHandler(GeneralLostFocus);
         tabs.KeyUp += new KeyEventHandler(this.ProcessKeyUp);
			
			

         Controls.Add(tabs);
			
         // This keypad is held only by its event handlers; it sits at the tab strip's top,
         // starting at its right edge, and handles the settings and help keys.
         CalcImageKeypad tabsKeypad = new CalcImageKeypad(this, KeypadIndex.TabsOptionsHelp, this.tabs.Top, this.tabs.Right);
         tabsKeypad.KeypadKeyPressed += new ImageKeypadEventHandler(this.tabsKeypad_KeypadKeyPressed);
         tabsKeypad.GotFocus += new EventHandler(GeneralGotFocus);
         tabsKeypad.LostFocus += new EventHandler(GeneralLostFocus);
         tabsKeypad.KeyUp += new KeyEventHandler(this.ProcessKeyUp);

			
         UpdateMiniCheckMenu();
      }

      /// <summary>
      /// Controls and menus are disposed in frmMain_Closing; this override only passes on to the
      /// base class.
      /// </summary>
      protected override void Dispose(bool disposing)
      {
         base.Dispose(disposing);
      }

      /// <summary>
      /// Shows the controls for selectedTab and hides the rest, keeps the View menu check marks in
      /// step, and returns focus to the display; PushCursor and PopCursor bracket the work and must
      /// stay paired.
      /// </summary>
      private void UpdateTabs()
      {
         App.PushCursor();

         UpdateTabMenuCheckedState();
         UpdateMiniCheckMenu();

         switch (selectedTab)
         {
            // The Keypad tab always shows the mini tabs with the main keypad and hides the tape
            // and memory controls.
            case MainTabTypes.Keypad:
               if (miniTabs != null)
                  miniTabs.Visible = true;

               if (tapeKeypad != null)
                  tapeKeypad.Visible = false;
               tapeDVList.Visible = false;

               if (memoryKeypad != null)
                  memoryKeypad.Visible = false;
               memoryPanel.Visible = false;

               mainKeypad.Visible = true;
               break;

            case MainTabTypes.Tape:
            case MainTabTypes.Memory:
               mainKeypad.Visible = false;

               // On the Tape and Memory tabs the mini tabs follow the per-tab flag; this has to be
               // set before GetTabsTop is called below, because that method depends on
               // miniTabs.Visible.
               if (App.Settings.DisplayMiniKeypad[(int) selectedTab]) miniTabs.Visible = true;
               else miniTabs.Visible = false;

               switch (selectedTab)
               {
                  case MainTabTypes.Tape:
                     tapeDVList.Visible = true;
                     if (memoryKeypad != null)
                        memoryKeypad.Visible = false;
                     memoryPanel.Visible = false;

                     // The tape keypad is created on first use and afterwards only moved to the
                     // current GetTabsTop and shown.
                     if (tapeKeypad == null)
                     {
                        tapeKeypad = new CalcImageKeypad(this, KeypadIndex.Tape, GetTabsTop(), 0);
                        tapeKeypad.Text = "Tape";
                        tapeKeypad.KeypadKeyPressed += new ImageKeypadEventHandler(this.tapeKeypad_KeypadKeyPressed);
                        tapeKeypad.GotFocus += new EventHandler(GeneralGotFocus);
                        tapeKeypad.LostFocus += new EventHandler(GeneralLostFocus);
                        Controls.Add(tapeKeypad);
                     }
                     else
                     {
                        tapeKeypad.Top = GetTabsTop();
                        tapeKeypad.Visible = true;
                     }

                     // The tape list fills the space between the tape keypad and the tab strip;
                     // for example with the keypad bottom at 150 and the tabs at 273 the list is
                     // 123 pixels high and spans the full client width.
                     tapeDVList.Bounds = new System.Drawing.Rectangle(0, tapeKeypad.Bottom, this.ClientSize.Width, this.tabs.Top - tapeKeypad.Bottom);
                     tapeDVList.Visible = true;
                     break;

                  case MainTabTypes.Memory:
                     if (tapeKeypad != null)
                        tapeKeypad.Visible = false;
                     tapeDVList.Visible = false;

                     memoryPanel.Visible = true;
                     // SetupMemoryControls creates the memory keypad hidden, so it is made visible
                     // on the next line.
                     SetupMemoryControls(true);
                     memoryKeypad.Visible = true;
                     break;
               }
               break;
         }

         displayMain.Focus();
         App.PopCursor();
      }

      /// <summary>
      /// Creates the memory keypad and memory list pad on first use and lays out the memory panel;
      /// positionPanel is false when ShowPanelDialog has already sized the panel inside the popup.
      /// </summary>
      private void SetupMemoryControls(bool positionPanel)
      {
         if (memoryKeypad == null)
         {
            memoryKeypad = new CalcImageKeypad(this, KeypadIndex.Memory, GetTabsTop(), 0);
            memoryKeypad.Text = "Memory";
            memoryKeypad.KeypadKeyPressed += new ImageKeypadEventHandler(this.memoryKeypad_KeypadKeyPressed);
            memoryKeypad.GotFocus += new EventHandler(GeneralGotFocus);
            memoryKeypad.LostFocus += new EventHandler(GeneralLostFocus);
            memoryKeypad.Visible = false;
            Controls.Add(memoryKeypad);
         }
         else
         {
            memoryKeypad.Top = GetTabsTop();
         }

         if (positionPanel)
         {
            memoryPanel.Bounds = new System.Drawing.Rectangle(0, memoryKeypad.Bottom, this.ClientSize.Width, this.tabs.Top - memoryKeypad.Bottom);
         }

         if (memoryListPad == null)
         {
            // The pad is created once with memoryPanel as its parent, so it moves with the panel
            // between the Memory tab and the popup.
            memoryListPad = new CalcListImagePad(memoryPanel, "Memory");
            memoryListPad.ListItemPressed += new ListImagePadEventHandler(this.memoryListPad_ListItemPressed);
         }
         memoryListPad.Left = 0;
         // An empty list means the memory slots were never built; ClearMemoryValues creates them
         // and, on this first build, loads the saved memory file.
         if (memoryDVList.Items.Count == 0)
         {
            ClearMemoryValues();
         }
         // Offsets the pad by the rows scrolled out of view so each pad button stays level with
         // its slot; for example with an item height of 18 and TopIndex 2 the pad sits at -36.
         memoryListPad.Top = 0 - (memoryListPad.ItemHeight * memoryDVList.TopIndex);

         // The value list takes the width left of the panel after the pad and its full height.
         memoryDVList.Bounds = new System.Drawing.Rectangle(memoryListPad.Width, 0, memoryPanel.Width - memoryListPad.Width, memoryPanel.Height);
      }

      /// <summary>
      /// Reacts only to the toggle keypad key and ignores any other command from the same keypad.
      /// </summary>
      private void HandleKeyToggleKeypadPressed(object sender, ImageKeypadEventArgs e)
      {
         if (e.KeyCommand == KeyCommands.KeyToggleKeypad)
         {
            App.KeyClick();
            ToggleMiniKeypad();
         }
      }

      /// <summary>
      /// Applies the pending memory action to the picked slot dvX using the current X: recall
      /// copies the slot onto the stack, M+ and M- combine X into the slot, and otherwise X is
      /// stored in the slot; the popup is then closed.
      /// </summary>
      private void ProcessMemoryAction(DimensionalValue dvX)
      {
         // X is recorded on the tape before the memory action, whatever the action is.
         AddValueToTape(displayMain.XValue);

         if (App.recallPressed)
         {
            App.RecallValue(dvX);
         }
         else if (memoryPlusPressed)
         {
            try
            {
               // DimensionalMath returns a new value, and CopyValues writes it into the existing
               // slot object so the item held in memoryDVList stays the same object.
               DimensionalValue dvT = DimensionalMath.Add(dvX, displayMain.XValue);
               dvX.CopyValues(dvT);
            }
            catch (Exception e)
            {
               if (e.Message != "No data on the Clipboard") //this error will be handled when the operation takes place, not when it is processed.
               {
                  System.Windows.Forms.MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
               }
            }


         }
         else if (memorySubtractPressed)
         {
            try
            {
               DimensionalValue dvT = DimensionalMath.Subtract(dvX, displayMain.XValue);
               dvX.CopyValues(dvT);
            }
            catch (Exception e)
            {
               // A failed subtraction shows the error and leaves the slot unchanged.
               System.Windows.Forms.MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            }
         }
         else
         {
            // A plain memory store copies X's values into the slot object rather than putting the
            // stack's object into the list.
            dvX.CopyValues(displayMain.XValue);
         }

         memoryDVList.Refresh();
         this.displayMain.Invalidate();
         HidePanelDialog();
      }

      /// <summary>
      /// The pad row pressed is used directly as an index into memoryDVList, which relies on the
      /// pad and the list having their rows in the same order.
      /// </summary>
      private void memoryListPad_ListItemPressed(object sender, ListImagePadEventArgs e)
      {
         App.KeyClick();
         DimensionalValue dv = (DimensionalValue)memoryDVList.Items[e.SelectedListItem];
         ProcessMemoryAction(dv);
      }

      /// <summary>
      /// Resets every memory slot to an empty value; needRead is taken before clearing so the saved
      /// memory file is only read when the list was empty, that is on its first build, and a later
      /// Clear All leaves the slots empty.
      /// </summary>
      private void ClearMemoryValues()
      {
         bool needRead = memoryDVList.Items.Count == 0;

         memoryDVList.Items.Clear();

         // Always builds exactly MemoryStackSize slots, which ReadMemory and SaveMemory index as 1
         // to MemoryStackSize.
         for (int i = 0; i < App.Settings.MemoryStackSize; i++)
         {
            // A null unit marks a slot as empty: memoryKeypad_KeypadKeyPressed then allows only
            // clear and toggle on it, and SaveMemory skips it.
            DimensionalValue dv = new DimensionalValue(0, null, false);
            memoryDVList.Items.Add(dv);
         }

         if (needRead) ReadMemory();
         memoryDVList.Refresh();
      }

      /// <summary>
      /// A memory value click only stores or recalls while the memory popup is open.
      /// </summary>
      private void MemoryValueClicked()
      {
         if (popupVisible)
         {
            ProcessMemoryAction((DimensionalValue)memoryDVList.SelectedItem);
         }
      }

      /// <summary>
      /// Drops the oldest tape entry: at the bottom of the list when new values go on top,
      /// otherwise at index 0.
      /// </summary>
      private void RemoveTapeValue()
      {
         if (App.Settings.AppendToTopOfTape)
         {
            if (tapeDVList.Items.Count > 0)
               tapeDVList.Items.RemoveAt(tapeDVList.Items.Count - 1);
         }
         else
         {
            if (tapeDVList.Items.Count > 0)
               tapeDVList.Items.RemoveAt(0);
         }

         tapeDVList.Refresh();
      }

      /// <summary>
      /// Records a value on the tape unless it was recorded before, is zero, or equals the most
      /// recent tape entry; in RPN mode a frozen copy is stored so later changes on the stack do
      /// not alter the tape, while in algebraic mode the same object is stored and frozen.
      /// </summary>
      private void AddValueToTape(DimensionalValue dvTape)
      {
         DimensionalValue dvT;
         if (App.Settings.RPNMode)
         {
            // In RPN mode the original is frozen too, so the stack value and its tape copy both
            // stop accepting digits.
            if (dvTape.Editable) dvTape.Editable = false;
            dvT = dvTape.Copy();
            dvT.Editable = false;
         }
         else
         {
            dvT = dvTape;
         }

         if (dvT != null)
         {
            if (dvT.Editable) dvT.Editable = false;

            // IsOnTape marks an object already recorded, so the many handlers that call this
            // before and after an operation with the same instance add it only once.
            if (!dvT.IsOnTape)
            {
               dvT.IsOnTape = true;

               // A value whose SI value is zero is never put on the tape.
               if (dvT.SIValue != 0)
               {
                  bool addIt = true;

                  if (tapeDVList.Items.Count > 0)
                  {
                     // The entry compared against is the newest one: index 0 when values go on top
                     // of the tape, otherwise the last item.
                     DimensionalValue dv = (DimensionalValue)tapeDVList.Items[0];
                     if (!App.Settings.AppendToTopOfTape)
                     {
                        dv = (DimensionalValue)tapeDVList.Items[tapeDVList.Items.Count - 1];
                     }


                     // Only a change in SI value or unit symbol adds a new line; for example with
                     // 5 m as the newest entry another 5 m is skipped but 5 ft is added.
                     addIt = ((dv.SIValue != dvT.SIValue) || (dv.UnitDefinition.Symbol != dvT.UnitDefinition.Symbol));
                  }

                  if (addIt)
                  {
                     if (App.Settings.AppendToTopOfTape)
                     {
                        tapeDVList.Items.Insert(0, dvT);
                     }
                     else
                     {
                        tapeDVList.Items.Add(dvT);
                     }

                     // Keeps the tape at TapeStackSize entries by dropping one oldest entry after
                     // each addition.
                     if (tapeDVList.Items.Count > App.Settings.TapeStackSize)
                     {
                        RemoveTapeValue();
                     }
                     tapeDVList.Refresh();
                  }
               }
            }
         }
      }

      /// <summary>
      /// Switches the main keypad's number base to match a unit symbol, case-insensitively: bin,
      /// oct or hex select that base and any other symbol selects decimal; for example "HEX"
      /// becomes Bases.Hex.
      /// </summary>
      public void UpdateKeypad(string units)
      {
         Bases newBase = Bases.Dec;

         switch (units.ToLower()) //string switches are inefficient, but this is not used continuously
         {
            case "bin":
               newBase = Bases.Bin;
               break;

            case "oct":
               newBase = Bases.Oct;
               break;

            case "hex":
               newBase = Bases.Hex;
               break;
         }

         // The keypad and display checkbox image are only reset when the base actually changes.
         if (mainKeypad.CurrentBase != newBase)
         {
            mainKeypad.SetBase(newBase, false);
            displayMain.UpdateCheckboxPartOfImage();
         }
      }

      /// <summary>
      /// Applies one calculator command to the stack: it closes any popup, takes X and Y from the
      /// top of App.stackValues, runs the command, and then reloads the display from the stack, so
      /// every path in the switch leaves its result on App.stackValues.
      /// </summary>
      private void ProcessKeyCommand(KeyCommands kc, int x, int y)
      {
         HidePanelDialog();


         // These flags are cleared at the end unless a case turns them off: memory keys keep the
         // memory flags for the popup that follows, and Enter keeps doubleXOnStack for the next
         // key.
         bool resetMemFlags = true;
         bool resetDoubleX = true;
         bool updateKeypad = false;

         DimensionalValue dvY = null;
         DimensionalValue dvX = null;

         if (App.stackValues.Count > 0)
         {
            dvX = App.stackValues[App.stackValues.Count - 1];
            if (App.stackValues.Count > 1)
               dvY = App.stackValues[App.stackValues.Count - 2];
         }
         // With an empty stack the value already on the display becomes X and is pushed, so every
         // command below has an X to work on.
         if (dvX == null)
         {
            dvX = this.displayMain.XValue;
            App.AddValue(dvX);
         }


         // In RPN mode Equal has no pending operation to finish, so it acts as Enter.
         if (App.Settings.RPNMode)
         {
            if (kc == KeyCommands.KeyEqual)
            {
               kc = KeyCommands.KeyEnter;
            }
         }

         switch (kc)
         {
            #region Units

            case KeyCommands.KeyUnits1:
            case KeyCommands.KeyUnits2:
            case KeyCommands.KeyUnits3:
            case KeyCommands.KeyUnits4:
            case KeyCommands.KeyUnits5:
            case KeyCommands.KeyUnits6:
            case KeyCommands.KeyUnits7:
            case KeyCommands.KeyUnits8:
            case KeyCommands.KeyUnits9:
            case KeyCommands.KeyUnits10:
            case KeyCommands.KeyUnits11:
            case KeyCommands.KeyUnits12:
               {
                  App.KeyClick();
                  updateKeypad = true;
                  UnitDefinition udNew = dvX.UnitDefinition;
                  // The unit button's position selects a quantity type and unit from the
                  // quick-pick settings; the initial value from dvX.UnitDefinition is replaced at
                  // once.
                  int index = App.GetUnitButtonIndex(kc);
                  udNew = App.QuantityTypes[App.Settings.quickPickQTs[index]].UnitDefinitions[App.Settings.quickPickUnits[index]];

                  if (!App.Settings.RPNMode)
                  {
                     // In algebraic mode a finished result (X frozen after Equal or with no
                     // pending operation) is dropped and a fresh zero started, so a unit key after
                     // a result begins a new entry instead of relabelling the result.
                     if ((!dvX.Editable) && ((App.lastActionKeyPressed == KeyCommands.KeyEqual) || (App.lastActionKeyPressed == KeyCommands.KeyNone)))
                     {
                        App.RemoveValue(dvX);
                        dvX = new DimensionalValue();
                        dvX.SetValueForCurrentUnits(0, false);
                        App.AddValue(dvX);
                     }
                  }
                  else
                  {
                     // In RPN mode the duplicate left on top by Enter is reset, so the unit key
                     // acts on a new entry rather than on a copy of the value below.
                     if (App.doubleXOnStack)
                     {
                        dvX.ResetValue(true);
                     }
                  }

                  // A frozen X is kept and a zero copy with the default fraction denominator is
                  // pushed above it, which receives the new unit.
                  if (!dvX.Editable)
                  {
                     dvX = dvX.Copy(false);
                     dvX.fractionDenominator = dvX.GetDefaultFractionDenominator();
                     dvX.SIValue = 0;
                     App.AddValue(dvX);
                  }

                  dvX.SetUnitsForCurrentValue(udNew);

                  displayMain.UpdateCheckboxPartOfImage();
                  // The keypad base follows the new unit, so choosing a hex unit, for example,
                  // switches the keypad to hex digits.
                  UpdateKeypad(displayMain.XValue.UnitDefinition.Symbol);
               }
               break;
            case KeyCommands.KeyRollStackDown:
               {
                  App.KeyClick();
                  updateKeypad = true;
                  App.RollStackDown();
                  break;
               }
            // Needs a Y; X and Y are both removed and pushed back as X then Y, so the old Y ends
            // up on top as the new X.
            case KeyCommands.KeySwapXandY:
               {
                  App.KeyClick();
                  updateKeypad = true;
                  if (dvY != null)
                  {
                     AddValueToTape(dvX);
                     App.RemoveValue(dvX);
                     App.RemoveValue(dvY);
                     App.AddValue(dvX);
                     App.AddValue(dvY);
                  }
                  break;
               }
            #endregion

            #region Number Funcs

            // These functions return a plain number that replaces X; see
            // ProcessNumberUnitsCommand.
            case KeyCommands.KeyLog:
            case KeyCommands.Key10ToTheXPower:
            case KeyCommands.KeyLn:
            case KeyCommands.KeyEToTheXPower:
            case KeyCommands.KeyFactorial:
            case KeyCommands.KeyPercent:
               {
                  App.KeyClick();
                  ProcessNumberUnitsCommand(dvX, kc);
               }
               break;
            #endregion

            #region Math Funcs
            // These keep units through DimensionalMath, so for example squaring a length gives an
            // area.
            case KeyCommands.KeySquare:
            case KeyCommands.KeySquareRoot:
            case KeyCommands.KeyInverse:
               {
                  App.KeyClick();
                  updateKeypad = true;
                  ProcessMathCommand(dvX, kc);
               }
               break;
            #endregion

            // Pi is pushed above X without removing it.
            case KeyCommands.KeyPI:
               {
                  App.KeyClick();
                  updateKeypad = true;
                  ProcessPI(dvX);
               }
               break;

            #region Number Digits
            case KeyCommands.Key0:
            case KeyCommands.Key1:
            case KeyCommands.Key2:
            case KeyCommands.Key3:
            case KeyCommands.Key4:
            case KeyCommands.Key5:
            case KeyCommands.Key6:
            case KeyCommands.Key7:
            case KeyCommands.Key8:
            case KeyCommands.Key9:
            case KeyCommands.Key10:
            case KeyCommands.Key11:
            case KeyCommands.Key12:
            case KeyCommands.Key13:
            case KeyCommands.Key14:
            case KeyCommands.Key15:
            case KeyCommands.KeyDecimal:
            case KeyCommands.KeyEEX:
            case KeyCommands.KeyA:
            case KeyCommands.KeyB:
            case KeyCommands.KeyC:
            case KeyCommands.KeyD:
            case KeyCommands.KeyE:
            case KeyCommands.KeyF:
               {
                  App.KeyClick();
                  // The same fresh-entry rule as for unit keys: a digit after a finished algebraic
                  // result starts a new zero value, and in RPN mode a digit after Enter starts
                  // from the reset duplicate.
                  if (!App.Settings.RPNMode)
                  {
                     if ((!dvX.Editable) && ((App.lastActionKeyPressed == KeyCommands.KeyEqual) || (App.lastActionKeyPressed == KeyCommands.KeyNone)))
                     {
                        App.RemoveValue(dvX);
                        dvX = new DimensionalValue();
                        dvX.SetValueForCurrentUnits(0, false);
                        App.AddValue(dvX);
                     }
                  }
                  else
                  {
                     if (App.doubleXOnStack)
                     {
                        dvX.ResetValue(true);
                     }
                  }

                  // If X is still frozen here, ProcessDigit pushes a new value for the digit; the
                  // cleanup below then reads X back from the stack.
                  ProcessDigit(dvX, kc);
               }
               break;
            #endregion

            case KeyCommands.KeyBackspace:
               {
                  App.KeyClick();
                  // Backspace only affects a value still being typed; frozen values are left
                  // alone.
                  if (dvX.Editable) dvX.RemoveDigit();
               }
               break;

            #region Action Keys

            // Clear records X on the tape and replaces the whole stack with an empty collection;
            // the cleanup then puts a fresh value on the display that is pushed by the next
            // command.
            case KeyCommands.KeyClearC:
               {
                  App.KeyClick();
                  updateKeypad = true;
                  this.displayMain.XValue = null;
                  this.displayMain.YValue = null;
                  AddValueToTape(dvX);
                  App.stackValues = new DimensionalValueCollection();
                  App.lastActionKeyPressed = kc;
               }
               break;
            case KeyCommands.KeyCE:
               {
                  App.KeyClick();
                  updateKeypad = true;
                  // CE in algebraic mode removes X from the stack; in RPN mode X is zeroed in
                  // place and given the default unit, so the stack depth stays the same.
                  if (!App.Settings.RPNMode)
                  {
                     this.displayMain.XValue = null;
                     this.displayMain.YValue = null;
                     App.RemoveValue(dvX);
                  }
                  else
                  {
                     dvX.ResetValue(true);
                     dvX.SetUnitsForCurrentValue(App.Settings.GetDefaultUnit());

                     displayMain.UpdateCheckboxPartOfImage();
                     UpdateKeypad(displayMain.XValue.UnitDefinition.Symbol);
                  }
                  break;
               }

            case KeyCommands.KeyMemory:
            case KeyCommands.KeyMemoryPlus:
            case KeyCommands.KeyMemorySubtract:
            case KeyCommands.KeyRecall:
               App.KeyClick();
               ProcessMemoryCommand(dvX, x, y, kc);
               // The memory flags set by ProcessMemoryCommand must survive until the user picks a
               // slot in the popup.
               resetMemFlags = false;
               break;
            #endregion

            #region SCT Funcs
            case KeyCommands.KeySIN:
            case KeyCommands.KeyCOS:
            case KeyCommands.KeyTAN:
               App.KeyClick();
               ProcessSCT(dvX, kc);
               break;

            case KeyCommands.KeyASIN:
            case KeyCommands.KeyACOS:
            case KeyCommands.KeyATAN:
               App.KeyClick();
               ProcessInverseSCT(dvX, kc);
               break;
            #endregion

            case KeyCommands.KeyToggleSign:
               {
                  App.KeyClick();
                  // While typing, the sign goes into the entry text as App.NegativeSign; a frozen
                  // value is negated in its current units and stays frozen.
                  if (dvX.Editable)
                  {
                     dvX.AppendDigit(App.NegativeSign);
                  }
                  else
                  {
                     dvX.SetValueForCurrentUnits(dvX.CurrentValue * -1, false);
                     dvX.Editable = false;
                  }
                  break;
               }

            case KeyCommands.KeyEnter:
               {
                  App.KeyClick();

                  // A frozen X is duplicated as a frozen copy and pushed; the copy and the
                  // original are the same value stored twice.
                  if (!dvX.Editable)
                  {
                     dvX = dvX.Copy();
                     dvX.Editable = false;
                  }
                  else
                  {
                     // A value still being typed is recorded and frozen, then a frozen copy is
                     // pushed and doubleXOnStack set; for example typing 5 and Enter leaves 5 and
                     // 5 on the stack with the flag set, so the next digit or unit key starts from
                     // the duplicate.
                     AddValueToTape(dvX);
                     dvX = dvX.Copy();
                     dvX.Editable = false;
                     App.doubleXOnStack = true;
                     resetDoubleX = false;
                  }

                  AddValueToTape(dvX);

                  App.AddValue(dvX);
               }
               break;
            #region Operations
            // Binary operations: in RPN mode the key acts on Y and X at once; in algebraic mode
            // the key pressed becomes the pending operation and the previous pending one is the
            // one applied now.
            case KeyCommands.KeyMultiply:
            case KeyCommands.KeyDivide:
            case KeyCommands.KeyAdd:
            case KeyCommands.KeySubtract:
            case KeyCommands.KeyEqual:
            case KeyCommands.KeyYToTheXPower:
               {
                  App.KeyClick();
                  updateKeypad = true;

                  // X is recorded on the tape before the operation, whether or not there is a Y.
                  AddValueToTape(dvX);

                  if (dvY != null)
                  {
                     DimensionalValue dvResult = null;

                     try
                     {
                        KeyCommands tmpKC = kc;

                        // In algebraic mode a pending operator from the previous key wins; for
                        // example 2, +, 3, × applies + to give 5 and leaves × pending, and Equal
                        // then applies ×.
                        switch (App.lastActionKeyPressed)
                        {
                           case KeyCommands.KeyMultiply:
                           case KeyCommands.KeyDivide:
                           case KeyCommands.KeyAdd:
                           case KeyCommands.KeySubtract:
                           case KeyCommands.KeyYToTheXPower:
                              tmpKC = App.lastActionKeyPressed;
                              break;
                        }

                        switch (tmpKC)
                        {
                           case KeyCommands.KeyAdd:
                              dvResult = DimensionalMath.Add(dvY, dvX);
                              // RPN mode stores KeyNone as the last action, so the next operator
                              // is never treated as pending and acts at once.
                              if (App.Settings.RPNMode) kc = KeyCommands.KeyNone;
                              break;

                           case KeyCommands.KeySubtract:
                              dvResult = DimensionalMath.Subtract(dvY, dvX);
                              if (App.Settings.RPNMode) kc = KeyCommands.KeyNone;
                              break;

                           case KeyCommands.KeyMultiply:
                              dvResult = DimensionalMath.Multiply(dvY, dvX);
                              if (App.Settings.RPNMode) kc = KeyCommands.KeyNone;
                              break;

                           case KeyCommands.KeyDivide:
                              dvResult = DimensionalMath.Divide(dvY, dvX);
                              if (App.Settings.RPNMode) kc = KeyCommands.KeyNone;
                              break;

                           case KeyCommands.KeyYToTheXPower:
                              bool goAhead = true;
                              // X^Y needs a plain number for X; otherwise the user is asked to
                              // drop X's units or cancel.
                              if (dvX.UnitDefinition.QuantityType != App.QuantityTypes["Number"])
                              {
                                 string question = "Command requires a decimal (scalar) value for X.";
                                 string title = "Number Required";
                                 int defaultButton = 0;
                                 int buttonCount = 1;
                                 string[] buttonTexts = { "Clear Units for X", "Cancel" };
                                 int result = App.QuestionDialog(question, title, defaultButton, buttonCount, buttonTexts);

                                 switch (result)
                                 {
                                    // Answer 0 gives X the default Number unit and then continues
                                    // with the power.
                                    case 0:
                                       dvX.SetUnitsForCurrentValue(App.Settings.GetDefaultUnit("Number"));
                                       displayMain.UpdateCheckboxPartOfImage();
                                       UpdateKeypad(displayMain.XValue.UnitDefinition.Symbol);
                                       break;

                                    default:
                                       goAhead = false;
                                       break;
                                 }
                                 displayMain.Focus();
                              }

                              // ProcessYPowX puts its own result on the stack, so dvResult stays
                              // null and the block after the catch is skipped for this operation.
                              if (goAhead) ProcessYPowX(dvY, dvX);
                              if (App.Settings.RPNMode) kc = KeyCommands.KeyNone;
                              break;
                        }
                     }
                     catch (Exception e)
                     {
                        System.Windows.Forms.MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                        this.displayMain.Focus();
                     }

                     if (dvResult != null)
                     {
                        // RPN mode replaces just X and Y with the result; algebraic mode clears
                        // the whole stack so the result is the only value.
                        if (App.Settings.RPNMode)
                        {
                           App.RemoveValue(dvX);
                           App.RemoveValue(dvY);
                        }
                        else
                        {
                           App.ClearValues();
                        }
                        App.AddValue(dvResult);

                        AddValueToTape(dvResult);
                     }
                  }
                  // The key is stored after the work, so algebraic mode sees it as the pending
                  // operation on the next operator or Equal.
                  App.lastActionKeyPressed = kc;
               }
               break;
            #endregion
         }
         #region Clean Up Logic

         // Any command other than a memory key cancels a pending recall, M+ or M-.
         if (resetMemFlags)
         {
            App.recallPressed = false;
            memoryPlusPressed = false;
            memorySubtractPressed = false;
         }

         if (resetDoubleX)
            App.doubleXOnStack = false;



         // Reloads the display from the stack: X is the last item and Y the one before it, or null
         // with only one value.
         if (App.stackValues.Count > 0)
         {
            this.displayMain.XValue = App.stackValues[App.stackValues.Count - 1];
            if (App.stackValues.Count > 1)
               this.displayMain.YValue = App.stackValues[App.stackValues.Count - 2];
            else
               this.displayMain.YValue = null;
         }
         else
         {
            // The new value is shown but not pushed; the next call to this method pushes it when
            // it finds the stack empty.
            this.displayMain.XValue = new DimensionalValue();

         }

         if (updateKeypad)
            UpdateKeypad(displayMain.XValue.UnitDefinition.Symbol);

         displayMain.Invalidate();
         #endregion
      }

      /// <summary>
      /// Every keypad and mini tab press comes here, and focus goes back to the display afterwards
      /// so keyboard input keeps working.
      /// </summary>
      private void ImageKeypadKeyPressed(object sender, ImageKeypadEventArgs e)
      {
         ProcessKeyCommand(e.KeyCommand, e.Left, e.Top);
         displayMain.Focus();
      }

      /// <summary>
      /// Returns true when X already holds an angle or the user converts it to degrees (answer 0)
      /// or radians (answer 1); any other answer returns false and X keeps its units.
      /// </summary>
      private bool ChangeToAngleQT(DimensionalValue dvX)
      {
         bool result;

         result = true;
         if (dvX.UnitDefinition.QuantityType != App.QuantityTypes["Angle"])
         {
            string question = "Command requires an angle.";
            string title = "Angle Required";
            int defaultButton = 0;
            int buttonCount = 2;
            string[] buttonTexts = { "Change X to deg", "Change X to rad", "Cancel" };
            int answer = App.QuestionDialog(question, title, defaultButton, buttonCount, buttonTexts);

            switch (answer)
            {
               case 0:
                  dvX.SetUnitsForCurrentValue(App.QuantityTypes["Angle"].UnitDefinitions["deg"]);
                  displayMain.UpdateCheckboxPartOfImage();
                  UpdateKeypad(displayMain.XValue.UnitDefinition.Symbol);
                  break;

               case 1:
                  dvX.SetUnitsForCurrentValue(App.QuantityTypes["Angle"].UnitDefinitions["rad"]);
                  displayMain.UpdateCheckboxPartOfImage();
                  UpdateKeypad(displayMain.XValue.UnitDefinition.Symbol);
                  break;

               default:
                  result = false;
                  break;
            }
            displayMain.Focus();
         }
         return result;
      }

      /// <summary>
      /// Returns true when X already has the named quantity type or the user chooses a unit for it;
      /// for Number the choices are the default Number unit or %, and for any other type a list of
      /// that type's units is offered, where a null answer means cancel.
      /// </summary>
      private bool ChangeToSpecificQT(DimensionalValue dvX, string qtName)
      {
         bool result = true;

         if (dvX.UnitDefinition.QuantityType != App.QuantityTypes[qtName])
         {
            if (qtName == "Number")
            {
               string question = "Command requires a decimal (scalar) value for X. Reset units below or cancel.";
               string title = "Number Required";
               int defaultButton = 0;
               int buttonCount = 2;
               string[] buttonTexts = { "DEC", "%", "Cancel" };
               int answer = App.QuestionDialog(question, title, defaultButton, buttonCount, buttonTexts);

               switch (answer)
               {
                  case 0:
                     dvX.SetUnitsForCurrentValue(App.Settings.GetDefaultUnit("Number"));
                     displayMain.UpdateCheckboxPartOfImage();
                     UpdateKeypad(displayMain.XValue.UnitDefinition.Symbol);
                     break;

                  case 1:
                     dvX.SetUnitsForCurrentValue(App.UnitDefinitions["%"]);
                     displayMain.UpdateCheckboxPartOfImage();
                     UpdateKeypad(displayMain.XValue.UnitDefinition.Symbol);
                     break;

                  default:
                     result = false;
                     break;
               }
            }
            else
            {
               UnitDefinition ud = App.QuestionDialog("This command requires '" + qtName + "' units. Reset units below or cancel.", "Invalid Units", App.QuantityTypes[qtName].UnitDefinitions);
               if (ud == null)
               {
                  result = false;
               }
               else
               {
                  dvX.SetUnitsForCurrentValue(ud);
                  displayMain.UpdateCheckboxPartOfImage();
                  UpdateKeypad(displayMain.XValue.UnitDefinition.Symbol);
               }
            }
            displayMain.Focus();
         }
         return result;
      }

      /// <summary>
      /// Flips the mini keypad flag for the current tab only and relays out the tabs, so each tab
      /// remembers its own choice.
      /// </summary>
      private void ToggleMiniKeypad()
      {
         App.Settings.DisplayMiniKeypad[(int)selectedTab] = !(App.Settings.DisplayMiniKeypad[(int)selectedTab]);
         UpdateTabs();
      }

      /// <summary>
      /// Saves settings, tab order, stack, memory and tape, then shuts the application down and
      /// disposes the menus and controls the form built.
      /// </summary>
      private void frmMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
      {
         App.Settings.SaveSettings(App.ApplicationSettingsPath + "\\Settings");

         tabs.SaveTabOrder();
         SaveStack();
         // SaveMemory writes nothing when the memory slots were never built, so an existing memory
         // file stays as it was when memory was not opened during the session.
         SaveMemory();
         SaveTape();

         // The window position is only stored while the window is in its normal state, so a
         // minimized or maximized position is not remembered.
         if (this.WindowState == FormWindowState.Normal)
         {
            App.WinSettings.MainFormLeft = this.Left;
            App.WinSettings.MainFormTop = this.Top;
            App.WinSettings.SaveSettings(App.ApplicationSettingsPath + "\\WinSettings");
         }

         App.Shutdown();

         if (formMainMenu != null) formMainMenu.Dispose();
         if (miFile != null) miFile.Dispose();
         if (miView != null) miView.Dispose();
         if (miMainMenuHelp != null) miMainMenuHelp.Dispose();
         if (miSave != null) miSave.Dispose();
         if (miSaveAll != null) miSaveAll.Dispose();
         if (miPrint != null) miPrint.Dispose();
         if (miPrintAll != null) miPrintAll.Dispose();
         if (menuItem1 != null) menuItem1.Dispose();
         if (miEntryOptions != null) miEntryOptions.Dispose();
         if (miPreferences != null) miPreferences.Dispose();
         if (miDefaultDecimalDisplay != null) miDefaultDecimalDisplay.Dispose();
         if (miTabOrder != null) miTabOrder.Dispose();
         if (miExchangeRates != null) miExchangeRates.Dispose();
         if (miOptionsUnits != null) miOptionsUnits.Dispose();
         if (menuItem2 != null) menuItem2.Dispose();
         if (miTopMost != null) miTopMost.Dispose();
         if (menuItem5 != null) menuItem5.Dispose();
         if (miExit != null) miExit.Dispose();
         if (miTabMiniUnits != null) miTabMiniUnits.Dispose();
         if (miTabMiniMath != null) miTabMiniMath.Dispose();
         if (miTabMiniKeypad != null) miTabMiniKeypad.Dispose();
         if (menuItem4 != null) menuItem4.Dispose();
         if (miTabKeypad != null) miTabKeypad.Dispose();
         if (miOptionsTopMost != null) miOptionsTopMost.Dispose();
         if (miTabTape != null) miTabTape.Dispose();
         if (miTabMemory != null) miTabMemory.Dispose();
         if (menuItem3 != null) menuItem3.Dispose();
         if (miMiniKeypad != null) miMiniKeypad.Dispose();
         if (miRegister != null) miRegister.Dispose();
         if (miAbout != null) miAbout.Dispose();
         if (miHelpContents != null) miHelpContents.Dispose();
         if (dialogPanel != null) dialogPanel.Dispose();
         if (dialogKeypad != null) dialogKeypad.Dispose();
         if (panelDialogLabel != null) panelDialogLabel.Dispose();
         if (tabs != null) tabs.Dispose();
         if (miniTabs != null) miniTabs.Dispose();
         if (mainKeypad != null) mainKeypad.Dispose();
         if (tapeKeypad != null) tapeKeypad.Dispose();
         if (memoryKeypad != null) memoryKeypad.Dispose();
         if (memoryListPad != null) memoryListPad.Dispose();
         if (memoryPanel != null) memoryPanel.Dispose();
         if (qtutOutterPanel != null) qtutOutterPanel.Dispose();
         if (pickQuantitiesLabel != null) pickQuantitiesLabel.Dispose();
         if (pickUnitsLabel != null) pickUnitsLabel.Dispose();
         if (quantitiesListBox != null) quantitiesListBox.Dispose();
         if (unitsListBox != null) unitsListBox.Dispose();
      }

      /// <summary>
      /// Recall and unit conversion act on the selected tape line and do nothing without one; focus
      /// is not moved back after conversion so the conversion popup can keep it.
      /// </summary>
      private void tapeKeypad_KeypadKeyPressed(object sender, ImageKeypadEventArgs e)
      {
         switch (e.KeyCommand)
         {
            case KeyCommands.KeyRecall:
               App.KeyClick();
               if (tapeDVList.SelectedItem != null)
               {
                  App.RecallValue((DimensionalValue)tapeDVList.SelectedItem);
               }
               this.displayMain.Focus();
               break;

            case KeyCommands.KeyClear:
               App.KeyClick();
               ClearTape();
               this.displayMain.Focus();
               break;

            case KeyCommands.KeyToggleKeypad:
               App.KeyClick();
               ToggleMiniKeypad();
               this.displayMain.Focus();
               break;

            case KeyCommands.KeyConvertUnits:
               App.KeyClick(); 
               if (tapeDVList.SelectedItem != null)
               {
                  ConvertUnitsOfValue((DimensionalValue)tapeDVList.SelectedItem, UnitConvertTypes.Tape);
               }
               break;
         }
      }

      /// <summary>
      /// With ConfirmClears set the user picks: answer 1 clears all slots, answer 0 empties only
      /// the selected slot, and any other answer cancels; without it all slots are cleared.
      /// </summary>
      private void ClearMemory()
      {
         if (App.Settings.ConfirmClears)
         {
            string question = "Select clear action.";
            string title = "Confirm Memory Clear";
            int defaultButton = 0;
            int buttonCount = 2;
            string[] buttonTexts = { "Clear Selected Item", "Clear All", "Cancel" };
            int answer = App.QuestionDialog(question, title, defaultButton, buttonCount, buttonTexts);

            switch (answer)
            {
               // Clear All resets the slots to empty values; it does not reread the file because
               // the list is not empty at this point.
               case 1:
                  App.PushCursor();
                  ClearMemoryValues();
                  App.PopCursor();
                  break;

               case 0:
                  App.PushCursor();
                  int idx = memoryDVList.SelectedIndex;
                  if (idx >= 0)
                  {
                     // The emptied slot is put back at the same index so the slot count and
                     // numbering stay the same.
                     memoryDVList.Items.RemoveAt(idx);
                     DimensionalValue dv = new DimensionalValue(0, null, false);
                     memoryDVList.Items.Insert(idx, dv);
                  }
                  App.PopCursor();
                  break;
            }
         }
         else
         {
            App.PushCursor();
            ClearMemoryValues();
            App.PopCursor();
         }
         memoryDVList.Refresh();
         this.displayMain.Focus();
      }

      /// <summary>
      /// Same choices as ClearMemory, but the tape has no fixed size, so a selected line is removed
      /// outright.
      /// </summary>
      private void ClearTape()
      {
         if (App.Settings.ConfirmClears)
         {
            string question = "Select clear action.";
            string title = "Confirm Tape Clear";
            int defaultButton = 0;
            int buttonCount = 2;
            string[] buttonTexts = { "Clear Selected Item", "Clear All", "Cancel" };
            int answer = App.QuestionDialog(question, title, defaultButton, buttonCount, buttonTexts);

            switch (answer)
            {
               case 1:
                  App.PushCursor();
                  tapeDVList.Items.Clear();
                  App.PopCursor();
                  break;

               case 0:
                  App.PushCursor();
                  int idx = tapeDVList.SelectedIndex;
                  if (idx >= 0) tapeDVList.Items.RemoveAt(idx);
                  App.PopCursor();
                  break;
            }
         }
         else
         {
            App.PushCursor();
            tapeDVList.Items.Clear();
            App.PopCursor();
         }
         tapeDVList.Refresh();
         this.displayMain.Focus();
      }

      /// <summary>
      /// Recall and conversion need a selected slot that holds a value (a non-null unit); an empty
      /// or unselected slot only allows clear and toggle keypad.
      /// </summary>
      private void memoryKeypad_KeypadKeyPressed(object sender, ImageKeypadEventArgs e)
      {
         App.KeyClick();

         if (memoryDVList.SelectedItem != null)
         {
            DimensionalValue dv = (DimensionalValue)memoryDVList.SelectedItem;
            if (dv.UnitDefinition != null)
            {
               switch (e.KeyCommand)
               {
                  case KeyCommands.KeyRecall:
                     App.RecallValue(dv);
                     break;

                  case KeyCommands.KeyConvertUnits:
                     ConvertUnitsOfValue(dv, UnitConvertTypes.Memory);
                     break;

                  case KeyCommands.KeyClear:
                     ClearMemory();
                     break;

                  case KeyCommands.KeyToggleKeypad:
                     ToggleMiniKeypad();
                     break;
               }
               if (e.KeyCommand != KeyCommands.KeyConvertUnits) displayMain.Focus();
            }
            else
            {
               switch (e.KeyCommand)
               {
                  case KeyCommands.KeyClear:
                     App.KeyClick();
                     ClearMemory();
                     break;

                  case KeyCommands.KeyToggleKeypad:
                     App.KeyClick();
                     ToggleMiniKeypad();
                     break;
               }
            }
         }
         else
         {
            switch (e.KeyCommand)
            {
               case KeyCommands.KeyClear:
                  ClearMemory();
                  break;

               case KeyCommands.KeyToggleKeypad:
                  ToggleMiniKeypad();
                  break;
            }
         }
         if (e.KeyCommand != KeyCommands.KeyConvertUnits) displayMain.Focus();
      }

      /// <summary>
      /// Runs the unit conversion popup for a value and refreshes whichever list or display holds
      /// it; nothing happens for a null value, a value without a unit, or a quantity type with only
      /// one unit, or when the popup returns false.
      /// </summary>
      public void ConvertUnitsOfValue(DimensionalValue dvX, UnitConvertTypes uct)
      {
         if (dvX == null) return;
         if (dvX.UnitDefinition == null) return;

         if ((dvX.UnitDefinition.QuantityType.UnitDefinitions.Count > 1) && (App.ConvertUnitsUsingPopup(dvX)))
         {
            switch (uct)
            {
               // A label conversion returns without a refresh here.
               case UnitConvertTypes.Label:
                  return;

               case UnitConvertTypes.MainDisplayPopup:
                  displayMain.UpdateCheckboxPartOfImage();
                  displayMain.Invalidate();
                  UpdateKeypad(displayMain.XValue.UnitDefinition.Symbol);
                  break;

               case UnitConvertTypes.Tape:
                  tapeDVList.Refresh();
                  break;

               case UnitConvertTypes.Memory:
                  memoryDVList.Refresh();
                  break;
            }
         }
      }

      /// <summary>
      /// Opens the in-form units popup in conversion mode for a label's value; ProcessUnitSelection
      /// later updates the value and the label's text.
      /// </summary>
      private void ConvertUnitsOfValue(CalcLabel cl, DimensionalValue dvX)
      {
         if (dvX.UnitDefinition.QuantityType.UnitDefinitions.Count > 1)
         {
            this.convertType = UnitConvertTypes.Label;
            panelDialogLabel = cl;
            ShowUnitsPanelDialog(dvX, PanelDialogType.ConvertUnits);
         }
      }

      /// <summary>
      /// Redraws the pressed region of the display so it can show the press.
      /// </summary>
      private void displayMain_CalcDisplayPressed(object sender, CalcImageDisplayEventArgs e)
      {
         switch (e.Region)
         {
            case CalcImageDisplayRegions.DEC:
            case CalcImageDisplayRegions.FIS:
            case CalcImageDisplayRegions.Stack:
            case CalcImageDisplayRegions.UnitType:
            case CalcImageDisplayRegions.ConvertUnits:
               displayMain.Invalidate(e.RegionRectangle);
               break;
         }
      }

      /// <summary>
      /// Starts a new entry before units are chosen for a frozen X: in algebraic mode a finished
      /// result is cleared away, in RPN mode the Enter duplicate is removed, and otherwise the old
      /// X moves up to Y; a new value is then pushed as X.
      /// </summary>
      private void CheckModeAndMoveXToY()
      {
         if (!displayMain.XValue.Editable)
         {
            bool moveToY = true;

            if (!App.Settings.RPNMode)
            {
               if ((!displayMain.XValue.Editable) && ((App.lastActionKeyPressed == KeyCommands.KeyEqual) || (App.lastActionKeyPressed == KeyCommands.KeyNone)))
               {
                  App.ClearValues();
                  moveToY = false;
               }
            }
            else
            {
               if (App.doubleXOnStack)
               {
                  App.doubleXOnStack = false;
                  App.RemoveValue(displayMain.XValue);
                  moveToY = false;
               }
            }

            if (moveToY) displayMain.YValue = displayMain.XValue;
            displayMain.XValue = new DimensionalValue();
            UpdateKeypad(displayMain.XValue.UnitDefinition.Symbol);
            App.AddValue(displayMain.XValue);
         }
      }

      /// <summary>
      /// Switches X between decimal and fraction display; X is frozen while the flag flips, then
      /// made editable again if it was being typed, and a frozen value is passed to AddValueToTape.
      /// </summary>
      private void ToggleFIS()
      {
         App.KeyClick();

         bool wasEditable = displayMain.XValue.Editable;
         displayMain.XValue.Editable = false;
         displayMain.XValue.DisplayAsDecimal = !displayMain.XValue.DisplayAsDecimal;
         if (wasEditable)
         {
            displayMain.XValue.Editable = true;
         }
         else
         {
            AddValueToTape(displayMain.XValue);
         }
         this.displayMain.Invalidate();
      }

      private void displayMain_CalcDisplayClicked(object sender, CalcImageDisplayEventArgs e)
      {
         switch (e.Region)
         {
            case CalcImageDisplayRegions.FIS:
               // The FIS region only acts when X shows as decimal and the DEC region only when it
               // shows as a fraction, so clicking the mode already in use does nothing.
               if (displayMain.XValue.DisplayAsDecimal) ToggleFIS();
               break;

            case CalcImageDisplayRegions.DEC:
               if (!displayMain.XValue.DisplayAsDecimal) ToggleFIS();
               break;

            case CalcImageDisplayRegions.XValue:
               App.KeyClick();
               // Clicking a value being typed commits it and records it on the tape; clicking a
               // frozen value replaces it on the stack with a Copy of itself.
               if (displayMain.XValue.Editable)
               {
                  displayMain.XValue.Editable = false;
                  AddValueToTape(displayMain.XValue);
               }
               else
               {
                  App.RemoveValue(displayMain.XValue);
                  displayMain.XValue = displayMain.XValue.Copy();
                  App.AddValue(displayMain.XValue);
               }
               this.displayMain.Invalidate();
               break;

            case  CalcImageDisplayRegions.Stack:
               ShowStackMenu(e.RegionRectangle);
               break;

            case CalcImageDisplayRegions.UnitType:
               SelectUnitsForDisplayMain();
               break;

            case CalcImageDisplayRegions.ConvertUnits:
               ConvertUnitsForDisplayMain();
               break;
            
            case CalcImageDisplayRegions.None:
               break;
         }

         // After the action the clicked region is redrawn.
         switch (e.Region)
         {
            case CalcImageDisplayRegions.DEC:
            case CalcImageDisplayRegions.FIS:
            case CalcImageDisplayRegions.Stack:
            case CalcImageDisplayRegions.UnitType:
            case CalcImageDisplayRegions.ConvertUnits:
               displayMain.Invalidate(e.RegionRectangle);
               break;
         }
      }

      /// <summary>
      /// Opens the units popup in selection mode for X; CheckModeAndMoveXToY runs first so a frozen
      /// X is kept and the new units go to a new entry.
      /// </summary>
      private void SelectUnitsForDisplayMain()
      {
         App.KeyClick();
         CheckModeAndMoveXToY();
         panelDialogLabel = null;
         this.convertType = UnitConvertTypes.MainDisplay;
         ShowUnitsPanelDialog(displayMain.XValue, PanelDialogType.SelectUnits);
      }

      /// <summary>
      /// Converts X through the conversion popup, then freezes X and redraws its value and unit
      /// regions.
      /// </summary>
      private void ConvertUnitsForDisplayMain()
      {
         App.KeyClick();
         App.ConvertUnitsUsingPopup(displayMain.XValue);
         displayMain.XValue.Editable = false;
         displayMain.InvalidateRegion(CalcImageDisplayRegions.XValue);
         displayMain.InvalidateRegion(CalcImageDisplayRegions.UnitType);
      }

      private void tabs_SelectedIndexChanged(object sender, EventArgs e)
      {
         selectedTab = tabs.SelectedTab;
         UpdateTabs();
      }

      /// <summary>
      /// The options and help menus are built on first use and reused; the options entries call the
      /// same handlers as the File menu.
      /// </summary>
      private void tabsKeypad_KeypadKeyPressed(object sender, ImageKeypadEventArgs e)
      {
         switch (e.KeyCommand)
         {
            case KeyCommands.KeySettings:
               App.KeyClick();
               if (optionsMenu == null)
               {
                  optionsMenu = new ContextMenu();
                  MenuItem mi = new MenuItem();
                  mi.Text = "Entry Options...";
                  mi.Click += new EventHandler(handleEntryOptionsClick);
                  optionsMenu.MenuItems.Add(mi);

                  mi = new MenuItem();
                  mi.Text = "Unit Buttons...";
                  mi.Click += new EventHandler(handleUnitButtonOptionsClick);
                  optionsMenu.MenuItems.Add(mi);

                  mi = new MenuItem();
                  mi.Text = "Preferences...";
                  mi.Click += new EventHandler(handlePreferencesClick);
                  optionsMenu.MenuItems.Add(mi);

                  mi = new MenuItem();
                  mi.Text = "Default Decimal Display...";
                  mi.Click += new EventHandler(handleDefaultDecimalDisplayClick);
                  optionsMenu.MenuItems.Add(mi);

                  mi = new MenuItem();
                  mi.Text = "Main Tab Order...";
                  mi.Click += new EventHandler(handleSetTabOrderClick);
                  optionsMenu.MenuItems.Add(mi);

                  mi = new MenuItem();
                  mi.Text = "Currency Exchange Rates...";
                  mi.Click += new EventHandler(handleExchangeRateClick);
                  optionsMenu.MenuItems.Add(mi);

                  mi = new MenuItem();
                  mi.Text = "-";
                  optionsMenu.MenuItems.Add(mi);

                  // Kept in a field so handleTopMostClick can update this check mark along with
                  // the File menu one.
                  miOptionsTopMost = new MenuItem();
                  miOptionsTopMost.Text = "Always on Top...";
                  miOptionsTopMost.Click += new EventHandler(handleTopMostClick);
                  miOptionsTopMost.Checked = App.WinSettings.TopMost;
                  optionsMenu.MenuItems.Add(miOptionsTopMost);
               }

               // The menu opens above the tab strip, 18 pixels per item plus 10; for example eight
               // items put it at tabs.Top minus 134, 46 pixels from the right edge.
               optionsMenu.Show(this, new System.Drawing.Point(this.ClientSize.Width - 46, (this.tabs.Top - (optionsMenu.MenuItems.Count * 18) + 10)));

               break;

            case KeyCommands.KeyHelp:
               App.KeyClick();
               if (helpMenu == null)
               {
                  helpMenu = new ContextMenu();
                  // The Register entry and its separator are only added when the help menu is
                  // first built in an unregistered state.
                  if (App.RegistrationType != RegistrationType.Registered)
                  {
                     MenuItem mi0 = new MenuItem();
                     mi0.Text = "Register...";
                     mi0.Click += new EventHandler(this.registerItem_Click);

                     helpMenu.MenuItems.Add(mi0);

                     MenuItem mi1 = new MenuItem();
                     mi1.Text = "-";

                     helpMenu.MenuItems.Add(mi1);
                  }

                  MenuItem helpContents = new MenuItem();
                  helpContents.Text = "Help Contents...";
                  helpContents.Click += new EventHandler(this.contentsItem_Click);

                  helpMenu.MenuItems.Add(helpContents);

                  MenuItem about = new MenuItem();
                  about.Text = "About " + App.Title + "...";
                  about.Click += new EventHandler(this.aboutItem_Click);

                  helpMenu.MenuItems.Add(about);

               }

               // After registration the Register entry and separator are removed from the top of
               // the menu if present; the empty catch ignores an index error on a shorter menu.
               if (App.RegistrationType == RegistrationType.Registered)
               {
                  try
                  {
                     if (helpMenu.MenuItems[0].Text == "Register...")
                     {
                        helpMenu.MenuItems.RemoveAt(0);
                     }
                     if (helpMenu.MenuItems[0].Text == "-")
                     {
                        helpMenu.MenuItems.RemoveAt(0);
                     }
                  }
                  catch
                  {
                  }
                  // The menu is placed 40 pixels above the tabs when registered and 67 when the
                  // extra Register entry and separator are present.
                  helpMenu.Show(this, new System.Drawing.Point(this.ClientSize.Width - 2, this.tabs.Top - 40));
               }
               else
               {
                  helpMenu.Show(this, new System.Drawing.Point(this.ClientSize.Width - 2, this.tabs.Top - 67));
               }
               break;
         }
         displayMain.Focus();
      }

      /// <summary>
      /// Shows the About dialog modally and disposes it when closed.
      /// </summary>
      private void aboutItem_Click(object sender, System.EventArgs e)
      {
         frmAbout aboutDialog = new frmAbout();
         aboutDialog.ShowDialog();
         aboutDialog.Dispose();
      }

      /// <summary>
      /// Shows the registration panel again with no code filled in.
      /// </summary>
      private void registerItem_Click(object sender, EventArgs e)
      {
         CheckRegistration(string.Empty);
      }

      /// <summary>
      /// Opens the help index page under the program folder with the shell; any failure to start it
      /// is ignored.
      /// </summary>
      private void contentsItem_Click(object sender, System.EventArgs e)
      {
         try
         {
            System.Diagnostics.Process.Start(Application.StartupPath + @"\Help\index.htm");

         }
         catch
         {
         };
      }

      /// <summary>
      /// Only when RPNMode changed is the main keypad disposed and rebuilt, the mini tab units
      /// refreshed and the tabs relaid out.
      /// </summary>
      private void ShowEntryOptionsDialog()
      {
         bool oldValue = App.Settings.RPNMode;
         frmOptionsEntry dlg = new frmOptionsEntry();
         dlg.ShowDialog();

         bool needsChange = false;
         if (oldValue != App.Settings.RPNMode) needsChange = true;

         if (needsChange)
         {
            mainKeypad.Dispose();
            mainKeypad = null;
            LoadMainKeypad();
            miniTabs.RefreshUnits();
            UpdateTabs();
         }
         displayMain.Focus();
      }

      private void ShowExchangeRateDialog()
      {
         frmExchangeRates dlg = new frmExchangeRates();
         dlg.ShowDialog();
         displayMain.Focus();
      }

      /// <summary>
      /// The tabs are relaid out after the dialog closes.
      /// </summary>
      private void ShowDefaultDecimalDisplayDialog()
      {
         frmDefaultDecimalDisplay dlg = new frmDefaultDecimalDisplay();
         dlg.ShowDialog();
         UpdateTabs();
         displayMain.Focus();
      }

      /// <summary>
      /// After the dialog the tabs are relaid out and every shown value is reformatted by
      /// UpdateDVFormats.
      /// </summary>
      private void ShowPreferencesDialog()
      {
         frmOptionsPreferences dlg = new frmOptionsPreferences();
         dlg.ShowDialog();
         UpdateTabs();
         UpdateDVFormats();
         displayMain.Focus();
      }

      /// <summary>
      /// Rebuilds the formatted text of the display, tape and memory values; a value still being
      /// typed keeps its text so the user's entry is not overwritten.
      /// </summary>
      private void UpdateDVFormats()
      {
         App.PushCursor();
         if (!displayMain.XValue.Editable) displayMain.XValue.UpdateCurrentValueFormattedString();
         if (displayMain.YValue != null) displayMain.YValue.UpdateCurrentValueFormattedString();
         displayMain.Refresh();

         tapeDVList.UpdateFormats();
         tapeDVList.Refresh();

         if (memoryDVList != null)
         {
            memoryDVList.UpdateFormats();
            memoryDVList.Refresh();
         }

         App.PopCursor();
      }

      /// <summary>
      /// After the unit button dialog the mini tabs reload their unit buttons.
      /// </summary>
      private void DisplayUnitsSettings()
      {
         frmQuickPickUnits frm = new frmQuickPickUnits(App.Settings);
         frm.ShowDialog();
         miniTabs.RefreshUnits();
      }

      /// <summary>
      /// Builds a context menu of quantity types that have units, keeping the "Other" entry in step
      /// with whether that type has units, shows it under the display when there is more than one
      /// entry, and returns selectedQuantityType.
      /// </summary>
      private QuantityType SelectQuantityType()
      {
         App.PushCursor();

         if (cmnuQTs == null)
         {
            cmnuQTs = new ContextMenu();
            int i = 0;
            foreach (QuantityType qt in App.QuantityTypes)
            {
               if (qt.UnitDefinitions.Count > 0)
               {
                  // The menu item index counts only the types that were added.
                  CalcMenuItem mi = new CalcMenuItem(qt.Name, i);
                  mi.Click += new EventHandler(this.quantityTypeMenuItem_Click);
                  cmnuQTs.MenuItems.Add(mi);
                  i++;
               }
            }
         }

         // An "Other" entry at the end is removed once that type has no units, and one is appended
         // when it gains some.
         if (cmnuQTs.MenuItems[cmnuQTs.MenuItems.Count - 1].Text == "Other")
         {
            if (App.QuantityTypes["Other"].UnitDefinitions.Count == 0)
            {
               cmnuQTs.MenuItems.RemoveAt(cmnuQTs.MenuItems.Count - 1);
            }
         }
         else
         {
            if (App.QuantityTypes["Other"].UnitDefinitions.Count > 0)
            {
               QuantityType qt = App.QuantityTypes["Other"];
               CalcMenuItem mi = new CalcMenuItem(qt.Name, cmnuQTs.MenuItems.Count);
               mi.Click += new EventHandler(this.quantityTypeMenuItem_Click);
               cmnuQTs.MenuItems.Add(mi);
            }
         }

         App.PopCursor();

         if (cmnuQTs.MenuItems.Count > 1)
         {
            // Number is the default when no quantity type has been picked yet.
            if (selectedQuantityType == null) selectedQuantityType = App.QuantityTypes["Number"];
            cmnuQTs.Show(this, new System.Drawing.Point(1, displayMain.Bottom - 1));
         }
         return selectedQuantityType;
      }

      /// <summary>
      /// The clicked item's index is used to look up the quantity type.
      /// </summary>
      private void quantityTypeMenuItem_Click(object sender, System.EventArgs e)
      {
         CalcMenuItem b = (CalcMenuItem)sender;
         selectedQuantityType = App.QuantityTypes[b.index];
      }

      /// <summary>
      /// Refills the units list for the picked quantity type and selects its first unit; "Other"
      /// stands for X's own quantity type, which is not built in, and loadingUnitsLists stops this
      /// from running while the lists are filled by code.
      /// </summary>
      private void quantitiesListBox_SelectedIndexChanged(object sender, System.EventArgs e)
      {
         App.KeyClick();
         if (!this.loadingUnitsLists)
         {
            this.loadingUnitsLists = true;
            if (this.quantitiesListBox.SelectedItem.ToString() == "Other")
            {
               this.quantityTypeForUnitMenu = displayMain.XValue.UnitDefinition.QuantityType;
            }
            else
            {
               this.quantityTypeForUnitMenu = App.QuantityTypes[this.quantitiesListBox.SelectedItem.ToString()];
            }

            this.unitsListBox.Items.Clear();
            foreach (UnitDefinition ud in quantityTypeForUnitMenu.UnitDefinitions)
            {
               unitsListBox.Items.Add(ud.Symbol);
            }

            this.unitsListBox.SelectedIndex = 0;
            selectedUnitDefinition = this.quantityTypeForUnitMenu.UnitDefinitions[this.unitsListBox.SelectedItem.ToString()];
            this.unitsListBox.Refresh();

            this.loadingUnitsLists = false;
         }
      }

      /// <summary>
      /// Fills the units popup for a starting unit: the quantities list is shown for SelectUnits
      /// and hidden for ConvertUnits, the units list is refilled only when the quantity type
      /// changed or is empty, and the starting unit is selected.
      /// </summary>
      private void UpdateDisplayForUnitsDialog(UnitDefinition oldUnitDefinition, PanelDialogType actionType)
      {
         bool loadUnits;
         int selIndex;
         int loopCnt;
         bool hideQTs;

         // Held true for the whole method so the list selection changes made here do not apply a
         // unit.
         this.loadingUnitsLists = true;

         loadUnits = false;
         selectedUnitDefinition = oldUnitDefinition;
         if (selectedUnitDefinition.QuantityType != quantityTypeForUnitMenu)
         {
            quantityTypeForUnitMenu = selectedUnitDefinition.QuantityType;
            loadUnits = true;
         }
         if (unitsListBox.Items.Count == 0)
         {
            loadUnits = true;
         }

         selIndex = 0;
         loopCnt = 0;

         hideQTs = true;

         quantitiesListBox.Items.Clear();
         // When X's quantity type is not built in, an "Other" entry is listed first and selected
         // by default.
         if (!displayMain.XValue.UnitDefinition.QuantityType.IsBuiltIn)
         {
            quantitiesListBox.Items.Add("Other");
            selIndex = loopCnt;
            loopCnt++;
         }

         switch (actionType)
         {
            case PanelDialogType.SelectUnits:
               foreach (QuantityType qt in App.QuantityTypes)
               {
                  // Only built-in quantity types are listed, and the one matching the current
                  // unit's type is selected.
                  if (qt.IsBuiltIn)
                  {
                     quantitiesListBox.Items.Add(qt.Name);
                     if (this.quantityTypeForUnitMenu.Name == qt.Name)
                     {
                        selIndex = loopCnt;
                     }
                     loopCnt++;
                  }
               }
               break;

            case PanelDialogType.ConvertUnits:
               hideQTs = false;
               break;
         }

         // With hideQTs true the quantities list is shown, 124 pixels wide at the left, and the
         // units list starts at 130; otherwise the units list starts at 3 and takes the full
         // width.
         if (hideQTs)
         {
            this.quantitiesListBox.Left = 3;
            this.quantitiesListBox.Size = new System.Drawing.Size(124, this.qtutOutterPanel.Height - 16);
            this.quantitiesListBox.Visible = true;
            try
            {
               quantitiesListBox.SelectedIndex = selIndex;
            }
            catch
            {
            }
            this.pickQuantitiesLabel.Left = this.quantitiesListBox.Left;
            this.pickQuantitiesLabel.Visible = true;

            this.unitsListBox.Left = 130;
         }
         else
         {
            this.pickQuantitiesLabel.Visible = false;
            this.quantitiesListBox.Visible = false;

            this.unitsListBox.Left = 3;
         }

         // The units list runs to 3 pixels from the panel's right edge; for example a 228 pixel
         // panel with the list at 130 gives a width of 95.
         this.unitsListBox.Width = this.qtutOutterPanel.ClientSize.Width - (this.unitsListBox.Left + 3);
         this.unitsListBox.Height = this.qtutOutterPanel.ClientSize.Height - this.unitsListBox.Top; ;
         this.unitsListBox.Visible = true;
         this.unitsListBox.Refresh();
         this.pickUnitsLabel.Left = this.unitsListBox.Left;
         this.pickUnitsLabel.Visible = true;

         // When refilled, the matching symbol's index is found while adding; otherwise the
         // existing entries are searched; index 0 is used when the symbol is not found.
         if (loadUnits)
         {
            selIndex = 0;
            loopCnt = 0;
            unitsListBox.Items.Clear();
            foreach (UnitDefinition ud in quantityTypeForUnitMenu.UnitDefinitions)
            {
               unitsListBox.Items.Add(ud.Symbol);
               if (selectedUnitDefinition.Symbol == ud.Symbol)
               {
                  selIndex = loopCnt;
               }
               loopCnt++;
            }
         }
         else
         {
            selIndex = 0;
            loopCnt = 0;
            foreach (string str in unitsListBox.Items)
            {
               if (selectedUnitDefinition.Symbol == str)
               {
                  selIndex = loopCnt;
                  break;
               }
               loopCnt++;
            }
         }

         // The empty catch ignores a failure to set SelectedIndex, such as on an empty list.
         try
         {
            unitsListBox.SelectedIndex = selIndex;
         }
         catch
         {
         }
         this.unitsListBox.Refresh();
         this.loadingUnitsLists = false;
      }

      /// <summary>
      /// The clicked item's index selects the unit within quantityTypeForUnitMenu.
      /// </summary>
      private void unitDefinitionMenuItem_Click(object sender, System.EventArgs e)
      {
         CalcMenuItem b = (CalcMenuItem)sender;
         selectedUnitDefinition = this.quantityTypeForUnitMenu.UnitDefinitions[b.index];
      }

      private void UnderConstruction()
      {
         MessageBox.Show("Under Construction");
         this.displayMain.Focus();
      }

      /// <summary>
      /// Shows the whole stack in a bordered list box 20 pixels per value, numbered as a stack with
      /// the top value (X) selected; clicking or pressing Enter recalls the selected value, and
      /// losing focus removes the list.
      /// </summary>
      private void ShowStackMenu(System.Drawing.Rectangle rec)
      {
         DimensionalValue dv;

         App.PushCursor();
         App.KeyClick();

         stackListBox = new DimensionalValueListBox();
         stackListBox.Bounds = new System.Drawing.Rectangle(40, 45, 200, App.stackValues.Count * 20);
         stackListBox.BackColor = Color.White;

         for (int i = 0; i < App.stackValues.Count; i++)
         {
            dv = App.stackValues[i];
            stackListBox.Items.Add(dv);
         }
         stackListBox.NumberAsStack = true;

         if (stackListBox.Items.Count > 0) stackListBox.SelectedIndex = stackListBox.Items.Count - 1;

         Controls.Add(stackListBox);
         stackListBox.BorderStyle = BorderStyle.FixedSingle;
         stackListBox.BringToFront();
         stackListBox.Click += new EventHandler(this.stackListBox_Click);
         stackListBox.LostFocus += new EventHandler(this.stackListBox_LostFocus);
         stackListBox.KeyDown += new KeyEventHandler(this.stackListBox_KeyDown);
         stackListBox.Focus();

         App.PopCursor();
      }

      /// <summary>
      /// Recalls the selected stack value; moving focus to the display fires LostFocus, which takes
      /// the list off the form.
      /// </summary>
      private void stackListBox_Click(object sender, System.EventArgs e)
      {
         if (stackListBox.SelectedItem != null)
         {
            App.RecallValue((DimensionalValue)stackListBox.SelectedItem);
         }

         this.displayMain.Focus();

         if (stackListBox != null) stackListBox.Visible = false;
      }

      private void stackListBox_LostFocus(object sender, System.EventArgs e)
      {
         stackListBox.Visible = false;
         Controls.Remove(stackListBox);
      }

      /// <summary>
      /// Escape hides the list without recalling; Enter behaves like a click.
      /// </summary>
      private void stackListBox_KeyDown(object sender, KeyEventArgs e)
      {
         switch (e.KeyCode)
         {
            case Keys.Escape:
               this.stackListBox.Visible = false;
               break;

            case Keys.Enter:
               stackListBox_Click(this, System.EventArgs.Empty);
               break;
         }
      }

      /// <summary>
      /// Shared focus handler: while the registration panel is up, focus from any other control is
      /// sent back to it, and for the panel or its child controls the KeyUp handler is removed and
      /// added again so it is attached exactly once; in every case an open popup is closed.
      /// </summary>
      public void GeneralGotFocus(object sender, System.EventArgs e)
      {
         Control c = (Control)sender;
         if (calcRegister != null)
         {
            if (!c.Equals(calcRegister) && !c.Parent.Equals(calcRegister))
            {
               if (calcRegister.Visible) calcRegister.Focus();
            }
            else
            {
               c.KeyUp -= new KeyEventHandler(this.ProcessKeyUp);
               c.KeyUp += new KeyEventHandler(this.ProcessKeyUp);
            }
         }

         if (popupVisible) HidePanelDialog();
      }

      public void GeneralLostFocus(object sender, System.EventArgs e)
      {
      }

      /// <summary>
      /// Records X on the tape and closes the popup.
      /// </summary>
      public void SolverListItemPressed(object sender, System.EventArgs e)
      {
         AddValueToTape(displayMain.XValue);
         HidePanelDialog();
      }

      /// <summary>
      /// Records X and Y on the tape, replaces both on the stack with the frozen result of Y to the
      /// power X, and records the result.
      /// </summary>
      private void ProcessYPowX(DimensionalValue dvY, DimensionalValue dvX)
      {
         AddValueToTape(dvX);
         AddValueToTape(dvY);

         DimensionalValue dvR = DimensionalMath.POW(dvY, dvX);
         dvR.Editable = false;
         AddValueToTape(dvR);

         App.RemoveValue(dvX);
         App.RemoveValue(dvY);
         App.AddValue(dvR);
      }

      /// <summary>
      /// Computes a function of X's number in its current units and replaces X with a frozen plain
      /// Number, keeping X's decimal or fraction display setting.
      /// </summary>
      private void ProcessNumberUnitsCommand(DimensionalValue dvX, KeyCommands kc)
      {
         AddValueToTape(dvX);

         DimensionalValue result = new DimensionalValue();
         result.UnitDefinition = App.Settings.GetDefaultUnit("Number");
         result.DisplayAsDecimal = dvX.DisplayAsDecimal;
         result.fractionDenominator = dvX.fractionDenominator;

         switch (kc)
         {
            case KeyCommands.KeyFactorial:

               // The factorial uses the whole part of X; for example 5.7 gives 5! = 120, values
               // below 2 give 1, and the loop stops once the product reaches infinity.
               double Num = Math.Floor(dvX.CurrentValue);
               double Factorial = 1;

               for (int i = 2; i <= Num; i++)
               {
                  Factorial = Factorial * i;
                  if (Factorial >= Double.PositiveInfinity) break;
               }

               result.SetValueForCurrentUnits(Factorial, false);
               break;

            case KeyCommands.KeyPercent:
               // For example 50 becomes 0.5.
               result.SetValueForCurrentUnits(dvX.CurrentValue / 100, false);
               break;

            case KeyCommands.KeyLn:
               result.SetValueForCurrentUnits(Math.Log(dvX.CurrentValue), false);
               break;

            case KeyCommands.KeyLog:
               result.SetValueForCurrentUnits(Math.Log10(dvX.CurrentValue), false);
               break;

            case KeyCommands.Key10ToTheXPower:
               result.SetValueForCurrentUnits(Math.Pow(10, dvX.CurrentValue), false);
               break;

            case KeyCommands.KeyEToTheXPower:
               result.SetValueForCurrentUnits(Math.Pow(Math.E, dvX.CurrentValue), false);
               break;

            case KeyCommands.KeyInverse:
               break;
         }

         result.Editable = false;

         AddValueToTape(result);

         App.RemoveValue(dvX);
         App.AddValue(result);
      }

      /// <summary>
      /// Replaces X with the frozen result of squaring, square root or inverse, computed through
      /// DimensionalMath so units carry through.
      /// </summary>
      private void ProcessMathCommand(DimensionalValue dvX, KeyCommands kc)
      {
         AddValueToTape(dvX);

         DimensionalValue result = dvX.Copy();

         switch (kc)
         {
            case KeyCommands.KeySquare:
               result = DimensionalMath.Multiply(dvX, dvX);
               break;

            case KeyCommands.KeySquareRoot:
               result = DimensionalMath.SquareRoot(dvX);
               break;

            case KeyCommands.KeyInverse:
               result = DimensionalMath.Inverse(dvX);
               break;
         }

         result.Editable = false;
         AddValueToTape(result);

         App.RemoveValue(dvX);
         App.AddValue(result);
      }

      /// <summary>
      /// Pushes pi as a frozen decimal Number above X, keeping X's fraction denominator; X stays on
      /// the stack.
      /// </summary>
      private void ProcessPI(DimensionalValue dvX)
      {
         AddValueToTape(dvX);
         DimensionalValue dvResult = new DimensionalValue();
         dvResult.UnitDefinition = App.Settings.GetDefaultUnit("Number");
         dvResult.fractionDenominator = dvX.fractionDenominator;
         dvResult.DisplayAsDecimal = true;
         dvResult.SIValue = Math.PI;
         dvResult.Editable = false;
         App.AddValue(dvResult);
      }

      /// <summary>
      /// Appends the character for a digit key to X; a frozen X is left alone and a new value is
      /// pushed to receive the digit.
      /// </summary>
      private void ProcessDigit(DimensionalValue dvX, KeyCommands kc)
      {
         if (!dvX.Editable)
         {
            dvX = new DimensionalValue();
            App.AddValue(dvX);
         }

         switch (kc)
         {
            case KeyCommands.Key0:
               dvX.AppendDigit("0");
               break;
            case KeyCommands.Key1:
               dvX.AppendDigit("1");
               break;
            case KeyCommands.Key2:
               dvX.AppendDigit("2");
               break;
            case KeyCommands.Key3:
               dvX.AppendDigit("3");
               break;
            case KeyCommands.Key4:
               dvX.AppendDigit("4");
               break;
            case KeyCommands.Key5:
               dvX.AppendDigit("5");
               break;
            case KeyCommands.Key6:
               dvX.AppendDigit("6");
               break;
            case KeyCommands.Key7:
               dvX.AppendDigit("7");
               break;
            case KeyCommands.Key8:
               dvX.AppendDigit("8");
               break;
            case KeyCommands.Key9:
               dvX.AppendDigit("9");
               break;
            // Key10 to Key15 come from the shifted number keys and give the same hex digits A to F
            // as their letter keys.
            case KeyCommands.Key10:
            case KeyCommands.KeyA:
               dvX.AppendDigit("A");
               break;
            case KeyCommands.Key11:
            case KeyCommands.KeyB:
               dvX.AppendDigit("B");
               break;
            case KeyCommands.Key12:
            case KeyCommands.KeyC:
               dvX.AppendDigit("C");
               break;
            case KeyCommands.Key13:
            case KeyCommands.KeyD:
               dvX.AppendDigit("D");
               break;
            case KeyCommands.Key14:
            case KeyCommands.KeyE:
               dvX.AppendDigit("E");
               break;
            case KeyCommands.Key15:
            case KeyCommands.KeyF:
               dvX.AppendDigit("F");
               break;
            case KeyCommands.KeyDecimal:
               // The decimal key uses App.NumberDecimalSeparator rather than a fixed point
               // character.
               dvX.AppendDigit(App.NumberDecimalSeparator);
               break;
            case KeyCommands.KeyEEX:
               dvX.AppendDigit("X");
               break;
         }
      }

      /// <summary>
      /// Records X on the tape, sets the memory flags for the key and opens the memory popup;
      /// Recall passes true so ShowPanelDialog sets App.recallPressed.
      /// </summary>
      private void ProcessMemoryCommand(DimensionalValue dvX, int x, int y, KeyCommands kc)
      {
         AddValueToTape(dvX);
         switch (kc)
         {
            case KeyCommands.KeyMemory:
               this.memoryPlusPressed = false;
               this.memorySubtractPressed = false;
               ShowPanelDialog(PanelDialogType.Memory, false);
               break;

            case KeyCommands.KeyRecall:
               this.memoryPlusPressed = false;
               this.memorySubtractPressed = false;
               ShowPanelDialog(PanelDialogType.Memory, true);
               break;

            case KeyCommands.KeyMemoryPlus:
               this.memoryPlusPressed = true;
               this.memorySubtractPressed = false;
               ShowPanelDialog(PanelDialogType.Memory, false);
               break;

            case KeyCommands.KeyMemorySubtract:
               this.memoryPlusPressed = false;
               this.memorySubtractPressed = true;
               ShowPanelDialog(PanelDialogType.Memory, false);
               break;
         }
      }

      /// <summary>
      /// Replaces X with the sine, cosine or tangent of its SI value as a frozen Number; a frozen X
      /// is first swapped for a copy so a value stored elsewhere is not changed, and a non-angle X
      /// must be converted to degrees or radians first.
      /// </summary>
      private void ProcessSCT(DimensionalValue dvX, KeyCommands kc)
      {
         AddValueToTape(dvX);
         if (!dvX.Editable)
         {
            App.RemoveValue(dvX);
            dvX = dvX.Copy();
            App.AddValue(dvX);
         }
         if (ChangeToAngleQT(dvX))
         {
            double result = 0;

            switch (kc)
            {
               case KeyCommands.KeySIN:
                  // The SI value of an angle is in radians, which is what Math.Sin, Math.Cos and
                  // Math.Tan expect.
                  result = Math.Sin(dvX.SIValue);
                  break;

               case KeyCommands.KeyCOS:
                  result = Math.Cos(dvX.SIValue);
                  break;

               case KeyCommands.KeyTAN:
                  result = Math.Tan(dvX.SIValue);
                  break;
            }

            dvX.UnitDefinition = App.Settings.GetDefaultUnit("Number");
            dvX.SIValue = result;
            dvX.Editable = false;

            AddValueToTape(dvX);
         }
      }

      /// <summary>
      /// Replaces X with the arcsine, arccosine or arctangent of its SI value, given a degree unit
      /// and the radian result as its SI value; X must be a Number or the user must give it one.
      /// </summary>
      private void ProcessInverseSCT(DimensionalValue dvX, KeyCommands kc)
      {
         AddValueToTape(dvX);
         if (!dvX.Editable)
         {
            App.RemoveValue(dvX);
            dvX = dvX.Copy();
            App.AddValue(dvX);
         }
         if (ChangeToSpecificQT(dvX, "Number"))
         {
            double result = 0;


            switch (kc)
            {
               case KeyCommands.KeyASIN:
                  result = Math.Asin(dvX.SIValue);
                  break;

               case KeyCommands.KeyACOS:
                  result = Math.Acos(dvX.SIValue);
                  break;

               case KeyCommands.KeyATAN:
                  result = Math.Atan(dvX.SIValue);
                  break;
            }

            // When the result equals the input X is left as it was; for example the arcsine of 0
            // leaves X as the plain number 0.
            if (dvX.SIValue != result)
            {
               dvX.UnitDefinition = App.QuantityTypes["Angle"].UnitDefinitions["deg"];
               dvX.SIValue = result;
               dvX.Editable = false;

               AddValueToTape(dvX);
            }
         }
      }

      /// <summary>
      /// Opens the popup for a memory action: the units panel is moved out, the memory panel is
      /// placed under the popup keypad and filled, and the recall flag is set for
      /// ProcessMemoryAction.
      /// </summary>
      private void ShowPanelDialog(PanelDialogType type, bool recall)
      {
         App.PushCursor();
         SetupPanelDialog();

         dialogType = type;
         switch (dialogType)
         {
            case PanelDialogType.Memory:
               this.qtutOutterPanel.Parent = this; //hide away... it is on otherwise
               this.dialogKeypad.Text = "Memory";
               this.dialogKeypad.Invalidate();

               this.memoryPanel.Parent = this.dialogPanel;
               // The memory panel fills the popup below its keypad with a 1 pixel border; for
               // example a keypad bottom of 40 in the 229 pixel popup gives a top of 41 and a
               // height of 186.
               this.memoryPanel.Top = dialogKeypad.Bottom + 1;
               this.memoryPanel.Left = 1;
               this.memoryPanel.Width = this.dialogPanel.Width - 2;
               this.memoryPanel.Height = this.dialogPanel.Height - (this.memoryPanel.Top + 2);
               // false keeps the size just set instead of recomputing it from the Memory tab
               // layout.
               SetupMemoryControls(false);
               this.memoryPanel.Visible = true;
               break;
         }

         this.dialogKeypad.Invalidate();

         App.recallPressed = recall;
         dialogPanel.Visible = true;
         dialogPanel.BringToFront();

         popupVisible = true;
         App.PopCursor();
      }

      /// <summary>
      /// Runs its body only on the first call; later calls leave the popup as it is.
      /// </summary>
      private void SetupPanelDialog()
      {
         if (!dialogSetup)
         {
            dialogKeypad = new CalcImageKeypad(dialogPanel, KeypadIndex.PopupDialog, 1, 1);
            dialogKeypad.KeypadKeyPressed += new ImageKeypadEventHandler(this.dialogKeypad_KeypadKeyPressed);
            dialogPanel.Paint += new PaintEventHandler(this.dialogPanel_Paint);
            dialogPanel.Location = new System.Drawing.Point(4, 62);
            dialogPanel.Size = new System.Drawing.Size(232, 229);

            dialogSetup = true;
         }
      }

      /// <summary>
      /// Opens the popup for unit selection or conversion of oldValue: the memory panel is moved
      /// out, the units panel fills the popup below its keypad, the lists are loaded and the units
      /// list gets focus.
      /// </summary>
      private void ShowUnitsPanelDialog(DimensionalValue oldValue, PanelDialogType type)
      {
         App.PushCursor();

         UnitDefinition oldUnitDefinition = oldValue.UnitDefinition;
         panelDialogValue = oldValue;
         dialogType = type;

         SetupPanelDialog();

         this.memoryPanel.Parent = this; //hide away... it is on otherwise
         this.qtutOutterPanel.Parent = this.dialogPanel;
         this.qtutOutterPanel.Location = new System.Drawing.Point(1, dialogKeypad.Bottom);
         this.qtutOutterPanel.Size = new System.Drawing.Size(dialogPanel.Width - 2, dialogPanel.Height - dialogKeypad.Bottom - 1);
         UpdateDisplayForUnitsDialog(oldUnitDefinition, dialogType);
         switch (dialogType)
         {
            case PanelDialogType.SelectUnits:
               dialogKeypad.Text = "Select Units";
               break;
            case PanelDialogType.ConvertUnits:
               dialogKeypad.Text = "Convert Units";
               break;
         }
         this.qtutOutterPanel.Visible = true;
         this.dialogKeypad.Invalidate();

         // A units popup never carries a pending recall.
         App.recallPressed = false;
         dialogPanel.Visible = true;
         dialogPanel.BringToFront();

         this.unitsListBox.Refresh();
         this.unitsListBox.Focus();
         popupVisible = true;

         App.PopCursor();
      }

      /// <summary>
      /// OK applies the chosen unit and closes the popup; other keys of the popup keypad do nothing
      /// here.
      /// </summary>
      private void dialogKeypad_KeypadKeyPressed(object sender, Valsara.Advantage.Controls.ImageKeypadEventArgs e)
      {
         if (e.KeyCommand == KeyCommands.KeyOK)
         {
            ProcessUnitSelection();
            HidePanelDialog();
         }
      }

      /// <summary>
      /// Draws a one pixel black border just inside the popup panel.
      /// </summary>
      private void dialogPanel_Paint(object sender, PaintEventArgs e)
      {
         e.Graphics.DrawRectangle(Pens.Black, 0, 0, dialogPanel.Width - 1, dialogPanel.Height - 1);
      }

      /// <summary>
      /// Closes the popup if open, moving the active child panel back onto the form hidden so
      /// either panel can be moved into the popup next time, and clears the recall flag; focus goes
      /// back to the display in every case.
      /// </summary>
      private void HidePanelDialog()
      {
         panelDialogLabel = null;
         if (popupVisible)
         {
            popupVisible = false;
            switch (dialogType)
            {
               case PanelDialogType.Memory:
                  this.memoryPanel.Visible = false;
                  this.memoryPanel.Parent = this;
                  break;

               default:
                  this.qtutOutterPanel.Visible = false;
                  this.qtutOutterPanel.Parent = this;
                  break;
            }

            App.recallPressed = false;
            dialogPanel.Visible = false;

            // The main keypad is redrawn because the popup covered part of it.
            this.mainKeypad.Invalidate();
         }
         this.displayMain.Focus();
      }

      /// <summary>
      /// Loads saved slots into the memory list; the slots must already exist, so it is only called
      /// from ClearMemoryValues after they are built.
      /// </summary>
      public void ReadMemory()
      {
         if (!File.Exists(memoryDataFile)) return;

         StreamReader sr = new StreamReader(memoryDataFile);
         for (int i = 0; i < App.Settings.MemoryStackSize; i++)
         {
            string str;

            try
            {
               str = sr.ReadLine();
               if (str == null) break;
               // Lines without App.DataSeperator are split on commas instead; a line needs at
               // least four fields and "Other" quantity types are skipped.
               string[] tmpArr = str.Split(App.DataSeperator.ToCharArray());
               if (tmpArr.Length == 1) tmpArr = str.Split(',');
               if (tmpArr.GetUpperBound(0) >= 3)
               {
                  string qtName = tmpArr[1];
                  if (qtName != "Other")
                  {
                     int index = Convert.ToInt32(tmpArr[0]);
                     string UDSymbol = tmpArr[2];
                     UDSymbol = App.CorrectUnitString(UDSymbol, qtName);
                     double value = 0;
                     try
                     {
                        value = Convert.ToDouble(tmpArr[3]);

                        // The saved index is 1-based, so index 1 fills slot 0; saved gaps stay
                        // empty.
                        DimensionalValue dv = (DimensionalValue)memoryDVList.Items[index-1];
                        // Six-field lines carry the SI value, fraction denominator and display
                        // mode; four-field lines only give a value in the saved unit, set through
                        // SetValueForCurrentUnits.
                        if (tmpArr.Length > 4)
                        {
                           dv.UnitDefinition = App.QuantityTypes[qtName].UnitDefinitions[UDSymbol];
                           dv.fractionDenominator = Convert.ToInt32(tmpArr[4]);
                           dv.DisplayAsDecimal = Convert.ToBoolean(tmpArr[5]);
                           dv.SIValue = value;
                        }
                        else
                        {
                           dv.UnitDefinition = App.QuantityTypes[qtName].UnitDefinitions[UDSymbol];
                           dv.SetValueForCurrentUnits(value, true);
                        }
                        dv.Editable = false;
                     }
                     catch
                     {
                        // Any bad field stops the read, leaving later slots empty.
                        break;
                     }
                  }
               }
            }
            catch
            {
               break;
            }
         }
         sr.Close();
         memoryDVList.Refresh();
      }

      /// <summary>
      /// Rewrites the memory file with one line per non-empty slot and its 1-based slot number;
      /// nothing is written when the slots were never built.
      /// </summary>
      public void SaveMemory()
      {
         if (memoryDVList.Items.Count > 0)
         {
            if (File.Exists(memoryDataFile)) File.Delete(memoryDataFile);
            StreamWriter sw = new StreamWriter(memoryDataFile);
            for (int i = 1; i <= App.Settings.MemoryStackSize; i++)
            {
               try
               {
                  DimensionalValue dv = (DimensionalValue)memoryDVList.Items[i-1];
                  if ((dv != null) && (dv.UnitDefinition != null))
                  {
                     // A value still being typed is frozen before it is saved.
                     if (dv.Editable) dv.Editable = false;
                     sw.WriteLine(
                        i.ToString()
                        + App.DataSeperator
                        + dv.UnitDefinition.QuantityType.Name
                        + App.DataSeperator
                        + dv.UnitDefinition.Symbol
                        + App.DataSeperator
                        + dv.SIValue.ToString()
                        + App.DataSeperator
                        + dv.fractionDenominator.ToString()
                        + App.DataSeperator
                        + dv.DisplayAsDecimal.ToString());
                  }
               }
               catch (Exception e)
               {
                  MessageBox.Show("Error Saving Memory:" + e.Message, App.Title);
                  break;
               }
            }
            sw.Close();
         }
      }

      /// <summary>
      /// Loads the tape file line by line through AddValueToTape, so zero values and repeats of the
      /// line before are dropped; the saved index field is ignored.
      /// </summary>
      public void ReadTape()
      {
         if (!File.Exists(tapeDataFile)) return;
         App.Settings.AppendToTopOfTape = !App.Settings.AppendToTopOfTape;
         string str;

         StreamReader sr = new StreamReader(tapeDataFile);

         for (int i = 0; i < App.Settings.TapeStackSize; i++)
         {
            try
            {
               str = sr.ReadLine();
               if (str == null) break;
               string[] tmpArr = str.Split(App.DataSeperator.ToCharArray());
               if (tmpArr.Length == 1) tmpArr = str.Split(',');
               if (tmpArr.GetUpperBound(0) >= 3)
               {
                  string qtName = tmpArr[1];
                  if (qtName != "Other")
                  {
                     string UDSymbol = tmpArr[2];
                     UDSymbol = App.CorrectUnitString(UDSymbol, qtName);
                     double value = 0;
                     DimensionalValue dv = null;

                     try
                     {
                        value = Convert.ToDouble(tmpArr[3]);

                        if (tmpArr.Length > 4)
                        {
                           dv = new DimensionalValue(value, App.QuantityTypes[qtName].UnitDefinitions[UDSymbol], false, Convert.ToInt32(tmpArr[4]), Convert.ToBoolean(tmpArr[5]));
                        }
                        else
                        {
                           dv = new DimensionalValue(value, App.QuantityTypes[qtName].UnitDefinitions[UDSymbol], false);
                           dv.SetValueForCurrentUnits(value, true);
                        }

                        if (dv != null)
                        {
                           AddValueToTape(dv);
                        }
                     }
                     catch
                     {
                     }
                  }
               }
            }
            catch
            {
               break;
            }
         }
         sr.Close();
         App.Settings.AppendToTopOfTape = !App.Settings.AppendToTopOfTape;
      }

      /// <summary>
      /// Rewrites the tape file with every tape value in list order, 0-based index first; any
      /// exception stops writing.
      /// </summary>
      public void SaveTape()
      {
         if (File.Exists(tapeDataFile)) File.Delete(tapeDataFile);
         StreamWriter sw = new StreamWriter(tapeDataFile);
         for (int i = 0; i < tapeDVList.Items.Count; i++)
         {
            try
            {
               DimensionalValue dv = (DimensionalValue)tapeDVList.Items[i];
               if ((dv != null) && (dv.UnitDefinition != null))
               {
                  if (dv.Editable) dv.Editable = false;
                  sw.WriteLine(
                     i.ToString()
                     + App.DataSeperator
                     + dv.UnitDefinition.QuantityType.Name
                     + App.DataSeperator
                     + dv.UnitDefinition.Symbol
                     + App.DataSeperator
                     + dv.SIValue.ToString()
                     + App.DataSeperator
                     + dv.fractionDenominator.ToString()
                     + App.DataSeperator
                     + dv.DisplayAsDecimal.ToString());
               }
            }
            catch
            {
               break;
            }
         }
         sw.Close();
      }

      /// <summary>
      /// Replaces the stack with the values in the stack file, up to App.maxCalcStackSize lines,
      /// then shows the last value as X and the one before as Y and sets the keypad base from X's
      /// unit.
      /// </summary>
      public void ReadStack()
      {
         if (!File.Exists(stackDataFile)) return;
         string str;

         StreamReader sr = new StreamReader(stackDataFile);

         App.ClearValues();

         for (int i = 0; i < App.maxCalcStackSize; i++)
         {
            try
            {
               str = sr.ReadLine();
               if (str == null) break;
               string[] tmpArr = str.Split(App.DataSeperator.ToCharArray());
               if (tmpArr.Length == 1) tmpArr = str.Split(',');
               if (tmpArr.GetUpperBound(0) >= 3)
               {
                  string qtName = tmpArr[1];
                  if (qtName != "Other")
                  {
                     int index = Convert.ToInt32(tmpArr[0]);
                     string UDSymbol = tmpArr[2];
                     UDSymbol = App.CorrectUnitString(UDSymbol, qtName);
                     double value = 0;
                     DimensionalValue dv = null;
                     try
                     {
                        value = Convert.ToDouble(tmpArr[3]);

                        if (tmpArr.Length > 4)
                        {
                           dv = new DimensionalValue(value, App.QuantityTypes[qtName].UnitDefinitions[UDSymbol], false, Convert.ToInt32(tmpArr[4]), Convert.ToBoolean(tmpArr[5]));
                        }
                        else
                        {
                           dv = new DimensionalValue(value, App.QuantityTypes[qtName].UnitDefinitions[UDSymbol], false);
                           dv.SetValueForCurrentUnits(value, true);
                        }
                     }
                     catch
                     {
                        // A value that cannot be parsed stops the read, and the values read so far
                        // are kept.
                        break;
                     }

                     App.AddValue(dv);
                  }
               }
            }
            catch
            {
               break;
            }
         }
         sr.Close();
         // The stack always ends with at least one value so the display has an X.
         if (App.stackValues.Count == 0) App.AddValue(new DimensionalValue());

         this.displayMain.XValue = App.stackValues[App.stackValues.Count - 1];
         if (App.stackValues.Count > 1)
            this.displayMain.YValue = App.stackValues[App.stackValues.Count - 2];
         else
            this.displayMain.YValue = null;

         UpdateKeypad(displayMain.XValue.UnitDefinition.Symbol);
         this.displayMain.Invalidate();
      }

      /// <summary>
      /// Rewrites the stack file bottom first with 1-based indexes, at most App.maxCalcStackSize
      /// values; values without a unit are skipped.
      /// </summary>
      public void SaveStack()
      {
         if (File.Exists(stackDataFile)) File.Delete(stackDataFile);
         StreamWriter sw = new StreamWriter(stackDataFile);
         for (int i = 1; i <= App.stackValues.Count; i++)
         {
            try
            {
               if (i <= App.maxCalcStackSize)
               {
                  DimensionalValue dv = App.stackValues[i-1];
                  if ((dv != null) && (dv.UnitDefinition != null))
                  {
                     if (dv.Editable) dv.Editable = false;
                     sw.WriteLine(
                        i.ToString()
                        + App.DataSeperator
                        + dv.UnitDefinition.QuantityType.Name
                        + App.DataSeperator
                        + dv.UnitDefinition.Symbol
                        + App.DataSeperator
                        + dv.SIValue.ToString()
                        + App.DataSeperator
                        + dv.fractionDenominator.ToString()
                        + App.DataSeperator
                        + dv.DisplayAsDecimal.ToString());
                  }
               }
            }
            catch (Exception e)
            {
               MessageBox.Show("Error Saving Stack:" + e.Message, App.Title);
               break;
            }
         }
         sw.Close();
      }

      /// <summary>
      /// For demo registrations the registration check runs again when the form gets focus and more
      /// than 24 hours have passed since the last check.
      /// </summary>
      private void frmMain_GotFocus(object sender, EventArgs e)
      {
         if (App.RegistrationType == RegistrationType.Demo)
         {
            if ((System.DateTime.Now - App.LastDemoRegistrationCheckDate) > new TimeSpan(24, 0, 0))
            {
               App.LastDemoRegistrationCheckDate = System.DateTime.Now;
               CheckRegistration(string.Empty);
            }
         }
      }

      #region units selection
      /// <summary>
      /// Applies selectedUnitDefinition to the popup's target, then closes the popup except in the
      /// main display case, and relays out the tabs.
      /// </summary>
      private void ProcessUnitSelection()
      {
         switch (dialogType)
         {
            case PanelDialogType.SelectUnits:
               if (displayMain.XValue.UnitDefinition.Symbol != selectedUnitDefinition.Symbol)
               {
                  // Selection uses SetUnitsForCurrentValue, whereas the conversion cases below
                  // assign UnitDefinition directly.
                  displayMain.XValue.SetUnitsForCurrentValue(selectedUnitDefinition);
                  displayMain.UpdateCheckboxPartOfImage();
                  displayMain.Invalidate();
                  UpdateKeypad(displayMain.XValue.UnitDefinition.Symbol);
               }
               break;

            case PanelDialogType.ConvertUnits:
               if (convertType == UnitConvertTypes.MainDisplay)
               {
                  if (displayMain.XValue.UnitDefinition.Symbol != selectedUnitDefinition.Symbol)
                  {
                     displayMain.XValue.UnitDefinition = selectedUnitDefinition;
                     displayMain.Invalidate();
                     UpdateKeypad(displayMain.XValue.UnitDefinition.Symbol);
                  }
               }
               else if (panelDialogLabel != null)
               {
                  panelDialogValue.UnitDefinition = selectedUnitDefinition;
                  // The label text is rebuilt from the value in its new unit.
                  panelDialogLabel.Text = DrawValue.CleanupDisplayText(panelDialogValue);
                  panelDialogLabel.Invalidate();
               }
               else
               {
                  switch (convertType)
                  {
                     case UnitConvertTypes.MainDisplayPopup: 
                        displayMain.dvSelected.UnitDefinition = selectedUnitDefinition;
                        displayMain.UpdateCheckboxPartOfImage();
                        displayMain.Invalidate();
                        UpdateKeypad(displayMain.XValue.UnitDefinition.Symbol);
                        break;

                     case UnitConvertTypes.Tape: 
                        DimensionalValue dvt = (DimensionalValue)tapeDVList.SelectedItem;
                        dvt.UnitDefinition = selectedUnitDefinition;
                        tapeDVList.Refresh();
                        break;

                     case UnitConvertTypes.Memory:                     
                        DimensionalValue dvr = (DimensionalValue)memoryDVList.SelectedItem;
                        dvr.UnitDefinition = selectedUnitDefinition;
                        memoryDVList.Refresh();
                        break;
                  }
               }

               break;
         }

         // For units popups opened on the main display with no label the popup stays open after a
         // pick, so the user can try several units and close it with OK, Enter or Escape.
         if (dialogType == PanelDialogType.ConvertUnits || dialogType == PanelDialogType.SelectUnits)
         {
            if ((panelDialogLabel != null) || (convertType != UnitConvertTypes.MainDisplay))
            {
               panelDialogLabel = null;
               HidePanelDialog();
            }
         }
         else
            HidePanelDialog();

         this.UpdateTabs();
      }

      /// <summary>
      /// Every selection change outside list loading applies the picked unit at once.
      /// </summary>
      private void unitsListBox_SelectedIndexChanged(object sender, EventArgs e)
      {
         App.KeyClick();
         if (!this.loadingUnitsLists)
         {
            selectedUnitDefinition = this.quantityTypeForUnitMenu.UnitDefinitions[this.unitsListBox.SelectedItem.ToString()];
            ProcessUnitSelection();
         }
      }
      #endregion

      /// <summary>
      /// Ctrl+Q closes the form and any other Ctrl combination is ignored; all other keys go to
      /// ProcessKey with the Shift state.
      /// </summary>
      private void ProcessKeyUp(object sender, KeyEventArgs e)
      {
         if (e.Control)
         {
            switch ((int)e.KeyCode)
            {
               case (int)(Keys.Q):
                  this.Close();
                  break;
            }
         }
         else
         {
            ProcessKey((int)e.KeyCode, e.Shift);
         }

      }

      /// <summary>
      /// Maps a Keys value to a KeyCommands value and runs it, unless the popup or the registration
      /// panel is up, in which case only Escape and the digit keys are used.
      /// </summary>
      private void ProcessKey(int KeyData, bool Shift)
      {
         App.KeyClick();

         if ((!popupVisible) && (calcRegister == null))
         {
            KeyCommands kc = KeyCommands.KeyNone;

            // Each key has two codes, the main keyboard row and the numeric keypad, which share
            // one case.
            switch (KeyData)
            {
               case 48:
               case 96: // 0
                  // Shift with 0 to 5 gives Key10 to Key15, the hex digits A to F; Shift with 8
                  // gives multiply.
                  if (!Shift)
                  {
                     kc = KeyCommands.Key0;
                     break;
                  }
                  kc = KeyCommands.Key10;
                  break;
               case 49:
               case 97: // 1
                  if (!Shift)
                  {
                     kc = KeyCommands.Key1;
                     break;
                  }
                  kc = KeyCommands.Key11;
                  break;
               case 50:
               case 98: // 2
                  if (!Shift)
                  {
                     kc = KeyCommands.Key2;
                     break;
                  }
                  kc = KeyCommands.Key12;
                  break;
               case 51:
               case 99: // 3
                  if (!Shift)
                  {
                     kc = KeyCommands.Key3;
                     break;
                  }
                  kc = KeyCommands.Key13;
                  break;
               case 52:
               case 100: // 4
                  if (!Shift)
                  {
                     kc = KeyCommands.Key4;
                     break;
                  }
                  kc = KeyCommands.Key14;
                  break;
               case 53:
               case 101: // 5
                  if (!Shift)
                  {
                     kc = KeyCommands.Key5;
                     break;
                  }
                  kc = KeyCommands.Key15;
                  break;
               case 54:
               case 102: // 6
                  kc = KeyCommands.Key6;
                  break;
               case 55:
               case 103: // 7
                  kc = KeyCommands.Key7;
                  break;
               case 56:
               case 104: // 8
                  if (!Shift)
                  {
                     kc = KeyCommands.Key8;
                     break;
                  }
                  kc = KeyCommands.KeyMultiply;
                  break;
               case 57:
               case 105: // 9
                  kc = KeyCommands.Key9;
                  break;
               case 110:
               case 190: // .
                  kc = KeyCommands.KeyDecimal;
                  break;
               case 106:
               case 223: // *
                  kc = KeyCommands.KeyMultiply;
                  break;
               case 111:
               case 191:
               case 220: // /
                  kc = KeyCommands.KeyDivide;
                  break;
               case 107:
               case 187: // +
                  kc = KeyCommands.KeyAdd;
                  break;
               case 109:
               case 189: // -
                  kc = KeyCommands.KeySubtract;

                  break;
               case 13: // enter
                  // Enter means Enter in RPN mode and Equal in algebraic mode.
                  if (App.Settings.RPNMode)
                  {
                     kc = KeyCommands.KeyEnter;
                  }
                  else
                  {
                     kc = KeyCommands.KeyEqual;
                  }
                  break;
               case 27: 
               case 46: // esc del
                  // Escape and Delete clear X (CE); with Shift they clear the whole stack.
                  if (!Shift)
                  {
                     kc = KeyCommands.KeyCE;
                     break;
                  }
                  kc = KeyCommands.KeyClearC;
                  break;
               case 12: // numlock
                  kc = KeyCommands.KeyClear;
                  break;
               case 71: // g
                  kc = KeyCommands.KeyToggleSign;
                  break;
               case 81: // q
                  if (!Shift)
                  {
                     kc = KeyCommands.KeySquare;
                     break;
                  }
                  kc = KeyCommands.KeySquareRoot;
                  break;
               case 80: // p
                  if (!Shift)
                  {
                     kc = KeyCommands.KeyPercent;
                     break;
                  }
                  kc = KeyCommands.KeyPI;
                  break;
               case 83: // s
                  if (!Shift)
                  {
                     kc = KeyCommands.KeySIN;
                     break;
                  }
                  kc = KeyCommands.KeyASIN;
                  break;
               case 65: // a
                  // Letters A to F enter hex digits only when X's unit symbol is "hex"; otherwise
                  // a and b do nothing and c, e, f and d fall through to their function keys.
                  if (displayMain.XValue.UnitDefinition.Symbol.ToLower() == "hex")
                  {
                     kc = KeyCommands.KeyA;
                     break;
                  }
                  break;
               case 66: // b
                  if (displayMain.XValue.UnitDefinition.Symbol.ToLower() == "hex")
                  {
                     kc = KeyCommands.KeyB;
                     break;
                  }
                  break;
               case 67: // c
                  if (!Shift)
                  {
                     if (displayMain.XValue.UnitDefinition.Symbol.ToLower() == "hex")
                     {
                        kc = KeyCommands.KeyC;
                        break;
                     }
                     kc = KeyCommands.KeyCOS;
                     break;
                  }
                  kc = KeyCommands.KeyACOS;
                  break;
               case 84: // t
                  if (!Shift)
                  {
                     kc = KeyCommands.KeyTAN;
                     break;
                  }
                  kc = KeyCommands.KeyATAN;
                  break;
               case 82: // r
                  if (!Shift)
                  {
                     kc = KeyCommands.KeyRecall;
                     break;
                  }
                  kc = KeyCommands.KeySolverRecall;
                  break;
               case 77: // m
                  if (!Shift)
                  {
                     kc = KeyCommands.KeyMemory;
                     break;
                  }
                  kc = KeyCommands.KeySolverSet;
                  break;
               case 8: // backspace
                  kc = KeyCommands.KeyBackspace;
                  break;
               case 73: // i
                  kc = KeyCommands.KeyInverse;
                  break;
               case 32: // space
                  kc = KeyCommands.KeyToggleKeypad;
                  break;
               case 69: // e
                  if (!Shift)
                  {
                     if (displayMain.XValue.UnitDefinition.Symbol.ToLower() == "hex")
                     {
                        kc = KeyCommands.KeyE;
                        break;
                     }
                     kc = KeyCommands.KeyEEX;
                     break;
                  }
                  kc = KeyCommands.KeyEToTheXPower;
                  break;
               case 88: // x
                  kc = KeyCommands.KeySwapXandY;
                  break;
               case 87: // w
                  if (!Shift)
                  {
                     kc = KeyCommands.KeyYToTheXPower;
                     break;
                  }
                  kc = KeyCommands.Key10ToTheXPower;
                  break;
               case 76: // l
                  if (!Shift)
                  {
                     kc = KeyCommands.KeyLog;
                     break;
                  }
                  kc = KeyCommands.KeyLn;
                  break;
               case 47:
                  kc = KeyCommands.KeyHelp;
                  break;
               case 79: // o
                  kc = KeyCommands.KeySettings;
                  break;
               // Some keys act directly instead of producing a command, so kc stays KeyNone and
               // ProcessKeyCommand is not called for them.
               case 85: // u
                  SelectUnitsForDisplayMain();
                  break;
               case 86: // v
                  if (!Shift)
                  {
                     kc = KeyCommands.KeyPickSolver;
                     break;
                  }
                  ConvertUnitsForDisplayMain();
                  break;
               case 70: // f
                  if (!Shift)
                  {
                     if (displayMain.XValue.UnitDefinition.Symbol.ToLower() == "hex")
                     {
                        kc = KeyCommands.KeyF;
                        break;
                     }
                     kc = KeyCommands.KeyFactorial;
                     break;
                  }
                  ToggleFIS();
                  break;
               case 68: // d
                  if (!Shift)
                  {
                     if (displayMain.XValue.UnitDefinition.Symbol.ToLower() == "hex")
                     {
                        kc = KeyCommands.KeyD;
                        break;
                     }

                     kc = KeyCommands.KeyRollStackDown;
                     break;
                  }
                  kc = KeyCommands.KeyRollStackDown;
                  break;
               case 112: // F1
                  kc = KeyCommands.KeyUnits1;
                  break;
               case 113: // F2
                  kc = KeyCommands.KeyUnits2;
                  break;
               case 114: // F3
                  kc = KeyCommands.KeyUnits3;
                  break;
               case 115: // F4
                  kc = KeyCommands.KeyUnits4;
                  break;
               case 116: // F5
                  kc = KeyCommands.KeyUnits5;
                  break;
               case 117: // F6
                  kc = KeyCommands.KeyUnits6;
                  break;
               case 118: // F7
                  kc = KeyCommands.KeyUnits7;
                  break;
               case 119: // F8
                  kc = KeyCommands.KeyUnits8;
                  break;
               case 120: // F9
                  kc = KeyCommands.KeyUnits9;
                  break;
               case 121: // F10
                  kc = KeyCommands.KeyUnits10;
                  break;
               case 122: // F11
                  kc = KeyCommands.KeyUnits11;
                  break;
               case 123: // F12
                  kc = KeyCommands.KeyUnits12;
                  break;
               case 45: // insert
                  // Insert makes the frozen X editable again so digits can be added to it.
                  displayMain.XValue.Editable = true;
                  this.displayMain.Invalidate();
                  break;
               case 16: // shift
                  break;
               case 18: //  alt
                  break;
               case 37: // left arrow
                  break;
               case 38: // up arrow
                  break;
               case 39: // right arrow
                  break;
               case 40: // down arrow
                  break;
               case 78: // n
                  break;
               // Unmapped keys only put focus back on the display.
               default:
                  this.displayMain.Focus();
                  break;
            }

            if (kc != KeyCommands.KeyNone)
            {
               // Keyboard commands report the display's bottom-right corner as their position.
               ProcessKeyCommand(kc, this.displayMain.Right - 10, this.displayMain.Bottom);
            }
         }
         else
         {
            switch (KeyData)
            {
               // Escape closes the whole form while the registration panel is up; otherwise it
               // closes the popup.
               case 27:
                  if (calcRegister != null)
                  {
                     this.Close();
                  }
                  else
                  {
                     HidePanelDialog();
                  }
                  return;

               // With the memory popup open, keys 1 to 9 select slots 0 to 8 and 0 selects slot 9;
               // the action is applied when the user then clicks a slot.
               case 49:
               case 97: //1
                  if (this.dialogType == PanelDialogType.Memory) this.memoryDVList.SelectedIndex = 0;
                  break;

               case 50:
               case 98: //2
                  if (this.dialogType == PanelDialogType.Memory) this.memoryDVList.SelectedIndex = 1;
                  break;

               case 51:
               case 99: //3
                  if (this.dialogType == PanelDialogType.Memory) this.memoryDVList.SelectedIndex = 2;
                  break;

               case 52:
               case 100: //4
                  if (this.dialogType == PanelDialogType.Memory) this.memoryDVList.SelectedIndex = 3;
                  break;

               case 53:
               case 101: //5
                  if (this.dialogType == PanelDialogType.Memory) this.memoryDVList.SelectedIndex = 4;
                  break;

               case 54:
               case 102: //6
                  if (this.dialogType == PanelDialogType.Memory) this.memoryDVList.SelectedIndex = 5;
                  break;

               case 55:
               case 103: //7
                  if (this.dialogType == PanelDialogType.Memory) this.memoryDVList.SelectedIndex = 6;
                  break;

               case 56:
               case 104: //8
                  if (this.dialogType == PanelDialogType.Memory) this.memoryDVList.SelectedIndex = 7;
                  break;

               case 57:
               case 105: //9
                  if (this.dialogType == PanelDialogType.Memory) this.memoryDVList.SelectedIndex = 8;
                  break;

               case 48:
               case 96: //0
                  if (this.dialogType == PanelDialogType.Memory) this.memoryDVList.SelectedIndex = 9;
                  break;
            }
         }
      }

      /// <summary>
      /// Saves the current tab's values as text to a file the user picks; SaveCurrentValues flushes
      /// the writer, so closing the underlying stream afterwards keeps the text.
      /// </summary>
      private void miSave_Click(object sender, EventArgs e)
      {
         Stream myStream;
         SaveFileDialog saveDialog = new SaveFileDialog();

         saveDialog.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
         saveDialog.FilterIndex = 1;
         saveDialog.RestoreDirectory = true;

         if (saveDialog.ShowDialog() == DialogResult.OK)
         {
            if ((myStream = saveDialog.OpenFile()) != null)
            {
               StreamWriter sw = new StreamWriter(myStream);
               sw.WriteLine(App.Title);
               sw.WriteLine("_________");
               SaveCurrentValues(sw);
               myStream.Close();
            }
         }
      }

      /// <summary>
      /// Like miSave_Click but writes stack, tape and memory together.
      /// </summary>
      private void miSaveAll_Click(object sender, EventArgs e)
      {
         Stream myStream;
         SaveFileDialog saveDialog = new SaveFileDialog();

         saveDialog.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
         saveDialog.FilterIndex = 1;
         saveDialog.RestoreDirectory = true;

         if (saveDialog.ShowDialog() == DialogResult.OK)
         {
            if ((myStream = saveDialog.OpenFile()) != null)
            {
               StreamWriter sw = new StreamWriter(myStream);
               sw.WriteLine(App.Title);
               sw.WriteLine("_________");
               SaveAllCurrentValues(sw);
               myStream.Close();
            }
         }
      }

      /// <summary>
      /// Writes stack, tape and memory sections, switching through the Keypad, Tape and Memory tabs
      /// on the way and going back to the original tab at the end; errors inside a section end that
      /// section only.
      /// </summary>
      private void SaveAllCurrentValues(StreamWriter sw)
      {
         App.PushCursor();

         MainTabTypes tab = this.tabs.SelectedTab;
         this.selectedTab = MainTabTypes.Keypad;
         this.UpdateTabs();
         DimensionalValue dv;

         sw.WriteLine("Stack:");
         sw.WriteLine("---------------------------------------------");
         try
         {
            foreach (DimensionalValue d in App.stackValues)
            {
               sw.WriteLine("  " + DrawValue.CleanupDisplayText(d));
            }
         }
         catch
         {
         }

         this.selectedTab = MainTabTypes.Tape;
         this.UpdateTabs();
         sw.WriteLine(" ");
         sw.WriteLine(" ");
         sw.WriteLine("Tape:");
         sw.WriteLine("---------------------------------------------");
         try
         {
            for (int i = 1; i <= tapeDVList.Items.Count; i++)
            {
               try
               {
                  dv = (DimensionalValue)tapeDVList.Items[i-1];
                  if (dv != null)
                  {
                     sw.WriteLine("  " + DrawValue.CleanupDisplayText(dv));
                  }
               }
               catch
               {
                  break;
               }
            }
         }
         catch
         {
         }

         this.selectedTab = MainTabTypes.Memory;
         this.UpdateTabs();
         sw.WriteLine(" ");
         sw.WriteLine(" ");
         sw.WriteLine("Memory:");
         sw.WriteLine("---------------------------------------------");
         try
         {
            // Memory slots are built first if they were never shown, so all MemoryStackSize slots
            // can be written.
            if (memoryDVList.Items.Count == 0)
            {
               ClearMemoryValues();
            }
            for (int i = 1; i <= App.Settings.MemoryStackSize; i++)
            {
               try
               {
                  dv = (DimensionalValue)memoryDVList.Items[i-1];
                  if (dv != null)
                  {
                     sw.WriteLine("  " + i.ToString() + ": " + DrawValue.CleanupDisplayText(dv));
                  }
               }
               catch
               {
                  break;
               }
            }
         }
         catch
         {
         }

         sw.Flush();
         this.selectedTab = tab;
         this.tabs.Invalidate();
         UpdateTabs();
         App.PopCursor();
      }

      //Writes the current values
      private void SaveCurrentValues(StreamWriter sw)
      {
         // Writes only the section for selectedTab: the stack, the tape lines, or the memory slots
         // numbered from 1.
         DimensionalValue dv;

         switch (selectedTab)
         {
            case MainTabTypes.Keypad:
               sw.WriteLine("Stack:");
               foreach (DimensionalValue d in App.stackValues)
               {
                  sw.WriteLine("  " + DrawValue.CleanupDisplayText(d));
               }
               break;

            case MainTabTypes.Tape:
               sw.WriteLine("Tape:");
               for (int i = 1; i <= tapeDVList.Items.Count; i++)
               {
                  try
                  {
                     dv = (DimensionalValue)tapeDVList.Items[i-1];
                     if (dv != null)
                     {
                        sw.WriteLine("  " + DrawValue.CleanupDisplayText(dv));
                     }
                  }
                  catch
                  {
                     break;
                  }
               }
               break;

            case MainTabTypes.Memory:
               sw.WriteLine("Memory:");
               if (memoryDVList.Items.Count == 0)
               {
                  ClearMemoryValues();
               }
               for (int i = 1; i <= App.Settings.MemoryStackSize; i++)
               {
                  try
                  {
                     dv = (DimensionalValue)memoryDVList.Items[i-1];
                     if (dv != null)
                     {
                        sw.WriteLine("  " + i.ToString() + ": " + DrawValue.CleanupDisplayText(dv));
                     }
                  }
                  catch
                  {
                     break;
                  }
               }
               break;
         }

         sw.Flush();
      }

      /// <summary>
      /// Writes the current tab's text to a temporary file in the working folder, prints it through
      /// pd_PrintPage if the user confirms the print dialog, and deletes the file afterwards; any
      /// error is shown in a message box.
      /// </summary>
      private void miPrint_Click(object sender, EventArgs e)
      {
         try
         {
            StreamWriter sw = new StreamWriter("Temp.Txt");
            sw.WriteLine(App.Title);
            sw.WriteLine("_________");

            SaveCurrentValues(sw);
            sw.Close();

            streamToPrint = new StreamReader("Temp.Txt");

            try
            {
               printFont = new Font("Arial", 10);
               PrintDocument pd = new PrintDocument();
               pd.PrintPage += new PrintPageEventHandler(pd_PrintPage);

               PrintDialog dlg = new PrintDialog();
               dlg.Document = pd;

               // Call dlg.ShowDialog and print the document to the
               // printer if the user selects a printer.
               DialogResult result = dlg.ShowDialog();
               if (result == DialogResult.OK) pd.Print();
            }
            finally
            {
               // The reader is closed even when printing throws, so the temporary file can be
               // deleted below.
               streamToPrint.Close();
            }
         }
         catch (Exception ex)
         {
            MessageBox.Show("An error occurred printing - " + ex.Message);
         }
         File.Delete("Temp.Txt");
      }

      /// <summary>
      /// Same as miPrint_Click but prints stack, tape and memory together.
      /// </summary>
      private void miPrintAll_Click(object sender, EventArgs e)
      {
         try
         {
            StreamWriter sw = new StreamWriter("Temp.Txt");
            sw.WriteLine(App.Title);
            sw.WriteLine("_________");

            SaveAllCurrentValues(sw);
            sw.Close();

            streamToPrint = new StreamReader("Temp.Txt");

            try
            {
               printFont = new Font("Arial", 10);
               PrintDocument pd = new PrintDocument();
               pd.PrintPage += new PrintPageEventHandler(pd_PrintPage);

               PrintDialog dlg = new PrintDialog();
               dlg.Document = pd;

               // Call dlg.ShowDialog and print the document to the
               // printer if the user selects a printer.
               DialogResult result = dlg.ShowDialog();
               if (result == DialogResult.OK) pd.Print();
            }
            finally
            {
               streamToPrint.Close();
            }
         }
         catch (Exception ex)
         {
            MessageBox.Show("An error occurred printing - " + ex.Message);
         }
         File.Delete("Temp.Txt");
      }

      /// <summary>
      /// Prints lines from streamToPrint until the page is full; for example a margin height of 900
      /// with a 15 pixel line height fits 60 lines.
      /// </summary>
      private void pd_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs ev)
      {

         float linesPerPage = 0;
         float yPos = 0;
         int count = 0;
         float leftMargin = ev.MarginBounds.Left;
         float topMargin = ev.MarginBounds.Top;
         string line = null;

         linesPerPage = ev.MarginBounds.Height / printFont.GetHeight(ev.Graphics);

         while (count < linesPerPage && ((line = streamToPrint.ReadLine()) != null))
         {

            yPos = topMargin + (count * printFont.GetHeight(ev.Graphics));

            ev.Graphics.DrawString(line, printFont, Brushes.Black,
               leftMargin, yPos, new StringFormat());

            count++;
         }

         // line holds the last line read; when it is not null the loop stopped at the page limit,
         // so another page is requested and the next call continues from the stream's position.
         if (line != null)
         {
            ev.HasMorePages = true;
         }
         else
         {
            ev.HasMorePages = false;
         }
      }

      /// <summary>
      /// The three mini tab menu items select that mini tab, redraw the strip and move the check
      /// mark.
      /// </summary>
      private void miTabMiniUnits_Click(object sender, EventArgs e)
      {
         App.KeyClick();
         this.miniTabs.SelectedTab = CalcMiniTabIndexes.Units;
         this.miniTabs.Invalidate();
         this.UpdateMiniTabMenuCheckedState();
      }

      private void miTabMiniMath_Click(object sender, EventArgs e)
      {
         App.KeyClick();
         this.miniTabs.SelectedTab = CalcMiniTabIndexes.Math;
         this.miniTabs.Invalidate();
         this.UpdateMiniTabMenuCheckedState();
      }

      private void miTabMiniKeypad_Click(object sender, EventArgs e)
      {
         App.KeyClick();
         this.miniTabs.SelectedTab = CalcMiniTabIndexes.Minikeypad;
         this.miniTabs.Invalidate();
         this.UpdateMiniTabMenuCheckedState();
      }

      /// <summary>
      /// The three main tab menu items select the tab on the strip, copy it to selectedTab and
      /// relay out the window through UpdateTabs.
      /// </summary>
      private void miTabKeypad_Click(object sender, EventArgs e)
      {
         App.KeyClick();
         this.tabs.SelectedTab = MainTabTypes.Keypad;
         this.tabs.Invalidate();
         this.selectedTab = this.tabs.SelectedTab;
         this.UpdateTabs();
      }

      private void miTabTape_Click(object sender, EventArgs e)
      {
         App.KeyClick();
         this.tabs.SelectedTab = MainTabTypes.Tape;
         this.tabs.Invalidate();
         this.selectedTab = this.tabs.SelectedTab;
         this.UpdateTabs();
      }

      private void miTabMemory_Click(object sender, EventArgs e)
      {
         App.KeyClick();
         this.tabs.SelectedTab = MainTabTypes.Memory;
         this.tabs.Invalidate();
         this.selectedTab = this.tabs.SelectedTab;
         this.UpdateTabs();
      }

      private void miMiniKeypad_Click(object sender, EventArgs e)
      {
         App.KeyClick();
         ToggleMiniKeypad();
      }

      /// <summary>
      /// Leaves exactly one of the three main tab items checked, the one for selectedTab.
      /// </summary>
      private void UpdateTabMenuCheckedState()
      {
         this.miTabKeypad.Checked = false;
         this.miTabTape.Checked = false;
         this.miTabMemory.Checked = false;
         switch (this.selectedTab)
         {
            case MainTabTypes.Keypad:
               this.miTabKeypad.Checked = true;
               break;

            case MainTabTypes.Tape:
               this.miTabTape.Checked = true;
               break;

            case MainTabTypes.Memory:
               this.miTabMemory.Checked = true;
               break;
         }
      }

      /// <summary>
      /// Same as UpdateTabMenuCheckedState for the mini tabs.
      /// </summary>
      private void UpdateMiniTabMenuCheckedState()
      {
         this.miTabMiniUnits.Checked = false;
         this.miTabMiniMath.Checked = false;
         this.miTabMiniKeypad.Checked = false;
         switch (this.miniTabs.SelectedTab)
         {
            case CalcMiniTabIndexes.Units:
               this.miTabMiniUnits.Checked = true;
               break;

            case CalcMiniTabIndexes.Math:
               this.miTabMiniMath.Checked = true;
               break;

            case CalcMiniTabIndexes.Minikeypad:
               this.miTabMiniKeypad.Checked = true;
               break;
         }
      }

      /// <summary>
      /// The View menu's mini keypad check follows the flag stored for the current tab.
      /// </summary>
      private void UpdateMiniCheckMenu()
      {
         this.miMiniKeypad.Checked = App.Settings.DisplayMiniKeypad[(int)selectedTab];
      }

      /// <summary>
      /// Enter closes the popup; the unit was already applied when the selection changed.
      /// </summary>
      private void unitsListBox_KeyDown(object sender, KeyEventArgs e)
      {
         if (e.KeyCode == Keys.Enter)
         {
            HidePanelDialog();
         }
      }

      private void handleUnitButtonOptionsClick(object sender, EventArgs e)
      {
         App.KeyClick();
         DisplayUnitsSettings();
      }

      private void handleEntryOptionsClick(object sender, EventArgs e)
      {
         App.KeyClick();
         ShowEntryOptionsDialog();
      }

      private void handleExchangeRateClick(object sender, EventArgs e)
      {
         App.KeyClick();
         ShowExchangeRateDialog();
      }

      private void handlePreferencesClick(object sender, EventArgs e)
      {
         App.KeyClick();
         ShowPreferencesDialog();
      }

      private void handleDefaultDecimalDisplayClick(object sender, EventArgs e)
      {
         App.KeyClick();
         ShowDefaultDecimalDisplayDialog();
      }

      /// <summary>
      /// The tab strip shows its own order dialog.
      /// </summary>
      private void handleSetTabOrderClick(object sender, EventArgs e)
      {
         App.KeyClick();
         tabs.ShowTabOrderDialog();
      }

      private void handleExitClick(object sender, EventArgs e)
      {
         this.Close();
      }

      /// <summary>
      /// Each activation puts focus on the display so key presses reach ProcessKeyUp; the null
      /// check covers activation before the display exists.
      /// </summary>
      protected override void OnActivated(EventArgs e)
      {
         if (this.displayMain != null) this.displayMain.Focus();
         base.OnActivated(e);
      }

      private void ResetFocusToMainDisplay(object sender, System.EventArgs e)
      {
         this.displayMain.Focus();
      }

      /// <summary>
      /// Outside the popup a click only selects the slot; inside it the pending store, recall, M+
      /// or M- is applied to the clicked slot.
      /// </summary>
      private void memoryDVList_Click(object sender, EventArgs e)
      {
         App.KeyClick();
         DimensionalValue dv = (DimensionalValue)memoryDVList.SelectedItem;
         if (popupVisible)
         {
            ProcessMemoryAction(dv);
         }
      }

      /// <summary>
      /// Keeps the pad buttons level with the list rows after scrolling, using the same offset as
      /// SetupMemoryControls.
      /// </summary>
      private void memoryDVList_ScrollChanged(object sender, EventArgs e)
      {
         memoryListPad.Top = 0 - (memoryListPad.ItemHeight * memoryDVList.TopIndex);
      }

      /// <summary>
      /// The ConvertValue handlers receive the value to convert as sender and ignore a null sender.
      /// </summary>
      private void tapeDVList_ConvertValue(object sender, EventArgs e)
      {
         if (sender == null) return;
         ConvertUnitsOfValue((DimensionalValue)sender, UnitConvertTypes.Tape);
      }

      private void memoryDVList_ConvertValue(object sender, EventArgs e)
      {
         if (sender == null) return;
         ConvertUnitsOfValue((DimensionalValue)sender, UnitConvertTypes.Memory);
      }

      private void displayMain_ConvertValue(object sender, EventArgs e)
      {
         if (sender == null) return;
         ConvertUnitsOfValue((DimensionalValue)sender, UnitConvertTypes.MainDisplayPopup);
      }

      /// <summary>
      /// Flips the saved TopMost setting and applies it to the form and to both Always on Top menu
      /// items; the options menu item exists only after that menu was first opened.
      /// </summary>
      private void handleTopMostClick(object sender, EventArgs e)
      {
         App.KeyClick();
         bool newState = !App.WinSettings.TopMost;
         App.WinSettings.TopMost = newState;
         this.TopMost = newState;
         this.miTopMost.Checked = newState;
         if (this.miOptionsTopMost != null)
         {
            this.miOptionsTopMost.Checked = newState;
         }
      }

      /// <summary>
      /// A click applies the selected unit even when the selection did not change, for example
      /// clicking the unit that is already selected.
      /// </summary>
      private void unitsListBox_Click(object sender, EventArgs e)
      {
         App.KeyClick();
         if (!this.loadingUnitsLists)
         {
            selectedUnitDefinition = this.quantityTypeForUnitMenu.UnitDefinitions[this.unitsListBox.SelectedItem.ToString()];
            ProcessUnitSelection();
         }
      }
   }
}
