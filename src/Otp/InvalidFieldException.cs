/*
 * Range error whose message reads like "Gain is out of range (value: 9, min: 0 max: 5)".
 */
using System;

namespace SensorApiNet.Otp
{
    public class InvalidFieldException<T> : System.Exception
    {
        public InvalidFieldException(T value, T min, T max, string name)
            : base(String.Format("{0} is out of range (value: {1}, min: {2} max: {3})", name, value, min, max))
        {
        }
    }
}
