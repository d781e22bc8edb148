/*
 * Runs one console session against the sensor library. A single SensorApiNativeDesktop instance
 * backs both the adapter listing and the SensorApi. The device must be opened before
 * ConnectToSensor, and Close runs after every step that follows a successful open. A
 * SensorApiException thrown anywhere from the listing to the capture ends the run with the
 * exception's user text and exit code 1. A clean run returns 0.
 */
using System;
using System.Linq;
using Logger;
using SensorApiNet.Enums;
using SensorApiNet.Exception;
using SensorApiNet.MetaData;
using SensorApiNet.Model;

namespace SensorApiNet.Example
{
    /// <summary>
    /// Lists the adapters, opens the one whose serial number is given as the argument (else the
    /// first), connects to its sensor, prints what describes it and captures one frame.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var log = new ConsoleLog();
            // Shared by the SensorApi and the ConnectedDeviceList below, so both work through the
            // same native layer.
            var sensorApiNative = new SensorApiNativeDesktop();
            var sensorApi = new SensorApi(sensorApiNative, new CompanionChipConverter(), log);
            try
            {
                Console.WriteLine("Adapters:");
                foreach (var device in new ConnectedDeviceList(log, sensorApiNative).GetConnectedDevices())
                {
                    Console.WriteLine($"  {device.SerialNumber}  {device.Description}  {device.Type.Description()}  location 0x{device.LocationId:X4}");
                }

                // The first argument, if given, is taken as the adapter's serial number; any
                // further arguments are ignored.
                if (args.Length > 0)
                {
                    sensorApi.OpenDevice(args[0]);
                }
                else
                {
                    sensorApi.OpenDevice();
                }
                // The open has already succeeded here, so the finally closes the device even when
                // connecting or capturing throws. A failed open skips Close, since closing a
                // device that was never opened fails as well.
                try
                {
                    sensorApi.ConnectToSensor();
                    Console.WriteLine($"Sensor: {sensorApi.FriendlyName}");
                    Console.WriteLine($"  type {sensorApi.SensorType}, companion chip {sensorApi.CompanionChip}, coating {sensorApi.Coating}, revision {sensorApi.Revision}, hardware id 0x{sensorApi.HwId:X4}");
                    Console.WriteLine($"  {sensorApi.Width} x {sensorApi.Height} pixels, OTP {sensorApi.IsOtpSupported}, analog finger detect {sensorApi.IsAnalogFingerDetectSupported}, analog sampling {sensorApi.IsAnalogSampleSupported}");
                    Console.WriteLine("Possible hardware:");
                    foreach (var hardware in sensorApi.PossibleHardware)
                    {
                        Console.WriteLine($"  {hardware.Details.Name}: coating {hardware.Descriptor.Coating}, {hardware.Details.Sensor.ImageWidth} x {hardware.Details.Sensor.ImageHeight}");
                    }

                    var frame = sensorApi.CaptureSingleFrame(ImageMetaDataOption.Default);
                    Console.WriteLine($"Frame: {frame.Width} x {frame.Height}, mean pixel value {frame.Pixels.Average(pixel => pixel):F1}");
                }
                finally
                {
                    sensorApi.Close();
                }
                return 0;
            }
            catch (SensorApiException exception)
            {
                // Only SensorApiException is turned into a message and exit code 1; any other
                // exception leaves Main uncaught.
                Console.WriteLine(new SensorApiExceptionInterpreter().CreateErrorInformation(exception).UserText);
                return 1;
            }
        }
    }
}
