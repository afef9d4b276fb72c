using System;
using System.IO;
using System.Net.Sockets;

namespace WlsProtocol
{
    /// <summary>
    /// One TCP connection to the sensor, on the port of the stream class that derives from it.
    /// </summary>
    public abstract class MessageStream
    {
        private readonly int port;
        private Socket socket;
        protected NetworkStream stream;

        protected MessageStream(int port)
        {
            this.port = port;
        }

        public bool Connect(string host)
        {
            try
            {
                socket = new Socket(SocketType.Stream, ProtocolType.Tcp);
                socket.Connect(host, port);
                stream = new NetworkStream(socket, true);
                return true;
            }
            catch (SocketException)
            {
                socket.Close();
                return false;
            }
        }

        public void Close()
        {
            if (stream != null)
            {
                stream.Close();
            }
        }

        /// <summary>
        /// Returns the next message, or null when none has started to arrive or the stream is closed.
        /// </summary>
        protected MessageBody Receive()
        {
            try
            {
                return socket.Available > 0 ? MessageBody.Read(stream) : null;
            }
            catch (IOException)
            {
                return null;
            }
            catch (ObjectDisposedException)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Commands, each answered on the same connection.
    /// </summary>
    public class CommandStream : MessageStream
    {
        public const int Port = 20001;

        public CommandStream() : base(Port)
        {
        }

        /// <summary>
        /// True when the sensor acknowledges the command as accepted.
        /// </summary>
        public bool SendCommand(MessageBody cmd)
        {
            Acknowledge ack = GetCommandResponse(cmd) as Acknowledge;
            return ack != null && ack.Accepted;
        }

        public bool Send<T>() where T : MessageBody, new()
        {
            return SendCommand(new T());
        }

        /// <summary>
        /// Sends the command and waits for its answer; null when the connection is lost.
        /// </summary>
        public MessageBody GetCommandResponse(MessageBody cmd)
        {
            lock (this)
            {
                try
                {
                    cmd.Write(stream);
                    return MessageBody.Read(stream);
                }
                catch (IOException)
                {
                    return null;
                }
                catch (ObjectDisposedException)
                {
                    return null;
                }
            }
        }
    }

    /// <summary>
    /// Events sent by the sensor.
    /// </summary>
    public class EventStream : MessageStream
    {
        public const int Port = 20002;

        public EventStream() : base(Port)
        {
        }

        public MessageBody ReceiveMessage()
        {
            return Receive();
        }
    }

    /// <summary>
    /// Measurement frames sent by the sensor.
    /// </summary>
    public class DataStream : MessageStream
    {
        public const int Port = 20003;

        public DataStream() : base(Port)
        {
        }

        public MeasurementData ReadData()
        {
            return Receive() as MeasurementData;
        }
    }
}
