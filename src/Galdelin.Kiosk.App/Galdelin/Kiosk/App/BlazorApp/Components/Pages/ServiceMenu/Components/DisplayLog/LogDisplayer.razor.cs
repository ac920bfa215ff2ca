/*
 * Reads the log file incrementally and shows its entries in a virtualized list, newest first, with
 * level filters. OnInitialized starts a background task that reads the file once and then starts a
 * polling watcher. Each change event is dispatched onto the renderer and reads only the bytes past
 * _lastPosition. _lastPosition, _pendingEntry and _exceptionBuilder carry over between passes, so
 * ProcessLogs must never run twice at once.
 */
using System.Collections.Concurrent;
using System.Text;
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.Checkbox;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Components.DisplayLog.Data;
using LogLevel = Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Components.DisplayLog.Data.LogLevel;
using Galdelin.Kiosk.CommonExtentions.FileSystemHelpers;
using Galdelin.KioskConsts.PathData;
using Interfaces.Certificates;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web.Virtualization;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Components.DisplayLog;

public class LogDisplayer : BaseComponent
{
    /// <summary>
    /// A concurrent queue lets a render enumerate the entries while new ones are appended. The
    /// oldest entries sit at the head, so they are the first dequeued when the cap is exceeded.
    /// </summary>
    private readonly ConcurrentQueue<LogEntry> _logEntries = [];

    protected bool ScrollToLast { get; set; } = true;
    private HashSet<LogLevel> SelectedLevels { get; set; } = [];

    [Inject] private ITerminalIdAccessor TerminalIdAccessor { get; set; }
    public int KioskId => TerminalIdAccessor.TerminalId ?? -1;
    /// <summary>
    /// Recomputed on every access. When the pattern lookup returns null, the fallback is
    /// app-{KioskId}-{yyyyMMdd}.log under LogPath; for example, KioskId 12 gives app-12- followed
    /// by today's eight-digit date and .log.
    /// </summary>
    private string LogFilePath => PathHelper.GetCurrentLogByPattern(KioskId) ?? $"{Path.Combine(PathHelper.LogPath, $"app-{KioskId}-{DateTime.Now.ToString("yyyyMMdd")}.log")}";

    /// <summary>
    /// The first read runs off the render thread, so a large file does not hold up the first
    /// render. The watcher starts only after that read, which keeps the first pass from overlapping
    /// later passes, and a single re-render then shows the loaded entries.
    /// </summary>
    protected override void OnInitialized() =>
        Task.Run(() =>
        {
            ProcessLogs();
            WatchLogFile();
            InvokeOnUiAsync(StateHasChangedSafe);
        }, Token);

    private const int MaxLogCount = 7000;

    private readonly StringBuilder _exceptionBuilder = new();

    private LogEntry? _pendingEntry;
    private bool _pendingEnqueued;
    private long _lastPosition;
    private FilePollingWatcher? _fileWatcher;

    private void ProcessLogs()
    {
        if (File.Exists(LogFilePath))
        {
            // I/O failures such as a locked file are swallowed, and _lastPosition then keeps its
            // previous value.
            try
            {
                using var fs = new FileStream(LogFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                // If the file is now shorter than the saved offset, reading restarts at byte 0,
                // because seeking past its end would read nothing.
                if (fs.Length < _lastPosition) _lastPosition = 0;
                fs.Seek(_lastPosition, SeekOrigin.Begin);
                using var reader = new StreamReader(fs);
                string line;
                while ((line = reader.ReadLine()!) != null)
                {
                    var entry = LogEntryHelper.GetLogEntry(line);

                    if (entry != null)
                    {
                        FlushPendingEntry();
                        _pendingEntry = entry;
                    }
                    else if (_pendingEntry != null && !string.IsNullOrWhiteSpace(line))
                    {
                        // Lines that are not headers attach to the pending entry. Blank lines, and
                        // lines that come before the first header, are dropped.
                        _exceptionBuilder.AppendLine(line);
                    }
                }

                // Once ReadLine returns null the stream sits at the end of what was consumed, so
                // the next pass resumes there instead of adding old entries again.
                _lastPosition = fs.Position;
                // Showing the pending entry at the end of each pass displays the last entry right
                // away instead of waiting for the next header line; it stays pending, so lines
                // read in the next pass still attach to it.
                ShowPendingEntry();
            }
            catch (IOException)
            {
            }
        }
    }

    private void FlushPendingEntry()
    {
        if (_pendingEntry == null) return;

        _pendingEntry.Exception = _exceptionBuilder.ToString().Trim();
        if (!_pendingEnqueued) _logEntries.Enqueue(_pendingEntry);

        // Trims from the oldest end: adding the 7001st entry causes one dequeue, which brings
        // Count back to 7000.
        while (_logEntries.Count > MaxLogCount)
            _logEntries.TryDequeue(out _);

        _pendingEntry = null;
        _pendingEnqueued = false;
        _exceptionBuilder.Clear();
    }

    private void ShowPendingEntry()
    {
        if (_pendingEntry == null) return;

        _pendingEntry.Exception = _exceptionBuilder.ToString().Trim();
        if (_pendingEnqueued) return;

        _logEntries.Enqueue(_pendingEntry);
        while (_logEntries.Count > MaxLogCount)
            _logEntries.TryDequeue(out _);

        _pendingEnqueued = true;
    }

    private void WatchLogFile()
    {
        // The path is passed as a delegate, so it is recomputed each time the watcher calls it.
        // The watcher polls every second and shares the component's token.
        _fileWatcher = new(() => LogFilePath, TimeSpan.FromMilliseconds(1000), Token);
        _fileWatcher.FileChangedAsync += OnLogFileChangedAsync;
        _fileWatcher.Start();

        // Cleanup when Blazor component is disposed / cancelled
        Token.Register(() =>
        {
            if (_fileWatcher != null)
            {
                _fileWatcher.FileChangedAsync -= OnLogFileChangedAsync;
                _fileWatcher.Dispose();
                _fileWatcher = null;
            }
        });
    }

    /// <summary>
    /// Reversed so the newest entry comes first. With only Error selected, Error entries show from
    /// newest to oldest; an empty selection shows every level.
    /// </summary>
    private IEnumerable<LogEntry> FilteredLogs => (SelectedLevels.Count != 0
        ? _logEntries.Where(e => SelectedLevels.Contains(e.Level))
        : _logEntries).Reverse();

    private async Task OnLogFileChangedAsync(string filePath)
    {
        // Checked again inside the dispatched callback because the component can be disposed while
        // the call waits for the renderer.
        if (Token.IsCancellationRequested) return;

        await InvokeAsync(async () =>
        {
            if (Token.IsCancellationRequested) return;
            ProcessLogs();
            StateHasChanged();
            // Because the list is newest-first, scrolling the container to its top brings the
            // latest entry into view.
            if (ScrollToLast)
                await InvokeJSVoidSafeAsync("scrollToTop", _logItemsRef);
        });
    }
    private void ToggleLevel(LogLevel level, bool isChecked)
    {
        if (isChecked)
            SelectedLevels.Add(level);
        else
            SelectedLevels.Remove(level);

        StateHasChanged();
    }

    private ElementReference _logItemsRef;

    FileSystemWatcher _watcher;
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "log-displayer");
        __builder.AddAttribute(2, "b-hf3mycoci1");
        __builder.OpenElement(3, "div");
        __builder.AddAttribute(4, "class", "filter-btns");
        __builder.AddAttribute(5, "b-hf3mycoci1");
        foreach (var level in Enum.GetValues<LogLevel>())
        {
            __builder.OpenComponent<CheckBoxButton>(6);
            __builder.AddComponentParameter(7, "Text", (object?)level.ToString());
            __builder.AddComponentParameter(8, "IsChecked", (object?)(SelectedLevels.Contains(level) ? true : false));
            __builder.AddComponentParameter(9, "IsCheckedChanged", (object?)EventCallback.Factory.Create<bool>(this, (bool v) =>
            {
                ToggleLevel(level, v);
            }));
            __builder.CloseComponent();
        }
        __builder.CloseElement();
        __builder.AddMarkupContent(10, "\n    ");
        __builder.OpenElement(11, "div");
        __builder.AddAttribute(12, "class", "log-items");
        __builder.AddAttribute(13, "b-hf3mycoci1");
        __builder.AddElementReferenceCapture(14, __value => _logItemsRef = __value);
        __builder.OpenComponent<Virtualize<LogEntry>>(15);
        // ToList takes a fresh snapshot of the filtered queue on every render, giving Virtualize a
        // fixed collection while entries keep arriving.
        __builder.AddComponentParameter(16, "Items", (object?)(global::System.Collections.Generic.ICollection<global::Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Components.DisplayLog.Data.LogEntry>)global::System.Linq.Enumerable.ToList<LogEntry>(FilteredLogs));
        __builder.AddAttribute(17, "ChildContent", (RenderFragment<LogEntry>)(entry => __builder2 =>
        {
            __builder2.OpenComponent<LogItem>(18);
            __builder2.AddComponentParameter(19, "Log", (object?)entry);
            // Keyed by the entry instance, so existing LogItem components are reused when new
            // entries shift their positions.
            __builder2.SetKey(entry);
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddMarkupContent(20, "\n    ");
        __builder.OpenElement(21, "div");
        __builder.AddAttribute(22, "class", "display-params");
        __builder.AddAttribute(23, "b-hf3mycoci1");
        __builder.OpenComponent<CheckBox>(24);
        __builder.AddComponentParameter(25, "Text", (object?)"Переходити до останнього запису при оновленні");
        __builder.AddComponentParameter(26, "IsChecked", (object?)ScrollToLast);
        __builder.AddComponentParameter(27, "IsCheckedChanged", (object?)EventCallback.Factory.Create<bool>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => ScrollToLast = __value, ScrollToLast)));
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.CloseElement();
    }
}
