/*
 * Pairs a column id with its GroupType value.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class GroupColumn
    {
        public int Id { get; set; }
        public GroupType GroupType { get; set; }
    }
}
