using System;

namespace ECG
{
    /// <summary>
    /// A buffer of the 12 leads that the dispatcher fills block by block: 20 samples per lead for
    /// the live view, 500 (one second) for the disclosure. Wave holds the filtered samples,
    /// RawWave the unfiltered ones (disclosure only), Pace one flag per 20 samples.
    /// </summary>
    public class ECGWaveData : ICloneable
    {
        public const int Channels = 12;
        public const int BlockSize = 5;
        public const int PaceSpan = 20;

        public int Samples { get; private set; }
        public int[,] Wave { get; private set; }
        public int[,] RawWave { get; private set; }
        public bool[] Pace { get; private set; }
        public bool IsFull { get; private set; }
        public bool IsValid { get; set; }
        public long SeqNo { get; private set; }
        public DateTime TimeStamp { get; private set; }

        public ECGWaveData(int samples)
        {
            Samples = samples;
            Wave = new int[Channels, samples];
            RawWave = new int[Channels, samples];
            Pace = new bool[samples / PaceSpan];
        }

        /// <summary>
        /// Copies one block into slot invokeCount % blocksPerBuffer; the buffer is full once the
        /// last slot is written.
        /// </summary>
        public void Merge(int invokeCount, int blocksPerBuffer, int[,] filtered)
        {
            var slot = invokeCount % blocksPerBuffer;
            Copy(filtered, Wave, slot * BlockSize);
            IsFull = slot == blocksPerBuffer - 1;
        }

        public void Merge(int invokeCount, int blocksPerBuffer, int[,] raw, int[,] filtered)
        {
            Copy(raw, RawWave, (invokeCount % blocksPerBuffer) * BlockSize);
            Merge(invokeCount, blocksPerBuffer, filtered);
        }

        /// <summary>
        /// Records the pace flag of the 20 samples that the block invokeCount ends.
        /// </summary>
        public void Merge(int invokeCount, bool pace)
        {
            var blocks = Samples / BlockSize;
            Pace[(invokeCount % blocks) * BlockSize / PaceSpan] = pace;
        }

        public void StampNow()
        {
            TimeStamp = DateTime.Now;
        }

        public void StampNow(long seqNo)
        {
            SeqNo = seqNo;
            StampNow();
        }

        public object Clone()
        {
            var copy = (ECGWaveData)MemberwiseClone();
            copy.Wave = (int[,])Wave.Clone();
            copy.RawWave = (int[,])RawWave.Clone();
            copy.Pace = (bool[])Pace.Clone();
            return copy;
        }

        private static void Copy(int[,] block, int[,] target, int offset)
        {
            for (var ch = 0; ch < Channels; ch++)
            {
                for (var i = 0; i < BlockSize; i++)
                {
                    target[ch, offset + i] = block[ch, i];
                }
            }
        }
    }
}
