using Galdelin.Kiosk.Data.Model.Payments;
namespace Galdelin.Kiosk.BarCodeDesigner;

/// <summary>
/// Contract for building a T from a cassette, covariant in T.
/// </summary>
public interface IFactory<out T>
{
  T Create(Cassette cassette);
}
