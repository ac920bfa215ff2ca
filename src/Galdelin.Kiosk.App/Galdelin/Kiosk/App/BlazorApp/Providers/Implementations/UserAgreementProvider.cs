/*
 * Loads the terms-of-use text once, converts it from XAML to HTML, splits that HTML into text and
 * link fragments, and reads the pay systems filter, caching all three until UnloadAsync clears
 * them. LoadAsync starts loading in the background, and the synchronous getters block on the same
 * shared load, so whichever comes first triggers it and the rest wait for it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.App.BlazorApp.Providers.Interfaces;
using Galdelin.Kiosk.Controls.Converters;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Handlers.Requests.Kiosks;
using Galdelin.Kiosk.Interfaces.Providers;
using Interfaces;
using MediatR;

namespace Galdelin.Kiosk.App.BlazorApp.Providers.Implementations;

public class UserAgreementProvider : IUserAgreementProvider, ILoader
{
    private readonly IMediator                   _mediator;
    private readonly IXamlToHtmlConverter        _converter;
    private readonly IKioskPropertyProvider      _kioskPropertyProvider;
    private readonly SemaphoreSlim               _lock = new( 1, 1 );
    private          List<Fragment>?             _fragments;
    private          string?                     _html;
    private          string?                     _paySystems;
    private          Task?                       _loadingTask;

    public UserAgreementProvider( IMediator mediator, IXamlToHtmlConverter converter, IKioskPropertyProvider kioskPropertyProvider ) {
        _mediator              = mediator;
        _converter             = converter;
        _kioskPropertyProvider = kioskPropertyProvider;
    }
    
    /// <summary>
    /// Blocks the caller until the cache is filled; returns null when no terms text was found.
    /// </summary>
    public string? GetAgreementHtml() {
        EnsureCachedAsync().GetAwaiter().GetResult();
        return _html;
    }
    
    public List<Fragment>? GetFragments() {
        EnsureCachedAsync().GetAwaiter().GetResult();
        // Gives an empty list rather than null when no terms text was loaded.
        return _fragments ?? [];
    }

    public string? GetPaySystems() {
        EnsureCachedAsync().GetAwaiter().GetResult();
        return _paySystems;
    }

    /// <summary>
    /// Starts loading without awaiting it; the stored task lets later getters wait for this load
    /// instead of starting another.
    /// </summary>
    public Task LoadAsync( CancellationToken token = default ) {
        _loadingTask = EnsureCachedAsync(token);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Clearing the loading task as well makes the next getter load everything again.
    /// </summary>
    public async Task UnloadAsync( CancellationToken token = default ) {
        await _lock.WaitAsync(token).ConfigureAwait(false);
        try {
            _html        = null;
            _fragments   = null;
            _paySystems  = null;
            _loadingTask = null;
        } finally {
            _lock.Release();
        }
    }

    private async Task EnsureCachedAsync( CancellationToken token = default ) {
        // Every load sets _paySystems to at least an empty string, but _html stays null when no
        // terms text exists, so then this fast path never hits and later calls wait on the stored
        // task.
        if ( _html != null  &&  _paySystems != null ) {
            return;
        }

        if ( _loadingTask is { IsFaulted: false, IsCanceled: false } loadingTask ) {
            await loadingTask.ConfigureAwait(false);
            return;
        }
        
        // The lock plus the second check lets only one caller start the load when several arrive
        // with no task stored.
        await _lock.WaitAsync(token).ConfigureAwait(false);
        try {
            if ( _html != null  &&  _paySystems != null ) {
                return;
            }

            _loadingTask = Task.Run( async () => {
                                         // The property keyed by TermsOfUseXamlId is tried first;
                                         // when it is blank, the one keyed by TermsOfUseXaml is
                                         // used instead.
                                         var xaml = await _mediator.Send( new GetKioskProperty( KioskPropertyKeys.TermsOfUseXamlId ), token );
                                         if ( string.IsNullOrWhiteSpace(xaml) ) {
                                             xaml = await _mediator.Send( new GetKioskProperty( KioskPropertyKeys.TermsOfUseXaml ), token );
                                         }
                                         if ( !string.IsNullOrEmpty( xaml ) ) {
                                             _html      = _converter.Convert( xaml );
                                             _fragments = HtmlLinkParser.Parse( _html );
                                         }
                                         _paySystems = _kioskPropertyProvider.GetString( KioskPropertyKeys.PaySystemNameFilterList, "" );
                                     }, token );
            await _loadingTask.ConfigureAwait(false);
        } finally {
            _lock.Release();
        }
    }
}
