/*
 * Rewrites Entity Framework command trees before SQL is generated. For inserts, a TimeCreated set
 * clause is given the current local time, and for both inserts and updates every set clause goes
 * through UpdateIfSpecialName. TreeCreated picks the handler by data space and tree kind. The two
 * private helpers build replacement trees, because a command tree is immutable and can only be
 * swapped through interceptionContext.Result.
 */
namespace Domino.DataLayer.Interceptor
{
    using System;
    using System.Data.Entity.Core.Common.CommandTrees;
    using System.Data.Entity.Infrastructure.Interception;
    using System.Linq;

    public class CreatedAndModifiedDateInterceptor : IDbCommandTreeInterceptor
    {
        public const string CreatedColumnName = "TimeCreated";

        public void TreeCreated(DbCommandTreeInterceptionContext interceptionContext)
        {
            // Store-space trees are handled for both updates and inserts, conceptual-space trees
            // only for inserts, and any other data space leaves the result untouched.
            switch (interceptionContext.OriginalResult.DataSpace)
            {
                case System.Data.Entity.Core.Metadata.Edm.DataSpace.SSpace:
                    if (interceptionContext.OriginalResult is DbUpdateCommandTree updateCommand)
                    {
                        interceptionContext.Result = HandleUpdateCommand(updateCommand);
                    }
                    else if (interceptionContext.OriginalResult is DbInsertCommandTree storeInsertCommand)
                    {
                        interceptionContext.Result = HandleInsertCommand(storeInsertCommand);
                    }

                    break;
                case System.Data.Entity.Core.Metadata.Edm.DataSpace.CSpace:
                    // Reads Result rather than OriginalResult, so an insert tree already replaced
                    // by an earlier interceptor is the one rebuilt.
                    if (interceptionContext.Result is DbInsertCommandTree insertCommand)
                    {
                        interceptionContext.Result = HandleInsertCommand(insertCommand);
                    }

                    break;
            }
        }

        private static DbCommandTree HandleInsertCommand(DbInsertCommandTree insertCommand)
        {
            // Captured once, so every clause of a single insert receives the same timestamp.
            var now = DateTime.Now;

            // Each clause first goes to UpdateIfMatch with the column name and a constant DateTime
            // expression, then to UpdateIfSpecialName. ToList fixes the results before they are
            // wrapped read-only.
            var setClauses = insertCommand.SetClauses
                .Select(clause => clause.UpdateIfMatch(CreatedColumnName, DbExpression.FromDateTime(now)))
                .Select(clause => clause.UpdateIfSpecialName())
                .ToList();

            return new DbInsertCommandTree(insertCommand.MetadataWorkspace, insertCommand.DataSpace, insertCommand.Target, setClauses.AsReadOnly(), insertCommand.Returning);
        }

        private static DbCommandTree HandleUpdateCommand(DbUpdateCommandTree updateCommand)
        {
            var setClauses = updateCommand.SetClauses
                .Select(clause => clause.UpdateIfSpecialName())
                .ToList();

            // Keeps the original target and predicate but passes null as the returning expression,
            // so the rebuilt update has no returning clause.
            return new DbUpdateCommandTree(updateCommand.MetadataWorkspace, updateCommand.DataSpace, updateCommand.Target, updateCommand.Predicate, setClauses.AsReadOnly(), null);
        }
    }
}
