using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace FlexPlugIn
{
    /// <summary>
    /// A key of the keyboard hook and what it calls: Down when the key goes down, Up (if any) when
    /// it is released.
    /// </summary>
    public class KeyInvoke
    {
        public delegate void DelegateKeyInvoke(string key);

        public Keys Key;
        public string Name;
        public DelegateKeyInvoke Down;
        public DelegateKeyInvoke Up;

        public KeyInvoke(Keys key, string name, DelegateKeyInvoke down, DelegateKeyInvoke up)
        {
            Key = key;
            Name = name;
            Down = down;
            Up = up;
        }
    }

    /// <summary>
    /// The configured keys; a key only invokes while Ctrl and Shift are down when the list asks for them.
    /// </summary>
    public class KeyInvokeList : ArrayList
    {
        public bool CtrlHasToBeDown;
        public bool ShiftHasToBeDown;

        /// <summary>
        /// The key is a name of System.Windows.Forms.Keys ("F4", "Space"); an empty or unknown name
        /// binds nothing.
        /// </summary>
        public KeyInvoke Add(string key, KeyInvoke.DelegateKeyInvoke down, KeyInvoke.DelegateKeyInvoke up)
        {
            Keys k;
            if (string.IsNullOrEmpty(key) || !Enum.TryParse(key, true, out k))
            {
                return null;
            }
            KeyInvoke keyInvoke = new KeyInvoke(k, key, down, up);
            base.Add(keyInvoke);
            return keyInvoke;
        }

        public KeyInvoke Find(Keys key, Keys modifiers)
        {
            if ((CtrlHasToBeDown && (modifiers & Keys.Control) == 0) || (ShiftHasToBeDown && (modifiers & Keys.Shift) == 0))
            {
                return null;
            }
            foreach (KeyInvoke keyInvoke in this)
            {
                if (keyInvoke.Key == key)
                {
                    return keyInvoke;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Calls its host back for the keys of KeyInvokeList. Hook() installs a low-level keyboard hook
    /// (HookProc) through user32, so the keys work while another program has the focus; where user32
    /// is missing (Mono on Linux) the keys are taken from this program's own message loop instead.
    /// </summary>
    public class FlexPlugInKeyboardHook : FlexPlugInBase, IMessageFilter
    {
        private const int WH_KEYBOARD_LL = 13;
        private const int WM_KEYDOWN = 0x100;
        private const int WM_KEYUP = 0x101;
        private const int WM_SYSKEYDOWN = 0x104;
        private const int WM_SYSKEYUP = 0x105;

        [DllImport("user32.dll")]
        private static extern IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hMod, uint dwThreadId);
        [DllImport("user32.dll")]
        private static extern bool UnhookWindowsHookEx(IntPtr hhk);
        [DllImport("user32.dll")]
        private static extern int CallNextHookEx(IntPtr hhk, int nCode, UIntPtr wParam, IntPtr lParam);
        [DllImport("kernel32.dll")]
        private static extern IntPtr GetModuleHandle(string lpModuleName);

        private KeyInvokeList m_keyInvokeList = new KeyInvokeList();
        private HookProc m_hookProc;
        private IntPtr m_hook = IntPtr.Zero;
        private bool m_b_filter;

        /// <summary>True: a key that invokes is not passed on to the program that has the focus.</summary>
        public bool BlockKeysWhenInvoked { get; set; }

        public KeyInvokeList KeyInvokeList { get { return m_keyInvokeList; } }

        public FlexPlugInKeyboardHook(IFlexPlugIn iFlexPlugIn, Control parentControl) : base(iFlexPlugIn, parentControl)
        {
        }

        public override string Type() { return "keyboardhook"; }
        public override string Description() { return "Calls the host back for configured keys"; }

        public bool Hook()
        {
            UnHook();
            try
            {
                m_hookProc = new HookProc(HookCallback);
                m_hook = SetWindowsHookEx(WH_KEYBOARD_LL, m_hookProc, GetModuleHandle(Process.GetCurrentProcess().MainModule.ModuleName), 0);
                if (m_hook != IntPtr.Zero)
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                if (!(e is DllNotFoundException || e is EntryPointNotFoundException))
                {
                    m_iFlexPlugIn.FlexPlugInError(this, "Keyboard hook error", e.ToString());
                    return false;
                }
            }
            Application.AddMessageFilter(this);
            m_b_filter = true;
            return true;
        }

        public bool UnHook()
        {
            if (m_hook != IntPtr.Zero)
            {
                UnhookWindowsHookEx(m_hook);
                m_hook = IntPtr.Zero;
            }
            if (m_b_filter)
            {
                Application.RemoveMessageFilter(this);
                m_b_filter = false;
            }
            return true;
        }

        public override bool Dispose()
        {
            UnHook();
            return base.Dispose();
        }

        /// <summary>Runs the key's delegate; returns true when the key is to be blocked.</summary>
        private bool Invoke(Keys key, bool b_down)
        {
            KeyInvoke keyInvoke = m_keyInvokeList.Find(key, Control.ModifierKeys);
            if (keyInvoke == null)
            {
                return false;
            }
            KeyInvoke.DelegateKeyInvoke d = b_down ? keyInvoke.Down : keyInvoke.Up;
            try
            {
                if (d != null)
                {
                    d(keyInvoke.Name);
                }
            }
            catch (Exception e)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Keyboard hook error", e.ToString());
            }
            return BlockKeysWhenInvoked;
        }

        private int HookCallback(int nCode, UIntPtr wParam, IntPtr lParam)
        {
            if (nCode >= 0)
            {
                int msg = (int)wParam.ToUInt32();
                // The first field of KBDLLHOOKSTRUCT is the virtual key code.
                Keys key = (Keys)Marshal.ReadInt32(lParam);
                if ((msg == WM_KEYDOWN || msg == WM_SYSKEYDOWN || msg == WM_KEYUP || msg == WM_SYSKEYUP)
                    && Invoke(key, msg == WM_KEYDOWN || msg == WM_SYSKEYDOWN))
                {
                    return 1;
                }
            }
            return CallNextHookEx(m_hook, nCode, wParam, lParam);
        }

        public bool PreFilterMessage(ref Message m)
        {
            if (m.Msg == WM_KEYDOWN || m.Msg == WM_SYSKEYDOWN || m.Msg == WM_KEYUP || m.Msg == WM_SYSKEYUP)
            {
                return Invoke((Keys)(m.WParam.ToInt64() & (long)Keys.KeyCode), m.Msg == WM_KEYDOWN || m.Msg == WM_SYSKEYDOWN);
            }
            return false;
        }
    }
}
