using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CommonLibs;
using ECG;
using ECG.BAL;
using Xunit;
using Xunit.Abstractions;
using Settings = ECG.Properties.Settings;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("Tests.UnloadLast", "Tests")]

namespace Tests
{
    [Collection("Settings")]
    public class PipelineTests
    {
        [Fact]
        public void CalcHRCountsAKnownRate()
        {
            // 75 bpm: a sharp 1 mV spike every 400 samples, fed twice so the detector has learned
            for (var n = 0; n < 500 * 20; n++)
            {
                var v = n % 400 < 10 ? 1000 * (5 - Math.Abs(n % 400 - 5)) / 5 : 0;
                CalcHR.Calculate(v, v);
            }
            Assert.InRange(CalcHR.HR, 72, 78);
        }

        [Fact]
        public void DSP500KeepsEachChannelsOwnState()
        {
            var dsp = new DSP500();
            var settings = new FilterSettings { BaseFilter = DspBaseFilterEnum._1Hz };
            var frame = new int[2];
            for (var n = 0; n < 2000; n++)
            {
                frame[0] = 1000;                    // a constant offset on channel 0 is removed
                frame[1] = n % 2 == 0 ? 500 : -500; // a fast swing on channel 1 passes
                dsp.MultiChannel(frame, settings);
            }
            Assert.InRange(frame[0], -5, 5);
            Assert.InRange(Math.Abs(frame[1]), 480, 520);
        }
    }

    /// <summary>
    /// ECGModule.Unload closes the stores and the database for good, so this collection runs
    /// last (see UnloadLast).
    /// </summary>
    [Collection("Unload")]
    public class ModuleLoadTests
    {
        [Fact]
        public void LoadRunsDemoFramesThroughToTheStores()
        {
            Settings.Default.displayDemo = true;
            var waves = 0;
            var leadStatus = 0;
            var heartRate = 0;
            ECGModule.Dispatcher.DispatchWaveData += w => { if (w.IsValid && w.Samples == 20) Interlocked.Increment(ref waves); };
            ECGModule.Dispatcher.DispatchLeadStatus += (lead, sat) => Interlocked.Increment(ref leadStatus);
            ECGModule.Dispatcher.DispatchHeartRate += hr => heartRate = hr;
            ECGModule.Load();
            try
            {
                ECGModule.Dispatcher.AcquireStatus(0, 0, true);
                Thread.Sleep(6000);
                Assert.True(waves > 100, $"{waves} live buffers");
                Assert.True(leadStatus >= 4);
                Assert.True(heartRate >= 55 && heartRate <= 65, $"heart rate {heartRate}");
                var disclosure = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"\BIONET\TYR\DISCLOSURE\".Trim('\\'), "disclosure.bin");
                Assert.True(new FileInfo(disclosure.Replace('\\', '/')).Length >= 4 * (17 + 25 + 2 * 12 * 500 * 4));
                ECGModule.EStore.GetEvents(a => true, DateTime.Now.AddSeconds(1), out List<ECGEventLabel> events);
                Assert.Contains(events, e => e.Event == Utils.DiagnosisLabelFrom(ArrythmiaEnum.User));
            }
            finally
            {
                ECGModule.Unload();
                Settings.Default.displayDemo = false;
            }
        }
    }

    public class UnloadLast : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections)
        {
            return collections.OrderBy(c => c.DisplayName == "Unload" ? 1 : 0);
        }
    }
}
