/*
 * Frames commands for a serial banknote acceptor and runs the exchange from a worker thread, with
 * small data holders for bills, coupons, command results and firmware download events.
 * Worker.MessageLoopThread takes queued Messages from the acceptor's MessageQueue and passes each
 * payload to DataLinkLayer.SendPacket. It then reads the answer with ReceiveReply and updates the
 * acknowledge state with ReplyAcked. Synchronous commands get their answer back as a CommandResult
 * on the acceptor's reply queue, while asynchronous replies and idle-poll replies go to
 * ProcessReply. Every port access locks the acceptor's shared port object, and the link layer
 * keeps its toggle bit and last-sent frame between calls, so each read follows a send.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.IO.Ports;
using System.Threading;
using Galdelin.Kiosk.Utilities.Common;

namespace MPOST
{
    /// <summary>
    /// Event data carrying only the sector count given at construction, exposed read-only.
    /// </summary>
    public class AcceptorDownloadEventArgs : EventArgs
    {
        private int sectorCount;

        public AcceptorDownloadEventArgs(int sectorCount)
        {
            this.sectorCount = sectorCount;
        }

        public int SectorCount 
        {
            get
            {
                return this.sectorCount;
            }
        }
    }

    /// <summary>
    /// Event data carrying only whether a download finished successfully.
    /// </summary>
    public class AcceptorDownloadFinishEventArgs : EventArgs
    {
        private bool success;

        public AcceptorDownloadFinishEventArgs(bool success)
        {
            this.success = success;
        }

        public bool Success
        {
            get
            {
                return this.success;
            }
        }

    }    
    /// <summary>
    /// Describes one banknote by country, value and four single-character attributes; the setters
    /// are internal, so outside this assembly a Bill is read-only after construction.
    /// </summary>
    public class Bill
    {
        private char compatibility;
        private string country;
        private char series;
        private char type;
        private char version;
        private double vvalue;

        /// <summary>
        /// Placeholder bill: "***" for the country, zero value and '*' for every character field.
        /// </summary>
        public Bill() 
        {
            this.country = "***";
            this.vvalue = 0.0;
            this.type = '*';
            this.series = '*';
            this.compatibility = '*';
            this.version = '*';
        }
        
        public Bill(string country, double value, char type, char series, char compatibility, char version) 
        {
            this.country = country;
            this.vvalue = value;
            this.type = type;
            this.series = series;
            this.compatibility = compatibility;
            this.version = version;
        }

        /// <summary>
        /// Space-separated in the order country, value, type, series, compatibility, version; the
        /// value uses the current culture's number format.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} {1} {2} {3} {4} {5}", new object[] { this.country, this.vvalue, this.type, this.series, this.compatibility, this.version });
        }

        public char Compatibility
        {
            get
            {
                return this.compatibility;
            }
            internal set
            {
                this.compatibility = value;
            }
        }

        public string Country
        {
            get
            {
                return this.country;
            }
            internal set
            {
                this.country = value;
            }
        }

        public char Series
        {
            get
            {
                return this.series;
            }
            internal set
            {
                this.series = value;
            }
        }

        public char Type
        {
            get
            {
                return this.type;
            }
            internal set
            {
                this.type = value;
            }
        }

        public double Value
        {
            get
            {
                return this.vvalue;
            }
            internal set
            {
                this.vvalue = value;
            }
        }

        public char Version
        {
            get
            {
                return this.version;
            }
            internal set
            {
                this.version = value;
            }
        }
    }    
    /// <summary>
    /// Pairs an unframed command payload with the reply frame received for it; Result is an empty
    /// array when no valid reply arrived.
    /// </summary>
    public class CommandResult
    {
        public byte[] Payload { get; }

        public byte[] Result { get; }

        public CommandResult(byte[] payload, byte[] result)
        {
            this.Payload = payload;
            this.Result = result;
        }                
    }    
    public class Coupon
    {
        private int ownerID;
        private double value;

        public Coupon(int ownerID, double value)
        {
            this.ownerID = ownerID;
            this.value = value;
        }

        public override string ToString()
        {
            return string.Format("Value: {0}, OwnerID: {1}", this.Value.ToString(), this.OwnerID.ToString());
        }

        public int OwnerID
        {
            get
            {
                return this.ownerID;
            }
        }

        public double Value
        {
            get
            {
                return this.value;
            }
        }
    }
    /// <summary>
    /// Builds STX/length/payload/ETX/checksum frames, reads and checks replies of the same shape,
    /// and keeps the alternating acknowledge bit between exchanges.
    /// </summary>
    public class DataLinkLayer 
    {
        private Acceptor acceptor;
        private const byte ACKMask = 1;
        /// <summary>
        /// Either 0 or 1; it is ORed into the first payload byte of every frame sent and flipped by
        /// ReplyAcked.
        /// </summary>
        private byte ackToggleBit;
        private byte[] currentCommand;
        /// <summary>
        /// Holds the last frame sent, so ReceiveReply can drop a reply that is byte-for-byte the
        /// same frame.
        /// </summary>
        private byte[] echoDetect;
        private const byte ETX = 3;
        private int identicalCommandAndReplyCount;
        /// <summary>
        /// Counts consecutive replies whose acknowledge bit did not match; it is reset to zero on a
        /// match or after reaching 8.
        /// </summary>
        private byte nakCount;
        private byte[] previousCommand;
        private byte[] previousReply;
        private DateTime sendTime;
        private const byte STX = 2;

        public DataLinkLayer(Acceptor acceptor)
        {
            this.acceptor = acceptor;
        }

        /// <summary>
        /// XORs from the length byte through the last payload byte, leaving out STX, ETX and the
        /// checksum slot. For an 8-byte frame, command[1] is 8, so indices 1 to 5 are included.
        /// </summary>
        private byte ComputeCheckSum(byte[] command)
        {
            byte checksum = 0;
            for (int i = 1; i < (command[1] - 2); i++)
            {
                checksum = (byte)(checksum ^ command[i]);
            }
            return checksum;
        }

        /// <summary>
        /// Returns a complete frame whose ETX and checksum are valid and which is not an echo of
        /// the last send; in every other case it drains the line and returns an empty array, which
        /// callers treat as no reply.
        /// </summary>
        public byte[] ReceiveReply()
        {
            // After a soft reset, waits one second and discards whatever the device sent during
            // that time before reading.
            if (this.acceptor.inSoftResetOneSecondIgnore)
            {
                Thread.Sleep(0x3e8);
                lock (this.acceptor.port)
                {
                    this.acceptor.port.DiscardInBuffer();
                    this.acceptor.inSoftResetOneSecondIgnore = false;
                }
            }
            byte[] reply = null;
            try
            {
                byte value;
                
                lock (this.acceptor.port)
                {
                    // Only the first byte waits the full transaction timeout; the 20 ms timeout
                    // set for the length byte stays in force for every later byte of the frame.
                    this.acceptor.port.ReadTimeout = this.acceptor.TransactionTimeout;
                    value = (byte)this.acceptor.port.ReadByte();
                }
                
                // Any first byte other than STX leaves reply null, so the line is drained and no
                // reply is returned.
                if (value == 2)
                {
                    byte length;
                    lock (this.acceptor.port)
                    {
                        this.acceptor.port.ReadTimeout = 20;
                        length = (byte)this.acceptor.port.ReadByte();
                    }
                    byte[] buffer = new byte[length];
                    buffer[0] = 2;
                    buffer[1] = length;
                    // The checksum starts from the length byte, which matches ComputeCheckSum's
                    // range of index 1 through length-3.
                    byte checksum = length;
                    // Fills indices 2 to length-3. For a length of 11, that is 7 payload bytes,
                    // leaving index 9 for ETX and index 10 for the checksum.
                    for (int i = 2; i < (length - 2); i++)
                    {
                        lock (this.acceptor.port)
                        {
                            value = (byte)this.acceptor.port.ReadByte();
                        }
                        checksum = (byte)(checksum ^ value);
                        buffer[i] = value;
                    }
                    
                    lock (this.acceptor.port)
                    {
                        value = (byte)this.acceptor.port.ReadByte();
                    }
                    
                    // A wrong ETX or checksum byte silently rejects the frame; timeouts and other
                    // read errors are swallowed by the catch below with the same result.
                    if (value == 3)
                    {
                        buffer[length - 2] = 3;
                        
                        lock (this.acceptor.port)
                        {
                            value = (byte)this.acceptor.port.ReadByte();
                        }
                        
                        if (value == checksum)
                        {
                            buffer[length - 1] = value;
                            reply = buffer;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            if (reply != null)
            {
                // Waits briefly before the echo test; the pause runs only when a valid frame was
                // read.
                Thread.Sleep(5);

                bool isEcho = false;
                // A reply counts as an echo only when its length and every byte equal the frame
                // last sent.
                if (reply.Length == this.echoDetect.Length)
                {
                    isEcho = true;
                    for (int j = 0; j < reply.Length; j++)
                    {
                        if (reply[j] != this.echoDetect[j])
                        {
                            isEcho = false;
                            break;
                        }
                    }
                }

                if (!isEcho)
                {
                    return reply;
                }
            }

            // Reached on timeout, framing or checksum failure, or echo; it clears leftover bytes
            // so the next exchange starts on an idle line.
            this.WaitForQuiet();
            return new byte[0];
        }

        /// <summary>
        /// Accepts a reply when the low bit of its third byte equals the current toggle, then flips
        /// the toggle for the next send. Replies shorter than 3 bytes are never acknowledged and
        /// leave the counters unchanged.
        /// </summary>
        public bool ReplyAcked(byte[] reply)
        {
            if (reply.Length >= 3)
            {
                if ((reply[2] & 1) == this.ackToggleBit)
                {
                    this.ackToggleBit = (byte)(this.ackToggleBit ^ 1);
                    this.nakCount = 0;
                    return true;
                }
                this.nakCount = (byte)(this.nakCount + 1);
                // After 8 mismatches in a row the toggle flips anyway, so the link cannot stay
                // stuck on one bit value. With a toggle of 0, eight replies with an odd third byte
                // move it to 1.
                if (this.nakCount == 8)
                {
                    this.ackToggleBit = (byte)(this.ackToggleBit ^ 1);
                    this.nakCount = 0;
                }
            }
            return false;
        }

        /// <summary>
        /// Wraps the first payloadLength bytes of payload into a frame four bytes longer; for
        /// example, a 4-byte payload becomes an 8-byte frame with ETX at index 6 and the checksum
        /// at index 7.
        /// </summary>
        public void SendPacket(byte[] payload, int payloadLength)
        {
            int packetLength = payloadLength + 4;
            byte[] packet = new byte[packetLength];
            packet[0] = 2;
            packet[1] = (byte)packetLength;
            for (int i = 2; i < (2 + payloadLength); i++)
            {
                packet[i] = payload[i - 2];
            }
            // The toggle is added after the copy, so the caller's payload array is never modified.
            packet[2] = (byte)(packet[2] | this.ackToggleBit);
            packet[packetLength - 2] = 3;
            // Runs after ETX and the toggle are in place, so the checksum covers the final first
            // payload byte.
            packet[packetLength - 1] = this.ComputeCheckSum(packet);
            this.currentCommand = packet;
            // Both fields refer to the same array instance, the frame just built.
            this.echoDetect = packet;
            try
            {
                lock (this.acceptor.port)
                {
                    this.acceptor.port.Write(packet, 0, packet.Length);
                    this.sendTime = DateTime.Now;
                }
            }
            catch
            {
                // On a write failure, the port is closed and reopened, with errors from either
                // step ignored; the frame is not resent, so the following ReceiveReply usually
                // finds nothing.
                lock (this.acceptor.port)
                {
                    try
                    {
                        this.acceptor.port.Close();
                    }
                    catch
                    {
                    }
                    try
                    {
                        this.acceptor.port.Open();
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Reads and discards bytes until 20 ms pass with none, or until the port is found closed.
        /// </summary>
        internal void WaitForQuiet()
        {
            while (true)
            {
                try
                {
                    lock (this.acceptor.port)
                    {
                        
                        // Each byte read restarts the loop, so a device that never stops sending
                        // keeps the caller here.
                        if (this.acceptor.port.IsOpen)
                        {
                            this.acceptor.port.ReadTimeout = 20;
                            this.acceptor.port.ReadByte();
                            continue;
                        }
                        break;
                    }
                }
                catch (TimeoutException)
                {
                    break;
                }
            }
        }
    }    

    /// <summary>
    /// A command payload waiting to be sent; isSynchronous decides whether its reply goes to the
    /// reply queue or to ProcessReply.
    /// </summary>
    public class Message
    {
        public bool isSynchronous;
        public byte[] payload;

        public Message(byte[] payload, bool isSynchronous)
        {
            this.payload = payload;
            this.isSynchronous = isSynchronous;
        }
    }

    /// <summary>
    /// FIFO of outgoing Messages; every member reads or writes the queue through the synchronized
    /// wrapper.
    /// </summary>
    public class MessageQueue
    {
        private Queue queue = new Queue();
        private Queue synchronizedQueue;

        public MessageQueue()
        {
            this.synchronizedQueue = Queue.Synchronized(this.queue);
        }

        public void Clear()
        {
            this.synchronizedQueue.Clear();
        }

        /// <summary>
        /// Returns null when empty, and the worker loop treats that as an idle tick.
        /// </summary>
        public Message GetMessage()
        {
            lock (this.synchronizedQueue.SyncRoot)
            {
                if (this.synchronizedQueue.Count > 0)
                {
                    return this.synchronizedQueue.Dequeue() as Message;
                }
            }
            return null;
        }

        public void PostMessage(byte[] payload, bool isSynchronous)
        {
            this.synchronizedQueue.Enqueue(new Message(payload, isSynchronous));
        }

        public int Count
        {
            get
            {
                return this.synchronizedQueue.Count;
            }
        }

    }
    public class MPost
    {
        public void Initialize()
        {
        }
    }

    /// <summary>
    /// Owns the single thread that talks to the port: it sends queued commands, polls when the
    /// queue is idle and tracks how long the device has been silent.
    /// </summary>
    public class Worker
    {
        private Acceptor acceptor;
        private DataLinkLayer dataLinkLayer;
        /// <summary>
        /// Result of the most recent ReplyAcked call; it is only updated when a reply was received.
        /// </summary>
        internal bool isReplyAcked;

        internal Worker(Acceptor acceptor)
        {
            this.acceptor = acceptor;
        }

        /// <summary>
        /// Runs until stopWorkerThread is signalled; each pass waits up to 10 ms for that signal,
        /// which paces both message handling and idle polling.
        /// </summary>
        internal void MessageLoopThread()
        {
            this.dataLinkLayer = new DataLinkLayer(this.acceptor);
            int idleCount = 0;
            bool noResponseRaised = false;
            DateTime? firstMissTime = null;
            while (!this.acceptor.stopWorkerThread.WaitOne(10))
            {
                Message message = this.acceptor.messageQueue.GetMessage();
                if (message != null)
                {
                    idleCount = 0;
                    byte[] payload = message.payload;
                    this.dataLinkLayer.SendPacket(payload, payload.Length);
                    byte[] reply = this.dataLinkLayer.ReceiveReply();
                    // A synchronous caller is always answered, with an empty Result when nothing
                    // arrived, so a caller waiting on replyQueuedEvent is still signalled after a
                    // failed exchange.
                    if (reply.Length != 0)
                    {
                        if (message.isSynchronous)
                        {
                            this.acceptor.replyQueue.Enqueue(new CommandResult(payload, reply));
                            this.acceptor.replyQueuedEvent.Set();
                        }
                        else
                        {
                            this.acceptor.ProcessReply(reply);
                        }
                        // The acknowledge state advances only after the reply has been delivered
                        // or processed.
                        this.isReplyAcked = this.dataLinkLayer.ReplyAcked(reply);
                    }
                    else if (message.isSynchronous)
                    {
                        this.acceptor.replyQueue.Enqueue(new CommandResult(payload, reply));
                        this.acceptor.replyQueuedEvent.Set();
                    }
                    // Any sent message resets silence tracking, even one that got no reply.
                    firstMissTime = null;
                    noResponseRaised = false;
                }
                else
                {
                    idleCount++;
                    // Polls after 9 consecutive empty passes, so at least about 90 ms without
                    // queued work, plus the time each poll's reply wait takes.
                    if (idleCount == 9)
                    {
                        idleCount = 0;
                        byte[] pollCommand = new byte[4];
                        this.acceptor.ConstructOmnibusCommand(pollCommand, 0x10, 1);
                        this.dataLinkLayer.SendPacket(pollCommand, pollCommand.Length);
                        byte[] pollReply = this.dataLinkLayer.ReceiveReply();
                        if (pollReply.Length != 0)
                        {
                            // Resets notInProcessReplyEvent before ProcessReply; only this poll
                            // path resets it.
                            this.acceptor.notInProcessReplyEvent.Reset();
                            this.acceptor.ProcessReply(pollReply);
                            this.isReplyAcked = this.dataLinkLayer.ReplyAcked(pollReply);
                            firstMissTime = null;
                            noResponseRaised = false;
                        }
                        else if ((!noResponseRaised && !firstMissTime.HasValue))
                        {
                            // The first unanswered poll only starts the clock; the no-response
                            // event is raised only if polls keep failing.
                            firstMissTime = DateTime.Now;
                        }
                        else if (!noResponseRaised && firstMissTime.HasValue)
                        {
                            DateTime? missTime = firstMissTime;
                            // Raised once when the first miss is at least 20 seconds old, and not
                            // again until a message or an answered poll resets the flag. For
                            // example, a first miss at 10:00:00 raises the event on the first
                            // failed poll at or after 10:00:20.
                            if (missTime.Value.AddSeconds(20.0) <= DateTime.Now)
                            {
                                this.acceptor.RaiseOnNoResponsed();
                                noResponseRaised = true;
                            }
                        }
                    }
                }
            }
            // Unsent commands are dropped on shutdown before the main thread is signalled that the
            // worker has finished.
            this.acceptor.messageQueue.Clear();
            this.acceptor.signalMainThreadEvent.Set();
        }
    }
}
