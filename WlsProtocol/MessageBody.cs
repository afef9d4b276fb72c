/*
 * Frames messages for a byte stream and parses them back. Write builds the whole frame in memory:
 * a one-byte id, a 4-byte length placeholder and then every public field, encoded by its type. It
 * then patches the length and sends the frame in a single Write call. Read blocks for the 5-byte
 * header and then for exactly the payload length. It creates the class the id names and fills its
 * fields in the same order and with the same encodings. Both sides therefore depend on the
 * MessageTypes order and on the declared field order.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace WlsProtocol
{
    /// <summary>
    /// Base class of every message. On the wire: the id byte, the payload length as a 4-byte
    /// little-endian integer, then the public fields in declared order, written with BinaryWriter.
    /// </summary>
    public abstract class MessageBody
    {
        // The id of a message is its position in this list.
        private static readonly Type[] MessageTypes =
        {
            typeof(Acknowledge), typeof(SensorStatus), typeof(SensorLicense), typeof(EventBody), typeof(MeasurementData),
            typeof(SetConfiguration), typeof(SetWifiChannel), typeof(SetSensitivity), typeof(StartMeasurement),
            typeof(StopMeasurement), typeof(ExecuteAutotest), typeof(PowerOff), typeof(SetInactivityTimeout),
            typeof(SetLicense), typeof(GetStatus), typeof(GetLicense)
        };

        public byte Id
        {
            get
            {
                // Inserting or moving an entry in the list renumbers every later message. A type
                // that is missing from the list gives IndexOf -1, which the cast turns into id
                // 255.
                return (byte)Array.IndexOf(MessageTypes, GetType());
            }
        }

        /// <summary>
        /// Writes the whole message to the stream in one call.
        /// </summary>
        public void Write(Stream stream)
        {
            MemoryStream buffer = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(buffer);
            writer.Write(Id);
            // This writes an int 0 as a 4-byte placeholder for the payload length, which is filled
            // in once the fields have been written.
            writer.Write(0);
            foreach (FieldInfo field in Fields(GetType()))
            {
                Type type = field.FieldType;
                object value = field.GetValue(this);
                if (type.IsEnum)
                {
                    // Converts the enum's underlying value; a value above 255 throws
                    // OverflowException.
                    writer.Write(Convert.ToByte(value));
                }
                else if (type == typeof(bool))
                {
                    writer.Write((bool)value);
                }
                else if (type == typeof(byte))
                {
                    writer.Write((byte)value);
                }
                else if (type == typeof(ushort))
                {
                    writer.Write((ushort)value);
                }
                else if (type == typeof(float))
                {
                    writer.Write((float)value);
                }
                else if (type == typeof(string))
                {
                    writer.Write((string)value ?? "");
                }
                else
                {
                    // Every field type not handled above must be a byte array: it goes as an int
                    // count and then the bytes, and null goes as count 0.
                    byte[] bytes = (byte[])value ?? new byte[0];
                    writer.Write(bytes.Length);
                    writer.Write(bytes);
                }
            }
            // Rewinds to the placeholder. For example, SetWifiChannel (id 6) with channel 11 makes
            // a 6-byte frame, so the length written is 6 − 5 = 1.
            writer.Seek(1, SeekOrigin.Begin);
            writer.Write((int)buffer.Length - 5);
            // GetBuffer can return an array longer than the data, so only buffer.Length bytes are
            // sent.
            stream.Write(buffer.GetBuffer(), 0, (int)buffer.Length);
        }

        /// <summary>
        /// Reads one whole message, blocking until it has arrived; null when the stream ends first.
        /// </summary>
        public static MessageBody Read(Stream stream)
        {
            byte[] header = ReadBytes(stream, 5);
            // Decodes header bytes 1 to 4 as a little-endian length: bytes 01 00 00 00 give 1. A
            // length of 0 gives an empty payload without reading anything.
            byte[] payload = header == null ? null : ReadBytes(stream, header[1] | header[2] << 8 | header[3] << 16 | header[4] << 24);
            // The stream ended in the header or in the payload, and the partial frame is dropped.
            if (payload == null)
            {
                return null;
            }
            // An id past the end of MessageTypes throws IndexOutOfRangeException. The message
            // class needs a public parameterless constructor.
            MessageBody message = (MessageBody)Activator.CreateInstance(MessageTypes[header[0]]);
            BinaryReader reader = new BinaryReader(new MemoryStream(payload));
            // Bytes left over after the last field are ignored. Too few bytes make the
            // BinaryReader throw EndOfStreamException.
            foreach (FieldInfo field in Fields(message.GetType()))
            {
                Type type = field.FieldType;
                object value;
                if (type.IsEnum)
                {
                    value = Enum.ToObject(type, reader.ReadByte());
                }
                else if (type == typeof(bool))
                {
                    value = reader.ReadBoolean();
                }
                else if (type == typeof(byte))
                {
                    value = reader.ReadByte();
                }
                else if (type == typeof(ushort))
                {
                    value = reader.ReadUInt16();
                }
                else if (type == typeof(float))
                {
                    value = reader.ReadSingle();
                }
                else if (type == typeof(string))
                {
                    value = reader.ReadString();
                }
                else
                {
                    value = reader.ReadBytes(reader.ReadInt32());
                }
                field.SetValue(message, value);
            }
            return message;
        }

        private static FieldInfo[] Fields(Type type)
        {
            // GetFields does not guarantee any order, so sorting by metadata token gives the
            // declared order on which both Write and Read rely.
            return type.GetFields(BindingFlags.Public | BindingFlags.Instance).OrderBy(f => f.MetadataToken).ToArray();
        }

        private static byte[] ReadBytes(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            int done = 0;
            while (done < count)
            {
                // Stream.Read can return fewer bytes than asked for, so the loop keeps going until
                // the count is reached. A return of 0 means the stream has ended.
                int read = stream.Read(buffer, done, count - done);
                if (read == 0)
                {
                    return null;
                }
                done += read;
            }
            return buffer;
        }
    }
}
