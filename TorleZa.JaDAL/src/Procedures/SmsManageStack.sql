-- sp_SmsManageStack: the SMS still waiting to be sent (ESmsStatus WAIT_IN_POOL = 0,
-- CYVELIX_ASK_SEND = 11, ToSend = 13) whose sending time is past become OUT_OF_DATE (9). NOCOUNT
-- stays off: the caller reads the number of rows updated.
CREATE PROCEDURE [dbo].[sp_SmsManageStack]
AS
BEGIN
    UPDATE [dbo].[SmsItem]
    SET [Status] = 9, [DateUpdated] = SYSUTCDATETIME()
    WHERE [IsDeleted] = 0 AND [Status] IN (0, 11, 13) AND [SendAt_utc] < GETUTCDATE();
END
