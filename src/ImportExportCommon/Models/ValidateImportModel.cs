using GALREVAN.BaseService.Entities;
using NPOI.SS.UserModel;
using System.Collections.Generic;

namespace GALREVAN.BaseService.ImportExportCommon.Models
{
    /// <summary>
    /// The validated workbook with its error marks, and the rows that passed every check.
    /// </summary>
    public class ValidateImportModel
    {
        public IWorkbook? Workbook { get; set; }
        public List<ResPartnerEntity>? ListResPartnerValid { get; set; }
        public int TotalRecords { get; set; }
        public bool ValidTemplate { get; set; }
    }
}
