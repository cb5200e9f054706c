using TorleZa.JaModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorleZa.JaDAL
{
    /// <summary>
    /// SMS provider accounts.
    /// </summary>
    public class SmsAccountRepository : ISmsAccountRepository
    {
        /// <summary>
        /// Get all Sms accounts defined in Database
        /// </summary>
        /// <returns>a SmsAccount list</returns>
        public IList<SmsAccount> GetAllSmsAccounts()
        {
            try
            {
                using (TorleZaContext ctx = new TorleZaContext())
                {
                    return ctx.SmsAccounts.Select(a => a).ToList();
                }
            }
            catch (Exception ex)
            {
                JaDALManager.ProcessException(ex);
                return null;
            }
        }

        /// <summary>
        /// Add a new Sms Account
        /// </summary>
        /// <param name="account">Account to be added</param>
        /// <returns>True is success.</returns>
        public bool AddSmsAccount(SmsAccount account)
        {
            try
            {
                using (TorleZaContext ctx = new TorleZaContext())
                {
                    // No uniqueness check; callers should use Exists first to avoid duplicate
                    // logins.
                    ctx.SmsAccounts.Add(account);
                    ctx.SaveChanges();
                    return true;
                }
            }
            catch (Exception ex)
            {
                JaDALManager.ProcessException(ex);
                return false;
            }
        }

        /// <summary>
        /// Check if an sms account already exists for a given login.
        /// </summary>
        /// <param name="login">Login to check for</param>
        /// <returns>The sms account or null if not found.</returns>
        public SmsAccount Exists(string login)
        {
            try
            {
                using (TorleZaContext ctx = new TorleZaContext())
                {
                    // Login match ignores case; returns null both when absent and when the query
                    // fails, so null alone does not prove the login is free.
                    return ctx.SmsAccounts.Where(a => a.Login.ToUpper()== login.ToUpper()).FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                JaDALManager.ProcessException(ex);
                return null;
            }
        }
    }
}
