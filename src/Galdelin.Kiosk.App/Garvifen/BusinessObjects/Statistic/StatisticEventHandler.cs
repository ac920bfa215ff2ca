/*
 * Signature for handlers that receive statistic events with StatisticEventArgs.
 */
namespace Garvifen.BusinessObjects.Statistic
{
    public delegate void StatisticEventHandler(object sender, StatisticEventArgs e);
}
