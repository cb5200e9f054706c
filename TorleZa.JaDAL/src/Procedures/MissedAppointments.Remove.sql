IF OBJECT_ID(N'[dbo].[sp_MissedAppointments]', N'P') IS NOT NULL
    DROP PROCEDURE [dbo].[sp_MissedAppointments];
