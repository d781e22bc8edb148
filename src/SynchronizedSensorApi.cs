/*
 * Wraps another ISensorApi and serializes access to it: each device call runs inside a lock on one
 * private object, so only one thread talks to the hardware at a time. Plain sensor properties are
 * forwarded without the lock. So are image allocation and release, product info and register-dump
 * helpers, and the abort calls, which must be able to run while a waiting call holds the lock. The
 * lock covers single calls only, so a sequence such as open, connect and capture can still
 * interleave with other threads' calls.
 */
using System.Collections.Generic;
using FpcCCore;
using FpcCCore.Hardware;
using FpcCCore.Imaging.Interface;
using SensorApiNet.Enums;
using SensorApiNet.Interface;
using SensorApiNet.MetaData;
using SensorApiNet.Otp.Interface;
using SensorApiNet.Structs;

namespace SensorApiNet
{
    /// <summary>
    /// unsafe is needed because several members pass FpcImage, SensorDriverStruct, byte and bool
    /// pointers straight through.
    /// </summary>
    public unsafe class SynchronizedSensorApi : ISensorApi
    {
        /// <summary>
        /// The wrapped instance does all the real work; this class adds no state beyond the lock.
        /// </summary>
        private readonly ISensorApi _sensorApi;
        /// <summary>
        /// Private and per wrapper: two wrappers around the same inner API keep separate locks and
        /// do not exclude each other, and outside code cannot take this lock.
        /// </summary>
        private readonly object _sensorLock = new object();

        public SynchronizedSensorApi(ISensorApi sensorApi)
        {
            _sensorApi = sensorApi;
        }

        #region ISensorApiProperties

        /// <summary>
        /// These properties are read without the lock, so they can be read while another thread is
        /// inside a locked call such as ConnectToSensor.
        /// </summary>
        uint ISensorApi.Height => _sensorApi.Height;

        uint ISensorApi.Width => _sensorApi.Width;

        sensor_type_t ISensorApi.SensorType => _sensorApi.SensorType;

        fpc_companion_chip_type_t ISensorApi.CompanionChip => _sensorApi.CompanionChip;

        fpc_coating_t ISensorApi.Coating => _sensorApi.Coating;

        string ISensorApi.FriendlyName => _sensorApi.FriendlyName;

        uint ISensorApi.SensorLength => _sensorApi.SensorLength;

        ushort ISensorApi.HwId => _sensorApi.HwId;

		byte ISensorApi.Revision => _sensorApi.Revision;

        Revision ISensorApi.PxlCtrlRevision => _sensorApi.PxlCtrlRevision;

        bool ISensorApi.IsAnalogFingerDetectSupported => _sensorApi.IsAnalogFingerDetectSupported;

        bool ISensorApi.IsOtpSupported => _sensorApi.IsOtpSupported;

        /// <summary>
        /// The raw pointer leaves the wrapper; anything read or written through it afterwards
        /// happens outside the lock.
        /// </summary>
        SensorDriverStruct* ISensorApi.SensorDriverStruct => _sensorApi.SensorDriverStruct;

        bool ISensorApi.IsAnalogSampleSupported => _sensorApi.IsAnalogSampleSupported;

        /// <summary>
        /// Unlike the pointer above, this returns the struct by value, a copy taken at the moment
        /// of an unlocked read.
        /// </summary>
        SensorDriverStruct ISensorApi.SensorDriverStructCopy => _sensorApi.SensorDriverStructCopy;

        /// <summary>
        /// The OTP object is handed out directly, so calls made on it are not serialized by this
        /// wrapper.
        /// </summary>
        IOtpApi ISensorApi.Otp => _sensorApi.Otp;
        #endregion

        #region ISensorApiMethods

        /// <summary>
        /// A second thread calling OpenDevice waits until the first call returns or throws; lock
        /// releases the monitor on exceptions too.
        /// </summary>
        void ISensorApi.OpenDevice()
        {
            lock (_sensorLock)
                _sensorApi.OpenDevice();
        }

        void ISensorApi.OpenDevice(string serialNumber)
        {
            lock (_sensorLock)
                _sensorApi.OpenDevice(serialNumber);
        }

        void ISensorApi.OpenDevice(string serialNumber, SapiGpioSetup_t gpioConfig)
        {
            lock (_sensorLock)
                _sensorApi.OpenDevice(serialNumber, gpioConfig);
        }

        void ISensorApi.OpenDevice(uint locationId)
        {
            lock (_sensorLock)
                _sensorApi.OpenDevice(locationId);
        }

        void ISensorApi.Close()
        {
            lock (_sensorLock)
                _sensorApi.Close();
        }

        string ISensorApi.GetSensorId()
        {
            lock (_sensorLock)
                return _sensorApi.GetSensorId();
        }

        /// <summary>
        /// The out value is filled by the inner call before the lock is released.
        /// </summary>
        sensor_type_t ISensorApi.ReadOutSensorType(out ushort hardwareId)
        {
            lock (_sensorLock)
                return _sensorApi.ReadOutSensorType(out hardwareId);
        }

        fpc_companion_chip_type_t ISensorApi.ReadOutCompanionType(out ushort companionId)
        {
            lock (_sensorLock)
                return _sensorApi.ReadOutCompanionType(out companionId);
        }

        void ISensorApi.ConnectToSensor()
        {
            lock (_sensorLock)
                _sensorApi.ConnectToSensor();
        }

        void ISensorApi.ConnectToSensor(FpcSwingDetection swingDetection, fpc_coating_t coating)
        {
            lock (_sensorLock)
                _sensorApi.ConnectToSensor(swingDetection, coating);
        }

        void ISensorApi.ConnectToSensor(fpc_companion_chip_type_t companionChip, fpc_coating_t coating)
        {
            lock (_sensorLock)
                _sensorApi.ConnectToSensor(companionChip, coating);
        }

        /// <summary>
        /// Unlike the plain properties above, hardware discovery and selection go through the lock,
        /// but the returned list is used by the caller after the lock is released.
        /// </summary>
        IReadOnlyList<FindHardwareResult> ISensorApi.PossibleHardware
        {
            get
            {
                lock (_sensorLock)
                    return _sensorApi.PossibleHardware;
            }
        }

        HardwareDescriptor ISensorApi.SelectedHardware
        {
            get
            {
                lock (_sensorLock)
                    return _sensorApi.SelectedHardware;
            }
            // The setter is locked too, so a selection change cannot land in the middle of another
            // locked call.
            set
            {
                lock (_sensorLock)
                    _sensorApi.SelectedHardware = value;
            }
        }

        HardwareDetails ISensorApi.SelectedHardwareDetails
        {
            get
            {
                lock (_sensorLock)
                    return _sensorApi.SelectedHardwareDetails;
            }
        }

        void ISensorApi.HardwareReset()
        {
            lock (_sensorLock)
                _sensorApi.HardwareReset();
        }

        void ISensorApi.SoftwareReset()
        {
            lock (_sensorLock)
                _sensorApi.SoftwareReset();
        }

        void ISensorApi.SetSpiSpeed(FpcSpiSpeed spiSpeed)
        {
            lock (_sensorLock)
                _sensorApi.SetSpiSpeed(spiSpeed);
        }

        /// <summary>
        /// Declared public rather than as an explicit ISensorApi member, so it is callable on a
        /// SynchronizedSensorApi reference without a cast; it still takes the same lock.
        /// </summary>
        public void SetSpiFrequency(uint spiFrequency)
        {
            lock (_sensorLock)
                _sensorApi.SetSpiFrequency(spiFrequency);
        }

        void ISensorApi.RestartSensor()
        {
            lock (_sensorLock)
                _sensorApi.RestartSensor();
        }

        /// <summary>
        /// The lock is held for the whole write-then-read exchange, so register exchanges from two
        /// threads cannot interleave.
        /// </summary>
        void ISensorApi.WriteReadRegister(byte[] reg, byte[] rData)
        {
            lock (_sensorLock)
                _sensorApi.WriteReadRegister(reg, rData);
        }

        /// <summary>
        /// Pointer overload: the lock guards the device exchange, not the buffers, which the caller
        /// must keep valid for the length of the call.
        /// </summary>
        void ISensorApi.WriteReadRegister(byte* reg, int regSize, byte* rData, int rDataSize)
        {
            lock (_sensorLock)
                _sensorApi.WriteReadRegister(reg, regSize, rData, rDataSize);
        }

        void ISensorApi.WriteRegister(byte[] register)
        {
            lock (_sensorLock)
                _sensorApi.WriteRegister(register);
        }

        byte[] ISensorApi.ReadRegisterWithWriteBack(byte[] register, int length)
        {
            lock (_sensorLock)
                return _sensorApi.ReadRegisterWithWriteBack(register, length);
        }

        byte[] ISensorApi.ReadRegisterWithWriteBack(byte register, int length)
        {
            lock (_sensorLock)
                return _sensorApi.ReadRegisterWithWriteBack(register, length);
        }

        byte[] ISensorApi.ReadRegister(byte[] register, int length)
        {
            lock (_sensorLock)
                return _sensorApi.ReadRegister(register, length);
        }

        byte[] ISensorApi.ReadRegister(byte register, int length)
        {
            lock (_sensorLock)
                return _sensorApi.ReadRegister(register, length);
        }

        byte ISensorApi.ReadIrq()
        {
            lock (_sensorLock)
                return _sensorApi.ReadIrq();
        }

        void ISensorApi.ReadIrq(byte* irq)
        {
            lock (_sensorLock)
                _sensorApi.ReadIrq(irq);
        }

        void ISensorApi.SetCheckerboardVector(bool invertedCheckerboard)
        {
            lock (_sensorLock)
                _sensorApi.SetCheckerboardVector(invertedCheckerboard);
        }

        /// <summary>
        /// Capture holds the lock for the whole frame, so a register write from another thread
        /// cannot fall between its steps.
        /// </summary>
        IFpcBitmap ISensorApi.CaptureSingleFrame(ImageMetaDataOption imageMetaDataOptions)
        {
            lock (_sensorLock)
                return _sensorApi.CaptureSingleFrame(imageMetaDataOptions);
        }

        void ISensorApi.CalibrateClock()
        {
            lock (_sensorLock)
                _sensorApi.CalibrateClock();
        }

        void ISensorApi.ApplyPixelCalibrationProfile(FpcPixelCalibrationProfile calibrationProfile)
        {
            lock (_sensorLock)
                _sensorApi.ApplyPixelCalibrationProfile(calibrationProfile);
        }

        void ISensorApi.SetPixelCalibrationVectors()
        {
            lock (_sensorLock)
                _sensorApi.SetPixelCalibrationVectors();
        }

        void ISensorApi.CaptureSingleFrame(FpcImage* img)
        {
            lock (_sensorLock)
                _sensorApi.CaptureSingleFrame(img);
        }

        void ISensorApi.RotateClockWise(FpcImage* fpcImage)
        {
            lock (_sensorLock)
                _sensorApi.RotateClockWise(fpcImage);
        }

        /// <summary>
        /// Image allocation and release skip the lock and may run alongside a capture on another
        /// thread.
        /// </summary>
        FpcImage* ISensorApi.CreateImage()
        {
            return _sensorApi.CreateImage();
        }

        FpcImage* ISensorApi.CreateImage(uint width, uint height)
        {
            return _sensorApi.CreateImage(width, height);
        }

        void ISensorApi.DestroyImage(FpcImage* fpcImage)
        {
            _sensorApi.DestroyImage(fpcImage);
        }

        bool ISensorApi.IsFingerPresent(uint numberOfZones)
        {
            lock (_sensorLock)
                return _sensorApi.IsFingerPresent(numberOfZones);
        }

        /// <summary>
        /// The wait holds the lock until it returns, so every other locked call blocks for that
        /// whole time; only the unlocked abort can reach the inner API meanwhile.
        /// </summary>
        ushort ISensorApi.WaitForFingerDetect(int reqArea)
        {
            lock (_sensorLock)
                return _sensorApi.WaitForFingerDetect(reqArea);
        }

        ushort ISensorApi.WaitForFingerDetect(int reqArea, uint timeOutInMilliseconds)
        {
            lock (_sensorLock)
                return _sensorApi.WaitForFingerDetect(reqArea, timeOutInMilliseconds);
        }

        /// <summary>
        /// Not locked: a locked abort would itself wait for the lock held by the very call it is
        /// meant to stop.
        /// </summary>
        void ISensorApi.AbortWaitForFingerDetect()
        {
            _sensorApi.AbortWaitForFingerDetect();
        }

        IFpcBitmap ISensorApi.WaitAndCaptureImage(ImageMetaDataOption imageMetaDataOptions)
        {
            lock (_sensorLock)
                return _sensorApi.WaitAndCaptureImage(imageMetaDataOptions);
        }

        IFpcBitmap ISensorApi.WaitAndCaptureImage(uint timeOutInMilliseconds, ImageMetaDataOption imageMetaDataOptions)
        {
            lock (_sensorLock)
                return _sensorApi.WaitAndCaptureImage(timeOutInMilliseconds, imageMetaDataOptions);
        }

        void ISensorApi.WaitAndCaptureImage(FpcImage* fpcImage)
        {
            lock (_sensorLock)
                _sensorApi.WaitAndCaptureImage(fpcImage);
        }

        void ISensorApi.WaitAndCaptureImage(FpcImage* fpcImage, uint timeOutInMilliseconds)
        {
            lock (_sensorLock)
                _sensorApi.WaitAndCaptureImage(fpcImage, timeOutInMilliseconds);
        }

        /// <summary>
        /// Set and get take the lock separately, so a caller's read-modify-write across GetPxlGain
        /// and SetPxlGain can still be interleaved by another thread.
        /// </summary>
        void ISensorApi.SetPxlGain(byte pxlGain)
        {
            lock (_sensorLock)
                _sensorApi.SetPxlGain(pxlGain);
        }

        byte ISensorApi.GetPxlGain()
        {
            lock (_sensorLock)
                return _sensorApi.GetPxlGain();
        }

        /// <summary>
        /// Unlocked for the same reason as AbortWaitForFingerDetect: it must reach the inner API
        /// while a WaitAndCaptureImage call holds the lock.
        /// </summary>
        void ISensorApi.AbortWaitAndCaptureImage()
        {
            _sensorApi.AbortWaitAndCaptureImage();
        }

        /// <summary>
        /// The abort flag is passed by pointer, so another thread can write to it without entering
        /// this lock while the capture holds it.
        /// </summary>
        void ISensorApi.WaitAndCaptureImage(FpcImage* fpcImage, bool* abort)
        {
            lock (_sensorLock)
                _sensorApi.WaitAndCaptureImage(fpcImage, abort);
        }

        PixelControl ISensorApi.GetPixelControl()
        {
            lock (_sensorLock)
                return _sensorApi.GetPixelControl();
        }

        void ISensorApi.SetPixelControl(PixelControl pixelControl)
        {
            lock (_sensorLock)
                _sensorApi.SetPixelControl(pixelControl);
        }

        void ISensorApi.GetSensorSize(sensor_type_t sensorType, out uint width, out uint height)
        {
            lock (_sensorLock)
                _sensorApi.GetSensorSize(sensorType, out width, out height);
        }

        /// <summary>
        /// Forwarded without the lock, like the dump diff and string conversion helpers below that
        /// take only caller-supplied arrays.
        /// </summary>
        fpc_sensor_info_t ISensorApi.GetSensorInfoForProduct(fpc_product_type_t productType)
        {
            return _sensorApi.GetSensorInfoForProduct(productType);
        }

        /// <summary>
        /// A dump is one locked call, so no other locked call can change registers partway through
        /// it.
        /// </summary>
        byte[] ISensorApi.DumpRegisters()
        {
            lock (_sensorLock)
                return _sensorApi.DumpRegisters();
        }

        byte[] ISensorApi.DumpChangedRegisters(byte[] previousDump)
        {
            lock (_sensorLock)
                return _sensorApi.DumpChangedRegisters(previousDump);
        }

        /// <summary>
        /// Unlocked: it runs straight through and may overlap device calls on other threads.
        /// </summary>
        byte[] ISensorApi.DiffRegisterDumps(byte[] firstRegisterDump, byte[] secondRegisterDump)
        {
            return _sensorApi.DiffRegisterDumps(firstRegisterDump, secondRegisterDump);
        }

        string ISensorApi.ConvertRegisterDumpToString(byte[] registerDump)
        {
            return _sensorApi.ConvertRegisterDumpToString(registerDump);
        }

        byte ISensorApi.ReadAnalogSample(uint inputIndex)
        {
            lock (_sensorLock)
                return _sensorApi.ReadAnalogSample(inputIndex);
        }

        /// <summary>
        /// Shift and gain are set in one locked call, whereas reading them back takes two calls,
        /// GetAdcShift and GetAdcGain, that another thread could separate.
        /// </summary>
        void ISensorApi.SetAdcShiftGain(byte shift, byte gain)
        {
            lock (_sensorLock)
                _sensorApi.SetAdcShiftGain(shift, gain);
        }

        void ISensorApi.SetCaptureMode(FpcSamplingMode samplingMode, int downSampling)
        {
            lock (_sensorLock)
                _sensorApi.SetCaptureMode(samplingMode, downSampling);
        }

        void ISensorApi.SetImageType(SapiImageType imageType)
        {
            lock (_sensorLock)
                _sensorApi.SetImageType(imageType);
        }

        bool ISensorApi.IsSensorConnected()
        {
            lock (_sensorLock)
                return _sensorApi.IsSensorConnected();
        }

        byte ISensorApi.GetAdcShift()
        {
            lock (_sensorLock)
                return _sensorApi.GetAdcShift();
        }

        byte ISensorApi.GetAdcGain()
        {
            lock (_sensorLock)
                return _sensorApi.GetAdcGain();
        }

        /// <summary>
        /// The ref arguments are updated by the inner call while the lock is held and are seen by
        /// the caller once it returns.
        /// </summary>
        void ISensorApi.AnalogFingerDetectCalibration(ref AnalogFingerCalibration calibrationValues,
            ref AnalogFingerFinalReference reference)
        {
            lock (_sensorLock)
                _sensorApi.AnalogFingerDetectCalibration(ref calibrationValues, ref reference);
        }

        /// <summary>
        /// Like the other waits, this holds the lock for the whole analog finger detect, and only
        /// the unlocked AbortWaitForAnalogFingerDetect can interrupt it.
        /// </summary>
        ushort ISensorApi.WaitForAnalogFingerDetect(ref AnalogFingerCalibration fingerDetectCalibrationValues)
        {
            lock (_sensorLock)
                return _sensorApi.WaitForAnalogFingerDetect(ref fingerDetectCalibrationValues);
        }

        /// <summary>
        /// Unlocked, matching the other abort methods, so it can run while the analog wait holds
        /// the lock.
        /// </summary>
        void ISensorApi.AbortWaitForAnalogFingerDetect()
        {
            _sensorApi.AbortWaitForAnalogFingerDetect();
        }
        #endregion
    }
}
