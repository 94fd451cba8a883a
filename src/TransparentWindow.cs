/*
 * Turns the active player window on Windows into a borderless, topmost overlay through user32 and
 * DWM calls. Clicks pass through the window except over a toolbar rectangle in its top-left
 * corner. OnEnable captures the window's rectangle and style, extends the DWM frame over the
 * client area and positions the window by the chosen anchor. OnDisable writes the saved style and
 * position back. Update re-tests the cursor every frame and changes window styles only when the
 * click-through state flips or a forced refresh is pending.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

public class TransparentWindow : MonoBehaviour
{
	#region Single
	public static TransparentWindow instance;
	#endregion Single

	[SerializeField]
	private Camera cameraUI;
	/// <summary>
	/// Top edge of the window. Only init copies it into yWindow, and every later position call
	/// reuses that value.
	/// </summary>
	[SerializeField]
	private int yWindowDefault;
	[SerializeField]
	private float _widthToolbar;	
	/// <summary>
	/// Reference width that the toolbar widths are given in. getXWindow scales them from this to
	/// the real Screen.width.
	/// </summary>
	[SerializeField]
	private float widthScreen = 1280;
	[SerializeField]
	private float heightScreen = 720;
	private float _widthToolbarGameWindow;
	private float _heightToolbar;
	private float _heightToolbarGameWindow;
	private bool _isToolbarGameWindowOpen;
	private const int GWL_STYLE = -16;		//Window styles
	private const int GWL_EXSTYLE = -20;	//Extended window styles
	private const uint WS_POPUP = 0x80000000;
	private const uint WS_VISIBLE = 0x10000000;
	private const int WS_EX_TRANSPARENT = 0x00000020;
	private const int HWND_TOPMOST = -1;
	/// <summary>
	/// Style read before the window is made borderless, and written back on disable.
	/// </summary>
	private int _gwStyle;       //GetWindowLong(hWnd, GWL_STYLE);
	private bool _isClickThrough;
	private bool _isClickThroughLast;
	/// <summary>
	/// Forces setClickThrough to reapply styles on its next run even when the state has not
	/// changed.
	/// </summary>
	private bool _isClickThroughSet;
	private bool _isInit;
	private int indexWindowAnchor;      //0 == bottomRight, 1 == topLeft, 2 == centered
	private int xWindow;
	private int yWindow;
	/// <summary>
	/// The window's original left and top, used to put it back on disable.
	/// </summary>
	private int xWindowLast;
	private int yWindowLast;

	private int widthWindow;
	private int heightWindow;		
	private int widthDesktop;
	private int heightDesktop;
	/// <summary>
	/// Handle of whichever window is active when setTransparent(true) runs. All later style and
	/// position calls target it.
	/// </summary>
	private IntPtr hWindow;
	private IntPtr hDesktop;
	private RECT rectWindow;
	private RECT rectDesktop;
	private MARGINS margins;

	[StructLayout(LayoutKind.Sequential)]
	private struct MARGINS
	{
		public int cxLeftWidth;      // width of left border that retains its size
		public int cxRightWidth;     // width of right border that retains its size
		public int cyTopHeight;      // height of top border that retains its size
		public int cyBottomHeight;   // height of bottom border that retains its size
	};

	[StructLayout(LayoutKind.Sequential)]
	public struct RECT
	{
		public int Left;        // x position of upper-left corner
		public int Top;         // y position of upper-left corner
		public int Right;       // x position of lower-right corner
		public int Bottom;      // y position of lower-right corner
	}

	[DllImport("user32.dll")]
	private static extern IntPtr GetActiveWindow();

	[DllImport("user32.dll")]
	private static extern IntPtr GetDesktopWindow();

	[DllImport("user32.dll")]
	public static extern long GetWindowRect(IntPtr hWnd, ref RECT lpRect);

	[DllImport("user32.dll")]
	public static extern int GetWindowLong(IntPtr hWnd, int index);

	//Change the window styles for a given window
	[DllImport("user32.dll")]
	private static extern int SetWindowLong(IntPtr hWnd, int nIndex, uint dwNewLong);

	[DllImport("user32.dll")]
	public static extern int SetWindowLong(IntPtr hWnd, int index, int newStyle);

	//Set up the margins of the window to get rid of the window borders (DWM)
	[DllImport("Dwmapi.dll")]
	private static extern uint DwmExtendFrameIntoClientArea(IntPtr hWnd, ref MARGINS margins);

	//When the window is created with the WS_VISIBLE flag set, use the ShowWindow function with the nCmdShow parameter to show the window.
	[DllImport("user32.dll")]
	private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

	[DllImport("user32.dll")]
	private static extern int SetLayeredWindowAttributes(IntPtr hWnd, int crKey, byte bAlpha, int dwFlags);

	[DllImport("user32.dll", EntryPoint = "SetWindowPos")]
	private static extern int SetWindowPos(IntPtr hWnd, int hwndInsertAfter, int x, int y, int cx, int cy, int uFlags);

	void Awake()
	{
		instance = this;
	}

	void OnEnable()
	{
		// _isInit lets init run only once per component, so re-enabling keeps the desktop size and
		// any values set through setWindowConfig.
		init();
		setTransparent(true);
	}

	void OnDisable()
	{
		setTransparent(false);
	}

	void Update()
	{
		setClickThrough();
	}

	void init()
	{
		if (!_isInit)
		{
			Debug.Log("[TransparentWindow] init");
			_isInit = true;
			TeltaBex.DndConfig.IS_TRANSPARENT_WINDOW = true;

			_widthToolbarGameWindow = Globals.widthToolbarGameWindowDefault;	    //Set the transparent window size depending on the open window
			_heightToolbarGameWindow = Globals.heightToolbarGameWindowDefault;
			_widthToolbar = Globals.widthToolbarDefault;
			_heightToolbar = Globals.heightToolbarDefault;
			yWindow = yWindowDefault;
			hDesktop = GetDesktopWindow();
			rectDesktop = new RECT();
			// The desktop size is read once, and getXWindow anchors against it.
			GetWindowRect(hDesktop, ref rectDesktop);
			widthDesktop = rectDesktop.Right - rectDesktop.Left;
			heightDesktop = rectDesktop.Bottom - rectDesktop.Top;
		}
	}

	/// <summary>
	/// Any index other than 0, 1 or 2 falls back to bottom-right in getXWindow.
	/// </summary>
	public void switchWindowAnchor(int index)
	{
		indexWindowAnchor = index;
		setWindowPosition();
	}

	public void setIsToolbarGameWindowOpen(bool isToolbarGameWindowOpen)
	{
		_isToolbarGameWindowOpen = isToolbarGameWindowOpen;
	}

	public void setWindowConfig(TeltaBex.ToolbarConfig toolbarConfig)
	{
		_widthToolbar = toolbarConfig.widthToolbar;
		_heightToolbar = toolbarConfig.heightToolbar;
		_widthToolbarGameWindow = toolbarConfig.widthToolbarGameWindow;
		_heightToolbarGameWindow = toolbarConfig.heightToolbarGameWindow;
	}

	private int getXWindow()
	{
		switch (indexWindowAnchor)
		{
			case 0:     //BottomRight
				// Pushes the window past the right desktop edge by the game area not used by the
				// toolbar, leaving only the toolbar visible. For example, desktop 1920,
				// Screen.width 1280, widthScreen 1280 and toolbar 300 give 1920 - 1280 + 980 =
				// 1620.
				return (int)((float)widthDesktop - (float)Screen.width + ((float)Screen.width / widthScreen) * (widthScreen - _widthToolbarGameWindow));

			case 1:     //TopLeft
				return 0;

			case 2:     //Centered
				// Half of the same offsets. With the numbers above, (1920 - 1280) / 2 + 980 / 2 =
				// 810.
				return (int)(((float)widthDesktop - (float)Screen.width) / 2.0f + ((float)Screen.width / widthScreen) * (widthScreen - _widthToolbarGameWindow) / 2.0f);

			default:
				return (int)((float)widthDesktop - (float)Screen.width + ((float)Screen.width / widthScreen) * (widthScreen - _widthToolbarGameWindow));
		}
	}

	private void setWindowPosition()
	{
		xWindow = getXWindow();
		SetWindowPos(hWindow, HWND_TOPMOST, xWindow, yWindow, widthWindow, heightWindow, 0x0060);
		// The coroutine raises _isClickThroughSet at the end of the frame, so the next Update
		// reapplies styles and position.
		setClickThrough(true);
	}

	private void setClickThrough(bool isWaitForEndofFrame = false)
	{
		if (isWaitForEndofFrame)
		{
			StartCoroutine(settingClickThrough());
			return;
		}

		if (_isToolbarGameWindowOpen)
		{
			// Unity's mouse Y counts from the bottom, so it is flipped against the window height
			// to measure the toolbar rectangle from the top-left. For example, with heightWindow
			// 720, mouse y 700 is 20 px from the top. The window takes clicks inside the rectangle
			// and passes them through outside it.
			_isClickThrough = (Input.mousePosition.x >= 0 && Input.mousePosition.x <= _widthToolbarGameWindow && (heightWindow - Input.mousePosition.y) >= 0 && (heightWindow - Input.mousePosition.y) <= _heightToolbarGameWindow) ? false : true;
		}
		else
		{
			_isClickThrough = (Input.mousePosition.x >= 0 && Input.mousePosition.x <= _widthToolbar && (heightWindow - Input.mousePosition.y) >= 0 && (heightWindow - Input.mousePosition.y) <= _heightToolbar) ? false : true;
		}

		// Win32 calls happen only on a state change or a forced refresh, not on every frame.
		if (_isClickThrough != _isClickThroughLast || _isClickThroughSet)
		{
			if (_isClickThrough)
			{
				SetWindowLong(hWindow, GWL_STYLE, WS_POPUP | WS_VISIBLE);
				// The extended style set here includes WS_EX_TRANSPARENT, which lets mouse input
				// reach the windows beneath. SetLayeredWindowAttributes keeps the window at full
				// alpha 255.
				SetWindowLong(hWindow, GWL_EXSTYLE, 0x00080000 | WS_EX_TRANSPARENT); //with transparency | WS_EX_TRANSPARENT
				SetLayeredWindowAttributes(hWindow, 0, 255, 0x00000002);
			}
			else
			{
				// Clears only the two bits set above and keeps the other extended styles, so the
				// window receives clicks again.
				SetWindowLong(hWindow, GWL_EXSTYLE, (uint)GetWindowLong(hWindow, GWL_EXSTYLE) & ~(0x00080000u | WS_EX_TRANSPARENT));
			}

			// Reasserts the topmost position and size after the style change.
			SetWindowPos(hWindow, HWND_TOPMOST, xWindow, yWindow, widthWindow, heightWindow, 0x0060);
			_isClickThroughSet = false;
			_isClickThroughLast = _isClickThrough;
		}
	}

	IEnumerator settingClickThrough()
	{
		// Waits for the end of the frame, then flags a forced refresh for the next setClickThrough
		// call from Update.
		yield return new WaitForEndOfFrame();
		_isClickThroughSet = true;
		settingClickThrough();
	}		

	private void setTransparent(bool isTransparent)
	{
		if (isTransparent)
		{
			// GetActiveWindow returns the active window attached to the calling thread's message
			// queue.
			hWindow = GetActiveWindow();
			rectWindow = new RECT();
			GetWindowRect(hWindow, ref rectWindow);
			xWindowLast = rectWindow.Left;
			yWindowLast = rectWindow.Top;
			widthWindow = rectWindow.Right - rectWindow.Left;
			heightWindow = rectWindow.Bottom - rectWindow.Top;
			_gwStyle = GetWindowLong(hWindow, GWL_STYLE);
			xWindow = getXWindow(); ;
			// A negative margin extends the DWM frame over the whole client area.
			margins = new MARGINS { cxLeftWidth = -1 };
			DwmExtendFrameIntoClientArea(hWindow, ref margins);
			SetWindowLong(hWindow, GWL_STYLE, WS_POPUP | WS_VISIBLE);		    //makes window without borders border to set the window size to desktop size
			SetWindowPos(hWindow, HWND_TOPMOST, xWindow, yWindow, widthWindow, heightWindow, 0x0060);
			setClickThrough(true);
		}
		else
		{
			// Restores the saved style and position and takes click-through off, but the window
			// stays topmost.
			SetWindowLong(hWindow, GWL_STYLE, _gwStyle);
			SetWindowLong(hWindow, GWL_EXSTYLE, (uint)GetWindowLong(hWindow, GWL_EXSTYLE) & ~(0x00080000u | WS_EX_TRANSPARENT));
			SetWindowPos(hWindow, HWND_TOPMOST, xWindowLast, yWindowLast, widthWindow, heightWindow, 0x0060);
		}
	}
}
