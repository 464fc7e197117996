using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Xunit;

namespace qualenix.Tests.App
{
    /// <summary>
    /// The start as a user takes it: cyroVel.exe in a process of its own (the client library keeps one
    /// session per process, and under Mono one process has one working WinForms UI thread), with a new
    /// user's home, on the display the tests run on. The window is found and closed through X11, as a
    /// window manager would close it.
    /// In the Core collection: the window is found by its title, which the main window of the desktop
    /// tests, shown in the tests' own process, has as well.
    /// </summary>
    [Collection("Core")]
    public class StartTests
    {
        [Fact]
        public void TheProgramOpensOnTheServersHostAndClosingItSavesTheWindowAndExits()
        {
            string home = Path.Combine(Path.GetTempPath(), "qualenix-start-" + Guid.NewGuid().ToString("N"));
            string ini = Path.Combine(home, ".config", "qualenix", "INI");
            Directory.CreateDirectory(ini);
            // The user has turned off the question on closing (an option of the program's own).
            System.IO.File.WriteAllText(Path.Combine(ini, "Settings.xml"),
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?><INI><SECTION name=\"PARAMS\">" +
                "<VAL name=\"При закрытии/Показывать диалог при закрытии\" value=\"False\"/></SECTION></INI>");
            var start = new ProcessStartInfo("mono", "cyroVel.exe")
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false
            };
            start.EnvironmentVariables["HOME"] = home;
            start.EnvironmentVariables.Remove("XDG_CONFIG_HOME");
            try
            {
                using (Process app = Process.Start(start))
                {
                    try
                    {
                        // The title ends with the label of the host the window has taken.
                        IntPtr window = X11.WaitForWindow(": Локальный сервер", app, TimeSpan.FromMinutes(2));
                        Assert.NotEqual(IntPtr.Zero, window);
                        X11.Close(window);
                        // The window refuses to close while it still loads its host (lockClose): it is closed
                        // again, as a user would, while it stays.
                        for (int i = 0; i < 11 && window != IntPtr.Zero && !app.WaitForExit(5000); i++)
                        {
                            window = X11.WaitForWindow(": Локальный сервер", app, TimeSpan.FromSeconds(1));
                            if (window != IntPtr.Zero) X11.Close(window);
                        }
                        Assert.True(app.WaitForExit(60000));
                        Assert.Equal(0, app.ExitCode);
                    }
                    finally
                    {
                        if (!app.HasExited) app.Kill();
                    }
                }
                string main = System.IO.File.ReadAllText(Path.Combine(ini, "form", "Main.xml"));
                Assert.Contains("<VAL name=\"ActiveHost\" value=\"000000000000001\"/>", main);
                Assert.Contains("<VAL name=\"MainNavBar.NavControl\" value=\"Проводник\"/>", main);
                Assert.Contains("<SECTION name=\"MainForm\">", main);
            }
            finally
            {
                Directory.Delete(home, true);
            }
        }

        /// <summary>The few Xlib calls that find a top-level window by its title and ask it to close.</summary>
        private static class X11
        {
            private const string Lib = "libX11.so.6";

            [DllImport(Lib)] private static extern IntPtr XOpenDisplay(IntPtr name);
            [DllImport(Lib)] private static extern int XCloseDisplay(IntPtr display);
            [DllImport(Lib)] private static extern IntPtr XDefaultRootWindow(IntPtr display);
            [DllImport(Lib)] private static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);
            [DllImport(Lib)] private static extern int XQueryTree(IntPtr display, IntPtr window, out IntPtr root, out IntPtr parent, out IntPtr children, out int count);
            [DllImport(Lib)] private static extern int XGetWindowProperty(IntPtr display, IntPtr window, IntPtr property, IntPtr offset, IntPtr length, bool delete, IntPtr type,
                out IntPtr actualType, out int actualFormat, out IntPtr items, out IntPtr bytesAfter, out IntPtr data);
            [DllImport(Lib)] private static extern int XSendEvent(IntPtr display, IntPtr window, bool propagate, IntPtr mask, ref ClientMessage e);
            [DllImport(Lib)] private static extern int XFlush(IntPtr display);
            [DllImport(Lib)] private static extern int XFree(IntPtr data);

            [StructLayout(LayoutKind.Sequential, Size = 192)]
            private struct ClientMessage
            {
                public int type;
                public IntPtr serial;
                public bool sendEvent;
                public IntPtr display;
                public IntPtr window;
                public IntPtr messageType;
                public int format;
                public IntPtr l0, l1, l2, l3, l4;
            }

            public static IntPtr WaitForWindow(string titleEnd, Process app, TimeSpan timeout)
            {
                IntPtr display = XOpenDisplay(IntPtr.Zero);
                try
                {
                    IntPtr name = XInternAtom(display, "_NET_WM_NAME", false);
                    for (var watch = Stopwatch.StartNew(); watch.Elapsed < timeout && !app.HasExited; Thread.Sleep(500))
                    {
                        IntPtr root, parent, children;
                        int count;
                        XQueryTree(display, XDefaultRootWindow(display), out root, out parent, out children, out count);
                        try
                        {
                            for (int i = 0; i < count; i++)
                            {
                                IntPtr window = Marshal.ReadIntPtr(children, i * IntPtr.Size);
                                string title = Text(display, window, name);
                                if (title != null && title.EndsWith(titleEnd)) return window;
                            }
                        }
                        finally
                        {
                            if (children != IntPtr.Zero) XFree(children);
                        }
                    }
                    return IntPtr.Zero;
                }
                finally
                {
                    XCloseDisplay(display);
                }
            }

            private static string Text(IntPtr display, IntPtr window, IntPtr property)
            {
                IntPtr type, items, after, data;
                int format;
                if (XGetWindowProperty(display, window, property, IntPtr.Zero, (IntPtr)1024, false, IntPtr.Zero,
                        out type, out format, out items, out after, out data) != 0 || data == IntPtr.Zero) return null;
                try
                {
                    var bytes = new byte[(int)items];
                    Marshal.Copy(data, bytes, 0, bytes.Length);
                    return format == 8 ? Encoding.UTF8.GetString(bytes) : null;
                }
                finally
                {
                    XFree(data);
                }
            }

            /// <summary>WM_DELETE_WINDOW, the request a window manager sends when the user closes a window.</summary>
            public static void Close(IntPtr window)
            {
                IntPtr display = XOpenDisplay(IntPtr.Zero);
                try
                {
                    var e = new ClientMessage
                    {
                        type = 33,
                        window = window,
                        messageType = XInternAtom(display, "WM_PROTOCOLS", false),
                        format = 32,
                        l0 = XInternAtom(display, "WM_DELETE_WINDOW", false)
                    };
                    XSendEvent(display, window, false, IntPtr.Zero, ref e);
                    XFlush(display);
                }
                finally
                {
                    XCloseDisplay(display);
                }
            }
        }
    }
}
