using System;
using System.Windows;
using System.Windows.Input;
using System.Runtime.InteropServices;

// class
using Profile = sdk.Profile;

namespace solnevo
{
	public class GlobalKeyHooker: sdk.SharedSection<solnevo.GlobalKeyHooker>
	{
		// virtual keys
		const uint VK_PRINT		= 0x2A;
		const uint VK_SNAPSHOT	= 0x2C;

		// hook procedure
		User32.HOOKPROC _fnKeyHook;

		// key events
		event KeyEventHandler _onKeyDown;
		event KeyEventHandler _onKeyUp;

		// enabled flag
		int _enabled = 0;

		// handle
		IntPtr _hookHandle = IntPtr.Zero;
		IntPtr _moduleHandle = IntPtr.Zero;

		// constructors
		public GlobalKeyHooker(): base()
		{
			_fnKeyHook = hookProc;
		}

		// hook methods
		public bool activate(bool value)
		{
			var result = false;

			if (value)
			{
				_moduleHandle = Kernel32.LoadLibrary("User32");
				if (sdk.PointerExtension.valid(_moduleHandle))
				{
					_hookHandle = User32.SetWindowsHookEx((int)User32.HookType.WH_KEYBOARD_LL, _fnKeyHook, _moduleHandle, 0);
					result = sdk.PointerExtension.valid(_hookHandle);
				}
			}
			else
			{
				if ((result = User32.UnhookWindowsHookEx(_hookHandle)))
				{
					_hookHandle = sdk.MathExtension.toIntPtr(0);
					if ((result = Kernel32.FreeLibrary(_moduleHandle)))
					{
						_moduleHandle = sdk.MathExtension.toIntPtr(0);
					}
				}
				else
				{
					Profile.printGeneral(-1, "hook handle : {0}(0x{1:X})", _hookHandle, sdk.PointerExtension.toUInt64(_hookHandle));
				}
			}
			if (!result)
				Profile.printGeneral(-1, "{0} set last error : {1}", value?"SetWindowsHookEx":"UnhookWindowsHookEx", Marshal.GetLastWin32Error());
			return result;
		}

		public bool acitvateHook()
		{
			return activate(true);
		}

		public bool deactivateHook()
		{
			return activate(false);
		}

		IntPtr hookProc(int code, IntPtr wParam, ref KBDLLHOOKSTRUCT info)
		{
			IntPtr result = sdk.MathExtension.toIntPtr(0);
			UInt64 msg = sdk.PointerExtension.toUInt64(wParam);
			UInt32 key = info.vkCode;
			bool handled = false;

			if (code >= 0)
			{
				Profile.printGeneral(3, "GlobalKeyHooker.msg - 0x{0:X8}", msg);

				switch(msg)
				{
				case User32.WM_KEYDOWN:
					handled = onKeyDown(key);
					break;
				case User32.WM_SYSKEYDOWN:
					handled = onSysKeyDown(key);
					break;
				case User32.WM_KEYUP:
					handled = onKeyUp(key);
					break;
				case User32.WM_SYSKEYUP:
					handled = onSysKeyUp(key);
					break;
				default:
					break;
				}
			}

			if (handled)
			{
				result = sdk.MathExtension.toIntPtr(sdk.BOOLExtension.toInt(ref handled));
			}
			else
			{
				result = User32.CallNextHookEx(_hookHandle, code, wParam, ref info);
			}
			return result;
		}

		bool onKeyDown(uint vkey)
		{
			bool handled = false;

			switch (vkey)
			{
				case VK_PRINT:		handled = true;	break;
				case VK_SNAPSHOT:	handled = true;	break;
			}

			Profile.printGeneral(3, "GlobalKeyHooker.onKeyDown    - vkey: 0x{0:X2} handled: {1}", (byte)vkey, handled);

			return handled;
		}
		bool onSysKeyDown(uint vkey)
		{
			bool handled = false;

			switch (vkey)
			{
				case VK_PRINT:		handled = true;	break;
				case VK_SNAPSHOT:	handled = true;	break;
			}

			Profile.printGeneral(3, "GlobalKeyHooker.onSysKeyDown - vkey: 0x{0:X2} handled: {1}", (byte)vkey, handled);

			return handled;
		}
		bool onKeyUp(uint vkey)
		{
			bool handled = false;

			switch (vkey)
			{
				case VK_PRINT:		handled = true;	break;
				case VK_SNAPSHOT:	handled = true;	break;
			}
			Profile.printGeneral(3, "GlobalKeyHooker.onKeyUp      - vkey: 0x{0:X2} handled: {1}", (byte)vkey, handled);

			return handled;
		}
		bool onSysKeyUp(uint vkey)
		{
			bool handled = false;

			switch (vkey)
			{
				case VK_PRINT:		handled = true;	break;
				case VK_SNAPSHOT:	handled = true;	break;
			}
			Profile.printGeneral(3, "GlobalKeyHooker.onSysKeyUp   - vkey: 0x{0:X2} handled: {1}", (byte)vkey, handled);

			return handled;
		}

		// properties
		public bool Enabled
		{
			get => (bool)(sdk.BOOL)sdk.InterlockedExtension.read(ref _enabled);
			set => sdk.InterlockedExtension.exchange(ref _enabled, (int)(sdk.BOOL)value);
		}
	}
}
