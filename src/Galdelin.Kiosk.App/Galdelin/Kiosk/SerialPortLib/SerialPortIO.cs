/*
 * A serial port opened with the given settings for the time of one exchange with a modem: the
 * constructor opens it (and throws when it cannot), Dispose closes it. The AT commands work on the
 * underlying System.IO.Ports port.
 */
using System;
using System.IO.Ports;

namespace Galdelin.Kiosk.SerialPortLib;

public class SerialPortConfig
{
    public SerialPortConfig(string portName, int baudRate, int dataBits, StopBits stopBits, Parity parity, bool dtrEnable, bool rtsEnable)
    {
        PortName = portName;
        BaudRate = baudRate;
        DataBits = dataBits;
        StopBits = stopBits;
        Parity = parity;
        DtrEnable = dtrEnable;
        RtsEnable = rtsEnable;
    }

    public string PortName { get; }
    public int BaudRate { get; }
    public int DataBits { get; }
    public StopBits StopBits { get; }
    public Parity Parity { get; }
    public bool DtrEnable { get; }
    public bool RtsEnable { get; }
}

public class SerialPortIO : IDisposable
{
    public SerialPortIO(SerialPortConfig config)
    {
        InternalPort = new SerialPort(config.PortName, config.BaudRate, config.Parity, config.DataBits, config.StopBits)
        {
            DtrEnable = config.DtrEnable,
            RtsEnable = config.RtsEnable
        };
        try
        {
            InternalPort.Open();
        }
        catch
        {
            InternalPort.Dispose();
            throw;
        }
    }

    public SerialPort InternalPort { get; }
    public bool IsOpen => InternalPort.IsOpen;
    public string PortName => InternalPort.PortName;
    public int BaudRate => InternalPort.BaudRate;

    public void Dispose()
    {
        if (InternalPort.IsOpen)
        {
            InternalPort.Close();
        }
        InternalPort.Dispose();
    }
}
