/*
 * Holds one review event's time and event text, an index and a tag.
 */
using System;

namespace ECG
{
    public class ReviewEventLabel
    {
        public string Time { get; set; }
        public string Event { get; set; }
        public long Index;
        public int Tag = 0;
    }
}
