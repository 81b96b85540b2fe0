/*
 * Records one access of a user at a company, with when it was created and by whom.
 */
using System;

namespace Domino.ViewModels;

public class UserAccessViewModel
{
     public string UserId { get; set; }
    public int AccessId { get; set; }
    public int CompanyId { get; set; }
    public DateTime TimeCreated { get; set; }
    public string CreatedByUserId { get; set; }
    public int CreatedByCategoryId { get; set; }
}
