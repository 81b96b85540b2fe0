/*
 * Collects a new user's name, contact details, state, password and SSO details, checked by the
 * user add validator, along with creator info and a display name. PasswordMinChar is ignored by
 * JSON, so it keeps its default unless code sets it.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using FluentValidation.Attributes;
using Newtonsoft.Json;
using System.Linq;

namespace Domino.ViewModels
{
    /// <summary>
    /// Add User View Model
    /// </summary>
    [ValidatorAttribute(typeof(Validators.UserAddValidator))]
    public class UserAddModel : ICreatedByInfo, INameHolder, IUserNameHolder
    {
        #region getter and setters

        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string UserName { get; set; }
        public string PhoneNumber { get; set; }
        public string Mobile { get; set; }
        public string Email { get; set; }
        public string Location { get; set; }
        public StateType StateType { get; set; }
        public string Password { get; set; }
        public string Description { get; set; }
        public string Fax { get; set; }
        public string CreatedByUserId { get; set; }
        public int CreatedByCategoryId { get; set; }
        /// <summary>
        /// Name is not built from the first and last names until CreateName runs.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// To set this user comes from SSO or not
        /// </summary>
        public bool SSOUser { get; set; }
        public SSOLoginStatus SSOUserStatus { get; set; }

        [JsonIgnore]
        public int PasswordMinChar { get; set; }

        #endregion

        #region other methods


        public void CreateName()
        {
            // This joins the names with one space even when a part is null or empty: a null
            // FirstName and LastName "Ray" give " Ray".
            Name = FirstName + " " + LastName;
        }

        #endregion

    }
}
