-- sp_GetAvailableSlots: free gaps of at least @slot_in_minutes on the chairs of @fauteuilIds, over
-- @nbOfDays days from @startAt, on the weekdays of @DayIds (0 = Sunday), inside the daily window
-- @hourFrom_locale-@hourTo_locale. The chair's weekly hours (the row of the week's parity first)
-- are open; live appointments and closing extra times are busy. Appointments and extra times are
-- stored in UTC and are moved to local time with the offset of @startAt. Gaps are in local time.
CREATE PROCEDURE [dbo].[sp_GetAvailableSlots]
    @startAt datetimeoffset,
    @nbOfDays int,
    @slot_in_minutes int,
    @hourFrom_locale time,
    @hourTo_locale time,
    @fauteuilIds [dbo].[NonNullableListIntType] READONLY,
    @DayIds [dbo].[NonNullableListIntType] READONLY
AS
BEGIN
    SET NOCOUNT ON;

    DECLARE @offset int = DATEPART(TZOFFSET, @startAt);
    DECLARE @firstDay date = CAST(@startAt AS date);
    DECLARE @periodStart datetime2 = CAST(@firstDay AS datetime2);
    DECLARE @periodEnd datetime2 = DATEADD(day, @nbOfDays, @periodStart);
    DECLARE @dayIndex int = 0, @day date, @dayOfWeek int, @isEvenWeek bit;
    DECLARE @open TABLE ([FauteuilId] int, [BeginsAt] datetime2, [EndsAt] datetime2);
    DECLARE @busy TABLE ([FauteuilId] int, [BeginsAt] datetime2, [EndsAt] datetime2);

    WHILE @dayIndex < @nbOfDays
    BEGIN
        SET @day = DATEADD(day, @dayIndex, @firstDay);
        SET @dayOfWeek = DATEDIFF(day, '19000107', @day) % 7;
        SET @isEvenWeek = CASE WHEN DATEPART(ISO_WEEK, @day) % 2 = 0 THEN 1 ELSE 0 END;

        IF EXISTS (SELECT 1 FROM @DayIds WHERE [Id] = @dayOfWeek)
            INSERT INTO @open ([FauteuilId], [BeginsAt], [EndsAt])
            SELECT f.[Id],
                   DATEADD(minute, DATEDIFF(minute, CAST('00:00' AS time), w.[FromTime]), CAST(@day AS datetime2)),
                   DATEADD(minute, DATEDIFF(minute, CAST('00:00' AS time), w.[ToTime]), CAST(@day AS datetime2))
            FROM @fauteuilIds f
            CROSS APPLY (SELECT TOP 1 h.* FROM [dbo].[RdvHoraireOuverture] h
                         WHERE h.[FauteuilId] = f.[Id] AND h.[JourSemaine] = @dayOfWeek AND h.[IsDeleted] = 0
                         ORDER BY CASE WHEN h.[EstSemainePaire] = @isEvenWeek THEN 0 ELSE 1 END) h
            CROSS APPLY (VALUES
                (h.[OuvertureAM], CASE WHEN h.[EstJourneeContinue] = 1 THEN h.[FermeturePM] ELSE h.[FermetureAM] END),
                (CASE WHEN h.[EstJourneeContinue] = 1 THEN NULL ELSE h.[OuverturePM] END, h.[FermeturePM])) p([OpensAt], [ClosesAt])
            CROSS APPLY (SELECT
                CASE WHEN CAST(p.[OpensAt] AS time) > @hourFrom_locale THEN CAST(p.[OpensAt] AS time) ELSE @hourFrom_locale END AS [FromTime],
                CASE WHEN CAST(p.[ClosesAt] AS time) < @hourTo_locale THEN CAST(p.[ClosesAt] AS time) ELSE @hourTo_locale END AS [ToTime]) w
            WHERE ISNULL(h.[EstJourneeFermee], 0) = 0
              AND p.[OpensAt] IS NOT NULL AND p.[ClosesAt] IS NOT NULL
              AND w.[FromTime] < w.[ToTime];

        SET @dayIndex = @dayIndex + 1;
    END

    INSERT INTO @busy ([FauteuilId], [BeginsAt], [EndsAt])
    SELECT r.[FauteuilId], DATEADD(minute, @offset, r.[DateRv]), DATEADD(minute, @offset, r.[EndRv])
    FROM [dbo].[RdvEvenement] r
    INNER JOIN @fauteuilIds f ON f.[Id] = r.[FauteuilId]
    WHERE r.[IsDeleted] = 0
      AND DATEADD(minute, @offset, r.[DateRv]) < @periodEnd AND DATEADD(minute, @offset, r.[EndRv]) > @periodStart;

    INSERT INTO @busy ([FauteuilId], [BeginsAt], [EndsAt])
    SELECT e.[FauteuilId], DATEADD(minute, @offset, CAST(e.[StartsAt] AS datetime2)),
           ISNULL(DATEADD(minute, @offset, CAST(e.[EndsAt] AS datetime2)), @periodEnd)
    FROM [dbo].[RdvExtraWorkTime] e
    INNER JOIN @fauteuilIds f ON f.[Id] = e.[FauteuilId]
    WHERE e.[IsDeleted] = 0 AND e.[IsClosed] = 1
      AND DATEADD(minute, @offset, CAST(e.[StartsAt] AS datetime2)) < @periodEnd
      AND (e.[EndsAt] IS NULL OR DATEADD(minute, @offset, CAST(e.[EndsAt] AS datetime2)) > @periodStart);

    -- A gap starts where an open period starts or where a busy period inside it ends, when that
    -- point is not itself busy, and runs to the next busy start or to the end of the open period.
    WITH starts AS (
        SELECT o.[FauteuilId], o.[BeginsAt] AS [GapBeginsAt], o.[EndsAt] AS [OpenEndsAt]
        FROM @open o
        UNION
        SELECT o.[FauteuilId], b.[EndsAt], o.[EndsAt]
        FROM @open o
        INNER JOIN @busy b ON b.[FauteuilId] = o.[FauteuilId] AND b.[EndsAt] > o.[BeginsAt] AND b.[EndsAt] < o.[EndsAt]
    ),
    gaps AS (
        SELECT s.[FauteuilId], s.[GapBeginsAt],
               ISNULL((SELECT MIN(b.[BeginsAt]) FROM @busy b
                       WHERE b.[FauteuilId] = s.[FauteuilId] AND b.[BeginsAt] > s.[GapBeginsAt] AND b.[BeginsAt] < s.[OpenEndsAt]),
                      s.[OpenEndsAt]) AS [GapEndsAt]
        FROM starts s
        WHERE NOT EXISTS (SELECT 1 FROM @busy b
                          WHERE b.[FauteuilId] = s.[FauteuilId] AND b.[BeginsAt] <= s.[GapBeginsAt] AND b.[EndsAt] > s.[GapBeginsAt])
    )
    SELECT [FauteuilId], [GapBeginsAt], [GapEndsAt], DATEDIFF(minute, [GapBeginsAt], [GapEndsAt]) AS [Gap_minutes]
    FROM gaps
    WHERE DATEDIFF(minute, [GapBeginsAt], [GapEndsAt]) >= @slot_in_minutes
    ORDER BY [FauteuilId], [GapBeginsAt];
END
