using System;
using System.Linq.Expressions;

namespace TorleZa.JaUtils
{
    /// <summary>
    /// Joins predicates into one expression that LINQ to Entities can translate: the second
    /// predicate's parameter is replaced by the first one's, so no Invoke node is produced.
    /// </summary>
    public static class CombineExpressions
    {
        public static Expression<Func<T, bool>> CombineWithAndAlso<T>(Expression<Func<T, bool>> first, Expression<Func<T, bool>> second)
        {
            var parameter = first.Parameters[0];
            var secondBody = new ReplaceParameterVisitor(second.Parameters[0], parameter).Visit(second.Body);
            return Expression.Lambda<Func<T, bool>>(Expression.AndAlso(first.Body, secondBody), parameter);
        }

        private class ReplaceParameterVisitor : ExpressionVisitor
        {
            private readonly ParameterExpression _from;
            private readonly ParameterExpression _to;

            public ReplaceParameterVisitor(ParameterExpression from, ParameterExpression to)
            {
                _from = from;
                _to = to;
            }

            protected override Expression VisitParameter(ParameterExpression node)
            {
                return node == _from ? _to : base.VisitParameter(node);
            }
        }
    }
}
