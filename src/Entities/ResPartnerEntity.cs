/*
 * A partner row kept under an application. The tests show an import filling it from a workbook
 * row, with the matched group's Id and display name in ParentId and ParentName, classification "1"
 * as IsCompany, and the active, customer and supplier flags set.
 */
using System;

namespace GALREVAN.BaseService.Entities
{
    public class ResPartnerEntity
    {
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public bool IsActive { get; set; }
        public bool Customer { get; set; }
        public bool Supplier { get; set; }
        public bool IsCompany { get; set; }
        public string? Type { get; set; }
        public string? Code { get; set; }
        public string? Name { get; set; }
        public string? DisplayName { get; set; }
        public string? Vat { get; set; }
        public string? Street { get; set; }
        public string? Mobile { get; set; }
        public string? Fax { get; set; }
        public string? Email { get; set; }
        public Guid? ParentId { get; set; }
        public string? ParentName { get; set; }
        public DateTime? CreatedOnDate { get; set; }
    }
}
