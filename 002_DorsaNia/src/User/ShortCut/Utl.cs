/*
 * Turns a ShortcutKeyCode into a yes/no input check: codes up to AmountShiftKey are read as
 * keyboard keys, and the rest as mouse wheel click and rotation.
 */
using umw;

namespace DorsaNia.Game.User.ShortCut
{
    public class Utl
    {
        /// <summary>
        /// 実行キーが押された場合に真を返す
        /// </summary>
        public static bool IsPushed(ShortcutKeyCode keyCode)
        {
            // Codes at or below AmountShiftKey are cast straight to KeyCode, so their numeric
            // values must match the keyboard enum.
            if (keyCode <= ShortcutKeyCode.AmountShiftKey)
            {
                if (Keyborad.GetState((KeyCode)keyCode) == KeyState.Push)
                {
                    return true;
                }
            }
            else
            {
                if (keyCode == ShortcutKeyCode.MouseWheelClick)
                {
                    return Mouse.WheelState == MouseState.Down;
                }
                else if (keyCode == ShortcutKeyCode.MouseWheelUp)
                {
                    // Positive rotation counts as wheel up and negative as wheel down; zero
                    // rotation matches neither.
                    return 0f < Mouse.WheelRotate;
                }
                else if (keyCode == ShortcutKeyCode.MouseWheelDown)
                {
                    return Mouse.WheelRotate < 0f;
                }
            }

            return false;
        }

        /// <summary>
        /// 実行キーがダブルクリックされた場合に真を返す
        /// </summary>
        public static bool IsDoubleClicked(ShortcutKeyCode keyCode)
        {
            // Only keyboard codes can report a double click; every mouse code returns false.
            if (keyCode <= ShortcutKeyCode.AmountShiftKey)
            {
                if (Keyborad.DoubleClicked((KeyCode)keyCode))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
