/*
 * Turns a sensor API exception into error information with a developer text, a user text and a
 * port-open hint.
 */
using SensorApiNet.Data;
using SensorApiNet.Exception;

namespace SensorApiNet.Model.Interface
{
    public interface ISensorApiExceptionInterpreter
    {
        SensorApiErrorInformation CreateErrorInformation(SensorApiException sapiException);
    }
}
