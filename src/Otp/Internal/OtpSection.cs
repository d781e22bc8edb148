/*
 * Shared base for all writable OTP sections; it carries no data itself. It gives subclasses
 * inclusive range checks that throw InvalidFieldException with the value, the limits and the
 * calling property's name.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using SensorApiNet.Otp.Interface;


namespace SensorApiNet.Otp.Internal
{
    internal class OtpSection : IOtpSection
    {
        protected void VerifyField<T>(T value, T min, T max, [CallerMemberName]string name = "") where T : IComparable<T>
        {
            // Both bounds are inclusive: VerifyField(12, 0, 12) passes, while 13 throws.
            if (Comparer<T>.Default.Compare(value, min) < 0)
            {
                throw new InvalidFieldException<T>(value, min, max, name);
            }
            
            if (Comparer<T>.Default.Compare(value, max) > 0)
            {
                throw new InvalidFieldException<T>(value, min, max, name);
            }
        }

        protected void VerifyYear(int value, int min, int max, [CallerMemberName]string name = "")
        {
            // Zero bypasses the range check, so a year can be left unset.
            if (value == 0)
            {
                return;
            }

            VerifyField(value, min, max, name);
        }
    }
}
