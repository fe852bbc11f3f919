/*
 * The result of an import or a validation run, sent back to the caller.
 */
using GALREVAN.BaseService.Entities;
using System.Collections.Generic;

namespace GALREVAN.BaseContact.ImportExportBusiness.Model
{
    public class ResPartnerResponseImportExcelModel
    {
        /// <summary>
        /// Counts every non-empty data row, including rows that failed validation.
        /// </summary>
        public int TotalRecords { get; set; }
        public List<ResPartnerEntity>? ResPartners { get; set; }
        public bool ValidTemplate { get; set; }
    }
}
