using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using TorleZa.JaDAL.Configuration;

namespace JaDAL.Tests
{
    /// <summary>
    /// A procedure script as ProceduresManager hands it to the migrations, parsed with SQL Server
    /// 2008's grammar.
    /// </summary>
    public class SqlScript : TSqlFragmentVisitor
    {
        public IList<ParseError> Errors;
        public List<string> Parameters = new List<string>();
        /// <summary>Column names of each SELECT that names its columns, in script order.</summary>
        public List<List<string>> Selects = new List<List<string>>();

        public SqlScript(string name)
        {
            string sql = ProceduresManager.GetCreationQuery(name);
            var fragment = new TSql100Parser(true).Parse(new StringReader(sql ?? ""), out Errors);
            fragment.Accept(this);
        }

        public override void Visit(CreateProcedureStatement node)
        {
            Parameters.AddRange(node.Parameters.Select(p => p.VariableName.Value.TrimStart('@')));
        }

        public override void Visit(QuerySpecification node)
        {
            var columns = node.SelectElements.OfType<SelectScalarExpression>()
                .Where(e => e.ColumnName != null).Select(e => e.ColumnName.Value).ToList();
            if (columns.Count > 0)
                Selects.Add(columns);
        }
    }
}
