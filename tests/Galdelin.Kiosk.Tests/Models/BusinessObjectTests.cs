/*
 * Checks the shared business objects' two stored forms. One is the archiver's zip packing of
 * serialized objects: a single entry named main holds the XML, and both null input and bytes that
 * are not a zip are refused. The other is the string form of the generic page properties, where
 * text that fails to parse leaves the property empty instead of throwing.
 */
using System.Text;
using Galdelin.Kiosk.Data.Enums;
using Garvifen.BusinessObjects.Archiver;
using Garvifen.BusinessObjects.Event;
using Garvifen.BusinessObjects.Files;
using Garvifen.BusinessObjects.GenericPageProperties.Properties;
using ICSharpCode.SharpZipLib.Zip;

namespace Galdelin.Kiosk.Tests.Models;

public class BusinessObjectTests
{
    [Fact]
    public void Zip_format_round_trips_a_batch_of_events_through_one_main_entry()
    {
        var events = new List<EventLog>
        {
            new() { EventLogID = 1, EventID = (int)EventCode.DbCreated, EventSourceID = (int)EventSource.Db, TimeOccured = new DateTime(2025, 3, 1, 10, 0, 0), BinData = "новая БД" },
            new() { EventLogID = 2, EventID = (int)EventCode.PrinterPaperOut, EventSourceID = (int)EventSource.Printer, TimeOccured = new DateTime(2025, 3, 1, 10, 5, 0) },
        };

        byte[] zipped = ArchiverSerializer.ArchiveObject(events);

        // Reading the bytes from ArchiveObject with SharpZipLib directly shows the layout
        // ExtractObject reads back: one entry named main whose content is the list as UTF-8 XML.
        using (var zip = new ZipInputStream(new MemoryStream(zipped)))
        {
            Assert.Equal("main", zip.GetNextEntry().Name);
            string xml = new StreamReader(zip, Encoding.UTF8).ReadToEnd();
            Assert.Contains("<EventLog>", xml);
            Assert.Contains("<EventID>805</EventID>", xml);
        }
        var back = ArchiverSerializer.ExtractObject<List<EventLog>>(zipped);
        // Events are compared through ToString, so the round trip is judged by their text,
        // including the first entry's Cyrillic BinData and the second entry's missing one.
        Assert.Equal(events.Select(e => e.ToString()), back.Select(e => e.ToString()));
    }

    [Fact]
    public void Zip_format_refuses_nothing_to_pack_and_data_that_is_no_zip()
    {
        Assert.Throws<ArgumentNullException>(() => ArchiverSerializer.ArchiveObject<ConfigFile>(null));
        // Plain XML bytes without a zip wrapper are refused; any exception type passes the check.
        Assert.ThrowsAny<Exception>(() => ArchiverSerializer.ExtractObject<ConfigFile>(Encoding.UTF8.GetBytes("<ConfigFile/>")));
    }

    [Fact]
    public void Generic_page_fields_store_their_values_as_the_payment_variables_take_them()
    {
        var date = new DateProperty { Day = 5, Month = 3, Year = 2024 };
        // Day and month are padded to two digits, so day 5 of month 3 of 2024 gives 05.03.2024;
        // the sum below keeps a dot as its decimal point.
        Assert.Equal("05.03.2024", date.SerializeValue());
        var sum = new SumProperty { Value = 1234.5m };
        Assert.Equal("1234.5", sum.SerializeValue());
        var counters = new CountersProperty { Counters = [new() { Number = "A1", PreviousValue = 10, CurrentValue = 12.5m }, new() { Number = "B2" }] };
        var read = new CountersProperty();
        read.DeserializeValue(counters.SerializeValue());
        Assert.Equal([("A1", 12.5m), ("B2", (decimal?)null)], read.Counters.Select(c => (c.Number, c.CurrentValue)));
        var list = new ListProperty { ListKey = "42", ListValue = "Київ" };
        Assert.Equal(("42", "Київ"), (list.SerializeValue(), list.GetDisplayValue()));

        // 31 February does not parse, which clears Day and makes SerializeValue give null instead
        // of keeping 05.03.2024.
        date.DeserializeValue("31.02.2024");
        Assert.Null(date.Day);
        Assert.Null(date.SerializeValue());
        sum.DeserializeValue("abc");
        Assert.Null(sum.Value);
        var period = new PeriodProperty();
        // A period's text is two dates joined by a hyphen, each part parsed into Begin and End.
        period.DeserializeValue("01.01.2024-31.01.2024");
        Assert.Equal(("01.01.2024", "31.01.2024"), (period.Begin.SerializeValue(), period.End.SerializeValue()));
    }
}
