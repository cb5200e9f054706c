IF OBJECT_ID(N'[dbo].[sp_SmsManageStack]', N'P') IS NOT NULL
    DROP PROCEDURE [dbo].[sp_SmsManageStack];
