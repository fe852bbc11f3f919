using Microsoft.EntityFrameworkCore;

namespace GALREVAN.BaseService.Entities
{
    /// <summary>
    /// The store of categories and partners; the host picks the provider.
    /// </summary>
    public class BaseServiceDbContext : DbContext
    {
        public BaseServiceDbContext(DbContextOptions<BaseServiceDbContext> options) : base(options)
        {
        }

        public DbSet<BaseCategoryEntity> BaseCategories => Set<BaseCategoryEntity>();
        public DbSet<ResPartnerEntity> ResPartners => Set<ResPartnerEntity>();
    }
}
