using System.Runtime.InteropServices;

namespace Utilizr.Hardware
{
    public static class KeyboardInfo
    {
        public const int LeftShift = 0xA0;
        public const int LeftCtrl = 0xA2;

        [DllImport("user32.dll")]
        private static extern short GetKeyState(int virtualKey);

        public static KeyState GetState(int virtualKey)
        {
            // The high bit means the key is down as of the thread's last read message, not the
            // live keyboard.
            return new KeyState((GetKeyState(virtualKey) & 0x8000) != 0);
        }

        public class KeyState
        {
            public bool IsPressed { get; }

            public KeyState(bool isPressed)
            {
                IsPressed = isPressed;
            }
        }
    }
}
