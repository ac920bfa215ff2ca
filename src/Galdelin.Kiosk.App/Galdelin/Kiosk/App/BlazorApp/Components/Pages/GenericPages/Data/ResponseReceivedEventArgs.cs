/*
 * Generic event data wrapping one response object of an IResponseData type; it cannot be changed
 * after construction.
 */
namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Data;

internal class ResponseReceivedEventArgs<T> : EventArgs
    where T : IResponseData
{
    public ResponseReceivedEventArgs(T responseData)
    {
        ResponseData = responseData;
    }

    public T ResponseData { get; }
}
