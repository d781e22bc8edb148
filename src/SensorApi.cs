/*
 * Wraps a native sensor driver library in a managed class. The constructor creates one native
 * driver struct and three unmanaged abort flags. Most public methods then check that a device is
 * open, call the matching DllImport entry point with that struct, and turn a failing FpcStatus
 * into an exception through ThrowIfFailed. A typical order of calls is construct, OpenDevice, then
 * ConnectToSensor, which caches the possible and selected hardware and derives the feature flags
 * and size properties, and then register access, image capture or finger detection. Each blocking
 * wait gets a pointer to an unmanaged abort flag that the matching Abort method sets from another
 * thread, and native log lines come back through a static log helper shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using FpcCCore;
using FpcCCore.Hardware;
using FpcCCore.Hardware.Internal;
using FpcCCore.Imaging;
using FpcCCore.Imaging.Interface;
using FpcCCore.Imaging.MetaData;
using FpcCCore.Imaging.MetaData.Interface;
using Logger;
using SensorApiNet.Interface;
using SensorApiNet.Structs;
using SensorApiNet.Enums;
using SensorApiNet.Exception;
using SensorApiNet.MetaData;
using SensorApiNet.Otp.Internal;
using SensorApiNet.Otp.Interface;
using PixelControl = SensorApiNet.Structs.PixelControl;

namespace SensorApiNet
{
    public partial class SensorApi : SensorApiBase, ISensorApi
    {
        #region DLLImport
        // DLLImport is kept in SensorApi class for backwards compatibility. See IOtpApi for the OTP configuration API.

        /// <summary>
        /// Delegate for intercepting logging messages from the native layer.
        /// </summary>
        /// <param name="message">The log message.</param>
        /// <param name="logLevel">The log level.</param>
        /// <param name="functionName">The function name where the log originates from.</param>
        /// <param name="file">The file name where the log originates from.</param>
        /// <param name="line">The line number where the log originates from.</param>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void FpcLogCallback_t(IntPtr deviceHandle, IntPtr message, FpcLoggingLevel logLevel,
            IntPtr functionName, IntPtr file, uint line);

        /// <summary>
        /// Library name shared by every DllImport below, so each entry point resolves from the same
        /// native module.
        /// </summary>
        private const string SensorApiDllName = "sensor_api.dll";
        /// <summary>
        /// Used only by ConnectToSensor(companionChip, coating), where it maps a companion chip
        /// type onto the swing detection mode that the native connect call expects.
        /// </summary>
        private readonly ICompanionChipConverter _companionChipConverter;

        /// <summary>
        /// A callback function to be used for intercepting logging messages
        /// </summary>
        private readonly FpcLogCallback_t _instanceLogCallback;

        /// <summary>
        /// Pointer used in interactions through dll
        /// </summary>
        protected readonly unsafe SensorDriverStruct* _sensorDriverStruct;

        /// <summary>
        /// Set by each OpenDevice overload only after the native open returns success, and cleared
        /// by Close. ThrowIfDeviceNotOpen and IsSensorConnected read it, and a second OpenDevice
        /// while it is true throws InvalidOperationException.
        /// </summary>
        private bool _deviceOpened;
        /// <summary>
        /// Unmanaged bool whose fixed address is handed to the native analog wait. A managed field
        /// has no stable address, so a write from AbortWaitForAnalogFingerDetect on another thread
        /// can reach the blocked native call only through this pointer. It is allocated in the
        /// constructor and freed in the finalizer.
        /// </summary>
        private readonly unsafe bool* _abortedWaitForAnalogFingerDetect;
        /// <summary>
        /// Same scheme for the WaitAndCaptureImage overloads: cleared before each wait and set by
        /// AbortWaitAndCaptureImage.
        /// </summary>
        private readonly unsafe bool* _abortedWaitAndCaptureImage;
        /// <summary>
        /// Same scheme for WaitForFingerDetect: cleared before each wait and set by
        /// AbortWaitForFingerDetect.
        /// </summary>
        private readonly unsafe bool* _abortedWaitForFingerDetect;

        /// <summary>
        /// Points the callback function out to the native code library.
        /// </summary>
        /// <param name="log_callback">callback function in local space to intercept native log messages.</param>
        /// <param name="log_level">log level</param>
        [DllImport(SensorApiDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern void SetLogCallback(FpcLogCallback_t log_callback, FpcLoggingLevel log_level);

        /// <summary>
        /// Creating driver struct for the native code to operate on
        /// </summary>
        [DllImport(SensorApiDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe SensorDriverStruct* CreateSensorDriverStruct(FpcLogCallback_t log_callback, 
            [MarshalAs(UnmanagedType.LPStr)] string hal_library_name);

        /// <summary>
        /// Called only from the finalizer; it releases the struct that CreateSensorDriverStruct
        /// returned in the constructor.
        /// </summary>
        [DllImport(SensorApiDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void DestroySensorDriverStruct(SensorDriverStruct* sensor);

        /// <summary>
        /// A null serial number reaches this call from the parameterless OpenDevice overload.
        /// </summary>
        [DllImport(SensorApiDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe FpcStatus OpenDevice(SensorDriverStruct* sensor, [MarshalAs(UnmanagedType.LPStr)] string serial_number);

        /// <summary>
        /// gpio_config points to an unmanaged copy of SapiGpioSetup_t that the managed overload
        /// allocates, fills and frees around this call.
        /// </summary>
        [DllImport(SensorApiDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe FpcStatus OpenDeviceWithGpioConfig(SensorDriverStruct* sensor, [MarshalAs(UnmanagedType.LPStr)] string serial_number, IntPtr gpio_config);

        /// <summary>
        /// device_info is the address of a pinned FpcDevice in which only LocationId carries a real
        /// value.
        /// </summary>
        [DllImport(SensorApiDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe FpcStatus OpenDeviceByDeviceInfo(SensorDriverStruct* sensor, IntPtr device_info);

        /// <summary>
        /// Native counterpart of Close; the managed wrapper clears its open flag before calling it.
        /// </summary>
        [DllImport(SensorApiDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe FpcStatus Close(SensorDriverStruct* sensor);

        /// <summary>
        /// Called twice by the managed GetSensorId: first with a null buffer to learn the required
        /// size, then with a StringBuilder of that capacity. CharSet.Ansi marshals the buffer as
        /// single-byte characters.
        /// </summary>
        [DllImport(SensorApiDllName, CallingConvention = CallingConvention.Cdecl,
            CharSet = CharSet.Ansi)]
        private static extern unsafe FpcStatus GetSensorId(SensorDriverStruct* sensor, StringBuilder id_buffer, out uint id_buffer_size);

        /// <summary>
        /// Returns both the hardware id and the decoded sensor model through out parameters;
        /// IsSensorConnected relies on the model value.
        /// </summary>
        [DllImport(SensorApiDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe FpcStatus ReadOutSensorType(SensorDriverStruct* sensor, out ushort hwid, out sensor_type_t sensor_model);

        /// <summary>
        /// Companion chip counterpart of ReadOutSensorType, with the same out-parameter pattern.
        /// </summary>
        [DllImport(SensorApiDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe FpcStatus ReadOutCompanionType(SensorDriverStruct* sensor, out ushort hw_id, out fpc_companion_chip_type_t companion_type);

        /// <summary>
        /// Connects the library to the sensor.
        /// </summary>
        /// <param name="swingDetection">Windows/Swing/Spline detection mode</param>
        /// <param name="coating">OVD coating type, see fpc_coating_t for supported coatings.</param>
        /// <returns>Operation status.</returns>
        [DllImport(SensorApiDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe FpcStatus ConnectToSensor(SensorDriverStruct* sensor, FpcSwingDetection swingDetection, fpc_coating_t coating);

        /// <summary>Hardware reset of the sensor chip/multihandler using GPIO.</summary>
        [DllImport(SensorApiDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe FpcStatus HardwareReset(SensorDriverStruct* sensor);

        /// <summary>
        /// Software reset of the sensor.
        /// </summary>
        [DllImport(SensorApiDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe FpcStatus SoftwareReset(SensorDriverStruct* sensor);

        /// <summary>
        /// Sets the lowlevel driver SPI speed.
        /// </summary>
        /// <param name="clock">See list of supported clock speeds in FpcSpiSpeed.</param>
        [DllImport(SensorApiDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe FpcStatus SetSpiSpeed(SensorDriverStruct* sensor, FpcSpiSpeed clock);

        /// <summary>
        /// Sets the SPI speed to a arbitrary frequency
        /// </summary>
        /// <param name="clock">Clock frequency</param>
        /// <returns>Operation Status</returns>
        [DllImport(SensorApiDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe FpcStatus SetSpiFrequency(SensorDriverStruct* sensor, uint clock);

        /// <summary>
        /// Soft reset of the overall system
        /// </summary>
        [DllImport(SensorApiDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe FpcStatus RestartSensor(SensorDriverStruct* sensor);

        /// <summary>
        /// Obsolete method using pointers directly
        /// </summary>
        [DllImport(SensorApiDllName, EntryPoint = "WriteReadRegister", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe FpcStatus WriteReadRegister_Obsolete(SensorDriverStruct* sensor, byte* reg, int regSize, byte* rData, int rDataSize);

        /// <summary>
        /// Writes to and reads from the sensor registers.
        /// </summary>
        [DllImport(SensorApiDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe FpcStatus WriteReadRegister(SensorDriverStruct* sensor, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)]
            byte[] reg, int regSize, [Out][MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 4)]
            byte[] rData, int rDataSize);

        /// <summary>
        /// Reads from Irq
        /// </summary>
        [DllImport(SensorApiDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe FpcStatus ReadIrq(SensorDriverStruct* sensor, out byte irq);

        /// <summary>
        /// UnmanagedType.I1 passes the bool as one byte instead of the default four-byte Win32
        /// BOOL.
        /// </summary>
        [DllImport(SensorApiDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe FpcStatus SetCheckerboardVector(SensorDriverStruct* sensor,
            [MarshalAs(UnmanagedType.I1)] bool invertedCheckerboard);

        /// <summary>
        /// Rotate an image, (rows and columns are reversed)
        /// </summary>
        /// <returns>Operation status.</returns>
        [DllImport(SensorApiDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe FpcStatus RotateImageClockWise(FpcImage* fpc_image);

        /// <summary>
        /// Returns null when allocation fails; CreateImage checks for that and throws
        /// SensorApiException with FPC_MALLOC_FAIL.
        /// </summary>
        [DllImport(SensorApiDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe FpcImage* CreateFpcImage(uint width, uint height);

        /// <summary>
        /// Pairs with CreateFpcImage. The capture methods call it in their finally blocks, and
        /// DestroyImage exposes it to callers.
        /// </summary>
        [DllImport(SensorApiDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe FpcStatus DestroyFpcImage(FpcImage* fpc_image);

        /// <summary>
        /// Shift and gain are written together, so changing one needs the current value of the
        /// other.
        /// </summary>
        [DllImport(SensorApiDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe FpcStatus SetAdcShiftGain(SensorDriverStruct* sensor, byte shift, byte gain);

        /// <summary>
        /// Always reads both values; GetAdcShift and GetAdcGain each keep one and discard the
        /// other.
        /// </summary>
        [DllImport(SensorApiDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe FpcStatus GetAdcShiftGain(SensorDriverStruct* sensor, out byte shift, out byte gain);

        /// <summary>
        /// Sets a down sample mode to the sensor
        /// </summary>
        [DllImport(SensorApiDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe FpcStatus SetCaptureMode(SensorDriverStruct* sensor, FpcSamplingMode sampling_mode, int down_sampling);

        /// <summary>
        /// Chooses which image the imaging loop extracts from the captured raw data.
        /// </summary>
        [DllImport(SensorApiDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe FpcStatus SetImageType(SensorDriverStruct* sensor, SapiImageType image_type);

        /// <summary>
        /// Same one-byte bool marshalling as SetCheckerboardVector.
        /// </summary>
        [DllImport(SensorApiDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe FpcStatus SetCheckerboardVectorForActiveCurrent(SensorDriverStruct* sensor,
            [MarshalAs(UnmanagedType.I1)] bool invertedCheckerboard);

        /// <summary>
        /// The pixel control struct goes by value; SetPixelControl builds it from the managed
        /// PixelControl, turning bools into 0 or 1.
        /// </summary>
        [DllImport(SensorApiDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe FpcStatus SetPxlCtrl(SensorDriverStruct* sensor, FpcPxlCtrl pxl_ctrl);

        /// <summary>
        /// Filled through an out parameter; GetPixelControl turns any nonzero flag byte into true.
        /// </summary>
        [DllImport(SensorApiDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe FpcStatus GetPxlCtrl(SensorDriverStruct* sensor, out FpcPxlCtrl pxl_ctrl);

        /// <summary>
        /// abort is a raw pointer rather than a by-value bool, so the native loop can see a later
        /// write made by AbortWaitForAnalogFingerDetect. Both ref structs may be read and updated
        /// by the native side.
        /// </summary>
        [DllImport(SensorApiDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe FpcStatus WaitForAnalogFingerDetect(SensorDriverStruct* sensor,
            bool* abort,
            ref AnalogFingerCalibration fingerDetectCalibrationValues,
            ref ushort fngrPresentStatus);

        /// <summary>
        /// Both structs go by reference so the native calibration can write its results back into
        /// the caller's variables.
        /// </summary>
        [DllImport(SensorApiDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe FpcStatus AnalogFingerDetectCalibration(SensorDriverStruct* sensor, ref AnalogFingerCalibration calibrationValues, ref AnalogFingerFinalReference reference);

        /// <summary>
        /// img must already exist; CaptureSingleFrame creates it through CreateImage, sized to the
        /// selected hardware.
        /// </summary>
        [DllImport(SensorApiDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe FpcStatus CaptureSingleFrame(SensorDriverStruct* sensor, FpcImage* img);

        /// <summary>
        /// aborted points at _abortedWaitForFingerDetect. The single-argument managed overload
        /// passes 0 as time_out_milliseconds.
        /// </summary>
        [DllImport(SensorApiDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe FpcStatus WaitForFingerDetect(SensorDriverStruct* sensor,
            int requested_area,
            bool* aborted,
            out ushort finger_present_status,
            uint time_out_milliseconds);

        /// <summary>
        /// Shares its abort pointer with both the timed and untimed managed WaitAndCaptureImage
        /// overloads.
        /// </summary>
        [DllImport(SensorApiDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe FpcStatus WaitAndCaptureImage(SensorDriverStruct* sensor, FpcImage* fpc_image, bool* abort, uint time_out_milliseconds);

        /// <summary>
        /// EntryPoint binds the managed name IsFingerPresent to the native
        /// IsFingerDetectZonesCovered; U1 reads the result back as one byte.
        /// </summary>
        [DllImport(SensorApiDllName, EntryPoint = "IsFingerDetectZonesCovered", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe FpcStatus IsFingerPresent(SensorDriverStruct* sensor, uint number_of_zones, [MarshalAs(UnmanagedType.U1)] out bool result);

        /// <summary>
        /// Renamed on the managed side because the public GetSensorSize wrapper has the same
        /// parameter list and would otherwise clash. It takes no driver struct, so it works with no
        /// device open.
        /// </summary>
        [DllImport(SensorApiDllName, EntryPoint = "GetSensorSize", CallingConvention = CallingConvention.Cdecl)]
        private static extern FpcStatus GetSensorSizeNative(sensor_type_t sensor_type, out uint sensor_width, out uint sensor_height);

        /// <summary>
        /// Native clock calibration on the open device.
        /// </summary>
        [DllImport(SensorApiDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe FpcStatus CalibrateClock(SensorDriverStruct* sensor);

        /// <summary>
        /// The profile is passed by value as an enum.
        /// </summary>
        [DllImport(SensorApiDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe FpcStatus ApplyPixelCalibrationProfile(SensorDriverStruct* sensor, FpcPixelCalibrationProfile calibration_profile);

        /// <summary>
        /// Applies the pixel calibration vectors on the open device; it takes no arguments beyond
        /// the driver struct.
        /// </summary>
        [DllImport(SensorApiDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe FpcStatus SetPixelCalibrationVectors(SensorDriverStruct* sensor);

        /// <summary>
        /// Needs no driver struct, so GetSensorInfoForProduct works before any device is opened.
        /// </summary>
        [DllImport(SensorApiDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern FpcStatus GetSensorInfoForProduct(fpc_product_type_t product, ref fpc_sensor_info_t sensor_info);

        /// <summary>
        /// Gives the upper bound used to size the output buffer in each of the three register dump
        /// methods.
        /// </summary>
        [DllImport(SensorApiDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe FpcStatus GetRegisterDumpMaxLength(SensorDriverStruct* sensorDriverStruct, out uint register_dump_max_length);

        /// <summary>
        /// register_dump must be a buffer of at least register_dump_max_length bytes whose address
        /// stays fixed for the call; the managed wrapper pins a byte array for that.
        /// </summary>
        [DllImport(SensorApiDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe FpcStatus DumpRegisters(SensorDriverStruct* sensorDriverStruct, IntPtr register_dump,
            uint register_dump_max_length, out uint register_dump_length);

        /// <summary>
        /// The native side compares the current registers against first_register_dump and writes
        /// only the changed entries into the second buffer.
        /// </summary>
        [DllImport(SensorApiDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe FpcStatus DumpChangedRegisters(SensorDriverStruct* sensorDriverStruct, IntPtr first_register_dump,
            uint first_register_dump_length, IntPtr changed_register_dump, uint changed_register_dump_max_length,
            out uint changed_register_dump_length);

        /// <summary>
        /// Pure comparison of two dumps with no driver struct; the managed wrapper still reads the
        /// max length from the open driver first.
        /// </summary>
        [DllImport(SensorApiDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern FpcStatus DiffRegisterDumps(IntPtr first_register_dump,
            uint first_register_dump_length, IntPtr second_register_dump, uint second_register_dump_length,
            IntPtr changed_register_dump, uint changed_register_dump_max_length,
            out uint changed_register_dump_length);

        /// <summary>
        /// Reads one analog input selected by input_index; IsAnalogSamplingSupported reports
        /// whether the sensor supports this.
        /// </summary>
        [DllImport(SensorApiDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe FpcStatus ReadAnalogSample(SensorDriverStruct* sensor, uint input_index, out byte value);

        /// <summary>
        /// Queried once per OnSelectedHardwareChanged to refresh IsAnalogSampleSupported.
        /// </summary>
        [DllImport(SensorApiDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe FpcStatus IsAnalogSamplingSupported(SensorDriverStruct* sensor, [MarshalAs(UnmanagedType.I1)] out bool is_supported);

        /// <summary>
        /// First half of a count-then-fill pair; OnPossibleHardwareChanged sizes both arrays from
        /// this count.
        /// </summary>
        [DllImport(SensorApiDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe FpcStatus GetPossibleHardwareCount(SensorDriverStruct* sensor, out uint possible_hardware_count);

        /// <summary>
        /// Fills two caller-owned arrays of possible_hardware_count entries each: descriptors into
        /// pinned managed memory and details into an unmanaged buffer.
        /// </summary>
        [DllImport(SensorApiDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe FpcStatus GetPossibleHardware(SensorDriverStruct* sensor,
            IntPtr possible_hardware_descriptors,
            IntPtr possible_hardware_details,
            uint possible_hardware_count);

        /// <summary>
        /// [In] ref passes the descriptor by address without copying changes back.
        /// </summary>
        [DllImport(SensorApiDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe FpcStatus SetSelectedHardware(SensorDriverStruct* sensor, [In] ref HardwareDescriptor selected_hardware);

        /// <summary>
        /// Returns the descriptor and details for the hardware that the native side currently
        /// considers selected.
        /// </summary>
        [DllImport(SensorApiDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe FpcStatus GetSelectedHardware(SensorDriverStruct* sensor,
            out HardwareDescriptor selected_hardware_descriptor,
            out fpc_hw_details_t selected_hardware_details);
        #endregion // DLLImport

        /// <summary>
        /// Runs native analog finger detect calibration. The resulting calibrationValues are what
        /// WaitForAnalogFingerDetect expects later.
        /// </summary>
        public unsafe void AnalogFingerDetectCalibration(ref AnalogFingerCalibration calibrationValues, ref AnalogFingerFinalReference reference)
        {
            LogMethodEntry(nameof(AnalogFingerDetectCalibration));
            ThrowIfDeviceNotOpen(nameof(AnalogFingerDetectCalibration));
            ThrowIfFailed(AnalogFingerDetectCalibration(_sensorDriverStruct, ref calibrationValues, ref reference), nameof(AnalogFingerDetectCalibration));
        }

        public unsafe ushort WaitForAnalogFingerDetect(ref AnalogFingerCalibration fingerDetectCalibrationValues)
        {
            LogMethodEntry(nameof(WaitForAnalogFingerDetect));
            // After the open check, the abort flag is cleared so an abort left over from an
            // earlier wait does not end this call at once.
            ThrowIfDeviceNotOpen(nameof(WaitForAnalogFingerDetect));

            *_abortedWaitForAnalogFingerDetect = false;

            // Starts at 0 and is passed by ref; the native wait writes the finger present status
            // into it.
            ushort fngrPresentStatus = new ushort();
            ThrowIfFailed(WaitForAnalogFingerDetect(_sensorDriverStruct, _abortedWaitForAnalogFingerDetect, ref fingerDetectCalibrationValues, ref fngrPresentStatus), nameof(WaitForAnalogFingerDetect));
            return fngrPresentStatus;
        }
        /// <summary>
        ///  WaitForAnalogFingerDetect() and WaitForFingerDetect() might get stuck if something goes wrong (the driver is bugged?), with this method one can make WaitForAnalogFingerDetect() and WaitForFingerDetect() functions exit prematurely.
        ///  Calling this method will cause another calling thread exit any ongoing WaitForAnalogFingerDetect() and WaitForFingerDetect() functions.
        /// </summary>
        public unsafe void AbortWaitForAnalogFingerDetect()
        {
            LogMethodEntry(nameof(AbortWaitForAnalogFingerDetect));
            // Throws when no device is open, so an abort cannot be signalled after Close.
            ThrowIfDeviceNotOpen(nameof(AbortWaitForAnalogFingerDetect));
            *_abortedWaitForAnalogFingerDetect = true;
        }

        /// <summary>
        /// Just a wrapper around SetPixelControl and GetPixelControl. Just here for backwards compatibility. Prefer using SetPixelControl/GetPixelControl.
        /// </summary>
        public void SetPxlGain(byte pxlGain)
        {
            // Read-modify-write: only PixelGain changes, and the DAC offset fields read from the
            // sensor are written back unchanged. Each call checks separately that the device is
            // open.
            var pixelControl = GetPixelControl();
            pixelControl.PixelGain = pxlGain;
            SetPixelControl(pixelControl);
        }

        /// <summary>
        /// Just a wrapper around GetPixelControl. Just here for backwards compatibility. Prefer using GetPixelControl.
        /// </summary>
        public byte GetPxlGain()
        {
            // One native read for the whole pixel control struct, of which only the gain is
            // returned.
            return GetPixelControl().PixelGain;
        }

        /// <summary>
        /// API to handle Otp for this sensor
        /// </summary>
        public IOtpApi Otp { get; }

        /// <summary>
        /// Constructor initiating pointer used in interactions through dll
        /// </summary>
        public unsafe SensorApi(ISensorApiNative sensorApiNative, ICompanionChipConverter companionChipConverter, ILog log)
            : base(log)
        {
            // All three dependencies are checked before anything native is allocated, so a null
            // argument leaves no unmanaged memory behind.
            if (sensorApiNative == null)
                throw new ArgumentNullException(nameof(sensorApiNative));
            if (companionChipConverter == null)
                throw new ArgumentNullException(nameof(companionChipConverter));
            if (log == null)
                throw new ArgumentNullException(nameof(log));

            // Important, call this first since it sets the shared log object for the logging callback.
            InitSingletonLogHelper();

            // Stored after the log helper is set up; it is used only by the companion chip
            // overload of ConnectToSensor.
            _companionChipConverter = companionChipConverter;

            Log.Debug("SensorApi " + GetType().Namespace, ".ctor");

            // Each flag gets its own sizeof(bool) block of unmanaged memory and starts as false,
            // so the first wait is not aborted.
            _abortedWaitForAnalogFingerDetect = (bool*)Marshal.AllocHGlobal(sizeof(bool));
            *_abortedWaitForAnalogFingerDetect = false;

            _abortedWaitAndCaptureImage = (bool*)Marshal.AllocHGlobal(sizeof(bool));
            *_abortedWaitAndCaptureImage = false;

            _abortedWaitForFingerDetect = (bool*)Marshal.AllocHGlobal(sizeof(bool));
            *_abortedWaitForFingerDetect = false;

            // Keeping the delegate in a field keeps it reachable. The native side holds only a
            // function pointer, so a collected delegate would leave that pointer dangling.
            _instanceLogCallback = LogLocal;
            // HalInterfaceName from the native settings object chooses the hardware abstraction
            // library that the driver struct loads.
            _sensorDriverStruct = CreateSensorDriverStruct(_instanceLogCallback, sensorApiNative.HalInterfaceName);

            // A null struct is reported as OutOfMemoryException, and Otp is then never assigned.
            if (_sensorDriverStruct == null)
            {
                throw new OutOfMemoryException("Failed to CreateDriverStruct, could not allocate memory.");
            }

            // The OTP API works on the same driver struct pointer and log as this instance.
            Otp = new OtpApi(Log, _sensorDriverStruct);
        }


        #region Logging functions

        /// <summary>
        /// Static, so all instances share one helper. Only the first constructor run creates it and
        /// registers its callback with the native library.
        /// </summary>
        private static SensorApiNativeLogHelper _logHelper;

        /// <summary>
        /// The first instance creates the shared log helper and hands its callback to the native
        /// library, so native log lines without a device handle reach the first instance's log.
        /// </summary>
        private void InitSingletonLogHelper()
        {
            // Later instances find the helper already set and skip the global SetLogCallback
            // registration.
            if (_logHelper == null)
            {
                _logHelper = CreateLogHelper();
                // Registers at SAPI_LOG_DEBUG, so debug-level native messages are passed to the
                // helper callback.
                SetLogCallback(_logHelper.LogCallback, FpcLoggingLevel.SAPI_LOG_DEBUG);
            }
        }

        /// <summary>
        /// Forwards a device handle and log pair to the shared helper.
        /// </summary>
        private static void AddInstanceLog(IntPtr deviceHandle, ILog log)
        {
            _logHelper.AddInstanceLog(deviceHandle, log);
        }

        /// <summary>
        /// Per-instance callback handed to CreateSensorDriverStruct. It forwards each native
        /// message to the shared helper together with this instance's Log, so the helper can choose
        /// a log by device handle.
        /// </summary>
        public void LogLocal(IntPtr deviceHandle, IntPtr message, FpcLoggingLevel logLevel,
            IntPtr functionName, IntPtr file, uint line)
        {
            _logHelper.WriteToLog(deviceHandle, message, logLevel, functionName, file, line, Log);
        }
        #endregion


        #region Public Properties

        /// <summary>
        /// This property gets the sensor image height
        /// </summary>
        public uint Height => SelectedHardwareDetails?.Sensor.ImageHeight ?? 0;

        /// <summary>
        /// This property gets the sensor image width
        /// </summary>
        public uint Width => SelectedHardwareDetails?.Sensor.ImageWidth ?? 0;

        /// <summary>
        /// This property gets the sensor type.
        /// </summary>
        public sensor_type_t SensorType => SelectedHardware.SensorType ?? sensor_type_t.UNKNOWN;

        /// <summary>
        /// This property gets the companion chip connected to the sensor.
        /// </summary>
        public fpc_companion_chip_type_t CompanionChip => SelectedHardware.CompanionType ?? fpc_companion_chip_type_t.FPC_COMPANION_TYPE_UNKNOWN;

        /// <summary>
        /// This property gets the coating type of the connected sensor.
        /// </summary>
        public fpc_coating_t Coating => SelectedHardware.Coating ?? fpc_coating_t.COATING_UNKNOWN;

        /// <summary>
        /// This property gets the revision of the connected sensor.
        /// </summary>
        public byte Revision => SelectedHardware.SensorRevision ?? (byte)0;

        /// <summary>
        /// This property gets the friendly name of the connected sensor.
        /// </summary>
        public string FriendlyName => (SelectedHardwareDetails?.Name ?? "UNKNOWN") + " Touch Sensor";

        /// <summary>
        ///This property gets sensor length
        /// </summary>
        public uint SensorLength => Height * Width;

        /// <summary>
        ///This property gets the sensor hardware id. Available after connection to sensor.
        /// </summary>
        public ushort HwId => SelectedHardware.SensorHardwareId?.HardwareId ?? 0;

        /// <summary>
        ///This property gets pixel control revision. Available after connection to sensor.
        /// </summary>
        public Revision PxlCtrlRevision { get; private set; }

        /// <summary>
        ///This property tells if analog finger detect is supported.
        /// </summary>
        public bool IsAnalogFingerDetectSupported { get; private set; }

        /// <summary>
        ///This property tells if OTP is supported.
        /// </summary>
        public bool IsOtpSupported { get; private set; }

        /// <summary>
        ///This property tells if sensor is able to do analog sampling.
        /// </summary>
        public bool IsAnalogSampleSupported { get; private set; }
       
        /// <summary>
        /// Pointer used in interactions through dll
        /// </summary>
        public unsafe SensorDriverStruct* SensorDriverStruct => _sensorDriverStruct;

        /// <summary>
        /// Copy of Pointer used in interactions through dll
        /// </summary>
        public unsafe SensorDriverStruct SensorDriverStructCopy => *SensorDriverStruct;

        #endregion


        #region Public methods

        /// <summary>
        /// Runs on the finalizer thread. It frees the three abort flags and then the native driver
        /// struct, so no native wait may still be using these pointers at that point.
        /// </summary>
        unsafe ~SensorApi()
        {
            Marshal.FreeHGlobal((IntPtr)_abortedWaitForAnalogFingerDetect);
            Marshal.FreeHGlobal((IntPtr)_abortedWaitAndCaptureImage);
            Marshal.FreeHGlobal((IntPtr)_abortedWaitForFingerDetect);
            DestroySensorDriverStruct(_sensorDriverStruct);
        }

        /// <summary>
        /// Opens whichever device the native open picks when no serial number is given.
        /// </summary>
        public void OpenDevice()
        {
            LogMethodEntry(nameof(OpenDevice));
            // A bare null binds to the string overload, because uint cannot be null.
            OpenDevice(null);
        }

        public unsafe void OpenDevice(string serialNumber)
        {
            LogMethodEntry(nameof(OpenDevice));
            // A duplicate open throws InvalidOperationException here, not SensorApiException.
            if (_deviceOpened)
            {
                throw new InvalidOperationException("Device is already open.");
            }
            ThrowIfFailed(OpenDevice(_sensorDriverStruct, serialNumber), nameof(OpenDevice));
            // Set only after ThrowIfFailed returns, so a failed open leaves the instance closed
            // and a later retry is allowed.
            _deviceOpened = true;
        }
        public unsafe void OpenDevice(string serialNumber, SapiGpioSetup_t gpioConfig)
        {
            LogMethodEntry(nameof(OpenDevice));
            if (_deviceOpened)
            {
                throw new InvalidOperationException("Device is already open.");
            }
            // Marshal.SizeOf gives the unmanaged size of the struct, which can differ from its
            // managed size.
            int size = Marshal.SizeOf(gpioConfig);
            IntPtr gpioConfigPtr = Marshal.AllocHGlobal(size);

            try
            {
                // fDeleteOld is false because the freshly allocated block holds no earlier
                // structure whose references need freeing.
                Marshal.StructureToPtr(gpioConfig, gpioConfigPtr, false);
                ThrowIfFailed(OpenDeviceWithGpioConfig(_sensorDriverStruct, serialNumber, gpioConfigPtr), nameof(OpenDevice));
            }
            finally
            {
                // The unmanaged copy exists only for the duration of the native call and is freed
                // whether the open succeeded or threw.
                Marshal.FreeHGlobal(gpioConfigPtr);
            }
            _deviceOpened = true;
        }

        public unsafe void OpenDevice(uint locationId)
        {
            LogMethodEntry(nameof(OpenDevice));
            if (_deviceOpened)
            {
                throw new InvalidOperationException("Device is already open.");
            }
            // Only LocationId identifies the device; the serial number and description pointers
            // are zero and the type is the unknown value.
            var fpcDevice = new FpcDevice
            {
                SerialNumber = IntPtr.Zero,
                Description = IntPtr.Zero,
                Type = FpcDeviceType.FtDeviceUnknownOrUnsupported,
                LocationId = locationId
            };

            // Declared outside the try so the finally block can reach it.
            GCHandle gcHandle = new GCHandle();
            try
            {
                // Alloc boxes the struct and pins the box, so native code reads the boxed copy at
                // a fixed address; fpcDevice itself is not updated by the call.
                gcHandle = GCHandle.Alloc(fpcDevice, GCHandleType.Pinned);
                ThrowIfFailed(OpenDeviceByDeviceInfo(_sensorDriverStruct, gcHandle.AddrOfPinnedObject()), nameof(OpenDevice));
            }
            finally
            {
                gcHandle.Free();
            }
            _deviceOpened = true;
        }

        /// <summary>
        /// The flag is cleared before the native close, so the instance counts as closed even if
        /// that call then throws.
        /// </summary>
        public unsafe void Close()
        {
            LogMethodEntry(nameof(Close));
            ThrowIfDeviceNotOpen(nameof(Close));
            _deviceOpened = false;
            ThrowIfFailed(Close(_sensorDriverStruct), nameof(Close));
        }

        /// <summary>
        /// This method is used to read out the sensor id from the OTP and if supported otherwise return null.
        /// </summary>
        /// <returns>The sensor id or Spu id if a Spu is attached</returns>
        public unsafe string GetSensorId()
        {
            LogMethodEntry(nameof(GetSensorId));
            ThrowIfDeviceNotOpen(nameof(GetSensorId));
            uint idBufferSize;
            // Size query: a null StringBuilder asks only for the required buffer size.
            FpcStatus status = GetSensorId(_sensorDriverStruct, null, out idBufferSize);
            //Early out if not supported
            if (status == FpcStatus.FPC_NOT_SUPPORTED)
            {
                // An unsupported sensor id yields null instead of an exception; any other failing
                // status goes on to ThrowIfFailed.
                return null;
            }
            ThrowIfFailed(status, nameof(GetSensorId));
            // Capacity comes from the first call. With a reported size of 16, for example, the
            // builder holds 16 characters for the second call.
            var idBuffer = new StringBuilder((int)idBufferSize);
            status = GetSensorId(_sensorDriverStruct, idBuffer, out idBufferSize);
            ThrowIfFailed(status, nameof(GetSensorId));
            return idBuffer.ToString();
        }

        /// <summary>
        /// Returns the sensor model and passes the hardware id out. IsSensorConnected uses it to
        /// test for the INVALID model.
        /// </summary>
        public unsafe sensor_type_t ReadOutSensorType(out ushort hardwareId)
        {
            ThrowIfDeviceNotOpen(nameof(ReadOutSensorType));
            sensor_type_t sensorModel;
            ThrowIfFailed(ReadOutSensorType(_sensorDriverStruct, out hardwareId, out sensorModel), nameof(ReadOutSensorType));
            return sensorModel;
        }

        /// <summary>
        /// Get the connected CC type including the version.
        /// </summary>
        public unsafe fpc_companion_chip_type_t ReadOutCompanionType(out ushort companionId)
        {
            // Same pattern for the companion chip: the id goes out through companionId and the
            // model is returned.
            LogMethodEntry(nameof(ReadOutCompanionType));
            ThrowIfDeviceNotOpen(nameof(ReadOutCompanionType));
            fpc_companion_chip_type_t companionModel;
            ThrowIfFailed(ReadOutCompanionType(_sensorDriverStruct, out companionId, out companionModel), nameof(ReadOutCompanionType));
            return companionModel;
        }

        /// <summary>
        /// Default connection: automatic swing detection and an unknown coating.
        /// </summary>
        public void ConnectToSensor()
        {
            ConnectToSensor(FpcSwingDetection.FPC_AUTO_DETECT_SWING, fpc_coating_t.COATING_UNKNOWN);
        }
        /// <summary>
        /// After a successful native connect, both hardware caches are rebuilt. The possible list
        /// comes first; the selected hardware second, which also refreshes the feature flags.
        /// </summary>
        public unsafe void ConnectToSensor(FpcSwingDetection swingDetection, fpc_coating_t coating)
        {
            LogMethodEntry(nameof(ConnectToSensor));
            ThrowIfDeviceNotOpen(nameof(ConnectToSensor));
            ThrowIfFailed(ConnectToSensor(_sensorDriverStruct, swingDetection, coating), nameof(ConnectToSensor));
            OnPossibleHardwareChanged();
            OnSelectedHardwareChanged();
        }

        /// <summary>
        /// Count-then-fill: asks for the number of candidates, sizes both arrays from it, lets the
        /// native side fill them, and publishes a new PossibleHardware list.
        /// </summary>
        private unsafe void OnPossibleHardwareChanged()
        {
            uint possibleHardwareCount;
            ThrowIfFailed(GetPossibleHardwareCount(_sensorDriverStruct, out possibleHardwareCount), nameof(OnPossibleHardwareChanged));
            var possibleHardwareDescriptors = new HardwareDescriptor[possibleHardwareCount];
            fpc_hw_details_t[] possibleHardwareDetails = new fpc_hw_details_t[possibleHardwareCount];
            // Details go into one unmanaged block of count times the element size. For 3
            // candidates of size S that is 3*S bytes, with element i at offset i*S.
            var detailsPtr = Marshal.AllocHGlobal((int)(possibleHardwareCount * Marshal.SizeOf<fpc_hw_details_t>()));
            try
            {
                // Descriptors are written straight into the managed array while it is pinned for
                // the native call.
                using (var arr = GcPin.Create(possibleHardwareDescriptors))
                {
                    ThrowIfFailed(GetPossibleHardware(_sensorDriverStruct, arr.UnsafePointer, detailsPtr, possibleHardwareCount), nameof(OnPossibleHardwareChanged));
                }

                for (var i = 0; i < possibleHardwareCount; ++i)
                {
                    // Each details element is copied out of the unmanaged block at its own offset
                    // before the block is freed.
                    possibleHardwareDetails[i] = Marshal.PtrToStructure<fpc_hw_details_t>(detailsPtr + (i * Marshal.SizeOf<fpc_hw_details_t>()));
                }
            }
            finally
            {
                // Freed on success and failure alike; the managed copies made above survive it.
                Marshal.FreeHGlobal(detailsPtr);
            }

            var hardwareCandidates = new FindHardwareResult[possibleHardwareCount];
            for (var i = 0; i < possibleHardwareCount; ++i)
            {
                // Pairs descriptor i with details i, so both native arrays must be in the same
                // order.
                hardwareCandidates[i] = new FindHardwareResult(possibleHardwareDescriptors[i], new HardwareDetails(possibleHardwareDetails[i]));
            }
            // Replaced as a whole, so a reader sees either the old list or the new one.
            PossibleHardware = hardwareCandidates;
        }

        /// <summary>
        /// Refreshes the selected hardware cache and the feature flags. It runs after
        /// ConnectToSensor and after each SelectedHardware assignment.
        /// </summary>
        private unsafe void OnSelectedHardwareChanged()
        {
            HardwareDescriptor selectedHardwareDescriptor;
            fpc_hw_details_t unsafeSelectedHardwareDetails;
            ThrowIfFailed(GetSelectedHardware(_sensorDriverStruct, out selectedHardwareDescriptor, out unsafeSelectedHardwareDetails), nameof(OnSelectedHardwareChanged));
            // Caching the descriptor makes SensorType, CompanionChip, Coating, Revision and HwId
            // reflect the native selection.
            _selectedHardwareDescriptor = selectedHardwareDescriptor;
            // Width, Height and FriendlyName read from these details.
            SelectedHardwareDetails = new HardwareDetails(unsafeSelectedHardwareDetails);

            // Copies the connected sensor struct that the driver struct points at, so the feature
            // flags reflect its state at this moment.
            var fpcSensor = Marshal.PtrToStructure<Structs.FpcSensor>(_sensorDriverStruct->connected_sensor);
            SetupFeatureSupportProperties(ref fpcSensor);
        }

        private void SetupFeatureSupportProperties(ref Structs.FpcSensor fpcSensor)
        {
            // A register the sensor does not have has the revision REVISION_NOT_SUPPORTED; register
            // 172 present means analog finger detect is available.
            IsAnalogFingerDetectSupported = (SensorApiNet.Enums.Revision)fpcSensor.register_revisions[ToRegisterLookupIndex(172)] != SensorApiNet.Enums.Revision.REVISION_NOT_SUPPORTED;
            // PxlCtrlRevision is the revision stored for register 168, which maps to lookup index
            // 84.
            PxlCtrlRevision = (SensorApiNet.Enums.Revision)fpcSensor.register_revisions[ToRegisterLookupIndex(168)];
            // OTP support comes from the sensor feature block, not from the register revision
            // table.
            IsOtpSupported = fpcSensor.sensor_features.otp_support != SensorApiNet.Enums.Revision.REVISION_NOT_SUPPORTED;
            // The analog sampling flag needs its own native call and throws if that call fails.
            IsAnalogSampleSupported = IsAnalogSamplingSupported();
        }

        /// <summary>
        /// Converts the native out bool into a return value; a failing status throws.
        /// </summary>
        private unsafe bool IsAnalogSamplingSupported()
        {
            bool isSupported;
            ThrowIfFailed(IsAnalogSamplingSupported(_sensorDriverStruct, out isSupported), nameof(IsAnalogSamplingSupported));
            return isSupported;
        }

        /// <summary>
        /// Register ids map to table slots by halving. For example, 172 &gt;&gt; 1 is 86 and 168
        /// &gt;&gt; 1 is 84, and an odd id such as 173 shares slot 86 with 172.
        /// </summary>
        private static int ToRegisterLookupIndex(int registerId)
        {
            return registerId >> 1;
        }

        /// <summary>
        /// The open check comes first, so the converter is not consulted when no device is open;
        /// the call then goes through the swing detection overload.
        /// </summary>
        public void ConnectToSensor(fpc_companion_chip_type_t companionChip, fpc_coating_t coating)
        {
            ThrowIfDeviceNotOpen(nameof(ConnectToSensor));
            FpcSwingDetection swingDetection = _companionChipConverter.Convert(companionChip);
            ConnectToSensor(swingDetection, coating);
        }

        /// <summary>
        /// Null until the first ConnectToSensor succeeds.
        /// </summary>
        public IReadOnlyList<FindHardwareResult> PossibleHardware { get; private set; }

        /// <summary>
        /// Holds the default descriptor until OnSelectedHardwareChanged runs, so the dependent
        /// properties fall back to their unknown values.
        /// </summary>
        private HardwareDescriptor _selectedHardwareDescriptor;

        /// <summary>
        /// The setter pushes the value to the native side and then re-reads the selection from
        /// there, so the getter returns what the native side reports rather than the value that was
        /// assigned.
        /// </summary>
        public unsafe HardwareDescriptor SelectedHardware
        {
            get { return _selectedHardwareDescriptor; }
            set
            {
                LogMethodEntry(nameof(SelectedHardware));
                ThrowIfDeviceNotOpen(nameof(SelectedHardware));
                ThrowIfFailed(SetSelectedHardware(_sensorDriverStruct, ref value), nameof(SelectedHardware));
                OnSelectedHardwareChanged();
            }
        }

        /// <summary>
        /// Null before connection, which makes Width and Height 0 and FriendlyName "UNKNOWN Touch
        /// Sensor".
        /// </summary>
        public HardwareDetails SelectedHardwareDetails { get; private set; }

        /// <summary>
        /// Native hardware reset of the open device; it leaves the cached hardware properties as
        /// they are.
        /// </summary>
        public unsafe void HardwareReset()
        {
            LogMethodEntry(nameof(HardwareReset));
            ThrowIfDeviceNotOpen(nameof(HardwareReset));
            ThrowIfFailed(HardwareReset(_sensorDriverStruct), nameof(HardwareReset));
        }

        /// <summary>
        /// Do software reset of the sensor
        /// </summary>
        public unsafe void SoftwareReset()
        {
            LogMethodEntry(nameof(SoftwareReset));
            ThrowIfDeviceNotOpen(nameof(SoftwareReset));
            ThrowIfFailed(SoftwareReset(_sensorDriverStruct), nameof(SoftwareReset));
        }

        /// <summary>
        /// This method sets the SPI speed.
        /// </summary>
        public unsafe void SetSpiSpeed(FpcSpiSpeed spiSpeed)
        {
            // Picks one of the predefined FpcSpiSpeed values; SetSpiFrequency takes any frequency
            // in Hz instead.
            LogMethodEntry(nameof( SetSpiSpeed ));
            ThrowIfDeviceNotOpen(nameof(SetSpiSpeed));
            ThrowIfFailed(SetSpiSpeed(_sensorDriverStruct, spiSpeed), nameof(SetSpiSpeed));
        }

        /// <summary>
        /// This method sets the SPI speed to a arbitrary frequency
        /// </summary>
        /// <param name="spiFrequency"></param>
        public unsafe void SetSpiFrequency(uint spiFrequency)
        {
            LogMethodEntry(nameof(SetSpiFrequency));
            ThrowIfDeviceNotOpen(nameof(SetSpiFrequency));
            ThrowIfFailed(SetSpiFrequency(_sensorDriverStruct, spiFrequency), nameof(SetSpiFrequency));
        }

        /// <summary>
        /// A soft reset of the overall system.
        /// </summary>
        public unsafe void RestartSensor()
        {
            LogMethodEntry(nameof(RestartSensor));
            ThrowIfDeviceNotOpen(nameof(RestartSensor));
            // The cached hardware properties are not refreshed after the restart.
            ThrowIfFailed(RestartSensor(_sensorDriverStruct), nameof(RestartSensor));
        }

        /// <summary>
        /// The SizeParamIndex marshalling sends reg.Length bytes and lets the native side fill
        /// rData in place. Null arrays throw NullReferenceException at .Length before any native
        /// call.
        /// </summary>
        public unsafe void WriteReadRegister(byte[] reg, byte[] rData)
        {
            LogMethodEntry(nameof(WriteReadRegister));
            ThrowIfDeviceNotOpen(nameof(WriteReadRegister));
            ThrowIfFailed(WriteReadRegister(_sensorDriverStruct, reg, reg.Length, rData, rData.Length), nameof(WriteReadRegister));
        }

        /// <summary>
        /// Write-only: a null read buffer with size 0 tells the native call not to read anything
        /// back.
        /// </summary>
        public unsafe void WriteRegister(byte[] register)
        {
            LogMethodEntry(nameof(WriteRegister));
            ThrowIfDeviceNotOpen(nameof(WriteRegister));
            ThrowIfFailed(WriteReadRegister(_sensorDriverStruct, register, register.Length, null, 0), nameof(WriteRegister));
        }

        /// <summary>
        /// Reads whole register using writeback. Use this function only if the sensor cannot read with writeback using simple read
        /// </summary>
        public unsafe byte[] ReadRegisterWithWriteBack(byte[] register, int length)
        {
            LogMethodEntry(nameof(ReadRegisterWithWriteBack));
            ThrowIfDeviceNotOpen(nameof(ReadRegisterWithWriteBack));
            var rData = new byte[length];
            var registerWithWriteBack = new byte[rData.Length + register.Length];
            ThrowIfFailed(WriteReadRegister(_sensorDriverStruct, register, register.Length, rData, rData.Length), nameof(ReadRegisterWithWriteBack));
            // Builds the write-back frame: register bytes first, then the data just read.
            Array.Copy(register, registerWithWriteBack, register.Length);
            Array.Copy(rData, 0, registerWithWriteBack, register.Length, rData.Length);
            // Second native call: writes the frame back with no read buffer.
            ThrowIfFailed(WriteReadRegister(_sensorDriverStruct, registerWithWriteBack, registerWithWriteBack.Length, null, 0), nameof(ReadRegisterWithWriteBack));
            return rData;
        }

        /// <summary>
        /// Reads whole register using writeback. Use this function only if the sensor cannot read with writeback using simple read
        /// </summary>
        public unsafe byte[] ReadRegisterWithWriteBack(byte register, int length)
        {
            LogMethodEntry(nameof(ReadRegisterWithWriteBack));
            ThrowIfDeviceNotOpen(nameof(ReadRegisterWithWriteBack));
            var reg = new byte[1];
            reg[0] = register;
            var rData = new byte[length];
            var registerWithWriteBack = new byte[rData.Length + 1];
            ThrowIfFailed(WriteReadRegister(_sensorDriverStruct, reg, 1, rData, rData.Length), nameof(ReadRegisterWithWriteBack));
            Array.Copy(reg, registerWithWriteBack, 1);
            Array.Copy(rData, 0, registerWithWriteBack, 1, rData.Length);
            ThrowIfFailed(WriteReadRegister(_sensorDriverStruct, registerWithWriteBack, registerWithWriteBack.Length, null, 0), nameof(ReadRegisterWithWriteBack));
            return rData;
        }

        /// <summary>
        /// Plain read: sends the register bytes and returns length bytes read back.
        /// </summary>
        public unsafe byte[] ReadRegister(byte[] register, int length)
        {
            LogMethodEntry(nameof(ReadRegister));
            ThrowIfDeviceNotOpen(nameof(ReadRegister));
            var rData = new byte[length];
            ThrowIfFailed(WriteReadRegister(_sensorDriverStruct, register, register.Length, rData, rData.Length), nameof(ReadRegister));
            return rData;
        }

        /// <summary>
        /// Wraps the single register byte in a one-element array for the marshalled call.
        /// </summary>
        public unsafe byte[] ReadRegister(byte register, int length)
        {
            LogMethodEntry(nameof(ReadRegister));
            ThrowIfDeviceNotOpen(nameof(ReadRegister));
            var reg = new byte[1];
            reg[0] = register;
            var rData = new byte[length];
            ThrowIfFailed(WriteReadRegister(_sensorDriverStruct, reg, 1, rData, rData.Length), nameof(ReadRegister));
            return rData;
        }

        /// <summary>
        /// Managed form of the interrupt read: the byte comes back through an out parameter.
        /// </summary>
        public unsafe byte ReadIrq()
        {
            ThrowIfDeviceNotOpen(nameof(ReadIrq));
            byte irq;
            ThrowIfFailed(ReadIrq(_sensorDriverStruct, out irq), nameof(ReadIrq));
            return irq;
        }

        // For backwards compatibility
        [Obsolete("ReadIrq(byte* irq) is deprecated, use managed version ReadIrq() instead. (2015-10)", false)]
        public unsafe void ReadIrq(byte* irq)
        {
            LogMethodEntry(nameof(ReadIrq));
            ThrowIfDeviceNotOpen(nameof(ReadIrq));
            byte val;
            ThrowIfFailed(ReadIrq(_sensorDriverStruct, out val), nameof(ReadIrq));
            *irq = val;
        }

        /// <summary>
        /// This method sets the checkerboard vector in DacOffSett
        /// </summary>
        public unsafe void SetCheckerboardVector(bool invertedCheckerboard)
        {
            // Sets the checkerboard vector; the bool goes to native code as one byte.
            LogMethodEntry(nameof(SetCheckerboardVector));
            ThrowIfDeviceNotOpen(nameof(SetCheckerboardVector));
            ThrowIfFailed(SetCheckerboardVector(_sensorDriverStruct, invertedCheckerboard), nameof(SetCheckerboardVector));
        }

        /// <summary>
        /// Rotates an image, (rows and columns are reversed)
        /// </summary>
        public unsafe void RotateClockWise(FpcImage* fpcImage)
        {
            // The rotation works on the image alone, but the call still requires an open device.
            LogMethodEntry(nameof(RotateClockWise));
            ThrowIfDeviceNotOpen(nameof(RotateClockWise));
            ThrowIfFailed(RotateImageClockWise(fpcImage), nameof(RotateClockWise));
        }

        /// <summary>
        /// This method creates a image (use DestroyImage to release memory)
        /// </summary>
        /// <returns> Pointer to the newly created image structure.</returns>
        public unsafe FpcImage* CreateImage()
        {
            LogMethodEntry(nameof(CreateImage));
            ThrowIfDeviceNotOpen(nameof(CreateImage));
            // Sizes the image from the selected hardware. Before ConnectToSensor both are 0, so
            // the overload below throws ArgumentOutOfRangeException.
            return CreateImage(Width, Height);
        }

        /// <summary>
        /// This method creates a image (use DestroyImage to release memory)
        /// </summary>
        /// <returns> Pointer to the newly created image structure.</returns>
        public unsafe FpcImage* CreateImage(uint width, uint height)
        {
            LogMethodEntry(nameof(CreateImage));
            ThrowIfDeviceNotOpen(nameof(CreateImage));
            // Zero dimensions are rejected before any native allocation is tried.
            if (width == 0)
            {
                throw new ArgumentOutOfRangeException("width", "width must be greater than zero (0)");
            }
            if (height == 0)
            {
                throw new ArgumentOutOfRangeException("height", "height must be greater than zero (0)");
            }

            var fpcImage = CreateFpcImage(width, height);
            // A null from CreateFpcImage is reported as FPC_MALLOC_FAIL. The caller owns a
            // non-null result and must pass it to DestroyImage.
            if (fpcImage == null)
            {
                throw new SensorApiException("Failed to allocated memory for image CreateFpcImage: ",
                    FpcStatus.FPC_MALLOC_FAIL, "CreateImage");                
            }
            return fpcImage;
        }

        /// <summary>
        /// Releases memory from the created image, use CreateImage to create a image.
        /// </summary>
        public unsafe void DestroyImage(FpcImage* fpcImage)
        {
            LogMethodEntry(nameof(DestroyImage));
            ThrowIfDeviceNotOpen(nameof(DestroyImage));
            // Frees an image made by CreateImage; like the other wrappers, it requires an open
            // device.
            ThrowIfFailed(DestroyFpcImage(fpcImage), nameof(DestroyImage));
        }

        public unsafe void SetAdcShiftGain(byte shift, byte gain)
        {
            LogMethodEntry(nameof(SetAdcShiftGain));
            ThrowIfDeviceNotOpen(nameof(SetAdcShiftGain));
            // Both values are written in one native call.
            ThrowIfFailed(SetAdcShiftGain(_sensorDriverStruct, shift, gain), nameof(SetAdcShiftGain));
        }

        /// <summary>
        /// ADC shift
        /// </summary>
        public unsafe byte GetAdcShift()
        {
            ThrowIfDeviceNotOpen(nameof(GetAdcShift));
            byte adcShift;
            byte adcGain;
            // Gain is read as well and discarded.
            ThrowIfFailed(GetAdcShiftGain(_sensorDriverStruct, out adcShift, out adcGain), nameof(GetAdcShift));
            return adcShift;
        }

        /// <summary>
        /// ADC gain
        /// </summary>
        public unsafe byte GetAdcGain()
        {
            ThrowIfDeviceNotOpen(nameof(GetAdcGain));
            byte adcShift;
            byte adcGain;
            // Shift is read as well and discarded.
            ThrowIfFailed(GetAdcShiftGain(_sensorDriverStruct, out adcShift, out adcGain), nameof(GetAdcGain));
            return adcGain;
        }

        /// <summary>
        /// Gets pixel control (FpcPxlCtrl)
        /// </summary>
        public unsafe PixelControl GetPixelControl()
        {
            LogMethodEntry(nameof(GetPixelControl));
            ThrowIfDeviceNotOpen(nameof(GetPixelControl));
            FpcPxlCtrl pixel_ctrl;
            ThrowIfFailed(GetPxlCtrl(_sensorDriverStruct, out pixel_ctrl), nameof(GetPixelControl));
            // Flag bytes become bools by testing for nonzero, so any nonzero byte reads as true.
            return new PixelControl
            {
                EnableDacOffset = pixel_ctrl.enable_dac_offset != 0,
                DacOffset = pixel_ctrl.dac_offset,
                PixelGain = pixel_ctrl.pxl_gain,
                EnableDacOffsetRangeCompression = pixel_ctrl.enable_dac_offset_range_compression != 0
            };
        }

        /// <summary>
        /// Sets pixel control (FpcPxlCtrl)
        /// </summary>
        public unsafe void SetPixelControl(PixelControl pixelControl)
        {
            LogMethodEntry(nameof(SetPixelControl));
            ThrowIfDeviceNotOpen(nameof(SetPixelControl));



            // Bools become the bytes 1 and 0 for the native struct.
            FpcPxlCtrl pixelCtrl = new FpcPxlCtrl
            {
                enable_dac_offset = pixelControl.EnableDacOffset ? (byte)1 : (byte)0,
                dac_offset = pixelControl.DacOffset,
                pxl_gain = pixelControl.PixelGain,
                enable_dac_offset_range_compression = pixelControl.EnableDacOffsetRangeCompression ? (byte)1 : (byte)0
            };
            ThrowIfFailed(SetPxlCtrl(_sensorDriverStruct, pixelCtrl), nameof(SetPixelControl));
        }

        /// <summary>
        /// Configure sampling mode.
        /// </summary>
        public unsafe void SetCaptureMode(FpcSamplingMode samplingMode, int downSampling)
        {
            LogMethodEntry(nameof(SetCaptureMode));
            ThrowIfDeviceNotOpen(nameof(SetCaptureMode));
            // Passes the sampling mode and down sampling factor to the native side unchanged.
            ThrowIfFailed(SetCaptureMode(_sensorDriverStruct, samplingMode, downSampling), nameof(SetCaptureMode));
        }

        /// <summary>
        /// This method configures which image the imaging loop should extract from the captured raw data sample collection
        /// </summary>
        public unsafe void SetImageType(SapiImageType imageType)
        {
            LogMethodEntry(nameof(SetImageType));
            ThrowIfDeviceNotOpen(nameof(SetImageType));
            // Selects the image type that the imaging loop extracts from captured raw data.
            ThrowIfFailed(SetImageType(_sensorDriverStruct, imageType), nameof(SetImageType));
        }

        /// <summary>
        /// Checks if a sensor is connected to the opened device.
        /// </summary>
        /// <returns>True if a sensor is connected, otherwise false.</returns>
        public bool IsSensorConnected()
        {
            // Unlike most methods, a closed device yields false instead of an exception.
            if (!_deviceOpened)
            {
                return false;
            }
            ushort hardwareId;
            // A native read failure still throws; only an INVALID model counts as no sensor.
            var sensorType = ReadOutSensorType(out hardwareId);
            return sensorType != sensor_type_t.INVALID;
        }

        public unsafe void SetCheckerboardVectorForActiveCurrent(bool invertedCheckerboard)
        {
            LogMethodEntry(nameof(SetCheckerboardVectorForActiveCurrent));
            ThrowIfDeviceNotOpen(nameof(SetCheckerboardVectorForActiveCurrent));
            // Active current counterpart of SetCheckerboardVector, with the same one-byte bool.
            ThrowIfFailed(SetCheckerboardVectorForActiveCurrent(_sensorDriverStruct, invertedCheckerboard), nameof(SetCheckerboardVectorForActiveCurrent));
        }

        /// <summary>
        ///  This function is a quick way to check if a finger is present and most optimal to use in SPLINE mode. 
        /// </summary>
        /// <returns> True if a finger is present, otherwise false.</returns>
        public unsafe bool IsFingerPresent(uint numberOfZones = 1)
        {
            // numberOfZones defaults to 1 and is passed to the native zone check unchanged.
            LogMethodEntry(nameof(IsFingerPresent));
            ThrowIfDeviceNotOpen(nameof(IsFingerPresent));
            bool result;
            ThrowIfFailed(IsFingerPresent(_sensorDriverStruct, numberOfZones, out result), nameof(IsFingerPresent));
            return result;
        }

        /// <summary>
        /// Gets the size of the sensor from the sensor type
        /// </summary>
        public void GetSensorSize(sensor_type_t sensorType, out uint width, out uint height)
        {
            // No open check: the size is looked up from the sensor type alone.
            LogMethodEntry(nameof(GetSensorSize));
            ThrowIfFailed(GetSensorSizeNative(sensorType, out width, out height), nameof(GetSensorSize));
        }

        /// <summary>
        /// Re-calibrates the sensor clock.
        /// </summary>
        public unsafe void CalibrateClock()
        {
            LogMethodEntry(nameof(CalibrateClock));
            ThrowIfDeviceNotOpen(nameof(CalibrateClock));
            // Clock calibration on the open device.
            ThrowIfFailed(CalibrateClock(_sensorDriverStruct), nameof(CalibrateClock));
        }

        public unsafe void ApplyPixelCalibrationProfile(FpcPixelCalibrationProfile calibrationProfile)
        {
            LogMethodEntry(nameof(ApplyPixelCalibrationProfile));
            ThrowIfDeviceNotOpen(nameof(ApplyPixelCalibrationProfile));
            // Applies the given pixel calibration profile on the open device.
            ThrowIfFailed(ApplyPixelCalibrationProfile(_sensorDriverStruct, calibrationProfile), nameof(ApplyPixelCalibrationProfile));
        }

        public unsafe void SetPixelCalibrationVectors()
        {
            LogMethodEntry(nameof(SetPixelCalibrationVectors));
            ThrowIfDeviceNotOpen(nameof(SetPixelCalibrationVectors));
            // Sets the pixel calibration vectors on the open device.
            ThrowIfFailed(SetPixelCalibrationVectors(_sensorDriverStruct), nameof(SetPixelCalibrationVectors));
        }

        /// <summary>
        /// Returns sensor information based on product type.
        /// </summary>
        public fpc_sensor_info_t GetSensorInfoForProduct(fpc_product_type_t productType)
        {
            // Starts from a default struct that the native side fills by reference; no device
            // needs to be open.
            fpc_sensor_info_t sensorInfo = new fpc_sensor_info_t();
            ThrowIfFailed(GetSensorInfoForProduct(productType, ref sensorInfo), nameof(GetSensorInfoForProduct));
            return sensorInfo;
        }

        /// <summary>
        /// Dump a complete register dump. 
        /// </summary>
        public unsafe byte[] DumpRegisters()
        {
            // Sizes the buffer to the reported maximum, pins it for the native dump, then trims it
            // to the length actually written.
            uint registerDumpMaxLength;
            ThrowIfFailed(GetRegisterDumpMaxLength(_sensorDriverStruct, out registerDumpMaxLength), nameof(DumpRegisters));

            byte[] registerDump = new byte[registerDumpMaxLength];
            // Pinned so the address handed to native code stays valid for the whole call.
            GCHandle registerDumpHandle = GCHandle.Alloc(registerDump, GCHandleType.Pinned);

            uint registerDumpLength;
            try
            {
                ThrowIfFailed(DumpRegisters(this._sensorDriverStruct, registerDumpHandle.AddrOfPinnedObject(), registerDumpMaxLength, out registerDumpLength), nameof(DumpRegisters));
            }
            finally
            {
                // Unpinned in finally, so a failing dump does not leave the array pinned.
                registerDumpHandle.Free();
            }

            // Trimming example: with a maximum of 512 and 300 bytes written, a new 300-byte array
            // is returned. When the lengths are equal, the original array is returned without a
            // copy.
            if (registerDumpLength < registerDumpMaxLength)
            {
                // Copy contents to byte array of correct length.
                var registerDumpTmp = new byte[registerDumpLength];
                Array.Copy(registerDump, registerDumpTmp, (int)registerDumpLength);
                registerDump = registerDumpTmp;
            }

            return registerDump;
        }

        /// <summary>
        /// Dump all changed registers since the supplied registerDump.
        /// </summary>
        public unsafe byte[] DumpChangedRegisters(byte[] firstRegisterDump)
        {
            // Same size-pin-trim pattern as DumpRegisters, with the caller's earlier dump also
            // pinned as input.
            uint registerDumpMaxLength;
            ThrowIfFailed(GetRegisterDumpMaxLength(_sensorDriverStruct, out registerDumpMaxLength), nameof(DumpChangedRegisters));

            var firstRegisterDumpHandle = GCHandle.Alloc(firstRegisterDump, GCHandleType.Pinned);
            byte[] changedRegisterDump = new byte[registerDumpMaxLength];
            GCHandle changedRegisterDumpHandle = GCHandle.Alloc(changedRegisterDump, GCHandleType.Pinned);

            uint changedRegisterDumpLength;
            try
            {
                ThrowIfFailed(DumpChangedRegisters(this._sensorDriverStruct, firstRegisterDumpHandle.AddrOfPinnedObject(), (uint)firstRegisterDump.Length, changedRegisterDumpHandle.AddrOfPinnedObject(), registerDumpMaxLength, out changedRegisterDumpLength), nameof(DumpChangedRegisters));
            }
            finally
            {
                // Both handles are released in finally whether or not the native call succeeded.
                firstRegisterDumpHandle.Free();
                changedRegisterDumpHandle.Free();
            }

            // Trimmed the same way as DumpRegisters.
            if (changedRegisterDumpLength < registerDumpMaxLength)
            {
                // Copy contents to byte array of correct length.
                var changedRegisterDumpTmp = new byte[changedRegisterDumpLength];
                Array.Copy(changedRegisterDump, changedRegisterDumpTmp, (int)changedRegisterDumpLength);
                changedRegisterDump = changedRegisterDumpTmp;
            }

            return changedRegisterDump;
        }

        /// <summary>
        /// Returns the changed registers from first to second registerDump.
        /// </summary>
        public unsafe byte[] DiffRegisterDumps(byte[] firstRegisterDump, byte[] secondRegisterDump)
        {
            // Only the maximum length comes from the driver; the comparison itself is done by the
            // native diff with no driver struct.
            uint registerDumpMaxLength;
            ThrowIfFailed(GetRegisterDumpMaxLength(_sensorDriverStruct, out registerDumpMaxLength), nameof(DiffRegisterDumps));

            var firstRegisterDumpHandle = GCHandle.Alloc(firstRegisterDump, GCHandleType.Pinned);
            var secondRegisterDumpHandle = GCHandle.Alloc(secondRegisterDump, GCHandleType.Pinned);
            byte[] changedRegisterDump = new byte[registerDumpMaxLength];
            GCHandle changedRegisterDumpHandle = GCHandle.Alloc(changedRegisterDump, GCHandleType.Pinned);

            uint changedRegisterDumpLength;
            try
            {
                ThrowIfFailed(DiffRegisterDumps(firstRegisterDumpHandle.AddrOfPinnedObject(), 
                    (uint)firstRegisterDump.Length, secondRegisterDumpHandle.AddrOfPinnedObject(), 
                    (uint)secondRegisterDump.Length, changedRegisterDumpHandle.AddrOfPinnedObject(), 
                    registerDumpMaxLength, out changedRegisterDumpLength), nameof(DiffRegisterDumps));
            }
            finally
            {
                // All three pinned handles are freed even if the diff throws.
                firstRegisterDumpHandle.Free();
                secondRegisterDumpHandle.Free();
                changedRegisterDumpHandle.Free();
            }

            // Trimmed to the reported changed length, as in the other dump methods.
            if (changedRegisterDumpLength < registerDumpMaxLength)
            {
                // Copy contents to byte array of correct length.
                var changedRegisterDumpTmp = new byte[changedRegisterDumpLength];
                Array.Copy(changedRegisterDump, changedRegisterDumpTmp, (int)changedRegisterDumpLength);
                changedRegisterDump = changedRegisterDumpTmp;
            }

            return changedRegisterDump;
        }

        /// <summary>
        /// Converts a register dump into string for easier logging.
        /// </summary>
        public string ConvertRegisterDumpToString(byte[] registerDump)
        {
            // Reads the dump as records, each a length byte followed by that many data bytes.
            // Every data byte becomes two hex digits, separated by spaces, and each record ends
            // with ';'. For example {2, 0x1A, 0xFF, 1, 0x05} gives "1A FF;05;".
            var sb = new StringBuilder(3 * registerDump.Length);
            char[] hex = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };
            int i = 0;
            while (i < registerDump.Length)
            {
                // Reads the record length and advances past it. A length of 0 adds no text, and a
                // length past the end of the array throws IndexOutOfRangeException.
                int length = registerDump[i++];
                for (int j = 0; j < length; j++)
                {
                    // High nibble: 0x1A >> 4 is 1, giving '1'.
                    int high = registerDump[i] >> 4;
                    // Low nibble: 0x1A & 0xF is 10, giving 'A'.
                    int low = registerDump[i] & 0xF;
                    i++;
                    sb.Append(hex[high]);
                    sb.Append(hex[low]);
                    // The last byte of a record gets ';', every other byte a space.
                    if (j == length - 1)
                    {
                        sb.Append(';');
                    }
                    else
                    {
                        sb.Append(' ');
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Reads an analog input.
        /// </summary>
        public unsafe byte ReadAnalogSample(uint inputIndex)
        {
            LogMethodEntry(nameof(ReadAnalogSample));
            ThrowIfDeviceNotOpen(nameof(ReadAnalogSample));
            byte result;
            // Reads the analog input at inputIndex through an out byte.
            ThrowIfFailed(ReadAnalogSample(_sensorDriverStruct, inputIndex, out result), nameof(ReadAnalogSample));
            return result;
        }

        /// <summary>
        /// Shared guard. Callers pass nameof explicitly, and the CallerMemberName default covers
        /// calls that omit it. It throws SensorApiException with FPC_DEVICE_NOT_OPENED.
        /// </summary>
        protected void ThrowIfDeviceNotOpen([System.Runtime.CompilerServices.CallerMemberName]string callerMethodName = "")
        {
            if (!_deviceOpened)
            {
                throw new SensorApiException("Device not open.", FpcStatus.FPC_DEVICE_NOT_OPENED, callerMethodName);
            }
        }
        #endregion // Public methods


        #region depricated methods

        // For backwards compatibility
        [Obsolete("WriteReadRegister(byte* reg, int regSize, byte* rData, int rDataSize) is deprecated, use the overload taking byte[] instead. (2016-02)", false)]
        public unsafe void WriteReadRegister(byte* reg, int regSize, byte* rData, int rDataSize)
        {
            LogMethodEntry(nameof(WriteReadRegister));
            ThrowIfDeviceNotOpen(nameof(WriteReadRegister));
            // Pointer form kept for older callers; the caller supplies the buffers and their
            // sizes.
            ThrowIfFailed(WriteReadRegister_Obsolete(_sensorDriverStruct, reg, regSize, rData, rDataSize), nameof(WriteReadRegister));
        }

        /// <summary>
        /// This is a blocking call and the method will not return until the sensor has been read out.
        /// </summary>
        public unsafe IFpcBitmap CaptureSingleFrame(ImageMetaDataOption imageMetaDataOptions)
        {
            // Creates a native image sized to the selected hardware, captures into it, wraps it in
            // an FpcBitmap with metadata, and destroys the native image in finally.
            LogMethodEntry(nameof(CaptureSingleFrame));
            ThrowIfDeviceNotOpen(nameof(CaptureSingleFrame));
            var fpcImage = CreateImage();
            try
            {
                ThrowIfFailed(CaptureSingleFrame(_sensorDriverStruct, fpcImage), nameof(CaptureSingleFrame));
                // The bitmap and its metadata are built before the finally block destroys the
                // native image.
                return AddMetaData(new FpcBitmap(fpcImage), imageMetaDataOptions);
            }
            finally
            {
                // Runs on success and failure alike.
                DestroyFpcImage(fpcImage);
            }
        }

        /// <summary>
        /// This method will trigger the sensor to read out its data and block until it's ready.
        /// Another way to exit is with the AbortWaitAndCaptureImage method.
        /// </summary>
        public IFpcBitmap WaitAndCaptureImage(ImageMetaDataOption imageMetaDataOptions)
        {
            // Delegates with a timeout of 0.
            return WaitAndCaptureImage(0, imageMetaDataOptions);
        }

        /// <summary>
        /// This method will trigger the sensor to read out its data and block until it's ready.
        /// If the driver does not give any data in timeOutInMilliseconds this method will fail, another way to exit is with the AbortWaitAndCaptureImage method.
        /// </summary>
        public unsafe IFpcBitmap WaitAndCaptureImage(uint timeOutInMilliseconds, ImageMetaDataOption imageMetaDataOptions)
        {
            *_abortedWaitAndCaptureImage = false;
            // The image is sized from the selected hardware, so this throws before ConnectToSensor
            // when Width or Height is 0.
            var fpcImage = CreateImage();
            try
            {
                // The native wait receives the abort flag cleared just above, so only an abort
                // made during this call ends it early.
                ThrowIfFailed(WaitAndCaptureImage(_sensorDriverStruct, fpcImage, _abortedWaitAndCaptureImage, timeOutInMilliseconds), nameof(WaitAndCaptureImage));
                return AddMetaData(new FpcBitmap(fpcImage), imageMetaDataOptions);
            }
            finally
            {
                DestroyFpcImage(fpcImage);
            }
        }

        public unsafe void AbortWaitAndCaptureImage()
        {
            LogMethodEntry(nameof(AbortWaitAndCaptureImage));
            // The open check runs first, so an abort cannot be signalled after Close.
            ThrowIfDeviceNotOpen(nameof(AbortWaitAndCaptureImage));
            *_abortedWaitAndCaptureImage = true;
        }

        /// <summary>
        /// This call will block until a finger is detected. 
        /// It can be aborted with AbortWaitForFingerDetect().
        /// </summary>
        public ushort WaitForFingerDetect(int reqArea)
        {
            LogMethodEntry(nameof(WaitForFingerDetect));
            // Delegates with a timeout of 0.
            return WaitForFingerDetect(reqArea, 0);
        }

        /// <summary>
        /// This call will block until a finger is detected or it times out. 
        /// It can be aborted with AbortWaitForFingerDetect().
        /// </summary>
        public unsafe ushort WaitForFingerDetect(int reqArea, uint timeOutInMilliseconds)
        {
            LogMethodEntry(nameof(WaitForFingerDetect));
            ThrowIfDeviceNotOpen(nameof(WaitForFingerDetect));
            *_abortedWaitForFingerDetect = false;
            ushort fingerPresentStatus;
            // fingerPresentStatus comes back through the out parameter, and a failing status
            // throws.
            ThrowIfFailed(WaitForFingerDetect(_sensorDriverStruct, reqArea, _abortedWaitForFingerDetect, out fingerPresentStatus, timeOutInMilliseconds), nameof(WaitForFingerDetect));
            return fingerPresentStatus;
        }

        /// <summary>
        ///  WaitForFingerDetect() and WaitForFingerDetect() might get stuck if something goes wrong (the driver is bugged?), with this method one can make WaitForAnalogFingerDetect() and WaitForFingerDetect() functions exit prematurely.
        ///  Calling this method will cause another calling thread exit any ongoing WaitForAnalogFingerDetect() and WaitForFingerDetect() functions.
        /// </summary>
        public unsafe void AbortWaitForFingerDetect()
        {
            LogMethodEntry(nameof(AbortWaitForFingerDetect));
            // The open check runs first, so an abort cannot be signalled after Close.
            ThrowIfDeviceNotOpen(nameof(AbortWaitForFingerDetect));
            *_abortedWaitForFingerDetect = true;
        }

        /// <summary>
        /// Attaches metadata only when the bitmap implements IImageMetaData. Sensor info comes from
        /// the cached hardware properties. Capture settings are added only when their option flag
        /// is set, and they cost three native reads that need an open device.
        /// </summary>
        private IFpcBitmap AddMetaData(IFpcBitmap fpcBitmap, ImageMetaDataOption imageMetaDataOptions)
        {
            var metaDataBitmap = fpcBitmap as IImageMetaData;
            if (metaDataBitmap == null)
            {
                // Not a meta data image, bail.
                return fpcBitmap;
            }

            // Built from cached properties, so the values are the unknown defaults if no hardware
            // has been selected.
            metaDataBitmap.Properties.Add(ImageMetaDataProperties.SensorInfo, new SensorInfo
            {
                HardwareId = HwId,
                Coating = Coating,
                Companion = CompanionChip,
                Revision = Revision,
                SensorType = SensorType
            });

            // Bit test: the settings are added only when the ImageCaptureSettings bit is set in
            // the options.
            if ((imageMetaDataOptions & ImageMetaDataOption.ImageCaptureSettings) == ImageMetaDataOption.ImageCaptureSettings)
            {
                // Pixel control is read once and copied field by field into the imaging metadata
                // type.
                var pixelControl = GetPixelControl();
                metaDataBitmap.Properties.Add(ImageMetaDataProperties.ImageCaptureSettings, new FpcCCore.Imaging.MetaData.ImageCaptureSettings
                {
                    AdcShift = GetAdcShift(),
                    AdcGain = GetAdcGain(),
                    PixelControl = new FpcCCore.Imaging.MetaData.PixelControl
                    {
                        PixelGain = pixelControl.PixelGain,
                        DacOffset = pixelControl.DacOffset,
                        EnableDacOffset = pixelControl.EnableDacOffset,
                        EnableDacOffsetRangeCompression = pixelControl.EnableDacOffsetRangeCompression
                    }
                });
            }

            return fpcBitmap;
        }

        [Obsolete("Use methods passing FpcBitmap instead. (2016-02)", false)]
        public unsafe void CaptureSingleFrame(FpcImage* img)
        {
            LogMethodEntry(nameof(CaptureSingleFrame));
            ThrowIfDeviceNotOpen(nameof(CaptureSingleFrame));
            // Captures into an image that the caller created and still owns.
            ThrowIfFailed(CaptureSingleFrame(_sensorDriverStruct, img), nameof(CaptureSingleFrame));
        }

        [Obsolete("Use methods passing FpcBitmap instead. (2016-02)", false)]
        public unsafe void WaitAndCaptureImage(FpcImage* fpcImage)
        {
            LogMethodEntry(nameof(WaitAndCaptureImage));
            // Delegates with a timeout of 0.
            WaitAndCaptureImage(fpcImage, 0);
        }

        [Obsolete("Use methods passing FpcBitmap instead. (2016-02)", false)]
        public unsafe void WaitAndCaptureImage(FpcImage* fpcImage, uint timeOutInMilliseconds)
        {
            LogMethodEntry(nameof(WaitAndCaptureImage));
            ThrowIfDeviceNotOpen(nameof(WaitAndCaptureImage));
            *_abortedWaitAndCaptureImage = false;
            ThrowIfFailed(WaitAndCaptureImage(_sensorDriverStruct, fpcImage, _abortedWaitAndCaptureImage, timeOutInMilliseconds), nameof(WaitAndCaptureImage));
        }

        [Obsolete("Use WaitAndCaptureImage(FpcImage* fpcImage) and AbortWaitAndCaptureImage() instead, (2015-12-13)")]
        public unsafe void WaitAndCaptureImage(FpcImage* fpcImage, bool* abort)
        {
            LogMethodEntry(nameof(WaitAndCaptureImage));
            ThrowIfDeviceNotOpen(nameof(WaitAndCaptureImage));
            // Uses the caller's own abort pointer instead of the shared flag, with a timeout of 0.
            ThrowIfFailed(WaitAndCaptureImage(_sensorDriverStruct, fpcImage, abort, 0), nameof(WaitAndCaptureImage));
        }
        #endregion // deprecated methods

        #region Helpers

        /// <summary>
        /// The helper is built with this instance's Log, so only the first instance's log is given
        /// to the shared helper.
        /// </summary>
        private SensorApiNativeLogHelper CreateLogHelper()
        {
            return new SensorApiNativeLogHelper(Log);
        }
        #endregion // Helpers

    }
}
