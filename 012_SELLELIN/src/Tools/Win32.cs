/*
 * P/Invoke wrappers around user32 used to find other top-level windows by title and to restore or
 * activate one. Titles are split on ':' and '\\' into at most three parts (window name, appliance
 * name, project name) and compared with the given criteria. EnumWindows calls back once for each
 * top-level window. Since the callbacks receive no criteria, the criteria and the result travel
 * through static fields, and both public searches hold one lock for the whole enumeration.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace SELLELIN.Tools
{
    public class Win32
    {
		// Declare APIs used in this class.
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr EnumWindows(EnumWindowsCallbackDelegate enumWindowsCallback, int lParam);

		/// <summary>
		/// Copies at most nMaxCount minus one characters plus a terminator, so with 80 the
		/// callbacks see at most 79 title characters.
		/// </summary>
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern int GetWindowText(IntPtr hWnd, StringBuilder title, int nMaxCount);

		//Constants for ShowWindow() 
		public const int SW_SHOWMINIMIZED = 2;
		public const int SW_RESTORE = 9;

        // Class for defining x,y position
        // of a window.
		[StructLayout(LayoutKind.Sequential)]
		public struct POINTAPI
		{
            public int x;
            public int y;
		}

        // Class for defining window rectangle.
		[StructLayout(LayoutKind.Sequential)]
		public struct RECT
		{
			public int left;
			public int top;
			public int right;
			public int bottom;
		}

        // Class for defining window placement and
        // show state.
		[StructLayout(LayoutKind.Sequential)]
		public struct WINDOWPLACEMENT
		{
			/// <summary>
			/// Must hold the structure's size before GetWindowPlacement is called, as the
			/// bring-to-front callback does.
			/// </summary>
			public int length;
			public int flags;
			public int showCmd;
			public POINTAPI ptMinPosition;
			public POINTAPI ptMaxPosition;
			public RECT rcNormalPosition;
		}

        // Declare the EnumWindows callback function.
		public delegate bool EnumWindowsCallbackDelegate(IntPtr hWnd, int lParam);

		// Declare the ShowWindow function.
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        // Declare the SetForegroundWindow function.
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        // Declare the GetWindowPlacement function.
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool GetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl);

		/// <summary>
		/// Criteria for the current enumeration; only meaningful while enumWindowsLock is held.
		/// </summary>
		static string m_windowName;
        static string m_myTitle;
		static bool m_titleFound;
		static string[] m_windowNames;
		static string m_applianceName;
		static string m_projectName;

        public static bool IsWindowPresent(string myTitle, string applianceName, string projectName, params string[] windowNames)
        {
            lock (enumWindowsLock)
            {
                m_titleFound = false;
                m_myTitle = myTitle;
                m_windowNames = windowNames;
                // Lowercased once here so the callback can compare the appliance part
                // case-insensitively.
                m_applianceName = applianceName == null ? null : applianceName.ToLower();
                m_projectName = projectName;
                bWindowFound = false;
                // Blocks until every window is visited or the callback returns false.
                EnumWindows(new EnumWindowsCallbackDelegate(FindWindowCallback), 0);
                if (bWindowFound == true)
                    return true;
                else
                    return false;
            }
        }

		private static bool FindWindowCallback( IntPtr hWnd, int lParam )
		{
			StringBuilder text = new StringBuilder( 80 );
			GetWindowText( hWnd, text, 80 );
            string title = text.ToString();

            // The first window titled exactly myTitle is passed over once; a second window with
            // the same title goes on to the name checks.
            if (m_myTitle != null && m_titleFound == false && title == m_myTitle)
            {
                m_titleFound = true;
                return true;
            }

			// With a limit of 3, later separators stay in the last part: "Tool 2: Lab \ Plan: B"
			// gives "Tool 2", " Lab " and " Plan: B". The last space-separated word of the first
			// part is then cut off, so "Tool 2" is compared as "Tool".
			string[] windowNameParts = title.Split(new char[] {':','\\'}, 3);
			string windowName = windowNameParts[0];
			int space = windowName.LastIndexOf(' ');
			if( space != -1 )
				windowName = windowName.Substring(0, space);

			foreach (string wName in m_windowNames)
			{
				if (windowNameParts.Length >= 1)
				{
					if (windowName == wName)
					{
						// A null or empty appliance or project skips that check; the appliance
						// part is trimmed and lowercased, while the project part is only trimmed
						// and must match exactly.
						if( String.IsNullOrEmpty(m_applianceName) ||
							(windowNameParts.Length >= 2 && windowNameParts[1].Trim().ToLower() == m_applianceName) )
						{
							if( String.IsNullOrEmpty(m_projectName) ||
								(windowNameParts.Length >= 3 && windowNameParts[2].Trim() == m_projectName) )
							{
								// Found the window
								bWindowFound = true;
								// Returning false ends EnumWindows after the first match.
								return false; 			                    
							}
						}
					}
				}
			}
			return true;
        }

		/// <summary>
		/// Uses prefix matching instead: the first part need only start with windowName and the
		/// appliance part with applianceName, and no window is passed over by title.
		/// </summary>
		public static bool BringWindowToFront(string windowName, string applianceName, string projectName)
		{
		    lock (enumWindowsLock)
		    {
		        m_windowName = windowName;
		        m_applianceName = applianceName == null ? null : applianceName.ToLower();
		        m_projectName = projectName;
		        bWindowFound = false;
		        EnumWindows(new EnumWindowsCallbackDelegate(EnumWindowsCallback), 0);
		        if (bWindowFound == true)
		            return true;
		        else
		            return false;
		    }
		}

		private static bool EnumWindowsCallback( IntPtr hWnd, int lParam )
		{
			StringBuilder text = new StringBuilder( 80 );
			GetWindowText( hWnd, text, 80 );

			string[] windowNameParts = text.ToString().Split(new char[] {':','\\'}, 3);
			if (windowNameParts.Length >= 1)
			{
				if( windowNameParts[0].StartsWith(m_windowName))
				{
					if( String.IsNullOrEmpty(m_applianceName) ||
						(windowNameParts.Length >= 2 &&  windowNameParts[1].Trim().ToLower().StartsWith(m_applianceName)) )
					{
						if( String.IsNullOrEmpty(m_projectName) ||
							(windowNameParts.Length >= 3 && windowNameParts[2].Trim() == m_projectName) )
						{
							// Found the window
							bWindowFound = true;
							WINDOWPLACEMENT placement = new WINDOWPLACEMENT();
							placement.length = Marshal.SizeOf(placement);
							GetWindowPlacement( hWnd, ref placement );
							// A minimized window is restored; any other is only brought to the
							// foreground.
							if (placement.showCmd == SW_SHOWMINIMIZED)
							{
                                // Unminimize the window.
								ShowWindow( hWnd, SW_RESTORE );
							}
							else
							{
                                // Just bring the window to the front.
								SetForegroundWindow( hWnd );
							}
							return false; 			                    
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Serializes the two searches, which share the static criteria and bWindowFound.
		/// </summary>
		static object enumWindowsLock = new object();
		/// <summary>
		/// Set by a callback when a window matches, and read after EnumWindows returns.
		/// </summary>
		static bool bWindowFound = false;
	}

}
