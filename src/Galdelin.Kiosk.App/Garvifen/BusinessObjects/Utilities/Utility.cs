/*
 * Describes one bill payment with its id, name, formatting strings and a list of UtilityParameter
 * entries, and looks parameters up by name. Both lookups take the first parameter whose name
 * matches exactly and hand it to the Value<T> extension, which also copes with no match by
 * treating it as an empty value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Utilities
{
    [DataContract(Namespace = "")]
    public class Utility
    {
        /// <summary>
        /// Ідентифікатор комунального платежу
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string Id { get; set; }

        /// <summary>
        /// Ім'я комунального платежу (отримувача, можно клиента)
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string Name { get; set; }

        /// <summary>
        /// Формування опісля запиту (зменшення висоти анкети на кіоску до 600)
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool? NeedToPay { get; set; }

        /// <summary>
        /// Вказуються інтерв'ї функцій форматування даних
        /// C# : рядкове значення, представлене декількома засобами форматування (https://msdn.microsoft.com/ru-ru/library/dwhawy9k.aspx)
        /// VB: рядкове значення, представлене функцією ToString із переданим параметром "N2" - використовується для округлення до кількості знаків після коми (якщо не вказан - 2)
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string DescFormat { get; set; }

        /// <summary>
        /// рядкове значення, представлене функцією ToString із переданим параметром "N2" - використовується для округлення до кількості знаків після коми (якщо не вказан - 2)
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string DebtFormat { get; set; }

        /// <summary>
        /// Параметри комунального платежу
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public List<UtilityParameter> Parameters { get; set; }

        /// <summary>
        /// Throws when the named parameter is missing or its value is null or empty;
        /// Value&lt;string&gt; turns both cases into an empty string, which the check then rejects.
        /// Parameters itself must not be null, or LINQ throws before the check runs.
        /// </summary>
        public void CheckParamOnEmpty(string name)
        {
            var value = Parameters.FirstOrDefault(x => x.Name == name).Value<string>();
            if (String.IsNullOrEmpty(value))
                throw new Exception("Отсутствует обязательное значение в поле \"" + name + "\"");
        }

        /// <summary>
        /// A missing name gives null for a nullable T, an empty string for string, and an exception
        /// for any other type.
        /// </summary>
        public T GetParamValue<T>(string name)
        {
            return Parameters.FirstOrDefault(x => x.Name == name).Value<T>();
        }
    }
}
