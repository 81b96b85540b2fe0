/*
 * Defines token data in two shapes: plain classes for user, company and period info, and view
 * models that serialize with short JSON keys and carry extra TokenPartN strings. TokenRequest
 * fills TokenData and its MiniTokenData, where FillMiniTokenData must run before SetIssueDate and
 * SetIp because both write into MiniTokenData. TokenViewModel assembles the response, filling the
 * part slots from a MiniTokenContainer list and deciding the system-admin flag from config and
 * permissions.
 */
#region using

using System;
using System.Collections.Generic;
using System.Linq;
using Domino.CommonResource;
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.ViewModels.Utility;

#endregion

namespace Domino.ViewModels
{
	public class Token : IUserNameHolder
	{
		public string UserName { get; set; }
		public string UserId { get; set; }
		public int CompanyId { get; set; }
		public int PeriodId { get; set; }
		public string Value { get; set; }

		public string MiniValue { get; set; }

		public DateTime CreatedDate { get; set; }
		public DateTime ExpireDate { get; set; }
		public List<PermissionType> Permissions { get; set; }
		public CustomHttpStatusCodes? ErrorCode { get; set; }
		public string SessionId { get; set; }
		public string Aft { get; set; }
		public bool Added { get; set; }
		public bool Deleted { get; set; }
		public bool Updated { get; set; }
	}

	public class TokenCompanyInfo : ICompanyInfo
	{
		public int Id { get; set; }
		public string Name { get; set; }
		public CompanyType CompanyType { get; set; }
		public StateType State { get; set; }
		public string LogoUrl { get; set; }
		public int? RootId { get; set; }
		public bool IsRoot { get; set; }
		public bool MappingEnabled { get; set; }
		public string Parent { get; set; }
	}

	/// <summary>
	/// Same company fields as TokenCompanyInfo, plus TokenPart2 and TokenDistribution; JsonProperty
	/// maps each to a short key in Newtonsoft output and input.
	/// </summary>
	public class TokenCompanyInfoViewModel : ICompanyInfo
	{
		[Newtonsoft.Json.JsonProperty("cmp_cks")]
		public string TokenPart2 { get; set; }

		[Newtonsoft.Json.JsonProperty("log_cl_cks")]
		public string TokenDistribution { get; set; }

		[Newtonsoft.Json.JsonProperty("ci")]
		public int Id { get; set; }

		[Newtonsoft.Json.JsonProperty("n")]
		public string Name { get; set; }

		[Newtonsoft.Json.JsonProperty("ct")]
		public CompanyType CompanyType { get; set; }

		[Newtonsoft.Json.JsonProperty("st")]
		public StateType State { get; set; }

		[Newtonsoft.Json.JsonProperty("lu")]
		public string LogoUrl { get; set; }

		[Newtonsoft.Json.JsonProperty("ri")]
		public int? RootId { get; set; }

		[Newtonsoft.Json.JsonProperty("irt")]
		public bool IsRoot { get; set; }

		[Newtonsoft.Json.JsonProperty("mpe")]
		public bool MappingEnabled { get; set; }

		[Newtonsoft.Json.JsonProperty("pr")]
		public string Parent { get; set; }
	}

	public class TokenData
	{
		public TokenUserInfo User { get; set; }
		public TokenCompanyInfo Company { get; set; }
		public TokenPeriodInfo Period { get; set; }
		public string NetworkIp { get; set; }
		/// <summary>
		/// Holds Unix milliseconds as written by TokenRequest.SetIssueDate.
		/// </summary>
		public long IssueDate { get; set; }
	}

	public class TokenDataViewModel
	{
		[Newtonsoft.Json.JsonProperty("ur")]
		public TokenUserInfoViewModel User { get; set; }

		[Newtonsoft.Json.JsonProperty("cmp")]
		public TokenCompanyInfoViewModel Company { get; set; }

		[Newtonsoft.Json.JsonProperty("prd")]
		public TokenPeriodInfoViewModel Period { get; set; }

		[Newtonsoft.Json.JsonProperty("sys_date_trs")]
		public string TokenPart5 { get; set; }
	}

	public class TokenExistenceModel
	{
		public string UserId { get; set; }
		public DateTime CreatedDate { get; set; }
	}

	public class TokenMappingStructureInfo : IMappingStructureInfo
	{
		public int Id { get; set; }
		public string Name { get; set; }
	}

	public class TokenPeriodInfo : IPeriodInfo
	{
		public int Id { get; set; }
		public string Title { get; set; }
		public StateType StateType { get; set; }
		public SubmitState SubmitState { get; set; }
		public bool Closed { get; set; }
		public bool Archived { get; set; }
		public DateTime TimeEnd { get; set; }
		public int ReferencePeriod { get; set; }
		public DateTime StartDate { get; set; }
	}

	public class TokenPeriodInfoViewModel : IPeriodInfo
	{
		[Newtonsoft.Json.JsonProperty("prd_cks")]
		public string TokenPart3 { get; set; }

		[Newtonsoft.Json.JsonProperty("col_lt")]
		public string TokenPart8 { get; set; }

		[Newtonsoft.Json.JsonProperty("pi")]
		public int Id { get; set; }

		[Newtonsoft.Json.JsonProperty("t")]
		public string Title { get; set; }

		/// <summary>
		/// Keys only need to be unique within one class: "st" is reused here and on the company
		/// view model, and "ci" on both company and user.
		/// </summary>
		[Newtonsoft.Json.JsonProperty("st")]
		public StateType StateType { get; set; }

		[Newtonsoft.Json.JsonProperty("ss")]
		public SubmitState SubmitState { get; set; }

		[Newtonsoft.Json.JsonProperty("cl")]
		public bool Closed { get; set; }

		[Newtonsoft.Json.JsonProperty("ach")]
		public bool Archived { get; set; }

		[Newtonsoft.Json.JsonProperty("te")]
		public DateTime TimeEnd { get; set; }

		[Newtonsoft.Json.JsonProperty("rpi")]
		public int ReferencePeriod { get; set; }

		[Newtonsoft.Json.JsonProperty("ts")]
		public DateTime StartDate { get; set; }
	}

	public class TokenRequest : IUserNameHolder
	{
		public TokenData TokenData { get; set; }
		public MiniTokenData MiniTokenData { get; set; }
		public string UserId { get; set; }
		public string UserName { get; set; }
		public int CompanyId { get; set; }
		public int PeriodId { get; set; }
		public string NetworkIp { get; set; }
		public List<PermissionType> Permissions { get; set; }
		public CustomHttpStatusCodes? ErrorCode { get; set; }

		/// <summary>
		/// No-op when TokenData is null, leaving MiniTokenData as it was; otherwise MiniTokenData
		/// is rebuilt from TokenData through TurnTokenToMiniToken.
		/// </summary>
		public void FillMiniTokenData()
		{
			if (TokenData == null)
				return;

			MiniTokenData = TokenData.TurnTokenToMiniToken();
		}

		/// <summary>
		/// One timestamp, Unix milliseconds since 1970 UTC regardless of local offset, goes to both
		/// TokenData.IssueDate and MiniTokenData.Sd so the two agree. Neither is null-checked, so
		/// TokenData and MiniTokenData must both be set first.
		/// </summary>
		public void SetIssueDate()
		{
			var time = DateTimeOffset.Now.ToUnixTimeMilliseconds();

			TokenData.IssueDate = time;

			MiniTokenData.Sd = time;
		}

		/// <summary>
		/// Copies NetworkIp into both token shapes; like SetIssueDate it needs TokenData and
		/// MiniTokenData set beforehand.
		/// </summary>
		public void SetIp()
		{
			TokenData.NetworkIp = NetworkIp;
			MiniTokenData.NetworkIp = NetworkIp;
		}
	}

	public class TokenUserInfo : IUserInfo, IUserNameHolder
	{
		public string UserId { get; set; }
		public string UserName { get; set; }
		public string FullName { get; set; }
		public int CompanyId { get; set; }
		public bool ForceToChangePassword { get; set; }
		public StateType State { get; set; }
		public bool SSOUser { get; set; }
		public bool Locked { get; set; }
	}

	/// <summary>
	/// Carries only the identity fields of TokenUserInfo, without lock, state, SSO or password
	/// flags, plus two part slots and IsSystemAdmin.
	/// </summary>
	public class TokenUserInfoViewModel : IUserNameHolder
	{
		[Newtonsoft.Json.JsonProperty("usr_cks")]
		public string TokenPart1 { get; set; }

		[Newtonsoft.Json.JsonProperty("avt_bg")]
		public string TokenPart6 { get; set; }

		[Newtonsoft.Json.JsonProperty("ui")]
		public string UserId { get; set; }

		[Newtonsoft.Json.JsonProperty("un")]
		public string UserName { get; set; }

		[Newtonsoft.Json.JsonProperty("fn")]
		public string FullName { get; set; }

		[Newtonsoft.Json.JsonProperty("ci")]
		public int CompanyId { get; set; }

		[Newtonsoft.Json.JsonProperty("isa")]
		public bool IsSystemAdmin { get; set; }
	}

	public class TokenViewModel
	{
		/// <summary>
		/// Leaves every property unset, including Settings and SystemData.
		/// </summary>
		public TokenViewModel()
		{
		}

		/// <summary>
		/// Starts with config-derived SystemData and no settings, but no UserData.
		/// </summary>
		public TokenViewModel(Config securityConfig)
		{
			SystemData = new SystemData(securityConfig);
			Settings = new List<SettingKeyValue>();
		}

		/// <summary>
		/// UserData is assigned first because both following steps read it; parts are distributed
		/// before the admin flag is set, though the two touch different properties.
		/// </summary>
		public TokenViewModel(MiniTokenContainer miniTokenContainer, TokenDataViewModel tokenData, Config securityConfig,
			List<PermissionType> permissions)
		{
			SystemData = new SystemData(securityConfig);
			Settings = new List<SettingKeyValue>();

			UserData = tokenData;

			DistributeMiniTokenParts(miniTokenContainer, securityConfig);

			SetUserAdminPermission(securityConfig, permissions);
		}

		[Newtonsoft.Json.JsonProperty("ud")]
		public TokenDataViewModel UserData { get; set; }

		[Newtonsoft.Json.JsonProperty("sd")]
		public SystemData SystemData { get; set; }

		[Newtonsoft.Json.JsonProperty("sts")]
		public List<SettingKeyValue> Settings { get; set; }

		[Newtonsoft.Json.JsonProperty("lsl")]
		public DateTime LastSuccessfulLogin { get; set; }

		private void DistributeMiniTokenParts(MiniTokenContainer miniTokenContainer, Config securityConfig)
		{
			var values = miniTokenContainer.GetDistributedList();

			// Fewer than eight parts, including none, leaves every slot and TokenDistribution
			// untouched.
			if (!values.Any() || values.Count < 8)
				return;

			// UserData.Company and, below, UserData.User are not null-checked, so they must exist
			// whenever UserData does.
			if (UserData != null)
				UserData.Company.TokenDistribution = miniTokenContainer.DistributionOrder;

			if (UserData != null)
			{
				// Index i fills TokenPart(i+1): for example values[0] goes to User.TokenPart1,
				// values[3] to SystemData.TokenPart4 and values[7] to Period.TokenPart8, spread
				// over user, company, period, system and the data root.
				UserData.User.TokenPart1 = values[0];
				UserData.User.TokenPart6 = values[5];

				UserData.Company.TokenPart2 = values[1];

				if (UserData.Period != null)
				{
					UserData.Period.TokenPart3 = values[2];
					UserData.Period.TokenPart8 = values[7];
				}
				else
				{
					// A missing period gets a new view model holding only its two part slots, so
					// Id and the rest keep defaults.
					UserData.Period = new TokenPeriodInfoViewModel {TokenPart3 = values[2], TokenPart8 = values[7]};
				}

				UserData.TokenPart5 = values[4];
			}

			if (SystemData != null)
			{
				SystemData.TokenPart4 = values[3];
				SystemData.TokenPart7 = values[6];
			}
			else
			{
				// Without SystemData a new one is built from config with both system part slots.
				SystemData = new SystemData(securityConfig) {TokenPart4 = values[3], TokenPart7 = values[6]};
			}
		}

		private void SetUserAdminPermission(Config securityConfig, List<PermissionType> permissions)
		{
			// Without user data the admin flag keeps its current value.
			if (UserData == null || UserData.User == null)
			{
				return;
			}

			// True only when the config enables IP blocking and permissions include
			// GetClientGlobalIP; with EnableIpBlock false it is false regardless. permissions is
			// only read when EnableIpBlock is true, and must then be non-null.
			UserData.User.IsSystemAdmin =
				securityConfig.EnableIpBlock && permissions.Contains(PermissionType.GetClientGlobalIP);
		}
	}
}
