/*
 * Reads packed fields back out of a BigInteger key by shifting it right to each field's start bit
 * and masking to its width; each method stands alone and shares no state.
 */
using TorleZa.JaModel;
using System;

namespace JaSyncProviderServices.Extensions
{
    public static class AppKeyExtension
    {
        /// <summary>
        /// Key layout: bits 0-31 patient, 32 emergency, 33-40 doctor, 41-48 chair, and from 49
        /// upward the appointment DateTime ticks.
        /// </summary>
        public static byte CyvelixDoctorIdFromKey(this System.Numerics.BigInteger key)
        {
            // Masking with 255 keeps eight bits, so a key built with doctor 5 at bit 33 gives back
            // 5.
            return (byte)((key >> 33) & 255);
        }

        public static uint CyvelixPatientIdFromKey(this System.Numerics.BigInteger key)
        {
            return (uint)(key & 0xFFFFFFFF);
        }

        public static bool CyvelixIsEmergencyFromKey(this System.Numerics.BigInteger key)
        {
            // The shift binds tighter than the mask, so this tests bit 32 alone.
            return (key >> 32 & 1) > 0;
        }

        public static byte CyvelixFauteuilFromKey(this System.Numerics.BigInteger key)
        {
            return (byte)((key >> 41) & 255);
        }

        public static DateTime CyvelixRdvDateFromKey(this System.Numerics.BigInteger key)
        {
            // Everything above bit 48 is taken unmasked, so ticks beyond DateTime's range throw
            // here.
            return new DateTime((long)(key >> 49));
        }
    }
}
