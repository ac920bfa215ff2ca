/*
 * Keeps the payment's named variables in one immutable list. Every write replaces that list
 * atomically through ImmutableInterlocked.Update, so readers get a complete snapshot without
 * locking. Reads go through GetFirst, which matches names ignoring case and can also filter by
 * type. The typed getters build on GetFirst, converting stored objects to enums, numbers,
 * booleans, strings or JSON-deserialized objects. Writes add, replace, pop or remove entries and
 * match names with exact case. Reserve handling is passed to list extension helpers.
 */
using System.Collections.Immutable;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using Garvifen.BusinessObjects;
using JetBrains.Annotations;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Data.Enums;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Galdelin.Kiosk.Processing;

public class PaymentVariablesProxy : IPaymentVariablesProxy, INotifyPropertyChanged
{
    private readonly ILogger _logger;
    /// <summary>
    /// Never changed in place: each write builds a new list and swaps the field, so lists handed
    /// out earlier stay unchanged.
    /// </summary>
    private ImmutableList<Variable> _variables = [];

    public PaymentVariablesProxy(ILogger logger)
    {
        _logger = logger;
    }

    #region Variable

    public IReadOnlyList<Variable> GetAllByType(VariableType type) => _variables.Where(x => x.VarType == type).ToList();

    public IReadOnlyList<Variable> GetAllByType(VariableType[] type) => _variables.Where(x => type.Contains(x.VarType)).ToList();
    
    public IReadOnlyList<Variable> GetAllByType(Func<VariableType, bool> predicate) => _variables.Where(x => predicate(x.VarType)).ToList();

    /// <summary>
    /// Returns a copy, so callers can enumerate it while other threads keep writing.
    /// </summary>
    public IReadOnlyList<Variable> GetAll() => _variables.ToList();

    public IReadOnlyList<Variable> GetAll(Func<Variable, bool> predicate) => [.. _variables.Where(predicate)];

    /// <summary>
    /// Takes the earliest match in list order, so when AddRange has inserted a duplicate name the
    /// first entry added wins; a null type matches any type.
    /// </summary>
    public Variable? GetFirst(string name, VariableType? type = null)
        => GetAll().FirstOrDefault(x =>  x.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase) && (type == null || x.VarType == type));

    public Variable? GetFirst(string[] names, VariableType? type = null)
    {
        // Names are tried in the given order, so earlier names take priority: ["a","b"] returns a
        // even when b also exists.
        foreach (var name in names)
        {
            var result = GetFirst(name, type);
            if (result != null)
                return result;
        }
        return null;
    }

    public void Update(string name, object? value, VariableType type = VariableType.Input)
    {
        // Storing null counts as a delete, so this method never leaves a variable holding null.
        if (value == null)
        {
            Remove(name);
            return;
        }
        
        // The lambda may run more than once if another thread swaps the list first, so it must
        // compute only from the list it is given.
        ImmutableInterlocked.Update(ref _variables, list =>
        {
            // Matches by exact-case name only, not by type, so an existing variable of another
            // type is replaced and takes the new type.
            var item = list.FirstOrDefault(x => x.Name == name);
            if (item == null)
                return list.Add(new Variable(name, value, type));
            
            var newItem = new Variable(name, value, type);
            return list.Replace(item, newItem);
        });
    }

    public void Update(List<Variable> variables)
    {
        foreach (var v in variables)
            Update(v.Name, v.Value, v.VarType);
    }

    public T GetValueFor<T>(string name, VariableType? type = null)
    {
        var variable = GetFirst(name, type);

        if (variable?.Value == null)
            return default!;

        // Unwraps Nullable so that T of int? converts like int; for example, a stored string "42"
        // requested as int? goes through ChangeType and yields 42.
        var targetType = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);

        try
        {
            if (targetType.IsEnum)
            {
                // Enum names parse ignoring case, and numeric values become the member with that
                // underlying value.
                if (variable.Value is string s)
                    return (T)Enum.Parse(targetType, s, true);

                return (T)Enum.ToObject(targetType, variable.Value);
            }

            if (targetType.IsAssignableFrom(variable.Value.GetType()))
                return (T)variable.Value;

            // Invariant culture keeps parsing independent of the kiosk's locale, so "1.5" reads as
            // 1.5 for a decimal.
            return (T)Convert.ChangeType(variable.Value, targetType, CultureInfo.InvariantCulture);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error converting variable '{Name}' with value '{Value}' to type {Type}", name, variable.Value, typeof(T).Name);
            return default!;
        }
    }

    public T? PopValueFor<T>(string name, VariableType? variableType = null) where T : class
    {
        T? result = null;

        // result is assigned again on each run of the lambda, so it reflects the list that was
        // finally stored.
        ImmutableInterlocked.Update(ref _variables, list =>
        {
            var item = list.FirstOrDefault(x => x.Name == name && (variableType == null || x.VarType == variableType));
            if (item != null)
            {
                // The entry is removed even when its value is not a T, and the call then returns
                // null.
                result = item.Value as T;
                return list.Remove(item);
            }
            return list;
        });

        return result;
    }

    public bool TryPopVariable<T>(string name, out T? value, VariableType? variableType = null) where T : class
    {
        value = this.PopValueFor<T>(name, variableType);
        return value != null; 
    }

    public object? Get(string name) => GetFirst(name)?.Value;

    public decimal? TryGetDecimalValueFor(string name)
    {
        var variable = GetFirst(name);
        if (variable?.Value == null)
            return null;

        if (variable.Value is decimal)
            return (decimal)variable.Value;

        // NumberStyles.Any accepts thousands separators, signs and surrounding spaces; for
        // example, " 1,234.50 " gives 1234.50.
        if (decimal.TryParse(variable.Value.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out var result))
            return result;

        return null;
    }

    public int? TryGetIntValueFor(string name)
    {
        var variable = GetFirst(name);
        if (variable?.Value == null)
            return null;

        if (variable.Value is int)
            return (int)variable.Value;
        
        // A boxed long 7 fails the int test above but parses from its text "7", while "12.5"
        // returns null.
        if (int.TryParse(variable.Value.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out var result))
            return result;

        return null;
    }

    /// <summary>
    /// Десереализация обьекта, хранящегося в переменной в формате Json
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="name">Имя переменной</param>
    /// <returns></returns>
    public T? JsonValueFor<T>(string name) where T : class
    {
        if (string.IsNullOrEmpty(name))
            throw new ArgumentNullException(nameof(name));

        // GetValueFor turns non-string values into text first; a missing or empty value returns
        // null without deserializing.
        var jsonStr = GetValueFor<string>(name);

        if (string.IsNullOrEmpty(jsonStr))
            return null;

        try
        {
            return JsonConvert.DeserializeObject<T>(jsonStr);
        }
        catch (Exception e)
        {
            _logger.LogError(e, e.Message);
            return null;
        }
    }

    public bool HasVariable(string name) => GetFirst(name) != null;
    /// <summary>
    /// Compares the value's text ordinally, so 5 stored as an int matches "5".
    /// </summary>
    public bool HasVariable(string name, string value) => GetFirst(name)?.Value?.ToString() == value;

    public bool HasNotNullVariable(string name)
    {
        var variable = GetFirst(name);
        return variable?.Value != null;
    }

    public bool TryGetVariable(string name, out Variable? variable, VariableType? type = null)
    {
        variable = GetFirst(name, type);
        // Returns true only for a non-null value, although variable is set whenever the name
        // matches.
        return variable?.Value != null;
    }

    public bool TryGetVariableValue<T>(string name, out T? value, VariableType? type = null) where T : class
    {
        var val = GetValueFor<T>(name, type);
        value = val;
        return value != null;
    }

    public string? TryGetStringValueFor(string name)
    {
        return GetFirst(name)?.Value?.ToString();
    }

    public bool TryGetStringValue(string name, out string? value)
    {
        var variable = GetFirst(name);
        value = variable?.Value?.ToString();
        // Unlike TryGetVariable, this returns true for any existing variable, even one whose value
        // is null.
        return variable != null;
    }

    public bool? TryGetBitValueFor(string name)
    {
        var variable = GetFirst(name);
        // Only the text "1" counts as true; "0", "true" or any other text gives false, and a
        // missing variable gives null.
        if (variable?.Value != null)
            return variable.Value.ToString() == "1";

        return null;
    }

    public bool Remove(string name)
    {
        var removed = false;

        ImmutableInterlocked.Update(ref _variables, list =>
        {
            // Uses an exact-case match, unlike GetFirst, and removes only the first matching
            // entry.
            var item = list.FirstOrDefault(x => x.Name == name);
            if (item != null)
            {
                removed = true;
                return list.Remove(item);
            }
            return list;
        });
        
        return removed;
    }

    public void RemoveWhere(Func<Variable, bool> expr) =>
        ImmutableInterlocked.Update(ref _variables, list => list.RemoveAll(x => expr(x)));

    public void AddRange(IEnumerable<Variable>? variables)
    {
        if (variables != null)
        {
            // Appends the variables as given without checking names, so a name already present
            // becomes a duplicate that GetFirst hides behind the older entry.
            ImmutableInterlocked.Update(ref _variables, list => list.AddRange(variables));
        }
    }

    public void MoveToReserv(string name, VariableType? variableType = null)
    {
        ImmutableInterlocked.Update(ref _variables, list =>
        {
            list.MoveToReserv(name, variableType);
            return list;
        });
    }

    #region ReservVariable

    /// <summary>
    /// Reserve lookups run the list extension helpers on a snapshot copy.
    /// </summary>
    public bool HasReservVariable(string name) => GetAll().HasReservVariable(name);

    public T? ReservValueFor<T>(string name) where T : class => GetAll().ReservValueFor<T>(name);

    public void RemoveReservVariable(string name, VariableType? variableType = null)
    {
        ImmutableInterlocked.Update(ref _variables, list =>
        {
            list.RemoveReservVariable(name, variableType);
            return list;
        });
    }

    #endregion

    #endregion

    #region INotifyPropertyChanged

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Вызвать событие <see cref="PropertyChanged"/>
    /// </summary>
    /// <param name="propertyName">Имя обновляемой <see cref="Property"/></param>
    [NotifyPropertyChangedInvocator]
    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    #endregion
}
