/*
 * SMS delivery states: thirteen upper-case members, ten more in mixed casing, then six aliases
 * that reuse earlier values.
 */
namespace TorleZa.JaModel
{
    public enum ESmsStatus
    {
        WAIT_IN_POOL,

        TRANSITING,
        
        RECEIVED,
        
        CANCELLED,
        
        REQUEST_CANCELLATION,
        
        INSUFFICIENT_FUNDS,
        
        INACTIV_ACCOUNT,
        
        REJECTED,
        
        ERROR,
        
        OUT_OF_DATE,
        
        WRONG_NUMBER,
        
        CYVELIX_ASK_SEND,
        
        CYVELIX_ASK_CANCEL,

        /// <summary>
        /// Numbering continues after CYVELIX_ASK_CANCEL, so ToSend is 13 and confirmed is 22.
        /// </summary>
        ToSend,
        Sent,
        PartiallySent,
        Retry,
        AccountInCreation,
        SendError,
        NotSent,
        cancel_Cabinet,
        cancel_Patient,
        confirmed,

        /// <summary>
        /// Each alias equals its target, e.g. Error and ERROR are both 8, so they compare equal.
        /// </summary>
        WaitToSend = WAIT_IN_POOL,
        BeingSent = TRANSITING,
        AccountNotConfigured = INACTIV_ACCOUNT,
        NoCreditLeftForAccount = INSUFFICIENT_FUNDS,
        WrongDestinationChar = WRONG_NUMBER,
        Error = ERROR,
    }
}
