/*
 * Abstract base that gives derived entities a cabinet id, a soft-delete flag, optional creation
 * and update stamps, and an IJaEntity change state.
 */
using System;

namespace TorleZa.JaModel
{
    public abstract class BaseModel : IJaEntity
    {
        public int CabinetId { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime? DateCreated { get; set; }
        public Guid? UserIdCreated { get; set; }
        public DateTime? DateUpdated { get; set; }
        public Guid? UserIdUpdated { get; set; }
        public JaEntityState EntityState { get; set; }
    }
}
