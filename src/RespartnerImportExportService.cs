/*
 * Validates, imports and exports partner records as .xlsx workbooks, using NPOI on the first
 * sheet. ValidateExcel does the import work: it saves the upload under webRoot/Import and checks
 * the header row against eleven fixed column names. It then checks each data row against the
 * partner and category services, marks the failing cells and writes the row's messages into the
 * last column. DownloadValidateExcel, ImportExcel and GetResultValidate each call it once and
 * differ only in how they use its result. DownloadTemplateExcel and ExportExcelList both start
 * from the same template file in ExcelTemplate.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Hosting;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using GALREVAN.BaseCategory.Business;
using GALREVAN.BaseContact.Business.ResPartners;
using GALREVAN.BaseContact.ImportExportBusiness.Model;
using GALREVAN.BaseService.Entities;
using GALREVAN.BaseService.ImportExportCommon;
using GALREVAN.BaseService.ImportExportCommon.Models;
using GALREVAN.Framework.Business;
using GALREVAN.ResContacts.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.BaseContact.ImportExportBusiness
{
    public class RespartnerImportExportService: IRespartnerImportExportService
    {
        /// <summary>
        /// The partner service looks up codes and VATs and saves records, and the category service
        /// resolves customer-group aliases.
        /// </summary>
        private readonly IBaseCategoryService _baseCategoryService;
        private readonly IResPartnerService _resPartnerService;
        private readonly IWebHostEnvironment _environment;

        public RespartnerImportExportService(IBaseCategoryService baseCategoryService,
            IResPartnerService resPartnerService,
            IWebHostEnvironment environment)
        {
            _baseCategoryService = baseCategoryService;
            _resPartnerService = resPartnerService;
            _environment = environment;
        }

        /// <summary>
        /// Returns null when the header does not match the template. For an empty upload it returns
        /// a model built with no arguments. Otherwise it returns the still-open annotated workbook,
        /// the records from rows without errors, and the count of non-empty rows. The result
        /// depends on the data already stored, because every row is checked against stored codes,
        /// VATs and categories.
        /// </summary>
        public virtual async Task<ValidateImportModel> ValidateExcel(Guid applicationId, IFormFile file, string webRoot, string type)
        {
            // The expected header, in column order. The last column, THONG_BAO_LOI, receives the
            // error text for each row and is not checked as data.
            List<string> headerRowList = new()
            {
                "PHAN_LOAI", "MA_KHACH_HANG", "TEN_KHACH_HANG", "MA_SO_THUE", "DIA_CHI",
                "DIEN_THOAI", "FAX", "EMAIL", "MA_NHOM_KHACH_HANG", "NGAY_TAO", "THONG_BAO_LOI"
            };
            // Holds customer codes already seen earlier in this upload, so that a code repeated
            // inside the same file is caught even before anything is saved.
            List<string> listTempCode = new List<string>();

            var totalRecord = 0; // Đếm số lượng bản ghi trong bảng excel
            var uploadFolder = "Import";
            var folderName = Path.Combine(webRoot, uploadFolder);
            bool isHeaderValid = true;
            if (!Directory.Exists(folderName))
            {
                Directory.CreateDirectory(folderName);
            }
            // A zero-length upload skips all parsing and goes to the else branch at the end.
            if (file.Length > 0)
            {
                var ext = Path.GetExtension(file.FileName).ToLower();
                // The upload is written to disk under the Import folder first, under a name of its
                // own so that uploads of the same name do not share a file; GetUploadPath keeps the
                // file name from leaving that folder.
                var fullPath = GetUploadPath(folderName, Guid.NewGuid() + ext);
                using (var stream = new FileStream(fullPath, FileMode.Create))
                {
                    file.CopyTo(stream);
                    // The copy leaves the stream at its end, so it is rewound before NPOI reads
                    // the workbook back from the same stream.
                    stream.Position = 0;
                    var workbook = new XSSFWorkbook(stream, false);
                    // Missing cells come back as null rather than as blank cells; the data loop
                    // below asks for a blank cell instead, so that it can mark it.
                    workbook.MissingCellPolicy = MissingCellPolicy.RETURN_BLANK_AS_NULL;
                    // Only the first sheet is read; any other sheets are ignored but stay in the
                    // workbook that is returned.
                    ISheet sheet = workbook.GetSheetAt(0);

                    //Setup Style
                    var redFont = workbook.CreateFont();
                    redFont.Color = IndexedColors.Red.Index;
                    redFont.IsBold = true;

                    // A solid red fill, applied to each data cell that fails a check.
                    var styleError = workbook.CreateCellStyle();
                    styleError.WrapText = true;
                    styleError.FillForegroundColor = IndexedColors.Red.Index;
                    styleError.FillPattern = FillPattern.SolidForeground;

                    // Thin borders and bold red text, used for the error message cell at the end
                    // of a row.
                    var styleCellError = workbook.CreateCellStyle();
                    styleCellError.WrapText = true;
                    styleCellError.BorderBottom = BorderStyle.Thin;
                    styleCellError.BorderLeft = BorderStyle.Thin;
                    styleCellError.BorderRight = BorderStyle.Thin;
                    styleCellError.BorderTop = BorderStyle.Thin;
                    styleCellError.SetFont(redFont);

                    var headerRow = sheet.GetRow(0);
                    // LastCellNum is one past the last cell index, so a header that fills A
                    // through K gives 11 here.
                    int cellCount = headerRow.LastCellNum;

                    // Bắt đầu xử lý dữ liệu từ dòng thứ  2 
                    List<ResPartnerEntity> listRecordValid = new();

                    #region 1.Kiểm tra header có đúng file mẫu không?

                    // The header must have exactly as many cells as the expected list, error
                    // column included.
                    if (cellCount != headerRowList.Count)
                    {
                        isHeaderValid = false;
                    }
                    else
                    {
                        // The loop stops before cellCount - 1, so the THONG_BAO_LOI header is
                        // never compared. With 11 columns, j runs from 0 to 9 when the header
                        // starts in column A.
                        for (int j = headerRow.FirstCellNum; j < cellCount - 1; j++)
                        {
                            var checkEmptyValue = Helper.ConvertCellValueToString(headerRow.GetCell(j));
                            if (string.IsNullOrEmpty(checkEmptyValue))
                            {
                                isHeaderValid = false;
                                break;
                            }
                            // Comparison is exact and case-sensitive, so "ma_khach_hang" or a
                            // trailing space fails the header check.
                            if (!string.IsNullOrEmpty(checkEmptyValue) && headerRowList[j] != headerRow.Cells[j].StringCellValue)
                            {
                                isHeaderValid = false;
                                break;
                            }
                        }
                    }

                    #endregion
                    // Nếu file sai format trả về 
                    if (!isHeaderValid)
                    {
                        // The saved upload is removed before returning null, so a rejected file
                        // does not stay in the Import folder.
                        File.Delete(fullPath);
                        return null;
                    }

                    // Row 0 is the header, so data starts at the next row and runs through
                    // LastRowNum inclusive. Rows that were never created come back as null and are
                    // skipped.
                    for (int i = sheet.FirstRowNum + 1; i <= sheet.LastRowNum; i++)
                    {
                        // Bin dữ liệu từng dòng header dòng 0
                        var row = sheet.GetRow(i);

                        if (row != null)
                        {
                            // Cells only lists cells that exist, so a row whose existing cells are
                            // all blank, or that has no cells, counts as empty. Such a row is not
                            // counted and gets no error column.
                            var isEmpty = row.Cells.All(d => d.CellType == CellType.Blank);
                            if (!isEmpty)
                            {
                                // Every imported partner starts active and flagged as both
                                // customer and supplier, with the type passed in by the caller.
                                ResPartnerEntity newRecord = new()
                                {
                                    IsActive = true,
                                    Customer = true,
                                    Supplier = true,
                                    Type = type
                                };

                                totalRecord += 1;

                                #region 2. Kiểm tra dữ liệu trong từng Cell
                                // Creating the cell at index cellCount - 1 (K for an 11-column
                                // header) replaces whatever the uploaded file held there, so old
                                // messages never carry over.
                                var cellError = row.CreateCell(cellCount - 1);
                                cellError.CellStyle = styleCellError;
                                var errorMess = string.Empty;
                                for (int j = 0; j < cellCount - 1; j++)
                                {
                                    // This overrides the workbook's policy for this call only, so
                                    // a missing data cell comes back as a real blank cell that can
                                    // be styled and has an address.
                                    var cell = row.GetCell(j, MissingCellPolicy.CREATE_NULL_AS_BLANK);

                                    string value = Helper.ConvertCellValueToString(cell);



                                    #region PHAN_LOAI
                                    // Each branch below matches the header text of the current
                                    // column, so a value goes to a field by column name. Because
                                    // columns are read from left to right, fields set by earlier
                                    // columns are already filled in when later ones are read.
                                    if (headerRow.Cells[j].StringCellValue == "PHAN_LOAI")
                                    {
                                        if (string.IsNullOrEmpty(value))
                                        {
                                            cell.CellStyle = styleError;
                                            errorMess += "Phân loại không được bỏ trống " + cell.Address + "; ";
                                            // A missing classification is reported, and the record
                                            // is treated as a company, so the tax code check below
                                            // also requires a value.
                                            newRecord.IsCompany = true;
                                        }
                                        else if (value == "0")
                                        {
                                            newRecord.IsCompany = false;
                                        }
                                        else if (value == "1")
                                        {
                                            newRecord.IsCompany = true;
                                        }
                                        else
                                        {
                                            // Any value other than "0" or "1" is accepted without
                                            // an error and taken as a company.
                                            newRecord.IsCompany = true;
                                        }

                                    }
                                    #endregion
                                    #region MA_KHACH_HANG
                                    if (headerRow.Cells[j].StringCellValue == "MA_KHACH_HANG")
                                    {
                                        if (string.IsNullOrEmpty(value))
                                        {
                                            cell.CellStyle = styleError;
                                            errorMess += "Mã khách hàng không được bỏ trống " + cell.Address + "; ";
                                        }
                                        else
                                        {
                                            // The in-file check runs before the code is added. The
                                            // first occurrence passes and later ones fail: if rows
                                            // 2 and 5 both hold K01, only row 5 is marked.
                                            var isExistInTemp = listTempCode.Exists(x => x == value);

                                            listTempCode.Add(value);

                                            // The stored-code lookup is passed both the
                                            // application id and the partner type.
                                            var findResPartner =
                                            await _resPartnerService.FindByCodeAsync(applicationId, type, value);
                                            if (findResPartner != null || isExistInTemp)
                                            {
                                                cell.CellStyle = styleError;
                                                errorMess += "Mã khách hàng đã tồn tại " + cell.Address + "; ";
                                            }
                                            // The code is set even on a duplicate; the record is
                                            // still dropped later because the row has an error
                                            // message.
                                            newRecord.Code = value;
                                        }
                                    }
                                    #endregion

                                    #region TEN_KHACH_HANG
                                    if (headerRow.Cells[j].StringCellValue == "TEN_KHACH_HANG")
                                    {
                                        if (string.IsNullOrEmpty(value))
                                        {
                                            cell.CellStyle = styleError;
                                            errorMess += "Tên khách hàng không được bỏ trống " + cell.Address + "; ";
                                        }
                                        else
                                        {
                                            newRecord.Name = value;
                                            newRecord.DisplayName = value;
                                        }
                                    }
                                    #endregion

                                    #region MA_SO_THUE
                                    if (headerRow.Cells[j].StringCellValue == "MA_SO_THUE")
                                    {
                                        // IsCompany was set from PHAN_LOAI, which is column 0 in
                                        // the checked header. Companies must give a tax code,
                                        // while individuals may leave it blank.
                                        if (newRecord.IsCompany == true)
                                        {
                                            if (string.IsNullOrEmpty(value))
                                            {
                                                cell.CellStyle = styleError;
                                                errorMess += "Mã số thuế không được bỏ trống " + cell.Address + "; ";
                                            }
                                            else
                                            {
                                                // The VAT lookup is passed the application id but
                                                // not the partner type. Only stored partners are
                                                // checked; no list of VATs seen earlier in this file
                                                // is kept.
                                                var checkMaSoThue = await _resPartnerService.FindByVatAsync(applicationId, value);

                                                if (checkMaSoThue != null)
                                                {
                                                    cell.CellStyle = styleError;
                                                    errorMess += "Mã số thuế đã tồn tại " + cell.Address + "; ";
                                                }
                                                else {
                                                    newRecord.Vat = value;
                                                }
                                            }

                                        }
                                        else
                                        {
                                            // For a non-company, a blank tax code is allowed and
                                            // stored as null; a filled one must still be unused.
                                            if(!string.IsNullOrEmpty(value))
                                            {
                                                var checkMaSoThue = await _resPartnerService.FindByVatAsync(applicationId, value);

                                                if (checkMaSoThue != null)
                                                {
                                                    cell.CellStyle = styleError;
                                                    errorMess += "Mã số thuế đã tồn tại " + cell.Address + "; ";
                                                }
                                                else
                                                {
                                                    newRecord.Vat = value;
                                                }
                                            }
                                            else
                                            {
                                                newRecord.Vat = null;
                                            }
                                        }
                                    }
                                    #endregion

                                    // Address, phone, fax and email are copied as read, with no
                                    // checks; blank cells give whatever ConvertCellValueToString
                                    // returns for a blank.
                                    if (headerRow.Cells[j].StringCellValue == "DIA_CHI")
                                    {
                                        newRecord.Street = value;
                                    }
                                    if (headerRow.Cells[j].StringCellValue == "DIEN_THOAI")
                                    {
                                        newRecord.Mobile = value;
                                    }
                                    if (headerRow.Cells[j].StringCellValue == "FAX")
                                    {
                                        newRecord.Fax = value;
                                    }
                                    if (headerRow.Cells[j].StringCellValue == "EMAIL")
                                    {
                                        newRecord.Email = value;
                                    }
                                    #region MA_NHOM_KHACH_HANG
                                    if (headerRow.Cells[j].StringCellValue == "MA_NHOM_KHACH_HANG")
                                    {
                                        if (!string.IsNullOrEmpty(value))
                                        {
                                            // The group code must match the alias of a category in
                                            // the "customer-group" category. The record then keeps
                                            // both the category id and its display name.
                                            var findParent = await _baseCategoryService.FindByAliasAsync(applicationId, "customer-group", value);
                                            if (findParent == null)
                                            {
                                                cell.CellStyle = styleError;
                                                errorMess += "Mã nhóm khách hàng chưa khai báo " + cell.Address + "; ";
                                            }
                                            else
                                            {
                                                newRecord.ParentId = findParent.Id;
                                                newRecord.ParentName = findParent.DisplayName;
                                            }
                                        }
                                        else
                                        {
                                            newRecord.ParentId = null;
                                            newRecord.ParentName = null;
                                        }
                                    }
                                    #endregion
                                    #region NGAY_TAO
                                    // A parse failure and an exception thrown during parsing give
                                    // the same message.
                                    if (headerRow.Cells[j].StringCellValue == "NGAY_TAO")
                                    {
                                        try
                                        {
                                            if (!string.IsNullOrEmpty(value))
                                            {
                                                // TryParseDateTime returns null for text it cannot
                                                // read as a date, and that null is reported as a bad
                                                // date.
                                                var checkDate = Helper.TryParseDateTime(value);
                                                if (checkDate != null)
                                                {
                                                    newRecord.CreatedOnDate = checkDate;
                                                }
                                                else
                                                {
                                                    cell.CellStyle = styleError;
                                                    errorMess += "Sai định dạng ngày tháng " + cell.Address + "; ";
                                                }
                                            }
                                            else
                                            {
                                                // A blank creation date is filled with the server's
                                                // local current time.
                                                newRecord.CreatedOnDate = DateTime.Now;
                                            }
                                        }
                                        catch (Exception)
                                        {
                                            cell.CellStyle = styleError;
                                            errorMess += "Sai định dạng ngày tháng " + cell.Address + "; ";
                                        }
                                    }
                                    #endregion
                                }
                                #endregion

                                #region 3. Xuất ra thông báo lỗi tại hàg 
                                // Messages collect across all checked columns of the row. A row
                                // with an empty code and a bad date in row 3 gets "Mã khách hàng
                                // không được bỏ trống B3; Sai định dạng ngày tháng J3; ".
                                if (!string.IsNullOrEmpty(errorMess))
                                {
                                    cellError.CellStyle = styleCellError;
                                    cellError.SetCellValue(errorMess);
                                }
                                else
                                {
                                    // Only rows with no message reach the valid list. Rows with
                                    // errors stay in the workbook but are never saved.
                                    listRecordValid.Add(newRecord);
                                }
                                #endregion

                            }
                        }
                    }

                    // The temporary upload is deleted once parsing is done; the workbook is
                    // already held in memory.
                    File.Delete(fullPath);


                    // The workbook is returned open, with its cell styles and messages applied;
                    // the caller that writes it out also closes it.
                    return new ValidateImportModel()
                    {
                        Workbook = workbook,
                        ListResPartnerValid = listRecordValid,
                        TotalRecords = totalRecord,
                        ValidTemplate = true
                    };
                }
            }
            else
            {
                return await Task.Run(() =>
                {
                    return new ValidateImportModel();
                });
            }
        }

        public static bool ValidateExcelTemplate(IFormFile file, string webRoot)
        {
            var uploadFolder = "Import";
            var folderName = Path.Combine(webRoot, uploadFolder);

            if (!Directory.Exists(folderName))
            {
                Directory.CreateDirectory(folderName);
            }
            if (file.Length > 0)
            {
                var ext = Path.GetExtension(file.FileName).ToLower();
                // Unlike ValidateExcel, this keeps the uploaded file name, so two uploads with the
                // same name write to the same file in Import.
                var fullPath = GetUploadPath(folderName, file.FileName);
                using (var stream = new FileStream(fullPath, FileMode.Create))
                {
                    file.CopyTo(stream);
                    stream.Position = 0;
                    var workbook = new XSSFWorkbook(stream, false);
                    workbook.MissingCellPolicy = MissingCellPolicy.RETURN_BLANK_AS_NULL;
                    ISheet sheet = workbook.GetSheetAt(0);
                    var headerRow = sheet.GetRow(0);
                    int cellCount = headerRow.LastCellNum;
                }
            }
            // Returns true whenever no exception is thrown; the header row that is read is not
            // compared with anything.
            return true;
        }

        /// <summary>
        /// Builds a path for fileName inside folderName and throws InvalidOperationException if the
        /// result would not be a file directly inside it.
        /// </summary>
        private static string GetUploadPath(string folderName, string fileName)
        {
            var baseFolder = Path.GetFullPath(folderName);
            // The trailing separator keeps the prefix check exact, so a sibling folder such as
            // "Import2" cannot pass as being inside "Import".
            if (!baseFolder.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                baseFolder += Path.DirectorySeparatorChar;
            }
            // Path.GetFileName drops any directory part, so "../../x.xlsx" becomes "x.xlsx" inside
            // the base folder. A null name is treated as empty.
            var fullPath = Path.GetFullPath(Path.Combine(baseFolder, Path.GetFileName(fileName ?? string.Empty)));
            // An empty name resolves to the base folder itself, and the length check rejects it.
            if (!fullPath.StartsWith(baseFolder, StringComparison.Ordinal) || fullPath.Length == baseFolder.Length)
            {
                throw new InvalidOperationException("Invalid file name.");
            }
            return fullPath;
        }


        /// <summary>
        /// Returns the annotated workbook, with invalid rows marked and messages in the last
        /// column. Returns null when validation gives no result or no workbook, for example after a
        /// header mismatch.
        /// </summary>
        public virtual async Task<MemoryStream> DownloadValidateExcel(Guid applicationId, IFormFile file, string webRoot, string type)
        {
            var resultValidate =
            await ValidateExcel(applicationId, file, webRoot, type);

            if (resultValidate?.Workbook != null)
            {
                var outputStream = new MemoryStream();
                // The workbook is written out and then closed; the stream it was read from has
                // already been disposed inside ValidateExcel.
                resultValidate.Workbook.Write(outputStream, false);
                resultValidate.Workbook.Close();
                return outputStream;
            }
            return null;
        }

        /// <summary>
        /// Validates the upload and saves only the rows that passed, in one SaveAsync call. If 5
        /// rows are read and 2 fail, 3 partners are saved and TotalRecords is 5. With no valid
        /// rows, including a bad header, nothing is saved and the result is empty.
        /// </summary>
        public virtual async Task<ResPartnerResponseImportExcelModel> ImportExcel(Guid applicationId, IFormFile file, string webRoot, string type, RequestUser actor)
        {
            var resultValidate =
            await ValidateExcel(applicationId, file, webRoot, type);
            if (resultValidate?.ListResPartnerValid?.Any() == true)
            {


                await _resPartnerService.SaveAsync(applicationId, resultValidate.ListResPartnerValid, actor);

                // ValidTemplate is not set here, so it keeps the bool default of false even after
                // a successful import.
                return new ResPartnerResponseImportExcelModel()
                {
                    ResPartners = resultValidate.ListResPartnerValid!,

                    TotalRecords = resultValidate.TotalRecords,
                };
            }
            else
            {
                return await Task.Run(() =>
                {
                    return new ResPartnerResponseImportExcelModel()
                    {
                        ResPartners = new List<ResPartnerEntity>(),
                        TotalRecords = 0
                    };
                });
            }


        }

        /// <summary>
        /// Runs the same validation as ImportExcel but saves nothing, reporting the valid records,
        /// the row count and ValidTemplate. A bad header gives a null result, which is mapped to an
        /// empty list with ValidTemplate false.
        /// </summary>
        public virtual async Task<ResPartnerResponseImportExcelModel> GetResultValidate(Guid applicationId, IFormFile file,
    string webRoot,
    string type)
        {
            var resultValidate =
            await ValidateExcel(applicationId, file, webRoot, type);

            if (resultValidate != null)
            {
                return new ResPartnerResponseImportExcelModel()
                {
                    ResPartners = resultValidate.ListResPartnerValid!,
                    TotalRecords = resultValidate.TotalRecords,
                    ValidTemplate = resultValidate.ValidTemplate
                };
            }
            else
            {
                return await Task.Run(() =>
                {
                    return new ResPartnerResponseImportExcelModel()
                    {
                        ResPartners = new List<ResPartnerEntity>(),
                        TotalRecords = 0,
                        ValidTemplate = false
                    };
                });
            }
        }


        /// <summary>
        /// Returns the template workbook from ExcelTemplate/Template_DoiTac.xlsx under the web
        /// root. It is parsed with NPOI and written into memory, not streamed as raw bytes. A
        /// missing template file makes the FileStream constructor throw.
        /// </summary>
        public virtual async Task<MemoryStream> DownloadTemplateExcel(Guid applicationId, RequestUser actor, string type)
        {
            var webRootPath = _environment.WebRootPath;
            var uploadFolder = "ExcelTemplate";


            var fullPath = Path.Combine(Path.Combine(webRootPath, uploadFolder), "Template_DoiTac.xlsx");
            using (FileStream file = new FileStream(fullPath, FileMode.Open, FileAccess.Read))
            {
                file.Position = 0;

                var msGenerate = new MemoryStream() { Position = 0 };

                XSSFWorkbook book = new XSSFWorkbook(file, false);

                book.Write(msGenerate, false);
                book.Close();

                return msGenerate;

            }
        }

        /// <summary>
        /// Exports the partners returned by GetAllAsync for the query into a copy of the template,
        /// with one row per partner starting under the header row. The sheet is written to a
        /// MemoryStream.
        /// </summary>
        public async Task<MemoryStream> ExportExcelList(Guid applicationId, ResPartnerQueryModel queryString)
        {
            var resPartners = (await _resPartnerService.GetAllAsync(applicationId, queryString)).Content.ToList();

            var outputStream = new MemoryStream();

            var webRootPath = _environment.WebRootPath;
            var uploadFolder = "ExcelTemplate";


            var fullPath = Path.Combine(Path.Combine(webRootPath, uploadFolder), "Template_DoiTac.xlsx");
            // The export writes into a temporary copy of its own, so the shared template file on disk
            // is never changed and exports running at the same time do not share a file.
            var fullPathVirtual = Path.Combine(Path.Combine(webRootPath, uploadFolder), "Template_DoiTac_virtual_" + Guid.NewGuid() + ".xlsx");

            // Overwrite is allowed, and the attributes are reset so that a read-only flag copied
            // from the template does not stop the copy from being opened for writing below.
            File.Copy(fullPath, fullPathVirtual, true);
            File.SetAttributes(fullPathVirtual, FileAttributes.Normal);

            // FileMode.Open without an access argument opens the copy for reading and writing.
            using (FileStream file = new FileStream(fullPathVirtual, FileMode.Open))
            {
                XSSFWorkbook workBook = new XSSFWorkbook(file, false);
                workBook.MissingCellPolicy = MissingCellPolicy.RETURN_BLANK_AS_NULL;
                ISheet sheet = workBook.GetSheetAt(0);

                //Setup Style
                var redFont = workBook.CreateFont();
                redFont.Color = IndexedColors.Red.Index;
                redFont.IsBold = true;

                var styleError = workBook.CreateCellStyle();
                styleError.WrapText = true;
                styleError.FillForegroundColor = IndexedColors.Red.Index;
                styleError.FillPattern = FillPattern.SolidForeground;

                var styleCellError = workBook.CreateCellStyle();
                styleCellError.WrapText = true;
                styleCellError.BorderBottom = BorderStyle.Thin;
                styleCellError.BorderLeft = BorderStyle.Thin;
                styleCellError.BorderRight = BorderStyle.Thin;
                styleCellError.BorderTop = BorderStyle.Thin;
                styleCellError.SetFont(redFont);


                var headerRow = sheet.GetRow(0);
                // cellCount and the styles above are not used by the loop that fills the rows.
                int cellCount = headerRow.LastCellNum;

                if (resPartners != null && resPartners.Count >= 0)
                {
                    // Row j + 1 keeps the template's header in row 0. CreateRow replaces any row
                    // already at that index.
                    for (int j = 0; j < resPartners.Count; j++)
                    {
                        var row = sheet.CreateRow(j + 1);
                        // Columns follow the template order that ValidateExcel checks, and
                        // IsCompany is written as 1 or 0, the same codes PHAN_LOAI accepts on
                        // import.
                        row.CreateCell(0).SetCellValue(resPartners[j].IsCompany ? 1 : 0);
                        row.CreateCell(1).SetCellValue(resPartners[j].Code);
                        row.CreateCell(2).SetCellValue(resPartners[j].Name);
                        row.CreateCell(3).SetCellValue(resPartners[j].Vat);
                        row.CreateCell(4).SetCellValue(resPartners[j].Street);
                        row.CreateCell(5).SetCellValue(resPartners[j].Mobile);
                        row.CreateCell(6).SetCellValue(resPartners[j].Fax);
                        row.CreateCell(7).SetCellValue(resPartners[j].Email);
                        // The group column receives the stored group display name.
                        row.CreateCell(8).SetCellValue(resPartners[j].ParentName);
                        // The date is written as text using the current culture's default format
                        // rather than as an Excel date value.
                        row.CreateCell(9).SetCellValue(resPartners[j].CreatedOnDate.ToString());
                    }
                }




                workBook.Write(outputStream, false);



                workBook.Close();


                // The temporary copy is deleted once the workbook has been written into memory.
                File.Delete(fullPathVirtual);

                return outputStream;

            }
        }
    }
}
