/*
 * Decodes a protobuf message of type T from a byte buffer through an in-memory stream.
 */
using System.IO;

public static class CmdBase
{
    public static T ProtoBufDeserialize<T>(byte[] buff)
    {
        using (MemoryStream stream = new MemoryStream(buff))
        {
            return ProtoBuf.Serializer.Deserialize<T>(stream);
        }
    }
}
