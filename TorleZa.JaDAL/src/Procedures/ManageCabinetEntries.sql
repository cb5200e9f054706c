-- sp_ManageCabinetEntries: creates or updates the cabinet, the user and the cabinet's
-- practitioners (IndexPraticienCabinet 1..@NbPraticien) from the login claims, then returns one
-- row read by ManageCabinetEntriesFactory, or the error row of the CATCH block.
CREATE PROCEDURE [dbo].[sp_ManageCabinetEntries]
    @CabGuid uniqueidentifier,
    @CabTimeZone nvarchar(32),
    @NbPraticien int,
    @UserGuid uniqueidentifier,
    @UserRoleName nvarchar(50),
    @UserPraticienIndex int,
    @UserFriendlyName nvarchar(max)
AS
BEGIN
    SET NOCOUNT ON;

    DECLARE @now datetime2 = SYSUTCDATETIME();
    DECLARE @CabinetId int, @UserId int, @RoleId int, @Index int;
    DECLARE @CabHasBeenCreated bit = 0, @CabHasBeenUpdated bit = 0;
    DECLARE @UserHasBeenCreated bit = 0, @UserHasBeenUpdated bit = 0;
    DECLARE @NbPraticiensCreated int = 0, @NbPraticiensActivations int = 0, @NbPraticiensDeletions int = 0;

    BEGIN TRY
        BEGIN TRANSACTION;

        -- Cabinet
        SELECT @CabinetId = [CabinetId] FROM [dbo].[Cabinet] WITH (UPDLOCK, HOLDLOCK) WHERE [CabinetGuid] = @CabGuid;
        IF @CabinetId IS NULL
        BEGIN
            INSERT INTO [dbo].[Cabinet] ([CabinetGuid], [TimeZoneId], [IsDeleted], [DateCreated], [UserIdCreated])
            VALUES (@CabGuid, @CabTimeZone, 0, @now, @UserGuid);
            SET @CabinetId = SCOPE_IDENTITY();
            SET @CabHasBeenCreated = 1;
        END
        ELSE IF EXISTS (SELECT 1 FROM [dbo].[Cabinet] WHERE [CabinetId] = @CabinetId AND ISNULL([TimeZoneId], N'') <> ISNULL(@CabTimeZone, N''))
        BEGIN
            UPDATE [dbo].[Cabinet] SET [TimeZoneId] = @CabTimeZone, [DateUpdated] = @now, [UserIdUpdated] = @UserGuid
            WHERE [CabinetId] = @CabinetId;
            SET @CabHasBeenUpdated = 1;
        END

        -- User
        SELECT @RoleId = [RoleId] FROM [dbo].[AppRole] WHERE [RoleName] = @UserRoleName;
        SELECT @UserId = [UserId] FROM [dbo].[User] WITH (UPDLOCK, HOLDLOCK) WHERE [UserGuid] = @UserGuid;
        IF @UserId IS NULL
        BEGIN
            INSERT INTO [dbo].[User] ([UserGuid], [FriendlyName], [RoleId], [CabinetId], [IsDeleted], [DateCreated], [UserIdCreated])
            VALUES (@UserGuid, @UserFriendlyName, @RoleId, @CabinetId, 0, @now, @UserGuid);
            SET @UserId = SCOPE_IDENTITY();
            SET @UserHasBeenCreated = 1;
        END
        ELSE IF EXISTS (SELECT 1 FROM [dbo].[User] WHERE [UserId] = @UserId
                        AND ([CabinetId] <> @CabinetId
                             OR ISNULL([FriendlyName], N'') <> ISNULL(@UserFriendlyName, N'')
                             OR ISNULL([RoleId], -1) <> ISNULL(@RoleId, -1)))
        BEGIN
            UPDATE [dbo].[User]
            SET [CabinetId] = @CabinetId, [FriendlyName] = @UserFriendlyName, [RoleId] = @RoleId,
                [DateUpdated] = @now, [UserIdUpdated] = @UserGuid
            WHERE [UserId] = @UserId;
            SET @UserHasBeenUpdated = 1;
        END

        -- Practitioners 1..@NbPraticien are active, the others soft-deleted. A missing nbprat_cab
        -- claim (-1) leaves them as they are.
        IF @NbPraticien >= 0
        BEGIN
            UPDATE [dbo].[Praticien] SET [IsDeleted] = 0, [DateUpdated] = @now, [UserIdUpdated] = @UserGuid
            WHERE [CabinetId] = @CabinetId AND [IsDeleted] = 1 AND [IndexPraticienCabinet] BETWEEN 1 AND @NbPraticien;
            SET @NbPraticiensActivations = @@ROWCOUNT;

            UPDATE [dbo].[Praticien] SET [IsDeleted] = 1, [DateUpdated] = @now, [UserIdUpdated] = @UserGuid
            WHERE [CabinetId] = @CabinetId AND [IsDeleted] = 0 AND [IndexPraticienCabinet] > @NbPraticien;
            SET @NbPraticiensDeletions = @@ROWCOUNT;

            SET @Index = 1;
            WHILE @Index <= @NbPraticien
            BEGIN
                IF NOT EXISTS (SELECT 1 FROM [dbo].[Praticien] WHERE [CabinetId] = @CabinetId AND [IndexPraticienCabinet] = @Index)
                BEGIN
                    INSERT INTO [dbo].[Praticien] ([IndexPraticienCabinet], [Civilite], [Nom], [PraticienExterneId], [CabinetId], [IsDeleted], [DateCreated], [UserIdCreated])
                    VALUES (@Index, N'Dr', N'Praticien ' + CAST(@Index AS nvarchar(10)), CAST(@Index AS nvarchar(10)), @CabinetId, 0, @now, @UserGuid);
                    SET @NbPraticiensCreated = @NbPraticiensCreated + 1;
                END
                SET @Index = @Index + 1;
            END
        END

        -- A practitioner's login is linked to the practitioner at its position.
        IF @UserPraticienIndex > 0
            UPDATE [dbo].[Praticien] SET [UserId] = @UserId, [DateUpdated] = @now, [UserIdUpdated] = @UserGuid
            WHERE [CabinetId] = @CabinetId AND [IndexPraticienCabinet] = @UserPraticienIndex
              AND ([UserId] IS NULL OR [UserId] <> @UserId);

        COMMIT TRANSACTION;

        SELECT
            c.[CabinetId] AS cab_cabinetid, c.[CabinetGuid] AS cab_cabinetguid, c.[TimeZoneId] AS cab_timezoneid,
            c.[DateMigration] AS cab_datemigration, c.[DateCreated] AS cab_datecreated, c.[UserIdCreated] AS cab_useridcreated,
            c.[DateUpdated] AS cab_dateupdated, c.[UserIdUpdated] AS cab_useridupdated, c.[IsDeleted] AS cab_isdeleted,
            u.[UserId] AS user_userid, u.[UserGuid] AS user_userguid, u.[FriendlyName] AS user_friendlyname,
            u.[RoleId] AS user_roleid, u.[DateCreated] AS user_datecreated, u.[UserIdCreated] AS user_useridcreated,
            u.[DateUpdated] AS user_dateupdated, u.[UserIdUpdated] AS user_useridupdated, u.[IsDeleted] AS user_isdeleted,
            u.[CabinetId] AS user_cabinetid,
            r.[RoleId] AS approle_roleid, r.[RoleName] AS approle_rolename,
            CAST(CASE WHEN @CabHasBeenCreated = 0 AND @CabHasBeenUpdated = 0 AND @UserHasBeenCreated = 0 AND @UserHasBeenUpdated = 0
                           AND @NbPraticiensCreated = 0 AND @NbPraticiensActivations = 0 AND @NbPraticiensDeletions = 0
                      THEN 1 ELSE 0 END AS bit) AS noChanges,
            @CabHasBeenCreated AS CabHasBeenCreated, @CabHasBeenUpdated AS CabHasBeenUpdated,
            @UserHasBeenCreated AS UserHasBeenCreated, @UserHasBeenUpdated AS UserHasBeenUpdated,
            @NbPraticiensCreated AS NbPraticiensCreated, @NbPraticiensActivations AS NbPraticiensActivations,
            @NbPraticiensDeletions AS NbPraticiensDeletions
        FROM [dbo].[Cabinet] c
        INNER JOIN [dbo].[User] u ON u.[UserId] = @UserId
        LEFT JOIN [dbo].[AppRole] r ON r.[RoleId] = u.[RoleId]
        WHERE c.[CabinetId] = @CabinetId;
    END TRY
    BEGIN CATCH
        IF @@TRANCOUNT > 0
            ROLLBACK TRANSACTION;

        SELECT ERROR_NUMBER() AS ErrorNumber, ERROR_SEVERITY() AS ErrorSeverity, ERROR_STATE() AS ErrorState,
               ERROR_PROCEDURE() AS ErrorProcedure, ERROR_LINE() AS ErrorLine, ERROR_MESSAGE() AS ErrorMessage;
    END CATCH
END
