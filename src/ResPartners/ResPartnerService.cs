/*
 * Implements the partner store over the scoped database context, with every query limited to one
 * application id. SaveAsync sets the application id on each partner before adding it, so callers
 * need not set it themselves. GetAllAsync ignores the query model and lists every partner of the
 * application.
 */
using GALREVAN.BaseService.Entities;
using GALREVAN.Framework.Business;
using GALREVAN.ResContacts.Models;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.BaseContact.Business.ResPartners
{
    public class ResPartnerService : IResPartnerService
    {
        private readonly BaseServiceDbContext _context;

        public ResPartnerService(BaseServiceDbContext context)
        {
            _context = context;
        }

        public Task<ResPartnerEntity?> FindByCodeAsync(Guid applicationId, string type, string code)
        {
            // A code counts as taken only within the same application and type.
            return _context.ResPartners.FirstOrDefaultAsync(x =>
                x.ApplicationId == applicationId && x.Type == type && x.Code == code);
        }

        public Task<ResPartnerEntity?> FindByVatAsync(Guid applicationId, string vat)
        {
            // A tax code is matched across every type in the application, while a code is matched
            // only within one type.
            return _context.ResPartners.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Vat == vat);
        }

        public async Task SaveAsync(Guid applicationId, List<ResPartnerEntity> resPartners, RequestUser actor)
        {
            foreach (var resPartner in resPartners)
            {
                // This overwrites any application id the caller set, so the whole batch always
                // lands under applicationId.
                resPartner.ApplicationId = applicationId;
            }
            _context.ResPartners.AddRange(resPartners);
            // A single SaveChangesAsync covers the whole batch, so with a relational provider the
            // rows are written in one transaction.
            await _context.SaveChangesAsync();
        }

        public async Task<QueryResult<ResPartnerEntity>> GetAllAsync(Guid applicationId, ResPartnerQueryModel queryModel)
        {
            // There is no paging, so the whole application's partner list is loaded into memory.
            return new QueryResult<ResPartnerEntity>
            {
                Content = await _context.ResPartners.Where(x => x.ApplicationId == applicationId).ToListAsync()
            };
        }
    }
}
