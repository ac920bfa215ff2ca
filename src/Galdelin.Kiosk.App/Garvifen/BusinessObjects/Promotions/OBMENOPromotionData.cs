/*
 * Holds one cash top-up promotion: a minimal cash amount, an additional amount, a gift amount, a
 * banner style and an ID.
 */
using System.Diagnostics;

namespace Garvifen.BusinessObjects.Promotions
{
	[DebuggerDisplay("{MinimalCashAmount} - {AdditionalAmount}|{GiftAmount} Style:({BannerStyle})")]
	public class OBMENOPromotionData
	{
		public decimal MinimalCashAmount { get; set; }
		public decimal AdditionalAmount { get; set; }
		public decimal GiftAmount { get; set; }
		public string BannerStyle { get; set; }
		public string Id { get; set; }
	}
}
