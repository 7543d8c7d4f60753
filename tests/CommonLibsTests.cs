/*
 * xUnit facts on the Utils helpers. They cover gain scale, record periods and study types, human
 * and pet lead names, a TCP connection check, heart-rate intervals, date formats, lead status
 * bits, weight and height text, and gender and species labels. Many pair a helper with its
 * inverse, so a round trip shows the two agree.
 */
using System;
using System.Net;
using System.Net.Sockets;
using CommonLibs;
using Xunit;

namespace Tests
{
    public class CommonLibsTests
    {
        [Fact]
        public void GainScaleOnlyAutoUsesTheDenominator()
        {
            // A fixed gain ignores the denominator (In20mm gives 2.0 with 4), while auto gives 1
            // divided by it, 0.25.
            Assert.Equal(2.0, Utils.ScaleFrom(SignalGainEnum.In20mm, 4));
            Assert.Equal(0.25, Utils.ScaleFrom(SignalGainEnum.InAuto, 4));
        }

        [Fact]
        public void RecordPeriodsSecondsAndStudyTypes()
        {
            Assert.Equal(RecordPeriodEnum._20M, Utils.RecordPeriodFrom(Utils.SecondsFrom(RecordPeriodEnum._20M)));
            // 90 seconds matches no record period, so the lookup throws.
            Assert.Throws<NotImplementedException>(() => Utils.RecordPeriodFrom(90));
            Assert.Equal(StudyEnum.ECG, Utils.StudyTypeFrom(RecordPeriodEnum._10S));
            Assert.Equal(StudyEnum.LongtermECG, Utils.StudyTypeFrom(RecordPeriodEnum._5M));
        }

        [Fact]
        public void PetLeadOnlyInThePetLookupsAndLeadNotations()
        {
            // a pet's chest lead is "V", which only the pet lookups know
            Assert.Equal(6, Utils.VetLeadIndex(Utils.VetLeadLabel(6)));
            Assert.Throws<NotImplementedException>(() => Utils.LeadIndex("V"));
            Assert.Throws<NotImplementedException>(() => Utils.VetLeadIndex("V1"));
            // The same chest position is named C1 in IEC notation and V1 in AHA notation.
            Assert.Equal("C1", Utils.LeadPosition(LeadNotationEnum.IEC, LeadPositionEnum.V1));
            Assert.Equal("V1", Utils.LeadPosition(LeadNotationEnum.AHA, LeadPositionEnum.V1));
        }

        [Fact]
        public void ServerConnectionCheckHangsUpAfterConnecting()
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Assert.True(Utils.CheckServerConnection("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, 1000));
            // The check's connection waits in the listener's backlog, so it can still be accepted
            // after the check returns. Receive returning 0 means the other end closed the
            // connection, and the timeout turns a connection left open into a failure instead of a
            // hang.
            using (var accepted = listener.AcceptSocket())
            {
                accepted.ReceiveTimeout = 2000;
                Assert.Equal(0, accepted.Receive(new byte[1]));
            }
            listener.Stop();
        }

        [Fact]
        public void RRFromHeartRate()
        {
            // A rate of 0 gives 0 rather than failing.
            Assert.Equal(857, Utils.CalcRR(70));
            Assert.Equal(0, Utils.CalcRR(0));
        }

        [Fact]
        public void DateFormatStrings()
        {
            // Every field of the sample time has a different value, so each format's field order
            // can be read off the result.
            var day = new DateTime(2024, 3, 9, 8, 7, 6);
            Assert.Equal("2024-03-09", day.ToString(Utils.GetDateFormat(DateFormatEnum.ymd)));
            Assert.Equal("03-09-2024 08:07:06", day.ToString(Utils.GetDateTimeFormat(DateFormatEnum.mdy)));
            Assert.Equal("09032024", day.ToString(Utils.DateFormatStringFrom(DateFormatEnum.dmy)));
        }

        [Fact]
        public void LeadStatusBitsAndSaturation()
        {
            // Bit 8 of the first value marks RA faulty but leaves LA Ok, and bit 10 alone gives
            // None for RA.
            Assert.Equal(LeadStatusEnum.None, Utils.GetLeadStatus(LeadPositionEnum.RA, 1024, 0));
            Assert.Equal(LeadStatusEnum.Fault, Utils.GetLeadStatus(LeadPositionEnum.RA, 1 << 8, 0));
            Assert.Equal(LeadStatusEnum.Ok, Utils.GetLeadStatus(LeadPositionEnum.LA, 1 << 8, 0));
            Assert.Equal(LeadStatusEnum.Fault, Utils.GetLeadStatus(LeadPositionEnum.V6, 1, 0));
            // limb electrodes (and RL) saturate on bit 0, chest electrodes on bit 1
            Assert.Equal(LeadStatusEnum.Saturation, Utils.GetLeadStatus(LeadPositionEnum.LL, 0, 1));
            Assert.Equal(LeadStatusEnum.Saturation, Utils.GetLeadStatus(LeadPositionEnum.RL, 0, 1));
            Assert.Equal(LeadStatusEnum.Ok, Utils.GetLeadStatus(LeadPositionEnum.V1, 0, 1));
            Assert.Equal(LeadStatusEnum.Saturation, Utils.GetLeadStatus(LeadPositionEnum.V1, 0, 2));
            // With both a fault bit and the chest saturation bit set, V1 reports Fault.
            Assert.Equal(LeadStatusEnum.Fault, Utils.GetLeadStatus(LeadPositionEnum.V1, 1 << 5, 2));
        }

        [Fact]
        public void WeightAndHeightStrings()
        {
            // A null or empty label adds no prefix. A whole number prints with no decimals and
            // 70.5 prints with two. pound2kg and inch2cm give metric values, which the lbs and
            // inch units print back as 20 lbs and 6 ft 0 in.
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
            // -1 is no known gender and comes back as None.
            Assert.Equal(GenderEnum.None, Utils.GenderEnumFrom(Utils.GenderLabelFrom(-1)));
            Assert.Equal("Unknown", Utils.SpeciesLabelFrom(0));
        }
    }
}
