/*
 * Preference repository that adds two things to the generic operations: a per-user, per-chapter
 * query and a single-item add-or-update.
 */
using System.Collections.Generic;
using System.Linq.Expressions;

using TorleZa.JaModel;

namespace TorleZa.JaDAL
{
    public interface IPreferenceRepository : IGenericDataRepository<Preference>
    {
        IList<Preference> GetAllByUserByChapter(int userId, int chapterId);
        bool AddOrUpdate(Preference preference);
    }
}
