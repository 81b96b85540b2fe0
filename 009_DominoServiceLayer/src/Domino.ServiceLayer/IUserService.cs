using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.ViewModels;
using Domino.ViewModels.Contracts;
using System;
using System.Collections.Generic;

namespace Domino.ServiceLayer
{
    /// <summary>
    /// User lookup, authentication, OTP, access, locking and single sign-on.
    /// </summary>
    public interface IUserService 
    {

        void FillSecondaryPasswordForCurrentUsers();

        /// <summary>
        /// Get a User model by Id.
        /// </summary>
        /// <param name="id">Id of a User to view.</param>
        /// <returns>A User model.</returns>
        T FindUserById<T>(string id) where T : new();

        /// <summary>
        /// The generic FindUserById&lt;T&gt; uses T only in its return type, so T cannot be
        /// inferred. A call without a type argument therefore binds to this non-generic overload.
        /// </summary>
        User FindUserById(string userId);

        /// <summary>
        /// get User model by username
        /// </summary>
        /// <param name="username"></param>
        /// <returns></returns>
        User FindUserByUsername(string username);

        /// <summary>
        /// Validate the user model before create.
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        List<ErrorMessage> ValidateUserModelBeforeCreate(UserAddModel model);

        /// <summary>
        /// Validate the user model before update.
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        List<ErrorMessage> ValidateUserModelBeforeUpdate(UserViewModel model);

        /// <summary>
        /// save otp in db
        /// </summary>
        /// <param name="model"></param>
        void LogOTP(OTPViewModel model);

        /// <summary>
        /// delete unnecessary otp after successfull login
        /// </summary>
        /// <param name="userName"></param>
        void DeleteOTP(string userName);

        /// <summary>
        /// Checking that a user access to at least one company
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        bool ExistsAnyAccessibleCompanyForUser(string userId);

        /// <summary>
        /// Ids of all companies available to the user by userId
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        List<int> GetAccessibleCompaniesForUser(string userId);

        /// <summary>
        /// Get a user by its username and password
        /// </summary>
        /// <param name="userName">User name.</param>
        /// <param name="password">Password.</param>
        /// <returns>A user</returns>
        Tuple<User, CustomHttpStatusCodes?> AuthenticateUser(string userName, string password, bool otp = false, bool newToken = false);
        /// <summary>
        /// Takes a User instead of credentials and returns the same Tuple shape as
        /// AuthenticateUser, with a nullable status code.
        /// </summary>
        Tuple<User, CustomHttpStatusCodes?> AuthenticateSSOUser(User user);

        /// <summary>
        /// check whether the user has valid access to company or not
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="companyId"></param>
        /// <returns></returns>
        bool AuthorizeUser(string userId, int companyId);

        /// <summary>
        /// Find the active company of a user.
        /// </summary>
        /// <param name="id">User id.</param>
        /// <returns>Active company id </returns>
        int FindActiveCompanyForUser(string id);

        /// <summary>
        /// send OTP in email
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        void SendOTPEmail(OTPViewModel model);

        /// <summary>
        /// T is limited to reference types.
        /// </summary>
        List<T> GetAuthorizedUsersList<T>(int companyId) where T : class;

        /// <summary>
        /// Auto-unlock check to unlock the user if 5 minute is passed since locking
        /// </summary>
        /// <param name="activeCompanyId"></param>
        void AutoUnlock(int activeCompanyId);

        /// <summary>
        /// Add user names to the lockById values
        /// </summary>
        /// <param name="lockByUserInfos"></param>
        void FillUserLockBy<T>(List<T> lockByUserInfos) where T : class, ILockByUserInfo;

        /// <summary>
        /// Save the last state (companyId) of user session in database.
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="activeCompanyId"></param>
        void SetUserActiveCompany(string userId, int activeCompanyId);

        List<ActivePeriod> GetActivePeriods(string userId);

        /// <summary>
        /// Permissions depend on both the active company id and its CompanyType.
        /// </summary>
        List<PermissionType> GetUserPermissions(string userId, int activeCompanyId, CompanyType activeCompanyType);

        /// <summary>
        /// Get a User list by model.
        /// </summary>
        /// <param name="model">Search conditions.</param>
        /// <returns>A User list</returns>
        PageModel<UserViewModel> FilterBy(UserFilterModel model);

        /// <summary>
        /// Create a new User by model.
        /// </summary>
        /// <param name="model">Model for User to create.</param>
        /// <returns>Response model of User create.</returns>
        ResponseModel<UserViewModel> Create(UserAddModel model);

        /// <summary>
        /// Modify a User by the model.
        /// </summary>
        /// <param name="model">Model for User to update.</param>
        /// <returns>Response model of User update.</returns>
        ResponseModel<UserViewModel> Update(UserViewModel model, User user);

        /// <summary>
        /// Overload of ValidateUserModelBeforeUpdate that also takes the User and the current
        /// company id.
        /// </summary>
        List<ErrorMessage> ValidateUserModelBeforeUpdate(UserViewModel model, User user, int currentCompany);

        /// <summary>
        /// Create a user with admin access to amin and SubAdmin companies
        /// use it when there is no valid user with admin role to change login info and add user
        ///
        /// </summary>
        void CreateAdminUser();

        /// <summary>
        /// id and value are both strings, so swapping them still compiles.
        /// </summary>
        bool IsUserNameUnique(string id, string value);

        /// <summary>
        /// currentUserId is passed separately from the model.
        /// </summary>
        CommonResponse ChangeUserState(BaseChangeStateTypeModel<string> model, string currentUserId);

        /// <summary>
        /// Unlock the user by userId
        /// </summary>
        /// <param name="userid"></param>
        /// <returns></returns>
        CommonResponse UnlockUser(string userid, string currentUserId);

        /// <summary>
        /// Get the user information with valid access for the company
        /// </summary>
        /// <param name="id">User Id</param>
        /// <param name="referencePeriod">referencePeriodId</param>
        /// <param name="companyId">companyId</param>
        /// <returns></returns>
        UserAccessUpdateModel GetUserWithAccess(string id, int referencePeriod, int companyId);

        /// <summary>
        /// create a model for otp sending and save it in db and send email
        /// </summary>
        /// <param name="username"></param>
        /// <returns></returns>
        OTPViewModel GetOTPViewModel(string username);

        /// <summary>
        /// get profile info
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        UserProfileModel GetProfile(string id);

        /// <summary>
        /// edit profile
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        ErrorMessage EditProfile(UserProfileModel model);

        /// <summary>
        /// reset the password of the user, send email if successull
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        CommonResponse ResetPassword(ResetPasswordModel model, bool adminReset);

        /// <summary>
        /// Returns only a bool, with no error detail.
        /// </summary>
        bool ForceChangePassword(User user, ForceChangePassword model);

        /// <summary>
        /// isAdd is a nullable bool defaulting to null, so it has three states: true, false and
        /// null.
        /// </summary>
        void SetRefreshSignalByPeriodChange(int periodId, int companyId, string currentUserId, bool? isAdd = null);

        /// <summary>
        /// isAdd behaves the same way as in SetRefreshSignalByPeriodChange: nullable, defaulting to
        /// null.
        /// </summary>
        void SetRefreshSignalByCompanyChange(int companyId, string currentUserId, bool? isAdd = null);

        /// <summary>
        /// Attach user complete name to the list items with userCode
        /// </summary>
        /// <param name="items"></param>
        void SetUserCompleteName(List<IUserNameInfo> items);

        /// <summary>
        /// Update and save the user new accesses and access explanations based on the new data using browsing all exiting records.
        /// </summary>
        /// <param name="model"></param>
        void UpdateUserAccesses(UserAccessUpdateModel model);

        /// <summary>
        /// T has no constraint, and companyId defaults to null.
        /// </summary>
        List<T> GetUsers<T>(int? companyId = null);

        /// <summary>
        /// Same (id, value) string signature as IsUserNameUnique, so argument order is not checked
        /// by the compiler.
        /// </summary>
        bool IsSSoUserNameUnique(string id, string value);
        
        User FindSSOUserByUsername(string username);

        void CreateSSOAccount(string userName);

        /// <summary>
        /// Returns the temp token as a string; GetUserNameByTempToken reads it back and
        /// DeleteTempToken removes it.
        /// </summary>
        string GenerateSSOUserTempToken(string userName);

        SSOLoginStatus GetSSOUserLastStatus(string userName);

        void SetSSOUserLastStatus(string userName, SSOLoginStatus status);

        string GetUserNameByTempToken(string tempToken);

        void DeleteTempToken(string tempToken);

        /// <summary>
        /// Removes temp tokens by user name rather than by token value.
        /// </summary>
        void DeleteTempTokenByUserName(string userName);

        /// <summary>
        /// Same parameters and bool result as ForceChangePassword.
        /// </summary>
        bool SSOSetPassword(User user, ForceChangePassword model);
    }
}
