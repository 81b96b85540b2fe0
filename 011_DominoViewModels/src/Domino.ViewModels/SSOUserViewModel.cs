/*
 * User record with employee code, names and credentials; FullName joins FirstName and LastName
 * with one space, so "A" and "B" give "A B" and a null part counts as empty.
 */
namespace Domino.ViewModels
{
    public class SSOUserViewModel
    {
        public long EmployeeCode { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string FullName => FirstName + " " + LastName;
        public string Username { get; set; }
        public string Password { get; set; }

    }
}
