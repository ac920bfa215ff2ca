/*
 * Hands out media files for the ad player one at a time from a playlist loaded through the
 * repository. GetNextFileAsync advances an index through the cached list. It reloads the list when
 * the end is reached or when a PlayListUpdated notification has set the update flag. Each reload
 * drops entries whose files are missing from the media folder or that were excluded, rewrites the
 * kept file names to paths under media, and writes an event log entry through MediatR. Exclusions
 * survive wrap-around reloads and are cleared only on a reload caused by an update.
 */
using Galdelin.Kiosk.Common.Interfaces.DI;
using Galdelin.Kiosk.Common.Notifications;
using Galdelin.Kiosk.Data.Model.Ad;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Handlers;
using Galdelin.Kiosk.Data.Handlers.Requests.Kiosks;
using Galdelin.Kiosk.Data.Repository.Ad;
using Galdelin.KioskConsts.PathData;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.AdvertisementPlayer.Services;

public class PlayListService : INotificationHandler<PlayListUpdated>
{
    private readonly ILogger<PlayListService> _logger;
    private IMediator _mediator;
    private PlayListRepository _playListRepository;
    /// <summary>
    /// Position of the file last returned; CurrentFile reads it and GetNextFileAsync moves it
    /// forward.
    /// </summary>
    private int index = 0;
    private List<Playlist>? playList = new List<Playlist>();
    /// <summary>
    /// Starts true, so the first request loads the list, clears exclusions and logs the result.
    /// </summary>
    private bool needUpdatePlayList = true;
    private readonly string dirName;
    /// <summary>
    /// Files removed by the player; they stay out of every reload until an update notification
    /// arrives.
    /// </summary>
    private readonly List<Playlist> excludedFiles = new();

    public PlayListService(ILogger<PlayListService> logger, IMediator mediator, IServiceResolver serviceResolver)
    {
        _logger = logger;
        _mediator = mediator;
        _playListRepository = serviceResolver.Resolve<PlayListRepository>();
        dirName = PathHelper.MediaPath;
        if (!Directory.Exists(dirName))
        {
            Directory.CreateDirectory(dirName);
        }
    }


    private void RemoteController_PlayListUpdated(object? sender, EventArgs e)
    {
        needUpdatePlayList = true;
    }

    public int Length => playList?.Count ?? 0;


    public Playlist? CurrentFile
    {
        get
        {
            if (playList is not { Count: > 0 })
                return null;
            // Returns null when index is outside the list, which can happen after
            // ExcludeFileFromPlayList shortens the list.
            if (index < 0 || index >= playList.Count) return null;
            return playList[index];
        }
    }

    public async Task<Playlist?> GetNextFileAsync(CancellationToken token = default)
    {
        Playlist? nextFile = null;
        // Steps forward only while a further item exists and no update is pending. For example,
        // with three files and index 1 it returns item 2, and the next call reloads and starts
        // again at item 0.
        if ((playList?.Count ?? 0) > (index + 1) && !needUpdatePlayList)
        {
            nextFile = playList[++index];
        }
        else
        {
            index = 0;
            // The logging decision is taken before the flag is reset, so only the first load and
            // update-driven reloads are logged; ordinary wrap-around reloads are not.
            var needLog = needUpdatePlayList;
            needUpdatePlayList = false;
            if (needLog)
                excludedFiles.Clear();
            playList = await _playListRepository.GetPlayListFilesAsync(token);
            if (needLog)
            {
                if (!playList.Any())
                {
                    _logger.LogInformation("Playlist is empty.");
                    // An empty list also suppresses the excluded-files message below.
                    needLog = false;
                }
                else
                {
                    _logger.LogInformation($"Playlist loaded with {playList.Count} files.\n{string.Join(", ", playList.Select(f => f.FileName))}");
                }
            }
            // The existence check runs before the first item is picked, so the returned file was
            // found on disk and is not excluded.
            await CheckFilesForExist();
            if (needLog && excludedFiles.Any())
            {
                _logger.LogInformation($"Playlist excluded files: {string.Join(", ", excludedFiles.Select(f => f.FileName))}");
            }
            if (playList.Any())
                nextFile = playList[0];
        }
        return nextFile;
    }


    public void ExcludeFileFromPlayList(Playlist file)
    {
        // The Contains check makes a repeat exclusion do nothing; a new exclusion also removes the
        // file from the current list at once.
        if (!excludedFiles.Contains(file))
        {
            excludedFiles.Add(file);
            var pos = playList.IndexOf(file);
            if (pos >= 0)
            {
                playList.RemoveAt(pos);
                if (pos <= index)
                    index--;
            }
        }
    }

    private async Task CheckFilesForExist()
    {
        // Builds a new list of the files that exist and joins missing names with semicolons into
        // one event log entry; when nothing is missing it logs that the playlist loaded instead.
        var notFoundFiles = string.Empty;
        var tempplayList = new List<Playlist>();
        foreach (var item in playList!)
        {
            // The name is appended directly to dirName, so dirName is expected to end with a
            // separator.
            if (!File.Exists(dirName + item.FileName))
            {
                if (string.IsNullOrEmpty(notFoundFiles))
                {
                    notFoundFiles += item.FileName;
                }
                else
                {
                    notFoundFiles = notFoundFiles + ";" + item.FileName;
                }
            }
            else
            {
                // The same object has its bare name replaced with a normalized path under media.
                item.FileName = Galdelin.Kiosk.CommonExtentions.ExtensionHelpers.PathHelper.NormalizePath(Path.Combine("media", item.FileName));
                if (!excludedFiles.Contains(item))
                    tempplayList.Add(item);
            }
        }
        playList = tempplayList;
        if (!string.IsNullOrEmpty(notFoundFiles))
        {
            await _mediator.Send(new AddEventLog(EventSource.AdvertisementPlayerApp, EventCode.MediaFilesNotFound, notFoundFiles));
        }
        else
        {
            await _mediator.Send(new AddEventLog(EventSource.AdvertisementPlayerApp, EventCode.PlayListLoaded));
        }
    }

    public Task Handle(PlayListUpdated notification, CancellationToken cancellationToken)
    {
        // Only sets the flag; the reload happens on the next GetNextFileAsync call.
        needUpdatePlayList = true;
        return Task.CompletedTask;
    }
}
