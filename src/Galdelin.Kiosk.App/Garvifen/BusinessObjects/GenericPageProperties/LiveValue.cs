/*
 * A key and string value pair that can be built empty or with both values at once.
 */
namespace Garvifen.BusinessObjects.GenericPageProperties;

public class LiveValue
{
    public string Key { get; set; }
    public string Val { get; set; }

    public LiveValue()
    {
        
    }

    public LiveValue(string key, string val)
    {
        Key = key;
        Val = val;
    }
}
