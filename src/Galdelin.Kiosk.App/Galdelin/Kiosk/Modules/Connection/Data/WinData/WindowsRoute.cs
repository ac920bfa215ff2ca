/*
 * One IPv4 route as "route print" lists it. An active route row gives destination, mask, gateway
 * (an address, or a word such as On-link for a network reached directly), interface address and
 * metric. A persistent route row gives destination, mask, gateway and a metric that is a number or
 * a word such as Default (the metric is then chosen automatically). Routes are saved as JSON and
 * compared by value.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;

namespace Galdelin.Kiosk.Modules.Connection.Data.WinData;

public class WindowsRoute : IEquatable<WindowsRoute>
{
    public string Destination { get; set; }
    public string Mask { get; set; }
    public string Gateway { get; set; }
    public string Interface { get; set; }
    public int Metric { get; set; }
    public bool IsPersistent { get; set; }
    public bool IsOnLinkGateway { get; set; }
    public bool IsAutoMetric { get; set; }

    /// <summary>
    /// Takes a match of either route-print pattern: six groups for an active route row, four for
    /// a persistent route row. Null when the destination or mask is not an address.
    /// </summary>
    public static WindowsRoute Parse(Match match)
    {
        if (match == null || !match.Success
            || !IPAddress.TryParse(match.Groups[1].Value, out _) || !IPAddress.TryParse(match.Groups[2].Value, out _))
        {
            return null;
        }

        var route = new WindowsRoute
        {
            Destination = match.Groups[1].Value,
            Mask = match.Groups[2].Value,
            Gateway = match.Groups[3].Value
        };

        if (match.Groups.Count > 5)
        {
            route.IsOnLinkGateway = !match.Groups[4].Success;
            route.Interface = match.Groups[5].Value;
            route.Metric = int.Parse(match.Groups[6].Value);
        }
        else
        {
            route.IsPersistent = true;
            route.IsAutoMetric = !int.TryParse(match.Groups[4].Value.Trim(), out var metric);
            route.Metric = metric;
        }

        return route;
    }

    public bool Equals(WindowsRoute other) =>
        other is not null
        && Destination == other.Destination && Mask == other.Mask && Gateway == other.Gateway
        && Interface == other.Interface && Metric == other.Metric && IsPersistent == other.IsPersistent
        && IsOnLinkGateway == other.IsOnLinkGateway && IsAutoMetric == other.IsAutoMetric;

    public override bool Equals(object obj) => Equals(obj as WindowsRoute);

    public override int GetHashCode() =>
        HashCode.Combine(Destination, Mask, Gateway, Interface, Metric, IsPersistent, IsOnLinkGateway, IsAutoMetric);

    public override string ToString() => $"{Destination} {Mask} {Gateway} {Interface} {Metric}";
}
