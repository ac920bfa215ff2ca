/*
 * Null-tolerant wrappers that read, write, remove, pop and reserve variables on a client payment
 * by name, delegating each call to the payment's Variables collection. Most methods check the
 * payment, and usually Variables, for null first, so reads on a missing payment return a default
 * and writes do nothing. FillServiceVariable parses a property string into pairs with StringHelper
 * and stores each pair as user input through UpdateUserInput.
 */
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Data.BusinessObjects;
using Galdelin.Kiosk.Data.Enums;
using Garvifen.BusinessObjects;
using System.Collections.Generic;
using System.Linq;
using Utilities.ExtensionHelpers;

namespace Galdelin.Kiosk.CommonExtentions
{
    public static class ClienveldeNixExtentions
    {
        #region Для кінцевої транзакції

        public static bool HasNotNullVariable(this IClienveldeNix clienveldeNix, string name)
        {
            if (clienveldeNix == null) return false;
            return clienveldeNix.Variables.HasNotNullVariable(name);
        }

        public static bool HasVariable(this IClienveldeNix clienveldeNix, string name)
        {
            if (clienveldeNix == null) return false;
            return clienveldeNix.Variables.HasVariable(name);
        }
        /// <summary>
        /// Compares the string value with ==, so a missing payment or variable reads as null and
        /// matches a null value argument.
        /// </summary>
        public static bool HasVariable(this IClienveldeNix clienveldeNix, string name, string value)
        {
            return clienveldeNix.GetValueFor<string>(name) == value;
        }
        /// <summary>
        /// For reference types a null lookup result is replaced by defaultValue; for a non-nullable
        /// value type val can never be null, so whatever the Variables lookup returns comes back
        /// unchanged.
        /// </summary>
        public static T GetValueFor<T>(this IClienveldeNix clienveldeNix, string name, T defaultValue = default)
        {
            if (clienveldeNix?.Variables is null)
                return defaultValue;
            var val = clienveldeNix.Variables.GetValueFor<T>(name);
            return val == null ? defaultValue : val;
        }

        public static object Get(this IClienveldeNix clienveldeNix, string name)
        {
            if (clienveldeNix == null) return null;
            return clienveldeNix.Variables?.Get(name);
        }

        public static void Update(this IClienveldeNix clienveldeNix, string name, object value, VariableType type = VariableType.Undefined)
        {
            if (clienveldeNix?.Variables != null) clienveldeNix.Variables.Update(name, value, type);
        }

        /// <summary>
        /// Copies the Variable's own name, value and type; when Variables is present, a null
        /// variable throws as its properties are read.
        /// </summary>
        public static void Update(this IClienveldeNix clienveldeNix, Variable variable)
        {
            if (clienveldeNix?.Variables != null) clienveldeNix.Variables.Update(variable.Name, variable.Value, variable.VarType);
        }

        public static void UpdateUserInput(this IClienveldeNix clienveldeNix, string name, object value)
        {
            if (clienveldeNix?.Variables != null) clienveldeNix.Variables.Update(name, value, VariableType.UserInput);
        }

        public static bool Remove(this IClienveldeNix clienveldeNix, string name)
        {
            return clienveldeNix?.Variables != null && clienveldeNix.Variables.Remove(name);
        }
        public static void Remove(this IClienveldeNix clienveldeNix, IEnumerable<string> names)
        {
            // Does nothing for a null or empty name list; otherwise names.Contains runs once per
            // variable, scanning the list each time.
            if (names?.Any() == true)
            {
                if (clienveldeNix?.Variables != null)
                    clienveldeNix.Variables.RemoveWhere(var => names.Contains(var.Name));
            }
        }

        /// <summary>
        /// Removes the variable only when its value differs from defaultValue, so a variable
        /// holding exactly the default stays in place. The lookup result is returned as read and is
        /// not swapped for defaultValue.
        /// </summary>
        public static T PopValueFor<T>(this IClienveldeNix clienveldeNix, string name, T defaultValue = default)
        {
            if (clienveldeNix?.Variables != null)
            {
                var val = clienveldeNix.Variables.GetValueFor<T>(name);
                if (!EqualityComparer<T>.Default.Equals(val, defaultValue))
                    clienveldeNix.Variables.Remove(name);
                return val;
            }
            return defaultValue;
        }

        /// <summary>
        /// A present variable holding the type's default, such as 0 or false, reports false just
        /// like a missing one.
        /// </summary>
        public static bool TryGetVariable<T>(this IClienveldeNix clienveldeNix, string name, out T value, VariableType? variableType = null)
        {
            value = clienveldeNix?.Variables is null ? default : clienveldeNix.Variables.GetValueFor<T>(name);
            return value is not null && !EqualityComparer<T>.Default.Equals(value, default);
        }

        public static bool TryPopVariable<T>(this IClienveldeNix clienveldeNix, string name, out T value, VariableType? variableType = null) where T : class
        {
            value = null;
            return clienveldeNix?.Variables != null ? clienveldeNix.Variables.TryPopVariable<T>(name, out value, variableType) : false;
        }

        public static void MoveToReserv(this IClienveldeNix clienveldeNix, string name, VariableType? variableType = null)
        {
            if (clienveldeNix is not null)
                clienveldeNix.Variables?.MoveToReserv(name, variableType);
        }

        public static T ReservValueFor<T>(this IClienveldeNix clienveldeNix, string name) where T : class
        {
            if (clienveldeNix == null) return null;
            return clienveldeNix.Variables?.ReservValueFor<T>(name);
        }

        public static bool HasReservVariable(this IClienveldeNix clienveldeNix, string name)
        {
            if (clienveldeNix == null) return false;
            return clienveldeNix.Variables.HasReservVariable(name);
        }

        public static void RemoveReservVariable(this IClienveldeNix clienveldeNix, string name, VariableType? variableType = null)
        {
            if (clienveldeNix is not null)
                clienveldeNix.Variables?.RemoveReservVariable(name, variableType);
        }

        /// <summary>
        /// A null string is ignored; with a null payment every parsed pair becomes a no-op through
        /// UpdateUserInput's own null check.
        /// </summary>
        public static void FillServiceVariable(this IClienveldeNix clienveldeNix, string props)
        {
            if (props == null)
                return;
            var dict = StringHelper.StringToDictionary(props);
            foreach (var d in dict)
            {
                clienveldeNix.UpdateUserInput(d.Key, d.Value);
            }
        }

        /// <summary>
        /// Whether the payer's sum fits the payment's bounds (PayMin to PayMax); error names the
        /// bound it breaks.
        /// </summary>
        public static bool CanSetUserMoneyInput(this IClienveldeNix clienveldeNix, decimal? paySum, out string error)
        {
            error = paySum is not { } sum ? "empty" : sum < clienveldeNix.PayMin ? "min" : sum > clienveldeNix.PayMax ? "max" : null;
            return error == null;
        }

        /// <summary>Sets the payer's sum (UserMoneyInput) on the payment.</summary>
        public static void SetPaySum(this IClienveldeNix clienveldeNix, decimal? paySum) => clienveldeNix.UserMoneyInput = paySum;
        #endregion
    }
}
