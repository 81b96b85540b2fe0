/*
 * Manages user accounts over the unit of work's User, Access and UserAccess sets: creation and
 * validation, profile and state edits, password hashing and resets, login checks with failure
 * counting and locking, one-time passwords, SSO accounts and temporary tokens, and per-company
 * access and permissions. Changes are marked on entities and committed through the shared unit of
 * work, and several paths then push a status code to a user's tokens through the token service so
 * clients refresh or must sign in again. Every path that stores a password writes PasswordHash
 * together with a ProfileCode derived from the user id and that hash, and password login requires
 * both to match, so the two must change together. OTP and SSO temporary-token records go either to
 * OTPHandler/SSOHandler or, when SystemConfigs.EnableLiteDB is set, to the simple file storage.
 */
namespace Domino.ServiceLayer
{
    using Domino.ActionLogger;
    using Domino.DataLayer.Contracts;
    using Domino.DomainClasses;
    using Domino.DomainClasses.BaseModels;
    using Domino.Security.Handler;
    using Domino.Utility.Extensions;
    using Domino.Utility.Helper;
    using Domino.ViewModels;
    using Domino.ViewModels.Contracts;
    using Domino.ViewModels.Utility;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Entity;
    using System.Linq;
    using System.Linq.Expressions;
    using AutoMapper;
    using Constants = Domino.CommonResource.Constants;
    using Enums = Domino.CommonResource.Enums;
    using Patterns = Domino.CommonResource.Patterns;
    using System.Web;
    using System.Web.Configuration;
    using Domino.CommonResource.Contracts;

    /// <summary>
    /// User service of the system.
    /// </summary>
    public class UserService : IUserService
    {
        #region [ Fields ]

        /// <summary>
        /// Shared unit of work; all entity sets below come from it, so MarkAsChanged and Commit
        /// here persist changes made through any of them.
        /// </summary>
        private readonly IUnitOfWork uow;
        private readonly IMapper mapper;
        /// <summary>
        /// Entity sets are taken from the unit of work once in the constructor and queried directly
        /// by every lookup, filter and authorization method.
        /// </summary>
        private readonly IDbSet<User> dboUser;
        private readonly IDbSet<Access> dboAccess;
        private readonly IDbSet<UserAccess> dboUserAccess;
        private readonly ICompanyService companyService;
        private readonly IFluentValidationService validationService;
        /// <summary>
        /// Receives per-user token status codes (passive, profile changed, forced password change,
        /// refresh) so sessions learn about account changes without a new login.
        /// </summary>
        private readonly ITokenService tokenHandler;
        /// <summary>
        /// File-based store holding OTP and SSO temporary-token records; the methods here use it
        /// only on their EnableLiteDB paths, while LogOTP and DeleteOTP use it whenever they are
        /// called.
        /// </summary>
        private readonly FileStorage.Storage.ISimpleFileStorage _simpleFileStorage;

        #endregion

        #region [ Constructors ]

        /// <summary>
        /// Initializes a new instance of the <see cref="UserService" /> class.
        /// </summary>
        /// <param name="mapper">The mapper.</param>
        /// <param name="uow">The unit of work.</param>
        /// <param name="companyService">The company service.</param>
        /// <param name="validationService">The validation service.</param>
        /// <param name="tokenHandler">The token handler.</param>
        /// <param name="simpleFileStorage">The simple file storage.</param>
        public UserService(IMapper mapper, IUnitOfWork uow, ICompanyService companyService, IFluentValidationService validationService, ITokenService tokenHandler, FileStorage.Storage.ISimpleFileStorage simpleFileStorage)
        {
            this.uow = uow;
            this.companyService = companyService;
            this.validationService = validationService;
            this.tokenHandler = tokenHandler;
            this.mapper = mapper;
            // The three sets must be resolved after uow is assigned, since they are read from it.
            dboUser = this.uow.Set<User>();
            dboAccess = this.uow.Set<Access>();
            dboUserAccess = this.uow.Set<UserAccess>();
            _simpleFileStorage = simpleFileStorage;
        }

        #endregion

        #region [ Profile ]
        /// <summary>
        /// Gets User Profile.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>
        /// User Model
        /// </returns>
        public UserProfileModel GetProfile(string id)
        {
            // Delegates to the generic lookup, so a mapping exception yields an empty
            // UserProfileModel instead of propagating.
            return FindUserById<UserProfileModel>(id);
        }

        #endregion

        #region [ UserService implementations ]

        /// <summary>
        /// Existses the any accessible company for user.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <returns>
        /// True/False
        /// </returns>
        public bool ExistsAnyAccessibleCompanyForUser(string userId)
        {
            // True as soon as one UserAccess row exists for the user, whatever company or access
            // type it names.
            return dboUserAccess.Any(x => x.UserId == userId);
        }

        /// <summary>
        /// Gets the accessible companies for user.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <returns>
        /// List of company ids
        /// </returns>
        public List<int> GetAccessibleCompaniesForUser(string userId)
        {
            // A user can hold several access rows per company, so ids are deduplicated before
            // being handed to the company service.
            var accessibleCompanyIdList = dboUserAccess.Where(x => x.UserId == userId).Select(x => x.CompanyId).Distinct().ToList();

            // The company service's result is deduplicated again before returning, so callers get
            // each company id once.
            return companyService.EnableCompanyByIdList(accessibleCompanyIdList).Distinct().ToList();
        }

        #region [ Create ]
        /// <summary>
        /// Validates the user model before create.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <returns>
        /// Error messages if any exist
        /// </returns>
        public List<ErrorMessage> ValidateUserModelBeforeCreate(UserAddModel model)
        {
            // Checks run in stages and stop at the first failing stage: field validation, then
            // user name uniqueness, then password strength; later stages are skipped when an
            // earlier one reports errors.
            List<ErrorMessage> errors = validationService.Validate(model);
            if (CollectionHelpers.HasItems(errors))
            {
                return errors;
            }

            //UserName uniqueness
            if (!IsUserNameUnique(null, model.UserName))
            {
                errors.Add(new ErrorMessage { Code = Constants.ErrorCodes.UnacceptableUserName });
                return errors;
            }

            if (!IsPasswordAcceptable(model.Password))
            {
                // The #MinCount placeholder carries the configured minimum length so the client
                // message can show it, for example "8" when PasswordMinChar is 8.
                errors.Add(new ErrorMessage(Constants.ErrorCodes.UnacceptablePassword,
                    new KeyValuePair { Key = "#MinCount", Value = SystemConfigs.PasswordMinChar.ToString() }
                ));
                return errors;
            }

            return errors;
        }
        /// <summary>
        /// Validates the user model before update.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <returns>
        /// Error messages if any exist
        /// </returns>
        public List<ErrorMessage> ValidateUserModelBeforeUpdate(UserViewModel model)
        {
            // The user is fetched before field validation, but only reported as RecordNotFound
            // once the model itself is valid.
            User user = FindUserById(model.Id);
            List<ErrorMessage> errors = validationService.Validate(model);
            if (CollectionHelpers.HasItems(errors))
            {
                return errors;
            }

            if (user == null)
            {
                errors.Add(new ErrorMessage
                {
                    Code = Constants.ErrorCodes.RecordNotFound
                });
            }

            return errors;
        }

        /// <summary>
        /// Creates a new User.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <returns>
        /// Response model
        /// </returns>
        public ResponseModel<UserViewModel> Create(UserAddModel model)
        {
            ResponseModel<UserViewModel> result = new ResponseModel<UserViewModel>();
            // New users are forced to Active regardless of the state the caller sent.
            model.StateType = Enums.StateType.Active;
            // AddUser assigns the id, hashes the password, derives the ProfileCode and commits
            // before the entity is mapped back.
            User user = AddUser(model);
            UserViewModel outputModel = mapper.Map<UserViewModel>(user);
            // Added marks the returned view model as newly created for the caller.
            outputModel.Added = true;
            result.Models.Add(outputModel);
            return result;
        }

        #endregion

        #region [ Update ]

        /// <summary>
        /// Validates the user model before update.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="user">The user.</param>
        /// <param name="currentCompany">The current company.</param>
        /// <returns>
        /// Error messages if any exist
        /// </returns>
        public List<ErrorMessage> ValidateUserModelBeforeUpdate(UserViewModel model, User user, int currentCompany)
        {
            // The user is supplied by the caller; a null user is reported as RecordNotFound only
            // after field validation passes.
            List<ErrorMessage> errors = validationService.Validate(model);

            if (CollectionHelpers.HasItems(errors))
            {
                return errors;
            }

            if (user == null)
            {
                errors.Add(new ErrorMessage
                {
                    Code = Constants.ErrorCodes.RecordNotFound
                });
                return errors;
            }

            // Only the company that created the user may edit it: the active company must equal
            // the user's CreatedByCategoryId.
            if (currentCompany != user.CreatedByCategoryId)
            {
                errors.Add(new ErrorMessage(Constants.ErrorCodes.UserCantBeEditedByAnotherCompany));
            }

            return errors;
        }

        /// <summary>
        /// Updates the specified model.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="user">The user.</param>
        /// <returns>
        /// Response model
        /// </returns>
        public ResponseModel<UserViewModel> Update(UserViewModel model, User user)
        {
            ResponseModel<UserViewModel> result = new ResponseModel<UserViewModel>();
            // UpdateUserProperties commits before mapping, so the returned model reflects the
            // saved record.
            user = UpdateUserProperties(model, user);
            result.Models.Add(mapper.Map<UserViewModel>(user));
            return result;
        }

        #endregion

        #endregion

        #region [ Helpers ]

        /// <summary>
        /// Single entry point for hashing, used for stored passwords, the password-length check and
        /// OTP comparison.
        /// </summary>
        private string GetPasswordHash(string model)
        {
            return CryptoHelper.HashPassword(model);
        }

        private string GetProfileCode(string passwordHash, string userId)
        {
            // The combined string is encrypted with CryptoHelper to form the ProfileCode stored on
            // the user.
            return CryptoHelper.Encrypt(GenerateProfileCode(passwordHash, userId));
        }

        private string GenerateProfileCode(string hashedPassword, string userId)
        {
            // Joins id and hash with a caret, e.g. id "abc" and hash "H" give "abc^H"; the same
            // format must be produced at login for IsSecondaryPasswordEqual to match.
            return userId + "^" + hashedPassword;
        }

        private bool IsPasswordAcceptable(string password)
        {
            // Length must lie between PasswordMinChar and 20 inclusive; with a minimum of 8, a
            // 7-character or 21-character password is rejected.
            if (password.Length < SystemConfigs.PasswordMinChar || password.Length > 20)
            {
                return false;
            }

            // All three patterns must match somewhere in the password; failing any one rejects it.
            if (!RegexHandler.IsMatch(password, Patterns.GeneralPatterns.LettersPattern)
                || !RegexHandler.IsMatch(password, Patterns.GeneralPatterns.DigitPattern)
                || !RegexHandler.IsMatch(password, Patterns.GeneralPatterns.SpecialCharactersPattern)
            )
            {
                return false;
            }

            // The password is hashed here only to check that its hash length does not exceed 128
            // characters; the hash is not stored by this method.
            string hashedPassword = GetPasswordHash(password);

            if (hashedPassword.Length > 128)
            {
                return false;
            }

            return true;
        }

        private User AddUser(UserAddModel model)
        {
            User user = mapper.Map<User>(model);
            // A fresh GUID string is the primary key; it must be set before the ProfileCode, which
            // embeds the id.
            user.Id = Guid.NewGuid().ToString();
            user.PasswordHash = GetPasswordHash(model.Password);
            // ProfileCode depends on both the hash and the id, so it is computed after both are
            // set.
            user.ProfileCode = GetProfileCode(user.PasswordHash, user.Id);

            // When expiry is enabled the first deadline is PasswordDueMonth months from creation,
            // e.g. 3 gives three months from now; otherwise PasswordExpireDate is left as mapped.
            if (SystemConfigs.ShouldPasswordExpires)
            {
                user.PasswordExpireDate = DateTime.Now.AddMonths(SystemConfigs.PasswordDueMonth);
            }

            dboUser.Add(user);
            // Committed immediately so the returned entity, including its generated id, is
            // persisted before callers use it.
            uow.Commit();
            return user;
        }

        /// <summary>
        /// Creates the admin user.
        /// </summary>
        public void CreateAdminUser()
        {
            // Makes the method repeatable: if an account with the system admin user name exists,
            // nothing is created or changed.
            if (dboUser.Any(x => x.UserName == UserNameHolderExtensions.GetSystemAdminUsername()))
            {
                return;
            }

            User user = new User
            {
                Id = Guid.NewGuid().ToString(),
                UserName = UserNameHolderExtensions.GetSystemAdminUsername(),
                PasswordHash = GetPasswordHash(WebConfigurationManager.AppSettings["AdminPassword"]),
                FirstName = "System",
                LastName = UserNameHolderExtensions.GetSystemAdminUsername(),
                CreatedByUserId = string.Empty,
                CreatedByCategoryId = companyService.GetRootId(),
                StateType = Enums.StateType.Active
            };

            // Set after the object initializer because the ProfileCode needs the Id and
            // PasswordHash already assigned.
            user.ProfileCode = GetProfileCode(user.PasswordHash, user.Id);
            user.ActiveCompanyId = user.CreatedByCategoryId;


            dboUser.Add(user);

            uow.Commit();
        }

        /// <summary>
        /// Copies contact and description fields only; user name, password, state and lock fields
        /// are left untouched.
        /// </summary>
        private User UpdateUserProperties(UserViewModel model, User user)
        {
            user.Description = model.Description;
            user.Location = model.Location;
            user.FirstName = model.FirstName;
            user.LastName = model.LastName;
            user.Fax = model.Fax;
            user.PhoneNumber = model.PhoneNumber;
            user.Mobile = model.Mobile;
            user.Email = model.Email;

            uow.MarkAsChanged(user);

            uow.Commit();
            return user;
        }

        #endregion

        #region [ Authentication ]

        /// <summary>
        /// Authenticates the user.
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <param name="password">The password.</param>
        /// <param name="otp">if set to <c>true</c> [otp].</param>
        /// <param name="newToken">if set to <c>true</c> [sso new token].</param>
        /// <returns>
        /// User model to authenticate against
        /// </returns>
        public Tuple<User, Enums.CustomHttpStatusCodes?> AuthenticateUser(string userName, string password, bool otp = false, bool newToken = false)
        {
            // An empty user name returns a null tuple rather than a tuple with a status, so
            // callers must check the result itself for null.
            if (string.IsNullOrEmpty(userName))
            {
                return null;
            }

            // The lookup ignores case, so "Admin" and "admin" find the same account.
            User user = FindUserByUsername(userName);

            if (user == null)
            {
                return new Tuple<User, Enums.CustomHttpStatusCodes?>(null, Enums.CustomHttpStatusCodes.InvalidUsernamePassword);
            }

            // The system admin bypasses the SSO check, auto-unlock, OTP and password expiry, and
            // is handled by ProtectedAuthenticateUser.
            if (userName.IsSystemAdmin())
            {
                return ProtectedAuthenticateUser(user, password);
            }

            // SSO accounts cannot sign in here unless a new token is being issued for them;
            // otherwise the result carries the Unknown status.
            if (user.SSOUser && newToken == false)
            {
                return new Tuple<User, Enums.CustomHttpStatusCodes?>(null, Enums.CustomHttpStatusCodes.Unknown);
            }

            //User Lock Management
            if (user.Locked)
            {
                // Lock age is measured in hours; with UserLockDurationHour 24, a lock set 10 hours
                // ago returns UserLocked, while one set 30 hours ago with auto-unlock enabled
                // clears the lock and lets the login continue.
                DateTime now = DateTime.Now;
                TimeSpan? timeSpan = now - user.LockTime;
                //User is not allowed to login
                if (!SystemConfigs.EnableAutoUserUnLock || timeSpan?.TotalHours < SystemConfigs.UserLockDurationHour)
                {
                    return new Tuple<User, Enums.CustomHttpStatusCodes?>(user, Enums.CustomHttpStatusCodes.UserLocked);
                }

                //Out of Lock duration, User is now allowed to login
                if (SystemConfigs.EnableAutoUserUnLock && timeSpan?.TotalHours > SystemConfigs.UserLockDurationHour)
                {
                    UnlockUser(user);
                }
            }

            //Apply password and otp validation
            Enums.CustomHttpStatusCodes? validationResult = HandlePasswordAndOTPValidation(password, user, otp);
            if (validationResult.HasValue)
            {
                return new Tuple<User, Enums.CustomHttpStatusCodes?>(user, validationResult);
            }

            if (user.StateType == Enums.StateType.Passive)
            {
                return new Tuple<User, Enums.CustomHttpStatusCodes?>(user, Enums.CustomHttpStatusCodes.UserPassive);
            }

            if (user.ForceToChangePassword)
            {
                return new Tuple<User, Enums.CustomHttpStatusCodes?>(user, Enums.CustomHttpStatusCodes.ForceChangePassword);
            }

            // The shared SSO user name is exempt from password expiry; every other account is
            // checked.
            if (!string.Equals((user.UserName), UserNameHolderExtensions.GetSSOUsername(), StringComparison.OrdinalIgnoreCase)) //SSOUser
            {
                // With expiry enabled, a missing PasswordExpireDate counts as expired, and the
                // persisted force-change flag makes later attempts stop at the ForceChangePassword
                // check instead.
                if (SystemConfigs.ShouldPasswordExpires && (!user.PasswordExpireDate.HasValue || user.PasswordExpireDate < DateTime.Now))
                {
                    ChangeForceToChangePassword(user);
                    return new Tuple<User, Enums.CustomHttpStatusCodes?>(user, Enums.CustomHttpStatusCodes.PasswordExpired);
                }
            }

            // On success the user's pending OTP is removed from whichever store holds it, so the
            // same code cannot be used for a later login.
            if (!SystemConfigs.EnableLiteDB)
                OTPHandler.DeleteOTP(userName);
            else
                DeleteOTP(userName);

            return new Tuple<User, Enums.CustomHttpStatusCodes?>(user, null);
        }

        /// <summary>
        /// Admin login path: a locked admin is refused outright with no time-based unlock, and only
        /// the password (never an OTP) is accepted.
        /// </summary>
        private Tuple<User, Enums.CustomHttpStatusCodes?> ProtectedAuthenticateUser(User user, string password)
        {
            //User is Locked
            if (user.Locked)
            {
                return new Tuple<User, Enums.CustomHttpStatusCodes?>(user, Enums.CustomHttpStatusCodes.UserLocked);
            }

            //User is not present or match is not found => Login Failed
            Enums.CustomHttpStatusCodes? validationResult = HandlePasswordAndOTPValidation(password, user, false);
            if (validationResult.HasValue)
            {
                return new Tuple<User, Enums.CustomHttpStatusCodes?>(user, validationResult);
            }

            //User is passive
            if (user.StateType == Enums.StateType.Passive)
            {
                return new Tuple<User, Enums.CustomHttpStatusCodes?>(user, Enums.CustomHttpStatusCodes.UserPassive);
            }

            return new Tuple<User, Enums.CustomHttpStatusCodes?>(user, null);
        }

        /// <summary>
        /// Authenticates the SSO user.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <returns>
        /// User model to authenticate against
        /// </returns>
        public Tuple<User, Enums.CustomHttpStatusCodes?> AuthenticateSSOUser(User user)
        {
            //User Lock Management
            if (user.Locked)
            {
                // Same lock window rule as AuthenticateUser: auto-unlock must be enabled and the
                // lock must be older than UserLockDurationHour before the user is unlocked.
                TimeSpan? lockedFor = DateTime.Now - user.LockTime;
                //User is not allowed to login
                if (!SystemConfigs.EnableAutoUserUnLock || lockedFor?.TotalHours < SystemConfigs.UserLockDurationHour)
                {
                    return new Tuple<User, Enums.CustomHttpStatusCodes?>(user, Enums.CustomHttpStatusCodes.UserLocked);
                }

                //Out of Lock duration, User is now allowed to login
                if (SystemConfigs.EnableAutoUserUnLock && lockedFor?.TotalHours > SystemConfigs.UserLockDurationHour)
                {
                    UnlockUser(user);
                }
            }

            if (user.StateType == Enums.StateType.Passive)
            {
                return new Tuple<User, Enums.CustomHttpStatusCodes?>(user, Enums.CustomHttpStatusCodes.UserPassive);
            }

            if (user.ForceToChangePassword)
            {
                return new Tuple<User, Enums.CustomHttpStatusCodes?>(user, Enums.CustomHttpStatusCodes.ForceChangePassword);
            }

            if (!string.Equals(user.UserName, UserNameHolderExtensions.GetSSOUsername(), StringComparison.OrdinalIgnoreCase)
                && SystemConfigs.ShouldPasswordExpires
                && (!user.PasswordExpireDate.HasValue || user.PasswordExpireDate < DateTime.Now))
            {
                ChangeForceToChangePassword(user);
                return new Tuple<User, Enums.CustomHttpStatusCodes?>(user, Enums.CustomHttpStatusCodes.PasswordExpired);
            }

            return new Tuple<User, Enums.CustomHttpStatusCodes?>(user, null);
        }

        /// <summary>
        /// Persists the flag immediately so the next login attempt returns ForceChangePassword
        /// before reaching the expiry check.
        /// </summary>
        private User ChangeForceToChangePassword(User user)
        {
            user.ForceToChangePassword = true;
            uow.MarkAsChanged(user);
            uow.Commit();
            return user;
        }

        /// <summary>
        /// Creates the SSO account.
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        public void CreateSSOAccount(string userName)
        {
            // The account is created Active with SSO status Started under the company root id, and
            // goes through AddUser so it gets an id, hash and ProfileCode like any other user.
            UserAddModel ssoModel = new UserAddModel()
            {
                FirstName = "System",
                LastName = userName,
                UserName = userName,
                Password = "NotSet",
                SSOUser = true,
                StateType = Enums.StateType.Active,
                SSOUserStatus = Enums.SSOLoginStatus.Started,
                CreatedByCategoryId = companyService.GetCompanyRootId()
            };
            AddUser(ssoModel);
        }

        /// <summary>
        /// Generates SSO user temporary token.
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <returns>
        /// SSO user temporary token
        /// </returns>
        public string GenerateSSOUserTempToken(string userName)
        {
            // Without LiteDB the token is issued by SSOHandler; with LiteDB a GUID is generated
            // and stored in the file storage.
            if (!SystemConfigs.EnableLiteDB)
                return SSOHandler.AddOrUpdateSSOTemp(userName);
            else
            {
                var guidValue = Guid.NewGuid().ToString();
                var tmp = new ViewModels.SSOTempTokenModel()
                {
                    UserName = userName,
                    TempToken = guidValue,
                    TimeCreated = DateTime.Now
                };
                // Any earlier token for this user, matched case-insensitively, is deleted before
                // the new one is written.
                _simpleFileStorage.Delete<ViewModels.SSOTempTokenModel>(SSOHandler.TempTokenFileName, t => t.UserName.ToLower() == userName.ToLower(), string.Empty);
                _simpleFileStorage.AddOrUpdate<ViewModels.SSOTempTokenModel>(SSOHandler.TempTokenFileName, tmp, string.Empty);
                return guidValue;
            }

        }

        /// <summary>
        /// Gets the SSO user last status.
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <returns>
        /// SSO Login status
        /// </returns>
        public Domino.CommonResource.Enums.SSOLoginStatus
            GetSSOUserLastStatus(string userName)
        {
            // Matches the user name exactly and returns Unknown when no user is found.
            return dboUser.FirstOrDefault(t => t.UserName == userName)?.SSOUserStatus ??
                   Enums.SSOLoginStatus.Unknown;
        }

        /// <summary>
        /// Sets the SSO user last status.
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <param name="status">The status.</param>
        public void SetSSOUserLastStatus(string userName, Domino.CommonResource.Enums.SSOLoginStatus status)
        {
            // Unlike the getter, this lookup ignores case; a missing user makes the call a no-op.
            var u = dboUser.FirstOrDefault(t => t.UserName.ToLower() == userName.ToLower());
            if (u == null)
                return;
            u.SSOUserStatus = status;
            uow.MarkAsChanged(u);
            uow.Commit();
        }

        /// <summary>
        /// Gets the user name by temporary token. 
        /// </summary>
        /// <param name="tempToken">The temporary token.</param>
        /// <returns>
        /// User's name by given temporary token
        /// </returns>
        public string GetUserNameByTempToken(string tempToken)
        {
            // On the LiteDB path an unknown token yields an empty string rather than null.
            if (!SystemConfigs.EnableLiteDB)
                return SSOHandler.GetUserNameByTempToken(tempToken);
            else
                return _simpleFileStorage.Find<ViewModels.SSOTempTokenModel>(SSOHandler.TempTokenFileName, t => t.TempToken == tempToken, string.Empty)?.UserName ?? string.Empty;
        }


        /// <summary>
        /// Deletes the temporary token.
        /// </summary>
        /// <param name="tempToken">The temporary token.</param>
        public void DeleteTempToken(string tempToken)
        {
            if (!SystemConfigs.EnableLiteDB)
                SSOHandler.DeleteTempToken(tempToken);
            else
                _simpleFileStorage.Delete<ViewModels.SSOTempTokenModel>(SSOHandler.TempTokenFileName, t => t.TempToken == tempToken, string.Empty);
        }

        public void DeleteTempTokenByUserName(string userName)
        {
            SSOHandler.DeleteSSOUser(userName);
        }

        /// <summary>
        /// Handles the password validation.
        /// </summary>
        /// <param name="password">The password.</param>
        /// <param name="user">The user.</param>
        /// <param name="otp">if set to <c>true</c> [otp].</param>
        /// <returns>
        /// If Failed response result, otherwise null
        /// </returns>
        private Enums.CustomHttpStatusCodes? HandlePasswordAndOTPValidation(string password, User user, bool otp)
        {
            // In OTP mode the submitted password is treated as the one-time code; a missing or
            // expired OTP returns immediately without touching the failure count.
            if (otp)
            {
                Enums.CustomHttpStatusCodes? otpvalidationResult = HandleOTPValidation(password, user);
                if (otpvalidationResult.HasValue)
                {
                    return otpvalidationResult;
                }
            }
            else
            {
                HandlePasswordValidation(password, user);
            }

            // Both handlers reset the failure count to zero on success and increment it on
            // failure, so any remaining count means this attempt failed; it is reported as
            // UserLocked once the failure locked the account.
            if (user.AccessFailedCount > 0)
            {
                return user.Locked ? Enums.CustomHttpStatusCodes.UserLocked : Enums.CustomHttpStatusCodes.InvalidUsernamePassword;
            }

            return null;
        }

        /// <summary>
        /// Handles the otp validation.
        /// </summary>
        /// <param name="password">The password.</param>
        /// <param name="user">The user.</param>
        /// <returns>
        /// If Failed response result, otherwise null
        /// </returns>
        private Enums.CustomHttpStatusCodes? HandleOTPValidation(string password, User user)
        {
            // The stored OTP is hashed here so it can be compared with the submitted code through
            // the same hash verification as passwords.
            string oTPHashed = null;
            OTPViewModel signalRConnectionId = null;
            if (!SystemConfigs.EnableLiteDB)
            {
                signalRConnectionId = OTPHandler.FindOtpUser(user.UserName);
                if (signalRConnectionId != null)
                    oTPHashed = this.GetPasswordHash(signalRConnectionId.OTP);
            }
            else
            {
                // On the LiteDB path the OTP record is looked up by exact user name, with its Date
                // passed as the ordering key.
                signalRConnectionId =
                    _simpleFileStorage.Find<ViewModels.OTPViewModel>(OTPHandler.OTPFileName, a => a.UserName == user.UserName, a => a.Date, false, string.Empty)
                    ?? null;
                if (signalRConnectionId != null)
                    oTPHashed = this.GetPasswordHash(signalRConnectionId.OTP);
            }
            // No OTP record for the user is reported the same way as a wrong password.
            if (signalRConnectionId == null || oTPHashed == null)
            {
                return Enums.CustomHttpStatusCodes.InvalidUsernamePassword;
            }

            //OTP expires after 5 minutes

            TimeSpan? otpDate = (DateTime.Now - signalRConnectionId.Date);
            // A record without a Date gives a zero age and is treated as fresh; e.g. an OTP
            // created 6 minutes ago exceeds the 5-minute limit and returns OTPExpired.
            double timespan = otpDate?.TotalMinutes ?? 0;
            if (timespan > 5)
            {
                return Enums.CustomHttpStatusCodes.OTPExpired;
            }

            bool userValidated = IsPasswordHashEqual(password, oTPHashed);
            // Only a code checked within its validity window affects the failure count and lock
            // state.
            SetLockCountLockState(userValidated, user);
            return null;
        }

        /// <summary>
        /// Handles the password validation.
        /// </summary>
        /// <param name="password">The password.</param>
        /// <param name="user">The user.</param>
        private void HandlePasswordValidation(string password, User user)
        {
            // Both checks must pass: the password against the stored hash, and the stored
            // ProfileCode against a fresh encryption of id and hash, so a hash changed without its
            // ProfileCode fails login.
            bool userValidated = IsPasswordHashEqual(password, user.PasswordHash) && IsSecondaryPasswordEqual(user.Id, user.PasswordHash, user.ProfileCode);

            SetLockCountLockState(userValidated, user);
        }

        /// <summary>
        /// Gets the otp view model.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <returns>
        /// OtpViewModel
        /// </returns>
        public OTPViewModel GetOTPViewModel(string username)
        {
            // Returns null for an empty or unknown user name; otherwise OTPHandler builds the
            // model from the found user.
            if (string.IsNullOrEmpty(username))
            {
                return null;
            }

            User user = FindUserByUsername(username);

            if (user == null)
            {
                return null;
            }

            return OTPHandler.GetOtpViewModel(user);
        }

        /// <summary>
        /// Sends the otp email.
        /// </summary>
        /// <param name="model">The model.</param>
        public void SendOTPEmail(OTPViewModel model)
        {
            // A new 6-digit numeric code replaces any OTP already on the model before the email
            // body is built from it.
            model.OTP = RandomGenerator.GenerateRandomNumericStrings(6);
            string body = CreatedHtml(model);

            // The email is sent through ExecuteHandler.TryExecute, and the OTP is logged after the
            // send attempt so HandleOTPValidation can find it.
            ExecuteHandler.TryExecute(() =>
            {
                EmailHandler.SendEmail(body, model.Email);
            });
            if (!SystemConfigs.EnableLiteDB)
                OTPHandler.LogOTP(model);
            else
                this.LogOTP(model);
        }

        /// <summary>
        /// Writes the OTP record to the file storage; used by SendOTPEmail when LiteDB is enabled.
        /// </summary>
        public void LogOTP(OTPViewModel model)
        {
            ExecuteHandler.TryExecute(() =>
            {
                _simpleFileStorage.AddOrUpdate<OTPViewModel>(OTPHandler.OTPFileName, model, string.Empty);
            });
        }

        /// <summary>
        /// Removes every OTP record whose user name matches exactly; used after a successful LiteDB
        /// login.
        /// </summary>
        public void DeleteOTP(string userName)
        {
            ExecuteHandler.TryExecute(() =>
            {
                _simpleFileStorage.Delete<OTPViewModel>(OTPHandler.OTPFileName, a => a.UserName == userName, string.Empty);
            });
        }

        /// <summary>
        /// Sets the lock count lock state.
        /// </summary>
        /// <param name="userValidated">if set to <c>true</c> [user validated].</param>
        /// <param name="user">The user.</param>
        private void SetLockCountLockState(bool userValidated, User user)
        {
            // A failure always increments the count; a success resets it only when earlier
            // failures exist, avoiding a commit when the count is already zero.
            if (!userValidated)
            {
                become_WrongPassword(user);
            }
            else if (user.AccessFailedCount > 0)
            {
                UnlockUser(user);
            }
        }

        private void become_WrongPassword(User user)
        {
            // The account locks on the third consecutive failure: counts go 1, 2, then 3, which is
            // greater than 2 and sets Locked with the current time.
            user.AccessFailedCount++;

            if (user.AccessFailedCount > 2)
            {
                user.Locked = true;
                user.LockTime = DateTime.Now;
            }
            uow.MarkAsChanged(user);
            uow.Commit();
        }

        /// <summary>
        /// Unlocks the user.
        /// </summary>
        /// <param name="userid">The user identifier.</param>
        /// <param name="currentUserId">The current user identifier.</param>
        /// <returns>
        /// Common response
        /// </returns>
        public CommonResponse UnlockUser(string userid, string currentUserId)
        {
            CommonResponse result = new CommonResponse();
            User user = FindUserById(userid);

            // Validation runs on the loaded user before any change is made; errors are returned in
            // the response without unlocking.
            ErrorMessage error = HandleUnlockUserBusinessValidations(user, userid, currentUserId);
            if (error != null)
            {
                result.Errors.Add(error);
                return result;
            }

            UnlockUser(user);
            return result;
        }

        private ErrorMessage HandleUnlockUserBusinessValidations(User user, string id, string currentUserId)
        {
            // The self-unlock check runs before the null check, so a request naming the caller's
            // own id is refused even if no such user exists.
            if (currentUserId == id)
            {
                return new ErrorMessage { Code = Constants.ErrorCodes.UserCantUnlockItSelf };
            }

            if (user == null)
            {
                return new ErrorMessage { Code = Constants.ErrorCodes.RecordNotFound };
            }

            return null;
        }

        /// <summary>
        /// Clears the lock, lock time and failure count together and commits; used after a
        /// successful login, on auto-unlock at login and by administrators.
        /// </summary>
        private void UnlockUser(User user)
        {
            user.Locked = false;
            user.LockTime = null;
            user.AccessFailedCount = 0;
            uow.MarkAsChanged(user);
            uow.Commit();
        }

        /// <summary>
        /// Applies the same reset as UnlockUser to each qualifying user but commits once at the
        /// end, and only if at least one user changed.
        /// </summary>
        private void AutoUnlockUsers(List<User> lockedUsers)
        {
            int counter = 0;
            foreach (User lockedUser in lockedUsers.Where(IsValidToBeUnlockedAutomatically))
            {
                lockedUser.Locked = false;
                lockedUser.LockTime = null;
                lockedUser.AccessFailedCount = 0;
                uow.MarkAsChanged(lockedUser);
                counter++;
            }
            if (counter > 0)
                uow.Commit();
        }

        /// <summary>
        /// Finds the user by identifier.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="id">The identifier.</param>
        /// <returns>
        /// User model
        /// </returns>
        public T FindUserById<T>(string id) where T : new()
        {
            // Mapping exceptions are caught and replaced by a new, empty T, so callers receive a
            // default object instead of an error.
            User user = FindUserById(id);
            try
            {
                return mapper.Map<T>(user);
            }
            catch (Exception)
            {
                return new T();
            }
        }

        /// <summary>
        /// Authorizes the user.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <param name="companyId">The company identifier.</param>
        /// <returns>
        ///   <c>true</c> if authorized; otherwise <c>false</c>.
        /// </returns>
        public bool AuthorizeUser(string userId, int companyId)
        {
            // Authorization only asks whether any access row links the user to the company; the
            // access type is not considered.
            return dboUserAccess.Any(x => x.UserId == userId && x.CompanyId == companyId);
        }

        /// <summary>
        /// Gets the authorized users identifier list.
        /// </summary>
        /// <param name="companyId">The company identifier.</param>
        /// <returns>
        /// List of user ids
        /// </returns>
        public List<string> GetAuthorizedUsersIdList(int companyId)
        {
            return dboUserAccess.Where(x => x.CompanyId == companyId).Select(x => x.UserId).ToList();
        }

        /// <summary>
        /// Gets the authorized users list.
        /// </summary>
        /// <param name="companyId">The company identifier.</param>
        /// <returns>
        /// List of users
        /// </returns>
        public List<T> GetAuthorizedUsersList<T>(int companyId) where T : class
        {
            // Two queries: first the ids holding any access in the company, then the users with
            // those ids, mapped to T.
            List<string> userIds = GetAuthorizedUsersIdList(companyId);
            return mapper.Map<List<T>>(dboUser.Where(x => userIds.Contains(x.Id)).ToList());
        }

        /// <summary>
        /// Gets the users of a company (all users when no company is given).
        /// </summary>
        public List<T> GetUsers<T>(int? companyId = null)
        {
            return mapper.Map<List<T>>(GetAllUsersOfCompany(companyId));
        }

        /// <summary>
        /// Get a User list by model.
        /// </summary>
        public PageModel<UserViewModel> FilterBy(UserFilterModel model)
        {
            // Filtering happens in memory after the company's users are loaded; a null or
            // non-positive company id loads every user.
            IEnumerable<User> users = GetAllUsersOfCompany(model.ActiveCompanyId);

            if (model.StateType.HasValue)
                users = users.Where(x => x.StateType == model.StateType.Value);

            // The search key matches a substring of user name, first name, last name or email,
            // ignoring case; null or empty fields are skipped.
            if (!string.IsNullOrEmpty(model.SimpleSearchKey))
                users = users.Where(x => new[] { x.UserName, x.FirstName, x.LastName, x.Email }
                    .Any(value => !string.IsNullOrEmpty(value) && value.IndexOf(model.SimpleSearchKey, StringComparison.OrdinalIgnoreCase) >= 0));

            List<UserViewModel> list = mapper.Map<List<UserViewModel>>(users.ToList());
            // Total counts every filtered user before paging, so it can exceed the number of items
            // in List.
            return new PageModel<UserViewModel>
            {
                Total = list.Count,
                List = list.OrderBy(model.SortProperty, (int)model.SortDirection).Paging(model.PageNumber, model.PageSize).ToList()
            };
        }

        /// <summary>
        /// Get the user information with valid access for the company and its descendants
        /// </summary>
        public UserAccessUpdateModel GetUserWithAccess(string id, int referencePeriod, int companyId)
        {
            // The company and its group descendants for the reference period form a flat list;
            // null companies are dropped when building models.
            var companies = new List<CompanyViewModel> { companyService.Get(companyId, referencePeriod) };
            companies.AddRange(companyService.GetGroupDescendants<CompanyViewModel>(companyId, referencePeriod));

            List<UserAccess> userAccesses = dboUserAccess.AsNoTracking().Where(x => x.UserId == id).ToList();
            List<Access> accesses = dboAccess.AsNoTracking().ToList();

            var models = companies.Where(x => x != null).Select(company => new UserAccessInCompanyModel
            {
                Id = company.Id,
                ParentId = company.ParentId,
                Name = company.Name,
                CompanyType = company.CompanyType,
                Depth = company.Depth,
                UserAccesses = accesses
                    .Where(access => company.CompanyType == Enums.CompanyType.External
                        ? access.AccessType != Enums.AccessType.Web
                        : access.AccessType != Enums.AccessType.Mobile)
                    .Select(access => new SelectiveSelectItem
                    {
                        Text = access.Name,
                        Value = access.Id,
                        Selected = userAccesses.Any(x => x.CompanyId == company.Id && x.AccessId == access.Id)
                    }).ToList()
            }).ToList();

            // Children are linked by ParentId across the flat list, turning it into a tree; only
            // the node for the requested company is returned as the root.
            foreach (UserAccessInCompanyModel model in models)
                model.Children = models.Where(x => x.ParentId == model.Id).ToList();

            return new UserAccessUpdateModel
            {
                UserId = id,
                AccessList = models.Where(x => x.Id == companyId).ToList()
            };
        }

        /// <summary>
        /// Sets the user active company.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <param name="activeCompanyId">The active company identifier.</param>

        public void SetUserActiveCompany(string userId, int activeCompanyId)
        {
            // Persists the newly chosen active company on the user record and commits immediately.
            User user = FindUserById(userId);
            user.ActiveCompanyId = activeCompanyId;
            uow.MarkAsChanged(user);
            uow.Commit();
        }

        /// <summary>
        /// Finds the active company for user.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns>
        /// Company id
        /// </returns>
        public int FindActiveCompanyForUser(string id)
        {
            return FindUserById(id).ActiveCompanyId;
        }

        /// <summary>
        /// Gets the user permissions.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <param name="activeCompanyId">The active company identifier.</param>
        /// <param name="activeCompanyType">The company type.</param>
        /// <returns>
        /// List of permission types
        /// </returns>
        public List<Domino.CommonResource.Enums.PermissionType> GetUserPermissions(string userId, int activeCompanyId,
            Enums.CompanyType activeCompanyType)
        {
            // Permissions are gathered from the accesses the user holds in the active company
            // only.
            List<UserAccess> access = dboUserAccess.AsNoTracking().Where(t => t.UserId == userId && t.CompanyId == activeCompanyId).ToList();
            var accessIds = access.Select(t => t.AccessId).ToList();
            List<AccessPermission> permissions;

            // Same type rule as GetUserWithAccess: non-external companies exclude Mobile accesses,
            // external companies exclude Web accesses.
            if (activeCompanyType != Enums.CompanyType.External)
            {
                permissions = dboAccess.Where(t => accessIds.Contains(t.Id) && ((int)t.AccessType != (int)Enums.AccessType.Mobile))
                    .SelectMany(t => t.Permissions).ToList();
            }
            else
            {
                permissions = dboAccess.Where(t => accessIds.Contains(t.Id) && (int)t.AccessType != (int)Enums.AccessType.Web)
                    .SelectMany(t => t.Permissions).ToList();
            }

            // Several accesses can grant the same permission, so the permission types are
            // deduplicated.
            return permissions.Select(t => t.PermissionType).Distinct().ToList();
        }

        /// <summary>
        /// Gets the active periods.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <returns>
        /// List of Active Periods
        /// </returns>
        public List<ActivePeriod> GetActivePeriods(string userId)
        {
            return FindUserById(userId).ActivePeriodsList;
        }

        /// <summary>
        /// Forces the change password.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="model">The model.</param>
        /// <returns>
        /// True/False
        /// </returns>
        public bool ForceChangePassword(User user, ForceChangePassword model)
        {
            // Returns false without changes when there is no user, no pending forced change, an
            // unacceptable password, or a password equal to the current one.
            if (user == null)
            {
                return false;
            }

            if (!user.ForceToChangePassword)
            {
                return false;
            }

            if (!IsPasswordAcceptable(model.NewPassword))
            {
                return false;
            }
            if (IsPasswordHashEqual(model.NewPassword, user.PasswordHash))
            {
                return false;
            }

            // Hash and ProfileCode are recomputed together so the next login passes both checks in
            // HandlePasswordValidation.
            string hashedPassword = CryptoHelper.HashPassword(model.NewPassword);
            string code = CryptoHelper.Encrypt(GenerateProfileCode(hashedPassword, user.Id));

            user.PasswordHash = hashedPassword;
            user.ProfileCode = code;
            user.ForceToChangePassword = false;

            // A successful change also restarts the expiry window, when expiry is enabled.
            if (SystemConfigs.ShouldPasswordExpires)
            {
                user.PasswordExpireDate = DateTime.Now.AddMonths(SystemConfigs.PasswordDueMonth);
            }

            uow.MarkAsChanged(user);
            uow.Commit();

            return true;
        }

        /// <summary>
        /// SSOs the set password.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="model">The model.</param>
        /// <returns></returns>
        public bool SSOSetPassword(User user, ForceChangePassword model)
        {
            // Only SSO accounts in the NeedPassword status can set a password here; success moves
            // them to PasswordProvided.
            if (!user.SSOUser || user.SSOUserStatus != Enums.SSOLoginStatus.NeedPassword)
            {
                return false;
            }

            if (!IsPasswordAcceptable(model.NewPassword))
            {
                return false;
            }

            string hashedPassword = CryptoHelper.HashPassword(model.NewPassword);
            user.PasswordHash = hashedPassword;
            user.ProfileCode = CryptoHelper.Encrypt(GenerateProfileCode(hashedPassword, user.Id));
            user.SSOUserStatus = Enums.SSOLoginStatus.PasswordProvided;

            if (SystemConfigs.ShouldPasswordExpires)
            {
                user.PasswordExpireDate = DateTime.Now.AddMonths(SystemConfigs.PasswordDueMonth);
            }

            uow.MarkAsChanged(user);
            uow.Commit();

            return true;
        }

        /// <summary>
        /// Autoes the unlock.
        /// </summary>
        /// <param name="companyId">The company identifier.</param>
        public void AutoUnlock(int companyId)
        {
            // Candidates are users created by the company that are locked with more than two
            // failures; AutoUnlockUsers then keeps only those whose lock duration has passed.
            var lockedUsers = dboUser.Where(t => t.CreatedByCategoryId == companyId
                        && t.Locked == true
                        && t.AccessFailedCount > 2).ToList();

            AutoUnlockUsers(lockedUsers);
        }

        /// <summary>
        /// Fills the user lock by.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="lockByUserInfos">The lockByUserInfos.</param>
        public void FillUserLockBy<T>(List<T> lockByUserInfos)
            where T : class, ILockByUserInfo
        {
            // All referenced users are loaded in one query, then each item receives the locker's
            // full name or an empty string if none is found.
            var userIdList = lockByUserInfos.Select(x => x.LockedByUserId).Distinct().ToList();

            var userList = dboUser.Where(u => userIdList.Contains(u.Id)).ToList();


            foreach (var lockByUserInfo in lockByUserInfos)
            {
                lockByUserInfo.LockedBy = userList.FirstOrDefault(x => x.Id == lockByUserInfo.LockedByUserId)?.FullName ?? string.Empty;
            }
        }

        #endregion

        #region [ Helpers ]

        /// <summary>
        /// Materializes the query and reuses the list-based AutoUnlockUsers.
        /// </summary>
        private void AutoUnlockUsers(IQueryable<User> lockedUsers)
        {
            AutoUnlockUsers(lockedUsers.ToList());
        }

        private bool IsValidToBeUnlockedAutomatically(User item)
        {
            // Nothing unlocks automatically unless the user is locked and EnableAutoUserUnLock is
            // on.
            if (!item.Locked || !SystemConfigs.EnableAutoUserUnLock)
            {
                return false;
            }

            DateTime now = DateTime.Now;
            // With a null LockTime the lifted comparison is false, so the user qualifies;
            // otherwise the lock must be at least UserLockDurationHour old.
            TimeSpan? timeSpan = now - item.LockTime;
            if (timeSpan?.TotalHours < SystemConfigs.UserLockDurationHour)
            {
                return false;
            }
            return true;
        }

        #endregion

        /// <summary>
        /// Changes the user state.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="currentUserId">The current user identifier.</param>
        /// <returns></returns>
        public CommonResponse ChangeUserState(
                    BaseChangeStateTypeModel<string> model,
                    string currentUserId)
        {
            var result = new CommonResponse();

            // Only the first id in IdList is acted on.
            string userId = CollectionHelpers.GetFirstItem(model.IdList);

            User user = FindUserById(userId);

            // Validation order: a missing user is RecordNotFound, then a user may not make their
            // own account passive.
            var error = HandleChangeUserStateBusinessValidations(model, currentUserId, user);
            if (error != null)
            {
                result.Errors.Add(error);
                return result;
            }

            UpdateUserState(model, user);

            return result;
        }

        private void UpdateUserState(
                        BaseChangeStateTypeModel<string> model,
                    User user)
        {
            user.StateType = model.StateType;
            uow.MarkAsChanged(user);
            uow.Commit();
            // Making a user passive also marks their tokens UserPassive, which is sent only after
            // the state is committed.
            if (user.StateType == Enums.StateType.Passive)
            {
                tokenHandler.SetTokenStatusCodeForUsers(new List<string> { user.Id }, Enums.CustomHttpStatusCodes.UserPassive);
            }
        }

        private ErrorMessage HandleChangeUserStateBusinessValidations(
                                BaseChangeStateTypeModel<string> model,
                    string currentUserId,
                    User user)
        {
            if (user == null)
            {
                return new ErrorMessage { Code = Constants.ErrorCodes.RecordNotFound };
            }

            if (model.StateType == Enums.StateType.Passive && user.Id == currentUserId)
            {
                return new ErrorMessage { Code = Constants.ErrorCodes.UserCantDisableItself };
            }

            return null;
        }

        public ErrorMessage EditProfile(UserProfileModel model)
        {
            User user = FindUserById(model.Id);

            // Validates before changing anything; a missing user or a user name taken by another
            // account returns an error and leaves the record untouched.
            ErrorMessage usererr = HandleEditProfileBusinessValidations(model, user);

            if (usererr != null)
            {
                return usererr;
            }
            // The old name is captured before UpdateUserProfile overwrites it, so a rename can be
            // detected afterwards.
            var oldUserName = user.UserName;
            UpdateUserProfile(model, user);

            // Only a changed user name, with LogoutByAccountChange enabled, marks the user's
            // tokens UserProfileChanged.
            if (SystemConfigs.LogoutByAccountChange && model.UserName != oldUserName)
            {
                tokenHandler.SetTokenStatusCodeForUsers(new List<string> { user.Id }, Enums.CustomHttpStatusCodes.UserProfileChanged);
            }

            return null;
        }


        private ErrorMessage HandleEditProfileBusinessValidations(UserProfileModel model, User user)
        {
            //User Id
            if (user == null)
            {
                return new ErrorMessage
                {
                    Code = Constants.ErrorCodes.RecordNotFound
                };
            }

            //UserName uniqueness
            if (IsUserNameUnique(user.Id, model.UserName))
            {
                return null;
            }

            return new ErrorMessage
            {
                Code = Constants.ErrorCodes.UnacceptableUserName
            };
        }

        private void UpdateUserProfile(UserProfileModel model, User user)
        {
            // Unlike UpdateUserProperties, profile editing also changes the user name but not the
            // description.
            user.UserName = model.UserName;
            user.FirstName = model.FirstName;
            user.LastName = model.LastName;
            user.Fax = model.Fax;
            user.Mobile = model.Mobile;
            user.Email = model.Email;
            user.Location = model.Location;
            user.PhoneNumber = model.PhoneNumber;

            uow.MarkAsChanged(user);
            uow.Commit();
        }

        /// <summary>
        /// Resets the password.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="adminReset">if set to <c>true</c> [admin reset].</param>
        /// <returns>
        /// Common response
        /// </returns>
        public CommonResponse ResetPassword(ResetPasswordModel model, bool adminReset)
        {
            CommonResponse result = new CommonResponse();
            User user = FindUserById(model.UserId);

            // Validation runs in order and returns the first error: mismatched confirmation, admin
            // resetting own password, wrong current password on self-reset, weak password, then
            // reuse of the current password.
            ErrorMessage error = HandleResetPasswordBusinessValidations(model, adminReset, user);
            if (error != null)
            {
                result.Errors.Add(error);
                return result;
            }

            // The adminReset flag becomes ForceToChangePassword, so an admin-set password must be
            // replaced by the user at the next login, while a self-reset clears the flag.
            ResetPassword(model.NewPassword, adminReset, user);

            if (SystemConfigs.LogoutByAccountChange)
            {
                // With LogoutByAccountChange enabled the user's tokens are marked
                // ForceChangePassword after the reset.
                tokenHandler.SetTokenStatusCodeForUsers(new List<string> { user.Id }, Enums.CustomHttpStatusCodes.ForceChangePassword);
            }

            return result;
        }

        private ErrorMessage HandleResetPasswordBusinessValidations(ResetPasswordModel model, bool adminReset, User user)
        {
            //New password and its confirmation must match
            if (model.NewPassword != model.ConfirmNewPassword)
            {
                return new ErrorMessage { Code = Constants.ErrorCodes.PasswordAndConfirmNotSame };
            }

            //Check User Resetting Password for Himself   
            if (adminReset && model.UserId == model.CurrentUserId)
            {
                return new ErrorMessage { Code = Constants.ErrorCodes.UserCantResetHisPassword };
            }

            //User resetting password for itself
            if (!adminReset && !IsPasswordHashEqual(model.CurrentPassword, user.PasswordHash))
            {
                return new ErrorMessage { Code = Constants.ErrorCodes.CurrentPasswordIsNotCorrect };
            }

            if (!IsPasswordAcceptable(model.NewPassword))
            {
                return new ErrorMessage(Constants.ErrorCodes.UnacceptablePassword,
                    new KeyValuePair { Key = "#MinCount", Value = SystemConfigs.PasswordMinChar.ToString() }
                               );
            }

            if (IsPasswordHashEqual(model.NewPassword, user.PasswordHash))
            {
                return new ErrorMessage { Code = Constants.ErrorCodes.NewPasswordSameAsCurrentPassword };
            }

            return null;
        }

        private void ResetPassword(string newPassword, bool forceToChangePassword, User user)
        {
            // Hash and ProfileCode are set together so the new password passes both login checks.
            user.PasswordHash = GetPasswordHash(newPassword);
            user.ProfileCode = GetProfileCode(user.PasswordHash, user.Id);

            user.ForceToChangePassword = forceToChangePassword;

            if (SystemConfigs.ShouldPasswordExpires)
            {
                user.PasswordExpireDate = DateTime.Now.AddMonths(SystemConfigs.PasswordDueMonth);
            }

            uow.MarkAsChanged(user);
            uow.Commit();
        }

        /// <summary>
        /// Users the name is unique.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public bool IsUserNameUnique(string id, string value)
        {
            // With an id, that user's own record is excluded so an edit can keep its name;
            // comparison ignores case in both branches.
            if (!string.IsNullOrEmpty(id))
            {
                return !dboUser.Any(x => (x.UserName.ToLower() == value.ToLower()) && x.Id != id);
            }
            return !dboUser.Any(x => (x.UserName.ToLower() == value.ToLower()));
        }

        /// <summary>
        /// SSOs the UserName is unique.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public bool IsSSoUserNameUnique(string id, string value)
        {
            // SSO accounts are ignored and names are compared exactly, so an SSO name only clashes
            // with a non-SSO account of the same spelling.
            if (!string.IsNullOrEmpty(id))
            {
                return !dboUser.Any(x => !x.SSOUser && (x.UserName == value) && x.Id != id);
            }
            return !dboUser.Any(x => !x.SSOUser && (x.UserName == value));
        }

        /// <summary>
        /// Sets the refresh signal by period change.
        /// </summary>
        /// <param name="periodId">The period identifier.</param>
        /// <param name="companyId">The company identifier.</param>
        /// <param name="currentUserId">The current user identifier.</param>
        /// <param name="isAdd">null=set refresh signal; true=add item to active periods; false=remove item from active period </param>
        public void SetRefreshSignalByPeriodChange(int periodId, int companyId, string currentUserId, bool? isAdd = null)
        {

            List<string> result;

            var ap = new ActivePeriod
            {
                CompanyId = companyId,
                PeriodId = periodId
            };


            // Affects every user whose active company is the given one.
            List<User> users = dboUser.Where(u => u.ActiveCompanyId == companyId).ToList();

            // null only signals a refresh; true adds the period to every such user; false removes
            // it only from users that already list it.
            if (isAdd == null) //null=set refresh signal;  
                result = users.Select(x => x.Id).ToList();
            else if (isAdd == true)  //true=add item to active periods;                          
                result = AddPeriodToActivePeriodList(users, ap);
            else //false=remove item from active period
                result = RemovePeriodFromActivePeriodList(users, ap);

            // Period changes are committed before the refresh status is sent, and the calling user
            // is left out of the signal.
            uow.Commit();
            result = result.Where(x => x != currentUserId).ToList();

            tokenHandler.SetTokenStatusCodeForUsers(result, Enums.CustomHttpStatusCodes.RefreshActivePeriodList);
        }

        /// <summary>
        /// Sets the refresh signal by company change.
        /// </summary>
        /// <param name="companyId">The company identifier.</param>
        /// <param name="currentUserId">The current user identifier.</param>
        /// <param name="isAdd">null=set refresh signal; true=add item to active periods; false=remove item from active period </param>
        public void SetRefreshSignalByCompanyChange(int companyId, string currentUserId, bool? isAdd = null)
        {
            // Marks every other user whose active company is the given one to refresh; the calling
            // user is excluded.
            var result = dboUser.Where(x => x.ActiveCompanyId == companyId)
                                .ToList()
                                .Select(x => x.Id)
                                .Where(x => x != currentUserId)
                                .ToList();

            tokenHandler.SetTokenStatusCodeForUsers(result, Enums.CustomHttpStatusCodes.RefreshActivePeriodList);
        }


        /// <summary>
        /// Sets the user complete name.
        /// </summary>
        /// <param name="items">The items.</param>
        public void SetUserCompleteName(List<IUserNameInfo> items)
        {
            if (CollectionHelpers.HasItems(items))
            {
                // Creator names are resolved with one query; the system admin is excluded, so
                // items it created get a null CreateByUser.
                List<string> keys = items.Select(x => x.CreatedByUserId).Distinct().ToList();

                List<User> users = dboUser.Where(x => x.UserName.ToLower() != UserNameHolderExtensions.GetSystemAdminUsername().ToLower()
                                                      && keys.Contains(x.Id)).ToList();

                foreach (IUserNameInfo item in items)
                {
                    item.CreateByUser = users.FirstOrDefault(x => x.Id == item.CreatedByUserId)?.FullName;
                }
            }
        }

        /// <summary>
        /// Updates the user accesses.
        /// </summary>
        /// <param name="model">The user identifier.</param>
        public void UpdateUserAccesses(UserAccessUpdateModel model)
        {
            var result = new List<UserAccess>();

            var columnIdList = new List<int>();

            // Each company tree is flattened so every node's selected accesses become new
            // UserAccess rows, and every visited company id is recorded.
            foreach (UserAccessInCompanyModel item in model.AccessList)
            {
                foreach (UserAccessInCompanyModel item2 in item.FlatStructure())
                {
                    result.AddRange(item2.UserAccesses.Where(x => x.Selected).Select(x => new UserAccess
                    {
                        UserId = model.UserId,
                        CompanyId = item2.Id,
                        AccessId = x.Value,
                        CreatedByCategoryId = model.CreatedByCategoryId,
                        CreatedByUserId = model.CreatedByUserId
                    }));

                    columnIdList.Add(item2.Id);
                }
            }

            result.SetCreatedDate();
           // Existing rows are removed only for companies present in the submitted trees, then
           // replaced by the selected set; companies outside the trees keep their accesses.
           var items = dboUserAccess.Where(x => x.UserId == model.UserId && columnIdList.Contains(x.CompanyId)).ToList();
            uow.DeleteRange(items);
            uow.InsertRange(result);

            // Editing one's own accesses always sends AuthorizationError; for another user it is
            // AuthorizationError with LogoutByAccountChange enabled, otherwise
            // RefreshActivePeriodList.
            Enums.CustomHttpStatusCodes status = Enums.CustomHttpStatusCodes.AuthorizationError;
            if (model.UserId != model.CreatedByUserId)
            {
                status = SystemConfigs.LogoutByAccountChange ? Enums.CustomHttpStatusCodes.AuthorizationError : Enums.CustomHttpStatusCodes.RefreshActivePeriodList;
            }
            tokenHandler.SetTokenStatusCodeForUsers(new List<string> { model.UserId }, status);
        }

        #region [ Find ]

        /// <summary>
        /// Finds the user by id.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <returns>
        /// User model
        /// </returns>
        public User FindUserById(string userId)
        {
            // Returns null when no user has the id; several callers check for this and report
            // RecordNotFound.
            User user = dboUser.FirstOrDefault(t => t.Id == userId);

            return user;
        }

        /// <summary>
        /// Finds the user by username.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <returns>
        /// User model
        /// </returns>
        public User FindUserByUsername(string username)
        {
            // Both sides are lower-cased so the match ignores case.
            username = username.ToLower();
            User user = dboUser.FirstOrDefault(t => t.UserName.ToLower() == username);

            return user;
        }

        /// <summary>
        /// Finds the sso user by username.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <returns></returns>
        public User FindSSOUserByUsername(string username)
        {
            // Only SSO accounts are searched and the name must match exactly.
            User user = dboUser.FirstOrDefault(t => t.SSOUser && t.UserName == username);

            return user;
        }
        #endregion

        #region [ Helpers ]

        private bool IsPasswordHashEqual(string password, string hashedPassword)
        {
            // A null stored hash never verifies, without calling CryptoHelper.
            return (hashedPassword != null) && CryptoHelper.VerifyHashedPassword(hashedPassword, password);
        }

        private bool IsSecondaryPasswordEqual(string userId, string password, string profileCode)
        {
            // An empty or whitespace ProfileCode fails; otherwise the encrypted id-and-hash string
            // must equal the stored value.
            return !string.IsNullOrWhiteSpace(profileCode) &&
                   (CryptoHelper.Encrypt(GenerateProfileCode(password, userId)).Equals(profileCode));
        }

        private List<string> AddPeriodToActivePeriodList(List<User> users, ActivePeriod periodModel)
        {
            foreach (User user in users)
            {
                // Each user is changed in memory and marked; the caller commits once for all of
                // them.
                user.AddActivePeriod(periodModel);
                uow.MarkAsChanged(user);
            }

            return users.Select(x => x.Id).ToList();
        }

        private List<string> RemovePeriodFromActivePeriodList(List<User> users, ActivePeriod periodModel)
        {
            // Only users whose active periods include the period id are changed and returned, so
            // users without it are not signalled.
            users = users.Where(x => x.ActivePeriodsList.Any(ap => ap.PeriodId == periodModel.PeriodId)).ToList();

            if (CollectionHelpers.HasItems(users))
            {
                foreach (User user in users)
                {
                    user.RemoveActivePeriod(periodModel);
                    uow.MarkAsChanged(user);
                }

                return users.Select(x => x.Id).ToList();
            }
            else
            {
                return new List<string>();
            }                            
        }

        private List<User> GetAllUsersOfCompany(int? companyId)
        {
            // A null or non-positive id returns all users, including the system admin; a real
            // company id returns users created by that company, excluding the system admin.
            if (companyId == null || companyId <= 0)
            {
                return dboUser.ToList();
            }

            return dboUser.Where(x => x.UserName.ToLower() != UserNameHolderExtensions.GetSystemAdminUsername().ToLower() && x.CreatedByCategoryId == companyId).ToList();
        }

        private string CreatedHtml(OTPViewModel user)
        {
            // The OTP email body is built from the model by the HTML template helper, so the OTP
            // must be set before this call.
            return FileIO.Html.Html.CreateHtmlEmailTemplate(user);
        }
        #endregion
               
        public void FillSecondaryPasswordForCurrentUsers()
        {
            // Recomputes the ProfileCode of every user from their current hash and id, so accounts
            // without a valid code can pass the secondary check, then saves all of them with a
            // single bulk commit.
            var userList = dboUser.ToList();
            foreach (var user in userList)
            {
                user.ProfileCode = CryptoHelper.Encrypt(GenerateProfileCode(user.PasswordHash, user.Id));
                uow.MarkAsChanged(user);      
            }

            uow.BulkCommit();
        }

    }

}
