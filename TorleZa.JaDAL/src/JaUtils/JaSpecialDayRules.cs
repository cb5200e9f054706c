namespace JaUtils
{
    /// <summary>
    /// Rules of a special day, stored by name in SpecialDay.Rule (see Migrations/Configuration.cs).
    /// </summary>
    public enum JaSpecialDayRules
    {
        FESTIVE,
        WORKDAY,
        NOT_applicable_ON,
        YEARLY,
        MANUAL_INSERTION
    }
}
