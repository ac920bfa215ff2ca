/*
 * Maps the Certificates table: a payment signing key pair, its serial, when it was made and when
 * its public half was sent. The private key is stored encrypted (see CertificatesModelCreating).
 */
using System.ComponentModel.DataAnnotations;

namespace Galdelin.Kiosk.Data.Model.Certificates;

public class Certificate
{
    [Key]
    public int Id { get; set; }

    public byte CertificateType { get; set; }

    public string PrivateKey { get; set; } = null!;

    public string PublicKey { get; set; } = null!;

    public string? SerialNum { get; set; }

    public DateTime TimeCreated { get; set; }

    public DateTime? TimeSent { get; set; }
}
