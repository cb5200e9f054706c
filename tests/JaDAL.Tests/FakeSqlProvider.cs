// Test stand-in for SQL Server's ADO.NET provider: records the last command it runs and answers it
// with the table the test set in Result.
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace JaDAL.Tests
{
    /// <summary>
    /// Hands out fake connections. Result and LastCommand are static, so every connection and
    /// command in the process shares them, and a test must set Result before the code under test
    /// runs a query or non-query.
    /// </summary>
    public class FakeSqlFactory : DbProviderFactory
    {
        public static readonly FakeSqlFactory Instance = new FakeSqlFactory();
        public static DataTable Result;
        public static DbCommand LastCommand;

        public override DbConnection CreateConnection() => new FakeSqlConnection();
    }

    /// <summary>
    /// Open and Close only flip State; nothing is contacted.
    /// </summary>
    public class FakeSqlConnection : DbConnection
    {
        private ConnectionState _state = ConnectionState.Closed;
        public override string ConnectionString { get; set; }
        public override string Database => "TorleZa";
        public override string DataSource => "fake";
        public override string ServerVersion => "10.00.0000";
        public override ConnectionState State => _state;
        public override void ChangeDatabase(string databaseName) { }
        public override void Open() => _state = ConnectionState.Open;
        public override void Close() => _state = ConnectionState.Closed;
        /// <summary>
        /// Returning the shared factory means ADO.NET code that asks a connection for its factory
        /// gets this fake again.
        /// </summary>
        protected override DbProviderFactory DbProviderFactory => FakeSqlFactory.Instance;
        /// <summary>
        /// Code under test that begins a transaction fails here.
        /// </summary>
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => throw new System.NotSupportedException();
        protected override DbCommand CreateDbCommand() => new FakeSqlCommand { Connection = this };
    }

    public class FakeSqlCommand : DbCommand
    {
        /// <summary>
        /// A real SqlCommand serves only as the owner of a SqlParameterCollection, so added
        /// parameters are SqlParameter objects that the tests can cast.
        /// </summary>
        private readonly SqlCommand _parameters = new SqlCommand();
        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get; set; }
        protected override DbParameterCollection DbParameterCollection => _parameters.Parameters;
        protected override DbTransaction DbTransaction { get; set; }
        public override void Cancel() { }
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() => new SqlParameter();
        /// <summary>
        /// Reports the row count of Result as the number of rows affected.
        /// </summary>
        public override int ExecuteNonQuery() { FakeSqlFactory.LastCommand = this; return FakeSqlFactory.Result.Rows.Count; }
        /// <summary>
        /// Always null, whatever Result holds.
        /// </summary>
        public override object ExecuteScalar() { FakeSqlFactory.LastCommand = this; return null; }
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            FakeSqlFactory.LastCommand = this;
            // Each call gives a new reader over the same Result table.
            return FakeSqlFactory.Result.CreateDataReader();
        }
    }
}
