/*
 * Company record carried by ITokenData: identity, type, state, logo, and hierarchy links through
 * RootId, IsRoot and Parent.
 */
using Domino.CommonResource.Enums;

namespace Domino.CommonResource.Contracts
{
    public interface ICompanyInfo
    {
        int Id { get; set; }
        string Name { get; set; }
        CompanyType CompanyType { get; set; }
        StateType State { get; set; }
        string LogoUrl { get; set; }
        /// <summary>
        /// Nullable, so a company may have no root id.
        /// </summary>
        int? RootId { get; set; }
        bool IsRoot { get; set; }
        bool MappingEnabled { get; set; }
        string Parent { get; set; }
    }
}
