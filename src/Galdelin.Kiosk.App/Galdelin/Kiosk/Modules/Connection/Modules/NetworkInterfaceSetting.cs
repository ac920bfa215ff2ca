/*
 * One network interface's name and priority as kept in NetworkSettings.InterfaceSettings; the
 * connection manager builds them from its interfaces and orders the interfaces by them.
 */
using System;
using System.ComponentModel;
using Interfaces.Network;
using SettingsConfig.Sections;

namespace Galdelin.Kiosk.Modules.Connection.Modules
{
    [Serializable]
    public class NetworkInterfaceSetting : SettingsSection, INetworkInterfaceSetting
    {
        private string _name;
        private int _priority;

        public string Name { get => _name; set => Set(ref _name, value); }
        public int Priority { get => _priority; set => Set(ref _priority, value); }
    }
}
