/*
 * STAND-IN for the Photino.NET window (renderer stand-in), built only with -p:PhotinoStandIn=true.
 * Photino.Native needs glibc 2.38 and these machines have 2.36, so the real window cannot open here.
 * This class offers the members WindowManager calls: each window is Debian's Chromium in app mode on
 * the current X display (--no-sandbox, --test-type so that no warning bar takes the top of the
 * window, a profile folder of its own). Load restarts the browser on
 * the new URL, Close kills it (and those of the windows made with it as parent), WaitForClose
 * returns once the window is closed. Monitors are
 * PHOTINO_STANDIN_SCREEN when it is set (WxH+X+Y, several separated by commas: Xvfb has one), else
 * those of `xrandr --listmonitors`, else one of 1920x1080.
 */
using System.Diagnostics;
using System.Drawing;
using System.Text.RegularExpressions;

namespace Photino.NET
{
    public delegate bool NetClosingDelegate(object sender, EventArgs e);

    public readonly struct Monitor
    {
        public Monitor(Rectangle monitorArea, Rectangle workArea, double scale)
        {
            MonitorArea = monitorArea;
            WorkArea = workArea;
            Scale = scale;
        }

        public Rectangle MonitorArea { get; }
        public Rectangle WorkArea { get; }
        public double Scale { get; }
    }

    public class PhotinoWindow
    {
        private readonly PhotinoWindow _parent;
        private readonly List<PhotinoWindow> _children = new();
        private volatile bool _isClosed;
        private static int _starts;
        private readonly List<EventHandler> _created = new();
        private readonly List<NetClosingDelegate> _closing = new();
        private readonly TaskCompletionSource _closed = new(TaskCreationOptions.RunContinuationsAsynchronously);
        private readonly object _sync = new();
        private Process _browser;
        private bool _shown;
        private string _url;
        private string _profilePath;

        public PhotinoWindow(PhotinoWindow parent = null)
        {
            _parent = parent;
            if (parent != null)
            {
                lock (parent._children)
                {
                    parent._children.Add(this);
                }
            }
        }

        public string Title { get; private set; }
        public Point Location { get; private set; }
        public Size Size { get; private set; } = new(800, 600);
        public int Width => Size.Width;
        public int Height => Size.Height;
        public int Zoom { get; set; } = 100;
        public bool FullScreen { get; private set; }

        public IReadOnlyList<Monitor> Monitors => ReadMonitors();
        public Monitor MainMonitor => Monitors[0];

        public PhotinoWindow SetTitle(string title) { Title = title; return this; }
        public PhotinoWindow SetUseOsDefaultSize(bool value) => this;
        public PhotinoWindow SetUseOsDefaultLocation(bool value) => this;
        public PhotinoWindow SetSize(Size size) { Size = size; return this; }
        public PhotinoWindow SetSize(int width, int height) => SetSize(new Size(width, height));
        public PhotinoWindow SetWidth(int width) => SetSize(new Size(width, Height));
        public PhotinoWindow SetHeight(int height) => SetSize(new Size(Width, height));
        public PhotinoWindow SetLocation(Point location) { Location = location; return this; }
        public PhotinoWindow SetTopMost(bool value) => this;
        public PhotinoWindow SetChromeless(bool value) => this;
        public PhotinoWindow SetFullScreen(bool value) { FullScreen = value; return this; }
        public PhotinoWindow SetContextMenuEnabled(bool value) => this;
        public PhotinoWindow SetDevToolsEnabled(bool value) => this;
        public PhotinoWindow SetBackForwardNavigationGestures(bool value) => this;
        public PhotinoWindow SetZoomControlEnabled(bool value) => this;
        public PhotinoWindow SetSpatialNavigation(bool value) => this;
        public PhotinoWindow SetTemporaryFilesPath(string path) { _profilePath = path; return this; }
        public PhotinoWindow ClearCache() => this;

        public PhotinoWindow Center()
        {
            Rectangle area = MainMonitor.WorkArea;
            Location = new Point(area.X + (area.Width - Width) / 2, area.Y + (area.Height - Height) / 2);
            return this;
        }

        public PhotinoWindow Load(Uri uri) => Load(uri.ToString());

        public PhotinoWindow Load(string url)
        {
            lock (_sync)
            {
                _url = url;
                if (_shown)
                {
                    StartBrowser();
                }
            }
            return this;
        }

        public PhotinoWindow RegisterWindowCreatedHandler(EventHandler handler) { _created.Add(handler); return this; }
        public PhotinoWindow RegisterWindowClosingHandler(NetClosingDelegate handler) { _closing.Add(handler); return this; }

        public void Invoke(Action action) => action();

        /// <summary>Shows the window, raises the created handlers, and blocks until it is closed.</summary>
        public void WaitForClose()
        {
            lock (_sync)
            {
                // A window closed already, or made for a parent that is closing, never shows.
                if (_isClosed || (_parent != null && _parent._isClosed))
                {
                    return;
                }
                _shown = true;
                StartBrowser();
            }
            foreach (EventHandler handler in _created)
            {
                handler(this, EventArgs.Empty);
            }
            _closed.Task.Wait();
        }

        /// <summary>Asks the closing handlers; a handler that returns true keeps the window open.</summary>
        public void Close()
        {
            if (_closing.Any(handler => handler(this, EventArgs.Empty)))
            {
                return;
            }
            lock (_sync)
            {
                _isClosed = true;
                _shown = false;
                StopBrowser();
            }
            // A window's own windows (the player) close with it, as native child windows do.
            PhotinoWindow[] children;
            lock (_children)
            {
                children = _children.ToArray();
                _children.Clear();
            }
            foreach (PhotinoWindow child in children)
            {
                child.Close();
            }
            _closed.TrySetResult();
        }

        private void StartBrowser()
        {
            StopBrowser();
            if (string.IsNullOrEmpty(_url))
            {
                return;
            }
            // A profile folder per browser start and per program: Chromium hands the page to a browser
            // still running on the same folder (also another program's on the same HOME) and ends at once.
            string profile = Path.Combine(_profilePath ?? Path.GetTempPath(), $"standin-{Title ?? "window"}-{Environment.ProcessId}-{Interlocked.Increment(ref _starts)}");
            Directory.CreateDirectory(profile);
            var info = new ProcessStartInfo(Environment.GetEnvironmentVariable("PHOTINO_STANDIN_BROWSER") ?? "chromium")
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
            };
            foreach (string arg in new[]
            {
                "--no-sandbox", "--no-first-run", "--disable-background-networking", "--disable-component-update",
                "--disable-sync", "--disable-gpu", "--allow-file-access-from-files", "--test-type",
                $"--user-data-dir={profile}", $"--app={_url}",
                $"--window-position={Location.X},{Location.Y}", $"--window-size={Width},{Height}",
                $"--force-device-scale-factor={Zoom / 100.0:0.##}".Replace(',', '.'),
            })
            {
                info.ArgumentList.Add(arg);
            }
            if (FullScreen && _parent == null && Environment.GetEnvironmentVariable("PHOTINO_STANDIN_KIOSK") == "1")
            {
                info.ArgumentList.Add("--kiosk");
            }
            Process browser = Process.Start(info);
            browser.OutputDataReceived += (_, _) => { };
            browser.ErrorDataReceived += (_, _) => { };
            browser.BeginOutputReadLine();
            browser.BeginErrorReadLine();
            browser.EnableRaisingEvents = true;
            browser.Exited += (_, _) => OnBrowserExited(browser);
            _browser = browser;
        }

        private void StopBrowser()
        {
            Process browser = _browser;
            _browser = null;
            if (browser != null && !browser.HasExited)
            {
                browser.Kill(entireProcessTree: true);
                browser.WaitForExit(5000);
            }
        }

        // The user closed the browser window: the same path as a close from the window's own button.
        private void OnBrowserExited(Process browser)
        {
            lock (_sync)
            {
                if (_browser != browser)
                {
                    return;
                }
                _browser = null;
            }
            Close();
            lock (_sync)
            {
                if (_shown && _browser == null)
                {
                    StartBrowser();
                }
            }
        }

        private static IReadOnlyList<Monitor> ReadMonitors()
        {
            var monitors = new List<Monitor>();
            string screens = Environment.GetEnvironmentVariable("PHOTINO_STANDIN_SCREEN");
            try
            {
                if (string.IsNullOrEmpty(screens))
                {
                    var info = new ProcessStartInfo("xrandr", "--listmonitors") { RedirectStandardOutput = true, UseShellExecute = false };
                    using Process xrandr = Process.Start(info);
                    screens = xrandr.StandardOutput.ReadToEnd();
                    xrandr.WaitForExit();
                }
            }
            catch (Exception)
            {
                // xrandr missing: one screen of 1920x1080 below.
            }
            // xrandr writes WIDTH/mm x HEIGHT/mm +X+Y; the setting WIDTHxHEIGHT+X+Y.
            foreach (Match m in Regex.Matches(screens ?? "", @"(\d+)(?:/\d+)?x(\d+)(?:/\d+)?(?:\+(\d+)\+(\d+))?"))
            {
                var area = new Rectangle(m.Groups[3].Success ? int.Parse(m.Groups[3].Value) : 0, m.Groups[4].Success ? int.Parse(m.Groups[4].Value) : 0,
                    int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value));
                monitors.Add(new Monitor(area, area, 1.0));
            }
            if (monitors.Count == 0)
            {
                var area = new Rectangle(0, 0, 1920, 1080);
                monitors.Add(new Monitor(area, area, 1.0));
            }
            return monitors;
        }
    }
}
