/*
 * Holds two lookup tables that pair a permission type or an action name with a map from controller
 * to permission type. Each table is a dictionary of dictionaries built once, when the class is
 * first used. This file only stores the data and applies none of it.
 */
using Domino.CommonResource.Enums;
using System.Collections.Generic;

namespace Domino.Security.Utility
{
    public static class ConditionalPermissions
    {
        /// <summary>
        /// The outer key is a permission type, and its inner map gives a permission type for each
        /// controller. Inner entries may repeat across outer keys: PriceMenu maps to SalePrice
        /// under BaseView, PriceCreate and BaseCreate, and PriceCreate and BaseCreate carry
        /// identical maps. A duplicate key inside one initializer throws during type
        /// initialization, so the first use of the class fails with TypeInitializationException.
        /// Both fields are public and not readonly, so any code can replace or edit them at run
        /// time.
        /// </summary>
        public static Dictionary<PermissionType, Dictionary<ControllerName, PermissionType>> BasedOnMasterPermission =
            new Dictionary<PermissionType, Dictionary<ControllerName, PermissionType>>
            {
                {
                    PermissionType.InsertOrderDetailsByProject, new Dictionary<ControllerName, PermissionType>
                    {
                        {ControllerName.Bank, PermissionType.BankDetailView},
                        {ControllerName.Priority, PermissionType.ByProductView}
                    }
                },
                {
                    PermissionType.ProjectCreate, new Dictionary<ControllerName, PermissionType>
                    {
                        {ControllerName.CompanyGroup,PermissionType.InsertOrderDetailsByProject},
                        {ControllerName.Currency,PermissionType.TemplateOrderEdit}
                     }
                },
                {
                    PermissionType.CompanyView, new Dictionary<ControllerName, PermissionType>
                    {
                        {ControllerName.Combo,PermissionType.CompanyViewChart}
                     }
                },
                {
                    PermissionType.BaseView, new Dictionary<ControllerName, PermissionType>
                    {
                        {ControllerName.Group,PermissionType.CompanyView},
                        {ControllerName.CompanyPartner,PermissionType.CompanyModify},
                        {ControllerName.Period,PermissionType.PeriodEdit},
                        {ControllerName.PriceMenu,PermissionType.SalePrice},
                        {ControllerName.Cheque,PermissionType.ChequeView},
                        {ControllerName.User,PermissionType.CompanyModify}
                     }
                },
                {
                    PermissionType.PriceCreate, new Dictionary<ControllerName, PermissionType>
                    {
                        {ControllerName.PriceMenu,PermissionType.SalePrice},
                        {ControllerName.CompanyPartner,PermissionType.CompanyModify},
                        {ControllerName.User,PermissionType.CompanyModify}
                     }
                },
                {
                    PermissionType.BaseCreate, new Dictionary<ControllerName, PermissionType>
                    {
                        {ControllerName.PriceMenu,PermissionType.SalePrice},
                        {ControllerName.CompanyPartner,PermissionType.CompanyModify},
                        {ControllerName.User,PermissionType.CompanyModify}
                     }
                }
            };

        /// <summary>
        /// The outer map uses the default case-sensitive string comparer, so only "Details" matches
        /// exactly, and "details" finds nothing. Its inner map pairs eleven controllers with
        /// permission types. Five of those values (ProjectCreate, InsertOrderDetailsByProject,
        /// BaseView, BaseCreate and PriceCreate) are also outer keys of BasedOnMasterPermission.
        /// </summary>
        public static Dictionary<string, Dictionary<ControllerName, PermissionType>> BasedOnActionName =
            new Dictionary<string, Dictionary<ControllerName, PermissionType>>
            {
                {
                    "Details", new Dictionary<ControllerName, PermissionType>
                    {
                        {ControllerName.Project,PermissionType.ProjectCreate},
                        {ControllerName.CompanyGroup,PermissionType.InsertOrderDetailsByProject},
                        {ControllerName.Company,PermissionType.BaseView},
                        {ControllerName.BaseTableInformation,PermissionType.BaseCreate},
                        {ControllerName.Equity,PermissionType.EquityModify},
                        {ControllerName.WorkFlow,PermissionType.PriceCreate},
                        {ControllerName.PriceMenu,PermissionType.SalePrice},
                        {ControllerName.Thirdparty,PermissionType.ThirdPartyDetail},
                        {ControllerName.Cheque,PermissionType.ChequeView},
                        {ControllerName.CompanyPartner,PermissionType.CompanyModify},
                        {ControllerName.Period,PermissionType.PeriodEdit}
                    }
                }
            };
    }
}
