-- sp_SlotInformation: is the chair open over the whole range (cabinet local time)? The weekly
-- hours of that weekday (0 = Sunday, the row of the week's parity first) give the answer, then
-- the chair's extra times override it: a closing that overlaps the range closes it
-- (IsSpecialClosingTime), an opening that covers it opens it. Extra times without an end last
-- until the end of their day. The bounds carry the cabinet's offset; extra times are stored in UTC
-- and are moved to local time with the offset of @startsAt_localtimezone.
CREATE PROCEDURE [dbo].[sp_SlotInformation]
    @startsAt_localtimezone datetimeoffset,
    @endsAt_localtimezone datetimeoffset,
    @fauteuilId int
AS
BEGIN
    SET NOCOUNT ON;

    DECLARE @offset int = DATEPART(TZOFFSET, @startsAt_localtimezone);
    DECLARE @startsAt datetime2 = CAST(@startsAt_localtimezone AS datetime2);
    DECLARE @endsAt datetime2 = CAST(@endsAt_localtimezone AS datetime2);
    DECLARE @day date = CAST(@startsAt AS date);
    DECLARE @dayOfWeek int = DATEDIFF(day, '19000107', @day) % 7;
    DECLARE @isEvenWeek bit = CASE WHEN DATEPART(ISO_WEEK, @day) % 2 = 0 THEN 1 ELSE 0 END;
    DECLARE @from time = CAST(@startsAt AS time);
    DECLARE @to time = CAST(@endsAt AS time);
    DECLARE @isOpen int = 0, @isSpecialClosingTime int = 0;

    IF CAST(@endsAt AS date) = @day
        SELECT TOP 1 @isOpen =
            CASE
                WHEN h.[EstJourneeFermee] = 1 THEN 0
                WHEN h.[EstJourneeContinue] = 1 THEN
                    CASE WHEN @from >= CAST(h.[OuvertureAM] AS time) AND @to <= CAST(h.[FermeturePM] AS time) THEN 1 ELSE 0 END
                WHEN @from >= CAST(h.[OuvertureAM] AS time) AND @to <= CAST(h.[FermetureAM] AS time) THEN 1
                WHEN @from >= CAST(h.[OuverturePM] AS time) AND @to <= CAST(h.[FermeturePM] AS time) THEN 1
                ELSE 0
            END
        FROM [dbo].[RdvHoraireOuverture] h
        WHERE h.[FauteuilId] = @fauteuilId AND h.[JourSemaine] = @dayOfWeek AND h.[IsDeleted] = 0
        ORDER BY CASE WHEN h.[EstSemainePaire] = @isEvenWeek THEN 0 ELSE 1 END;

    IF EXISTS (SELECT 1 FROM [dbo].[RdvExtraWorkTime] e
               CROSS APPLY (SELECT DATEADD(minute, @offset, CAST(e.[StartsAt] AS datetime2)) AS [StartsAt],
                        DATEADD(minute, @offset, CAST(e.[EndsAt] AS datetime2)) AS [EndsAt]) l
               WHERE e.[FauteuilId] = @fauteuilId AND e.[IsDeleted] = 0 AND e.[IsClosed] = 1
                 AND l.[StartsAt] < @endsAt
                 AND ISNULL(l.[EndsAt], DATEADD(day, 1, CAST(CAST(l.[StartsAt] AS date) AS datetime2))) > @startsAt)
    BEGIN
        SET @isOpen = 0;
        SET @isSpecialClosingTime = 1;
    END
    ELSE IF EXISTS (SELECT 1 FROM [dbo].[RdvExtraWorkTime] e
                    CROSS APPLY (SELECT DATEADD(minute, @offset, CAST(e.[StartsAt] AS datetime2)) AS [StartsAt],
                        DATEADD(minute, @offset, CAST(e.[EndsAt] AS datetime2)) AS [EndsAt]) l
                    WHERE e.[FauteuilId] = @fauteuilId AND e.[IsDeleted] = 0 AND e.[IsClosed] = 0
                      AND l.[StartsAt] <= @startsAt
                      AND ISNULL(l.[EndsAt], DATEADD(day, 1, CAST(CAST(l.[StartsAt] AS date) AS datetime2))) >= @endsAt)
        SET @isOpen = 1;

    SELECT @isOpen AS isOpen, @isSpecialClosingTime AS IsSpecialClosingTime;
END
