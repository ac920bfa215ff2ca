/*
 * Reads, writes and removes named entries in a session variable list. Lookups take the first entry
 * whose Name matches exactly and, when a VariableType is given, whose VarType equals it; a null
 * type matches any. The Pop methods remove the found entry, and the reserve methods keep a copy
 * under the name plus "_reserv" with session scope. Typed reads return null or false, and the
 * OrDefault reads their given default, when the entry is missing or its value is not of the
 * requested type.
 */
using Galdelin.Kiosk.Data.Enums;
using Garvifen.BusinessObjects;

namespace Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;

public static class VariablesListExtentions
{
    /// <summary>
    /// Shared by all lists, so SetValue and MoveToReserv calls serialize against each other; the
    /// other methods do not take this lock.
    /// </summary>
    private static object _locker = new object();
    private static string PostFix = "_reserv";


    private static readonly string[] AccNumber = ["acc_number", "card_number"];

    public static bool HasVariable<T>(this IEnumerable<T> items, string name) where T : Variable
    {
        // Only this check, and HasReservVariable through it, ignores case; the other lookups
        // compare names exactly.
        return items?.FirstOrDefault(o => string.Equals(o.Name, name, StringComparison.InvariantCultureIgnoreCase)) is not null;
    }

    public static T? ValueFor<T>(this IEnumerable<Variable> items, string name, VariableType? variableType = null) where T : class
    {
        return items?.FirstOrDefault(x => (x.Name == name) && ((variableType == null) || (x.VarType == variableType)))?.Value as T;
    }

    public static T? PopValueFor<T>(this IList<Variable>? items, string name, VariableType? variableType = null) where T : class
    {
        var item = items?.FirstOrDefault(x => (x.Name == name) && ((variableType == null) || (x.VarType == variableType)));
        var value = item?.Value;
        if (item is not null)
        {
            // The entry is removed even if its value is not a T, in which case the method returns
            // null.
            items!.Remove(item);
        }

        return value as T;
    }

    public static bool ValueFor<T>(this IEnumerable<Variable> items, string name, out T? value, VariableType? variableType = null) where T : class
    {
        value = items?.FirstOrDefault(x => (x.Name == name) && ((variableType == null) || (x.VarType == variableType)))?.Value as T;
        return value is not null;
    }

    public static T? Value<T>(this IEnumerable<Variable> items, string name, VariableType? variableType = null) where T : struct
    {
        // The match is looked up a second time for the cast; a null value or one of another type
        // yields null.
        return (items?.FirstOrDefault(x => (x.Name==name) && ((variableType == null) || (x.VarType == variableType)))?.Value is T)
            ? (T?)items?.FirstOrDefault(x => (x.Name == name) && ((variableType == null) || (x.VarType == variableType)))?.Value
            : null ;
    }

    public static T? PopValue<T>(this IList<Variable>? items, string name, VariableType? variableType = null) where T : struct
    {
        var item = items?.FirstOrDefault(x => (x.Name == name) && ((variableType == null) || (x.VarType == variableType)));

        if (item is not null)
        {
            items!.Remove(item);
        }

        // As in PopValueFor, the entry is removed whatever the type of its value.
        return (item?.Value is T)
            ? (T?)item?.Value
            : null;
    }

    public static T? ValueForOrDefault<T>(this IEnumerable<Variable> items, string name, T? defValue = null, VariableType? variableType = null) where T : class
    {
        return (items?.FirstOrDefault(x => (x.Name == name) && ((variableType == null) || (x.VarType == variableType)))?.Value as T) ?? defValue;
    }

    public static bool ValueForOrDefault<T>(this IEnumerable<Variable> items, string name, out T? value, T? defValue = null, VariableType? variableType = null) where T : class
    {
        value= items?.FirstOrDefault(x => (x.Name == name) && ((variableType == null) || (x.VarType == variableType)))?.Value as T;
        var found = value is not null;
        value ??= defValue;
        return found;
    }


    public static T? ValueOrDefault<T>(this IEnumerable<Variable> items, string name, T? defValue = default, VariableType? variableType = null) where T : struct
    {
        return (items?.FirstOrDefault(x => (x.Name == name) && ((variableType == null) || (x.VarType == variableType)))?.Value is T)
            ? (T?)items?.FirstOrDefault(x => (x.Name == name) && ((variableType == null) || (x.VarType == variableType)))?.Value
            : defValue;
    }


    public static void SetValue(this IList<Variable>? items, string name, object value, VariableType? variableType = null)
    {
        lock (_locker)
        {
            // The lookup is by name only, so an existing entry of any type is overwritten and its
            // VarType is replaced by the given type or SessionScope.
            var item = items?.FirstOrDefault(x => x.Name == name);
            var varType = variableType ?? VariableType.SessionScope;
            if (item is not null)
            {
                item.Value = value;
                item.VarType = varType;
            }
            else
            {
                items!.Add(new Variable(name, value, varType));
            }
        }
    }

    public static void MoveToReserv(this IList<Variable>? items, string name, VariableType? variableType = null)
    {
        lock (_locker)
        {
            var item = items?.FirstOrDefault(x => (x.Name == name) && ((variableType == null) || (x.VarType == variableType)));
            if (item is not null)
            {
                // The copy always gets SessionScope, which is the type ReservValueFor filters on,
                // and an older reserve under the same name is overwritten. Example: "amount"
                // becomes "amount_reserv", and "amount" is removed.
                items.SetValue(name + PostFix, item.Value, VariableType.SessionScope);
                items!.Remove(item);
            }
        }
    }


    public static T? ReservValueFor<T>(this IEnumerable<Variable> items, string name) where T : class
    {
        return items.ValueFor<T>(name + PostFix, VariableType.SessionScope);
    }

    public static bool HasReservVariable<T>(this IEnumerable<T> items, string name) where T : Variable
    {
        return items.HasVariable(name + PostFix);
    }

    public static void RemoveReservVariable(this IList<Variable>? items, string name, VariableType? variableType = null)
    {
        items.RemoveVariable(name + PostFix, variableType);
    }

    public static void RemoveVariable(this IList<Variable>? items, string name, VariableType? variableType = null)
    {
        // Only the first matching entry is removed; RemoveVariables removes all matches.
        var item = items?.FirstOrDefault(x => (x.Name == name) && ((variableType == null) || (x.VarType == variableType)));

        if (item is not null)
        {
            items?.Remove(item);
        }
    }


    public static void RemoveVariables(this IList<Variable>? items, IEnumerable<string> names, VariableType? variableType = null)
    {
        // Matches are collected into a list first so the list is not modified while it is being
        // enumerated.
        var remItems = items!.Where(x => (names.Contains(x.Name) && ((variableType == null) || (x.VarType == variableType)))).ToList();

        foreach (var remItem in remItems)
        {
            items.Remove(remItem);
        }
    }

    public static bool TryGetVariable<T>(this IList<Variable>? items, string name, out T? value, VariableType? variableType = null) where T : class
    {
        // False when the entry is missing or its value is null or not a T; the list is left
        // unchanged, unlike TryPopVariable.
        value = items.ValueFor<T>(name, variableType);
        return value is not null;
    }

    public static bool TryPopVariable<T>(this IList<Variable>? items, string name, out T? value, VariableType? variableType = null) where T : class
    {
        value = items.PopValueFor<T>(name, variableType);
        return value is not null;
    }

    public static bool TryGetValue<T>(this IEnumerable<Variable> items, string name, out T value, VariableType? variableType = null) where T : struct
    {
        value = default;
        var item = items?.FirstOrDefault(x => (x.Name == name) && ((variableType == null) || (x.VarType == variableType)));

        // The pattern test fails for a missing entry, a null value or a value of another type,
        // leaving value at default and returning false.
        if (item?.Value is T itemValue)
        {
            value = itemValue;
            return true;
        }
        return false;
    }

    public static bool TryGetValue<T>(this IEnumerable<Variable> items, string name, out T? value, VariableType? variableType = null) where T : struct
    {
        // Same result as the overload above, but a failed lookup leaves value null instead of
        // default(T).
        value = null;
        var item = items?.FirstOrDefault(x => (x.Name == name) && ((variableType == null) || (x.VarType == variableType)));

        if (item?.Value is T itemValue)
        {
            value = itemValue;
            return true;
        }
        return false;
    }
    public static IEnumerable<string> GetExtendedDetailsForCheckingDuplicatesList(this IEnumerable<string> detailsForCheckingDuplicates)
    {
        var properties = detailsForCheckingDuplicates;

        if (detailsForCheckingDuplicates.Contains("acc_number"))
        {
            // Union appends "card_number" only if it is absent and also drops repeats from the
            // input; for ["acc_number","x"] the result is ["acc_number","x","card_number"]. The
            // Contains test is case-sensitive.
            properties = properties.Union(["card_number"]);
        }

        return properties;
    }

    public static bool CompareVariableName(this string varName, string name)
    {
        if (varName.Equals(name)) return true;

        // Names that differ are still equal when both are among the account aliases, ignoring
        // case: "ACC_NUMBER" matches "card_number", but "Foo" does not match "foo".
        if (AccNumber.Any(x => x.Equals(varName, StringComparison.InvariantCultureIgnoreCase))
            && AccNumber.Any(x => x.Equals(name, StringComparison.InvariantCultureIgnoreCase)))
        {
            return true;
        }
        return false;
    }

    public static bool HasVariableName(this IEnumerable<Variable> variables, string name)
    {
        return variables?.FirstOrDefault(o => CompareVariableName(o.Name, name)) is not null;
    }

    public static Variable? GetFirst(this IEnumerable<Variable> items, string name)
    {
        // Takes the first entry with an exact name, regardless of VarType.
        return items?.FirstOrDefault(x => (x.Name == name));
    }
}
