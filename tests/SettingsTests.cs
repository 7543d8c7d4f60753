/*
 * Checks how ECGSettings turns stored Settings.Default indexes into values, and which defaults
 * Initialize writes with and without the veterinary flag. Both tests change shared settings. The
 * second test puts the indexes it touched back to 0 at the end.
 */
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
            // Initialize replaced the stored 1. The next test shows that a stored 1 reads as
            // false, yet here the value reads true.
            Assert.True(ECGSettings.IsSingleSignOn);
            Assert.Equal(DateFormatEnum.ymd, ECGSettings.DateFormat);
            Assert.Equal("en-US", ECGSettings.Language);
            Assert.Equal(0, ECGSettings.StandbyTime);
            Assert.Equal("CardioSync", ECGSettings.PACSDeviceAETitle);
            Assert.Equal(6, Settings.Default.formRhythm1);
            Assert.True(ECGSettings.MaskingPatient);
            Assert.False(ECGSettings.MaskingHospital);

            ECGSettings.Initialize();
            // Without isVet, formRhythm1 gets 1 instead of 6.
            Assert.Equal(1, Settings.Default.formRhythm1);
            Assert.Equal(10, Settings.Default.formRhythm3);
            Assert.Equal(3, Settings.Default.pacsStoreRetryCount);
        }

        [Fact]
        public void StoredIndexesBecomeValuesOneCasePerBranch()
        {
            Settings.Default.generalLanguage = 4;
            Assert.Equal("de-DE", ECGSettings.Language);
            Settings.Default.generalLanguage = 13;
            // Index 13 falls back to en-US.
            Assert.Equal("en-US", ECGSettings.Language);
            Settings.Default.securityAutoStandby = 2;
            Settings.Default.securityAutoShutdown = 4;
            Assert.Equal(1200, ECGSettings.StandbyTime);
            Assert.Equal(0, ECGSettings.ShutDownTime);
            string Day(int d) => DateTime.Today.AddDays(d).ToString("yyyyMMdd");
            // Range 1 is today with no end, 2 is one day on either side, 3 is today to a week
            // ahead, and 4 is the week before up to today; all dates are yyyyMMdd.
            foreach (var (range, start, end) in new[] { (1, Day(0), null), (2, Day(-1), Day(1)), (3, Day(0), Day(7)), (4, Day(-7), Day(0)) })
            {
                Settings.Default.pacsWorklistDateRange = range;
                Assert.Equal((start, end), (ECGSettings.PACSDateRangeStart, ECGSettings.PACSDateRangeEnd));
            }
            Settings.Default.securitySSO = 1;
            // The flag is inverted: a stored 1 is off and a stored 0 is on.
            Assert.False(ECGSettings.IsSingleSignOn);
            Settings.Default.securitySSO = 0;
            Assert.True(ECGSettings.IsSingleSignOn);
            Settings.Default.generalLanguage = 0;
            Settings.Default.securityAutoStandby = 0;
            Settings.Default.securityAutoShutdown = 0;
            Settings.Default.pacsWorklistDateRange = 0;
        }
    }
}
