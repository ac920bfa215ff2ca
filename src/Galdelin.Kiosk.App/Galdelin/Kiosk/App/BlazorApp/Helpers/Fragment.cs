/*
 * Pieces of parsed HTML: plain text or link fragments.
 */
namespace Galdelin.Kiosk.App.BlazorApp.Helpers;

public abstract record Fragment;
public record TextFragment( string Text ) : Fragment;
public record LinkFragment( string Value, string Type, string? Tag = null ) : Fragment;
