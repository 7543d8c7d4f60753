/*
 * Exercises the shared event store and the dispatcher. Each store test takes the single instance
 * from GetInstance and calls Reset first and last, so it starts and leaves the store empty. It
 * then writes waves stamped with sequence numbers and reads them back through the time, sequence,
 * filter and label queries. The dispatcher test feeds fixed-size raw blocks and counts what each
 * of its events delivers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CommonLibs;
using ECG;
using Xunit;
using Settings = ECG.Properties.Settings;

namespace Tests
{
    /// <summary>
    /// Sharing the Settings collection keeps this class from running at the same time as the other
    /// classes that change shared state.
    /// </summary>
    [Collection("Settings")]
    public class EventStoreTests
    {
        /// <summary>
        /// StampNow gives the wave the current time and this sequence number. The sequence queries
        /// below count their spans in units of the 500 passed here.
        /// </summary>
        private static ECGWaveData Wave(long seqNo)
        {
            var wave = new ECGWaveData(500);
            wave.StampNow(seqNo);
            return wave;
        }

        [Fact]
        public void EventsAreStoredFoundUpdatedAndDeleted()
        {
            var store = ECGEventStore.GetInstance();
            store.Reset();
            var start = DateTime.Now.AddSeconds(-1);
            store.Write((int)ArrythmiaEnum.Normal, Wave(1));        // normal beats are not events
            store.Write((int)ArrythmiaEnum.User, Wave(2));
            store.Write((int)ArrythmiaEnum.User, Wave(3));          // user events are never suppressed
            store.Write((int)ArrythmiaEnum.PVC, Wave(4));
            store.Write((int)ArrythmiaEnum.PVC, Wave(5));           // within 10 s of the last PVC
            store.Write((int)ArrythmiaEnum.Asystole, Wave(9));

            // Four of the six writes are kept: the Normal beat is dropped and the second PVC is
            // suppressed, leaving sequence numbers 2, 3, 4 and 9.
            store.GetEvents(start, 10 * 500, out List<ECGEventData> byTime);
            Assert.Equal(new[] { 2L, 3, 4, 9 }, byTime.Select(e => e.SeqNo));
            // Starting at 3, a span of 2 * 500 covers two waves, giving 3 and 4. The later calls
            // with a span of 500 give only 3.
            store.GetEvents(3L, 2 * 500, out List<ECGEventData> bySeq);
            Assert.Equal(new[] { 3L, 4 }, bySeq.Select(e => e.SeqNo));
            store.GetEvents(start, 10, a => a == (int)ArrythmiaEnum.PVC, out List<ECGEventData> pvc);
            Assert.Equal(Utils.DiagnosisLabelFrom(ArrythmiaEnum.PVC), Assert.Single(pvc).UserEvent);
            // The time is an upper bound. One second ahead finds two labels, PVC and Asystole,
            // once User is filtered out, while the start time, before any write, finds none.
            store.GetEvents(a => a != (int)ArrythmiaEnum.User, DateTime.Now.AddSeconds(1), out List<ECGEventLabel> labels);
            Assert.Equal(2, labels.Count);
            store.GetEvents(a => true, start, out labels);
            Assert.Empty(labels);

            // bySeq[0] is the User event with sequence 3, and its key addresses it for both the
            // update and the delete.
            var key = bySeq[0].Key;
            store.UpdateEvent(key, "chest pain");
            store.GetEvents(3L, 500, out bySeq);
            Assert.Equal("chest pain", Assert.Single(bySeq).UserEvent);
            store.DeleteEvent(key);
            store.GetEvents(3L, 500, out bySeq);
            Assert.Empty(bySeq);

            store.Clear();
            store.GetEvents(start, 10 * 500, out byTime);
            Assert.Empty(byTime);
            store.Reset();
        }

        [Fact]
        public void EventsOlderThanThirtyMinutesArePruned()
        {
            var store = ECGEventStore.GetInstance();
            store.Reset();
            var old = Wave(1);
            // TimeStamp has a non-public setter, so reflection with GetSetMethod(true) back-dates
            // this wave by 31 minutes, past the thirty-minute limit.
            typeof(ECGWaveData).GetProperty("TimeStamp").GetSetMethod(true).Invoke(old, new object[] { DateTime.Now.AddMinutes(-31) });
            store.Write((int)ArrythmiaEnum.User, old);
            Thread.Sleep(200);
            store.Write((int)ArrythmiaEnum.User, Wave(2));   // prunes against its own time stamp
            Thread.Sleep(500);
            store.GetEvents(a => true, DateTime.Now.AddSeconds(1), out List<ECGEventLabel> labels);
            // Only the fresh event survives; the back-dated one was pruned.
            Assert.Single(labels);
            store.Reset();
        }

        [Fact]
        public void DispatcherLatchesAndPhases()
        {
            Settings.Default.displayDemo = true;
            var dispatcher = new ECGDispatcher { IsEnabledPacemaker = true };
            var live = new List<ECGWaveData>();
            var disclosure = new List<ECGWaveData>();
            var starts = new List<bool>();
            var status = 0;
            var userEvents = 0;
            dispatcher.DispatchWaveData += w => live.Add(w);
            dispatcher.DispatchDisclosureData += w => disclosure.Add(w);
            dispatcher.DispatchStartEvent += s => starts.Add(s);
            dispatcher.DispatchLeadStatus += (l, s) => status++;
            dispatcher.NotifyUserEvent += () => userEvents++;
            var block = new int[12 * 5];
            for (var call = 0; call < 200; call++)
            {
                dispatcher.AcquireRawData(block, call == 1);   // a pace seen in the 2nd block of the 1st window
                if (call == 10) dispatcher.AcquireStartEvent(true);
                if (call == 20) dispatcher.AcquireStatus(0, 0, true);
                if (call == 21) dispatcher.AcquireStatus(0, 0, false);  // the latch keeps the press
            }
            Settings.Default.displayDemo = false;
            Assert.Equal(50, live.Count);                      // one live buffer per 4 calls
            Assert.Equal(2, disclosure.Count);                 // one disclosure buffer per 100 calls
            // The pace from call 1 lands in the first live buffer (calls 0 to 3) and the first
            // disclosure buffer (calls 0 to 99), and the next live buffer doesn't repeat it.
            Assert.True(live[0].Pace[0]);
            Assert.False(live[1].Pace[0]);
            Assert.True(disclosure[0].Pace[0]);
            Assert.Equal(new[] { 0L, 1 }, disclosure.Select(d => d.SeqNo));
            // The start pressed at call 10 is reported once, in the second of the four reports,
            // and is cleared afterwards.
            Assert.Equal(new[] { false, true, false, false }, starts);  // sent every 50 calls
            Assert.Equal(2, status);
            // Two status calls give two lead-status dispatches but only one user event.
            Assert.Equal(1, userEvents);
            Assert.True(disclosure.All(d => d.IsValid));
        }
    }
}
