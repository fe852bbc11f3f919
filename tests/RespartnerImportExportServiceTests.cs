/*
 * Exercises the import and export service end to end. Each test builds a web host with the same
 * registrations a start-up uses, on an in-memory SQLite database of its own, and seeds one
 * customer group. Upload builds workbooks in memory for the service to read, and ReadSheet reads
 * back the workbooks it returns. The tests cover the template download, validation that saves
 * nothing, the marked-up validation workbook, import, export (also from eight scopes at once), and
 * the rejection of an empty upload or a wrong header.
 */
using GALREVAN.BaseCategory.Business;
using GALREVAN.BaseContact.Business.ResPartners;
using GALREVAN.BaseContact.ImportExportBusiness;
using GALREVAN.BaseService.Entities;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common.Configs;
using GALREVAN.ResContacts.Models;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

namespace GALREVAN.BaseContact.ImportExportBusiness.Tests
{
    /// <summary>
    /// Each test joins the service as a host does, on its own SQLite database in memory that
    /// _connection keeps open; each DbContext opens a connection of its own to it.
    /// </summary>
    public sealed class RespartnerImportExportServiceTests : IDisposable
    {
        /// <summary>
        /// The partner type passed to every call; the import test expects it on every saved
        /// partner.
        /// </summary>
        private const string Type = "customer";
        /// <summary>
        /// Being static, AppId is shared by every test instance, but each instance has its own
        /// database, so no data crosses between tests.
        /// </summary>
        private static readonly Guid AppId = Guid.NewGuid();
        /// <summary>
        /// The eleven column names in sheet order. The last one, THONG_BAO_LOI, is the error column
        /// (index 10, letter K) that the validated workbook fills in.
        /// </summary>
        private static readonly string[] Header =
        {
            "PHAN_LOAI", "MA_KHACH_HANG", "TEN_KHACH_HANG", "MA_SO_THUE", "DIA_CHI",
            "DIEN_THOAI", "FAX", "EMAIL", "MA_NHOM_KHACH_HANG", "NGAY_TAO", "THONG_BAO_LOI"
        };
        /// <summary>
        /// Two rows that pass every check: a company ("1") with a tax code, a group and a date, and
        /// a person ("0") with no tax code, group or date. A shorter array simply leaves the
        /// trailing cells out.
        /// </summary>
        private static readonly object?[][] GoodRows =
        {
            new object?[] { "1", "KH001", "Công ty A", "0101234567", "1 Hàng Bài", "0901111222", "0243", "a@x.vn", "KHACH_LE", "31/01/2024" },
            new object?[] { "0", "KH002", "Nguyễn Văn B", null, "2 Lê Lợi", "0912333444", null, "b@x.vn" }
        };

        /// <summary>
        /// A unique name with Mode=Memory and a shared cache gives each test a private database
        /// that lives only while some connection to it stays open.
        /// </summary>
        private readonly SqliteConnection _connection = new($"Data Source={Guid.NewGuid()};Mode=Memory;Cache=Shared");
        private readonly WebApplication _app;
        private readonly IServiceScope _scope;
        private readonly BaseServiceDbContext _db;
        private readonly IRespartnerImportExportService _service;
        private readonly string _webRoot;
        /// <summary>
        /// The only seeded category. EF assigns its Guid Id when it is added, and imported partners
        /// are compared against that Id.
        /// </summary>
        private readonly BaseCategoryEntity _group = new()
        {
            ApplicationId = AppId, GroupCode = "customer-group", Alias = "KHACH_LE", DisplayName = "Khách lẻ"
        };

        public RespartnerImportExportServiceTests()
        {
            // The connection is opened before anything else so the named in-memory database
            // already exists and survives between the DbContexts created later.
            _connection.Open();
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            // Each context receives the connection string rather than the open connection, so it
            // opens its own connection to the same named database.
            builder.Services.AddDbContext<BaseServiceDbContext>(o => o.UseSqlite(_connection.ConnectionString));
            builder.Services.AddScoped<IBaseCategoryService, BaseCategoryService>();
            builder.Services.AddScoped<IResPartnerService, ResPartnerService>();
            // This is the same registration call the example host makes, so the tests check the
            // wiring a real host would get.
            builder.Services.RegisterBaseContactImportExportComponents(builder.Configuration);
            _app = builder.Build();
            _webRoot = _app.Environment.WebRootPath;
            // _db and every scoped service resolved from _scope get the same DbContext instance.
            _scope = _app.Services.CreateScope();
            _db = _scope.ServiceProvider.GetRequiredService<BaseServiceDbContext>();
            _db.Database.EnsureCreated();
            _db.BaseCategories.Add(_group);
            _db.SaveChanges();
            _service = _scope.ServiceProvider.GetRequiredService<IRespartnerImportExportService>();
        }

        /// <summary>
        /// The scope and its DbContext go first, then the host. The connection is closed last so
        /// the in-memory database outlives everything that uses it.
        /// </summary>
        public void Dispose()
        {
            _scope.Dispose();
            ((IDisposable)_app).Dispose();
            _connection.Dispose();
        }

        [Fact]
        public void Register_ResolvesServiceWithoutTokenProviderSettings()
        {
            // The service resolves even though GetService returns null for TokenProviderSettings.
            Assert.IsType<RespartnerImportExportService>(_service);
            Assert.Null(_scope.ServiceProvider.GetService<TokenProviderSettings>());
        }

        [Fact]
        public async Task DownloadTemplateExcel_HoldsOnlyTheHeaderRow()
        {
            var sheet = ReadSheet(await _service.DownloadTemplateExcel(AppId, new RequestUser(), Type));

            // LastRowNum 0 means row 0, the header, is the last row, so the template has no data
            // rows.
            Assert.Equal(Header, sheet.GetRow(0).Cells.Select(c => c.StringCellValue));
            Assert.Equal(0, sheet.LastRowNum);
        }

        [Fact]
        public async Task GetResultValidate_ReturnsValidPartnersAndSavesNothing()
        {
            // For the company row, the alias KHACH_LE must resolve to the seeded group's Id and
            // display name, and "31/01/2024" must become 31 January 2024. The person row has no
            // date cell, yet a date is still expected.
            var result = await _service.GetResultValidate(AppId, Upload(Header, GoodRows), _webRoot, Type);

            Assert.True(result.ValidTemplate);
            Assert.Equal(2, result.TotalRecords);
            var company = result.ResPartners.Single(p => p.Code == "KH001");
            Assert.True(company.IsCompany);
            Assert.Equal("0101234567", company.Vat);
            Assert.Equal(_group.Id, company.ParentId);
            Assert.Equal("Khách lẻ", company.ParentName);
            Assert.Equal(new DateTime(2024, 1, 31), company.CreatedOnDate);
            var person = result.ResPartners.Single(p => p.Code == "KH002");
            Assert.False(person.IsCompany);
            Assert.Null(person.ParentId);
            Assert.NotNull(person.CreatedOnDate);
            // GetResultValidate only reads, so the database stays empty.
            Assert.Empty(_db.ResPartners);
        }

        [Fact]
        public async Task DownloadValidateExcel_ReturnsTheUploadWithItsErrorColumn()
        {
            var sheet = ReadSheet(await _service.DownloadValidateExcel(AppId, Upload(Header, GoodRows), _webRoot, Type));

            // LastRowNum 2 means the header plus both data rows are kept.
            Assert.Equal(2, sheet.LastRowNum);
            Assert.Equal("Nguyễn Văn B", sheet.GetRow(2).GetCell(2).StringCellValue);
            // Error column K stays blank for a row that passes.
            Assert.Equal(CellType.Blank, sheet.GetRow(2).GetCell(10).CellType);
        }

        [Fact]
        public async Task ImportExcel_SavesValidRowsForTheApplication()
        {
            var result = await _service.ImportExcel(AppId, Upload(Header, GoodRows), _webRoot, Type, new RequestUser());

            Assert.Equal(2, result.TotalRecords);
            // AsNoTracking reads the rows back from the database instead of returning the tracked
            // instances the import added.
            var saved = _db.ResPartners.AsNoTracking().OrderBy(p => p.Code).ToList();
            Assert.Equal(new[] { "KH001", "KH002" }, saved.Select(p => p.Code));
            Assert.All(saved, p => Assert.True(p.ApplicationId == AppId && p.Type == Type && p.IsActive && p.Customer && p.Supplier));
        }

        [Fact]
        public async Task ExportExcelList_WritesSavedPartnersUnderTheHeader()
        {
            // The import runs first so the export has two partners to write.
            await _service.ImportExcel(AppId, Upload(Header, GoodRows), _webRoot, Type, new RequestUser());

            var sheet = ReadSheet(await _service.ExportExcelList(AppId, new ResPartnerQueryModel()));

            Assert.Equal(Header, sheet.GetRow(0).Cells.Select(c => c.StringCellValue));
            // The rows are sorted by code so the test does not depend on the order the export
            // writes them; KH001 comes first.
            var rows = Enumerable.Range(1, sheet.LastRowNum).Select(i => sheet.GetRow(i))
                .OrderBy(r => r.GetCell(1).StringCellValue).ToList();
            Assert.Equal(2, rows.Count);
            // The cells are compared through ToString, so the check holds whether the export
            // writes each value as text or as a number.
            Assert.Equal(new[] { "1", "KH001", "Công ty A", "0101234567", "1 Hàng Bài", "0901111222" },
                Enumerable.Range(0, 6).Select(j => rows[0].GetCell(j).ToString()));
            // Column 8 of the export holds the group's display name, not its alias.
            Assert.Equal("Khách lẻ", rows[0].GetCell(8).StringCellValue);
            Assert.Equal("0", rows[1].GetCell(0).ToString());

            // Requests that export at the same time each get a whole workbook of their own.
            var scopes = Enumerable.Range(0, 8).Select(_ => _app.Services.CreateScope()).ToList();
            // Task.Run puts each call on a pool thread so the calls overlap. Each result must
            // still be a whole sheet with the header and both partners (LastRowNum 2).
            var exports = await Task.WhenAll(scopes.Select(s => Task.Run(() =>
                s.ServiceProvider.GetRequiredService<IRespartnerImportExportService>().ExportExcelList(AppId, new ResPartnerQueryModel()))));
            Assert.All(exports, e => Assert.Equal(2, ReadSheet(e).LastRowNum));
            // The scopes are disposed only after every export has been read.
            scopes.ForEach(s => s.Dispose());
        }

        [Fact]
        public void ValidateExcelTemplate_IsTrueForAWorkbook()
        {
            // The check is static and needs only the upload and the web root.
            Assert.True(RespartnerImportExportService.ValidateExcelTemplate(Upload(Header, GoodRows), _webRoot));
        }

        [Fact]
        public async Task ValidateExcel_MarksEachMistakeAndKeepsOnlyTheGoodRow()
        {
            // This partner takes code KH001 and tax code 0101234567 before the upload is
            // validated.
            _db.ResPartners.Add(new ResPartnerEntity { ApplicationId = AppId, Type = Type, Code = "KH001", Vat = "0101234567" });
            _db.SaveChanges();
            // Only the first row is good, and it uses a numeric classification and a real date
            // cell to test those cell types. Each later row carries one kind of mistake. KH010
            // appears twice: the first occurrence passes and the later one is flagged.
            var rows = new[]
            {
                new object?[] { 1.0, "KH010", "Good Co", "0109999999", null, null, null, null, "KHACH_LE", new DateTime(2024, 2, 1) },
                new object?[] { null, null, null, null, "no classification, code, name or tax code" },
                new object?[] { "1", "KH011", "Company without tax code" },
                new object?[] { "0", "KH010", "Code twice in the file" },
                new object?[] { "0", "KH001", "Code saved already" },
                new object?[] { "1", "KH012", "Tax code saved already", "0101234567" },
                new object?[] { "0", "KH013", "Unknown group", null, null, null, null, null, "NOPE" },
                new object?[] { "0", "KH014", "Not a date", null, null, null, null, null, null, "2024-13-45" }
            };

            var result = await _service.GetResultValidate(AppId, Upload(Header, rows), _webRoot, Type);
            // Upload is called again so this call gets a fresh stream built from the same rows.
            var sheet = ReadSheet(await _service.DownloadValidateExcel(AppId, Upload(Header, rows), _webRoot, Type));

            // TotalRecords counts every data row, good or bad.
            Assert.Equal(8, result.TotalRecords);
            var valid = Assert.Single(result.ResPartners);
            Assert.Equal(("KH010", "Khách lẻ", new DateTime(2024, 2, 1)), (valid.Code, valid.ParentName, valid.CreatedOnDate));
            // Sheet rows 2 to 9 map to indexes 1 to 8. Each message names the cell in Excel terms
            // (column letter and 1-based row) and ends in "; ". One row can carry several
            // messages, for example A3 to D3 for the nearly empty row.
            Assert.Equal(new[]
            {
                "",
                "Phân loại không được bỏ trống A3; Mã khách hàng không được bỏ trống B3; Tên khách hàng không được bỏ trống C3; Mã số thuế không được bỏ trống D3; ",
                "Mã số thuế không được bỏ trống D4; ",
                "Mã khách hàng đã tồn tại B5; ",
                "Mã khách hàng đã tồn tại B6; ",
                "Mã số thuế đã tồn tại D7; ",
                "Mã nhóm khách hàng chưa khai báo I8; ",
                "Sai định dạng ngày tháng J9; "
            }, Enumerable.Range(2, 8).Select(i => sheet.GetRow(i - 1).GetCell(10).StringCellValue));
            // Every cell with a solid fill in data rows 1 to 8 is collected in row order. These
            // must be exactly the cells the messages name, so neither the error column nor the
            // good row is filled.
            var red = Enumerable.Range(1, 8).SelectMany(i => sheet.GetRow(i).Cells)
                .Where(c => c.CellStyle.FillPattern == FillPattern.SolidForeground).Select(c => c.Address.ToString());
            Assert.Equal(new[] { "A3", "B3", "C3", "D3", "D4", "B5", "B6", "D7", "I8", "J9" }, red);
        }

        [Fact]
        public async Task EmptyUploadAndWrongHeader_AreAnsweredAsWrongTemplate()
        {
            // The header is wrong in only one name: TEN_KHACH_HANG becomes TEN.
            var wrongHeader = Header.Select(h => h == "TEN_KHACH_HANG" ? "TEN" : h).ToArray();
            // A zero-length upload and a wrong header must both give ValidTemplate false, zero
            // records, a null validated workbook, an empty import, and nothing saved.
            foreach (var upload in new[] { new FormFile(new MemoryStream(), 0, 0, "file", "empty.xlsx"), Upload(wrongHeader, GoodRows) })
            {
                var result = await _service.GetResultValidate(AppId, upload, _webRoot, Type);
                Assert.Equal((false, 0), (result.ValidTemplate, result.TotalRecords));
                Assert.Null(await _service.DownloadValidateExcel(AppId, upload, _webRoot, Type));
                var imported = await _service.ImportExcel(AppId, upload, _webRoot, Type, new RequestUser());
                Assert.Equal(0, imported.TotalRecords);
                Assert.Empty(imported.ResPartners);
            }
            Assert.Empty(_db.ResPartners);
        }

        /// <summary>
        /// A workbook upload with that header row; a value is text, a number, or a date cell.
        /// </summary>
        private static FormFile Upload(string[] header, params object?[][] rows)
        {
            var workbook = new XSSFWorkbook();
            var sheet = workbook.CreateSheet();
            var dateStyle = workbook.CreateCellStyle();
            // This date format makes a reader treat the cell as a date rather than a plain number.
            dateStyle.DataFormat = workbook.CreateDataFormat().GetFormat("dd/mm/yyyy");
            var headerRow = sheet.CreateRow(0);
            for (int j = 0; j < header.Length; j++)
            {
                headerRow.CreateCell(j).SetCellValue(header[j]);
            }
            for (int i = 0; i < rows.Length; i++)
            {
                // Data rows start at sheet row 1, under the header at row 0.
                var row = sheet.CreateRow(i + 1);
                for (int j = 0; j < rows[i].Length; j++)
                {
                    // A null value or any unlisted type matches no case, so no cell is created and
                    // a reader sees the cell as missing.
                    switch (rows[i][j])
                    {
                        case string text: row.CreateCell(j).SetCellValue(text); break;
                        case double number: row.CreateCell(j).SetCellValue(number); break;
                        case DateTime date:
                            var cell = row.CreateCell(j);
                            cell.SetCellValue(date);
                            cell.CellStyle = dateStyle;
                            break;
                    }
                }
            }
            var stream = new MemoryStream();
            // Passing true leaves the stream open so FormFile can wrap it; its length is read only
            // after the write.
            workbook.Write(stream, true);
            return new FormFile(stream, 0, stream.Length, "file", "upload.xlsx");
        }

        private static ISheet ReadSheet(MemoryStream? stream)
        {
            // ToArray copies the whole buffer, so reading starts at the beginning no matter where
            // the returned stream's position was left.
            return new XSSFWorkbook(new MemoryStream(stream!.ToArray())).GetSheetAt(0);
        }
    }
}
