/*
 * Wraps a window's Win32 system menu so that items can be grayed, re-enabled or removed by command
 * ID. The menu handle comes from GetSystemMenu with bRevert false and is cached in m_hMenu on
 * first use by EnableMenuItem or DeleteMenuItem. Reset asks Windows to restore the default menu;
 * that call returns a null handle, so the next operation fetches the handle again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;

namespace Com.Pelvitia.PC.TouchMemo
{
    public class SystemMenu
    {
        [Flags]
        private enum MenuFlags : int
        {
            /// <summary>
            /// MF_BYCOMMAND and MF_ENABLED are both zero, so passing MF_BYCOMMAND alone re-enables
            /// an item identified by its command ID.
            /// </summary>
            MF_BYCOMMAND = 0x00000000,
            MF_BYPOSITION = 0x00000400,
            MF_ENABLED = 0x00000000,
            MF_GRAYED = 0x00000001,
            MF_DISABLED = 0x00000002
        }

        public enum SystemMenuCommand : int
        {
            SC_SIZE = 0xF000,
            SC_MOVE = 0xF010,
            SC_MINIMIZE = 0xF020,
            SC_MAXIMIZE = 0xF030,
            SC_NEXTWINDOW = 0xF040,
            SC_PREVWINDOW = 0xF050,
            SC_CLOSE = 0xF060,
            SC_VSCROLL = 0xF070,
            SC_HSCROLL = 0xF080,
            SC_MOUSEMENU = 0xF090,
            SC_KEYMENU = 0xF100,
            SC_ARRANGE = 0xF110,
            SC_RESTORE = 0xF120,
            SC_TASKLIST = 0xF130,
            SC_SCREENSAVE = 0xF140,
            SC_HOTKEY = 0xF150,
            SC_DEFAULT = 0xF160,
            SC_MONITORPOWER = 0xF170,
            SC_CONTEXTHELP = 0xF180,
            SC_SEPARATOR = 0xF00F,
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern bool EnableMenuItem(IntPtr hMenu, SystemMenuCommand uIDEnableItem, MenuFlags uEnable);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern bool DeleteMenu(IntPtr hMenu, SystemMenuCommand uPosition, MenuFlags uFlags);

        private IntPtr m_hMenu;
        private IntPtr m_hWindow;

        /// <summary>
        /// Only stores the window handle; no menu call happens until one of the methods is used.
        /// </summary>
        public SystemMenu(IntPtr hWindow)
        {
            m_hWindow = hWindow;
        }

        public void EnableMenuItem(SystemMenuCommand item, bool enabled)
        {
            if (m_hMenu == IntPtr.Zero)
            {
                m_hMenu = GetSystemMenu(m_hWindow, false);
            }

            if (m_hMenu != IntPtr.Zero)
            {
                if (enabled)
                {
                    EnableMenuItem(m_hMenu, item, MenuFlags.MF_BYCOMMAND);
                }
                else
                {
                    // Because MF_BYCOMMAND is zero, MF_GRAYED alone still identifies the item by
                    // its command ID.
                    EnableMenuItem(m_hMenu, item, MenuFlags.MF_GRAYED);
                }
            }
        }

        public bool DeleteMenuItem(SystemMenuCommand item)
        {
            if (m_hMenu == IntPtr.Zero)
            {
                m_hMenu = GetSystemMenu(m_hWindow, false);
            }

            // The && short-circuits, so DeleteMenu is not called when no handle could be obtained,
            // and false is returned.
            return (m_hMenu != IntPtr.Zero && DeleteMenu(m_hMenu, item, MenuFlags.MF_BYCOMMAND));
        }

        public void Reset()
        {
            m_hMenu = GetSystemMenu(m_hWindow, true);
        }
    }
}
