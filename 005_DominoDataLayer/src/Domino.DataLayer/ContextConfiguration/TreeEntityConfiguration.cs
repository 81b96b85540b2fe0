/*
 * Entity Framework mapping for Tree that turns off database generation of Id, so each tree's key
 * must be set by the application before insert.
 */
using Domino.DomainClasses;
using System.Data.Entity.ModelConfiguration;
using System.ComponentModel.DataAnnotations.Schema;

namespace Domino.DataLayer.ContextConfiguration
{
    public class TreeEntityConfiguration : EntityTypeConfiguration<Tree>
    {
        public TreeEntityConfiguration()
        {
            Property(b => b.Id).HasDatabaseGeneratedOption(DatabaseGeneratedOption.None);
        }
    }
}
