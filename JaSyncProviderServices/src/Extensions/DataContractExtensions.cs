/*
 * Translates SMS statuses between ESmsStatus and single-byte character codes. Reading maps each
 * byte, taken as a character, to one status and sends any unknown byte to Error. Writing folds
 * several statuses into a smaller set of codes.
 */
using TorleZa.JaModel;
using System;

namespace JaSyncProviderServices.Extensions
{
    public static class DataContractExtensions
    {
        public static ESmsStatus FromCyvelixStatusCode(this byte statusCode)
        {
            // Convert.ToChar keeps the byte's code point, so cases are case-sensitive: 'C' (67)
            // gives Sent and 'c' (99) gives PartiallySent.
            switch (Convert.ToChar(statusCode))
            {
                case 'W': return ESmsStatus.WaitToSend;
                case 'T': return ESmsStatus.ToSend;
                case 'R': return ESmsStatus.BeingSent;
                case 'C': return ESmsStatus.Sent;
                case 'c': return ESmsStatus.PartiallySent;
                case 'I': return ESmsStatus.AccountNotConfigured;
                case 'i': return ESmsStatus.NoCreditLeftForAccount;
                case 'r': return ESmsStatus.Retry;
                case 'O': return ESmsStatus.WrongDestinationChar;
                case 'w': return ESmsStatus.AccountInCreation;
                case 'E': return ESmsStatus.SendError;
                case 'A': return ESmsStatus.NotSent;
                // Bytes such as 0, or 'e' (which ToCyvelixStatusCode writes for Error), end up
                // here. Error therefore survives a write and read round trip.
                default: return ESmsStatus.Error;
            }
        }

        /// <summary>
        /// This mapping does not invert FromCyvelixStatusCode. For example, WaitToSend is written
        /// as 'E' and reads back as SendError, and Sent is written as 'A' and reads back as
        /// NotSent. A status not listed gives 0.
        /// </summary>
        public static byte ToCyvelixStatusCode(this ESmsStatus status)
        {
            // Stays 0 for statuses with no case, and 0 reads back as Error through the default
            // branch.
            byte statusCode = 0;
            switch (status)
            {
                case ESmsStatus.AccountNotConfigured: statusCode = Convert.ToByte('I'); break;
                case ESmsStatus.NoCreditLeftForAccount: statusCode = Convert.ToByte('i'); break;
                case ESmsStatus.Retry: statusCode = Convert.ToByte('r'); break;
                case ESmsStatus.Error: statusCode = Convert.ToByte('e'); break;
                case ESmsStatus.AccountInCreation: statusCode = Convert.ToByte('w'); break;
                case ESmsStatus.WrongDestinationChar: statusCode = Convert.ToByte('O'); break;
                // These cases fall through, so all four statuses are written as the same 'E' code.
                case ESmsStatus.WaitToSend:
                case ESmsStatus.ToSend:
                case ESmsStatus.BeingSent:
                case ESmsStatus.SendError: statusCode = Convert.ToByte('E'); break;
                case ESmsStatus.Sent:
                case ESmsStatus.PartiallySent:
                case ESmsStatus.NotSent: statusCode = Convert.ToByte('A'); break;
            }
            return statusCode;
        }
    }

}
