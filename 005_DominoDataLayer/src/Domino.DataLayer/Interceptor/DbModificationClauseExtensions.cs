namespace Domino.DataLayer.Interceptor
{
    using System;
    using System.Data.Entity.Core.Common.CommandTrees;
    using System.Data.Entity.Core.Common.CommandTrees.ExpressionBuilder;
    using Domino.CommonResource.Contracts;

    public static class DbModificationClauseExtensions
    {
        /// <summary>
        /// the column that keeps the time of the last change (ILastEditInfo.LastEditTime)
        /// </summary>
        public const string ModifiedColumnName = nameof(ILastEditInfo.LastEditTime);

        /// <summary>
        /// sets the column to the value when the clause writes the column of that name; other clauses stay as they are
        /// </summary>
        public static DbModificationClause UpdateIfMatch(this DbModificationClause clause, string property, DbExpression value)
        {
            var setClause = clause as DbSetClause;
            var propertyExpression = setClause?.Property as DbPropertyExpression;
            if (propertyExpression != null && propertyExpression.Property.Name == property)
                return DbExpressionBuilder.SetClause(propertyExpression, value);

            return clause;
        }

        /// <summary>
        /// stamps the modification time column with the current time
        /// </summary>
        public static DbModificationClause UpdateIfSpecialName(this DbModificationClause clause)
        {
            return clause.UpdateIfMatch(ModifiedColumnName, DbExpression.FromDateTime(DateTime.Now));
        }
    }
}
