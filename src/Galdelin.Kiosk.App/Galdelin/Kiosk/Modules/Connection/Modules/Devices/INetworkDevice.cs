/*
 * Common view of a network device, either a modem or a network card. It covers addressing (IP, DNS
 * and gateway), status and interface types, identity strings, and modem details such as balance,
 * signal quality in percent, operator, IMSI, mode and phone number. It also reports traffic usage
 * in bytes. Devices report property changes through INotifyPropertyChanged and are disposable. The
 * lifecycle members are InitializeAsync, which returns no result, and ConnectAsync,
 * ReconnectAsync, DisconnectAsync and SetPriorityAsync, which each return a success flag.
 */
using Interfaces.Network;
using Interfaces.Network.Enums;
using System.ComponentModel;
using System.Net;
using System.Net.NetworkInformation;

namespace Galdelin.Kiosk.Modules.Connection.Modules.Devices
{
    /// <summary>
    /// Общий интерфейс для любого сетевого устройства: модема, карты USB-WiFi
    /// </summary>
    public interface INetworkDevice : IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// ID сетевого устройства
        /// </summary>
        String Id { get; }
        /// <summary>
        /// IP-адрес устройства
        /// </summary>
        IPAddress UnicastIP { get; }
        /// <summary>
        /// DNS устройства
        /// </summary>
        IEnumerable<IPAddress> DnsAdresses { get; }
        /// <summary>
        /// Шлюз
        /// </summary>
        String Gateway { get; }
        /// <summary>
        /// Состояниє сетевого устройства
        /// </summary>
        NetworkStatus Status { get; }
        /// <summary>
        /// Тип сетевого устройства WiFi (нпример - какая карта) и Ethernet (e-net)
        /// </summary>
        NetworkInterfaceType Type { get; }
        /// <summary>
        /// Тип подключения: сетевая карта или модем
        /// </summary>
        InterfaceType InterfaceType { get; }

        /// <summary>
        /// Полное имя сетевого устройства
        /// </summary>
        String FullName { get; }
        /// <summary>
        /// Серийный номер устройства (например серийный номер SIM-карты при работе с модемом)
        /// </summary>
        String SerialNumber { get; }
        /// <summary>
        /// Описание сетевого устройства
        /// </summary>
        String Description { get; }
        /// <summary>
        /// Информация по состоянию устройства (например, подключен SIM-карта или нет)
        /// </summary>
        String Info { get; }
        /// <summary>
        /// Наименование устройства (например: LTE (2017-08-08)), 
        /// </summary>
        String Name { get; }

        /// <summary>
        /// Баланс лицевого счета оператора (если интерфейс - СИМ-карта)
        /// </summary>
        String Balance { get; }
        /// <summary>
        /// Качество сигнала в %
        /// </summary>
        UInt32 SignalQuality { get; }

        /// <summary>
        /// Текущее местоположение
        /// </summary>
        String LocationData { get; }

        /// <summary>
        /// Текущий трафик в байтах 
        /// </summary>
        UInt64 CurrentTrafficUsage { get; }


        /// <summary>
        /// Returns a plain Task with no success value, unlike the bool results of the connection
        /// methods below.
        /// </summary>
        Task InitializeAsync();

        /// <summary>
        /// True means the connect attempt succeeded; none of these lifecycle methods take a
        /// cancellation token.
        /// </summary>
        Task<bool> ConnectAsync();

        /// <summary>
        /// Separate member from ConnectAsync and DisconnectAsync that also reports success as a
        /// bool.
        /// </summary>
        Task<bool> ReconnectAsync();


        /// <summary>
        /// Returns whether the disconnect succeeded.
        /// </summary>
        Task<bool> DisconnectAsync();

        /// <summary>
        /// Takes an integer priority for this device and returns whether it was applied; the
        /// interface sets no range for the value.
        /// </summary>
        Task<bool> SetPriorityAsync(int priority);

        /// <summary>
        /// Проверка, что устройство физически подключено
        /// </summary>
        bool DeviceIsPresent { get; }

        /// <summary>
        /// Имя оператора мобильной связи
        /// </summary>
        String OperatorName { get; }

        /// <summary>
        /// EMEI
        /// </summary>
        String EMEI { get; }

        /// <summary>
        /// IMSI
        /// </summary>
        String IMSI { get; }

        /// <summary>
        /// РЕжим работы
        /// </summary>
        String Mode { get; }

        /// <summary>
        /// Номер телефона
        /// </summary>
        String PhoneNumber { get; }


    }
}
