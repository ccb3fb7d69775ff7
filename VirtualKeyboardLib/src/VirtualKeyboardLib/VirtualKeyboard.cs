using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SecureBoardLib;
using WinApi;

namespace VirtualKeyboardLib
{
	/// <summary>
	///   Turns the boot-keyboard reports of the secure keyboard (modifier bits, a reserved byte,
	///   up to six key usages) into keystrokes injected with SendInput.
	/// </summary>
	public class VirtualKeyboard : IDisposable
	{
		private const byte UsageCapsLock = 0x39;
		private const byte UsageDelete = 0x4C;
		private const byte UsageNumLock = 0x53;

		/// <summary>
		///   Windows virtual-key codes of the modifier bits 0 to 7: left Ctrl, Shift, Alt, GUI, then
		///   the right ones.
		/// </summary>
		private static readonly ushort[] ModifierKeys = { 0xA2, 0xA0, 0xA4, 0x5B, 0xA3, 0xA1, 0xA5, 0x5C };

		/// <summary>
		///   Windows virtual-key codes of the key usages 0x04 (A) to 0x65 (Application).
		/// </summary>
		private static readonly ushort[] UsageKeys =
		{
			// A-Z
			0x41, 0x42, 0x43, 0x44, 0x45, 0x46, 0x47, 0x48, 0x49, 0x4A, 0x4B, 0x4C, 0x4D,
			0x4E, 0x4F, 0x50, 0x51, 0x52, 0x53, 0x54, 0x55, 0x56, 0x57, 0x58, 0x59, 0x5A,
			// 1-9, 0
			0x31, 0x32, 0x33, 0x34, 0x35, 0x36, 0x37, 0x38, 0x39, 0x30,
			// Enter, Escape, Backspace, Tab, Space, - = [ ] \ # ; ' ` , . /
			0x0D, 0x1B, 0x08, 0x09, 0x20, 0xBD, 0xBB, 0xDB, 0xDD, 0xDC, 0xDC, 0xBA, 0xDE, 0xC0, 0xBC, 0xBE, 0xBF,
			// Caps Lock, F1-F12
			0x14, 0x70, 0x71, 0x72, 0x73, 0x74, 0x75, 0x76, 0x77, 0x78, 0x79, 0x7A, 0x7B,
			// Print Screen, Scroll Lock, Pause, Insert, Home, Page Up, Delete, End, Page Down
			0x2C, 0x91, 0x13, 0x2D, 0x24, 0x21, 0x2E, 0x23, 0x22,
			// Right, Left, Down, Up, Num Lock, keypad / * - + Enter
			0x27, 0x25, 0x28, 0x26, 0x90, 0x6F, 0x6A, 0x6D, 0x6B, 0x0D,
			// keypad 1-9, 0, .
			0x61, 0x62, 0x63, 0x64, 0x65, 0x66, 0x67, 0x68, 0x69, 0x60, 0x6E,
			// non-US \, Application
			0xE2, 0x5D,
		};

		/// <summary>
		///   Usages sent with KEYEVENTF_EXTENDEDKEY: Insert to Up, Num Lock, keypad / and Enter,
		///   Application.
		/// </summary>
		private static readonly HashSet<byte> ExtendedUsages = new HashSet<byte>
			{ 0x49, 0x4A, 0x4B, 0x4C, 0x4D, 0x4E, 0x4F, 0x50, 0x51, 0x52, 0x53, 0x54, 0x58, 0x65 };

		private readonly SecureBoard secureBoard;

		private readonly HashSet<byte> keys = new HashSet<byte>();

		private byte modifiers;

		/// <summary>
		///   Set while the Delete of a Ctrl+Alt+Del is held; it was not injected, so its release
		///   is not either.
		/// </summary>
		private bool sasPressed;

		private IntPtr hook;

		/// <summary>
		///   Kept referenced while the hook is installed.
		/// </summary>
		private User32.WinHookProc hookProc;

		public VirtualKeyboard(SecureBoard secureBoard)
		{
			this.secureBoard = secureBoard;
		}

		/// <summary>
		///   Raised for Ctrl+Alt+Del, which is not injected.
		/// </summary>
		public event EventHandler SASEvent;

		/// <summary>
		///   Raised when Num Lock or Caps Lock toggled.
		/// </summary>
		public event EventHandler LockChangedEvent;

		public bool NumLockState { get; private set; }

		public bool CapsLockState { get; private set; }

		/// <summary>
		///   True installs a low-level keyboard hook that drops every key event not injected, so
		///   only the secure keyboard types; false removes it.
		/// </summary>
		public void BlockInput(bool block)
		{
			if (block && hook == IntPtr.Zero)
			{
				hookProc = HookProc;
				hook = User32.SetWindowsHookEx(User32.WindowsHook.WH_KEYBOARD_LL, hookProc, IntPtr.Zero, 0);
			}
			else if (!block && hook != IntPtr.Zero)
			{
				User32.UnhookWindowsHookEx(hook);
				hook = IntPtr.Zero;
				hookProc = null;
			}
		}

		public void Dispose()
		{
			ReleaseKeys();
			BlockInput(false);
		}

		/// <summary>
		///   Injects a key-up for every key and modifier still down.
		/// </summary>
		public void ReleaseKeys()
		{
			Inject(new byte[8]);
		}

		/// <summary>
		///   Compares the report with the one before and injects every key or modifier that went
		///   up or down, then marks the report handled.
		/// </summary>
		public void UpdateHidReport(byte[] report)
		{
			Inject(report);
			secureBoard.HidReportHandled();
		}

		private void Inject(byte[] report)
		{
			var inputs = new List<User32.INPUT>();
			var newModifiers = report.Length > 0 ? report[0] : (byte)0;
			var newKeys = new HashSet<byte>();
			for (var i = 2; i < report.Length && i < 8; i++)
			{
				// 0 is no key, 1 to 3 are error codes (e.g. too many keys down).
				if (report[i] >= 0x04 && report[i] - 0x04 < UsageKeys.Length)
					newKeys.Add(report[i]);
			}

			foreach (var usage in keys)
			{
				if (!newKeys.Contains(usage))
				{
					if (usage == UsageDelete && sasPressed)
						sasPressed = false;
					else
						AddKey(inputs, UsageKeys[usage - 0x04], ExtendedUsages.Contains(usage), true);
				}
			}
			for (var bit = 0; bit < 8; bit++)
			{
				if ((modifiers & ~newModifiers & (1 << bit)) != 0)
					AddKey(inputs, ModifierKeys[bit], bit >= 4, true);
			}
			for (var bit = 0; bit < 8; bit++)
			{
				if ((newModifiers & ~modifiers & (1 << bit)) != 0)
					AddKey(inputs, ModifierKeys[bit], bit >= 4, false);
			}
			var lockChanged = false;
			var sas = false;
			foreach (var usage in newKeys)
			{
				if (keys.Contains(usage))
					continue;
				// Ctrl (bit 0 or 4) and Alt (bit 2 or 6) held.
				if (usage == UsageDelete && (newModifiers & 0x11) != 0 && (newModifiers & 0x44) != 0)
				{
					sasPressed = sas = true;
					continue;
				}
				if (usage == UsageCapsLock)
				{
					CapsLockState = !CapsLockState;
					lockChanged = true;
				}
				else if (usage == UsageNumLock)
				{
					NumLockState = !NumLockState;
					lockChanged = true;
				}
				AddKey(inputs, UsageKeys[usage - 0x04], ExtendedUsages.Contains(usage), false);
			}
			modifiers = newModifiers;
			keys.Clear();
			keys.UnionWith(newKeys);

			if (inputs.Count > 0)
				User32.SendInput((uint)inputs.Count, inputs.ToArray(), Marshal.SizeOf(typeof(User32.INPUT)));
			if (lockChanged)
				LockChangedEvent?.Invoke(this, EventArgs.Empty);
			if (sas)
				SASEvent?.Invoke(this, EventArgs.Empty);
		}

		private static void AddKey(List<User32.INPUT> inputs, ushort vk, bool extended, bool up)
		{
			var flags = (extended ? User32.KeyboardInputFlags.KEYEVENTF_EXTENDEDKEY : 0) |
				(up ? User32.KeyboardInputFlags.KEYEVENTF_KEYUP : 0);
			inputs.Add(new User32.INPUT
			{
				Type = User32.InputType.INPUT_KEYBOARD,
				Keyboard = new User32.KEYBDINPUT
				{
					Vk = vk,
					Scan = (ushort)User32.MapVirtualKeyEx(vk, User32.MapVirtualKeyMapType.MAPVK_VK_TO_VSC,
						User32.GetKeyboardLayout(0)),
					Flags = flags,
				},
			});
		}

		private IntPtr HookProc(int code, UIntPtr wParam, IntPtr lParam)
		{
			if (code >= 0)
			{
				var info = (User32.KBDLLHOOKSTRUCT)Marshal.PtrToStructure(lParam, typeof(User32.KBDLLHOOKSTRUCT));
				if ((info.Flags & User32.KbdllHookFlags.LLKHF_INJECTED) == 0)
					return (IntPtr)1;
			}
			return User32.CallNextHookEx(hook, code, wParam, lParam);
		}
	}
}
