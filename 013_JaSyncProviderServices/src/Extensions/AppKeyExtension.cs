using TorleZa.JaModel;
using System;

namespace JaSyncProviderServices.Extensions
{
    public static class AppKeyExtension
    {
        /// <summary>
        /// Key layout: bits 0-15 patient, 32 emergency, 33-36 doctor, 41-44 chair, and from 49
        /// upward the appointment DateTime ticks.
        /// </summary>
        public static byte CyvelixDoctorIdFromKey(this System.Numerics.BigInteger key)
        {
            return (byte)((key >> 33) & 15);
        }

        public static uint CyvelixPatientIdFromKey(this System.Numerics.BigInteger key)
        {
            // Only 16 bits are kept, so the patient id is at most 65535 despite the uint result.
            return (uint)(key & 65535);
        }

        public static bool CyvelixIsEmergencyFromKey(this System.Numerics.BigInteger key)
        {
            return (key >> 32 & 1) > 0;
        }

        public static byte CyvelixFauteuilFromKey(this System.Numerics.BigInteger key)
        {
            return (byte)((key >> 41) & 15);
        }

        public static DateTime CyvelixRdvDateFromKey(this System.Numerics.BigInteger key)
        {
            return new DateTime((long)(key >> 49));
        }
    }
}
