/*
 * Entity Framework mapping for NodeValue that stores Debtor and Creditor as decimals with
 * precision 29 and scale 0, that is, whole numbers of up to 29 digits.
 */
using Domino.DomainClasses;
using System.Data.Entity.ModelConfiguration;
using System.Data.Entity.Infrastructure;

namespace Domino.DataLayer.ContextConfiguration
{
    public class NodeValueEntityConfiguration : EntityTypeConfiguration<NodeValue>
    {
        public NodeValueEntityConfiguration()
        {
            this.Property(b => b.Debtor).HasPrecision(29, 0);
            this.Property(b => b.Creditor).HasPrecision(29, 0);
        }
    }
}
