/*
 * Sets the assembly-wide test rules and runs the heart-rate and full-module tests. Parallel runs
 * are off, and UnloadLast moves the Unload collection to the end. The module test links two
 * pseudo-terminals and runs a script that plays the module's side. It then loads ECGModule and
 * checks the live data, rate, version, disclosure file and events before unloading.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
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
                // Each beat is a ten-sample triangle that peaks at 1000 at offset 5; offset 2, for
                // example, gives 1000 * 2 / 5 = 400. At 500 samples a second, one spike every 400
                // samples is 60 * 500 / 400 = 75 bpm.
                var v = n % 400 < 10 ? 1000 * (5 - Math.Abs(n % 400 - 5)) / 5 : 0;
                // CalcHR is static, so its learned state carries over from this loop into the
                // silent loop below.
                CalcHR.Calculate(v, v);
            }
            Assert.InRange(CalcHR.HR, 72, 78);
            // no beats for five seconds: no rate
            for (var n = 0; n < 500 * 5; n++)
                CalcHR.Calculate(0, 0);
            Assert.Equal(0, CalcHR.HR);
        }

    }

    /// <summary>
    /// ECGModule.Unload closes the stores and the database for good, so this collection runs
    /// last (see UnloadLast).
    /// </summary>
    [Collection("Unload")]
    public class ModuleLoadTests
    {
        /// <summary>
        /// With UseShellExecute off, the executable starts directly and its Process can be killed
        /// in the finally block.
        /// </summary>
        private static Process Start(string file, string arguments)
        {
            return Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false });
        }

        [Fact]
        public void LoadRunsModuleFramesThroughToTheStores()
        {
            // The module's port: a pseudo-terminal pair, one end where the detector looks for it,
            // the other played by the module stand-in.
            var link = "/tmp/tyr-module-" + Process.GetCurrentProcess().Id;
            var socat = Start("socat", $"pty,raw,echo=0,link=/dev/ttyUSB97 pty,raw,echo=0,link={link}");
            // Waits up to five seconds (50 × 100 ms) for the relay to create its link.
            for (var i = 0; i < 50 && !File.Exists(link); i++) Thread.Sleep(100);
            var stubs = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/tyr_module.py");
            var module = Start("python3", $"{stubs} {link} --event-at 4 --pause-at 6 --seconds 30");
            Settings.Default.displayDemo = false;
            var waves = 0;
            var leadStatus = 0;
            var heartRate = 0;
            ECGModule.Dispatcher.DispatchWaveData += w => { if (w.IsValid) Interlocked.Increment(ref waves); };
            ECGModule.Dispatcher.DispatchLeadStatus += (lead, sat) => Interlocked.Increment(ref leadStatus);
            ECGModule.Dispatcher.DispatchHeartRate += hr => { if (hr > 0) heartRate = hr; };
            var disclosure = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BIONET/TYR/DISCLOSURE/disclosure.bin");
            try
            {
                ECGModule.Load();
                // Polls for up to fifteen seconds until loading picks a port; the expected port is
                // the relay end linked at the detector's path.
                for (var i = 0; i < 150 && Settings.Default.selectedPort.Length == 0; i++) Thread.Sleep(100);
                Assert.Equal("/dev/ttyUSB97", Settings.Default.selectedPort);
                Thread.Sleep(12000);
                Assert.True(waves > 100, $"{waves} live buffers");
                Assert.True(leadStatus >= 4);
                Assert.True(heartRate >= 55 && heartRate <= 65, $"heart rate {heartRate}");
                Assert.Equal("1.2", ECGModule.GetP1Version());
                // A lower bound on the disclosure file's size after about twelve seconds of data.
                Assert.True(new FileInfo(disclosure).Length >= 4 * (17 + 25 + 2 * 12 * 500 * 4));
                ECGModule.EStore.GetEvents(a => true, DateTime.Now.AddSeconds(1), out List<ECGEventLabel> events);
                // The User and Pause events come from the script's --event-at and --pause-at
                // options.
                Assert.Contains(events, e => e.Event == Utils.DiagnosisLabelFrom(ArrythmiaEnum.User));
                Assert.Contains(events, e => e.Event == Utils.DiagnosisLabelFrom(ArrythmiaEnum.Pause));
            }
            finally
            {
                // Unload and both kills sit in finally, so the processes end even after a failed
                // assert. After unloading, the disclosure folder must be gone.
                ECGModule.Unload();
                module.Kill();
                socat.Kill();
            }
            Assert.False(Directory.Exists(Path.GetDirectoryName(disclosure)));
        }
    }

    public class UnloadLast : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections)
        {
            // OrderBy is stable, so every other collection keeps its order and Unload, with key 1,
            // comes last.
            return collections.OrderBy(c => c.DisplayName == "Unload" ? 1 : 0);
        }
    }
}
