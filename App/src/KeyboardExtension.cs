/*
 * Sorts WPF Key values into groups and reads live keyboard state. Each group is a static list,
 * some spelled out and some built with addRange from numeric bounds cast to Key. Each classifying
 * extension method answers with Contains on one or more lists. The shift, ctrl and alt helpers
 * instead ask Keyboard about the left and right keys and OR the results, so they reflect the
 * moment of the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sdk;
using System.Windows.Input;
using System.Windows.Controls;

namespace solnevo
{
    public static class KeyboardExtension
    {
        /// <summary>
        /// Inside this class the name refers to this list, not to the
        /// System.Windows.Input.ModifierKeys enum; NumLock and Capital count as modifiers here.
        /// </summary>
        public readonly static List<Key> ModifierKeys = new List<Key>
        {
            Key.RightShift,
            Key.LeftShift, 
            Key.NumLock, 
            Key.Capital, 
            Key.RightCtrl, 
            Key.LeftCtrl, 
            Key.RightAlt, 
            Key.LeftAlt
        };
        /// <summary>
        /// The numeric bounds are Key enum values, so which keys each list holds depends on how
        /// addRange treats its bounds.
        /// </summary>
        public readonly static List<Key> NumericOperatorKeys = new List<Key>().addRange(84, 89, (key) => { return (Key)key; });
        public readonly static List<Key> HexAlphabetKeys = new List<Key>().addRange(44, 49, (key) => { return (Key)key; });
        public readonly static List<Key> AlphabetKeys = new List<Key>().addRange(44, 69, (key) => { return (Key)key; });
        public readonly static List<Key> WhiteSpaceKeys = new List<Key>()
        {
            Key.Space, Key.Tab
        };

        public readonly static List<Key> CaretMoverKeys = new List<Key>()
        {
            Key.Back,
            Key.Space,
            Key.Tab,
            Key.OemBackTab,
            Key.Escape,
            Key.Return
        };
        public readonly static List<Key> OemKeys = new List<Key>()
        {
            Key.Oem1, Key.OemPlus, Key.OemComma, Key.OemMinus, Key.OemPeriod, Key.Oem2,
            Key.Oem3, Key.Oem4, Key.Oem5, Key.Oem6, Key.Oem7, Key.Oem102
        };
        public readonly static List<Key> NumpadNumberKeys = new List<Key>().addRange(74, 83, (key) => { return (Key)key; });
        public readonly static List<Key> DecimalKeys = new List<Key>().addRange(34, 43, (key) => { return (Key)key; });
        public readonly static List<Key> CursorKeys = new List<Key>().addRange(23, 26, (key) => { return (Key)key; });
        public readonly static List<Key> PageKeys = new List<Key>().addRange(19, 20, (key) => { return (Key)key; });

        /// <summary>
        /// IsKeyToggled reports the toggle state, not whether the key is physically held.
        /// </summary>
        public static bool isNumLockOn() { return Keyboard.IsKeyToggled(Key.NumLock); }

        public static bool isLeftShiftDown() { return Keyboard.IsKeyDown(Key.LeftShift); }
        public static bool isRightShiftDown() { return Keyboard.IsKeyDown(Key.RightShift); }
        public static bool isShiftDown() { return (isLeftShiftDown() || isRightShiftDown()); }

        public static bool isLeftCtrlDown() { return Keyboard.IsKeyDown(Key.LeftCtrl); }
        public static bool isRightCtrlDown() { return Keyboard.IsKeyDown(Key.RightCtrl); }
        public static bool isCtrlDown() { return (isLeftCtrlDown() || isRightCtrlDown()); }

        public static bool isLeftAltDown() { return Keyboard.IsKeyDown(Key.LeftAlt); }
        public static bool isRightAltDown() { return Keyboard.IsKeyDown(Key.RightAlt); }
        public static bool isAltDown() { return (isLeftAltDown() || isRightAltDown()); }

        public static bool isDown(this Key key) { return Keyboard.IsKeyDown(key); }
        /// <summary>
        /// Performs the same check as isDown.
        /// </summary>
        public static bool isPressed(this Key key) { return Keyboard.IsKeyDown(key); }
        public static bool isModifier(this Key key) { return ModifierKeys.Contains(key); }
        public static bool isNumericOperator(this Key key) { return NumericOperatorKeys.Contains(key); }
        public static bool isAlphabet(this Key key) { return AlphabetKeys.Contains(key); }
        /// <summary>
        /// Numpad digits count only while NumLock is toggled on, so the same key can give different
        /// results between calls.
        /// </summary>
        public static bool isDecimal(this Key key) { return DecimalKeys.Contains(key) || (isNumpadNumber(key) && isNumLockOn()); }
        public static bool isNumpadNumber(this Key key) { return NumpadNumberKeys.Contains(key); }
        /// <summary>
        /// Hex digits are the HexAlphabetKeys list plus every key isDecimal accepts, so NumLock
        /// state applies here too.
        /// </summary>
        public static bool isHexDecimal(this Key key) { return (HexAlphabetKeys.Contains(key) || isDecimal(key)); }
        public static bool isOem(this Key key) { return OemKeys.Contains(key); }
        public static bool isWhiteSpace(this Key key) { return WhiteSpaceKeys.Contains(key); }
        /// <summary>
        /// Whitespace, caret-moving and IME keys are not part of this union.
        /// </summary>
        public static bool isTextBoxDisplayable(this Key key) 
        { return (isNumericOperator(key) || isAlphabet(key) || isDecimal(key) || isOem(key)); }
        /// <summary>
        /// Keys handled by an input method editor arrive as ImeProcessed, so a single comparison is
        /// enough.
        /// </summary>
        public static bool isIMEProcessed(this Key key) { return (key == Key.ImeProcessed); }
        public static bool isCursor(this Key key) { return (CursorKeys.Contains(key)); }
        public static bool isPageKey(this Key key) { return (PageKeys.Contains(key)); }
    }
}
