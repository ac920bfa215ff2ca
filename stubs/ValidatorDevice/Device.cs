/*
 * STAND-IN for a cash validator (a device is not rebuilt): the peer that a driver opens as its
 * serial port. Start runs Debian's socat to make two linked pseudo-terminals, the driver's at the
 * given path (the port named in the kiosk's settings) and the device's at the same path plus
 * ".device", which this class opens and answers one request at a time in the protocol of the
 * chosen driver. A note goes in with Insert (a value of the note table: 1, 2, 5, 10, 20, 50, 100,
 * 200, 500 or 1000 UAH) or InsertRejected (a note the device does not recognise); the device takes
 * it when the host has enabled acceptance, holds a known note in escrow until the host stacks or
 * returns it, and rejects the other. Stacked lists the values stacked.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO.Ports;

namespace ValidatorDevice;

public abstract class Device : IDisposable
{
    /// <summary>
    /// The note table, in the order the device numbers its notes.
    /// </summary>
    public static readonly int[] Denominations = { 1, 2, 5, 10, 20, 50, 100, 200, 500, 1000 };

    private readonly ConcurrentQueue<int> inserted = new ConcurrentQueue<int>();
    private Process socat;
    private SerialPort port;
    private Thread thread;
    private volatile bool stopping;

    public string Link { get; private set; }

    public ConcurrentQueue<int> Stacked { get; } = new ConcurrentQueue<int>();

    /// <summary>
    /// Receives a line for each note the device stacks, returns or rejects.
    /// </summary>
    public Action<string> Report { get; set; }

    public static Device Create(string protocol)
    {
        return protocol.ToLowerInvariant() switch
        {
            "cashcode" => new CcnetDevice(),
            "jcm" => new Id003Device(),
            "nv9" => new EsspDevice(0x00),
            "smartpayout" => new EsspDevice(0x06),
            "cashflow" => new EbdsDevice(),
            _ => throw new ArgumentException($"Unknown validator protocol '{protocol}' (cashcode, jcm, nv9, smartpayout, cashflow)")
        };
    }

    public void Insert(int value) => inserted.Enqueue(value);

    public void InsertRejected() => inserted.Enqueue(0);

    public void Start(string link)
    {
        Link = link;
        string devicePath = link + ".device";
        DeleteLink(link);
        DeleteLink(devicePath);
        socat = Process.Start(new ProcessStartInfo("socat", $"pty,link={link},raw,echo=0 pty,link={devicePath},raw,echo=0")
        {
            UseShellExecute = false,
            RedirectStandardError = true
        });
        var wait = Stopwatch.StartNew();
        while (!(File.Exists(link) && File.Exists(devicePath)))
        {
            if (socat.HasExited || wait.ElapsedMilliseconds > 5000)
            {
                throw new IOException($"socat did not create {link}: {socat.StandardError.ReadToEnd()}");
            }
            Thread.Sleep(20);
        }

        port = new SerialPort(devicePath, 9600, Parity.None, 8, StopBits.One) { ReadTimeout = 200, WriteTimeout = 1000 };
        port.Open();
        thread = new Thread(ServeLoop) { IsBackground = true, Name = GetType().Name };
        thread.Start();
    }

    public void Dispose()
    {
        stopping = true;
        try
        {
            thread?.Join();
            port?.Close();
        }
        finally
        {
            if (socat != null)
            {
                if (!socat.HasExited)
                {
                    socat.Kill();
                    socat.WaitForExit();
                }
                socat.Dispose();
                socat = null;
                DeleteLink(Link);
                DeleteLink(Link + ".device");
            }
        }
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Reads one request from the port and answers it; a read timeout ends the call with a
    /// TimeoutException.
    /// </summary>
    protected abstract void Serve(SerialPort port);

    protected bool TryTakeNote(out int value) => inserted.TryDequeue(out value);

    protected static int NoteIndex(int value) => Array.IndexOf(Denominations, value);

    protected void NoteStacked(int value)
    {
        Stacked.Enqueue(value);
        Report?.Invoke($"stacked {value}");
    }

    protected void NoteOut(string what, int value) => Report?.Invoke($"{what} {value}");

    protected static void ReadExactly(SerialPort port, byte[] buffer, int offset, int count)
    {
        while (count > 0)
        {
            int read = port.Read(buffer, offset, count);
            offset += read;
            count -= read;
        }
    }

    /// <summary>
    /// CRC-16 with the reversed polynomial 0x8408 and seed 0, low byte sent first: the check of
    /// CCNET and ID-003 frames.
    /// </summary>
    protected static ushort Crc16Kermit(byte[] data, int count)
    {
        int crc = 0;
        for (int i = 0; i < count; i++)
        {
            crc ^= data[i];
            for (int bit = 0; bit < 8; bit++)
            {
                crc = (crc & 1) != 0 ? (crc >> 1) ^ 0x8408 : crc >> 1;
            }
        }
        return (ushort)crc;
    }

    /// <summary>
    /// Removes a link left by an earlier run; anything else at that path stays.
    /// </summary>
    private static void DeleteLink(string path)
    {
        if (new FileInfo(path).LinkTarget != null)
        {
            File.Delete(path);
        }
    }

    private void ServeLoop()
    {
        while (!stopping)
        {
            try
            {
                Serve(port);
            }
            catch (TimeoutException)
            {
            }
            catch (Exception ex) when (!stopping)
            {
                Report?.Invoke($"error {ex.Message}");
                Thread.Sleep(50);
            }
            catch (Exception)
            {
            }
        }
    }
}
