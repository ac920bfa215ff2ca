/*
 * WCF service contract through which the kiosk sends events to the back office: log entries,
 * packed logs, device changes, traffic, statistics, open locks, votes and connection settings
 * history. Every operation returns nothing, so a call has succeeded only when it ends without a
 * fault.
 */
namespace Garvifen.TerminalServer.EventsService {
    using System.Net.Http;
    using System;
    using System.ServiceModel;
    using Garvifen.BusinessObjects.Event;
    using Garvifen.BusinessObjects.Kiosk;
    using System.Collections.Generic;
    using Garvifen.BusinessObjects;
    using Garvifen.Common.BusinessObjects;
    

    /// <summary>
    /// The contract namespace is part of the message identity shared with the server, so changing
    /// it breaks the link.
    /// </summary>
    [System.ServiceModel.ServiceContractAttribute(Namespace="Garvifen.TerminalServer.EventsService")]
    public interface IEventsService : System.IDisposable {
        
        /// <summary>
        /// Each operation fixes its wire name with Name, so renaming the C# method keeps the
        /// message the same; errors arrive as a FaultException of EventsServiceException.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Name="NewEventLogEntry")]
        [System.ServiceModel.FaultContractAttribute(typeof(Garvifen.TerminalServer.EventsService.EventsServiceException))]
        void NewEventLogEntry(EventLog eventLogEntry);
        
        /// <summary>
        /// The entries travel as one byte array rather than as EventLog objects.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Name="NewEventLogsZip")]
        [System.ServiceModel.FaultContractAttribute(typeof(Garvifen.TerminalServer.EventsService.EventsServiceException))]
        void NewEventLogsZip(byte[] eventLogsZip);
        
        [System.ServiceModel.OperationContractAttribute(Name="KioskDevicesChanged")]
        [System.ServiceModel.FaultContractAttribute(typeof(Garvifen.TerminalServer.EventsService.EventsServiceException))]
        void KioskDevicesChanged(KioskDevices kioskDevices);
        
        [System.ServiceModel.OperationContractAttribute(Name="NewKioskTraffic")]
        [System.ServiceModel.FaultContractAttribute(typeof(Garvifen.TerminalServer.EventsService.EventsServiceException))]
        void NewKioskTraffic(KioskTraffic kioskTraffic);
        
        /// <summary>
        /// Statistics for several kiosks go in one call as a list.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Name="NewTerminalStatistics")]
        [System.ServiceModel.FaultContractAttribute(typeof(Garvifen.TerminalServer.EventsService.EventsServiceException))]
        void NewTerminalStatistics(System.Collections.Generic.List<KioskStatistics> kiosksStatistics);
        
        /// <summary>
        /// KioskLosk is used as named; the list holds all the locks sent in one call.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Name="NotClosedKioskLocks")]
        [System.ServiceModel.FaultContractAttribute(typeof(Garvifen.TerminalServer.EventsService.EventsServiceException))]
        void NotClosedKioskLocks(System.Collections.Generic.List<KioskLosk> kiosksLosks);
        
        [System.ServiceModel.OperationContractAttribute(Name="SaveVotingStatistic")]
        [System.ServiceModel.FaultContractAttribute(typeof(Garvifen.TerminalServer.EventsService.EventsServiceException))]
        void SaveVotingStatistic(System.Collections.Generic.List<SurveyVoteData> voteData);
        
        /// <summary>
        /// Takes a single ConnectionSettingsConfig, not a list.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Name="SaveConfigConnectionHistory")]
        [System.ServiceModel.FaultContractAttribute(typeof(Garvifen.TerminalServer.EventsService.EventsServiceException))]
        void SaveConfigConnectionHistory(Garvifen.BusinessObjects.ConnectionSettingsConfig settingsHistory);
    }
}
