/*
 * Starts a VI file through the shell, finds its top-level window by title and embeds that window
 * in a Windows Forms panel as a borderless child. The constructor checks the file and calls
 * OpenVI. AddVI2Panel then polls for the window, reparents it, sizes it to the panel and strips
 * its caption and sizing frame. ResizeControl repeats these steps when the panel changes size, and
 * CloseVI posts a close request. Every step works on the handle kept in viWindowHandle.
 */
namespace LV2CSharp
{
    using System;
    using System.IO;
    using System.Diagnostics;
    using System.Threading;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    /// <summary>
    /// 用户API类
    /// </summary>
    public class LV2CSharp
    {
        /// <summary>
        /// WS_CAPTION and WS_THICKFRAME are the Win32 style bits 0xC00000 and 0x40000; both are
        /// cleared from the embedded window's style to drop its title bar and sizing border.
        /// </summary>
        private const uint WS_CAPTION = 12582912;
        public const uint WS_SYSMENU = 524288;
        public const uint WS_THICKFRAME = 262144;
        private const int WS_EX_DLGMODALFRAME = 1;
        private const int WS_EX_WINDOWEDGE = 256;
        public const uint WS_SIZEBOX = 262144;
        /// <summary>
        /// Handle of the VI window, set by FindWindow in OpenVI and AddVI2Panel or by the property
        /// setter; it stays zero until a window is found, and the other methods act on whatever it
        /// holds.
        /// </summary>
        private IntPtr viWindowHandle;
        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        [DllImport("User32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
        private static extern bool MoveWindow(IntPtr hWnd, int x, int y, int cx, int cy, bool repaint);

        [DllImport("user32.dll")]
        public static extern int FindWindow(string lpClassName, string lpWindowName);
        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        private static readonly int GWL_STYLE = -16;
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool UpdateWindow(IntPtr hWnd);
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool IsWindow(IntPtr hWnd);
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool IsWindowVisible(IntPtr hWnd);
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool IsWindowEnabled(IntPtr hWnd);
        [DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
        private const uint WM_CLOSE = 0x0010;
        private string viPath = string.Empty;
        private string viName = string.Empty;
        /// <summary>
        /// 创建LV类对象
        /// </summary>
        /// <param name="VIPath"></param>
        public LV2CSharp(string VIPath)
        {
            try
            {
                viPath = VIPath;
                // The title searched for is the file name without its extension plus ".vi", so
                // "C:\tests\Demo.vi" gives "Demo.vi"; FindWindow needs the window title to match
                // this exactly.
                viName = Path.GetFileNameWithoutExtension(viPath) + ".vi";
                if (File.Exists(VIPath))
                {
                    OpenVI();
                }
                else
                {
                    throw new Exception("VI 文件不存在");
                }
            }
            catch (Exception error)
            {
                // Any failure, including the missing-file case, comes back out as a plain
                // Exception carrying only the inner message.
                throw new Exception(error.Message);
            }
        }
        /// <summary>
        /// 刷新VI界面状态
        /// </summary>
        public void UpdateWindowVI()
        {
            try
            {
                UpdateWindow(viWindowHandle);
            }
            catch (Exception error)
            {
                throw new Exception(error.Message);
            }
        }
        /// <summary>
        /// 获取VI路径
        /// </summary>
        public string VIPath
        {
            get
            {
                return viPath;
            }
        }
        /// <summary>
        /// 获取VI名字
        /// </summary>
        public string VIName
        {
            get
            {
                return viName;
            }
        }
        /// <summary>
        /// 获取VI窗口句柄
        /// </summary>
        public IntPtr VIWindowHandle
        {
            get
            {
                return viWindowHandle;
            }
            set
            {
                viWindowHandle = value;
            }
        }
        /// <summary>
        /// 添加VI到CS
        /// </summary>
        public void AddVI2Panel(Panel CSharpPanel)
        {
            try
            {
                int spinCount = 0;

                viWindowHandle = (IntPtr)FindWindow(null, viName);
                // Keeps searching until the handle is nonzero, still a window and visible; each
                // retry sleeps 200 ms, so 200 retries wait about 40 seconds in all before giving
                // up.
                while (spinCount < 200 && (viWindowHandle == IntPtr.Zero || !IsWindow(viWindowHandle) || !IsWindowVisible(viWindowHandle)))
                {
                    Thread.Sleep(200);
                    viWindowHandle = (IntPtr)FindWindow(null, viName);
                    spinCount++;
                }
                if (spinCount >= 200)
                {
                    throw new Exception(viName + "启动失败");
                }
                Thread.Sleep(100);
                SetParent(viWindowHandle, CSharpPanel.Handle);
                MoveWindow(viWindowHandle, 0, 0, CSharpPanel.Width, CSharpPanel.Height, true);
                int oldStyle = GetWindowLong(viWindowHandle, GWL_STYLE);
                // AND with the inverted mask clears only the caption and frame bits and keeps all
                // other style bits; for example 0x00CF0000 becomes 0x000B0000.
                int newStyle = oldStyle & ~(int)(WS_THICKFRAME | WS_CAPTION); //无边框无标题
                SetWindowLong(viWindowHandle, GWL_STYLE, newStyle);
            }
            catch (Exception error)
            {
                throw new Exception(error.Message);
            }
        }
        /// <summary>
        /// 调整CS界面VI的大小
        /// </summary>
        /// <param name="CSharpPanel"></param>
        public void ResizeControl(Panel CSharpPanel)
        {
            try
            {
                // Repeats the AddVI2Panel steps without the search, so viWindowHandle must already
                // be set; each call applies the panel's current Width and Height.
                SetParent(viWindowHandle, CSharpPanel.Handle);
                MoveWindow(viWindowHandle, 0, 0, CSharpPanel.Width, CSharpPanel.Height, true);
                int oldStyle = GetWindowLong(viWindowHandle, GWL_STYLE);
                int newStyle = oldStyle & ~(int)(WS_THICKFRAME | WS_CAPTION); //无边框无标题
                SetWindowLong(viWindowHandle, GWL_STYLE, newStyle);

            }
            catch (Exception error)
            {
                throw new Exception("缩放界面失败:" + error.Message);
            }
        }

        /// <summary>
        /// 关闭VI
        /// </summary>
        public void CloseVI()
        {
            try
            {
                // PostMessage queues WM_CLOSE and returns at once, without waiting for the window
                // to close.
                PostMessage(viWindowHandle, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
            }
            catch (Exception error)
            {
                throw new Exception("关闭VI失败:" + error.Message);
            }
        }

        /// <summary>
        /// 打开VI
        /// </summary>
        private void OpenVI()
        {
            try
            {
                viWindowHandle = (IntPtr)FindWindow(null, viName);
                // If a window with the same title is already open, it is reused and the file is
                // not started again.
                if (viWindowHandle == IntPtr.Zero)
                {
                    // Process.Start passes the path to the shell, which opens it with the program
                    // linked to the file type; the 500 ms sleep gives that program a head start,
                    // and AddVI2Panel does its own polling after it.
                    Process.Start(viPath);
                    Thread.Sleep(500);
                }
            }
            catch (Exception error)
            {
                throw new Exception("打开VI失败:" + error.Message);
            }

        }

    }
}
