/*
 * Tests finger detection on sensors A and B. Bench.PutFinger writes a zone mask in which each set
 * bit covers one zone, and the detection calls compare the number of covered zones with the
 * requested area. Each wait runs on a task, so the test thread can change the finger or abort the
 * wait while it runs.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SensorApiNet.Enums;
using SensorApiNet.Structs;
using Xunit;

namespace SensorApiNet.Tests
{
    public class FingerTests
    {
        [Fact]
        public void FingerPresentCountsTheCoveredZones()
        {
            var sensorApi = Bench.Connect(Bench.SerialA);
            Assert.False(sensorApi.IsFingerPresent());

            // 0x07 sets three bits, so an area of 3 is met and an area of 4 is not.
            Bench.PutFinger(sensorApi, 0x07);
            Assert.True(sensorApi.IsFingerPresent(3));
            Assert.False(sensorApi.IsFingerPresent(4));
        }

        [Fact]
        public void WaitForFingerDetectWaitsForTheRequestedArea()
        {
            var sensorApi = Bench.Connect(Bench.SerialA);
            // 0x03 covers two zones, one short of the area of 3 the wait asks for.
            Bench.PutFinger(sensorApi, 0x03);

            var wait = Task.Run(() => sensorApi.WaitForFingerDetect(3));
            Thread.Sleep(20);
            Assert.False(wait.IsCompleted);
            // 0x13 sets three bits, which meets the area. The wait returns that mask, and ReadIrq
            // then gives 0x01.
            Bench.PutFinger(sensorApi, 0x13);
            Assert.True(wait.Wait(TimeSpan.FromSeconds(5)));
            Assert.Equal(0x13, wait.Result);
            Assert.Equal(0x01, sensorApi.ReadIrq());
        }

        [Fact]
        public void WaitForFingerDetectErrors()
        {
            var sensorApi = Bench.Connect(Bench.SerialA);

            // Areas of 0 and 9 both lie outside the accepted range, so the call fails without
            // waiting.
            Assert.Equal(FpcStatus.FPC_REQUESTED_AREA_SIZE_IS_INCORRECT, Bench.StatusOf(() => sensorApi.WaitForFingerDetect(0)));
            Assert.Equal(FpcStatus.FPC_REQUESTED_AREA_SIZE_IS_INCORRECT, Bench.StatusOf(() => sensorApi.WaitForFingerDetect(9, 10)));
            Assert.Equal(FpcStatus.FPC_FINGERDETECT_TIMEOUT, Bench.StatusOf(() => sensorApi.WaitForFingerDetect(1, 20)));
            Assert.Equal(FpcStatus.FPC_ABORTED, Bench.AbortedStatus(() => sensorApi.WaitForFingerDetect(1), sensorApi.AbortWaitForFingerDetect));
        }

        [Fact]
        public void AnalogFingerDetectFindsTheCoveredPlate()
        {
            var sensorApi = Bench.Connect(Bench.SerialA);
            var calibration = new AnalogFingerCalibration();
            var reference = new AnalogFingerFinalReference();

            // Calibration sets plate 2 to 20, enables it with a threshold of 80, and writes 20
            // into each of the four registers starting at 172.
            sensorApi.AnalogFingerDetectCalibration(ref calibration, ref reference);
            Assert.Equal((20, true, 80), (calibration.Plate2, reference.Plate2Enabled, reference.Plate2Threshold));
            Assert.Equal(new byte[] { 20, 20, 20, 20 }, sensorApi.ReadRegister(172, 4));

            var wait = Task.Run(() => sensorApi.WaitForAnalogFingerDetect(ref calibration));
            Bench.PutFinger(sensorApi, 0x30);
            Assert.True(wait.Wait(TimeSpan.FromSeconds(5)));
            // The analog wait returns a value of its own, 0x04 for mask 0x30, not the zone mask.
            Assert.Equal(0x04, wait.Result);

            Bench.PutFinger(sensorApi, 0x00);
            Assert.Equal(FpcStatus.FPC_ABORTED,
                Bench.AbortedStatus(() => sensorApi.WaitForAnalogFingerDetect(ref calibration), sensorApi.AbortWaitForAnalogFingerDetect));

            var sensor2 = Bench.Connect(Bench.SerialB);
            // Sensor B reports no analog finger detect in ConnectTests, so both analog calls fail
            // as not supported.
            Assert.Equal(FpcStatus.FPC_NOT_SUPPORTED, Bench.StatusOf(() => sensor2.AnalogFingerDetectCalibration(ref calibration, ref reference)));
            Assert.Equal(FpcStatus.FPC_NOT_SUPPORTED, Bench.StatusOf(() => sensor2.WaitForAnalogFingerDetect(ref calibration)));
        }
    }
}
