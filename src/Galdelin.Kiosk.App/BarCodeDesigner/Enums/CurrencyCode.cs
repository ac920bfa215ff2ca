/*
 * ISO 4217 numeric currency codes; the barcode uses Hryvnia.
 */
namespace BarCodeDesigner.Enums;

public enum CurrencyCode
{
  Ruble = 643,
  Dollar = 840,
  Euro = 978,
  Hryvnia = 980,
}
