/*
 * Joins the payee, who has a bank, the payer text and the narrative.
 */
namespace Garvifen.BusinessObjects.Gioc.ItemData;

public class BankingDetails
{
    public Payee Payee { get; set; }
    public string Payer { get; set; }
    public Narrative Narrative { get; set; }
}
