/*
 * Defines the arrhythmia event record kept in the FASTER key-value store and a display label for
 * it. A binary serializer writes the record's fields to the object log and reads them back in the
 * same order. The session functions copy a stored value into the read output.
 */
using System;

using FASTER.core;

namespace ECG
{
    public class ECGEventData
    {
        public DateTime TimeStamp { get; set; }
        public int ArrythmiaEvent { get; set; }
        public string UserEvent { get; set; }
        public long SeqNo { get; set; }

        /// <summary>
        /// Not serialized; the store's query loops fill it in from the key they read.
        /// </summary>
        public long Key { get; set; }
    }
    public class ECGEventLabel
    {
        public string Time { get; set; }
        public string Event { get; set; }

        public DateTime Stamp;
        public long Key;
    }

    public class ECGEventDataSerializer : BinaryObjectSerializer<ECGEventData>
    {
        public override void Deserialize(out ECGEventData obj)
        {
            // Fields are read in the order Serialize writes them. Key is not stored, so it is 0
            // after deserializing.
            obj = new ECGEventData()
            {
                TimeStamp = DateTime.FromBinary(reader.ReadInt64()),
                ArrythmiaEvent = reader.ReadInt32(),
                UserEvent = reader.ReadString(),
                SeqNo = reader.ReadInt64(),
        };
        }

        public override void Serialize(ref ECGEventData obj)
        {
            // ToBinary keeps the DateTime kind, which FromBinary restores on read.
            writer.Write(obj.TimeStamp.ToBinary());
            writer.Write(obj.ArrythmiaEvent);
            writer.Write(obj.UserEvent);
            writer.Write(obj.SeqNo);
        }
    }

    public class EventStoreInput
    {
        public ECGEventData data;
    }
    public class EventStoreOutput
    {
        public ECGEventData data;
    }
    public sealed class EventStoreFunctions : FunctionsBase<long, ECGEventData, EventStoreInput, EventStoreOutput, Empty>
    {
        public override bool
            ConcurrentReader(ref long key, ref EventStoreInput input, ref ECGEventData value, ref EventStoreOutput dst, ref ReadInfo readInfo) =>
            SingleReader(ref key, ref input, ref value, ref dst, ref readInfo);

        public override bool SingleReader
            (ref long key, ref EventStoreInput input, ref ECGEventData value, ref EventStoreOutput dst, ref ReadInfo readInfo)
        {
            // The output holds a reference to the value instance the store passes in, so a caller
            // that changes output.data and upserts it writes that same object back.
            dst = new EventStoreOutput() { data = value };
            return true;
        }
    }
}
