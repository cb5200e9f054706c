/*
 * SMS account access: list all accounts, look one up by login, or add a new one.
 */
using System.Collections.Generic;
using TorleZa.JaModel;

namespace TorleZa.JaDAL
{
    public interface ISmsAccountRepository
    {
        IList<SmsAccount> GetAllSmsAccounts();
        SmsAccount Exists(string login);
        bool AddSmsAccount(SmsAccount account);
    }
}
