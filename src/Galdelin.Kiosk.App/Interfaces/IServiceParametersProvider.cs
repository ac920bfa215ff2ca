/*
 * Reads typed service parameters by property name, optionally narrowed by service id and target
 * name, with or without a default value.
 */
namespace Interfaces
{
    /// <summary>
    /// Провайдер параметров сервисов
    /// </summary>
    public interface IServiceParametersProvider
    {
        T GetValue<T>(string property);
        T GetValue<T>(string property, T defaultValue);
        T GetValue<T>(int serviceId, string property);
        T GetValue<T>(string targetName, string property);
        T GetValue<T>(int serviceId, string targetName, string property);
        T GetValue<T>(string targetName, string propertyName, T defaultValue);
        T GetValue<T>(int serviceId, string targetName, string propertyName, T defaultValue);
        /// <summary>
        /// Non-generic form that takes the Type as an argument and returns object, for callers that
        /// know the type only at run time.
        /// </summary>
        object GetValue(int serviceId, string targetName, string propertyName, object defaultValue, Type type);
    }
}
