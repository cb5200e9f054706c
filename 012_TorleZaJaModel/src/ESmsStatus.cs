namespace TorleZa.JaModel
{
    /// <summary>
    /// Delivery status of an SMS. WAIT_IN_POOL is the default value 0, so keep the existing order
    /// when adding members.
    /// </summary>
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
    }
}
