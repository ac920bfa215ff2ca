/*
 * Manages one payment signing key pair kept in the certificates repository. GenerateNewKeys
 * creates a pair, self-tests it and uploads its public half. SignPayment signs payment snapshots
 * with the private half. CheckPaymentSignCertificate runs at startup to create a missing pair or
 * resend an existing one. Two static gates, shared by every instance in the process, order the
 * work: _certEvent is held during generation and _certSendEvent during each upload. A stored key
 * counts as delivered once its TimeSent is set, and only a delivered key is ever replaced by a new
 * pair.
 */
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Data.BusinessObjects.Certificates;
using Galdelin.Kiosk.Data.BusinessObjects.Payments;
using Garvifen.BusinessObjects.Payments;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Handlers.Requests.Kiosks;
using Galdelin.Kiosk.Data.Repository.Certificates;
using Galdelin.Kiosk.Integration.Api;
using Galdelin.Kiosk.Interfaces.Providers;
using Galdelin.Kiosk.Processing.Certificates.Common.Implementations;
using CipherWrapperLib;
using MediatR;
using Microsoft.Extensions.Logging;
using Polly;
using Polly.Retry;
using SettingsConfig;
using Interfaces.Certificates;
using Utilities.ExtensionHelpers;
using System;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Serilog;

namespace Galdelin.Kiosk.Processing.Certificates
{
    public class CertificateManager : ICertificateManager
    {
        #region Fields

        private readonly ILogger<CertificateManager> Logger;
        private readonly CertificatesRepository _certificatesRepository;
        private readonly SettingsManager _settingsManager;
        private readonly ICertificatesApiClient _certificatesApiClient;
        private readonly ITerminalIdAccessor _termIdAccessor;
        private readonly ICertificateAccessor _certificateAccessor;
        private readonly IMediator _mediator;

        /// <summary>
        /// Snapshots and test text become bytes in code page 1251. On .NET this encoding exists
        /// only after CodePagesEncodingProvider is registered; otherwise this static initializer
        /// throws and the type cannot be used.
        /// </summary>
        private static Encoding _encoding = Encoding.GetEncoding("windows-1251");
        /// <summary>
        /// Generation gate. It starts signaled (open), is reset for the duration of GenerateNewKeys
        /// and is set again in its finally block.
        /// </summary>
        private static readonly ManualResetEvent _certEvent = new ManualResetEvent(true);
        /// <summary>
        /// Upload gate. It starts open and is reset and set again around each call to the private
        /// SendPaymentSignKey.
        /// </summary>
        private static readonly ManualResetEvent _certSendEvent = new ManualResetEvent(true);
        private static readonly object _certSendLock = new object();

        private IKioskPropertyProvider _kioskPropertyProvider;
        #endregion

        #region Properties
        private PaymentSignCertificate _paymentCertificate;
        /// <summary>
        /// Loaded from the repository on first read and then kept. A null result is not cached, so
        /// each read retries the load until a key exists; a successful upload and ClearSignKeys
        /// overwrite the cache.
        /// </summary>
        private PaymentSignCertificate PaymentCertificate => _paymentCertificate ?? (_paymentCertificate = _certificatesRepository.GeveldeNixSignCertificate());

        /// <summary>
        /// Tests the generation gate without blocking: WaitOne(0) returns false while
        /// GenerateNewKeys holds it reset.
        /// </summary>
        private bool InGenCertProcess => !_certEvent.WaitOne(0);

        /// <summary>
        /// These three flags are read from the kiosk property provider on every access and default
        /// to false.
        /// </summary>
        public bool EnableLoggingPaymentSnapshot => _kioskPropertyProvider.GetBool(KioskPropertyKeys.EnableLoggingPaymentSnapshot, false);
        public bool ResendPaymentSignCertAfterStart => _kioskPropertyProvider.GetBool(KioskPropertyKeys.ResendPaymentSignCertAfterStart, false);
        public bool ShouldAddSignCertSerialToPayment => _kioskPropertyProvider.GetBool(KioskPropertyKeys.ShouldAddSignCertSerialToPayment, false);

        protected Settings Settings => _settingsManager.Settings;
        #endregion

        #region Constructor
        public CertificateManager(
            ILogger<CertificateManager> logger,
            CertificatesRepository certificatesRepository,
            ICertificatesApiClient certificatesApiClient,
            ITerminalIdAccessor termIdAccessor,
            ICertificateAccessor certificateAccessor,
            SettingsManager settingsManager,
            IMediator mediator,
            IKioskPropertyProvider kioskPropertyProvider)
        {
            Logger = logger;
            _certificatesRepository = certificatesRepository;
            _certificatesApiClient = certificatesApiClient;
            _termIdAccessor = termIdAccessor;
            _certificateAccessor = certificateAccessor;
            _settingsManager = settingsManager;
            _mediator = mediator;
            _kioskPropertyProvider = kioskPropertyProvider;
        }
        #endregion

        #region Certificates

        /// <summary>
        /// Створення нового ключа та відправка його на сервер.
        /// </summary>
        public void GenerateNewKeys(X509Certificate2 certificate = null, bool throwException = false)
        {
            try
            {
                // Waits with no timeout until no upload is running. It only waits and does not
                // take the upload gate, so the upload started further down can still take it.
                _certSendEvent.WaitOne();
                // Waits at most 240 seconds for another generation to end, then takes the gate
                // whatever the wait returned.
                _certEvent.WaitOne(TimeSpan.FromSeconds(240));
                _certEvent.Reset();

                int retryCount = 3;
                // Retry(3) allows one run plus three retries. If every run fails and
                // throwException is false, the handler logs attempts 2 and 3, stays silent before
                // the fourth run, and the fourth exception then leaves the method. If
                // throwException is true, the handler rethrows on its third call, so only three
                // runs happen.
                Policy
                  .Handle<Exception>()
                  .Retry(retryCount, (ex, attemptNum) =>
                  {
                      // Rethrow the exception if this is the last retry attempt.
                      if (throwException && attemptNum == retryCount)
                      {
                          throw ex;
                      }
                      // Only update retry message if this is not the last atiimpt.
                      if (attemptNum != retryCount)
                      {
                          Logger.LogWarning($"Генерація ключів підпису спроба {attemptNum + 1}...");
                      }
                  })
                  .Execute(() =>
                  {
                      // The stored key is read again on every run. A retry after a failed upload
                      // therefore finds the unsent key and goes straight to resending instead of
                      // generating another pair.
                      PaymentSignCertificate certificate = _certificatesRepository.GeveldeNixSignCertificate();
                      // A new pair is made only when there is no key or the stored one was already
                      // delivered; an undelivered key is kept and resent.
                      if (certificate == null || certificate.TimeSent.HasValue)
                      {
                          // A non-zero result means generation failed. The else branch then
                          // returns normally, which Polly counts as success, so no retry follows.
                          if (CipherWrapper.GenerateRSAKeys(out var privateKey, out var publicKey, Settings.PaymentsSettings.PaymentSignKeySize) == 0)
                          {
                              string privateKeyStr = Convert.ToBase64String(privateKey);
                              string publicKeyStr = Convert.ToBase64String(publicKey);
                              string serialNum = Common.Implementations.Certificates.GetSerialFromKey(publicKey);
                              _certificatesRepository.InsertSignCertificate(
                                          privateKeyStr,
                                          publicKeyStr,
                                          serialNum,
                                          CertificateType.Sign);

                              // Re-read so that the self-test and the upload use the row as
                              // stored, including the CertificateId that CertificateCheck needs to
                              // delete it.
                              certificate = _certificatesRepository.GeveldeNixSignCertificate();
                              // On failure CertificateCheck deletes the row and sets this variable
                              // to null. The exception below then makes Polly run the body again,
                              // which generates a fresh pair.
                              if (!CertificateCheck(ref certificate))
                              {
                                  _mediator.Send(new AddEventLog(
                                      EventSource.CertificateCheck,
                                      EventCode.PaymentsSignCertificateNotFound
                                  )).RunSync();
                                  throw new Exception("Перевірка ключів підпису НЕ успішна.");
                              }
                          }
                          else
                          {
                              return;
                          }
                      }
                      // Reached both after a new pair is generated and when an undelivered key
                      // already existed.
                      if (certificate != null && !certificate.TimeSent.HasValue)
                      {
                          _mediator.Send(new AddEventLog(
                                      EventSource.CertificateCheck,
                                      EventCode.PaymentsSignCertificateOk
                                  )).RunSync();
                          // throwException is true here, so a failed upload throws and feeds the
                          // outer retry.
                          SendPaymentSignKey(certificate, true);
                      }


                  });
            }
            finally
            {
                // Reopens the generation gate even when the retries end in an exception.
                _certEvent.Set();
            }
        }

        /// <summary>
        /// Returns null when there is no key or a crypto step reports a non-zero code. Otherwise it
        /// stores the Base64 signature in payment.Sign and returns it.
        /// </summary>
        public string SignPayment(Payment payment)
        {
            if (PaymentCertificate == null) return null;

            // An undelivered key triggers one upload cycle first, but signing goes ahead whether
            // or not that upload succeeds.
            if (!PaymentCertificate.TimeSent.HasValue)
            {
                Logger.LogWarning("Ключ підпису платежу не відправлено на сервер, відправляємо ключ на сервер...");
                bool result = SendPaymentSignKey();
                Logger.LogWarning("Ключ підпису платежу " + (result ? string.Empty : "НЕ ") + "відправлено на сервер.");
            }

            PaymentSignSnapshot paymentSnapshot = new PaymentSignSnapshot(payment);

            paymentSnapshot.KioskId = _termIdAccessor.TerminalId.Value;
            // Hashes the 1251-encoded snapshot text, passing the private key bytes to ComputeHash,
            // then signs that hash with the same key.
            if (CipherWrapper.ComputeHash(
                _encoding.GetBytes(paymentSnapshot.ToString()),
                out byte[] hash,
                PaymentCertificate.PrivateKeyBytes) == 0)
            {
                if (CipherWrapper.CreateSign(
                        PaymentCertificate.PrivateKeyBytes,
                        hash,
                        out byte[] signature) == 0)
                {
                    if (EnableLoggingPaymentSnapshot)
                    {
                        Logger.LogWarning("PaymentSignSnapshot: " + paymentSnapshot.ToString());
                    }
                    if (ShouldAddSignCertSerialToPayment)
                    {
                        // Written only when the property flag is on; otherwise SignCertSn is left
                        // as it was.
                        payment.SignCertSn = PaymentCertificate.SerialNum.ForceNullIfEmpty();
                    }
                    payment.Sign = Convert.ToBase64String(signature);
                    return payment.Sign;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns true without contacting the server when there is no key or the key is already
        /// marked sent. Otherwise it returns the outcome of one upload cycle with its retries, and
        /// repository errors propagate.
        /// </summary>
        public bool SendPaymentSignKey()
        {
            PaymentSignCertificate certificate = _certificatesRepository.GeveldeNixSignCertificate();
            if (certificate != null && !certificate.TimeSent.HasValue)
            {
                return SendPaymentSignKey(certificate, isSend: true);
            }
            return true;
        }
        /// <summary>
        /// Deletes every stored signing key and drops the cache, so the next PaymentCertificate
        /// read goes back to the repository.
        /// </summary>
        public void ClearSignKeys()
        {
            _certificatesRepository.DeleteAllPaymentSignCertificate();
            _paymentCertificate = null;
        }

        /// <summary>
        /// Same logic as SendPaymentSignKey(), but any exception is logged at Information level and
        /// reported as false.
        /// </summary>
        public bool SafeSendPaymentSignKey()
        {
            try
            {
                PaymentSignCertificate certificate = _certificatesRepository.GeveldeNixSignCertificate();
                if (certificate != null && !certificate.TimeSent.HasValue)
                {
                    return SendPaymentSignKey(certificate, isSend: true);
                }
                return true;
            }
            catch (Exception he)
            {
                Logger.LogInformation(he.Message, he);
            }
            return false;
        }

        public bool CheckService()
        {
            return CheckPaymentSignCertificate();
        }

        /// <summary>
        /// Перевiрка на правильнiсть сертифiкатiв термiналу
        /// </summary>
        public bool CheckPaymentSignCertificate()
        {
            try
            {
                // Without the kiosk X509 certificate the check fails at once and no signing key is
                // generated.
                if (_certificateAccessor.Certificate == null)
                {
                    return false;
                }

                string msg = null;
                // Set when this check generates a key. That key has just been uploaded, so the
                // resend on start further down is skipped.
                bool fix = false;
                if (PaymentCertificate == null)
                {
                    try
                    {
                        Logger.LogWarning("Не знайдено сертифікат для підпису платежів, починаємо генерацію сертифіката.");
                        // Called with throwException false, so generation can still end in an
                        // exception after Polly's last run; the catch below turns it into a
                        // failure message.
                        GenerateNewKeys();
                        // PaymentCertificate reloads from the repository here if the cache is
                        // empty, so a key that was stored but not uploaded still counts as
                        // generated.
                        msg = PaymentCertificate != null ? "Згенеровано при старті термінала по причині відсутності сертифіката." : "Не вдалося згенерувати сертифікат при старті";
                        fix = true;
                    }
                    catch (Exception exc)
                    {
                        Log.Error("Помилка при генерації сертифікату підпису платежів.", exc);
                        msg = "Не вдалося згенерувати сертифікат при старті";
                    }
                }
                if (PaymentCertificate == null)
                {
                    Logger.LogWarning("Не знайдено сертифікату підпису платежів.");
                    _mediator.Send(new AddEventLog(
                            EventSource.CertificateCheck,
                            EventCode.PaymentsSignCertificateNotFound
                        )).RunSync();
                    return false;
                }
                if (!fix && ResendPaymentSignCertAfterStart)
                {
                    ResendPaymentSignCert();
                }
                Logger.LogWarning("Сертифікат підпису платежів в порядку.");
                // msg stays null unless a key was generated during this check.
                _mediator.Send(new AddEventLog(
                        EventSource.CertificateCheck,
                        EventCode.PaymentsSignCertificateOk,
                        msg
                    )).RunSync();
                return true;
            }
            catch (Exception exc)
            {
                Log.Error("Помилка при перевірці сертифікату підпису платежів.", exc);
            }
            return false;
        }

        /// <summary>
        /// Uploads cert's public key under the upload gate, retrying on failure. On success it
        /// marks the key sent when isSend is true and caches the key. It returns false after the
        /// last failed try, or throws when throwException is true.
        /// </summary>
        private bool SendPaymentSignKey(PaymentSignCertificate cert, bool throwException = false, bool isSend = true)
        {
            try
            {
                // Waits up to 240 seconds for another upload to finish, then takes the upload gate
                // whatever the wait returned.
                lock (_certSendLock)
                {
                    _certSendEvent.WaitOne(TimeSpan.FromSeconds(240));
                    _certSendEvent.Reset();
                }
                // Retries whenever the upload returns false: three tries in all, with 5 seconds
                // before the second and 10 seconds before the third. If all three fail, false
                // comes back about 15 seconds plus the call times after the start.
                var policy = Policy
                  .HandleResult<bool>(empty => empty == false)
                  .WaitAndRetryAsync(new[]
                  {
                                TimeSpan.FromSeconds(5),
                                TimeSpan.FromSeconds(10)
                  }, (empty, timespan) =>
                  {
                      if (!empty.Result)
                      {
                          Logger.LogWarning($"Помилка під час відправки PaymentSignCertificate на сервер. Наступна спроба через {timespan.TotalSeconds} секунд.");
                      }
                  });


                bool certificateSend = policy.ExecuteAsync(async () =>
                {
                    // Every exception is caught and turned into false, so the result-based policy
                    // also retries network and server errors.
                    try
                    {
                        Logger.LogInformation($"Відправка PaymentSignCertificate на сервер...");
                        await _certificatesApiClient.SendPaymentSignKeyAsync(new PaymentSignCertificateArgs()
                        {
                            KioskId = _termIdAccessor.TerminalId.Value,
                            CertificateType = cert.CertificateType,
                            PublicKey = cert.PublicKey,
                            SerialNum = cert.SerialNum,
                            TimeCreated = cert.TimeCreated
                        });
                        // With isSend false the repository's sent mark is left untouched;
                        // ResendPaymentSignCert uses this to push an already delivered key again.
                        if (isSend)
                        {
                            _certificatesRepository.MarkPaymentSignCertificateAsSent(cert.CertificateId);
                        }
                        Logger.LogInformation($"PaymentSignCertificate (SN:" + cert.SerialNum + ") успішно відправлено на сервер.");
                        _paymentCertificate = cert;
                        return true;
                    }
                    catch (Exception exp)
                    {
                        Logger.LogError(exp, exp.Message);
                        return false;
                    }
                }).RunSync();
                if (!certificateSend)
                {
                    string message = $"Не вдалося відправити PaymentSignCertificate (SN:" + cert?.SerialNum + ") на сервер.";
                    Logger.LogError(message);
                    // GenerateNewKeys relies on this exception to trigger its retry; other callers
                    // only get false.
                    if (throwException)
                    {
                        throw new Exception(message);
                    }
                }
                return certificateSend;
            }
            finally
            {
                // Reopens the upload gate whether the upload succeeded, failed or threw.
                _certSendEvent.Set();
            }
        }
        private void ResendPaymentSignCert()
        {
            try
            {
                Logger.LogInformation("Відправка ключа підпису на сервер по ознаці ResendPaymentSignCertAfterStart.");
                // Skipped while generation holds its gate, because GenerateNewKeys uploads the new
                // key itself.
                if (InGenCertProcess)
                {
                    Logger.LogInformation("Модуль в прцесі генерації ключа пропускаємо відправку.");
                    return;
                }
                // Sends the cached key, loading it if needed, without changing its sent mark.
                SendPaymentSignKey(PaymentCertificate, isSend: false);
            }
            catch (Exception exc)
            {
                Logger.Error(exc, "Помилка при ResendPaymentSignCert.");
            }

        }
        /// <summary>
        /// Self-test of a stored pair: hashes a fixed test text with the private key bytes, signs
        /// the hash, hashes the same text again with the public key bytes and verifies the
        /// signature. Any non-zero code or failed check deletes the row by CertificateId and sets
        /// the caller's variable to null through ref. The certificate passed in must not be null.
        /// </summary>
        private bool CertificateCheck(ref PaymentSignCertificate certificate)
        {
            Logger.LogInformation("Перевірка ключів підпису...");
            if (CipherWrapper.ComputeHash(_encoding.GetBytes("TesveldeNixSignCertificate"), out byte[] hash, certificate.PrivateKeyBytes) == 0)
            {
                if (CipherWrapper.CreateSign(
                    certificate.PrivateKeyBytes,
                    hash,
                    out byte[] sign) == 0)
                {
                    // The signature goes through Base64 and back before it is verified, the same
                    // form that SignPayment stores.
                    string signStr = Convert.ToBase64String(sign);
                    if (CipherWrapper.ComputeHash(_encoding.GetBytes("TesveldeNixSignCertificate"), out hash, certificate.PublicKeyBytes) == 0)
                    {
                        if (CipherWrapper.VerifySign(certificate.PublicKeyBytes, hash, Convert.FromBase64String(signStr)))
                        {
                            Logger.LogInformation("Перевірка ключів підпису успішна.");
                            return true;
                        }
                    }
                }
            }
            Logger.LogError("Перевірка ключів підпису НЕ успішна.");
            _certificatesRepository.DeletePaymentSignCertificate(certificate.CertificateId);
            certificate = null;
            return false;
        }
        #endregion
    }
}
