using System;
using System.Linq;
using CommonLibs;
using ShumaCLRLib;
using Xunit;

namespace Tests
{
    public class CommonLibsTests
    {
        [Fact]
        public unsafe void ShumaProcessRunsOnTheProgramsBuffers()
        {
            var input = new byte[96615];
            var output = Utils.AllocateShumaOutputBuffer();
            Assert.Equal(3822, output.Length);
            fixed (byte* pIn = input, pOut = output)
            {
                Assert.True(ShumaCLR.Process(pIn, pOut));
                Assert.False(ShumaCLR.Process(null, pOut));
            }
            Assert.Equal("3.26", ShumaCLR.GetVersion());
        }

        [Fact]
        public void PaperSpeedAndGainScales()
        {
            var speeds = (PaperSpeedEnum[])Enum.GetValues(typeof(PaperSpeedEnum));
            Assert.Equal(new[] { 500, 200, 100, 50, 25 }, speeds.Select(Utils.SamplesFrom));
            Assert.Equal(new[] { 0.2, 0.5, 1.0, 2.0, 4.0 }, speeds.Select(Utils.ScaleFrom));
            Assert.Equal(new[] { 1.0, 2.5, 5.0, 10.0, 20.0 }, speeds.Select(Utils.GridCountPerSecFrom));
            Assert.Equal(new[] { 10, 4, 2, 1, 1 }, speeds.Select(Utils.DownRate));
            Assert.Equal(0.25, Utils.ScaleFrom(SignalGainEnum.In2_5mm, 4));
            Assert.Equal(2.0, Utils.ScaleFrom(SignalGainEnum.In20mm, 4));
            Assert.Equal(0.25, Utils.ScaleFrom(SignalGainEnum.InAuto, 4));
            // the combo boxes list the enums in order, so the stored indexes keep these labels
            Assert.Equal("25 mm/sec.", Utils.LabelFrom((PaperSpeedEnum)2));
            Assert.Equal("10.0/5.0 mm/mV", Utils.LabelFrom((SignalGainEnum)4));
            Assert.Equal(5, Enum.GetValues(typeof(SignalGainEnum)).Length);
        }

        [Fact]
        public void RecordPeriodsSecondsAndStudyTypes()
        {
            var periods = (RecordPeriodEnum[])Enum.GetValues(typeof(RecordPeriodEnum));
            Assert.Equal(new[] { 10, 60, 180, 300, 600, 1200, 1800 }, periods.Select(Utils.SecondsFrom));
            Assert.All(periods, p => Assert.Equal(p, Utils.RecordPeriodFrom(Utils.SecondsFrom(p))));
            Assert.Equal(StudyEnum.ECG, Utils.StudyTypeFrom(RecordPeriodEnum._10S));
            Assert.Equal(StudyEnum.LongtermECG, Utils.StudyTypeFrom(RecordPeriodEnum._5M));
            Assert.Equal("1 min.", Utils.LabelFrom(RecordPeriodEnum._1M));
        }

        [Fact]
        public void LeadLabelsAndIndexesBothWays()
        {
            for (var i = 0; i < 12; i++)
                Assert.Equal(i, Utils.LeadIndex(Utils.LeadLabel(i)));
            for (var i = 0; i < 7; i++)
                Assert.Equal(i, Utils.VetLeadIndex(Utils.VetLeadLabel(i)));
            Assert.Equal("V", Utils.VetLeadLabel(6));
            Assert.Throws<NotImplementedException>(() => Utils.LeadLabel(12));
            Assert.Throws<NotImplementedException>(() => Utils.VetLeadIndex("V1"));
            Assert.Equal("R", Utils.LeadPosition(LeadNotationEnum.IEC, LeadPositionEnum.RA));
            Assert.Equal("C1", Utils.LeadPosition(LeadNotationEnum.IEC, LeadPositionEnum.V1));
            Assert.Equal("RA", Utils.LeadPosition(LeadNotationEnum.AHA, LeadPositionEnum.RA));
            Assert.Equal("V1", Utils.LeadPosition(LeadNotationEnum.AHA, LeadPositionEnum.V1));
        }

        [Fact]
        public void RRFromHeartRate()
        {
            Assert.Equal(1000, Utils.CalcRR(60));
            Assert.Equal(857, Utils.CalcRR(70));
            Assert.Equal(0, Utils.CalcRR(0));
        }

        [Fact]
        public void DateFormatStrings()
        {
            var day = new DateTime(2024, 3, 9, 8, 7, 6);
            Assert.Equal("2024-03-09", day.ToString(Utils.GetDateFormat(DateFormatEnum.ymd)));
            Assert.Equal("03-09-2024 08:07:06", day.ToString(Utils.GetDateTimeFormat(DateFormatEnum.mdy)));
            Assert.Equal("09032024", day.ToString(Utils.DateFormatStringFrom(DateFormatEnum.dmy)));
        }

        [Fact]
        public void LeadStatusBitsAndSaturation()
        {
            Assert.Equal(LeadStatusEnum.None, Utils.GetLeadStatus(LeadPositionEnum.RA, 1024, 0));
            Assert.Equal(LeadStatusEnum.Fault, Utils.GetLeadStatus(LeadPositionEnum.RA, 1 << 8, 0));
            Assert.Equal(LeadStatusEnum.Ok, Utils.GetLeadStatus(LeadPositionEnum.LA, 1 << 8, 0));
            Assert.Equal(LeadStatusEnum.Fault, Utils.GetLeadStatus(LeadPositionEnum.V6, 1, 0));
            // limb electrodes (and RL) saturate on bit 0, chest electrodes on bit 1
            Assert.Equal(LeadStatusEnum.Saturation, Utils.GetLeadStatus(LeadPositionEnum.LL, 0, 1));
            Assert.Equal(LeadStatusEnum.Saturation, Utils.GetLeadStatus(LeadPositionEnum.RL, 0, 1));
            Assert.Equal(LeadStatusEnum.Ok, Utils.GetLeadStatus(LeadPositionEnum.V1, 0, 1));
            Assert.Equal(LeadStatusEnum.Saturation, Utils.GetLeadStatus(LeadPositionEnum.V1, 0, 2));
            Assert.Equal(LeadStatusEnum.Fault, Utils.GetLeadStatus(LeadPositionEnum.V1, 1 << 5, 2));
        }

        [Fact]
        public void WeightAndHeightStrings()
        {
            Assert.Equal("70 kg", Utils.GetWeightString(null, 70, WeightEnum.kg));
            Assert.Equal("W: 70.50 kg", Utils.GetWeightString("W", 70.5, WeightEnum.kg));
            Assert.Equal("20 lbs", Utils.GetWeightString("", Utils.pound2kg(20), WeightEnum.lbs));
            Assert.Equal("180 cm", Utils.GetHeightString(null, 180, HeightEnum.cm));
            Assert.Equal("H: 6 ft 0 in.", Utils.GetHeightString("H", Utils.inch2cm(72), HeightEnum.inch));
        }

        [Fact]
        public void GenderAndSpeciesLabels()
        {
            Assert.Equal(GenderEnum.Man, Utils.GenderEnumFrom(Utils.GenderLabelFrom(0)));
            Assert.Equal(GenderEnum.Woman, Utils.GenderEnumFrom(Utils.GenderLabelFrom(1)));
            Assert.Equal(GenderEnum.None, Utils.GenderEnumFrom(Utils.GenderLabelFrom(-1)));
            Assert.Equal("Canine", Utils.SpeciesLabelFrom(1));
            Assert.Equal("Unknown", Utils.SpeciesLabelFrom(0));
        }
    }
}
