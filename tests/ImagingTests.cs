/*
 * Tests image capture on sensor A. The managed CaptureSingleFrame and WaitAndCaptureImage return
 * FpcBitmap copies whose metadata depends on ImageMetaDataOption. The pointer overloads fill an
 * FpcImage made by CreateImage and later freed by DestroyImage. The pixels depend on the finger
 * mask, the test image type and the ADC and pixel gain settings.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FpcCCore;
using FpcCCore.Imaging.Interface;
using FpcCCore.Imaging.MetaData;
using FpcCCore.Imaging.MetaData.Interface;
using SensorApiNet.Enums;
using SensorApiNet.MetaData;
using Xunit;

namespace SensorApiNet.Tests
{
    public class ImagingTests
    {
        [Fact]
        public void CaptureGivesTheSensorsImageWithItsMetaData()
        {
            var sensorApi = Bench.Connect(Bench.SerialA);

            var bitmap = sensorApi.CaptureSingleFrame(ImageMetaDataOption.Default);
            // 112 x 88 gives 9856 pixels, and with no finger on the sensor every pixel is 230.
            Assert.Equal((112u, 88u, 9856), (bitmap.Width, bitmap.Height, bitmap.Pixels.Length));
            Assert.All(bitmap.Pixels, pixel => Assert.Equal(230, pixel));
            Assert.Equal(0x20, sensorApi.ReadIrq());
            var properties = ((IImageMetaData)bitmap).Properties;
            var sensorInfo = (SensorInfo)properties[ImageMetaDataProperties.SensorInfo];
            Assert.Equal(((ushort)0x0A14, (sensor_type_t)20, (fpc_coating_t)1), (sensorInfo.HardwareId, sensorInfo.SensorType, sensorInfo.Coating));
            // The Default option attaches SensorInfo only; ImageCaptureSettings has to be
            // requested.
            Assert.False(properties.ContainsKey(ImageMetaDataProperties.ImageCaptureSettings));

            sensorApi.SetAdcShiftGain(1, 6);
            properties = ((IImageMetaData)sensorApi.CaptureSingleFrame(ImageMetaDataOption.ImageCaptureSettings)).Properties;
            var settings = (ImageCaptureSettings)properties[ImageMetaDataProperties.ImageCaptureSettings];
            // The settings reflect the shift and gain set just before, and the pixel gain reads 8
            // although this test never set it.
            Assert.Equal((1, 6, 8), (settings.AdcShift, settings.AdcGain, settings.PixelControl.PixelGain));
        }

        [Fact]
        public void ImageTypeSettingsAndFingerShowInThePixels()
        {
            var sensorApi = Bench.Connect(Bench.SerialA);

            Bench.PutFinger(sensorApi, 0x01);
            var pixels = sensorApi.CaptureSingleFrame(ImageMetaDataOption.Default).Pixels;
            // Mask 0x01 changes only the start of the image: the first pixels run in groups of 180
            // and 60, while the last pixel keeps the no-finger value 230.
            Assert.Equal(new byte[] { 180, 180, 180, 60, 60, 60, 180 }, pixels.Take(7));
            Assert.Equal(230, pixels.Last());

            Assert.Equal(new byte[] { 0, 255 }, CaptureFirstPixels(sensorApi, SapiImageType.SAPI_IMAGE_TEST_CHESS));
            Assert.Equal(new byte[] { 255, 0 }, CaptureFirstPixels(sensorApi, SapiImageType.SAPI_IMAGE_TEST_CHESS_INV));
            Assert.Equal(new byte[] { 0, 0 }, CaptureFirstPixels(sensorApi, SapiImageType.SAPI_IMAGE_TEST_BLACK));
            Assert.Equal(new byte[] { 255, 255 }, CaptureFirstPixels(sensorApi, SapiImageType.SAPI_IMAGE_TEST_WHITE));

            sensorApi.SetAdcShiftGain(0, 2);
            // The white test image is 255. Shift 0 with gain 2 gives 127, and shift 1 halves that
            // to 63; gain 4 with pixel gain 4 gives 127 again.
            Assert.Equal(127, CaptureFirstPixels(sensorApi, SapiImageType.SAPI_IMAGE_TEST_WHITE)[0]);
            sensorApi.SetAdcShiftGain(1, 2);
            Assert.Equal(63, CaptureFirstPixels(sensorApi, SapiImageType.SAPI_IMAGE_TEST_WHITE)[0]);
            sensorApi.SetAdcShiftGain(0, 4);
            sensorApi.SetPxlGain(4);
            Assert.Equal(127, CaptureFirstPixels(sensorApi, SapiImageType.SAPI_IMAGE_TEST_WHITE)[0]);
        }

        private static byte[] CaptureFirstPixels(SensorApi sensorApi, SapiImageType imageType)
        {
            sensorApi.SetImageType(imageType);
            return sensorApi.CaptureSingleFrame(ImageMetaDataOption.Default).Pixels.Take(2).ToArray();
        }

        [Fact]
        public void WaitAndCaptureWaitsForTheFinger()
        {
            var sensorApi = Bench.Connect(Bench.SerialA);

            // The capture waits as long as no finger is down. Mask 0xFF then lets it finish, and
            // ReadIrq gives 0x21, which is the capture's 0x20 combined with the finger's 0x01.
            var capture = Task.Run(() => sensorApi.WaitAndCaptureImage(ImageMetaDataOption.Default));
            Thread.Sleep(20);
            Assert.False(capture.IsCompleted);
            Bench.PutFinger(sensorApi, 0xFF);
            Assert.True(capture.Wait(TimeSpan.FromSeconds(5)));
            Assert.Equal(180, capture.Result.Pixels[0]);
            Assert.Equal(0x21, sensorApi.ReadIrq());
        }

        [Fact]
        public void WaitAndCaptureTimesOutOrIsAborted()
        {
            var sensorApi = Bench.Connect(Bench.SerialA);

            Assert.Equal(FpcStatus.FPC_FINGERDETECT_TIMEOUT, Bench.StatusOf(() => sensorApi.WaitAndCaptureImage(20, ImageMetaDataOption.Default)));
            Assert.Equal(FpcStatus.FPC_ABORTED,
                Bench.AbortedStatus(() => sensorApi.WaitAndCaptureImage(ImageMetaDataOption.Default), sensorApi.AbortWaitAndCaptureImage));
        }

        [Fact]
        public unsafe void NativeImageForms()
        {
            var sensorApi = Bench.Connect(Bench.SerialA);

            var image = sensorApi.CreateImage();
            Assert.Equal((112u, 88u), (image->Width, image->Height));
            Assert.Equal(FpcStatus.FPC_FINGERDETECT_TIMEOUT, Bench.StatusOf(() => sensorApi.WaitAndCaptureImage(image, 10)));
            // The pointer overload reads its abort flag from unmanaged memory. The flag is already
            // true before the call, so the wait ends as aborted.
            var abort = (bool*)System.Runtime.InteropServices.Marshal.AllocHGlobal(1);
            *abort = true;
            Assert.Equal(FpcStatus.FPC_ABORTED, Bench.StatusOf(() => sensorApi.WaitAndCaptureImage(image, abort)));
            System.Runtime.InteropServices.Marshal.FreeHGlobal((IntPtr)abort);
            sensorApi.DestroyImage(image);

            image = sensorApi.CreateImage(3, 2);
            sensorApi.SetImageType(SapiImageType.SAPI_IMAGE_TEST_CHESS);
            // The 3 x 2 image starts as the chess pattern. The 7 written at index 5, which is row
            // 1 column 2, marks where the rotation moves it.
            sensorApi.CaptureSingleFrame(image);
            image->Pixels[5] = 7;
            sensorApi.RotateClockWise(image);
            Assert.Equal((2u, 3u), (image->Width, image->Height));
            // A clockwise rotation turns 3 x 2 into 2 x 3. The old row 1 column 2 becomes row 2
            // column 0, which is index 4 of the new 2-wide image and holds the 7.
            Assert.Equal(new byte[] { 255, 0, 0, 255, 7, 0 }, new Span<byte>(image->Pixels, 6).ToArray());

            Bench.PutFinger(sensorApi, 0x01);
            // With the finger down, both the untimed and the timed pointer overload return without
            // timing out.
            sensorApi.WaitAndCaptureImage(image);
            sensorApi.WaitAndCaptureImage(image, 1000);
            sensorApi.DestroyImage(image);
            // A width of 0 is refused with ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => sensorApi.CreateImage(0, 2));
        }
    }
}
