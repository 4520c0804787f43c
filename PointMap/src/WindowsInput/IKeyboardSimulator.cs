using System.Collections.Generic;
using PointMap.WindowsInput.Native;

namespace PointMap.WindowsInput
{
	public interface IKeyboardSimulator
	{
		void KeyDown(VirtualKeyCode keyCode);
		void KeyPress(VirtualKeyCode keyCode);
		void KeyUp(VirtualKeyCode keyCode);
		/// <summary>
		/// Overloads accept one or many modifiers combined with one or many keys.
		/// </summary>
		void ModifiedKeyStroke(IEnumerable<VirtualKeyCode> modifierKeyCodes, IEnumerable<VirtualKeyCode> keyCodes);
		void ModifiedKeyStroke(IEnumerable<VirtualKeyCode> modifierKeyCodes, VirtualKeyCode keyCode);
		void ModifiedKeyStroke(VirtualKeyCode modifierKey, IEnumerable<VirtualKeyCode> keyCodes);
		void ModifiedKeyStroke(VirtualKeyCode modifierKeyCode, VirtualKeyCode keyCode);

		void TextEntry(string text);
	}
}
