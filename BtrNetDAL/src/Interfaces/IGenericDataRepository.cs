namespace BtrNetDAL.Interfaces
{
    /// <summary>Writes of a repository; each returns false (or throws) when the record could not be written.</summary>
    public interface IGenericDataRepository<T>
    {
        bool Add(T item);
        bool Remove(T item);
        bool Update(T item);
    }
}
