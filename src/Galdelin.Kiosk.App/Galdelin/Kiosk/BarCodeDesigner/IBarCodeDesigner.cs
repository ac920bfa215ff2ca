using Galdelin.Kiosk.Data.Model.Payments;
namespace Galdelin.Kiosk.BarCodeDesigner;

/// <summary>
/// Contract for turning a cassette into collection barcode text.
/// </summary>
public interface IBarCodeDesigner
{
  string MakeBarCode(Cassette moneyBag);
}
