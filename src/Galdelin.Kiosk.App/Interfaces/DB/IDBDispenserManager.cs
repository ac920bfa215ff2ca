/*
 * Maps dispenser cells to products, adds products, and decreases a product's value.
 */
using Garvifen.BusinessObjects;

namespace Interfaces.DB
{
	public interface IDBDispenserManager
	{
		void UpdateDispenserCell(int cell, int productId);

		int? AddProduct(int value);

		DispenserProduct GetCellProduct(int cell);

		void DecreaseProductValue(int productId);
	}
}
