/*
 * Reads a contactless EMV card over PC/SC inside one reader transaction. GetPan selects the
 * payment directory (PSE, then PPSE) and picks an AID from it or by trial selects. It then selects
 * that application and sends GET PROCESSING OPTIONS built from the card's PDOL. The card number is
 * taken from the GPO response when it carries track 2 data; otherwise it comes from READ RECORD
 * over the AFL locations, trying the selector that matches the card's label first. Token status
 * and requestor are judged from the IAD, form factor and token requestor tags, failures come back
 * as CommandResult errors rather than exceptions, and the card is reset when the transaction ends.
 */
namespace Galdelin.Kiosk.Devices.CardReaders.NfcBankCardReader
{
    using global::Interfaces;
    using Interfaces = global::Interfaces;

    using PCSC;

    using PCSC.Utils;

    using System;

    using System.Collections.Generic;

    using System.Linq;

    using Commands;

    using Models;

    using PCSC.Iso7816;

    using Galdelin.Kiosk.Devices.CardReaders.NfcBankCardReader.Utils;

    /// <summary>
    /// Holds one connected reader for its lifetime; the private helpers send APDUs directly and are
    /// only reached from GetPan, so they run inside the transaction GetPan opens.
    /// </summary>
    public class ReaderOperations
    {
        private readonly ISCardReader _cardReader;

        private const string TagFormFactor = "9F6E";
        private const string TagIad = "9F10";
        private const string TagTokenReqId = "9F19";

        /// <summary>
        /// Keys are matched exactly against the token requestor tag's HexValue, and anything
        /// unlisted maps to "Unknown Token Requestor"; the dictionary is static and shared by every
        /// instance.
        /// </summary>
        private static Dictionary<string, string> _masterTokenMap = new()
        {
            // Wallet (099) — MIIN 05
            { "050110030273", "Apple Pay" },
            { "050120834693", "Google Pay" },
            { "050139059239", "Samsung Pay" },

            // HCE (072) — MIIN 04
            { "040010030273", "Apple Pay" },
            { "040010075001", "Google Pay" },
            { "040010043095", "Samsung Pay" },
        };


        /// <summary>
        /// ReadRecords moves the selector whose Issuer text occurs in the lowercase application
        /// label to the front; otherwise the Mastercard selector runs before the Visa one.
        /// </summary>
        private static readonly List<AflTagSelector<ICollection<Tlv>>> AflSelectors =
            new List<AflTagSelector<ICollection<Tlv>>>
            {
                new AflTagSelector<ICollection<Tlv>>("mastercard", MasterCardAflSelector),
                new AflTagSelector<ICollection<Tlv>>("visa", VisaAflSelector)
            };

        /// <summary>
        /// Rejects a null or disconnected reader up front so GetPan can assume a live card
        /// connection.
        /// </summary>
        public ReaderOperations(ISCardReader cardReader)
        {
            if (cardReader == null)
            {
                throw new ArgumentNullException(nameof(cardReader));
            }

            if (!cardReader.IsConnected)
            {
                throw new InvalidOperationException("Not found connected card");
            }

            _cardReader = cardReader;
        }

        public CommandResult<Interfaces.CardData> GetPan()
        {
            try
            {
                // Takes exclusive access for the whole exchange; the finally block ends it with a
                // card reset on every path, including this early return and any exception.
                var err = _cardReader.BeginTransaction();
                if (err != SCardError.Success)
                {
                    return new CommandResult<Interfaces.CardData>($"BeginTransaction {SCardHelper.StringifyError(err)}", Interfaces.OperationResult.DeviceFailure);
                }

                // Only 90 00 counts as success for the directory select; anything else falls back
                // to the contactless PPSE directory, and GetAid receives that second response even
                // if it also failed.
                var responseApdu = EmvCommand.SendCommand(_cardReader, EmvCommand.SelectPse, IsoCase.Case4Extended);
                if (responseApdu.SW1 != 0x90 || responseApdu.SW2 != 0x00)
                {
                    responseApdu = EmvCommand.SendCommand(_cardReader, EmvCommand.SelectPpse, IsoCase.Case4Extended);
                }

                // GetAid returns a complete SELECT APDU, not just the AID, and throws
                // EmvOperationException with NotFound when no AID is found, which the catch below
                // turns into a result.
                var fullFillFullAid = GetAid(responseApdu);
                responseApdu = EmvCommand.SendCommand(_cardReader, fullFillFullAid, IsoCase.Case4Extended);
                // Only SW1 is checked, so any 90 xx status counts as a successful select.
                if (responseApdu.SW1 != 0x90)
                {
                    return new CommandResult<Interfaces.CardData>($"No EMV app found, {(SW1Code)responseApdu.SW1}", Interfaces.OperationResult.NotFound);
                }

                // cardIssuer is the lowercase application label from tag 50, or null; it later
                // decides which AFL selector runs first.
                var pdol = GetPdol(responseApdu.GetData(), out var cardIssuer);
                
                var customTlvs = new List<CustomTlv>();
                
                if (pdol != null)
                {
                    var parsedPdol = ParsePdol(pdol);
                    if (parsedPdol != null)
                    {
                        // Keeps every parsed entry except the first; an empty or single-entry list
                        // yields an empty list, and the GPO is then built with no PDOL data.
                        customTlvs = parsedPdol.Skip(1).Take(parsedPdol.Count - 1).ToList();
                    }
                }

                var gpoCommand = GpoCommandBuilder.ConstructGetProcessingOptsCommand(customTlvs);
                responseApdu = EmvCommand.SendCommand(_cardReader, gpoCommand, IsoCase.Case4Extended);
                if (responseApdu.SW1 != 0x90)
                {
                    return new CommandResult<Interfaces.CardData>($"GET PROCESSING OPTIONS failed: {(SW1Code)responseApdu.SW1}", Interfaces.OperationResult.NotFound);
                }
                
                // The bare AID is recovered from the SELECT command so the token checks can tell
                // the payment scheme from its first five bytes.
                var selectAidBytes = ExtractAidFromSelectCommand(fullFillFullAid);
                
                var result = ReadRecords(responseApdu.GetData(), cardIssuer, selectAidBytes);
                
                return result;
            }
            catch (EmvOperationException ex)
            {
                // EmvOperationException carries its own result type, such as NotFound from GetAid
                // or DeviceFailure rethrown from SearchPanInSfi.
                return new CommandResult<Interfaces.CardData>(ex.Message, ex.ErrorType);
            }
            catch (Exception ex)
            {
                return new CommandResult<Interfaces.CardData>(ex.Message, Interfaces.OperationResult.UnknownError);
            }
            finally
            {
                _cardReader.EndTransaction(SCardReaderDisposition.Reset);
            }
        }

        /// <summary>
        /// Splits a PDOL (tag and length pairs without values) into entries where Length is the
        /// length byte and Value holds the tag bytes. A byte whose low five bits are not all set
        /// ends a tag, and the next byte is taken as its length. Example: 9F 66 04 9F 02 06 gives
        /// {Length 04, Value 9F66} and {Length 06, Value 9F02}.
        /// </summary>
        private static List<CustomTlv> ParsePdol(byte[] pdolData)
        {
            var parsePdolData = false;

            var tagLocationList = new List<int>();
            for (var i = 0; i < pdolData.Length; i++)
            {
                var item = pdolData[i];
                if (parsePdolData)
                {
                    tagLocationList.Add(i);
                    parsePdolData = false;
                    continue;
                }

                // All five low bits set marks a first tag byte that continues into the next byte,
                // so no length follows it.
                if ((item & 0x1F) != 0x1F)
                {
                    parsePdolData = true;
                }
            }

            var startIndex = 0;
            var simple = new List<KeyValuePair<byte, byte[]>>();
            foreach (var item in tagLocationList)
            {
                simple.Add(new KeyValuePair<byte, byte[]>(pdolData[item], pdolData.Skip(startIndex).Take(item - startIndex).ToArray()));

                startIndex = item + 1;
            }

            return simple.Select(
                x => new CustomTlv
                {
                    Length = x.Key,
                    Value = x.Value
                }).ToList();
        }

        /// <summary>
        /// Reads the FCI of the application SELECT response: under the proprietary template A5,
        /// child 50 gives the label as text and child 9F38 the PDOL. Returns null when A5 or 9F38
        /// is missing; cardIssuer is null when A5 or 50 is missing.
        /// </summary>
        private static byte[] GetPdol(byte[] data, out string cardIssuer)
        {
            var result = GpoCommandBuilder.Flatter(Tlv.Parse(data), new List<Tlv>());
            var tlv = result.FirstOrDefault(x => x.HexTag == "A5");
            var tlv50 = tlv?.Children?.FirstOrDefault(x => x.HexTag == "50");
            cardIssuer = tlv50 != null ? tlv50.Value.BytesToString().ToLower() : null;

            return tlv == null ? null : tlv.Children?.FirstOrDefault(x => x.HexTag == "9F38")?.Data;
        }

        /// <summary>
        /// Tries AID sources in order: first the PSE/PPSE FCI when the directory select returned 90
        /// 00, then trial selects of candidate AIDs. The result is SELECT AID with Lc set to the
        /// AID length, then the AID and a trailing 00 Le byte; a 7-byte AID gives 5 header bytes
        /// plus 7 plus 1, 13 bytes in all.
        /// </summary>
        private byte[] GetAid(ResponseApdu responseApdu)
        {
            byte[] aid = null;
            // PSD
            if (responseApdu.SW1 == 0x90 && responseApdu.SW2 == 0x00)
            {
                aid = GetAidFromPseFci(responseApdu.GetData());
            }

            if (aid == null)
            {
                aid = GuessAid();
            }

            if (aid == null)
            {
                throw new EmvOperationException("AID not found", Interfaces.OperationResult.NotFound);
            }

            // ToArray copies the shared template, so writing Lc leaves EmvCommand.SelectAid
            // unchanged.
            var selectCommand = EmvCommand.SelectAid.ToArray();
            selectCommand[4] = (byte)aid.Length;
            var fullAid = selectCommand.Concat(aid).Concat(new byte[] { 0x00 });
            return fullAid.ToArray();
        }

        /// <summary>
        /// Works in two stages. First it tries the GPO response itself when it carries track 2
        /// equivalent data (tag 57); this is the only path that fills IsToken and TokenRequestor
        /// from the GPO tags. Otherwise each selector extracts an AFL in turn, and the listed
        /// records are read until one holds a usable number.
        /// </summary>
        private CommandResult<Interfaces.CardData> ReadRecords(byte[] data, string cardIssuer, byte[] aid)
        {
            var tlv = GpoCommandBuilder.Flatter(Tlv.Parse(data), new List<Tlv>());
            if (tlv.Any(x => x.HexTag == "57"))
            {
                var mappedValues = TagMapper.MapDataObjects(tlv);
                var pan = GetPan(mappedValues);

                // A number that is not 16 digits falls through to the record search instead of
                // being returned.
                if (pan != null && pan.Number.Length == 16)
                {
                    pan.Issuer = cardIssuer;
                    pan.IsToken = IsTokenPan(aid, tlv);
                    pan.TokenRequestor = GetTokenRequestor(aid, tlv);

                    return new CommandResult<Interfaces.CardData>(pan);
                }
            }

            // Brute force
            var orderedAflSelectors = AflSelectors.OrderByDescending(x => cardIssuer != null && cardIssuer.Contains(x.Issuer));
            // OrderByDescending on a bool puts matching selectors first, and the sort is stable,
            // so ties keep list order; a null label leaves Mastercard then Visa.
            foreach (var aflTagSelector in orderedAflSelectors)
            {
                var afl = aflTagSelector.AflTagValueSelector.Invoke(tlv);
                if (afl == null)
                {
                    continue;
                }

                // Each AFL entry becomes an SFI with a first and last record. Ranges are sorted
                // narrowest first, and the HashSet drops repeated locations according to
                // SfiDataLocation equality.
                var sfiList = new HashSet<SfiDataLocation>(Util.ParseToSfiDataLocations(afl).OrderBy(sfi => sfi.Last - sfi.First));
                // Select is lazy, so record reading stops at the first location that yields a
                // number.
                foreach (var pan in sfiList.Select(SearchPanInSfi)
                             .Where(pan => pan != null))
                {
                    pan.Issuer = cardIssuer;
                    return new CommandResult<Interfaces.CardData>(pan);
                }
            }

            return new CommandResult<Interfaces.CardData>("PAN Not found", Interfaces.OperationResult.NotFound);
        }
        
        /// <summary>
        /// Needs both an AID and an IAD (9F10), with the IAD found anywhere in the tree by FindTag.
        /// The scheme is then chosen from the AID prefix, and any other scheme reports false.
        /// </summary>
        private bool IsTokenPan(byte[] aid, IEnumerable<Tlv> tlvs)
        {
            var iadTag = FindTag(tlvs, TagIad)?.Value;
            if (aid == null || iadTag == null)
            {
                return false;
            }

            if (IsVisaAid(aid))
            {
                var tokenReqIdTag = FindTag(tlvs, TagTokenReqId)?.Value;
                var formFactorTag = FindTag(tlvs, TagFormFactor)?.Value;  

                return VisaIadIndicatesToken(iadTag, tokenReqIdTag, formFactorTag);
            }

            if (IsMcAid(aid))
            {
                return McIadIndicatesToken(iadTag);
            }

            return false;
        }
        
        /// <summary>
        /// Does the reverse of GetAid: byte 4 is Lc, so the AID is the Lc bytes from offset 5, and
        /// the trailing Le is dropped.
        /// </summary>
        private static byte[] ExtractAidFromSelectCommand(byte[] selectApdu)
        {
            // SELECT APDU layout: CLA INS P1 P2 Lc Data...
            // selectApdu layout = 00 A4 04 00 Lc [AID...] 00
            var lc = selectApdu[4];
            return selectApdu.Skip(5).Take(lc).ToArray(); // exact AID bytes
        }
        
        /// <summary>
        /// Compares the five-byte registered application provider identifier with A0 00 00 00 03;
        /// an AID shorter than five bytes never matches.
        /// </summary>
        private bool IsVisaAid(byte[] aid) =>
            aid.Length >= 5 && aid[0] == 0xA0 && aid[1] == 0x00 && aid[2] == 0x00 && aid[3] == 0x00 && aid[4] == 0x03;

        private bool IsMcAid(byte[] aid) =>
            aid.Length >= 5 && aid[0] == 0xA0 && aid[1] == 0x00 && aid[2] == 0x00 && aid[3] == 0x00 && aid[4] == 0x04;
        
        /// <summary>
        /// Examines only an IAD of at least eight bytes; shorter or missing data reads as not a
        /// token.
        /// </summary>
        private bool McIadIndicatesToken(byte[] iad)
        {
            if (iad == null || iad.Length < 8)
                return false;

            // byte index helper
            byte b(int idx) => iad[idx];
            
            // MasterCard Token Indication: byte[2] bit 0x40
            var tokenIndicator = b(2);
            var isToken = (tokenIndicator & 0x40) != 0;

            return isToken;
        }

        /// <summary>
        /// Runs its checks from strongest to weakest, and the first hit wins. Any non-empty 9F19
        /// counts first, then a four-byte form factor compared as uppercase hex text with one fixed
        /// value. Last come fixed byte patterns in the first five IAD bytes, read only when the IAD
        /// has eight bytes or more.
        /// </summary>
        private bool VisaIadIndicatesToken(byte[] iad, byte[] tokenReqId, byte[] formFactor)
        {
            // 9F19 = definitive
            if (tokenReqId != null && tokenReqId.Length > 0)
            {
                return true;
            }
            
            // === 2. VCPS FormFactor
            if (formFactor != null && formFactor.Length == 4)
            {
                var ff = BitConverter.ToString(formFactor).Replace("-", "");
                if (ff == "238C0000") // ApplePay
                    return true;
            }
            
            // === 3. VCPS 2.2: Token flag in IAD
            if (iad == null || iad.Length < 8) 
                return false;

            byte b0 = iad[0];
            byte b1 = iad[1];
            byte b2 = iad[2];
            byte b3 = iad[3];
            byte b4 = iad[4];
            
            // These markers appear ONLY on tokenized issuance
            if (b0 == 0x1F && b1 == 0x43) return true;
            if (b2 == 0x03 && b3 == 0x80) return true;
            if (b1 == 0x12 && b2 == 0x03) return true;
            
            // Token indicator bit
            if ((b4 & 0x01) == 0x01) return true;
            
            // Reached only when no byte pair matches and bit 0 of byte 4 is clear; an IAD starting
            // 06 01 0A 03 A0 ends here, while 06 01 0A 03 21 returns true at the bit test.
            return false;
        }

        /// <summary>
        /// Searches depth-first in preorder, so a node is checked before its children, and a match
        /// under an earlier node wins over a later sibling.
        /// </summary>
        private static Tlv FindTag(IEnumerable<Tlv> tlvs, string hexTag)
        {
            foreach (var tlv in tlvs)
            {
                if (tlv.HexTag == hexTag)
                    return tlv;

                if (tlv.Children != null && tlv.Children.Count > 0)
                {
                    var child = FindTag(tlv.Children, hexTag);
                    if (child != null)
                        return child;
                }
            }
            return null;
        }

        private static string GetHexString(byte[] arr)
        {
            var sb = new System.Text.StringBuilder(arr.Length * 2);
            foreach (var b in arr)
                sb.AppendFormat("{0:X2}", b);
            return sb.ToString();
        }

        /// <summary>
        /// Prefers the AFL tag 94, falls back to the value of tag 57, and returns null when neither
        /// is in the list.
        /// </summary>
        private static byte[] MasterCardAflSelector(ICollection<Tlv> tlv)
        {
            var aflValue = tlv.FirstOrDefault(x => x.HexTag == "94")?.Value;
            if (aflValue == null)
            {
                var tlv57 = tlv.FirstOrDefault(x => x.HexTag == "57");
                if (tlv57 == null)
                {
                    return null;
                }

                aflValue = tlv57.Value;
            }

            return aflValue;
        }


        /// <summary>
        /// Takes the value of tag 80 and drops its first two bytes, which in the tag 80 format are
        /// the Application Interchange Profile, leaving the AFL. When 80 is absent it returns the
        /// AFL tag 94 inside tag 77; returns null when neither is present.
        /// </summary>
        private static byte[] VisaAflSelector(ICollection<Tlv> tlv)
        {
            var tlv80 = tlv.FirstOrDefault(x => x.HexTag == "80");
            if (tlv80 == null)
            {
                var tlv77 = tlv.FirstOrDefault(x => x.HexTag == "77");
                return tlv77?.Children == null ? null : FindTag(tlv77.Children, "94")?.Value;
            }

            var aflValue = tlv80.Value;
            return aflValue?.Skip(2).Take(aflValue.Length - 2).ToArray();
        }

        /// <summary>
        /// Picks the number source in priority order: tag 5A, then tag 5F34 when its text is 16
        /// characters, then track 2 data in tag 57. An expiry from 5F24 overrides a track 2 date
        /// when DateTime.TryParse accepts its text. The number is trimmed, and anything not exactly
        /// 16 characters long yields null.
        /// </summary>
        private static Interfaces.CardData GetPan(Dictionary<string, Interfaces.CardData> mappedValues)
        {
            Interfaces.CardData pan = null;
            DateTime dateTime;
            if (mappedValues.ContainsKey("5A"))
            {
                pan = mappedValues["5A"];
            }
            else if (mappedValues.ContainsKey("5F34") && mappedValues["5F34"].Number.Length == 16)
            {
                pan = mappedValues["5F34"];
            }
            else if (mappedValues.ContainsKey("57"))
            {
                // Track 2 text is split at the D separator and F padding, and exactly two pieces
                // are required; 4111111111111111D2712101F gives 4111111111111111 and 2712101.
                var splitPan = mappedValues["57"].Number.Split(new[] { 'D', 'F' }, StringSplitOptions.RemoveEmptyEntries);
                if (splitPan.Length == 2)
                {
                    // Writes the bare number back into the mapped entry, so the dictionary entry
                    // and the returned object are the same instance.
                    mappedValues["57"].Number = splitPan[0];
                    pan = mappedValues["57"];
                    if (splitPan[1].Length >= 4)
                    {
                        // Reads the first four digits after the separator as YYMM, so 2712 becomes
                        // 27-12 and parses to the first day of that month; a failed parse leaves
                        // ValidTill unset.
                        var dateString = $"{splitPan[1][..2]}-{splitPan[1].Substring(2, 2)}";
                        if (DateTime.TryParseExact(dateString, "yy-MM", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dateTime))
                        {
                            pan.ValidTill = dateTime;
                        }
                    }
                }
            }

            if (mappedValues.ContainsKey("5F24") && (pan != null) &&
                DateTime.TryParse(mappedValues["5F24"].Number, out dateTime))
            {
                pan.ValidTill = dateTime;
            }

            if (pan == null)
            {
                return null;
            }

            pan.Number = pan.Number.Trim();
            if (pan.Number.Length != 16)
            {
                return null;
            }

            return pan;
        }

        /// <summary>
        /// Reads each record in the range with READ RECORD. P1 is the record number and P2 is the
        /// SFI shifted left three bits with 4 added to say P1 names a record, so SFI 2 gives 0x14.
        /// Returns the first record whose template 70 yields a valid number, with token flags taken
        /// from that record. Device failures end the search by rethrowing; other errors are logged
        /// and the next record is tried.
        /// </summary>
        private Interfaces.CardData SearchPanInSfi(SfiDataLocation location)
        {
            var readRecord = EmvCommand.ReadRecordCommand.ToArray();

            for (var record = location.First; record <= location.Last; record++)
            {
                try
                {
                    // Le is reset to 0 for each record because a 6C retry leaves the exact length
                    // in the shared buffer.
                    readRecord[4] = 0;
                    readRecord[2] = record;
                    var sfiByte = (byte)(location.Sfi << 3 | 4);
                    readRecord[3] = sfiByte;

                    var responseApdu = EmvCommand.SendCommand(_cardReader, readRecord, IsoCase.Case4Extended);
                    // Status 6C means the length was wrong and SW2 holds the exact length, so the
                    // command is sent once more with that Le.
                    if (responseApdu.SW1 == 0x6C)
                    {
                        readRecord[4] = responseApdu.SW2;
                        responseApdu = EmvCommand.SendCommand(_cardReader, readRecord, IsoCase.Case4Extended);
                    }

                    if (responseApdu.SW1 != 0x90)
                    {
                        continue;
                    }
                    
                    var responseData = responseApdu.GetData();

                    var tlv = Tlv.Parse(responseData);
                    var tlv70 = tlv.FirstOrDefault(x => x.HexTag == "70");
                    if (tlv70 == null)
                    {
                        continue;
                    }

                    // Acts as a quick filter on the raw template bytes: the byte 0x5A or 0x57
                    // anywhere in the value, not only as a tag, lets the record through to full parsing.
                    if (!tlv70.Value.Contains((byte)0x5A) && !tlv70.Value.Contains((byte)0x57))
                    {
                        continue;
                    }

                    var pan = GetPan(TagMapper.MapDataObjects(tlv70.Children));
                    if (pan == null)
                    {
                        continue;
                    }
                    
                    // Token tags are taken only from this record's direct children, while
                    // IsTokenPan searches the whole tree.
                    var formFactor = tlv70.Children.FirstOrDefault(x => x.HexTag == TagFormFactor)?.Value;
                    var iad        = tlv70.Children.FirstOrDefault(x => x.HexTag == TagIad)?.Value;
                    var tokenReqId = tlv70.Children.FirstOrDefault(x => x.HexTag == TagTokenReqId);

                    pan.IsToken = IsTokenizedCard(formFactor, iad, tokenReqId?.Value);

                    if (tokenReqId != null && tokenReqId.Value.Length > 0)
                    {
                        pan.TokenRequestor = MapTokenRequestor(tokenReqId.HexValue);
                    }

                    
                    Console.WriteLine($"SUCCESS. SFI = {location.Sfi}, First = {location.First}, Last = {location.Last}, Tokenized={pan.IsToken}");
                    return pan;
                }
                catch (EmvOperationException ex)
                {
                    if (ex.ErrorType == Interfaces.OperationResult.DeviceFailure)
                    {
                        throw;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
            }

            return null;
        }
        
        /// <summary>
        /// Looks only at the top level of the list, and the first rule that matches decides. A 9F19
        /// tag goes through the table and gives "Unknown Token Requestor" if unlisted. Next come
        /// the form factor's leading hex byte, then IAD byte 5, then a CVM result whose hex text
        /// contains 1E. With none of these it returns "Unknown".
        /// </summary>
        private string GetTokenRequestor(byte[] aid, IEnumerable<Tlv> tlvs)
        {
            // ---------------------------------------------------
            // 1) MasterCard / Wallet Path (9F19 + table lookup)
            //    Apple / Google / Samsung → all valid.
            // ---------------------------------------------------
            var tokenReqIdTag = tlvs.FirstOrDefault(t => t.HexTag == TagTokenReqId);
            if (tokenReqIdTag != null)
            {
                return MapTokenRequestor(tokenReqIdTag.HexValue);
            }
            
            var ffTag = tlvs.FirstOrDefault(t => t.HexTag == TagFormFactor);
            var iadTag = tlvs.FirstOrDefault(t => t.HexTag == TagIad);
            var cvmTag = tlvs.FirstOrDefault(t => t.HexTag == "9F34");
            
            // Form Factor indicates provisioning method
            if (ffTag != null)
            {
                var ff = ffTag.HexValue;

                if (ff.StartsWith("01"))  // Apple Wallet Token
                    return "Apple Pay";

                if (ff.StartsWith("02"))
                    return "Google Pay";
            }
            
            // IAD (9F10) may contain token indicator & requestor hints
            if (iadTag != null)
            {
                // MasterCard-specific:
                // IAD structure varies, but for Wallet: Bytes indicating token presence
                if (iadTag.Value.Length > 5 && iadTag.Value[5] == 0x05)
                    return "Apple Pay";

                if (iadTag.Value.Length > 5 && iadTag.Value[5] == 0x06)
                    return "Google Pay";
            }
            
            // CVM (9F34) may show mobile CVM = SPC (Secure Payment Confirmation - SPC = Samsung, Apple, Google)
            if (cvmTag != null)
            {
                var cvm = cvmTag.HexValue;

                if (cvm.Contains("1E"))
                    return "Consumer Device CVM (Mobile Wallet)";
            }
            
            return "Unknown";
        }

        
        /// <summary>
        /// Treats any non-empty form factor or token requestor ID as a token. Otherwise an IAD
        /// longer than four bytes counts when bit 0 of byte 4 is set, so byte 4 = 0x03 returns true
        /// and 0x02 returns false.
        /// </summary>
        private bool IsTokenizedCard(byte[] formFactor, byte[] iad, byte[] tokenReqId)
        {
            // --------------------------------------------------
            // MasterCard / Wallet (MIIN 05): FormFactor present
            // --------------------------------------------------
            if (formFactor != null && formFactor.Length > 0)
            {
                return true;
            }
            
            // --------------------------------------------------
            // MasterCard / Wallet (MIIN 05): Token Requestor ID
            // --------------------------------------------------
            if (tokenReqId != null && tokenReqId.Length > 0)
            {
                return true;
            }
            
            // --------------------------------------------------
            // MasterCard / Wallet (MIIN 04): Token indicator
            // In IAD, MC uses token identifier bit(s)
            // --------------------------------------------------
            if (iad != null && iad.Length > 4)
            {
                // MasterCard: bit 0x01 in IAD byte 4 often means Token Account
                var b4 = iad[4];
                if ((b4 & 0x01) == 0x01)
                {
                    return true;
                }
            }

            // Otherwise: Real PAN / Issuer-linked card
            return false;
        }

        /// <summary>
        /// Finds an AID in the directory response. It first looks for a 4F inside A5, BF0C and 61,
        /// as a PPSE answer carries. Failing that, it reads the directory file named by tag 88 from
        /// record 1, collects the 4F of each 61 entry and returns the first. Every exception,
        /// including its own NotFound ones, is logged and becomes null, so GetAid falls back to
        /// GuessAid.
        /// </summary>
        private byte[] GetAidFromPseFci(byte[] data)
        {
            try
            {
                var tlv = Tlv.Parse(data);

                // The first top-level TLV is taken as the FCI template; an empty parse throws here
                // and ends as null.
                var tlv6F = tlv.First();
                var tlvA5 = tlv6F.Children?.FirstOrDefault(x => x.HexTag == "A5");

                if (tlvA5 == null)
                {
                    throw new EmvOperationException("Cannot find EMV block in PSE FCI", Interfaces.OperationResult.NotFound);
                }

                // Support 4F Tag (ApplicationId)
                var applicationIdTag = tlvA5.Children?.FirstOrDefault(x => x.HexTag == "BF0C")?.Children?.FirstOrDefault(x => x.HexTag == "61")?.Children?.FirstOrDefault(x => x.HexTag == "4F")?.Value;
                if (applicationIdTag != null)
                {
                    return applicationIdTag;
                }

                var tlv88 = tlvA5.Children?.FirstOrDefault(x => x.HexTag == "88");
                if (tlv88 == null)
                {
                    throw new EmvOperationException("Cannot find SFI block in PSE FCI", Interfaces.OperationResult.NotFound);
                }

                var data88 = tlv88.Value;
                var sfi = data88[0];
                var readRecord = EmvCommand.ReadRecordCommand.ToArray();
                var sfiByte = (byte)(sfi << 3 | 4);
                readRecord[3] = sfiByte;
                var responseApduList = new List<byte[]>();
                var record = (byte)1;
                byte recordResponseCode = 0;
                while (true)
                {
                    readRecord[2] = record;
                    // A length learned from a 6C reply stays in use for all later records too.
                    readRecord[4] = recordResponseCode;
                    var responseApdu = EmvCommand.SendCommand(_cardReader, readRecord, IsoCase.Case4Extended);

                    // On 6C the same record is requested again with the length from SW2, and the
                    // record counter does not move.
                    if (responseApdu.SW1 == 0x6C)
                    {
                        recordResponseCode = responseApdu.SW2;
                        continue;
                    }

                    // Any other non-90 status ends the loop, which is how the end of the directory
                    // file is reached.
                    if (responseApdu.SW1 != 0x90)
                    {
                        break;
                    }

                    var responseData = responseApdu.GetData();
                    // An empty record is skipped rather than ending the read.
                    if (responseData.Length == 0)
                    {
                        record += 1;
                        continue;
                    }

                    var tlvData = Tlv.Parse(responseData);
                    if (!tlvData.Any(tlv => tlv.HexTag == "70"))
                    {
                        throw new EmvOperationException("Cannot find PSD record", Interfaces.OperationResult.NotFound);
                    }

                    foreach (var tlvItem in tlvData)
                    {
                        var a5Tlv = tlvItem.Children.FirstOrDefault(x => x.HexTag == "61");
                        if (a5Tlv != null)
                        {
                            var aid = a5Tlv.Children.First(tlv => tlv.HexTag == "4F");
                            responseApduList.Add(aid.Value);
                        }
                    }

                    record += 1;
                }

                if (responseApduList.Count > 0)
                {
                    return responseApduList.First();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            return null;
        }

        /// <summary>
        /// Sends SELECT for each candidate AID in list order and keeps the first one answered with
        /// SW1 90. The command carries Lc and the AID but no trailing Le byte, and the method
        /// returns null when no candidate is accepted.
        /// </summary>
        private byte[] GuessAid()
        {
            var selectApdu = EmvCommand.SelectAdfCommand.ToArray();
            byte[] aid = null;
            foreach (var aidString in EmvCommand.CandidateAids)
            {
                var aidBytes = aidString.FromHexString();
                selectApdu[4] = (byte)aidBytes.Length;
                var data = selectApdu.Concat(aidBytes).ToArray();
                var responseApdu = EmvCommand.SendCommand(_cardReader, data, IsoCase.Case4Extended);
                if (responseApdu.SW1 == 0x90)
                {
                    aid = aidBytes;
                    break;
                }
            }

            return aid;
        }
        
        /// <summary>
        /// The lookup uses the default string comparer, so it is exact and case-sensitive on the
        /// hex text.
        /// </summary>
        private string MapTokenRequestor(string tokenId)
        {
            if (!_masterTokenMap.TryGetValue(tokenId, out var requestor))
                return "Unknown Token Requestor";

            return requestor;
        }
    }
}
