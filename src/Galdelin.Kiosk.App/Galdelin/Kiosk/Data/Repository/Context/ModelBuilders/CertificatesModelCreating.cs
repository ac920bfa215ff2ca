/*
 * Configures certificate rows: TimeCreated defaults to local time, and PrivateKey is stored as
 * VARCHAR holding the text produced by EncryptAesBase64 instead of the plain key, and is turned
 * back by DecryptAesBase64 on read.
 */
using Galdelin.Kiosk.Data.Model.Certificates;
using Galdelin.Kiosk.Utilities.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using System.Security.Cryptography.X509Certificates;

namespace Galdelin.Kiosk.Data.Repository.Context.ModelBuilders;

public static class CertificatesModelCreating
{
	public static ModelBuilder OnCertificatesModelCreating(this ModelBuilder modelBuilder)
	{
		modelBuilder.Entity<Certificate>().Property(x => x.TimeCreated)
			.HasDefaultValueSql("DATETIME('now', 'localtime')");

		modelBuilder.Entity<Certificate>().Property(p => p.PrivateKey)
			.HasColumnType("VARCHAR")
			.HasConversion(new EncryptedStringConverter());

		return modelBuilder;
	}
}

public class EncryptedStringConverter : ValueConverter<string, string>
{
	/// <summary>
	/// Read on each conversion, so values are encrypted and decrypted with whichever certificate
	/// CertificatesHelper.Current returns at that moment.
	/// </summary>
	private static X509Certificate2 Certificate => CertificatesHelper.Current;

	public EncryptedStringConverter() : base(
		v => Encrypt(v),
		v => Decrypt(v)
	)
	{
	}

	private static string Encrypt(string value) =>
		CertificatesHelper.EncryptAesBase64(value, Certificate);

	private static string Decrypt(string value) =>
		CertificatesHelper.DecryptAesBase64(value, Certificate);
}
