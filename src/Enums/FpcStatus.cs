namespace SensorApiNet.Enums
{
    /// <summary>
    /// The codes run 0x00 to 0x3D in hex, then switch to decimal from 69, which leaves 62 to 68
    /// unnamed.
    /// </summary>
    public enum FpcStatus
    {
        FPC_SUCCESS = 0x0000, /**< General 'SUCCESS' return value.  */
        FPC_FAILURE = 0x0001, /**< General 'FAILURE' return value, something unspecified failed. */
        FPC_QUALITY_FAIL = 0x0002, /**<  Returned if FPC_LIBFLAGS_SELTEST was speciefied for ::fpc_sensor_init, but still no dead pixel calibration data was found. No test of image quality was performed. */
        FPC_ABORTED = 0x0003, /**< Returned if abort/cancel action is requested on internal calibration routines */
        FPC_MALLOC_FAIL = 0x0004, /**< Returned by memory allocation functions when they fail. */
        FPC_IMAGE_IS_NULL = 0x0005, /**< Returned if a ::FpcImage* is passed as NULL. */
        FPC_SENSORSTRUCT_IS_NULL = 0x0006, /**< Returned if a ::SensorDriverStruct* is passed as NULL. */
        FPC_SENSOR_MODEL_UNKNOWN = 0x0007, /**< Returned by ::FpcDriver_Init if the signature is unrecognized. This return value should lead to the OS bringup being aborted if ::FpcDriver_Init fails. */
        FPC_SENSOR_PROPERTY_NOT_SET = 0x0008, /**< Returned if a sensor property in the ::Sensorproperty structure is not set.  */
        FPC_READ_TIMEOUT = 0x0009, /**< Returned if a system specified timeout has been reached on a read. */
        FPC_WRITE_TIMEOUT = 0x000A, /**< Returned if a system specified timeout has been reached on a write. */
        FPC_IO_ERROR = 0x000B, /**< General SPI or GPIO error occured when writing or reading to/from the sensor. */
        FPC_DEVICE_NOT_FOUND = 0x000C, /**< Returned if a physical device (USB/SPI driver) is not found. If this return value is received, failure w.r.t. the current that was tried to be used. */
        FPC_DEVICE_NOT_OPENED = 0x000D, /**< Returned if a device has not been opened/connected successfully. Set correct ::InterfaceType to correct in the ::SensorDriverStruct if a NULL or incorrect HAL is to be used. */
        FPC_VALUE_IS_NULL = 0x000E, /**< Returned if a special value (corresponding to a register) that is passed as a pointer target is passed as ::NULL. */
        FPC_READ_INTERRUPT_FAILED = 0x000F, /**< Returned if IRQ failed to set GPIO-level bit in sensor in a specified time */
        FPC_SENSOR_CONFIGURATION_DOES_NOT_EXIST = 0x0010, /**< Returned if current sensor does not exist in sensor info table */
        FPC_DOES_NOT_SUPPORT_THIS_COMPANION_CHIP = 0x0011, /**< Returned if current sensor does not support current companion chip */
        FPC_IMAGE_TYPE_NOT_SUPPORTED = 0x0012,/**< Returned if ::image_type_t not supported for current sensor */
        FPC_ERROR_DEVICETYPE_UNDEFINED = 0x0013, /**< Returned if device type has not been defined for the sensor */
        FPC_PARSE_STRING_ONLY_SUPPORT_2_CHAR_GROUP = 0x0014, /**< Returned if try to set element in vector that exeeds vector length */
        FPC_PARSE_STRING_TOO_LONG = 0x0015, /**< Returned if length of string exceed vector length */
        FPC_PARSE_STRING_CONTAIN_ILLEGAL_CHARACTERS = 0x0016, /**< Returned if string contains illegal characters */
        FPC_PARSE_STRING_NOT_BYTE_VALUE = 0x0017, /**< Returned if string does not represent byte value */
        FPC_PARSE_STRING_UNKNOWN_FORMAT = 0x0018, /* Returned when garbage enters the parser */
        FPC_NOT_IMPLEMENTED = 0x0019,
        FPC_COMM_HANDLE_ALREADY_ALLOCATED = 0x001A,
        FPC_COMM_HANDLE_NULL = 0x001B,
        FPC_PROBLEM_CLOSING_DEVICE = 0x001C,
        FPC_FIFO_UNDERFLOW = 0x001D,
        FPC_GENERAL_ERROR_CAPTURE_IMAGE = 0x001E,
        FPC_NO_CHECKERBOARD_VECTORS_DEFINED = 0x001F,
        FPC_COULD_NOT_FIND_LOOKUP_INFO = 0x0020,
        /// <summary>
        /// This is a status code, not an error, so callers checking only for FPC_SUCCESS will treat
        /// a present finger as a failure.
        /// </summary>
        FPC_FINGER_PRESENT = 0x0021,
        FPC_ANALOG_FINGER_DETECT_NOT_VALID = 0x0022,
        FPC_ANALOG_FINGER_DETECT_ALL_PLATES_DISABLED = 0x0023,
        FPC_NOT_SUPPORTED = 0x0024,
        FPC_REQUESTED_AREA_SIZE_IS_INCORRECT = 0x0025,
        FPC_FAILED_TO_INITIALIZE_CAC_HANDLE = 0x0026,
        FPC_FAILED_TO_CALIBRATE_CAC = 0x0027,
        FPC_ERROR_CAC = 0x0028,
        FPC_ERROR_MEMORY_CAC = 0x0029,
        FPC_POOR_COVERAGE_CAC = 0x002A,
        FPC_FINGER_UP_TOO_EARLY_CAC = 0x002B,
        FPC_CALIBRATION_ERROR_CAC = 0x002C,
        FPC_CALIBRATION_MAX_ATTEMPTS_CAC = 0x002D,
        FPC_FINGER_NOT_STABLE_CAC = 0x002E,
        FPC_NO_FINGER_CAC = 0x002F,
        FPC_DB_MAX_ATTEMPTS_CAC = 0x0030,
        FPC_IMAGE_CAPTURE_ERROR_CAC = 0x0031,
        FPC_DRIVER_ERROR_CAC = 0x0032,
        FPC_SENSOR_STATE_UNKNOWN = 0x0033,
        FPC_FINGERDETECT_TIMEOUT = 0x0034,
        FPC_HAL_RPC_ERROR = 0x0035,
        FPC_IRQ_PIN_ALWAYS_LOW = 0x0036,
        FPC_CLOCK_CALIBRATION_FAILIURE = 0x0037,
        FPC_PIXEL_SETTING_NOT_FOUND_IN_TABLE = 0x0038,
        FPC_UNKNOWN_COMPANION_TYPE = 0x0039,
        FPC_NO_PIXEL_CALIBRATION_VECTORS_DEFINED = 0x003A,
        FPC_REGISTER_IS_NOT_READABLE = 0x003B,
        FPC_REGISTER_IS_NOT_WRITABLE = 0x003C,
        FPC_OUT_OF_BOUNDS = 0x003D,
        /// <summary>
        /// The value 69 is decimal, 0x45, and it follows 0x3D with a gap.
        /// </summary>
        FPC_SENSORSTRUCT_NOT_CONNECTED = 69,
        FPC_DEVICE_ALREADY_OPEN = 70,
        FPC_MEMORY_CAC = 71,
        FPC_METADATA_CAC = 72,
        FPC_OTP_WAFER_SECTION_EMPTY = 73,
        FPC_OTP_DRIVER_INVALID_BUFFER_SIZE = 74,
        FPC_OTP_DRIVER_STATUS_TIMEOUT = 75,
        FPC_OTP_DRIVER_WRITE_FAILED = 76,
        /// <summary>
        /// This is a base value, not a single error, and OTP library codes are offset from it.
        /// </summary>
        FPC_LIB_OTP_ERROR_BASE = 10000
    }
}
