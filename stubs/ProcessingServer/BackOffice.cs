/*
 * The stand-in processing server's back office data: the catalogue and the kiosk's data that a run
 * posts, kept for the run, and the update routes the kiosk's refresh at its start and its remote
 * commands (UpdateServices 4, UpdateService 47, UpdateKioskProperties 6, UpdatePlayList 7,
 * UpdateStatisticsTypes 11, UpdateLanguages 12, UpdateBillAcceptInfos 18, UpdateDetailsDictionary 35,
 * UpdateAd 43, UpdateVirtualTokensBinsList 46) read, answered from what it keeps:
 *   POST /stub/back-office     a JSON object; each member, named by the route that answers it,
 *                              replaces what was kept under that name. Objects are written as the
 *                              kiosk reads them, under their data member names, enums by name:
 *     ServicesInfo             [ServiceInfo]: {"service":{"serviceId":1,"serviceName":..,"currency":..,
 *                              "group":..,"provider":..,"servParams":[..],..},"PayCommissions":[..]}
 *     ButtonsInfo              [ButtonInfo]: {"ID":1,"Name":..,"UniversalImage":..,"ServiceIds":[1,2],..}
 *     KioskInfoList            the kiosk's properties, {"name":"value",..}
 *     Ad                       [TerminalAd]; VirtualTokensBinsList: its text
 *     ButtonsType, StatisticsTypes, PlayList, Languages, BillAcceptInfos, AddressTable,
 *     PaymentDetailsDictionary, PaymentDetailsDictionary/Blacklist: answered as posted
 *   GET  .../Update/<name>     -> what was posted under that name (nothing posted: Program.cs's empty answer)
 *   GET  .../Update/ServicesInfoHashZip -> each service's id and hash (the MD5 of the service as kept),
 *                              zipped; POST .../ServicesInfoHashByServices: those of the ids asked
 *   GET  .../Update/ServicesInfoItemZip?servId=N -> the service N, zipped (null when there is none)
 *   GET  .../ButtonsInfo/GetButtonsHashes/Zip -> each button's id and hash (a Guid of its MD5), zipped
 *   GET  .../ButtonsInfo/GetButtonInfo/Zip?buttonId=N -> the button N with that hash, zipped
 *   GET  .../Update/Ad?adId=N  -> the ad N (null when there is none)
 *   GET  .../VirtualTokensBinsListZip?tokensHash=H -> the list, zipped; without it (Unchanged) when H
 *                              is the MD5 of the list the kiosk holds
 * A media file (Multimedia) posted without MultimediaMd5 gets the MD5 of the file the stand-in serves
 * at /files/content/<MultimediaCatalog>/<MultimediaName> (the kiosk's KioskApplication:ContentUrl).
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using Garvifen.BusinessObjects.KioskApi;

static class BackOffice
{
    private static readonly JsonObject Held = new();
    private static string _content;

    // Lists' item contracts, by the member that holds them (their namespace is the empty one).
    private static readonly Dictionary<string, string> Items = new()
    {
        ["commissions"] = "Commission", ["PayCommissions"] = "Commission", ["groups"] = "ServicesGroup",
        ["language"] = "ServicePageLangParam", ["servParams"] = "ServiceParams",
    };

    private static readonly XNamespace Arrays = "http://schemas.microsoft.com/2003/10/Serialization/Arrays";
    private static readonly XNamespace Common = "http://schemas.datacontract.org/2004/07/Garvifen.Common.BusinessObjects";
    private static readonly XNamespace Responses = "http://schemas.datacontract.org/2004/07/Garvifen.BusinessObjects.KioskApi.Contracts.Responses";

    public static void Map(WebApplication app, string files)
    {
        _content = Path.Combine(files, "content");
        app.MapPost("/stub/back-office", async (HttpRequest request) =>
        {
            var posted = (await JsonNode.ParseAsync(request.Body))!.AsObject();
            lock (Held)
            {
                foreach (var (name, value) in posted)
                    Held[name] = value?.DeepClone();
            }
            return Results.Ok();
        });
    }

    /// <summary>The answer of a route of the back office's data, or null for another route.</summary>
    public static IResult Answer(string route, IQueryCollection query, string body)
    {
        bool Is(string tail) => route.EndsWith(tail, StringComparison.OrdinalIgnoreCase);
        lock (Held)
        {
            var services = List("ServicesInfo").ToDictionary(s => (int)s["service"]!["serviceId"]!, Filled);
            var buttons = List("ButtonsInfo").ToDictionary(b => (int)b["ID"]!, Filled);
            if (Is("ServicesInfoHashZip/ServicesInfoHashByServices"))
            {
                var asked = JsonNode.Parse(body, new JsonNodeOptions { PropertyNameCaseInsensitive = true })?["ServiceIds"]?.AsArray()
                    .Select(id => (int)id!).ToHashSet() ?? [];
                return ServiceHashes(services.Where(s => asked.Contains(s.Key)));
            }
            if (body != null)
                return null;
            if (Is("Update/ServicesInfoHashZip"))
                return ServiceHashes(services);
            if (Is("Update/ServicesInfoItemZip"))
                return services.TryGetValue(int.Parse(query["servId"]!), out var service)
                    ? Results.Json(KioskServices.Zip(Xml("ServiceInfo", service, XNamespace.None)))
                    : Results.Json<object>(null);
            if (Is("ButtonsInfo/GetButtonsHashes/Zip"))
                return Results.Json(KioskServices.Zip(new XElement(Common + "ArrayOfButtonHash", buttons.Select(b =>
                    new XElement(Common + "ButtonHash", new XElement(Common + "ButtonId", b.Key), new XElement(Common + "Hash", Guid(b.Value)))))));
            if (Is("ButtonsInfo/GetButtonInfo/Zip"))
            {
                if (!buttons.TryGetValue(int.Parse(query["buttonId"]!), out var button))
                    return Results.Json<object>(null);
                button["Hash"] = Guid(button).ToString();
                return Results.Json(KioskServices.Zip(Xml(Common + "ButtonInfo", button, Common)));
            }
            if (Is("Update/Ad"))
                return Results.Json(List("Ad").FirstOrDefault(ad => ad["AdId"]?.ToString() == query["adId"].ToString()));
            if (Is("VirtualTokensBinsListZip"))
            {
                string list = (string)Held["VirtualTokensBinsList"];
                XNamespace update = Responses.NamespaceName + ".Update";
                return Results.Json(KioskServices.Zip(new XElement(update + "GetVirtualTokensBinsListResponse",
                    new XElement(Responses + "ResponseCode", (int)ApiStatusCode.Ok),
                    list == null || query["tokensHash"] == Md5(list) ? null : new XElement(update + "VirtualTokensBinsList", list))));
            }
            string name = Held.Select(p => p.Key).FirstOrDefault(n => Is("/Update/" + n));
            return name == null ? null : Results.Json(Held[name] is { } held ? Filled(held) : null);
        }
    }

    private static IEnumerable<JsonObject> List(string name) => (Held[name] as JsonArray ?? []).OfType<JsonObject>();

    /// <summary>A copy of what was posted, its media files given the MD5 of the files served.</summary>
    private static T Filled<T>(T posted) where T : JsonNode
    {
        var copy = (T)posted.DeepClone();
        foreach (var media in Objects(copy).Where(o => o["MultimediaName"] != null && o["MultimediaMd5"] == null).ToList())
        {
            string file = Path.Combine(_content, (string)media["MultimediaCatalog"] ?? "", (string)media["MultimediaName"]);
            if (File.Exists(file))
                media["MultimediaMd5"] = Convert.ToHexString(MD5.HashData(File.ReadAllBytes(file)));
        }
        return copy;
    }

    private static IEnumerable<JsonObject> Objects(JsonNode node) => node switch
    {
        JsonObject o => o.Select(p => p.Value).SelectMany(Objects).Prepend(o),
        JsonArray a => a.SelectMany(Objects),
        _ => []
    };

    private static string Md5(string text) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text)));

    private static Guid Guid(JsonObject button)
    {
        var copy = button.DeepClone().AsObject();
        copy.Remove("Hash");
        return new Guid(MD5.HashData(Encoding.UTF8.GetBytes(copy.ToJsonString())));
    }

    private static IResult ServiceHashes(IEnumerable<KeyValuePair<int, JsonObject>> services) =>
        Results.Json(KioskServices.Zip(new XElement("ArrayOfServiceInfoHash", services.Select(s => new XElement("ServiceInfoHash",
            new XElement("ServiceHash", Md5(s.Value.ToJsonString())), new XElement("ServiceId", s.Key))))));

    /// <summary>
    /// An object as DataContractSerializer writes it: its members in ordinal order, in the
    /// namespace of its contract (<paramref name="members"/>); the nested contracts' members in the
    /// empty namespace, lists' items under their contract's name, numbers and texts in Arrays'.
    /// </summary>
    private static XElement Xml(XName name, JsonNode node, XNamespace members)
    {
        var element = new XElement(name);
        if (node is JsonObject o)
        {
            foreach (var (key, value) in o.Where(p => p.Value != null).OrderBy(p => p.Key, StringComparer.Ordinal))
                element.Add(Xml(members + key, value, XNamespace.None));
        }
        else if (node is JsonArray a)
        {
            foreach (var item in a)
                element.Add(item is JsonObject
                    ? Xml(Items[name.LocalName], item, XNamespace.None)
                    : Xml(Arrays + (item!.GetValueKind() == JsonValueKind.String ? "string" : "int"), item, XNamespace.None));
        }
        else
        {
            element.Value = node.GetValueKind() == JsonValueKind.String ? node.GetValue<string>() : node.ToJsonString();
        }
        return element;
    }
}
