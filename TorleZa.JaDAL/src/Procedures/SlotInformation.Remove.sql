IF OBJECT_ID(N'[dbo].[sp_SlotInformation]', N'P') IS NOT NULL
    DROP PROCEDURE [dbo].[sp_SlotInformation];
