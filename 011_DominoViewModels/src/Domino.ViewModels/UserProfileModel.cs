/*
 * Holds a user's profile, with a string id and name from its base plus a user name, first and last
 * names, location and contact details.
 */
using Domino.CommonResource.Contracts;

namespace Domino.ViewModels
{
    public class UserProfileModel : IdNameHolderModel<string>, IUserNameHolder
    {
        public string UserName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Location { get; set; }
        public string Fax { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public string Mobile { get; set; }
    }
}
