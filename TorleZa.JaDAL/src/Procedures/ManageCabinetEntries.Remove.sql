IF OBJECT_ID(N'[dbo].[sp_ManageCabinetEntries]', N'P') IS NOT NULL
    DROP PROCEDURE [dbo].[sp_ManageCabinetEntries];
