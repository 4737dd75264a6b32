// Stand-in for RawInput_dll (Windows raw input): raises KeyPressed from the key-up messages the given form receives, all from one device named Keyboard.
using System;
using System.Windows.Forms;

namespace RawInput_dll
{
    public class RawInput
    {
        private const uint WM_KEYUP = 0x0101;

        public event EventHandler<RawInputEventArg> KeyPressed;

        public RawInput(IntPtr parentHandle, bool captureOnlyInForeground)
        {
            Form form = (Form)Control.FromHandle(parentHandle);
            form.KeyPreview = true;
            form.KeyUp += (sender, e) => KeyPressed?.Invoke(this, new RawInputEventArg(new KeyPressEvent { Message = WM_KEYUP, VKey = (int)e.KeyCode, Source = "Keyboard" }));
        }
    }

    public class RawInputEventArg : EventArgs
    {
        public RawInputEventArg(KeyPressEvent keyPressEvent)
        {
            KeyPressEvent = keyPressEvent;
        }

        public KeyPressEvent KeyPressEvent { get; }
    }

    public class KeyPressEvent
    {
        public uint Message { get; set; }
        public int VKey { get; set; }
        public string Source { get; set; }
    }
}
