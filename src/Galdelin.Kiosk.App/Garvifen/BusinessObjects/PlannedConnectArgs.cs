/*
 * Collects the state reported at a scheduled connect: current cassette id, kiosk clock in UTC,
 * network interface and signal readings, hardware details, cell and balance strings, phone number,
 * last touch time, user, machine name and POS serial number. Every field is a data member with
 * EmitDefaultValue = false, so nulls, zeros and DateTime.MinValue are dropped from the serialized
 * form and come back as defaults on read. The wire names are the private field names, not the
 * property names.
 */
using System;
using Garvifen.BusinessObjects.HardwareInfo;

namespace Garvifen.BusinessObjects
{
    [System.Runtime.Serialization.DataContract(Name = "PlannedConnectArgs", Namespace = "")]
    public class PlannedConnectArgs
    {
        /// <summary>
        /// Serialized as currentCassetteId and exposed as CurrentCassette. A value of 0 is omitted
        /// on write, so a receiver cannot tell 0 from an absent id.
        /// </summary>
        [System.Runtime.Serialization.DataMember(EmitDefaultValue = false)]
        private Int64 currentCassetteId;
        [System.Runtime.Serialization.DataMember(EmitDefaultValue = false)]
        private DateTime? kioskTimeUtc;
        /// <summary>
        /// Nullable, so 0 is a real reading and is still written; only null is omitted.
        /// </summary>
        [System.Runtime.Serialization.DataMember(EmitDefaultValue = false)]
        private int? modemSignalQuality;
        [System.Runtime.Serialization.DataMember(EmitDefaultValue = false)]
        private string networkInterfaceName;
        [System.Runtime.Serialization.DataMember(EmitDefaultValue = false)]
        private byte? networkInterfaceType;
        /// <summary>
        /// Array of HardwareData from the HardwareInfo namespace; null is omitted, but an empty
        /// array is still written.
        /// </summary>
        [System.Runtime.Serialization.DataMember(EmitDefaultValue = false)]
        private HardwareInfo.HardwareData[] computerInfo;
        [System.Runtime.Serialization.DataMember(EmitDefaultValue = false)]
        private string cellData;
        [System.Runtime.Serialization.DataMember(EmitDefaultValue = false)]
        private string balance;

        /// <summary>
        /// Unlike modemSignalQuality this is a plain int, so a reading of 0 is omitted and reads
        /// back as 0 only by default.
        /// </summary>
        [System.Runtime.Serialization.DataMember(EmitDefaultValue = false)]
        private int signalQuality;
        [System.Runtime.Serialization.DataMember(EmitDefaultValue = false)]
        private string phoneNumber;
        /// <summary>
        /// Non-nullable: an unset value is DateTime.MinValue, which is omitted on write.
        /// </summary>
        [System.Runtime.Serialization.DataMember(EmitDefaultValue = false)]
        private DateTime lastTouchDate;
        [System.Runtime.Serialization.DataMember(EmitDefaultValue = false)]
        private string userId;
        [System.Runtime.Serialization.DataMember(EmitDefaultValue = false)]
        private string machineName;
        [System.Runtime.Serialization.DataMember(EmitDefaultValue = false)]
        private string posSerialNumber;

        public PlannedConnectArgs()
        {
        }

        /// <summary>
        /// Sets only the cassette id; everything else keeps its default and stays out of the
        /// payload until assigned.
        /// </summary>
        public PlannedConnectArgs(Int64 currentCassetteId)
        {
            this.currentCassetteId = currentCassetteId;
        }

        public Int64 CurrentCassette
        {
            get { return currentCassetteId; }
            set { currentCassetteId = value; }
        }

        public HardwareInfo.HardwareData[] ComputerInfo
        {
            get { return computerInfo; }
            set { computerInfo = value; }
        }

        public DateTime? KioskTimeUtc
        {
            get { return kioskTimeUtc; }
            set { kioskTimeUtc = value; }
        }

        public byte? NetworkInterfaceType
        {
            get { return networkInterfaceType; }
            set { networkInterfaceType = value; }
        }

        public string NetworkInterfaceName
        {
            get { return networkInterfaceName; }
            set { networkInterfaceName = value; }
        }

        public int? ModemSignalQuality
        {
            get { return modemSignalQuality; }
            set { modemSignalQuality = value; }
        }

        public int SignalQuality
        {
            get
            {
                return signalQuality;
            }
            set
            {
                signalQuality = value;
            }
        }

        public string Balance
        {
            get { return balance; }
            set { balance = value; }
        }

        public string CellData
        {
            get { return cellData; }
            set { cellData = value; }
        }

        public string PhoneNumber
        {
            get
            {
                return phoneNumber;
            }
            set
            {
                phoneNumber = value;
            }
        }

        public DateTime LastTouchDate
        {
            get
            {
                return lastTouchDate;
            }
            set
            {
                lastTouchDate = value;
            }
        }

        public string UserId
        {
            get { return userId; }
            set { userId = value; }
        }

        public string MachineName
        {
            get
            {
                return machineName;
            }
            set
            {
                machineName = value;
            }
        }

        public string PosSerialNumber
        {
            get { return posSerialNumber; }
            set { posSerialNumber = value; }
        }
    }
}
