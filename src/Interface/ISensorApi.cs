using System;
using System.Collections.Generic;
using FpcCCore;
using FpcCCore.Hardware;
using FpcCCore.Imaging.Interface;
using SensorApiNet.Enums;
using SensorApiNet.MetaData;
using SensorApiNet.Otp.Interface;
using SensorApiNet.Structs;

namespace SensorApiNet.Interface
{
    /*
    ISensorApi is in the process of being migrated from a struct pointer interface to an object oriented interface.
    Reason for why and known flaws of the original interface is: 
    •	All external declarations used in ISensorApi are in the process of being replaced (but mostly in the flavor or IntPtr* types)
    •	ISensorApi has mixed managed and unmanaged resources, resulting in that the implementation of ISensorApi needs finalization.
    •	Related; the complexity of freeing resources are too high and hard to overview: when is something needed? 
        Preferably the handling of memory resources should be an inner detail of the design.
    •	As a result of the above issues; the ISensorApi is currently designed to be a singleton, 
        although some applications requires several different sensor instances.
    •	Further - as part of the development of a new interface. We are exchanging the SensorDriverStruct* with 
        SensorDriverSettings and other related configuration classes.
        This has been initiated in ISensorApi, but the change is not done, so not everything makes sense.
    •	In general, the object oriented approach is still under development and needs work, but is available for test purposes.
    •	We are getting away from having "fat" interfaces such as ISensorApi that has ~50 members.
    */
    public interface ISensorApi
    {
        /// <summary>
        /// These describe the connected sensor, so read them after ConnectToSensor.
        /// </summary>
        uint Height { get; }
        uint Width { get; }
        sensor_type_t SensorType { get; }
        fpc_companion_chip_type_t CompanionChip { get; }
        fpc_coating_t Coating { get; }
        string FriendlyName { get; }
        uint SensorLength { get; }
        ushort HwId { get; }
        byte Revision { get; }
        Revision PxlCtrlRevision { get; }
        bool IsAnalogFingerDetectSupported { get; }
        bool IsOtpSupported { get; }

        /// <summary>
        /// Deep copy of the internal SensorDriverStruct to be able to inspect what is going on.
        /// Please note that checking the copy is only used for debugging purposes. Setting values directly into the sensor driver 
        /// is not guaranteed to work. 
        /// Use the corresponding wrapper call IOtpApi instead (ex: SetBytes -> IOtpApi.Write and GetBytes -> IOtpApi.Read)
        /// </summary>
        SensorDriverStruct SensorDriverStructCopy { get; }
        IOtpApi Otp { get; }

        /// <summary>
        /// The overloads select a device by its first match, by serial number, by serial number
        /// with GPIO setup, or by USB location ID.
        /// </summary>
        void OpenDevice();
        void OpenDevice(string serialNumber);
        void OpenDevice(string serialNumber, SapiGpioSetup_t gpioConfig);
        void OpenDevice(uint locationId);
        void Close();

        string GetSensorId();
        sensor_type_t ReadOutSensorType(out ushort hardwareId);
        fpc_companion_chip_type_t ReadOutCompanionType(out ushort companionId);

        /// <summary>
        /// This fills in PossibleHardware; set SelectedHardware afterwards to choose a variant.
        /// </summary>
        void ConnectToSensor();
        [Obsolete("This method is deprecated. Use ConnectToSensor() and inspect PossibleHardware to see possible hardware variants. Then set SelectedHardware to choose the one to use.")]
        void ConnectToSensor(FpcSwingDetection swingDetection, fpc_coating_t coating);
        /// <summary>
        /// The companion chip and coating are given explicitly instead of being read from the
        /// sensor.
        /// </summary>
        void ConnectToSensor(fpc_companion_chip_type_t companionChip, fpc_coating_t coating);

        IReadOnlyList<FindHardwareResult> PossibleHardware { get; }
        HardwareDescriptor SelectedHardware { get; set; }
        HardwareDetails SelectedHardwareDetails { get; }

        void HardwareReset();
        void SoftwareReset();

        [Obsolete("This method is deprecated, please use SetSpiFrequency instead (2017-03)")]
        void SetSpiSpeed(FpcSpiSpeed spiSpeed);
        /// <summary>
        /// This takes a raw frequency, while the obsolete SetSpiSpeed takes an FpcSpiSpeed
        /// selector.
        /// </summary>
        void SetSpiFrequency(uint spiFrequency);
        void RestartSensor();
        /// <summary>
        /// The bytes in reg are written and the response is read into rData, so rData sets the read
        /// length.
        /// </summary>
        void WriteReadRegister(byte[] reg, byte[] rData);
        [Obsolete("WriteReadRegister(byte* reg, int regSize, byte* rData, int rDataSize) is deprecated, use the overload taking byte[] instead. (2016-02)")]
        unsafe void WriteReadRegister(byte* reg, int regSize, byte* rData, int rDataSize);
        void WriteRegister(byte[] register);
        /// <summary>
        /// Length is the number of bytes returned, and the register name byte is the first
        /// argument.
        /// </summary>
        byte[] ReadRegisterWithWriteBack(byte[] register, int length);
        byte[] ReadRegisterWithWriteBack(byte register, int length);
        byte[] ReadRegister(byte[] register, int length);
        byte[] ReadRegister(byte register, int length);

        [Obsolete("ReadIrq(byte* irq) is deprecated, use managed version ReadIrq() instead. (2015-10)")]
        unsafe void ReadIrq(byte* irq);
        /// <summary>
        /// This is the managed form of ReadIrq and returns the IRQ register byte itself.
        /// </summary>
        byte ReadIrq();
        void SetCheckerboardVector(bool invertedCheckerboard);

        /// <summary>
        /// Capture a single frame from the sensor and return an ImageBuffer containing 8bpp data sensor.
        /// </summary>
        /// <returns>The captured image.</returns>
        IFpcBitmap CaptureSingleFrame(ImageMetaDataOption imageMetaDataOptions = ImageMetaDataOption.Default);

        [Obsolete("CaptureSingleFrame(FpcImage* img) is deprecated, use CaptureSingleFrame() returning FpcBitmap. (2016-02)")]
        unsafe void CaptureSingleFrame(FpcImage* img);
        unsafe void RotateClockWise(FpcImage* fpcImage);
        /// <summary>
        /// NumberOfZones defaults to 1.
        /// </summary>
        bool IsFingerPresent(uint numberOfZones = 1);
        /// <summary>
        /// ReqArea is the required detection area; an incorrect size maps to
        /// FPC_REQUESTED_AREA_SIZE_IS_INCORRECT.
        /// </summary>
        ushort WaitForFingerDetect(int reqArea);
        /// <summary>
        /// A timeout maps to FPC_FINGERDETECT_TIMEOUT.
        /// </summary>
        ushort WaitForFingerDetect(int reqArea, uint timeOutInMilliseconds);
        /// <summary>
        /// This cancels a WaitForFingerDetect running on another thread.
        /// </summary>
        void AbortWaitForFingerDetect();

        [Obsolete("Use WaitAndCaptureImage(FpcImage* fpcImage) and AbortWaitAndCaptureImage() instead, (2015-12-13)")]
        unsafe void WaitAndCaptureImage(FpcImage* fpcImage, bool* abort);
        /// <summary>
        /// This waits for a finger and then captures a frame; the ImageCaptureSettings option adds
        /// capture settings as metadata.
        /// </summary>
        IFpcBitmap WaitAndCaptureImage(ImageMetaDataOption imageMetaDataOptions = ImageMetaDataOption.Default);
        IFpcBitmap WaitAndCaptureImage(uint timeOutInMilliseconds, ImageMetaDataOption imageMetaDataOptions = ImageMetaDataOption.Default);
        /// <summary>
        /// This cancels a WaitAndCaptureImage that is in progress.
        /// </summary>
        void AbortWaitAndCaptureImage();

        void SetAdcShiftGain(byte shift, byte gain);
        void SetCaptureMode(FpcSamplingMode samplingMode, int downSampling);
        void SetImageType(SapiImageType imageType);
        bool IsSensorConnected();
        byte GetAdcShift();
        byte GetAdcGain();

        [Obsolete("Use methods passing FpcBitmap instead. (2016-02)")]
        unsafe FpcImage* CreateImage();
        [Obsolete("Use methods passing FpcBitmap instead. (2016-02)")]
        unsafe FpcImage* CreateImage(uint width, uint height);
        [Obsolete("Use methods passing FpcBitmap instead. (2016-02)")]
        unsafe void DestroyImage(FpcImage* fpcImage);
        [Obsolete("Use methods passing FpcBitmap instead. (2016-02)")]
        unsafe void WaitAndCaptureImage(FpcImage* fpcImage);
        [Obsolete("Use methods passing FpcBitmap instead. (2016-02)")]
        unsafe void WaitAndCaptureImage(FpcImage* fpcImage, uint timeOutInMilliseconds);
        /// <summary>
        /// Both arguments are passed by ref and are filled in by the calibration.
        /// </summary>
        void AnalogFingerDetectCalibration(ref AnalogFingerCalibration calibrationValues, ref AnalogFingerFinalReference reference);
        /// <summary>
        /// This uses the calibration values produced by AnalogFingerDetectCalibration.
        /// </summary>
        ushort WaitForAnalogFingerDetect(ref AnalogFingerCalibration fingerDetectCalibrationValues);
        void SetPxlGain(byte pxlGain);
        byte GetPxlGain();
        void SetPixelControl(PixelControl pixelControl);
        PixelControl GetPixelControl();

        void AbortWaitForAnalogFingerDetect();
        void CalibrateClock();
        void ApplyPixelCalibrationProfile(FpcPixelCalibrationProfile calibrationProfile);
        void SetPixelCalibrationVectors();

        [Obsolete("This property is deprecated, use SensorDriverStructCopy instead. (2016-03-03)")]
        unsafe SensorDriverStruct* SensorDriverStruct { get; }

        bool IsAnalogSampleSupported { get; }

        fpc_sensor_info_t GetSensorInfoForProduct(fpc_product_type_t productType);
        /// <summary>
        /// A dump taken here is the input that DumpChangedRegisters and DiffRegisterDumps compare
        /// against.
        /// </summary>
        byte[] DumpRegisters();
        byte[] DumpChangedRegisters(byte[] firstRegisterDump);
        /// <summary>
        /// Both dumps should come from DumpRegisters so that their layouts match.
        /// </summary>
        byte[] DiffRegisterDumps(byte[] firstRegisterDump, byte[] secondRegisterDump);
        string ConvertRegisterDumpToString(byte[] registerDump);
        /// <summary>
        /// If analog sampling is not supported, check IsAnalogSampleSupported before calling this.
        /// </summary>
        byte ReadAnalogSample(uint inputIndex);
        void GetSensorSize(sensor_type_t sensorType, out uint width, out uint height);

    }
}
