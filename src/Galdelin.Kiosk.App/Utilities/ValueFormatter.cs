/*
 * A payment detail's value as it is sent and shown: without the spaces around it. The variable
 * form (the selector BuildProperties hands to ToDictionary) takes the variable's value as text.
 */
using Garvifen.BusinessObjects;

namespace Utilities;

public static class ValueFormatter
{
    public static string Trim(string value) => value?.Trim();

    public static string Trim(string name, string value) => Trim(value);

    public static string Trim(Variable variable) => Trim(variable.Name, variable.Value?.ToString());
}
