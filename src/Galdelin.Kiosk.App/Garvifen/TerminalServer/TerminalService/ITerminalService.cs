/*
 * Declares the WCF contract that returns certificate bytes, built either from a kiosk ID and
 * serial or from generation arguments, with failures sent as TerminalServiceException faults.
 */
using Garvifen.BusinessObjects.Certificates;
using System;
using System.ServiceModel;

namespace Garvifen.TerminalServer.TerminalService
{
    [ServiceContract(Namespace = "Garvifen.TerminalServer.TerminalService")]
    public interface ITerminalService : IDisposable
    {
        /// <summary>
        /// The explicit Name fixes the operation's name on the wire, so renaming the method does
        /// not break existing clients.
        /// </summary>
        [OperationContract(Name = "GenerateNewCertificate")]
        [FaultContract(typeof(TerminalServiceException))]
        byte[] GenerateNewCertificate(int kioskId, string certSerial);

        [OperationContract(Name = "GenerateCertificate")]
        [FaultContract(typeof(TerminalServiceException))]
        byte[] GenerateCertificate(CertificateGenerationArgs args);
    }
}
