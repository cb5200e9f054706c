/*
 * Generic data-access contract for any BaseModel type. It offers expression-filtered queries that
 * can name navigation properties to load, plus batch add, update and remove calls that report
 * success as a bool.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

using TorleZa.JaModel;

namespace TorleZa.JaDAL
{
    public interface IGenericDataRepository<T> where T : BaseModel
    {
        void SetSession(TorleZa.JaModel.ISession session);
        IList<T> GetAll(params Expression<Func<T, object>>[] navigationProperties);
        IList<T> GetList(Expression<Func<T, bool>> where, params Expression<Func<T, object>>[] navigationProperties);
        T GetSingle(Expression<Func<T, bool>> where, params Expression<Func<T, object>>[] navigationProperties);

        bool Add(params T[] items);
        bool Update(params T[] items);
        bool Remove(params T[] items);
    }
}
