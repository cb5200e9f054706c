/*
 * Kinds of SMS; the last three members alias the REMINDER or Informational values.
 */
namespace TorleZa.JaModel
{
    public enum ESmsNature
    {
        NONE,

        REMINDER,

        MULTICRITERIA,

        FIRST_DATE,

        Informational,

        ReminderRdv = REMINDER,
        SmsRdvSoin = REMINDER,
        SmsSupprPatient = Informational
    }
}
