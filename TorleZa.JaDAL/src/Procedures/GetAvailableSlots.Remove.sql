IF OBJECT_ID(N'[dbo].[sp_GetAvailableSlots]', N'P') IS NOT NULL
    DROP PROCEDURE [dbo].[sp_GetAvailableSlots];
