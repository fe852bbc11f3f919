using GALREVAN.BaseService.Entities;
using System;
using System.Threading.Tasks;

namespace GALREVAN.BaseCategory.Business
{
    public interface IBaseCategoryService
    {
        /// <summary>
        /// The category of the group with that alias, or null.
        /// </summary>
        Task<BaseCategoryEntity?> FindByAliasAsync(Guid applicationId, string groupCode, string alias);
    }
}
