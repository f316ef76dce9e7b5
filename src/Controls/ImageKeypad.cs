/*
 * Holds the layout data for an image keypad. A column holds its left and right pixel edges and an
 * array of buttons, each with top and bottom edges and the KeyCommands value it issues. The event
 * args carry a command and a point.
 */
namespace Valsara.Advantage.Controls
{
    using System;
    using System.Windows.Forms;
    using Valsara.Advantage.Enums;

    public struct KeypadButton
    {
        public int top;
        public int bottom;
        public KeyCommands keyID;

        public void InitButton(int t, int b, KeyCommands k)
        {
            top = t;
            bottom = b;
            keyID = k;
        }
    }

    public struct KeypadColumn
    {
        public int left;
        public int right;
        public KeypadButton[] Buttons;

        /// <summary>
        /// Replaces Buttons with a new array of buttonCount default entries, dropping any earlier
        /// buttons.
        /// </summary>
        public void InitColumn(int l, int r, int buttonCount)
        {
            left = l;
            right = r;
            Buttons = new KeypadButton[buttonCount];
        }
    }

    public class ImageKeypadEventArgs : EventArgs 
    {
        private KeyCommands keyCommand;
        public int Top;
        public int Left;
        /// <summary>
        /// Takes x and then y, stored as Left and Top.
        /// </summary>
        public ImageKeypadEventArgs(KeyCommands kc, int x, int y)
        {
            keyCommand = kc;
            Top = y;
            Left = x;
        }
        public KeyCommands KeyCommand
        {
            get { return keyCommand; }
            set { keyCommand = value; }
        }
    }
}
