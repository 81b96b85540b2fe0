/*
 * Small company tree node with children and user accesses; neither list is created here, so both
 * stay null until assigned.
 */
using System.Collections.Generic;
using Domino.CommonResource.Enums;
using Newtonsoft.Json;

namespace Domino.ViewModels
{
    public class CompanyTinyViewModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public CompanyType CompanyType { get; set; }
        public List<CompanyTinyViewModel> Children { get; set; }
        public List<UserAccessAddModel> UserAccesses { get; set; }
    }
}
