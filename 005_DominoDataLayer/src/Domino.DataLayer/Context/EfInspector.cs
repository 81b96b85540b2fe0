using System.Data.Entity;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure;
using System.Linq;
using Domino.Utility.Helper;

namespace Domino.DataLayer.Context
{
    /// <summary>
    /// Reports how the model maps to the database
    /// </summary>
    public static class EfInspector
    {
        /// <summary>
        /// writes to the log the precision and scale of every decimal column of the store model
        /// </summary>
        public static string[] PrintDecimalPrecisions(DbContext context)
        {
            var workspace = ((IObjectContextAdapter)context).ObjectContext.MetadataWorkspace;
            var lines = workspace.GetItems<EntityType>(DataSpace.SSpace)
                .SelectMany(entity => entity.Properties
                    .Where(p => p.TypeName == "decimal")
                    .Select(p => $"{entity.Name}.{p.Name}: decimal({p.Precision}, {p.Scale})"))
                .ToArray();

            Logger.WriteEntry("DecimalPrecisions", lines);
            return lines;
        }
    }
}
