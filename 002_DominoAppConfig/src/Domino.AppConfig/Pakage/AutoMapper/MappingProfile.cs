using AutoMapper;
using System.Linq;
using Domino.DomainClasses;
using Domino.ViewModels;
using Domino.Utility.Extensions;
using Domino.CommonResource.Attributes;
using Domino.CommonResource.Enums;
using Domino.DataLayer.ProcedureInputs;

namespace Domino.AppConfig.Pakage.AutoMapper
{

    /// <summary>
    /// Creates the corresponding maps between two possibly unrelated objects by coventions defined þy the developer
    /// </summary>
    public partial class MappingProfile : Profile
    {
        public MappingProfile()
        {
            // Stored fractions are shown as percentages rounded to 2 places. Example: 0.123456
            // becomes 12.35. Midpoints round to even, so 0.12345 becomes 12.34.
            CreateMap<Ownership, OwnershipViewModel>()
                .ForMember(x => x.DirectOwnership,
                opt => opt.MapFrom(src => 
                    decimal.Round(src.DirectOwnership * 100, 2)))
                .ForMember(x => x.IndirectOwnership,
                opt => opt.MapFrom(src => 
                    decimal.Round(src.IndirectOwnership * 100, 2)))
                .ForMember(x => x.TotalOwnership,
                opt => opt.MapFrom(src => 
                    decimal.Round(src.TotalOwnership * 100, 2)));


            // Stored ints are cast to the enums and shown by their resource FaName. The raw action
            // number is kept in OriginalActionName.
            CreateMap<UserActivity, UserActivityViewModel>()
                .ForMember(x => x.ControllerName,
                    opt => opt.MapFrom(src => ((ControllerName)(src.ControllerName)).GetResourceField().FaName
                            ))
                .ForMember(x => x.ActionName,
                    opt => opt.MapFrom(src => ((ActionName)(src.ActionName)).GetResourceField().FaName))
                .ForMember(x => x.OriginalActionName, opt => opt.MapFrom(src => src.ActionName))
                .ForMember(x => x.CreatedByUserId, opt => opt.MapFrom(src => src.UserId))
                ;

            // Same name lookup as user activity, without keeping the raw action number.
            CreateMap<AccountHistory, AccountHistoryViewModel>()
             .ForMember(x => x.ControllerName,
                 opt => opt.MapFrom(src => ((ControllerName)(src.ControllerName)).GetResourceField().FaName
                         ))
             .ForMember(x => x.ActionName,
                 opt => opt.MapFrom(src => ((ActionName)(src.ActionName)).GetResourceField().FaName))
             ;

            // FieldName and Name are the same value, mapped both ways.
            CreateMap<FieldViewModel, DomainClasses.DocumentBaseModels.Field>().ForMember(x => x.Name, opt => opt.MapFrom(src => src.FieldName));
            CreateMap<DomainClasses.DocumentBaseModels.Field, FieldViewModel>().ForMember(x => x.FieldName, opt => opt.MapFrom(src => src.Name));
            CreateMap<DynamicDocumentAddModel, DomainClasses.DocumentBaseModels.DynamicDocument>().ForMember(x => x.DocumentProperties, opt => opt.MapFrom(src => src.GetRightProperties()));
            // A token's company is the user's CreatedByCategoryId, and its State comes from
            // StateType.
            CreateMap<User, TokenUserInfo>().ForMember(x => x.UserId, opt => opt.MapFrom(src => src.Id)).ForMember(x => x.CompanyId, opt => opt.MapFrom(src => src.CreatedByCategoryId)).ForMember(x => x.State, opt => opt.MapFrom(src => src.StateType));
            CreateMap<Period, SubmittedPeriodModel>().ForMember(x => x.CompanyId, opt => opt.MapFrom(src => src.CreatedByCategoryId));
            CreateMap<FoldersGroupModel, TableInfoFilterModel>().ForMember(x => x.CompanyId, opt => opt.MapFrom(src => src.CreatedByCategoryId));
            // Value is the user Id, Text is FullName, and the company is CreatedByCategoryId.
            CreateMap<User, UserWithCompanyIdSelectItem>().ForMember(x => x.Value, opt => opt.MapFrom(src => src.Id)).ForMember(x => x.Text, opt => opt.MapFrom(src => src.FullName)).ForMember(x => x.CompanyId, opt => opt.MapFrom(src => src.CreatedByCategoryId));
            // Taxonomy is matched by resource Name; no match gives the enum's default value.
            // Balance accepts only exact "debit" or "credit", and anything else is None.
            CreateMap<XbrlConcept, XbrlConceptViewModel>()
                .ForMember(x => x.Taxonomy, opt => opt.MapFrom(src => EnumExtensions.GetValues<Taxonomy>().FirstOrDefault(t => t.GetResourceField().Name == src.Taxonomy)))
                .ForMember(x => x.DataType, opt => opt.MapFrom(src => XbrlDataTypeConverter(src)))
                .ForMember(x => x.Balance, opt => opt.MapFrom(src => src.Balance == "debit" ? AccountType.Debtor : src.Balance == "credit" ? AccountType.Creditor : AccountType.None));
            CreateMap<CompanyViewModel, SelectItem>().ForMember(x => x.Value, opt => opt.MapFrom(src => src.Id)).ForMember(x => x.Text, opt => opt.MapFrom(src => src.Name));
            // IncludeBase reuses the Value/Text rules of the SelectItem map.
            CreateMap<CompanyViewModel, CompanyWithTypeSelectItem>().IncludeBase<CompanyViewModel, SelectItem>();
            // The shown Name is AliasName, and CurrencyType appears as CurrencyName.
            CreateMap<Company, CompanyViewModel>().ForMember(x => x.CurrencyName, opt => opt.MapFrom(src => src.CurrencyType)).ForMember(x => x.Name, opt => opt.MapFrom(src => src.AliasName));
            // The reverse of the map above: Name is stored as AliasName.
            CreateMap<CompanyAddModel, Company>().ForMember(x => x.AliasName, opt => opt.MapFrom(src => src.Name)).ForMember(x => x.CurrencyType, opt => opt.MapFrom(src => src.CurrencyName));
            // A copied report template is a new row (AutoMapper would hand back the same instance); its content is copied on its own
            CreateMap<ReportTemplate, ReportTemplate>().ForMember(x => x.Id, opt => opt.Ignore()).ForMember(x => x.ReportContent, opt => opt.Ignore())
                .ForMember(x => x.Locked, opt => opt.Ignore()).ForMember(x => x.LockedByUserId, opt => opt.Ignore()).ForMember(x => x.LockTime, opt => opt.Ignore());
            // Copies of a branch, a table and a mapping are new objects (a table or a mapping a new row)
            CreateMap<NodeViewModel, NodeViewModel>();
            CreateMap<DomainClasses.DocumentBaseModels.Table, DomainClasses.DocumentBaseModels.Table>().ForMember(x => x.Id, opt => opt.Ignore());
            CreateMap<Mapping, Mapping>().ForMember(x => x.Id, opt => opt.Ignore());
            // A tree is searched by its Id (TreeId of Sp_GetCompleteTree)
            CreateMap<SearchTreeViewModel, SpGetCompleteTreeInput>().ForMember(x => x.TreeId, opt => opt.MapFrom(src => src.Id))
                .ForMember(x => x.SearchCodeOnly, opt => opt.MapFrom(src => src.SearchOnlyCode)).ForMember(x => x.SearchNameOnly, opt => opt.MapFrom(src => src.SearchOnlyName))
                .ForMember(x => x.BranchSelection, opt => opt.MapFrom(src => src.BranchSelectable.GetValueOrDefault()));
            // A refreshed node is sent with its ids as strings (id, pi)
            CreateMap<NodeViewModel, NodeRefreshModel>().ForMember(x => x.StrId, opt => opt.MapFrom(src => src.Id.ToString())).ForMember(x => x.StrParentId, opt => opt.MapFrom(src => src.ParentId.ToString()));
            CreateMap<Tree, SelectItem>().ForMember(x => x.Value, opt => opt.MapFrom(src => src.Id)).ForMember(x => x.Text, opt => opt.MapFrom(src => src.Name));
            // Same Value/Text rule as the plain SelectItem map.
            CreateMap<Tree, TreeCurrencySelectItem>().ForMember(x => x.Value, opt => opt.MapFrom(src => src.Id)).ForMember(x => x.Text, opt => opt.MapFrom(src => src.Name));
            // An adjustment's tags (a JSON list of tag ids) are read from Tag (FillTagList puts their names in Tags)
            CreateMap<Adjustment, AdjustmentViewModel>().ForMember(x => x.Tag, opt => opt.MapFrom(src => src.Tags)).ForMember(x => x.Tags, opt => opt.Ignore());
            // A new node mapping's destination is the model's node
            CreateMap<MappingDataAddModel, NodeMapping>().ForMember(x => x.DestinationNodeId, opt => opt.MapFrom(src => src.NodeId));
            CreateMap<FormValueSetModel, FormValue>().ForMember(x => x.CompanyId, opt => opt.MapFrom(src => src.CreatedByCategoryId)).ForMember(x => x.UserId, opt => opt.MapFrom(src => src.CreatedByUserId));
            // Applying mapping rules reads the sheet's unmapped rows by SheetId
            CreateMap<RuleApplyModel, MappingDataCollectionModel>().ForMember(x => x.SheetId, opt => opt.MapFrom(src => src.BalanceSheetId));
            // A node's substitute is stored as SubstituteNodeId and shown as SubstituteId
            CreateMap<MappingTemplate, MappingRuleViewModel>().ForMember(x => x.SubstituteId, opt => opt.MapFrom(src => src.SubstituteNodeId));
            // An item's info (edit form) shows its amounts from BaseCreditor / BaseDebtor
            CreateMap<AdjustmentItem, AdjustmentItemModel>().ForMember(x => x.BaseCreditor, opt => opt.MapFrom(src => src.Creditor)).ForMember(x => x.BaseDebtor, opt => opt.MapFrom(src => src.Debtor));
            // A form is stored with its company and user (CompanyId, UserId)
            CreateMap<FormViewModel, CustomForm>().ForMember(x => x.CompanyId, opt => opt.MapFrom(src => src.CreatedByCategoryId)).ForMember(x => x.UserId, opt => opt.MapFrom(src => src.CreatedByUserId));
            // The reverse of the form map above, so a form round-trips with its company and user.
            CreateMap<CustomForm, FormViewModel>().ForMember(x => x.CreatedByCategoryId, opt => opt.MapFrom(src => src.CompanyId)).ForMember(x => x.CreatedByUserId, opt => opt.MapFrom(src => src.UserId));
            // A period is unique by its end (TimeEnd), also when edited or copied
            CreateMap<PeriodAddModel, PeriodUniquenessCheckModel>().ForMember(x => x.EndDate, opt => opt.MapFrom(src => src.TimeEnd));
            // A statement's PDF is made for the current company's period (CurrentCompanyPeriodId, CurrentCompany...)
            CreateMap<FinancialStatement, TableTemplatePreviewOptions>().ForMember(x => x.CurrentCompanyPeriodId, opt => opt.MapFrom(src => src.PeriodId)).ForMember(x => x.Name, opt => opt.MapFrom(src => src.Title));
            CreateMap<FinancialStatementPdfOptions, TableTemplatePreviewOptions>().ForMember(x => x.CurrentCompanyPeriodId, opt => opt.MapFrom(src => src.PeriodId))
                .ForMember(x => x.CurrentCompanyId, opt => opt.MapFrom(src => src.CompanyId)).ForMember(x => x.CurrentCompanyType, opt => opt.MapFrom(src => src.CompanyType)).ForMember(x => x.CurrentCompanyName, opt => opt.MapFrom(src => src.CompanyName));
            // A template's table is its content under the template's id
            CreateMap<ReportContent, TableTemplateData>().ForMember(x => x.Id, opt => opt.MapFrom(src => src.ReportTemplateId));
        }

    }
}
