/*
 * Sets out the Excel operations on partner records, each scoped to an application id. Three
 * operations take an uploaded workbook and validate it: one saves the valid rows, one returns the
 * annotated workbook, and one only reports the result. The other two produce a workbook in memory.
 */
using GALREVAN.BaseContact.ImportExportBusiness.Model;
using GALREVAN.Framework.Business;
using Microsoft.AspNetCore.Http;
using System;
using System.IO;
using System.Threading.Tasks;
using GALREVAN.ResContacts.Models;

namespace GALREVAN.BaseContact.ImportExportBusiness
{
    public interface IRespartnerImportExportService
    {
        /// <summary>
        /// The file must be an .xlsx workbook whose first sheet holds the header row and the data
        /// rows.
        /// </summary>
        Task<ResPartnerResponseImportExcelModel> ImportExcel(Guid applicationId, IFormFile file, string webRoot, string type, RequestUser actor);
        Task<MemoryStream> DownloadValidateExcel(Guid applicationId, IFormFile file, string webRoot, string type);
        Task<ResPartnerResponseImportExcelModel> GetResultValidate(Guid applicationId, IFormFile file,
            string webRoot,
            string type);
        Task<MemoryStream> DownloadTemplateExcel(Guid applicationId, RequestUser actor, string type);

        Task<MemoryStream> ExportExcelList(Guid applicationId, ResPartnerQueryModel queryString);

    }
}
