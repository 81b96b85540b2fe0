/*
 * Tests IUserService creation, user-name validation and sign-in on the in-memory database.
 * CreateUser validates a model, creates the user and reads the stored entity back. Tests can then
 * change that entity's fields and see the effect on the next AuthenticateUser call. That call
 * returns the user and a status that is null on success. The tests cover case-insensitive names,
 * lockout after three wrong passwords and its end, disabled users, and the profile code that ties
 * a hash to its user.
 */
using System;
using System.Linq;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.ServiceLayer;
using Domino.ViewModels;
using Xunit;

namespace Domino.Tests.ServiceLayer.Services
{
    [Collection("TestSite")]
    public class UserServiceTests : IDisposable
    {
        private const string Password = "Secret#2024";
        private readonly AppServices app = new AppServices();
        private readonly IUserService users;

        public UserServiceTests()
        {
            users = app.Get<IUserService>();
        }

        public void Dispose() => app.Dispose();

        /// <summary>
        /// Validation must return an empty list before Create runs. The new entity is then found in
        /// the set by user name.
        /// </summary>
        private User CreateUser(string userName = "maryam")
        {
            var model = new UserAddModel { UserName = userName, FirstName = "مریم", LastName = "احمدی", Password = Password, PasswordMinChar = 8 };
            Assert.Empty(users.ValidateUserModelBeforeCreate(model));
            users.Create(model);
            return app.Db.Set<User>().Single(u => u.UserName == userName);
        }

        [Fact]
        public void CreatedUserSignsInWithItsPasswordOnly()
        {
            var user = CreateUser();

            // The stored hash must differ from the plain password, and a new user starts out
            // active.
            Assert.NotEqual(Password, user.PasswordHash);
            Assert.Equal(StateType.Active, user.StateType);
            // An upper-case user name still signs in and returns the very same entity instance, so
            // the lookup ignores case.
            var ok = users.AuthenticateUser("MARYAM", Password);
            Assert.Same(user, ok.Item1);
            Assert.Null(ok.Item2);

            // A wrong password raises AccessFailedCount on the entity. An unknown user name gets
            // the same status, so the two failures look alike to the caller.
            Assert.Equal(CustomHttpStatusCodes.InvalidUsernamePassword, users.AuthenticateUser("maryam", "Secret#2025").Item2);
            Assert.Equal(1, user.AccessFailedCount);
            Assert.Equal(CustomHttpStatusCodes.InvalidUsernamePassword, users.AuthenticateUser("nobody", Password).Item2);
        }

        [Fact]
        public void UserNameMustBeUniqueIgnoringCase()
        {
            CreateUser();

            var errors = users.ValidateUserModelBeforeCreate(new UserAddModel { UserName = "Maryam", FirstName = "مریم", LastName = "احمدی", Password = Password, PasswordMinChar = 8 });

            Assert.Equal(ErrorCodes.UnacceptableUserName, errors.Single().Code);
        }

        [Fact]
        public void ThirdWrongPasswordLocksUntilTheLockHourPasses()
        {
            var user = CreateUser();
            // Two failures bring the count to two; the third failure locks the user.
            users.AuthenticateUser("maryam", "wrong");
            users.AuthenticateUser("maryam", "wrong");

            Assert.Equal(CustomHttpStatusCodes.UserLocked, users.AuthenticateUser("maryam", "wrong").Item2);
            Assert.True(user.Locked);
            // Once the user is locked, even the correct password is refused.
            Assert.Equal(CustomHttpStatusCodes.UserLocked, users.AuthenticateUser("maryam", Password).Item2);

            // Moving LockTime two hours back ends the lock. The next correct sign-in clears Locked
            // and resets the failure count to 0.
            user.LockTime = DateTime.Now.AddHours(-2);
            Assert.Null(users.AuthenticateUser("maryam", Password).Item2);
            Assert.False(user.Locked);
            Assert.Equal(0, user.AccessFailedCount);
        }

        [Fact]
        public void PassiveOrTamperedUsersAreRefused()
        {
            var user = CreateUser();
            // A disabled user is reported as UserPassive even with the right password.
            user.StateType = StateType.Disabled;
            Assert.Equal(CustomHttpStatusCodes.UserPassive, users.AuthenticateUser("maryam", Password).Item2);

            // the profile code binds the hash to the user: a hash copied from elsewhere does not sign in
            user.StateType = StateType.Active;
            // With another user's ProfileCode, the correct password fails with the ordinary
            // credentials status, not a separate one.
            user.ProfileCode = CreateUser("other").ProfileCode;
            Assert.Equal(CustomHttpStatusCodes.InvalidUsernamePassword, users.AuthenticateUser("maryam", Password).Item2);
        }
    }
}
