/*
 * Exception naming the key and type of a property that does not implement ILiveValue.
 */
namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Data;

public class PropertyConfigurationException(string key, Type type) : Exception(
    $"Property of type ({type}) with key ({key}) does not " +
    $"support live values retrieving. Make sure {nameof(ILiveValue)} interface is inherited");
