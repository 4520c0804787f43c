using System;
using System.Runtime.InteropServices;
using PointMap.WindowsInput.Native;

namespace PointMap.WindowsInput.Native
{
    /// <summary>
    /// Functions exported from native Windows DLLs.
    /// </summary>
    public static class NativeMethods
    {
        /// <remarks>
        /// See MSDN documentation for
        /// <a href="http://msdn.microsoft.com/library/windows/desktop/ms646310.aspx">
        /// SendInput function</a>.
        /// </remarks>
        [DllImport("user32.dll", SetLastError = true)]
        internal static extern uint SendInput(uint numberOfInputs, INPUT[] inputs, int sizeOfInputStructure);
        
        /// <summary>
        /// Determines whether a key is up or down at the time the function is called, and whether the key was pressed after a previous call to <see cref="NativeMethods.GetAsyncKeyState"/>.
        /// </summary>
        /// <param name="virtualKeyCode"></param>
        /// <returns>If the function succeeds, the return value specifies whether the key was pressed since the last call to <see cref="NativeMethods.GetAsyncKeyState"/>, and whether the key is currently up or down. If the most significant bit is set, the key is down, and if the least significant bit is set, the key was pressed after the previous call to <see cref="NativeMethods.GetAsyncKeyState"/>.</returns>
        /// <remarks>
        /// See MSDN documentation for
        /// <a href="http://msdn.microsoft.com/en-us/library/windows/desktop/ms646293.aspx">
        /// GetAsyncKeyState.
        /// </a>
        /// </remarks>
        [DllImport("user32.dll", SetLastError = true)]
        internal static extern short GetAsyncKeyState(ushort virtualKeyCode);

        /// <summary>
        /// The GetKeyState function retrieves the status of the specified virtual key. The status specifies whether the key is up, down, or toggled (on, off alternating each time the key is pressed).
        /// </summary>
        /// <param name="virtualKeyCode"></param>
        /// <returns>The return value specifies the status of the specified virtual key, as follows:
        /// 
        /// If the high-order bit is 1, the key is down; otherwise, it is up.
        /// 
        /// If the low-order bit is 1, the key is toggled. A key, such as the CAPS LOCK key, is toggled if it is turned on. The key is off and untoggled if the low-order bit is 0. A toggle key's indicator light (if any) on the keyboard will be on when the key is toggled, and off when the key is untoggled.</returns>
        /// <remarks>
        /// The key status returned from this function changes as a thread reads key messages from its message queue. The status does not reflect the interrupt-level state associated with the hardware. Use the GetAsyncKeyState function to retrieve that information.
        /// </remarks>
        [DllImport("user32.dll", SetLastError = true)]
        internal static extern short GetKeyState(ushort virtualKeyCode);

        /// <summary>
        /// The returned value is meant for the ExtraInfo fields of KEYBDINPUT and MOUSEINPUT. This
        /// import has no SetLastError, unlike the others, so Marshal.GetLastWin32Error tells
        /// nothing about this call.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern System.IntPtr GetMessageExtraInfo();
    }
}
