/*
 * One line of the payer's details on a utility bill: a value with either a translated label (Uid)
 * or an icon in front of it.
 */
namespace Garvifen.BusinessObjects.CommunalProperties
{
    public class PayerInfo
    {
        public string Uid { get; set; }

        public PayerInfoIcon Icon { get; set; }

        public string Value { get; set; }

        public bool HasUid => !string.IsNullOrEmpty(Uid);
    }
}
