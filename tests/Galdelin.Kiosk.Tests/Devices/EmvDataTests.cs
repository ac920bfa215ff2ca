using Galdelin.Kiosk.Devices.CardReaders.NfcBankCardReader.Commands;
using Galdelin.Kiosk.Devices.CardReaders.NfcBankCardReader.Models;
using Galdelin.Kiosk.Devices.CardReaders.NfcBankCardReader.Utils;

namespace Galdelin.Kiosk.Tests.Devices;

/// <summary>The card data rules the contactless read (021) rests on.</summary>
public class EmvDataTests
{
    [Fact]
    public void The_GPO_answers_each_PDOL_entry_at_its_length_and_the_card_s_records_and_dates_are_read()
    {
        // Entries as the reader lists them from a PDOL: TTQ (4), amount (6), date (3), an unknown tag (2).
        var pdol = new List<CustomTlv>
        {
            new() { Length = 4, Value = [0x9F, 0x66] },
            new() { Length = 6, Value = [0x9F, 0x02] },
            new() { Length = 3, Value = [0x9A] },
            new() { Length = 2, Value = [0xDF, 0x01] },
        };
        var gpo = GpoCommandBuilder.ConstructGetProcessingOptsCommand(pdol);
        Assert.Equal([0x80, 0xA8, 0x00, 0x00, 17, 0x83, 15], gpo[..7]);
        Assert.Equal(7 + 15 + 1, gpo.Length);
        Assert.Equal([0x36, 0x00, 0x40, 0x00, 0, 0, 0, 0, 0, 0], gpo[7..17]);
        Assert.Equal(DateTime.Now.ToString("yyMMdd"), Convert.ToHexString(gpo[17..20]));
        Assert.Equal([0, 0, 0x00], gpo[20..]);

        // AFL: SFI 1 records 1-2, SFI 3 record 1; an entry whose first record is past its last is skipped.
        var locations = Util.ParseToSfiDataLocations([0x08, 0x01, 0x02, 0x00, 0x18, 0x01, 0x01, 0x00, 0x10, 0x03, 0x01, 0x00]);
        Assert.Equal([new SfiDataLocation { Sfi = 1, First = 1, Last = 2 }, new SfiDataLocation { Sfi = 3, First = 1, Last = 1 }], locations);

        var mapped = TagMapper.MapDataObjects(Tlv.Parse([0x5F, 0x24, 0x03, 0x27, 0x12, 0x31, 0x5F, 0x20, 0x04, 0x4A, 0x4F, 0x48, 0x4E]));
        Assert.Equal("2027-12-31", mapped["5F24"].Number);
        Assert.Equal("JOHN", mapped["5F20"].Number);
    }
}
