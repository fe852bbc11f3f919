/*
 * Looks up one category by application, group code and alias in the scoped database context,
 * giving null when no row matches all three.
 */
using GALREVAN.BaseService.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Threading.Tasks;

namespace GALREVAN.BaseCategory.Business
{
    public class BaseCategoryService : IBaseCategoryService
    {
        private readonly BaseServiceDbContext _context;

        public BaseCategoryService(BaseServiceDbContext context)
        {
            _context = context;
        }

        public Task<BaseCategoryEntity?> FindByAliasAsync(Guid applicationId, string groupCode, string alias)
        {
            // All three values must match exactly; if several rows match, whichever the query
            // returns first is used.
            return _context.BaseCategories.FirstOrDefaultAsync(x =>
                x.ApplicationId == applicationId && x.GroupCode == groupCode && x.Alias == alias);
        }
    }
}
