/*
 * Packs an appointment's status into a bit-flag byte and reads it back. Bit 1 marks Planned and
 * bit 2 marks Confirmed. ArrivedAndWait sets bits 1 and 3. Bit 0 flags an appointment hour of 12
 * or later. Reading ignores bit 0.
 */
using TorleZa.JaModel;
using Cyvelix.Core.Diagnostic;
using System;

namespace JaSyncProviderServices.Extensions
{
    public static class RdvStatusExtension
    {
        public static byte ToStatusCode(this RdvEvenement ev)
        {
            Byte statusCode = 0;

            if (ev.RdvStatus != null)
            {
                switch (ev.RdvStatus.Status)
                {
                    case JaRdvStatus.Planned:
                        {
                            statusCode = statusCode |= (1 << 1);
                            break;
                        }
                    case JaRdvStatus.Confirmed:
                        {
                            statusCode = statusCode |= (1 << 2);
                            break;
                        }
                    case JaRdvStatus.ArrivedAndWait:
                        {
                            statusCode = statusCode |= (1 << 1);
                            statusCode = statusCode |= (1 << 3);
                            break;
                        }
                }

                // The hour bit is added only when a status bit was set. Example: Confirmed at
                // 14:00 gives 4 | 1 = 5. An unmapped status stays 0 without the warning.
                if (statusCode > 0)
                {
                    if (ev.DateRv.Hour > 11)
                    {
                        statusCode = (byte)(statusCode | 1);
                    }
                }

                return statusCode;
            }

            CyvelixLog.Warning("RdvStatusExtension.ToStatusCode - No status found.");
            return 0;
        }

        public static RdvStatus ToRdvStatus(this byte statusCode)
        {
            JaRdvStatus status = JaRdvStatus.ArrivedAndWait;

            // Bit 3 must be tested first because an ArrivedAndWait code (10, or 11 in the
            // afternoon) also has bit 1 set and would otherwise read as Planned.
            if ((statusCode & (1 << 3)) == (1 << 3))
            {
                status = JaRdvStatus.ArrivedAndWait;
            }
            else if ((statusCode & (1 << 1)) == (1 << 1))
            {
                status = JaRdvStatus.Planned;
            }
            else if ((statusCode & (1 << 2)) == (1 << 2))
            {
                status = JaRdvStatus.Confirmed;
            }
            else
            {
                // A code with none of bits 1 to 3 set, such as 0 or 1, gives no status.
                return null;
            }

            return (new RdvStatus() { Status = status });
        }
    }
}
