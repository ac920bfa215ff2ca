/*
 * The translations store as the language dictionary reads it: the id of a language by its name and
 * all translations of a language.
 */
namespace Interfaces.DB;

public interface IDBLanguageManager
{
    int GetLanguageId(string name);

    Dictionary<int, Dictionary<string, Dictionary<int, string>>> FillLanguageDictionary(int langId);
}
