/*
 * Declares invoice storage: lookup by DbObjectId, create, update, and listing by a plain tenant id
 * string rather than an ITenantContext.
 */
using OElite;
using Dravonix.Common.Billing;

namespace Dravonix.Data.Interfaces;

public interface IInvoiceRepository
{
    Task<Invoice?> GetByIdAsync(DbObjectId invoiceId);
    Task<Invoice> CreateAsync(Invoice invoice);
    Task<Invoice?> UpdateAsync(Invoice invoice);
    Task<InvoiceCollection> GetByTenantAsync(string tenantId);
}
