-- List of ints handed to the procedures as a table-valued parameter (columns are matched by
-- position, so the PatientId, FauteuilId and dayId columns sent by TorleZaContext all fit).
CREATE TYPE [dbo].[NonNullableListIntType] AS TABLE ([Id] int NOT NULL);
