/*
 * Builds a SensorApiErrorInformation from a caught SensorApiException, holding a detail string for
 * logs, a message for the user and a port-open flag. The detail string has the same form for every
 * status. The message and the flag come from a switch on Status, and any status not listed falls
 * to a generic message that names the command. The flag is false in every branch except
 * FPC_SENSOR_MODEL_UNKNOWN.
 */
using SensorApiNet.Model.Interface;
using SensorApiNet.Data;
using SensorApiNet.Enums;
using SensorApiNet.Exception;

namespace SensorApiNet.Model
{
    /// <summary>
    /// Maps a SensorApiException status to a user message and to whether the device port likely
    /// stayed open.
    /// </summary>
    public class SensorApiExceptionInterpreter : ISensorApiExceptionInterpreter
    {
        public SensorApiErrorInformation CreateErrorInformation(SensorApiException sapiException)
        {
            // Built before the switch, so the log side always gets the full exception text plus
            // command and status, whatever the user message says.
            var errorDetails = $"SensorApiException: {sapiException} Command: {sapiException.Command} Status: {sapiException.Status}";

            // Declared without a value: every branch must set both, and the compiler rejects a new
            // case that forgets either one once they are used at the return.
            string errorMessage;
            bool portIsLikelyOpened;
            switch (sapiException.Status)
            {
                case FpcStatus.FPC_DEVICE_NOT_FOUND:
                    errorMessage = "Device not found, try connect the device again and start test." ;
                    portIsLikelyOpened = false;
                    break;
                case FpcStatus.FPC_DEVICE_NOT_OPENED:
                    errorMessage = "Can not open the device, closing the device now, please try again.";
                    portIsLikelyOpened = false;
                    break;
                case FpcStatus.FPC_IO_ERROR:
                    errorMessage = $"Can not communicate with the device. This could mean it have been disconnected: ";
                    portIsLikelyOpened = false;
                    break;
                // Only an unknown sensor model leaves the port likely open, since the link to the
                // device works but the sensor does not answer as expected.
                case FpcStatus.FPC_SENSOR_MODEL_UNKNOWN:
                    errorMessage = $"Can not communicate with the sensor. Check that a sensor is properly connected to the device: ";
                    portIsLikelyOpened = true;
                    break;
                case FpcStatus.FPC_WRITE_TIMEOUT:
                    errorMessage = $"Can not communicate with the device, check that the device is connected.";
                    portIsLikelyOpened = false;
                    break;
				case FpcStatus.FPC_FINGERDETECT_TIMEOUT:
                    errorMessage = "Finger detect timeout, finger detect not triggered";
                    portIsLikelyOpened = false;
                    break;
                case FpcStatus.FPC_IRQ_PIN_ALWAYS_LOW:
                    errorMessage = "IRQ pin is likely stuck on low, check hardware.";
                    portIsLikelyOpened = false;
                    break;
                // Covers FPC_SUCCESS and any status not listed above; for a command "OpenDevice"
                // the message reads "Error communicate with sensor, OpenDevice (<status name>, see
                // log for detailed information)".
                default:
                    errorMessage = $"Error communicate with sensor, {sapiException.Command} " +
                                   $"({sapiException.Status}, see log for detailed information)";
                    portIsLikelyOpened = false;
                    break;
            }

            return new SensorApiErrorInformation(errorDetails, errorMessage, portIsLikelyOpened);
        }
    }
}
