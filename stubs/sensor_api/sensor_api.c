/*
 * Stand-in for the native sensor library sensor_api.dll, which drives a USB adapter and, through
 * it, a fingerprint sensor, and cannot be had here. It simulates a bench of three adapters:
 *   A  FT232H   holds sensor 1 (FTR companion chip, OTP, analog finger detect and sampling)
 *   B  FT4232H  holds sensor 2 (CS50 companion chip, none of those)
 *   C  FT232H   holds no sensor
 * Each answer is computed from what the caller did before, and each driver struct keeps its own
 * state. Its exported functions are those that SensorApiNet's DllImports name, with their
 * signatures; the structs are laid out as the C# structs they mirror.
 *
 * The finger is register 0xD0 (one byte): each of its 8 bits is one zone of the sensor, set
 * while a finger covers it, so a caller puts a finger on the sensor by writing that register.
 */
#include <stdarg.h>
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define FINGER_REGISTER 0xD0
#define ZONE_COUNT 8
#define ADAPTER_COUNT 3
#define MAX_VARIANTS 8
#define OTP_SIZE 32

/* FpcStatus */
enum
{
    FPC_SUCCESS = 0x00,
    FPC_ABORTED = 0x03,
    FPC_MALLOC_FAIL = 0x04,
    FPC_IMAGE_IS_NULL = 0x05,
    FPC_SENSORSTRUCT_IS_NULL = 0x06,
    FPC_SENSOR_MODEL_UNKNOWN = 0x07,
    FPC_DEVICE_NOT_FOUND = 0x0C,
    FPC_DEVICE_NOT_OPENED = 0x0D,
    FPC_VALUE_IS_NULL = 0x0E,
    FPC_SENSOR_CONFIGURATION_DOES_NOT_EXIST = 0x10,
    FPC_DOES_NOT_SUPPORT_THIS_COMPANION_CHIP = 0x11,
    FPC_IMAGE_TYPE_NOT_SUPPORTED = 0x12,
    FPC_NOT_SUPPORTED = 0x24,
    FPC_REQUESTED_AREA_SIZE_IS_INCORRECT = 0x25,
    FPC_FINGERDETECT_TIMEOUT = 0x34,
    FPC_PIXEL_SETTING_NOT_FOUND_IN_TABLE = 0x38,
    FPC_NO_PIXEL_CALIBRATION_VECTORS_DEFINED = 0x3A,
    FPC_REGISTER_IS_NOT_READABLE = 0x3B,
    FPC_REGISTER_IS_NOT_WRITABLE = 0x3C,
    FPC_OUT_OF_BOUNDS = 0x3D,
    FPC_SENSORSTRUCT_NOT_CONNECTED = 69,
    FPC_DEVICE_ALREADY_OPEN = 70,
    FPC_OTP_WAFER_SECTION_EMPTY = 73,
    FPC_OTP_DRIVER_INVALID_BUFFER_SIZE = 74,
    FPC_OTP_DRIVER_WRITE_FAILED = 76
};

/* FpcLoggingLevel, FpcSwingDetection, sensor_type_t, fpc_companion_chip_type_t, Revision */
enum { SAPI_LOG_DEBUG = 0 };
enum { FPC_AUTO_DETECT_SWING = 0, FPC_FORCE_TX = 1, FPC_FORCE_SWING = 2 };
enum { SENSOR_TYPE_INVALID = 1 };
enum { COMPANION_UNKNOWN = 0, COMPANION_CS50 = 2, COMPANION_FTR = 3 };
enum { REVISION_1 = 0x00, REVISION_2 = 0x01, REVISION_NOT_SUPPORTED = 0xFF };
enum { SAPI_IMAGE_NORMAL = 1, SAPI_IMAGE_TEST_CHESS, SAPI_IMAGE_TEST_CHESS_INV, SAPI_IMAGE_TEST_WHITE, SAPI_IMAGE_TEST_BLACK };

/* Bits of the interrupt register */
enum { IRQ_FINGER_DOWN = 0x01, IRQ_IMAGE_READY = 0x20 };

typedef void (*log_callback_t)(void *device_handle, const char *message, int32_t log_level,
    const char *function_name, const char *file, uint32_t line);

/* Structs.FpcDevice */
typedef struct
{
    const char *serial_number;
    const char *description;
    int32_t type;
    uint32_t location_id;
} fpc_device_t;

/* FpcCCore.FpcImage */
typedef struct
{
    uint32_t width;
    uint32_t height;
    uint8_t *pixels;
} fpc_image_t;

/* Structs.AnalogFingerCalibration */
typedef struct
{
    uint8_t plate[4]; /* plates 3 to 0 */
} analog_calibration_t;

/* Structs.AnalogFingerFinalReference */
typedef struct
{
    struct
    {
        uint8_t enabled;
        uint8_t threshold;
    } plate[4]; /* plates 3 to 0 */
} analog_reference_t;

/* Structs.SapiGpioSetup_t */
typedef struct
{
    int32_t red_dir;
    int32_t yellow_dir;
    int32_t green_dir;
} sapi_gpio_setup_t;

/* Structs.FpcGpioCtrl_t (Pack = 1) */
typedef struct __attribute__((packed))
{
    uint8_t led_override;
    int32_t direction[3];
    int32_t level[3];
} gpio_ctrl_t;

/* Structs.FpcHalDeviceHandle_t */
typedef struct
{
    void *comm_handle;
    int32_t device_type;
    log_callback_t log_callback;
    gpio_ctrl_t gpio_ctrl;
    void *hal_func;
    void *hal_func_handle;
} hal_device_handle_t;

/* FpcCCore.fpc_sensor_info_t */
typedef struct
{
    int32_t product_type;
    int32_t sensor_type;
    uint32_t image_width;
    uint32_t image_height;
} sensor_info_t;

/* FpcCCore.Hardware.HardwareDescriptor: a zero field holds no value. */
typedef struct
{
    int32_t sensor_type;
    int32_t companion_type;
    int32_t coating;
    uint16_t sensor_hardware_id;
    uint8_t sensor_revision;
} hw_descriptor_t;

/* FpcCCore.Hardware.Internal.fpc_hw_details_t */
typedef struct
{
    const char *name;
    uint32_t image_width;
    uint32_t image_height;
} hw_details_t;

/* Structs.SimpleFeature */
typedef struct
{
    int32_t version;
    uint16_t value_length;
    const void *value;
} simple_feature_t;

/* FpcPxlCtrl */
typedef struct
{
    uint8_t enable_dac_offset;
    uint8_t dac_offset;
    uint8_t pxl_gain;
    uint8_t enable_dac_offset_range_compression;
} pxl_ctrl_t;

/* Structs.FpcImageCaptureConfig */
typedef struct
{
    uint8_t finger_subarea;
    pxl_ctrl_t finger_detect_pxl_ctrl;
    uint8_t finger_detect_shift;
    uint8_t finger_detect_gain;
    pxl_ctrl_t default_capture_pxl_ctrl;
    uint8_t default_capture_shift;
    uint8_t default_capture_gain;
    pxl_ctrl_t analog_sample_pxl_ctrl;
    uint8_t analog_sample_shift;
    uint8_t analog_sample_gain;
} image_capture_config_t;

/* Structs.ProductConfiguration */
typedef struct
{
    const char *friendly_name;
    const void *recommended_register_setting;
    simple_feature_t finger_detect_threshold;
    simple_feature_t finger_detect_control;
    image_capture_config_t image_capture_config;
    const void *image_type_common_config;
    const void *image_type_rev2_config;
    const void *image_type_rev2_adc_config;
    const void *image_type_voltage_booster_setting;
    const void *inverted_checkerboard_vectors;
    const void *checkerboard_vectors;
    const void *pixel_calibration_vectors;
    uint32_t product_flags;
} product_configuration_t;

/* Structs.SensorFeatures (Pack = 1) */
typedef struct __attribute__((packed))
{
    int32_t capture_mode;
    int32_t otp_support;
} sensor_features_t;

/* Structs.FpcSensor */
typedef struct
{
    sensor_info_t sensor_info;
    uint16_t sensor_hardware_id;
    uint16_t companion_hardware_id;
    uint32_t sensor_width;
    uint32_t sensor_height;
    uint8_t revision;
    uint8_t fab;
    sensor_features_t sensor_features;
    product_configuration_t product_configuration;
    uint32_t spi_max_freq;
    uint8_t register_revisions[128];
    hw_descriptor_t selected_hardware;
    hw_descriptor_t possible_hardware[MAX_VARIANTS];
} fpc_sensor_t;

/* Structs.SensorDriverStruct */
typedef struct
{
    hal_device_handle_t device_handle;
    int32_t swing_detection;
    fpc_sensor_t *connected_sensor;
} sensor_driver_t;

/* Otp.Internal.OtpSectionInfoNative */
typedef struct
{
    int32_t flags;
    uint8_t version;
    uint8_t size;
    uint8_t offset;
} otp_section_info_t;

/* Otp.Internal.OtpInfoNative */
typedef struct
{
    uint8_t data[OTP_SIZE];
    uint32_t total_bit_errors;
    uint32_t max_bit_errors_in_one_byte;
    uint8_t is_old_layout;
    otp_section_info_t sections[4]; /* wafer, package, module, vendor */
} otp_info_t;

/* Otp.Internal.OtpWaferSectionNative (Pack = 1) */
typedef struct __attribute__((packed))
{
    char lot_id[7];
    int16_t x_coordinate;
    int16_t y_coordinate;
    uint8_t id;
    int8_t clock_trim_osc_hi;
    int8_t clock_trim_osc_lo;
    uint16_t date_year;
    uint8_t date_month;
    uint8_t date_day;
} otp_wafer_section_t;

/* Otp.Internal.OtpPackageSectionNativeV1 */
typedef struct
{
    char lot_id_companion_chip_tsmc[7];
    int8_t clock_trim_osc_companion_chip;
    uint8_t design_version_number;
} otp_package_section_v1_t;

/* Otp.Internal.OtpPackageSectionNativeV2 */
typedef struct
{
    uint8_t vendor;
    uint8_t test_result;
    uint8_t fpc_design_version_number;
} otp_package_section_v2_t;

/* Otp.Internal.OtpPackageSectionNativeV3, and OtpModuleSectionNativeV1 with the same fields */
typedef struct
{
    uint8_t vendor;
    uint8_t test_result;
    uint8_t fpc_design_version_number;
    uint16_t date_year;
    uint8_t date_month;
    uint8_t date_day;
} otp_dated_section_t;

/* Otp.Internal.OtpModuleSectionNativeV2 */
typedef struct
{
    uint8_t vendor;
    uint8_t test_result;
    uint8_t fpc_product_variant;
    uint8_t fpc_design_version_number;
    uint8_t external_sensor_available;
    uint16_t date_year;
    uint8_t date_month;
    uint8_t date_day;
} otp_module_section_v2_t;

/* Otp.Internal.OtpVendorSectionNative */
typedef struct
{
    uint8_t data[31];
    uint8_t length;
} otp_vendor_section_t;

/* The bench */

typedef struct
{
    int32_t sensor_type;
    int32_t product_type;
    uint16_t hardware_id;
    int32_t companion_type;
    uint16_t companion_hardware_id;
    int32_t swing_detection; /* the forced swing detection that fits the companion chip */
    uint8_t revision;
    uint32_t width;
    uint32_t height;
    uint32_t spi_max_freq;
    int has_otp;
    int has_analog; /* analog finger detect and analog sampling */
    uint8_t pxl_ctrl_revision;
    int variant_count;
    int32_t coatings[MAX_VARIANTS];
    const char *names[MAX_VARIANTS];
} sensor_model_t;

static const sensor_model_t sensor_models[] =
{
    { 20, 1, 0x0A14, COMPANION_FTR, 0x0301, FPC_FORCE_TX, 2, 112, 88, 30000000, 1, 1, REVISION_2,
        2, { 1, 2 }, { "Bench Sensor 1, coating 1", "Bench Sensor 1, coating 2" } },
    { 21, 2, 0x0B21, COMPANION_CS50, 0x0502, FPC_FORCE_SWING, 1, 64, 72, 15000000, 0, 0, REVISION_1,
        1, { 3 }, { "Bench Sensor 2" } }
};

typedef struct
{
    fpc_device_t device;
    const sensor_model_t *sensor;
} adapter_t;

static const adapter_t adapters[ADAPTER_COUNT] =
{
    { { "FT1A0001", "Sensor adapter A", 8, 0x1011 }, &sensor_models[0] },
    { { "FT1B0002", "Sensor adapter B", 7, 0x1012 }, &sensor_models[1] },
    { { "FT1C0003", "Sensor adapter C", 8, 0x1013 }, NULL }
};

/* The register file, in address order: a register that a sensor lacks is absent from its file. */

enum { READABLE = 1, WRITABLE = 2 };
enum { R_IRQ, R_ADC, R_CAPTURE_MODE, R_IMAGE_TYPE, R_PXL_CTRL, R_CHECKERBOARD,
    R_ANALOG_FINGER_DETECT, R_PIXEL_CALIBRATION, R_FINGER, R_HWID, REGISTER_COUNT };

typedef struct
{
    uint8_t address;
    uint8_t size;
    uint8_t access;
    uint8_t analog_only; /* only on a sensor with analog finger detect */
    uint8_t defaults[8];
} sensor_register_t;

static const sensor_register_t registers[REGISTER_COUNT] =
{
    [R_IRQ] = { 0x18, 1, READABLE | WRITABLE, 0, { 0 } },
    [R_ADC] = { 0xA0, 2, READABLE | WRITABLE, 0, { 0, 4 } }, /* shift, gain */
    [R_CAPTURE_MODE] = { 0xA4, 2, READABLE | WRITABLE, 0, { 0, 1 } }, /* sampling mode, down sampling */
    [R_IMAGE_TYPE] = { 0xA6, 1, READABLE | WRITABLE, 0, { 1 } },
    [R_PXL_CTRL] = { 168, 4, READABLE | WRITABLE, 0, { 0, 0, 8, 0 } }, /* as FpcPxlCtrl */
    [R_CHECKERBOARD] = { 0xAA, 2, READABLE | WRITABLE, 0, { 0, 0 } }, /* normal, active current */
    [R_ANALOG_FINGER_DETECT] = { 172, 4, READABLE | WRITABLE, 1, { 0 } }, /* plates 3 to 0 */
    [R_PIXEL_CALIBRATION] = { 0xAE, 2, READABLE | WRITABLE, 0, { 0xFF, 0 } }, /* profile, vectors set */
    [R_FINGER] = { FINGER_REGISTER, 1, READABLE | WRITABLE, 0, { 0 } },
    [R_HWID] = { 0xFC, 2, READABLE, 0, { 0 } } /* the sensor's hardware id, high byte first */
};

/* The simulated state behind device_handle.comm_handle */
typedef struct
{
    int adapter; /* -1 while closed */
    uint32_t spi_frequency;
    uint8_t values[ADAPTER_COUNT][REGISTER_COUNT][8];
    int possible_count;
    int possible_variants[MAX_VARIANTS];
    int selected;
    uint8_t otp[ADAPTER_COUNT][OTP_SIZE];
    uint8_t otp_versions[ADAPTER_COUNT][4]; /* per section, 0 while blank */
} state_t;

static log_callback_t global_log_callback;
static int32_t global_log_level = SAPI_LOG_DEBUG;

static void log_line(sensor_driver_t *sensor, const char *function, int line, const char *format, ...)
{
    log_callback_t callback = sensor ? sensor->device_handle.log_callback : global_log_callback;
    if (callback == NULL || SAPI_LOG_DEBUG < global_log_level)
    {
        return;
    }
    char message[256];
    va_list arguments;
    va_start(arguments, format);
    vsnprintf(message, sizeof(message), format, arguments);
    va_end(arguments);
    callback(sensor, message, SAPI_LOG_DEBUG, function, "sensor_api.c", (uint32_t)line);
}

#define LOG(sensor, ...) log_line(sensor, __func__, __LINE__, __VA_ARGS__)

static state_t *state_of(sensor_driver_t *sensor)
{
    return (state_t *)sensor->device_handle.comm_handle;
}

static const sensor_model_t *model_of(sensor_driver_t *sensor)
{
    return adapters[state_of(sensor)->adapter].sensor;
}

/* The status of a call that needs an opened device and, where asked, a connected sensor. */
static int check(sensor_driver_t *sensor, int needs_sensor)
{
    if (sensor == NULL)
    {
        return FPC_SENSORSTRUCT_IS_NULL;
    }
    if (state_of(sensor)->adapter < 0)
    {
        return FPC_DEVICE_NOT_OPENED;
    }
    if (needs_sensor && sensor->connected_sensor == NULL)
    {
        return FPC_SENSORSTRUCT_NOT_CONNECTED;
    }
    return FPC_SUCCESS;
}

#define CHECK(sensor, needs_sensor) \
    do { int check_status = check(sensor, needs_sensor); if (check_status != FPC_SUCCESS) return check_status; } while (0)

static int has_register(const sensor_model_t *model, int index)
{
    return model != NULL && (!registers[index].analog_only || model->has_analog);
}

/* Restores the power-on defaults of the registers of the adapter's sensor. */
static void reset_registers(state_t *state, int adapter)
{
    const sensor_model_t *model = adapters[adapter].sensor;
    for (int i = 0; i < REGISTER_COUNT; i++)
    {
        memcpy(state->values[adapter][i], registers[i].defaults, sizeof(registers[i].defaults));
    }
    if (model != NULL)
    {
        state->values[adapter][R_HWID][0] = (uint8_t)(model->hardware_id >> 8);
        state->values[adapter][R_HWID][1] = (uint8_t)model->hardware_id;
    }
}

static hw_descriptor_t descriptor_of(const sensor_model_t *model, int variant)
{
    hw_descriptor_t descriptor = { model->sensor_type, model->companion_type, model->coatings[variant],
        model->hardware_id, model->revision };
    return descriptor;
}

static hw_details_t details_of(const sensor_model_t *model, int variant)
{
    hw_details_t details = { model->names[variant], model->width, model->height };
    return details;
}

static const sensor_model_t *find_model(int32_t sensor_type, int32_t product_type)
{
    for (size_t i = 0; i < sizeof(sensor_models) / sizeof(sensor_models[0]); i++)
    {
        if (sensor_models[i].sensor_type == sensor_type || sensor_models[i].product_type == product_type)
        {
            return &sensor_models[i];
        }
    }
    return NULL;
}

/* Logging and the driver struct */

void SetLogCallback(log_callback_t log_callback, int32_t log_level)
{
    global_log_callback = log_callback;
    global_log_level = log_level;
}

sensor_driver_t *CreateSensorDriverStruct(log_callback_t log_callback, const char *hal_library_name)
{
    sensor_driver_t *sensor = calloc(1, sizeof(sensor_driver_t));
    state_t *state = calloc(1, sizeof(state_t));
    if (sensor == NULL || state == NULL)
    {
        free(sensor);
        free(state);
        return NULL;
    }
    state->adapter = -1;
    for (int adapter = 0; adapter < ADAPTER_COUNT; adapter++)
    {
        reset_registers(state, adapter);
    }
    sensor->device_handle.comm_handle = state;
    sensor->device_handle.log_callback = log_callback;
    LOG(sensor, "driver struct created for %s", hal_library_name ? hal_library_name : "(no HAL)");
    return sensor;
}

void DestroySensorDriverStruct(sensor_driver_t *sensor)
{
    if (sensor != NULL)
    {
        free(sensor->connected_sensor);
        free(sensor->device_handle.comm_handle);
        free(sensor);
    }
}

/* The adapters */

int CreateConnectedDeviceList(fpc_device_t **device_list, uint32_t *num_devices, const char *hal_library_name)
{
    if (device_list == NULL || num_devices == NULL)
    {
        return FPC_VALUE_IS_NULL;
    }
    *device_list = malloc(sizeof(fpc_device_t) * ADAPTER_COUNT);
    for (int i = 0; i < ADAPTER_COUNT; i++)
    {
        (*device_list)[i] = adapters[i].device;
    }
    *num_devices = ADAPTER_COUNT;
    LOG(NULL, "%d adapters listed through %s", ADAPTER_COUNT, hal_library_name ? hal_library_name : "(no HAL)");
    return FPC_SUCCESS;
}

int DestroyConnectedDeviceList(fpc_device_t *device_list, uint32_t num_devices, const char *hal_library_name)
{
    (void)num_devices;
    (void)hal_library_name;
    free(device_list);
    return FPC_SUCCESS;
}

static int open_adapter(sensor_driver_t *sensor, int adapter, const char *function)
{
    if (adapter < 0)
    {
        return FPC_DEVICE_NOT_FOUND;
    }
    state_of(sensor)->adapter = adapter;
    sensor->device_handle.device_type = adapters[adapter].device.type;
    log_line(sensor, function, __LINE__, "opened %s", adapters[adapter].device.serial_number);
    return FPC_SUCCESS;
}

static int find_adapter(const char *serial_number, uint32_t location_id)
{
    for (int i = 0; i < ADAPTER_COUNT; i++)
    {
        if (serial_number ? strcmp(serial_number, adapters[i].device.serial_number) == 0
                          : location_id == adapters[i].device.location_id)
        {
            return i;
        }
    }
    return -1;
}

int OpenDevice(sensor_driver_t *sensor, const char *serial_number)
{
    if (sensor == NULL)
    {
        return FPC_SENSORSTRUCT_IS_NULL;
    }
    if (state_of(sensor)->adapter >= 0)
    {
        return FPC_DEVICE_ALREADY_OPEN;
    }
    return open_adapter(sensor, serial_number ? find_adapter(serial_number, 0) : 0, __func__);
}

int OpenDeviceWithGpioConfig(sensor_driver_t *sensor, const char *serial_number, const sapi_gpio_setup_t *gpio_config)
{
    if (gpio_config == NULL)
    {
        return FPC_VALUE_IS_NULL;
    }
    int status = OpenDevice(sensor, serial_number);
    if (status == FPC_SUCCESS)
    {
        sensor->device_handle.gpio_ctrl.direction[0] = gpio_config->red_dir;
        sensor->device_handle.gpio_ctrl.direction[1] = gpio_config->yellow_dir;
        sensor->device_handle.gpio_ctrl.direction[2] = gpio_config->green_dir;
    }
    return status;
}

int OpenDeviceByDeviceInfo(sensor_driver_t *sensor, const fpc_device_t *device_info)
{
    if (sensor == NULL)
    {
        return FPC_SENSORSTRUCT_IS_NULL;
    }
    if (device_info == NULL)
    {
        return FPC_VALUE_IS_NULL;
    }
    if (state_of(sensor)->adapter >= 0)
    {
        return FPC_DEVICE_ALREADY_OPEN;
    }
    return open_adapter(sensor, find_adapter(NULL, device_info->location_id), __func__);
}

int Close(sensor_driver_t *sensor)
{
    CHECK(sensor, 0);
    LOG(sensor, "closed %s", adapters[state_of(sensor)->adapter].device.serial_number);
    free(sensor->connected_sensor);
    sensor->connected_sensor = NULL;
    state_of(sensor)->adapter = -1;
    return FPC_SUCCESS;
}

/* Identifying and connecting the sensor */

int ReadOutSensorType(sensor_driver_t *sensor, uint16_t *hwid, int32_t *sensor_model)
{
    CHECK(sensor, 0);
    const sensor_model_t *model = model_of(sensor);
    *hwid = model ? model->hardware_id : 0;
    *sensor_model = model ? model->sensor_type : SENSOR_TYPE_INVALID;
    return FPC_SUCCESS;
}

int ReadOutCompanionType(sensor_driver_t *sensor, uint16_t *hw_id, int32_t *companion_type)
{
    CHECK(sensor, 0);
    const sensor_model_t *model = model_of(sensor);
    *hw_id = model ? model->companion_hardware_id : 0;
    *companion_type = model ? model->companion_type : COMPANION_UNKNOWN;
    return FPC_SUCCESS;
}

static void select_variant(sensor_driver_t *sensor, int selected)
{
    state_t *state = state_of(sensor);
    const sensor_model_t *model = model_of(sensor);
    int variant = state->possible_variants[selected];
    state->selected = selected;
    sensor->connected_sensor->selected_hardware = descriptor_of(model, variant);
    sensor->connected_sensor->product_configuration.friendly_name = model->names[variant];
}

int ConnectToSensor(sensor_driver_t *sensor, int32_t swing_detection, int32_t coating)
{
    CHECK(sensor, 0);
    state_t *state = state_of(sensor);
    const sensor_model_t *model = model_of(sensor);
    if (model == NULL)
    {
        return FPC_SENSOR_MODEL_UNKNOWN;
    }
    if (swing_detection != FPC_AUTO_DETECT_SWING && swing_detection != model->swing_detection)
    {
        return FPC_DOES_NOT_SUPPORT_THIS_COMPANION_CHIP;
    }
    int count = 0;
    for (int variant = 0; variant < model->variant_count; variant++)
    {
        if (coating == 0 || coating == model->coatings[variant])
        {
            state->possible_variants[count++] = variant;
        }
    }
    if (count == 0)
    {
        return FPC_SENSOR_CONFIGURATION_DOES_NOT_EXIST;
    }

    fpc_sensor_t *connected = calloc(1, sizeof(fpc_sensor_t));
    sensor_info_t info = { model->product_type, model->sensor_type, model->width, model->height };
    connected->sensor_info = info;
    connected->sensor_hardware_id = model->hardware_id;
    connected->companion_hardware_id = model->companion_hardware_id;
    connected->sensor_width = model->width;
    connected->sensor_height = model->height;
    connected->revision = model->revision;
    connected->fab = 1;
    connected->sensor_features.capture_mode = REVISION_1;
    connected->sensor_features.otp_support = model->has_otp ? REVISION_1 : REVISION_NOT_SUPPORTED;
    connected->spi_max_freq = model->spi_max_freq;
    memset(connected->register_revisions, 0xFF, sizeof(connected->register_revisions));
    for (int i = 0; i < REGISTER_COUNT; i++)
    {
        if (has_register(model, i))
        {
            connected->register_revisions[registers[i].address >> 1] = i == R_PXL_CTRL ? model->pxl_ctrl_revision : REVISION_1;
        }
    }
    for (int i = 0; i < count; i++)
    {
        connected->possible_hardware[i] = descriptor_of(model, state->possible_variants[i]);
    }
    free(sensor->connected_sensor);
    sensor->connected_sensor = connected;
    sensor->swing_detection = swing_detection;
    state->possible_count = count;
    state->spi_frequency = model->spi_max_freq;
    select_variant(sensor, 0);
    LOG(sensor, "connected to sensor type %d with %d possible hardware", model->sensor_type, count);
    return FPC_SUCCESS;
}

int GetPossibleHardwareCount(sensor_driver_t *sensor, uint32_t *possible_hardware_count)
{
    CHECK(sensor, 1);
    *possible_hardware_count = (uint32_t)state_of(sensor)->possible_count;
    return FPC_SUCCESS;
}

int GetPossibleHardware(sensor_driver_t *sensor, hw_descriptor_t *possible_hardware_descriptors,
    hw_details_t *possible_hardware_details, uint32_t possible_hardware_count)
{
    CHECK(sensor, 1);
    state_t *state = state_of(sensor);
    if (possible_hardware_count > (uint32_t)state->possible_count)
    {
        return FPC_OUT_OF_BOUNDS;
    }
    for (uint32_t i = 0; i < possible_hardware_count; i++)
    {
        possible_hardware_descriptors[i] = descriptor_of(model_of(sensor), state->possible_variants[i]);
        possible_hardware_details[i] = details_of(model_of(sensor), state->possible_variants[i]);
    }
    return FPC_SUCCESS;
}

/* Selects the first possible hardware that matches each field the caller gave a value. */
int SetSelectedHardware(sensor_driver_t *sensor, const hw_descriptor_t *selected_hardware)
{
    CHECK(sensor, 1);
    const hw_descriptor_t *wanted = selected_hardware;
    for (int i = 0; i < state_of(sensor)->possible_count; i++)
    {
        hw_descriptor_t possible = sensor->connected_sensor->possible_hardware[i];
        if ((!wanted->sensor_type || wanted->sensor_type == possible.sensor_type)
            && (!wanted->companion_type || wanted->companion_type == possible.companion_type)
            && (!wanted->coating || wanted->coating == possible.coating)
            && (!wanted->sensor_hardware_id || wanted->sensor_hardware_id == possible.sensor_hardware_id)
            && (!wanted->sensor_revision || wanted->sensor_revision == possible.sensor_revision))
        {
            select_variant(sensor, i);
            LOG(sensor, "selected hardware with coating %d", possible.coating);
            return FPC_SUCCESS;
        }
    }
    return FPC_SENSOR_CONFIGURATION_DOES_NOT_EXIST;
}

int GetSelectedHardware(sensor_driver_t *sensor, hw_descriptor_t *selected_hardware_descriptor,
    hw_details_t *selected_hardware_details)
{
    CHECK(sensor, 1);
    state_t *state = state_of(sensor);
    *selected_hardware_descriptor = sensor->connected_sensor->selected_hardware;
    *selected_hardware_details = details_of(model_of(sensor), state->possible_variants[state->selected]);
    return FPC_SUCCESS;
}

int IsAnalogSamplingSupported(sensor_driver_t *sensor, uint8_t *is_supported)
{
    CHECK(sensor, 1);
    *is_supported = (uint8_t)model_of(sensor)->has_analog;
    return FPC_SUCCESS;
}

/* Resets and clock */

static int reset(sensor_driver_t *sensor, const char *function)
{
    CHECK(sensor, 0);
    reset_registers(state_of(sensor), state_of(sensor)->adapter);
    log_line(sensor, function, __LINE__, "registers restored to their defaults");
    return FPC_SUCCESS;
}

int HardwareReset(sensor_driver_t *sensor)
{
    return reset(sensor, __func__);
}

int SoftwareReset(sensor_driver_t *sensor)
{
    return reset(sensor, __func__);
}

int RestartSensor(sensor_driver_t *sensor)
{
    return reset(sensor, __func__);
}

int SetSpiFrequency(sensor_driver_t *sensor, uint32_t clock)
{
    CHECK(sensor, 1);
    if (clock == 0 || clock > sensor->connected_sensor->spi_max_freq)
    {
        return FPC_OUT_OF_BOUNDS;
    }
    state_of(sensor)->spi_frequency = clock;
    LOG(sensor, "SPI clock set to %u Hz", clock);
    return FPC_SUCCESS;
}

/* An FpcSpiSpeed selector divides the 30 MHz base clock by the selector plus one. */
int SetSpiSpeed(sensor_driver_t *sensor, int32_t clock)
{
    if (clock < 0 || clock > 0x25)
    {
        return FPC_OUT_OF_BOUNDS;
    }
    return SetSpiFrequency(sensor, 30000000u / (uint32_t)(clock + 1));
}

int CalibrateClock(sensor_driver_t *sensor)
{
    CHECK(sensor, 1);
    LOG(sensor, "clock calibrated at %u Hz", state_of(sensor)->spi_frequency);
    return FPC_SUCCESS;
}

/* Sensor data */

int GetSensorSize(int32_t sensor_type, uint32_t *sensor_width, uint32_t *sensor_height)
{
    const sensor_model_t *model = find_model(sensor_type, -1);
    if (model == NULL)
    {
        return FPC_SENSOR_MODEL_UNKNOWN;
    }
    *sensor_width = model->width;
    *sensor_height = model->height;
    return FPC_SUCCESS;
}

int GetSensorInfoForProduct(int32_t product, sensor_info_t *sensor_info)
{
    const sensor_model_t *model = find_model(-1, product);
    if (model == NULL)
    {
        return FPC_SENSOR_CONFIGURATION_DOES_NOT_EXIST;
    }
    sensor_info_t info = { model->product_type, model->sensor_type, model->width, model->height };
    *sensor_info = info;
    return FPC_SUCCESS;
}

/* Registers */

/* The index of the register at an address in the sensor's file, or -1 where it has none. */
static int find_register(const sensor_model_t *model, uint8_t address)
{
    for (int i = 0; i < REGISTER_COUNT; i++)
    {
        if (registers[i].address == address && has_register(model, i))
        {
            return i;
        }
    }
    return -1;
}

static uint8_t *value_of(sensor_driver_t *sensor, int index)
{
    return state_of(sensor)->values[state_of(sensor)->adapter][index];
}

/* Writes the bytes after the address in reg, then reads r_data_size bytes of that register. */
int WriteReadRegister(sensor_driver_t *sensor, const uint8_t *reg, int reg_size, uint8_t *r_data, int r_data_size)
{
    CHECK(sensor, 1);
    if (reg == NULL || reg_size < 1 || (r_data == NULL && r_data_size > 0))
    {
        return FPC_VALUE_IS_NULL;
    }
    int index = find_register(model_of(sensor), reg[0]);
    int write_size = reg_size - 1;
    if (write_size > 0 && (index < 0 || !(registers[index].access & WRITABLE)))
    {
        return FPC_REGISTER_IS_NOT_WRITABLE;
    }
    if (r_data_size > 0 && (index < 0 || !(registers[index].access & READABLE)))
    {
        return FPC_REGISTER_IS_NOT_READABLE;
    }
    if (index >= 0 && (write_size > registers[index].size || r_data_size > registers[index].size))
    {
        return FPC_OUT_OF_BOUNDS;
    }
    if (write_size > 0)
    {
        memcpy(value_of(sensor, index), reg + 1, (size_t)write_size);
        LOG(sensor, "register 0x%02X written", reg[0]);
    }
    if (r_data_size > 0)
    {
        memcpy(r_data, value_of(sensor, index), (size_t)r_data_size);
    }
    return FPC_SUCCESS;
}

int ReadIrq(sensor_driver_t *sensor, uint8_t *irq)
{
    CHECK(sensor, 1);
    *irq = value_of(sensor, R_IRQ)[0];
    return FPC_SUCCESS;
}

/* Sets bytes of a register the way a setting call does, and logs it under the caller's name. */
static int set_register(sensor_driver_t *sensor, int index, int offset, const uint8_t *bytes, int count, const char *function)
{
    CHECK(sensor, 1);
    memcpy(value_of(sensor, index) + offset, bytes, (size_t)count);
    log_line(sensor, function, __LINE__, "register 0x%02X set", registers[index].address);
    return FPC_SUCCESS;
}

int SetAdcShiftGain(sensor_driver_t *sensor, uint8_t shift, uint8_t gain)
{
    uint8_t bytes[] = { shift, gain };
    return set_register(sensor, R_ADC, 0, bytes, 2, __func__);
}

int GetAdcShiftGain(sensor_driver_t *sensor, uint8_t *shift, uint8_t *gain)
{
    CHECK(sensor, 1);
    *shift = value_of(sensor, R_ADC)[0];
    *gain = value_of(sensor, R_ADC)[1];
    return FPC_SUCCESS;
}

int SetCaptureMode(sensor_driver_t *sensor, int32_t sampling_mode, int32_t down_sampling)
{
    uint8_t bytes[] = { (uint8_t)sampling_mode, (uint8_t)down_sampling };
    return set_register(sensor, R_CAPTURE_MODE, 0, bytes, 2, __func__);
}

int SetImageType(sensor_driver_t *sensor, int32_t image_type)
{
    if (image_type < 1 || image_type > 5)
    {
        return FPC_IMAGE_TYPE_NOT_SUPPORTED;
    }
    uint8_t bytes[] = { (uint8_t)image_type };
    return set_register(sensor, R_IMAGE_TYPE, 0, bytes, 1, __func__);
}

int SetPxlCtrl(sensor_driver_t *sensor, pxl_ctrl_t pxl_ctrl)
{
    return set_register(sensor, R_PXL_CTRL, 0, (const uint8_t *)&pxl_ctrl, sizeof(pxl_ctrl), __func__);
}

int GetPxlCtrl(sensor_driver_t *sensor, pxl_ctrl_t *pxl_ctrl)
{
    CHECK(sensor, 1);
    memcpy(pxl_ctrl, value_of(sensor, R_PXL_CTRL), sizeof(*pxl_ctrl));
    return FPC_SUCCESS;
}

/* The checkerboard register holds 1 for the normal vector and 2 for the inverted one. */
int SetCheckerboardVector(sensor_driver_t *sensor, uint8_t inverted_checkerboard)
{
    uint8_t bytes[] = { inverted_checkerboard ? 2 : 1 };
    return set_register(sensor, R_CHECKERBOARD, 0, bytes, 1, __func__);
}

int SetCheckerboardVectorForActiveCurrent(sensor_driver_t *sensor, uint8_t inverted_checkerboard)
{
    uint8_t bytes[] = { inverted_checkerboard ? 2 : 1 };
    return set_register(sensor, R_CHECKERBOARD, 1, bytes, 1, __func__);
}

/* The table holds the profiles A to E. */
int ApplyPixelCalibrationProfile(sensor_driver_t *sensor, int32_t calibration_profile)
{
    if (calibration_profile < 0 || calibration_profile > 4)
    {
        return FPC_PIXEL_SETTING_NOT_FOUND_IN_TABLE;
    }
    uint8_t bytes[] = { (uint8_t)calibration_profile, 0 };
    return set_register(sensor, R_PIXEL_CALIBRATION, 0, bytes, 2, __func__);
}

int SetPixelCalibrationVectors(sensor_driver_t *sensor)
{
    CHECK(sensor, 1);
    if (value_of(sensor, R_PIXEL_CALIBRATION)[0] == 0xFF)
    {
        return FPC_NO_PIXEL_CALIBRATION_VECTORS_DEFINED;
    }
    uint8_t bytes[] = { 1 };
    return set_register(sensor, R_PIXEL_CALIBRATION, 1, bytes, 1, __func__);
}

/* Analog input i reads zone i of the finger. */
int ReadAnalogSample(sensor_driver_t *sensor, uint32_t input_index, uint8_t *value)
{
    CHECK(sensor, 1);
    if (!model_of(sensor)->has_analog)
    {
        return FPC_NOT_SUPPORTED;
    }
    if (input_index >= ZONE_COUNT)
    {
        return FPC_OUT_OF_BOUNDS;
    }
    *value = (value_of(sensor, R_FINGER)[0] >> input_index) & 1 ? 200 : 20;
    return FPC_SUCCESS;
}

/* Register dumps: one record per readable register, a length byte (1 + size), the address, then
   the value bytes. */

static uint32_t dump_registers(sensor_driver_t *sensor, uint8_t *dump)
{
    uint32_t length = 0;
    for (int i = 0; i < REGISTER_COUNT; i++)
    {
        if (has_register(model_of(sensor), i) && (registers[i].access & READABLE))
        {
            if (dump != NULL)
            {
                dump[length] = (uint8_t)(1 + registers[i].size);
                dump[length + 1] = registers[i].address;
                memcpy(dump + length + 2, value_of(sensor, i), registers[i].size);
            }
            length += 2u + registers[i].size;
        }
    }
    return length;
}

/* The record of an address in a dump, or NULL where the dump has none or runs past its end. */
static const uint8_t *find_record(const uint8_t *dump, uint32_t length, uint8_t address)
{
    for (uint32_t i = 0; i + 1 < length && i + 1 + dump[i] <= length; i += 1u + dump[i])
    {
        if (dump[i + 1] == address)
        {
            return dump + i;
        }
    }
    return NULL;
}

/* The records of the second dump whose register is missing from the first or holds another value. */
static int diff_dumps(const uint8_t *first, uint32_t first_length, const uint8_t *second, uint32_t second_length,
    uint8_t *changed, uint32_t changed_max_length, uint32_t *changed_length)
{
    if ((first == NULL && first_length > 0) || second == NULL || changed == NULL || changed_length == NULL)
    {
        return FPC_VALUE_IS_NULL;
    }
    *changed_length = 0;
    for (uint32_t i = 0; i < second_length; i += 1u + second[i])
    {
        uint32_t record_length = 1u + second[i];
        if (second[i] == 0 || i + record_length > second_length)
        {
            return FPC_OUT_OF_BOUNDS;
        }
        const uint8_t *old = find_record(first, first_length, second[i + 1]);
        if (old == NULL || memcmp(old, second + i, record_length) != 0)
        {
            if (*changed_length + record_length > changed_max_length)
            {
                return FPC_OUT_OF_BOUNDS;
            }
            memcpy(changed + *changed_length, second + i, record_length);
            *changed_length += record_length;
        }
    }
    return FPC_SUCCESS;
}

int GetRegisterDumpMaxLength(sensor_driver_t *sensor, uint32_t *register_dump_max_length)
{
    CHECK(sensor, 1);
    *register_dump_max_length = dump_registers(sensor, NULL);
    return FPC_SUCCESS;
}

int DumpRegisters(sensor_driver_t *sensor, uint8_t *register_dump, uint32_t register_dump_max_length,
    uint32_t *register_dump_length)
{
    CHECK(sensor, 1);
    if (register_dump_max_length < dump_registers(sensor, NULL))
    {
        return FPC_OUT_OF_BOUNDS;
    }
    *register_dump_length = dump_registers(sensor, register_dump);
    return FPC_SUCCESS;
}

int DumpChangedRegisters(sensor_driver_t *sensor, const uint8_t *first_register_dump, uint32_t first_register_dump_length,
    uint8_t *changed_register_dump, uint32_t changed_register_dump_max_length, uint32_t *changed_register_dump_length)
{
    CHECK(sensor, 1);
    uint8_t current[REGISTER_COUNT * 10];
    uint32_t current_length = dump_registers(sensor, current);
    return diff_dumps(first_register_dump, first_register_dump_length, current, current_length,
        changed_register_dump, changed_register_dump_max_length, changed_register_dump_length);
}

int DiffRegisterDumps(const uint8_t *first_register_dump, uint32_t first_register_dump_length,
    const uint8_t *second_register_dump, uint32_t second_register_dump_length, uint8_t *changed_register_dump,
    uint32_t changed_register_dump_max_length, uint32_t *changed_register_dump_length)
{
    return diff_dumps(first_register_dump, first_register_dump_length, second_register_dump, second_register_dump_length,
        changed_register_dump, changed_register_dump_max_length, changed_register_dump_length);
}

/* Images */

fpc_image_t *CreateFpcImage(uint32_t width, uint32_t height)
{
    fpc_image_t *image = calloc(1, sizeof(fpc_image_t));
    if (image != NULL)
    {
        image->width = width;
        image->height = height;
        image->pixels = calloc((size_t)width * height, 1);
        if (image->pixels == NULL)
        {
            free(image);
            return NULL;
        }
    }
    return image;
}

int DestroyFpcImage(fpc_image_t *fpc_image)
{
    if (fpc_image == NULL)
    {
        return FPC_IMAGE_IS_NULL;
    }
    free(fpc_image->pixels);
    free(fpc_image);
    return FPC_SUCCESS;
}

int RotateImageClockWise(fpc_image_t *fpc_image)
{
    if (fpc_image == NULL)
    {
        return FPC_IMAGE_IS_NULL;
    }
    uint32_t width = fpc_image->width;
    uint32_t height = fpc_image->height;
    uint8_t *rotated = malloc((size_t)width * height);
    if (rotated == NULL)
    {
        return FPC_MALLOC_FAIL;
    }
    for (uint32_t y = 0; y < height; y++)
    {
        for (uint32_t x = 0; x < width; x++)
        {
            rotated[x * height + (height - 1 - y)] = fpc_image->pixels[y * width + x];
        }
    }
    free(fpc_image->pixels);
    fpc_image->pixels = rotated;
    fpc_image->width = height;
    fpc_image->height = width;
    return FPC_SUCCESS;
}

/* Fills the image from the image type and the finger, then applies ADC shift and gain, pixel gain
   and DAC offset; with the default settings (shift 0, gain 4, pixel gain 8) a pixel keeps its
   value. The finger's zones lie in two rows of four over the image. */
static void capture(sensor_driver_t *sensor, fpc_image_t *image)
{
    const uint8_t *adc = value_of(sensor, R_ADC);
    const uint8_t *pxl_ctrl = value_of(sensor, R_PXL_CTRL);
    uint8_t image_type = value_of(sensor, R_IMAGE_TYPE)[0];
    uint8_t finger = value_of(sensor, R_FINGER)[0];
    for (uint32_t y = 0; y < image->height; y++)
    {
        for (uint32_t x = 0; x < image->width; x++)
        {
            int chess = (x + y) % 2 ? 255 : 0;
            int zone = (int)(y * 2 / image->height * 4 + x * 4 / image->width);
            int value = image_type == SAPI_IMAGE_TEST_CHESS ? chess
                : image_type == SAPI_IMAGE_TEST_CHESS_INV ? 255 - chess
                : image_type == SAPI_IMAGE_TEST_WHITE ? 255
                : image_type == SAPI_IMAGE_TEST_BLACK ? 0
                : (finger >> zone) & 1 ? ((x + y) / 3 % 2 ? 60 : 180) /* ridges */
                : 230; /* background */
            value = (value * adc[1] * pxl_ctrl[2] / 32) >> (adc[0] < 8 ? adc[0] : 8);
            value -= pxl_ctrl[0] ? pxl_ctrl[1] : 0;
            image->pixels[y * image->width + x] = (uint8_t)(value < 0 ? 0 : value > 255 ? 255 : value);
        }
    }
    value_of(sensor, R_IRQ)[0] |= IRQ_IMAGE_READY;
}

int CaptureSingleFrame(sensor_driver_t *sensor, fpc_image_t *img)
{
    CHECK(sensor, 1);
    if (img == NULL)
    {
        return FPC_IMAGE_IS_NULL;
    }
    capture(sensor, img);
    LOG(sensor, "captured %u x %u", img->width, img->height);
    return FPC_SUCCESS;
}

/* The finger */

static int covered_zones(sensor_driver_t *sensor)
{
    return __builtin_popcount(*(volatile uint8_t *)value_of(sensor, R_FINGER));
}

/* The analog reading of plate p, which lies over zones 2p and 2p + 1. */
static int plate_reading(sensor_driver_t *sensor, int plate)
{
    uint8_t finger = *(volatile uint8_t *)value_of(sensor, R_FINGER);
    return (((finger >> (2 * plate)) & 1 ? 200 : 20) + ((finger >> (2 * plate + 1)) & 1 ? 200 : 20)) / 2;
}

/* The plates whose reading lies above their calibration value plus the detect margin. */
static int detected_plates(sensor_driver_t *sensor, const analog_calibration_t *calibration)
{
    int plates = 0;
    for (int plate = 0; plate < 4; plate++)
    {
        if (plate_reading(sensor, plate) > calibration->plate[3 - plate] + 60)
        {
            plates |= 1 << plate;
        }
    }
    return plates;
}

/* Polls the finger and the abort flag every millisecond until at least zones zones are covered,
   or, with a calibration, until a plate detects the finger; a timeout of 0 never passes. */
static int wait_for_finger(sensor_driver_t *sensor, int zones, const analog_calibration_t *calibration,
    const uint8_t *abort, uint32_t time_out_milliseconds)
{
    struct timespec start, now, pause = { 0, 1000000 };
    clock_gettime(CLOCK_MONOTONIC, &start);
    while (calibration ? detected_plates(sensor, calibration) == 0 : covered_zones(sensor) < zones)
    {
        if (abort != NULL && *(volatile const uint8_t *)abort)
        {
            return FPC_ABORTED;
        }
        clock_gettime(CLOCK_MONOTONIC, &now);
        if (time_out_milliseconds != 0
            && (now.tv_sec - start.tv_sec) * 1000 + (now.tv_nsec - start.tv_nsec) / 1000000 >= time_out_milliseconds)
        {
            return FPC_FINGERDETECT_TIMEOUT;
        }
        nanosleep(&pause, NULL);
    }
    value_of(sensor, R_IRQ)[0] |= IRQ_FINGER_DOWN;
    return FPC_SUCCESS;
}

int IsFingerDetectZonesCovered(sensor_driver_t *sensor, uint32_t number_of_zones, uint8_t *result)
{
    CHECK(sensor, 1);
    if (number_of_zones > ZONE_COUNT)
    {
        return FPC_OUT_OF_BOUNDS;
    }
    *result = covered_zones(sensor) >= (int)number_of_zones;
    return FPC_SUCCESS;
}

int WaitForFingerDetect(sensor_driver_t *sensor, int32_t requested_area, const uint8_t *aborted,
    uint16_t *finger_present_status, uint32_t time_out_milliseconds)
{
    CHECK(sensor, 1);
    if (requested_area < 1 || requested_area > ZONE_COUNT)
    {
        return FPC_REQUESTED_AREA_SIZE_IS_INCORRECT;
    }
    int status = wait_for_finger(sensor, requested_area, NULL, aborted, time_out_milliseconds);
    if (status == FPC_SUCCESS)
    {
        *finger_present_status = value_of(sensor, R_FINGER)[0];
        LOG(sensor, "finger detected on zones 0x%02X", *finger_present_status);
    }
    return status;
}

int WaitAndCaptureImage(sensor_driver_t *sensor, fpc_image_t *fpc_image, const uint8_t *abort, uint32_t time_out_milliseconds)
{
    CHECK(sensor, 1);
    if (fpc_image == NULL)
    {
        return FPC_IMAGE_IS_NULL;
    }
    int status = wait_for_finger(sensor, 1, NULL, abort, time_out_milliseconds);
    if (status == FPC_SUCCESS)
    {
        capture(sensor, fpc_image);
        LOG(sensor, "finger detected, captured %u x %u", fpc_image->width, fpc_image->height);
    }
    return status;
}

/* Calibrates each plate to its reading now, and keeps the calibration in register 172. */
int AnalogFingerDetectCalibration(sensor_driver_t *sensor, analog_calibration_t *calibration_values,
    analog_reference_t *reference)
{
    CHECK(sensor, 1);
    if (!model_of(sensor)->has_analog)
    {
        return FPC_NOT_SUPPORTED;
    }
    for (int plate = 0; plate < 4; plate++)
    {
        int reading = plate_reading(sensor, plate);
        calibration_values->plate[3 - plate] = (uint8_t)reading;
        reference->plate[3 - plate].enabled = 1;
        reference->plate[3 - plate].threshold = (uint8_t)(reading + 60 > 255 ? 255 : reading + 60);
    }
    return set_register(sensor, R_ANALOG_FINGER_DETECT, 0, calibration_values->plate, 4, __func__);
}

int WaitForAnalogFingerDetect(sensor_driver_t *sensor, const uint8_t *abort,
    const analog_calibration_t *finger_detect_calibration_values, uint16_t *fngr_present_status)
{
    CHECK(sensor, 1);
    if (!model_of(sensor)->has_analog)
    {
        return FPC_NOT_SUPPORTED;
    }
    int status = wait_for_finger(sensor, 0, finger_detect_calibration_values, abort, 0);
    if (status == FPC_SUCCESS)
    {
        *fngr_present_status = (uint16_t)detected_plates(sensor, finger_detect_calibration_values);
        LOG(sensor, "finger detected on plates 0x%X", *fngr_present_status);
    }
    return status;
}

/* OTP: 32 bytes that a write can only set, in four sections. Each section's fields are packed
   bit by bit into its bytes, each field offset by a bias that makes its lowest value 0. */

enum { OTP_WAFER, OTP_PACKAGE, OTP_MODULE, OTP_VENDOR };
enum { OTP_SUPPORTED_VERSION = 1, OTP_MARKED_AS_WRITTEN = 2, OTP_VENDOR_RESERVED = 4 };

static const struct
{
    uint8_t offset;
    uint8_t size;
} otp_sections[4] = { { 0, 12 }, { 12, 7 }, { 19, 5 }, { 24, 8 } };

/* A field of a native section struct: a byte, a signed byte or short, a year (0 for none, else
   held as year - 1999) or a lot id of six 7-bit characters. */
enum { FIELD_U8, FIELD_S8, FIELD_S16, FIELD_YEAR, FIELD_LOT };

typedef struct
{
    size_t offset;
    int type;
    int bits;
    int bias;
} otp_field_t;

static const otp_field_t wafer_fields[] =
{
    { offsetof(otp_wafer_section_t, lot_id), FIELD_LOT, 7, 0 },
    { offsetof(otp_wafer_section_t, x_coordinate), FIELD_S16, 9, 128 },
    { offsetof(otp_wafer_section_t, y_coordinate), FIELD_S16, 9, 128 },
    { offsetof(otp_wafer_section_t, id), FIELD_U8, 5, 0 },
    { offsetof(otp_wafer_section_t, clock_trim_osc_hi), FIELD_S8, 5, 16 },
    { offsetof(otp_wafer_section_t, clock_trim_osc_lo), FIELD_S8, 5, 16 },
    { offsetof(otp_wafer_section_t, date_year), FIELD_YEAR, 8, 0 },
    { offsetof(otp_wafer_section_t, date_month), FIELD_U8, 4, 0 },
    { offsetof(otp_wafer_section_t, date_day), FIELD_U8, 5, 0 }
};

static const otp_field_t package_v1_fields[] =
{
    { offsetof(otp_package_section_v1_t, lot_id_companion_chip_tsmc), FIELD_LOT, 7, 0 },
    { offsetof(otp_package_section_v1_t, clock_trim_osc_companion_chip), FIELD_S8, 4, 8 },
    { offsetof(otp_package_section_v1_t, design_version_number), FIELD_U8, 8, 0 }
};

static const otp_field_t package_v2_fields[] =
{
    { offsetof(otp_package_section_v2_t, vendor), FIELD_U8, 7, 0 },
    { offsetof(otp_package_section_v2_t, test_result), FIELD_U8, 1, 0 },
    { offsetof(otp_package_section_v2_t, fpc_design_version_number), FIELD_U8, 8, 0 }
};

/* Package V3 and module V1 */
static const otp_field_t dated_fields[] =
{
    { offsetof(otp_dated_section_t, vendor), FIELD_U8, 7, 0 },
    { offsetof(otp_dated_section_t, test_result), FIELD_U8, 1, 0 },
    { offsetof(otp_dated_section_t, fpc_design_version_number), FIELD_U8, 8, 0 },
    { offsetof(otp_dated_section_t, date_year), FIELD_YEAR, 8, 0 },
    { offsetof(otp_dated_section_t, date_month), FIELD_U8, 4, 0 },
    { offsetof(otp_dated_section_t, date_day), FIELD_U8, 5, 0 }
};

static const otp_field_t module_v2_fields[] =
{
    { offsetof(otp_module_section_v2_t, vendor), FIELD_U8, 7, 0 },
    { offsetof(otp_module_section_v2_t, test_result), FIELD_U8, 1, 0 },
    { offsetof(otp_module_section_v2_t, fpc_product_variant), FIELD_U8, 5, 0 },
    { offsetof(otp_module_section_v2_t, fpc_design_version_number), FIELD_U8, 5, 0 },
    { offsetof(otp_module_section_v2_t, external_sensor_available), FIELD_U8, 1, 0 },
    { offsetof(otp_module_section_v2_t, date_year), FIELD_YEAR, 8, 0 },
    { offsetof(otp_module_section_v2_t, date_month), FIELD_U8, 4, 0 },
    { offsetof(otp_module_section_v2_t, date_day), FIELD_U8, 5, 0 }
};

#define FIELDS(fields) fields, (int)(sizeof(fields) / sizeof(fields[0]))

static void put_bits(uint8_t *data, int *position, int count, uint32_t value)
{
    for (int i = 0; i < count; i++, (*position)++)
    {
        if ((value >> i) & 1)
        {
            data[*position / 8] |= (uint8_t)(1 << (*position % 8));
        }
    }
}

static uint32_t get_bits(const uint8_t *data, int *position, int count)
{
    uint32_t value = 0;
    for (int i = 0; i < count; i++, (*position)++)
    {
        value |= (uint32_t)((data[*position / 8] >> (*position % 8)) & 1) << i;
    }
    return value;
}

static void encode(const otp_field_t *fields, int count, const uint8_t *section, uint8_t *data)
{
    int position = 0;
    for (int i = 0; i < count; i++)
    {
        const uint8_t *field = section + fields[i].offset;
        if (fields[i].type == FIELD_LOT)
        {
            for (int c = 0; c < 6; c++)
            {
                put_bits(data, &position, 7, field[c]);
            }
            continue;
        }
        int16_t s16 = 0;
        uint16_t year = 0;
        memcpy(fields[i].type == FIELD_S16 ? (void *)&s16 : (void *)&year, field, fields[i].type >= FIELD_S16 ? 2 : 0);
        int value = fields[i].type == FIELD_U8 ? field[0]
            : fields[i].type == FIELD_S8 ? (int8_t)field[0]
            : fields[i].type == FIELD_S16 ? s16
            : year == 0 ? 0 : year - 1999;
        put_bits(data, &position, fields[i].bits, (uint32_t)(value + fields[i].bias));
    }
}

static void decode(const otp_field_t *fields, int count, const uint8_t *data, uint8_t *section)
{
    int position = 0;
    for (int i = 0; i < count; i++)
    {
        uint8_t *field = section + fields[i].offset;
        if (fields[i].type == FIELD_LOT)
        {
            for (int c = 0; c < 6; c++)
            {
                field[c] = (uint8_t)get_bits(data, &position, 7);
            }
            field[6] = 0;
            continue;
        }
        int value = (int)get_bits(data, &position, fields[i].bits) - fields[i].bias;
        int16_t s16 = (int16_t)value;
        uint16_t year = (uint16_t)(value == 0 ? 0 : value + 1999);
        if (fields[i].type == FIELD_S16 || fields[i].type == FIELD_YEAR)
        {
            memcpy(field, fields[i].type == FIELD_S16 ? (void *)&s16 : (void *)&year, 2);
        }
        else
        {
            field[0] = (uint8_t)value;
        }
    }
}

/* The OTP of the connected sensor, or NULL where it has none. */
static uint8_t *otp_of(sensor_driver_t *sensor)
{
    return model_of(sensor)->has_otp ? state_of(sensor)->otp[state_of(sensor)->adapter] : NULL;
}

static int write_section(sensor_driver_t *sensor, int section, uint8_t version, const otp_field_t *fields, int count,
    const void *native, const char *function)
{
    CHECK(sensor, 1);
    uint8_t *otp = otp_of(sensor);
    uint8_t *otp_version = &state_of(sensor)->otp_versions[state_of(sensor)->adapter][section];
    if (otp == NULL)
    {
        return FPC_NOT_SUPPORTED;
    }
    if (native == NULL && count > 0)
    {
        return FPC_VALUE_IS_NULL;
    }
    if (*otp_version != 0)
    {
        return FPC_OTP_DRIVER_WRITE_FAILED;
    }
    if (section == OTP_VENDOR)
    {
        const otp_vendor_section_t *vendor = native;
        if (vendor->length > otp_sections[OTP_VENDOR].size)
        {
            return FPC_OTP_DRIVER_INVALID_BUFFER_SIZE;
        }
        memcpy(otp + otp_sections[OTP_VENDOR].offset, vendor->data, vendor->length);
    }
    else
    {
        encode(fields, count, native, otp + otp_sections[section].offset);
    }
    *otp_version = version;
    log_line(sensor, function, __LINE__, "OTP section at offset %d written", otp_sections[section].offset);
    return FPC_SUCCESS;
}

int ReadOtp(sensor_driver_t *sensor, otp_info_t *info)
{
    CHECK(sensor, 1);
    uint8_t *otp = otp_of(sensor);
    if (otp == NULL)
    {
        return FPC_NOT_SUPPORTED;
    }
    memset(info, 0, sizeof(*info));
    memcpy(info->data, otp, OTP_SIZE);
    for (int section = 0; section < 4; section++)
    {
        uint8_t version = state_of(sensor)->otp_versions[state_of(sensor)->adapter][section];
        info->sections[section].version = version;
        info->sections[section].offset = otp_sections[section].offset;
        info->sections[section].size = otp_sections[section].size;
        info->sections[section].flags = (version ? OTP_SUPPORTED_VERSION | OTP_MARKED_AS_WRITTEN : 0)
            | (section == OTP_VENDOR ? OTP_VENDOR_RESERVED : 0);
    }
    return FPC_SUCCESS;
}

int WriteOtpWaferSectionV1(sensor_driver_t *sensor, const otp_wafer_section_t *section)
{
    return write_section(sensor, OTP_WAFER, 1, FIELDS(wafer_fields), section, __func__);
}

int WriteOtpWaferSectionV2(sensor_driver_t *sensor, const otp_wafer_section_t *section)
{
    return write_section(sensor, OTP_WAFER, 2, FIELDS(wafer_fields), section, __func__);
}

/* Version 63 carries no fields. */
int WriteOtpWaferSectionV63(sensor_driver_t *sensor)
{
    return write_section(sensor, OTP_WAFER, 63, NULL, 0, NULL, __func__);
}

int WriteOtpPackageSectionV1(sensor_driver_t *sensor, const otp_package_section_v1_t *section)
{
    return write_section(sensor, OTP_PACKAGE, 1, FIELDS(package_v1_fields), section, __func__);
}

int WriteOtpPackageSectionV2(sensor_driver_t *sensor, const otp_package_section_v2_t *section)
{
    return write_section(sensor, OTP_PACKAGE, 2, FIELDS(package_v2_fields), section, __func__);
}

int WriteOtpPackageSectionV3(sensor_driver_t *sensor, const otp_dated_section_t *section)
{
    return write_section(sensor, OTP_PACKAGE, 3, FIELDS(dated_fields), section, __func__);
}

int WriteOtpModuleSectionV1(sensor_driver_t *sensor, const otp_dated_section_t *section)
{
    return write_section(sensor, OTP_MODULE, 1, FIELDS(dated_fields), section, __func__);
}

int WriteOtpModuleSectionV2(sensor_driver_t *sensor, const otp_module_section_v2_t *section)
{
    return write_section(sensor, OTP_MODULE, 2, FIELDS(module_v2_fields), section, __func__);
}

int WriteOtpVendorSection(sensor_driver_t *sensor, const otp_vendor_section_t *section)
{
    return write_section(sensor, OTP_VENDOR, 1, NULL, 0, section, __func__);
}

/* Decodes a section from the data and the section's offset in the info handed in. */
static int decode_section(const otp_info_t *info, int section, const otp_field_t *fields, int count, void *native)
{
    if (info == NULL || native == NULL)
    {
        return FPC_VALUE_IS_NULL;
    }
    decode(fields, count, info->data + info->sections[section].offset, native);
    return FPC_SUCCESS;
}

int DecodeOtpWaferSection(const otp_info_t *info, otp_wafer_section_t *wafer)
{
    return decode_section(info, OTP_WAFER, FIELDS(wafer_fields), wafer);
}

int DecodeOtpPackageSectionV1(const otp_info_t *info, otp_package_section_v1_t *package)
{
    return decode_section(info, OTP_PACKAGE, FIELDS(package_v1_fields), package);
}

int DecodeOtpPackageSectionV2(const otp_info_t *info, otp_package_section_v2_t *package)
{
    return decode_section(info, OTP_PACKAGE, FIELDS(package_v2_fields), package);
}

int DecodeOtpPackageSectionV3(const otp_info_t *info, otp_dated_section_t *package)
{
    return decode_section(info, OTP_PACKAGE, FIELDS(dated_fields), package);
}

int DecodeOtpModuleSectionV1(const otp_info_t *info, otp_dated_section_t *module)
{
    return decode_section(info, OTP_MODULE, FIELDS(dated_fields), module);
}

int DecodeOtpModuleSectionV2(const otp_info_t *info, otp_module_section_v2_t *module)
{
    return decode_section(info, OTP_MODULE, FIELDS(module_v2_fields), module);
}

/* The sensor id: lot id, wafer id and x and y coordinates of the wafer section. With no buffer
   it gives the size the id needs, its terminating zero included. */
int GetSensorId(sensor_driver_t *sensor, char *id_buffer, uint32_t *id_buffer_size)
{
    CHECK(sensor, 1);
    uint8_t *otp = otp_of(sensor);
    if (otp == NULL)
    {
        return FPC_NOT_SUPPORTED;
    }
    uint8_t version = state_of(sensor)->otp_versions[state_of(sensor)->adapter][OTP_WAFER];
    if (version != 1 && version != 2)
    {
        return FPC_OTP_WAFER_SECTION_EMPTY;
    }
    otp_wafer_section_t wafer;
    decode(FIELDS(wafer_fields), otp + otp_sections[OTP_WAFER].offset, (uint8_t *)&wafer);
    char id[32];
    int length = snprintf(id, sizeof(id), "%s-W%02u-X%d-Y%d", wafer.lot_id, wafer.id, wafer.x_coordinate, wafer.y_coordinate);
    *id_buffer_size = (uint32_t)length + 1;
    if (id_buffer != NULL)
    {
        memcpy(id_buffer, id, (size_t)length + 1);
    }
    return FPC_SUCCESS;
}
