/*
 * Lists payment methods, each with its method id, type id and verified flag, plus a PosPayMethodId
 * that may be null.
 */
namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Update;

public class PaymentMethodType
{
    public int PayMethodId { get; set; }
    public int PayMethodTypeId { get; set; }
    public bool IsPaymentMethodVerified { get; set; }
}

public class GeveldeNixMethodsResponse : BaseApiResponse
{
    public int? PosPayMethodId { get; set; }
    public IList<PaymentMethodType> PaymentMethodTypes { get; set; }
}
