/*
 * Turns each reported stall into skipping the clip or restarting the player window; callers pass
 * the current UTC time with each stall and report finished clips.
 */
using System;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.AdvertisementPlayer;

public sealed class PlaybackStallPolicy
{
	public enum StallAction
	{
		SkipClip,
		RestartWindow
	}

	/// <summary>
	/// Starting at MinValue makes the interval check pass for the first restart.
	/// </summary>
	private DateTime _lastWindowRestartUtc = DateTime.MinValue;

	public int MaxStallsBeforeWindowRestart { get; }

	public TimeSpan MinWindowRestartInterval { get; }

	public int ConsecutiveStalls { get; private set; }

	public PlaybackStallPolicy(int maxStallsBeforeWindowRestart, TimeSpan minWindowRestartInterval)
	{
		if (maxStallsBeforeWindowRestart < 1)
		{
			throw new ArgumentOutOfRangeException("maxStallsBeforeWindowRestart");
		}
		MaxStallsBeforeWindowRestart = maxStallsBeforeWindowRestart;
		MinWindowRestartInterval = minWindowRestartInterval;
	}

	public PlaybackStallPolicy.StallAction OnStalled(DateTime utcNow)
	{
		ConsecutiveStalls++;
		// Past the limit but inside the interval, the count keeps rising, so each later stall
		// retries the restart.
		if (ConsecutiveStalls >= MaxStallsBeforeWindowRestart && utcNow - _lastWindowRestartUtc >= MinWindowRestartInterval)
		{
			_lastWindowRestartUtc = utcNow;
			ConsecutiveStalls = 0;
			return StallAction.RestartWindow;
		}
		return StallAction.SkipClip;
	}

	public void OnPlaybackCompleted()
	{
		ConsecutiveStalls = 0;
	}
}
