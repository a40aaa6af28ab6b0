using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SELLELIN.Tools
{
    /// <summary>
    /// Library for interop. 
    /// </summary>
    public class Win32
    {

        /// <summary>
        /// Win32 Api for enumerating windows.
        /// </summary>
        /// <param name="enumWindowsCallback">The Windows Callback.</param>
        /// <param name="lParam">The Input bytes.</param>
        /// <returns>Flags indicating success.</returns>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr EnumWindows(EnumWindowsCallbackDelegate enumWindowsCallback, Int32 lParam);

        /// <summary>
        /// Return true to continue enumeration, false to stop it.
        /// </summary>
        public delegate bool EnumWindowsCallbackDelegate(IntPtr hWnd, int lParam);

        /// <summary>
        /// Win32 Api.
        /// </summary>
        /// <param name="hWnd">The Handle.</param>
        /// <param name="title">The Title Buffer.</param>
        /// <param name="nMaxCount">The Size of the tile buffer.</param>
        /// <returns>Flags indicating success.</returns>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int GetWindowText(IntPtr hWnd, StringBuilder title, int nMaxCount);

        /// <summary>
        /// Win32 show-state values, compared against WINDOWPLACEMENT.showCmd and passed to
        /// ShowWindow.
        /// </summary>
        public const int SW_SHOWMINIMIZED = 2;
        public const int SW_RESTORE = 9;

        public struct POINTAPI
        {
            public int x;
            public int y;
        }

        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        /// <summary>
        /// Field order and sizes must match the native WINDOWPLACEMENT, since it is marshalled by
        /// layout; 11 ints make 44 bytes.
        /// </summary>
        public struct WINDOWPLACEMENT
        {
            public int length;
            public int flags;
            public int showCmd;
            public POINTAPI ptMinPosition;
            public POINTAPI ptMaxPosition;
            public RECT rcNormalPosition;
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern Boolean SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern Boolean GetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl);

        /// <summary>
        /// The search criteria live in statics because the enumeration callback receives only a
        /// handle and an int. Both searches share them, so they are read and written only under
        /// enumWindowsLock.
        /// </summary>
        static string m_windowName;
        static string m_myTitle;

        static bool m_titleFound = false;
        static string[] m_windowNames;
        static string m_applianceName;
        static string m_projectName;

        /// <summary>
        /// Checks that a StandAppWin32 is present. Looks for a window with a title based on a number of
        /// strings, one for the window name, one for the instance name and one for the node name.
        /// </summary>
        /// <param name="myTitle">string name of this application window 
        ///                                      (usually the caption name)</param>
        /// <param name="applianceName">Appliance name</param>
        /// <param name="projectName">Project name</param>
        /// <param name="windowNames">parameter array of window nomenclature</param>
        /// <returns>True if a matching window was found.</returns>
        public static bool IsWindowPresent(string myTitle, string applianceName, string projectName, params string[] windowNames)
        {
            lock (enumWindowsLock)
            {
                m_titleFound = false;
                m_myTitle = myTitle;
                m_windowNames = windowNames;
                // The appliance name is lowercased here and the window side in the callback, so
                // that comparison ignores case. Project names compare case-sensitively.
                m_applianceName = applianceName != null ? applianceName.ToLower() : null;
                m_projectName = projectName;
                bWindowFound = false;
                // EnumWindows calls the callback on this thread before returning, so bWindowFound
                // holds the final result here.
                EnumWindows(FindWindowCallback, 0);
                return bWindowFound;
            }
        }

        /// <summary>
        /// Windows call back routine.
        /// </summary>
        /// <param name="hWnd">The Handle.</param>
        /// <param name="lParam">The Input Bytes.</param>
        /// <returns>False if the window was found.</returns>
        private static bool FindWindowCallback(IntPtr hWnd, int lParam)
        {

            // Titles are read into an 80-character buffer, so only their first 79 characters are
            // compared.
            System.Text.StringBuilder str = new System.Text.StringBuilder(80);
            GetWindowText(hWnd, str, 80);
            string strWindow = str.ToString();
            // The first window whose title equals myTitle exactly is passed over, so this
            // application's own window is not taken as the match. A later window with the same
            // title is still tested below.
            if (m_myTitle != null && !m_titleFound &&
                strWindow == m_myTitle)
            {
                m_titleFound = true;
                return true;
            }
            // Splits into at most three parts on ':' or '\', and the third part keeps any further
            // separators. "Viewer 2:Box1:ProjA" gives "Viewer 2", "Box1" and "ProjA".
            string[] strWindowParts = strWindow.Split(new char[] { ':', '\\' }, 3);
            // For a StandAppWin32, the strWindowParts 
            // fields should be [0] = window name/instance name/node name, 
            //                   [1] = appliance name,
            //                   [2] = project name
            string strWindowNamePart = strWindowParts[0];
            // Drops the last space-separated word, so "Viewer 2" compares as "Viewer". A part
            // without a space is compared whole.
            int idxDigit = strWindowNamePart.LastIndexOf(' ');
            if (idxDigit != -1)
            {
                strWindowNamePart = strWindowNamePart.Substring(0, idxDigit);
            }
            foreach (string strWindowName in m_windowNames)
            {
                if (strWindowParts.Length >= 1 &&
                    strWindowNamePart == strWindowName)
                {
                    // A null or empty appliance or project name matches any window. Otherwise that
                    // part must be present and equal after trimming.
                    if (string.IsNullOrEmpty(m_applianceName) ||
                        (strWindowParts.Length >= 2 &&
                            strWindowParts[1].Trim().ToLower() == m_applianceName))
                    {
                        if (string.IsNullOrEmpty(m_projectName) ||
                            (strWindowParts.Length >= 3 &&
                            strWindowParts[2].Trim() == m_projectName))
                        {
                            bWindowFound = true;
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Bring the specified window to front.
        /// </summary>
        /// <param name="windowName">The start of the Window Name.</param>
        /// <param name="applianceName">The Appliance.</param>
        /// <param name="projectName">The Project.</param>
        /// <returns>True if a matching window was found.</returns>
        public static bool BringWindowToFront(string windowName, string applianceName, string projectName)
        {
            // Unlike IsWindowPresent, the first title part only has to start with windowName, and
            // no own-window title is skipped.
            lock (enumWindowsLock)
            {
                m_windowName = windowName;
                m_applianceName = applianceName != null ? applianceName.ToLower() : null;
                m_projectName = projectName;
                bWindowFound = false;
                EnumWindows(EnumWindowsCallback, 0);
                return bWindowFound;
            }
        }

        /// <summary>
        /// The Windows call back routine.
        /// </summary>
        /// <param name="hWnd">The Window Handle.</param>
        /// <param name="lParam">The Input byte.</param>
        /// <returns>False if the window was found.</returns>
        private static bool EnumWindowsCallback(IntPtr hWnd, int lParam)
        {
            System.Text.StringBuilder str = new System.Text.StringBuilder(80);
            GetWindowText(hWnd, str, 80);
            string strWindow = str.ToString();
            string[] strWindowParts = strWindow.Split(new char[] { ':', '\\' }, 3);
            // For a StandAppWin32, the strWindowParts 
            // fields should be [0] = window name/instance name/node name, 
            //                   [1] = appliance name,
            //                   [2] = project name
            if (strWindowParts.Length >= 1 &&
                strWindowParts[0].StartsWith(m_windowName))
            {
                if (string.IsNullOrEmpty(m_applianceName) ||
                    (strWindowParts.Length >= 2 &&
                        strWindowParts[1].Trim().ToLower() == m_applianceName))
                {
                    if (string.IsNullOrEmpty(m_projectName) ||
                        (strWindowParts.Length >= 3 &&
                        strWindowParts[2].Trim() == m_projectName))
                    {
                        // Window found, bring it up 
                        bWindowFound = true;
                        WINDOWPLACEMENT placement;
                        placement = new WINDOWPLACEMENT();
                        // GetWindowPlacement requires length to hold the struct size before the
                        // call.
                        placement.length = Marshal.SizeOf(placement);
                        GetWindowPlacement(hWnd, ref placement);
                        // A minimized window is restored, which also activates it. Any other
                        // window is only brought to the foreground.
                        if (placement.showCmd == SW_SHOWMINIMIZED)
                        {
                            ShowWindow(hWnd, SW_RESTORE);
                        }
                        else
                        {
                            SetForegroundWindow(hWnd);
                        }
                        // Stops at the first match; later matching windows are left alone.
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// The Object used to lock the Window Enum operations.
        /// </summary>
        private static object enumWindowsLock = new object();

        /// <summary>
        /// Indicate if the window was found.
        /// </summary>
        private static bool bWindowFound = false;


    }
}
