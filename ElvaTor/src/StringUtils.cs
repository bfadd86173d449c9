using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace ElvaTor
{
    public static class StringUtils
    {
        public static byte[] BinSerialize(object obj)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                new BinaryFormatter().Serialize(ms, obj);
                return ms.ToArray();
            }
        }

        public static object BinDeserialize(byte[] data)
        {
            using (MemoryStream ms = new MemoryStream(data))
                return BinDeserialize(ms);
        }

        public static object BinDeserialize(Stream stream)
        {
            return new BinaryFormatter { Binder = new PeerDataBinder() }.Deserialize(stream);
        }
    }
}
