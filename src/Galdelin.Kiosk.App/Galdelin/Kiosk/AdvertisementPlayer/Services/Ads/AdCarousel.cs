/*
 * Rotates targeted ads in round-robin order under a lock, keeping one queue entry per data item of
 * each terminal ad. Before every lookup it removes entries whose terminal ad has run out of
 * showings or has passed its end date. A lookup filters by screen place and start date and tries
 * tagged ads first when tags are requested. Within each group it prefers an ad that lists the
 * requested service over one with no services. TakeFor moves the chosen entry to the back of the
 * queue and counts one showing against its terminal ad.
 */
using Garvifen.BusinessObjects.Ad;

namespace Galdelin.Kiosk.AdvertisementPlayer.Services.Ads;

public class AdCarousel
{
    private readonly object _sync = new();
    private readonly LinkedList<Entry> _queue = new();

    public AdCarousel(IEnumerable<TerminalAd> ads)
    {
        // Entries from one terminal ad share the same TerminalAd object, so they share its showing
        // counter and date range.
        foreach (var tAd in ads)
            foreach (var data in tAd.Data)
                _queue.AddLast(new Entry(data, tAd));
    }

    public int Count
    {
        get
        {
            lock (_sync)
                return _queue.Count;
        }
    }

    public bool ContainsAd(AdPlace place, int? serviceId, IReadOnlyCollection<string> tags)
    {
        lock (_sync)
        {
            // Exhausted entries are removed first, so the answer matches what TakeFor would find
            // at this moment.
            RemoveExhausted();
            return Search(place, serviceId, tags) is not null;
        }
    }

    /// <summary>
    /// Находит рекламу для места, перемещает её в конец очереди (round-robin)
    /// и уменьшает счётчик NumberOfShowing.
    /// </summary>
    public Entry? TakeFor(AdPlace place, int? serviceId, IReadOnlyCollection<string> tags)
    {
        lock (_sync)
        {
            RemoveExhausted();
            var found = Search(place, serviceId, tags);
            if (found is null)
                return null;

            // Moving the entry to the back gives round-robin order: with [X, Y] both matching, the
            // first call returns X and leaves [Y, X], so the next call returns Y.
            _queue.Remove(found);
            _queue.AddLast(found);
            // The counter belongs to the shared TerminalAd. For example, NumberOfShowing 1 with
            // two data items drops to 0 after one take, and the next RemoveExhausted removes both
            // entries.
            found.TAd.NumberOfShowing--;

            return found;
        }
    }

    private Entry? Search(AdPlace place, int? serviceId, IReadOnlyCollection<string> tags)
    {
        var now = DateTime.Now;
        // Queue order is kept, so the entry nearest the front wins.
        var candidates = _queue
            .Where(x => x.Ad.AdPlace == place
                        && x.TAd.DateFrom <= now)
            .ToList();

        // When tags are requested, ads sharing at least one requested tag are tried first and chosen by
        // service only; untagged ads are the fallback.
        if (tags is { Count: > 0 })
        {
            var tagged = candidates.Where(x => x.TAd.TagsList.Any(t => tags.Contains(t))).ToList();
            var match = SearchByService(tagged, serviceId);
            if (match is not null)
                return match;
        }

        var common = candidates.Where(x => x.TAd.TagsList.Count == 0).ToList();
        return SearchByService(common, serviceId);
    }

    private static Entry? SearchByService(List<Entry> entries, int? serviceId)
    {
        // With serviceId 5 and entries A {3}, B {} and C {5}, the result is C; with no serviceId,
        // or if C were absent, it is B.
        if (serviceId.HasValue)
        {
            var exact = entries.FirstOrDefault(x => x.TAd.Services.Contains(serviceId.Value));
            if (exact is not null)
                return exact;
        }

        // универсальная когда у объявления нет списка сервисов
        // или serviceId не задан
        return entries.FirstOrDefault(x => x.TAd.Services.Count == 0);
    }

    private void RemoveExhausted()
    {
        var now = DateTime.Now;
        var node = _queue.First;
        while (node is not null)
        {
            // The next node is saved before removal so the walk can continue past a removed node.
            var next = node.Next;
            if (node.Value.TAd.NumberOfShowing <= 0 || node.Value.TAd.DateTo < now)
                _queue.Remove(node);
            node = next;
        }
    }

    public sealed class Entry
    {
        public Entry(AdData ad, TerminalAd tAd)
        {
            Ad = ad;
            TAd = tAd;
        }

        public AdData Ad { get; }
        public TerminalAd TAd { get; }
    }
}
