// Stand-in for torneTec.Visualization.Serialization (the instrument library's serialization helpers).
using System.Runtime.Serialization;

namespace torneTec.Visualization.Serialization
{
    /// <summary>
    /// A memory stream that serializes its content.
    /// </summary>
    [Serializable]
    public sealed class MemoryStreamSerializationProxy : MemoryStream, ISerializable
    {
        public MemoryStreamSerializationProxy()
        {
        }

        private MemoryStreamSerializationProxy(SerializationInfo info, StreamingContext context)
        {
            byte[] data = (byte[])info.GetValue("Data", typeof(byte[]));
            Write(data, 0, data.Length);
            Position = 0;
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Data", ToArray());
        }
    }
}
