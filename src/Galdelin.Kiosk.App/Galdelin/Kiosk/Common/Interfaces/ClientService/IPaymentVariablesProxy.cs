/*
 * Gives a payment's named variables a typed access layer. Lookups can filter by VariableType,
 * values are returned converted to a requested type, and Update writes them.
 * INotifyPropertyChanged lets bindings follow changes. Besides the main set there is a separate
 * reserve area, reached through MoveToReserv, ReservValueFor, HasReservVariable and
 * RemoveReservVariable. The Try and Pop methods report absence through a bool or a nullable
 * result, so callers need not call HasVariable first.
 */
using Galdelin.Kiosk.Data.Enums;
using Garvifen.BusinessObjects;
using System.ComponentModel;

namespace Galdelin.Kiosk.Common.Interfaces.ClientService;

public interface IPaymentVariablesProxy : INotifyPropertyChanged
{
    IReadOnlyList<Variable> GetAllByType(VariableType type);
    IReadOnlyList<Variable> GetAll(); 
    Variable GetFirst(string name, VariableType? type = null);
    Variable GetFirst(string[] names, VariableType? type = null);

    /// <summary>
    /// type defaults to VariableType.Unknown when not given.
    /// </summary>
    void Update(string name, object value, VariableType type = VariableType.Unknown);

    T GetValueFor<T>(string name, VariableType? type = null);
    T JsonValueFor<T>(string name) where T : class;

    bool HasVariable(string name);
    bool HasNotNullVariable(string name);
    bool TryGetVariable(string name, out Variable variable, VariableType? type = null);
    bool Remove(string name);
    void RemoveWhere(Func<Variable, bool> expr);
    decimal? TryGetDecimalValueFor(string name);
    string TryGetStringValueFor(string name);
    void Update(List<Variable> argsVars);
    IReadOnlyList<Variable> GetAllByType(VariableType[] type);
    bool? TryGetBitValueFor(string name);
    int? TryGetIntValueFor(string name);
    object? Get(string name);
    /// <summary>
    /// TryPopVariable and PopValueFor are limited to reference types, so a missing value can come
    /// back as null.
    /// </summary>
    bool TryPopVariable<T>(string name, out T? value, VariableType? variableType = null) where T : class;
    T? PopValueFor<T>(string name, VariableType? variableType = null) where T : class;
    void AddRange(IEnumerable<Variable> variables);
    void MoveToReserv(string name, VariableType? variableType = null);
    T? ReservValueFor<T>(string name) where T : class;
    void RemoveReservVariable(string name, VariableType? variableType = null);
    bool HasReservVariable(string name);
    IReadOnlyList<Variable> GetAllByType(Func<VariableType, bool> predicate);
    IReadOnlyList<Variable> GetAll(Func<Variable, bool> predicate);
    bool HasVariable(string name, string value);
    bool TryGetStringValue(string name, out string? value);
    bool TryGetVariableValue<T>(string name, out T? value, VariableType? type = null) where T : class;
}
