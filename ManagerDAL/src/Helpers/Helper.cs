/*
 * Normalizes phone numbers to French national form with the PhoneNumbers library.
 */
namespace ManagerDAL.Helpers
{
    using Cyvelix.Core.Diagnostic;
    using PhoneNumbers;

    public static class Helper
    {
        /// <summary>
        /// Parses with FR as the default region, and a valid number becomes "0" followed by its
        /// national number. Null or empty input is returned as is, and a parse failure is logged
        /// and gives an empty string.
        /// </summary>
        public static string formatNumber(string phonenumber)
        {
            if (string.IsNullOrEmpty(phonenumber))
                return phonenumber;
            try
            {
                string numFormater = "0";
                var numTel = PhoneNumberUtil.GetInstance().Parse(phonenumber, "FR");
                if (PhoneNumberUtil.GetInstance().IsValidNumber(numTel))
                {
                    numFormater += numTel.NationalNumber;
                }
                return numFormater;
            }catch(NumberParseException)
            {
                CyvelixLog.Error("Impossible de récupérer le numéro de téléphone");
                return "";
            }
        }
    }
}
