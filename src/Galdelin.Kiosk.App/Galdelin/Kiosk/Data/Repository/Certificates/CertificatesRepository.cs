/*
 * Stores the kiosk's payment signing key pairs: reads the newest one, adds a new pair, marks one
 * as sent to the server and deletes one or all of them.
 */
using Galdelin.Kiosk.Data.BusinessObjects.Certificates;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Model.Certificates;
using Galdelin.Kiosk.Data.Repository.Base;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Microsoft.EntityFrameworkCore;

namespace Galdelin.Kiosk.Data.Repository.Certificates;

public class CertificatesRepository : BaseRepository
{
    public CertificatesRepository(IKioskDbContextFactory kioskDbContextFactory) : base(kioskDbContextFactory)
    {
    }

    /// <summary>
    /// The newest payment signing pair, or null when there is none.
    /// </summary>
    public PaymentSignCertificate? GeveldeNixSignCertificate()
    {
        // Each call opens its own context and disposes it on return, so no tracked state carries
        // over between calls.
        using var context = KioskDbContextFactory.CreateDbContext();
        // The newest pair is the matching row with the highest Id, projected before FirstOrDefault
        // so only the needed columns are read.
        return context.Certificates.AsNoTracking()
            .Where(x => x.CertificateType == (byte)CertificateType.PaymentSign)
            .OrderByDescending(x => x.Id)
            .Select(x => new PaymentSignCertificate
            {
                CertificateId = x.Id,
                CertificateType = x.CertificateType,
                PrivateKey = x.PrivateKey,
                PublicKey = x.PublicKey,
                SerialNum = x.SerialNum,
                TimeCreated = x.TimeCreated,
                TimeSent = x.TimeSent
            })
            .FirstOrDefault();
    }

    public void InsertSignCertificate(string privateKey, string publicKey, string serialNum, CertificateType certificateType)
    {
        using var context = KioskDbContextFactory.CreateDbContext();
        // The type is stored as a byte, so any CertificateType can be inserted here, not only
        // PaymentSign; creation and sent times are not set by this code.
        context.Certificates.Add(new Certificate
        {
            CertificateType = (byte)certificateType,
            PrivateKey = privateKey,
            PublicKey = publicKey,
            SerialNum = serialNum
        });
        // Nothing reaches the database until this call.
        context.SaveChanges();
    }

    public void MarkPaymentSignCertificateAsSent(int certificateId)
    {
        using var context = KioskDbContextFactory.CreateDbContext();
        // ExecuteUpdate writes straight to the database without loading the row. The id is not
        // checked against the type, and an unknown id updates nothing. The time is local, from
        // DateTime.Now.
        context.Certificates.Where(x => x.Id == certificateId)
            .ExecuteUpdate(setters => setters.SetProperty(x => x.TimeSent, DateTime.Now));
    }

    public void DeletePaymentSignCertificate(int certificateId)
    {
        using var context = KioskDbContextFactory.CreateDbContext();
        // Deletes by id whatever the certificate type; an unknown id deletes nothing.
        context.Certificates.Where(x => x.Id == certificateId).ExecuteDelete();
    }

    public void DeleteAllPaymentSignCertificate()
    {
        using var context = KioskDbContextFactory.CreateDbContext();
        // Only PaymentSign rows go; certificates of other types stay.
        context.Certificates
            .Where(x => x.CertificateType == (byte)CertificateType.PaymentSign)
            .ExecuteDelete();
    }
}
