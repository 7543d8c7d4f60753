using FASTER.core;

namespace ECG
{
    /// <summary>
    /// Serializes the event store's long keys.
    /// </summary>
    public class ECGStoreKeySerializer : BinaryObjectSerializer<long>
    {
        public override void Deserialize(out long obj)
        {
            obj = reader.ReadInt64();
        }

        public override void Serialize(ref long obj)
        {
            writer.Write(obj);
        }
    }
}
