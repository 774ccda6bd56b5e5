// Stand-in for the course server: reads the header fields of the app's FlatBuffers ECGDataPackage
// (id:int, sessionguid:string, ecgdata:[ECGDataArray], bitrate:ushort, leadscount:int,
// readingscount:int, timestamp:double), from the binary layout, without the FlatBuffers runtime.
using System;
using System.Buffers.Binary;
using System.Text;
using System.Text.Json.Nodes;

namespace CourseServer
{
    public static class EcgPackage
    {
        /// <summary>The fields but the samples (with the number of leads sent), or null when the buffer is not a package.</summary>
        public static JsonObject Read(byte[] buffer)
        {
            // A buffer too short for any offset it follows gives null for the whole package, where
            // the FlatBuffers runtime's accessors throw.
            try
            {
                int table = (int)BinaryPrimitives.ReadUInt32LittleEndian(buffer.AsSpan(0));
                int vtable = table - BinaryPrimitives.ReadInt32LittleEndian(buffer.AsSpan(table));
                int vtableLength = BinaryPrimitives.ReadUInt16LittleEndian(buffer.AsSpan(vtable));

                int Field(int index)
                {
                    int at = 4 + 2 * index;
                    if (at >= vtableLength)
                        return 0;
                    int offset = BinaryPrimitives.ReadUInt16LittleEndian(buffer.AsSpan(vtable + at));
                    return offset == 0 ? 0 : table + offset;
                }

                int Int(int index) => Field(index) == 0 ? 0 : BinaryPrimitives.ReadInt32LittleEndian(buffer.AsSpan(Field(index)));

                string sessionguid = null;
                int s = Field(1);
                if (s != 0)
                {
                    int str = s + (int)BinaryPrimitives.ReadUInt32LittleEndian(buffer.AsSpan(s));
                    int length = (int)BinaryPrimitives.ReadUInt32LittleEndian(buffer.AsSpan(str));
                    sessionguid = Encoding.UTF8.GetString(buffer, str + 4, length);
                }

                int leadsSent = 0;
                int v = Field(2);
                if (v != 0)
                {
                    int vector = v + (int)BinaryPrimitives.ReadUInt32LittleEndian(buffer.AsSpan(v));
                    leadsSent = (int)BinaryPrimitives.ReadUInt32LittleEndian(buffer.AsSpan(vector));
                }

                int b = Field(3);
                int t = Field(6);
                return new JsonObject
                {
                    ["id"] = Int(0),
                    ["sessionguid"] = sessionguid,
                    ["ecgdata_arrays"] = leadsSent,
                    ["bitrate"] = b == 0 ? 0 : BinaryPrimitives.ReadUInt16LittleEndian(buffer.AsSpan(b)),
                    ["leadscount"] = Int(4),
                    ["readingscount"] = Int(5),
                    ["timestamp"] = t == 0 ? 0.0 : BinaryPrimitives.ReadDoubleLittleEndian(buffer.AsSpan(t))
                };
            }
            catch (ArgumentOutOfRangeException)
            {
                return null;
            }
            catch (IndexOutOfRangeException)
            {
                return null;
            }
        }
    }
}
