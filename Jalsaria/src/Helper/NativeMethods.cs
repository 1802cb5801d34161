/*
 * Declares Win32 calls that find another program's windows, read their class names and set their
 * text, plus two functions from a bundled library that report the type and count of attached
 * devices.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Jalsaria.Helper
{
    /// <summary>
    /// 常用API函数(使用在获取数据之类)
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Windows message that replaces a window's text with the string passed as lParam.
        /// </summary>
        internal const int WM_SETTEXT = 0x000C;

        /// <summary>
        /// 获取SKSB类型
        /// </summary>
        /// <returns>返回设备类型</returns>
        [DllImport(@"Lib\GetSKSB.dll")]
        internal static extern int GetSKSBType();

        /// <summary>
        /// 获取SKSB数量
        /// </summary>
        [DllImport(@"Lib\GetSKSB.dll")]
        internal static extern IntPtr GetSKSBCount();

        [DllImport("gdi32.dll")]
        internal static extern bool DeleteObject(IntPtr hObject);

        [DllImport("user32.dll", CharSet = CharSet.Auto, BestFitMapping = false)]
        internal static extern IntPtr FindWindow(
            string lpClassName,
            string lpWindowName);

        /// <summary>
        /// Searches only direct children of hwndParent, starting after hwndChildAfter; a null class
        /// or caption matches any value.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, BestFitMapping = false)]
        internal static extern IntPtr FindWindowEx(
            IntPtr hwndParent,
            IntPtr hwndChildAfter,
            string lpszClass,
            string lpszWindow);

        /// <summary>
        /// Fixed to Ansi so lParam is marshalled as a code-page string, matching the A form of
        /// SendMessage.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Ansi, BestFitMapping = false)]
        internal static extern int SendMessageA(
            IntPtr hwnd,
            int wMsg,
            IntPtr wParam,
            string lParam);

        /// <summary>
        /// 后者为枚举类型
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        internal static extern IntPtr GetWindow
            (IntPtr hWnd, GetWindow_Cmd uCmd);
        /// <summary>
        /// 枚举
        /// </summary>
        internal enum GetWindow_Cmd : uint
        {
            /// <summary>
            /// Values equal the Win32 GW_ constants, so they pass straight through to GetWindow.
            /// </summary>
            GW_HWNDFIRST = 0,
            GW_HWNDLAST = 1,
            GW_HWNDNEXT = 2,
            GW_HWNDPREV = 3,
            GW_OWNER = 4,
            GW_CHILD = 5,
            GW_ENABLEDPOPUP = 6
        }

        /// <summary>
        /// nMaxCount is the buffer size in characters; the result is the number of characters
        /// copied, or 0 on failure, with the error kept for Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto,
            SetLastError = true, BestFitMapping = false)]
        internal static extern Int32 GetClassName(IntPtr hWnd,
            StringBuilder lpClassName, Int32 nMaxCount);
        /// <summary>
        /// 非托管代 检测计算机是否已接入网络
        /// </summary>
        [DllImport("winInet.dll ")]
        internal  static extern bool InternetGetConnectedState(ref int Flag, int dwReserved);
    }
}
