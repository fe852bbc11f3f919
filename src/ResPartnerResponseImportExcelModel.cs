/*
 * Plain data holder for a count, a list of partner entities and a flag, with no logic.
 */
using GALREVAN.BaseService.Entities;
using System.Collections.Generic;

namespace GALREVAN.BaseContact.ImportExportBusiness
{
    public class ResPartnerResponseImportExcelModel
    {
        public int TotalRecords { get; set; }
        /// <summary>
        /// Starts null until a caller assigns it.
        /// </summary>
        public List<ResPartnerEntity> ResPartners { get; set; }
        public bool ValidTemplate { get; set; }
    }
}
