-- sp_MissedAppointments: per patient of @patientIds, the number of live appointments whose
-- status is Missed (JaRdvStatus.Missed = 0) and the date of the latest one.
CREATE PROCEDURE [dbo].[sp_MissedAppointments]
    @patientIds [dbo].[NonNullableListIntType] READONLY
AS
BEGIN
    SET NOCOUNT ON;

    SELECT r.[PatientId] AS PatientId, COUNT(*) AS [Count], MAX(r.[DateRv]) AS LastMissedAppointment
    FROM [dbo].[RdvEvenement] r
    INNER JOIN @patientIds p ON p.[Id] = r.[PatientId]
    INNER JOIN [dbo].[RdvStatus] s ON s.[RdvStatusId] = r.[RdvStatusId]
    WHERE r.[IsDeleted] = 0 AND s.[Status] = 0
    GROUP BY r.[PatientId];
END
