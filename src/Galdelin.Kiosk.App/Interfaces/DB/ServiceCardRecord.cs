/*
 * One service engineer's login card as the card store and the card services pass it: the card and
 * PIN hashes, the owner, and the registration, approval and send times. A card is active once the
 * server has approved it.
 */
namespace Interfaces.DB;

public class ServiceCardRecord
{
    public string CardHash { get; set; } = null!;
    public string PinHash { get; set; } = null!;
    public string PinSalt { get; set; } = null!;
    public int UserId { get; set; }
    public DateTime RegisteredAt { get; set; }
    public DateTime? ApprovedAt { get; set; }
    public string? RegistrationId { get; set; }
    public DateTime? TimeSent { get; set; }
    public bool IsToken { get; set; }

    public bool IsActive => ApprovedAt.HasValue;
}
