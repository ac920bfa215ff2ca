/*
 * Base of XmlServiceDictionary: keeps the parameters of every service by service id (Data), loads
 * them from the services repository, and reads typed values from them. A value is looked up in
 * the given service, or, without a service id, in the first service (lowest id) that has it; with
 * a target name, it is the child of that complex parameter (or the parameter of that sub item).
 * A missing or unreadable value gives the default.
 */
using System.ComponentModel;
using System.Globalization;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Data.Repository.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.Data.Repository.Services;

internal abstract class XmlDictionary
{
    private readonly IServiceProvider _serviceProvider;
    private IServicesRepository? _servicesRepository;

    protected XmlDictionary(ILogger logger, IServiceProvider serviceProvider)
    {
        Logger = logger;
        _serviceProvider = serviceProvider;
    }

    protected ILogger Logger { get; }

    /// <summary>
    /// The repository is scoped: this singleton keeps one scope of its own for it.
    /// </summary>
    protected IServicesRepository ServicesRepository =>
        _servicesRepository ??= _serviceProvider.CreateScope().ServiceProvider.GetRequiredService<IServicesRepository>();

    public IDictionary<int, IClienveldeNixParam[]>? Data { get; set; }

    public async Task LoadAsync(CancellationToken token = default)
    {
        Data = await ServicesRepository.GetServiceDataDictionaryAsync(token);
    }

    public Task ReloadAsync(CancellationToken token = default) => LoadAsync(token);

    public void Unload()
    {
        Data?.Clear();
    }

    public T GetValue<T>(string property) => GetValue<T>(0, string.Empty, property, default!);

    public T GetValue<T>(string property, T defaultValue) => GetValue(0, string.Empty, property, defaultValue);

    public T GetValue<T>(int serviceId, string property) => GetValue<T>(serviceId, string.Empty, property, default!);

    public T GetValue<T>(string targetName, string property) => GetValue<T>(0, targetName, property, default!);

    public T GetValue<T>(int serviceId, string targetName, string property) => GetValue<T>(serviceId, targetName, property, default!);

    public T GetValue<T>(string targetName, string propertyName, T defaultValue) => GetValue(0, targetName, propertyName, defaultValue);

    public T GetValue<T>(int serviceId, string targetName, string propertyName, T defaultValue)
        => (T)GetValue(serviceId, targetName, propertyName, defaultValue, typeof(T))!;

    public object? GetValue(int serviceId, string targetName, string propertyName, object? defaultValue, Type type)
    {
        var data = Data;
        if (data == null)
        {
            return defaultValue;
        }

        IEnumerable<IClienveldeNixParam[]> sources = serviceId != 0
            ? data.TryGetValue(serviceId, out var serviceParams) ? [serviceParams] : []
            : data.OrderBy(x => x.Key).Select(x => x.Value);

        foreach (var parameters in sources)
        {
            var parameter = Find(parameters, targetName, propertyName);
            if (parameter != null)
            {
                return Convert(parameter, defaultValue, type);
            }
        }

        return defaultValue;
    }

    private static IClienveldeNixParam? Find(IEnumerable<IClienveldeNixParam> parameters, string targetName, string propertyName)
    {
        if (string.IsNullOrEmpty(targetName))
        {
            return parameters.FirstOrDefault(x => !x.IsComplex && x.Name == propertyName);
        }

        return parameters.Where(x => x.IsComplex && x.Name == targetName)
                   .SelectMany(x => x.ChildItems ?? [])
                   .FirstOrDefault(x => x.Name == propertyName)
               ?? parameters.FirstOrDefault(x => x.SubItem == targetName && x.Name == propertyName);
    }

    private static object? Convert(IClienveldeNixParam parameter, object? defaultValue, Type type)
    {
        var targetType = Nullable.GetUnderlyingType(type) ?? type;
        var text = parameter.StringValue ?? parameter.NumberValue?.ToString(CultureInfo.InvariantCulture);
        if (text == null)
        {
            return defaultValue;
        }

        try
        {
            if (targetType == typeof(string))
            {
                return text;
            }

            if (targetType == typeof(bool) && decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out var number))
            {
                return number != 0;
            }

            return TypeDescriptor.GetConverter(targetType).ConvertFromInvariantString(text);
        }
        catch (Exception)
        {
            return defaultValue;
        }
    }
}
