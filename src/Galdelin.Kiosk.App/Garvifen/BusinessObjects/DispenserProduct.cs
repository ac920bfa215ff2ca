/*
 * Pairs an integer id with an integer value, both set by its only constructor.
 */
namespace Garvifen.BusinessObjects
{
    public class DispenserProduct
    {
        public DispenserProduct(int id, int value)
        {
            Id = id;
            Value = value;
        }

        public int Id { get; set; }
        public int Value { get; set; }
    }
}
