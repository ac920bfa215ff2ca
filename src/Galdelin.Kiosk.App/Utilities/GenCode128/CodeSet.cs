/*
 * Declares Code 128 barcode code sets A and B, with CodeA equal to 0.
 */
namespace Utilities.GenCode128;

public enum CodeSet
{
    CodeA,
    CodeB
}
