using System;
using CommonLibs;
using ECG;
using Xunit;
using Settings = ECG.Properties.Settings;

namespace Tests
{
    [Collection("Settings")]
    public class SettingsTests
    {
        [Fact]
        public void InitializeGivesTheDefaultsThePagesRead()
        {
            Settings.Default.securitySSO = 1;
            Settings.Default.generalDateFormat = 2;
            ECGSettings.Initialize(isVet: true);
            Assert.True(ECGSettings.IsSingleSignOn);
            Assert.Equal(DateFormatEnum.ymd, ECGSettings.DateFormat);
            Assert.Equal("en-US", ECGSettings.Language);
            Assert.Equal(0, ECGSettings.StandbyTime);
            Assert.Equal("CardioSync", ECGSettings.PACSDeviceAETitle);
            Assert.Equal(6, Settings.Default.formRhythm1);
            Assert.True(ECGSettings.MaskingPatient);
            Assert.False(ECGSettings.MaskingHospital);

            ECGSettings.Initialize();
            Assert.Equal(1, Settings.Default.formRhythm1);
            Assert.Equal(10, Settings.Default.formRhythm3);
            Assert.Equal(3, Settings.Default.pacsStoreRetryCount);
        }

        [Fact]
        public void LanguageForEachIndex()
        {
            var expected = new[] { "en-US", "ko-KR", "fr-FR", "pl-PL", "de-DE", "zh-CN", "pt-PT", "hu-HU", "ro-RO", "it-IT", "tr-TR", "es-ES", "ru-RU", "en-US" };
            for (var i = 0; i < expected.Length; i++)
            {
                Settings.Default.generalLanguage = i;
                Assert.Equal(expected[i], ECGSettings.Language);
                Assert.Equal(i, ECGSettings.UserLanguage);
            }
            Settings.Default.generalLanguage = 0;
        }

        [Fact]
        public void StandbyAndShutDownTimes()
        {
            var expected = new long[] { 0, 600, 1200, 1800, 0 };
            for (var i = 0; i < expected.Length; i++)
            {
                Settings.Default.securityAutoStandby = i;
                Settings.Default.securityAutoShutdown = i;
                Assert.Equal(expected[i], ECGSettings.StandbyTime);
                Assert.Equal(expected[i], ECGSettings.ShutDownTime);
            }
            Settings.Default.securityAutoStandby = 0;
            Settings.Default.securityAutoShutdown = 0;
        }

        [Fact]
        public void PacsDateRangeForEachRange()
        {
            string Day(int d) => DateTime.Today.AddDays(d).ToString("yyyyMMdd");
            var expected = new[] { (Day(0), Day(0)), (Day(0), null), (Day(-1), Day(1)), (Day(0), Day(7)), (Day(-7), Day(0)) };
            for (var i = 0; i < expected.Length; i++)
            {
                Settings.Default.pacsWorklistDateRange = i;
                Assert.Equal(expected[i], (ECGSettings.PACSDateRangeStart, ECGSettings.PACSDateRangeEnd));
            }
            Settings.Default.pacsWorklistDateRange = 0;
        }

        [Fact]
        public void SingleSignOnOnlyForZero()
        {
            Settings.Default.securitySSO = 1;
            Assert.False(ECGSettings.IsSingleSignOn);
            Settings.Default.securitySSO = 0;
            Assert.True(ECGSettings.IsSingleSignOn);
        }
    }
}
