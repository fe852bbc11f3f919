/*
 * A category row: a display name filed under an application, a group code and an alias.
 */
using System;

namespace GALREVAN.BaseService.Entities
{
    public class BaseCategoryEntity
    {
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public string? GroupCode { get; set; }
        public string? Alias { get; set; }
        public string? DisplayName { get; set; }
    }
}
