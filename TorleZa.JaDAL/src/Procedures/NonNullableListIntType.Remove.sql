IF TYPE_ID(N'[dbo].[NonNullableListIntType]') IS NOT NULL
    DROP TYPE [dbo].[NonNullableListIntType];
