/*
 * Looks up Setting records by one JaSettings definition or by several at once.
 */
using System.Collections.Generic;

using TorleZa.JaModel;

namespace TorleZa.JaDAL
{
    public interface ISettingRepository
    {
        Setting GetByDefinition(JaSettings definition);
        IList<Setting> GetByDefinitions(JaSettings[] definitions);
    }
}
