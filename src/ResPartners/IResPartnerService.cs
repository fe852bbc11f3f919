/*
 * Data access for the partners of one application: find one by type and code, find one by tax code
 * alone, save a batch, or list them all. Both lookups return null when nothing matches.
 */
using GALREVAN.BaseService.Entities;
using GALREVAN.Framework.Business;
using GALREVAN.ResContacts.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.BaseContact.Business.ResPartners
{
    public interface IResPartnerService
    {
        Task<ResPartnerEntity?> FindByCodeAsync(Guid applicationId, string type, string code);
        Task<ResPartnerEntity?> FindByVatAsync(Guid applicationId, string vat);

        /// <summary>
        /// Saves the partners together under the application.
        /// </summary>
        Task SaveAsync(Guid applicationId, List<ResPartnerEntity> resPartners, RequestUser actor);
        Task<QueryResult<ResPartnerEntity>> GetAllAsync(Guid applicationId, ResPartnerQueryModel queryModel);
    }
}
