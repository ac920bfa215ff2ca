namespace Galdelin.Kiosk.App.BlazorApp.Components.Inputs.Select
{
    public class SelectItem<T>
    {
        public T Value { get; set; }
        public string Text { get; set; }
    }
}
