/*
 * Descriptors that CreateTemplate builds and BuildRenderTree draws: Tag is the label's translation
 * uid, and TemplateParams holds the mapped settings plus the phone mask, codes and keyboard type.
 */
using Garvifen.BusinessObjects.Enums;
using Garvifen.BusinessObjects.Payments;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.PaymentTemplate.TemplateContainer;

public class PaymentTemplateInput
{
	public PaymentTemplateInputParam TemplateParams { get; set; }
	public string TextLabel { get; set; }
	public int Tag { get; set; }
}

public class PaymentTemplateInputParam : PaymentTemplateParams
{
	public string Mask { get; set; }
	public IEnumerable<string> Codes { get; set; }
	public KeyboardType Type { get; set; }
}
