/*
 * Recursive tree of ids in which each branch holds its Id and its child branches; Children starts
 * empty, so a leaf has an empty list, not null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;


namespace Domino.ViewModels
{
    public class BranchModel
    {
        public BranchModel()
        {
            Children = new List<BranchModel>();
        }
        public int Id { get; set; }
        public List<BranchModel> Children { get; set; }
    }
}
