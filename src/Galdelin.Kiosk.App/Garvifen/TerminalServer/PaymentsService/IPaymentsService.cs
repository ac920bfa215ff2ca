/*
 * WCF service contract for the back-office payment service. It covers delivering payments, opening
 * and closing cassettes, validation, reading payments and batches, the StartNcp and ConfirmNcp
 * pair, ping, bank name and service lookups, notifications and encashment checks. Operations
 * marked with OperationContract have a fixed wire name and report server errors as a
 * FaultException of PaymentsServiceException. Several calls named Zip carry their data as byte
 * arrays.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.ServiceModel;
using Garvifen.BusinessObjects.KioskApi.Data.Receipt;
namespace Garvifen.TerminalServer.PaymentsService
{
    using Garvifen.BusinessObjects.NonCashPayments;
    using Garvifen.BusinessObjects.Service;
    using Garvifen.BusinessObjects;
    using Garvifen.BusinessObjects.Payments;


    /// <summary>
    /// The namespace is part of the message identity shared with the server, so changing it breaks
    /// the link.
    /// </summary>
    [System.ServiceModel.ServiceContractAttribute(Namespace="Garvifen.TerminalServer.PaymentsService")]
    public interface IPaymentsService : System.IDisposable {
        
        [System.ServiceModel.OperationContractAttribute(Name="DeliveryPayment")]
        [System.ServiceModel.FaultContractAttribute(typeof(Garvifen.TerminalServer.PaymentsService.PaymentsServiceException))]
        void DeliveryPayment(Payment payment);
        
        /// <summary>
        /// DeliveryPayment takes a Payment object, while DeliveryPaymentZip takes raw bytes
        /// instead.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Name="DeliveryPaymentZip")]
        [System.ServiceModel.FaultContractAttribute(typeof(Garvifen.TerminalServer.PaymentsService.PaymentsServiceException))]
        void DeliveryPaymentZip(byte[] payment);
        
        /// <summary>
        /// OpenCassette and CloseCassette both take a whole Cassette object.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Name="OpenCassette")]
        [System.ServiceModel.FaultContractAttribute(typeof(Garvifen.TerminalServer.PaymentsService.PaymentsServiceException))]
        void OpenCassette(Cassette cassette);
        
        [System.ServiceModel.OperationContractAttribute(Name="CloseCassette")]
        [System.ServiceModel.FaultContractAttribute(typeof(Garvifen.TerminalServer.PaymentsService.PaymentsServiceException))]
        void CloseCassette(Cassette cassette);
        
        /// <summary>
        /// Takes bytes but returns a typed OutValidateArgs.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Name="ValidateExZip")]
        [System.ServiceModel.FaultContractAttribute(typeof(Garvifen.TerminalServer.PaymentsService.PaymentsServiceException))]
        OutValidateArgs ValidateExZip(byte[] inValidateArgs);
        
        /// <summary>
        /// Takes a long payment id and returns a typed Payment.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Name="GeveldeNixZip")]
        [System.ServiceModel.FaultContractAttribute(typeof(Garvifen.TerminalServer.PaymentsService.PaymentsServiceException))]
        Payment GeveldeNixZip(long payId);
        
        /// <summary>
        /// servId is an int, unlike the long payment ids.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Name="GetServiceParameters")]
        [System.ServiceModel.FaultContractAttribute(typeof(Garvifen.TerminalServer.PaymentsService.PaymentsServiceException))]
        ServiceParameters GetServiceParameters(int servId);
        
        /// <summary>
        /// Sends the batch header and its payments together and returns an int, the same type as
        /// the id that GeveldeNixBatch takes.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Name="SavePaymentBatch")]
        [System.ServiceModel.FaultContractAttribute(typeof(Garvifen.TerminalServer.PaymentsService.PaymentsServiceException))]
        int SavePaymentBatch(PaymentBatch paymentBatch, System.Collections.Generic.List<Payment> payments);
        
        [System.ServiceModel.OperationContractAttribute(Name="GeveldeNixBatch")]
        [System.ServiceModel.FaultContractAttribute(typeof(Garvifen.TerminalServer.PaymentsService.PaymentsServiceException))]
        System.Collections.Generic.List<Payment> GeveldeNixBatch(int paymentBatchId);
        
        /// <summary>
        /// StartNcp and ConfirmNcp each take an In args object and return an Out args object.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Name="StartNcp")]
        [System.ServiceModel.FaultContractAttribute(typeof(Garvifen.TerminalServer.PaymentsService.PaymentsServiceException))]
        OutStartNcpArgs StartNcp(InStartNcpArgs inArgs);
        
        [System.ServiceModel.OperationContractAttribute(Name="ConfirmNcp")]
        [System.ServiceModel.FaultContractAttribute(typeof(Garvifen.TerminalServer.PaymentsService.PaymentsServiceException))]
        OutConfirmNcpArgs ConfirmNcp(InConfirmNcpArgs inArgs);
        
        /// <summary>
        /// Returns nothing, so a reachable service shows only as a call that ends without a fault.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Name="Ping")]
        [System.ServiceModel.FaultContractAttribute(typeof(Garvifen.TerminalServer.PaymentsService.PaymentsServiceException))]
        void Ping();
        
        /// <summary>
        /// Takes the bankMfo string and returns the bank name as a string.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Name="GetBankNameByMfo")]
        [System.ServiceModel.FaultContractAttribute(typeof(Garvifen.TerminalServer.PaymentsService.PaymentsServiceException))]
        string GetBankNameByMfo(string bankMfo);
        
        /// <summary>
        /// Takes no arguments and returns the whole list in one reply.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Name="GetServicesForTerminalPayment")]
        [System.ServiceModel.FaultContractAttribute(typeof(Garvifen.TerminalServer.PaymentsService.PaymentsServiceException))]
        System.Collections.Generic.List<ServiceForTerminalPayment> GetServicesForTerminalPayment();
        
        [System.ServiceModel.OperationContractAttribute(Name="SendPaymentNotification")]
        [System.ServiceModel.FaultContractAttribute(typeof(Garvifen.TerminalServer.PaymentsService.PaymentsServiceException))]
        void SendPaymentNotification(PaymentNotification notification);
        
        /// <summary>
        /// Takes a long cassette id and returns the check as a string.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Name="GetEncashmentCheck")]
        [System.ServiceModel.FaultContractAttribute(typeof(Garvifen.TerminalServer.PaymentsService.PaymentsServiceException))]
        string GetEncashmentCheck(long cassetteId);
        
        System.Collections.Generic.List<PaymentReceipt> GeveldeNixReceipts(long[] payIds);
        
        System.Collections.Generic.List<Payment> GeveldeNixsZip(string transactionId);
    }
}
