/*
 * Maps enum values to space-separated CSS class strings for icons and counter backgrounds,
 * returning an empty string whenever a value has no icon. Each icon method switches the enum to a
 * base name, drops empty names through the is { } pattern, then wraps the name with the caller's
 * prefix, fixed base classes and, where offered, a tail. Prefix and tail are concatenated as
 * given, so a null prefix leaves a leading space and a null tail a trailing one.
 */
using System;
using Garvifen.BusinessObjects.CommunalProperties;

namespace Galdelin.Kiosk.App.BlazorApp.Helpers;

public static class ConverterHelpers
{
    /// <summary>
    /// NotSet and values outside the listed cases give an empty string; otherwise the prefix goes
    /// before input-icon and the icon, e.g. InputIcon.Tag with a null prefix gives " input-icon
    /// input-tag-icon".
    /// </summary>
    public static string GetIconClass( this InputIcon inputIcon, string? prefix = null ) => inputIcon switch
                                                                                    {
                                                                                        InputIcon.NotSet => string.Empty,
                                                                                        InputIcon.Tag => "input-tag-icon",
                                                                                        InputIcon.GreenTag => "input-green-tag-icon",
                                                                                        InputIcon.Person => "input-person-icon",
                                                                                        InputIcon.Number	 => "input-number-icon",
                                                                                        var _ => string.Empty
                                                                                    } is { } icon && !string.IsNullOrEmpty( icon ) ? prefix + " input-icon " + icon : string.Empty;

    /// <summary>
    /// Wraps the icon between base-logo-image and payer-info-icon, e.g.
    /// PayerInfoIcon.ContractNumber with prefix "x" gives "x base-logo-image person-primary-8-icon
    /// payer-info-icon"; NotSet and unlisted values give an empty string.
    /// </summary>
    public static string GetIconClass( this PayerInfoIcon inputIcon, string? prefix = null ) => inputIcon switch
                                                                                          {
                                                                                              PayerInfoIcon.NotSet => string.Empty,
                                                                                              PayerInfoIcon.ContractNumber => "person-primary-8-icon",
                                                                                              PayerInfoIcon.PersonalAccount => "tag-primary-8-icon",
                                                                                              var _ => string.Empty
                                                                                          } is { } icon && !string.IsNullOrEmpty( icon ) ? prefix + " base-logo-image " + icon + " payer-info-icon" : string.Empty;

    /// <summary>
    /// The third check only appends the suffix, since the result always ends in -icon and cannot be
    /// empty; e.g. Gas with isWhite true, prefix "a" and tail "b" gives "a base-logo-image
    /// gas-white-icon b", and with isWhite false the name is gas-icon.
    /// </summary>
    public static string GetIconClass( this ServiceTypeIcon serviceTypeIcon, bool isWhite = false, string? prefix = null, string? tail = null ) => serviceTypeIcon switch
                                                                                                                                        {
                                                                                                                                            ServiceTypeIcon.NotSet => string.Empty,
                                                                                                                                            ServiceTypeIcon.Electricity => "electricity",
                                                                                                                                            ServiceTypeIcon.Garbage => "garbage",
                                                                                                                                            ServiceTypeIcon.Gas => "gas",
                                                                                                                                            ServiceTypeIcon.Heating => "heating",
                                                                                                                                            ServiceTypeIcon.Home => "home",
                                                                                                                                            ServiceTypeIcon.Internet => "internet",
                                                                                                                                            ServiceTypeIcon.WaterSupply => "water-supply",
                                                                                                                                            var _ => string.Empty
                                                                                                                                        } is { } icon &&
                                                                                                                                             !string.IsNullOrEmpty( icon ) &&
                                                                                                                                             !string.IsNullOrEmpty( icon += ( isWhite ? "-white" : null ) + "-icon" )
                                                                                                                                                 ? $"{prefix} base-logo-image {icon} {tail}"
                                                                                                                                                 : string.Empty;

    /// <summary>
    /// Same pattern without a white variant: CounterType.ColdWater with prefix and tail null gives
    /// " base-logo-image cold-water-icon ", while NotSet and unlisted values give an empty string.
    /// </summary>
    public static string GetIconClass( this CounterType counterType, string? prefix = null, string? tail = null ) => counterType switch
                                                                                                               {
                                                                                                                   CounterType.NotSet => string.Empty,
                                                                                                                   CounterType.ColdWater => "cold-water",
                                                                                                                   CounterType.WarmWater => "warm-water",
                                                                                                                   CounterType.DayCounter => "day-counter",
                                                                                                                   CounterType.NightCounter => "night-counter",
                                                                                                                   var _ => string.Empty
                                                                                                               } is { } icon && !string.IsNullOrEmpty( icon ) && !string.IsNullOrEmpty( icon += "-icon" )
                                                                                                                   ? $"{prefix} base-logo-image {icon} {tail}"
                                                                                                                   : string.Empty;

    /// <summary>
    /// A known counter type picks its own background; otherwise a positive id picks one of the
    /// numbered communal backgrounds, and a zero or negative id falls back to background 1, so
    /// unlike the icon methods this never returns an empty string.
    /// </summary>
    public static string GetBackgroundClass(this CounterType counterType, int id, string? prefix = null, string? tail = null) {
        string? icon = null;
        if ( counterType != CounterType.NotSet ) {
            // Enum values outside the listed cases fall back to communal-counter-background-1,
            // which still gets base-logo-image from the final format.
            icon = counterType switch
                   {
                       CounterType.NotSet       => string.Empty,
                       CounterType.ColdWater    => "base-logo-image cold-water-counter-background",
                       CounterType.WarmWater    => "base-logo-image warm-water-counter-background",
                       CounterType.DayCounter   => "base-logo-image electricity-day-background",
                       CounterType.NightCounter => "base-logo-image electricity-night-background",
                       var _                    => "communal-counter-background-1"
                   };
        } else if ( id > 0 ) {
            // id % 7 lies in 0..6, so the range check fails only for multiples of 7; those use
            // Random.Next(1, 7), which yields 1 to 6 because its upper bound is exclusive. E.g. id
            // 9 always gives background 2, while id 14 can give a different background on each
            // call.
            var index = id % 7;
            index = index >= 1  &&
                    index <= 7
                ? index
                : new Random().Next( 1, 7 );

            icon = $"communal-counter-background-{index}";
        } else {
            icon = "communal-counter-background-1";
        }

        // icon is never empty here, so the result always reads prefix, base-logo-image, the chosen
        // background classes, then tail.
        return !string.IsNullOrEmpty( icon ) ? $"{prefix} base-logo-image {icon} {tail}" : string.Empty;
    }
}
