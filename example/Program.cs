// Plays the web host: wires the service as a host's start-up does, then runs each job once on
// the workbook given as INPUT and writes the workbooks that come back into OUTDIR.
using GALREVAN.BaseCategory.Business;
using GALREVAN.BaseContact.Business.ResPartners;
using GALREVAN.BaseContact.ImportExportBusiness;
using GALREVAN.BaseService.Entities;
using GALREVAN.Framework.Business;
using GALREVAN.ResContacts.Models;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

// Exactly two arguments are accepted: the workbook to read and the folder for results. Anything
// else prints the usage line and exits with 1.
if (args.Length != 2)
{
    Console.WriteLine("usage: dotnet run --project example -- INPUT.xlsx OUTDIR");
    return 1;
}
var (input, outDir) = (args[0], args[1]);
// The folder is created up front so every Save below can write without checking.
Directory.CreateDirectory(outDir);

// The content root is the build output, so appsettings and the web root are found there whatever
// the working directory.
var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
builder.Services.AddDbContext<BaseServiceDbContext>(o => o.UseSqlite(builder.Configuration.GetConnectionString("Default")));
builder.Services.AddScoped<IBaseCategoryService, BaseCategoryService>();
builder.Services.AddScoped<IResPartnerService, ResPartnerService>();
builder.Services.RegisterBaseContactImportExportComponents(builder.Configuration);
using var app = builder.Build();

var applicationId = Guid.Parse("6f1c2a3e-0000-4000-8000-000000000001");
const string type = "customer";
using var scope = app.Services.CreateScope();
var db = scope.ServiceProvider.GetRequiredService<BaseServiceDbContext>();
// EnsureCreated builds the schema when the database is missing; it does not change one that
// exists.
db.Database.EnsureCreated();
// The two groups are seeded only into an empty table, so a rerun adds no duplicates.
if (!db.BaseCategories.Any())
{
    db.BaseCategories.AddRange(
        new BaseCategoryEntity { ApplicationId = applicationId, GroupCode = "customer-group", Alias = "KHACH_LE", DisplayName = "Khách lẻ" },
        new BaseCategoryEntity { ApplicationId = applicationId, GroupCode = "customer-group", Alias = "KHACH_SI", DisplayName = "Khách sỉ" });
    db.SaveChanges();
}

var service = scope.ServiceProvider.GetRequiredService<IRespartnerImportExportService>();
var webRoot = app.Environment.WebRootPath;
var bytes = File.ReadAllBytes(input);
// This one upload is handed to every job below.
var upload = new FormFile(new MemoryStream(bytes), 0, bytes.Length, "file", Path.GetFileName(input));
var actor = new RequestUser();

void Save(string name, MemoryStream? stream)
{
    var path = Path.Combine(outDir, name);
    // A null stream throws here. DownloadValidateExcel returns null for a wrong template, so it is
    // checked before Save.
    File.WriteAllBytes(path, stream!.ToArray());
    Console.WriteLine($"wrote {path}");
}

Console.WriteLine("1. DownloadTemplateExcel");
Save("template.xlsx", await service.DownloadTemplateExcel(applicationId, actor, type));

// This is static and takes no applicationId; it checks only the file.
Console.WriteLine($"2. ValidateExcelTemplate: {RespartnerImportExportService.ValidateExcelTemplate(upload, webRoot)}");

var result = await service.GetResultValidate(applicationId, upload, webRoot, type);
Console.WriteLine($"3. GetResultValidate: ValidTemplate {result.ValidTemplate}, TotalRecords {result.TotalRecords}, valid {result.ResPartners?.Count ?? 0}");
foreach (var p in result.ResPartners ?? new())
{
    Console.WriteLine($"   {p.Code} | {p.Name} | tax {p.Vat} | group {p.ParentName} | date {p.CreatedOnDate:dd/MM/yyyy}");
}

Console.WriteLine("4. DownloadValidateExcel");
var validated = await service.DownloadValidateExcel(applicationId, upload, webRoot, type);
if (validated == null)
{
    Console.WriteLine("   wrong template");
}
else
{
    Save("validated.xlsx", validated);
}

var imported = await service.ImportExcel(applicationId, upload, webRoot, type, actor);
Console.WriteLine($"5. ImportExcel: TotalRecords {imported.TotalRecords}, saved {imported.ResPartners.Count}");

Console.WriteLine("6. ExportExcelList");
Save("export.xlsx", await service.ExportExcelList(applicationId, new ResPartnerQueryModel()));
return 0;
