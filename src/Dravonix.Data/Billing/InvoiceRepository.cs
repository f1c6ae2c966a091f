using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Driver;
using OElite;
using OElite.Restme.MongoDb;
using Dravonix.Common.Billing;
using Dravonix.Common.Infrastructure;
using Dravonix.Data.Interfaces;

namespace Dravonix.Data.Billing;

/// <summary>
/// MongoDB implementation of IInvoiceRepository
/// </summary>
public class InvoiceRepository : DravonixDbRepository, IInvoiceRepository
{
    /// <summary>
    /// Initializes a new instance of the InvoiceRepository class
    /// </summary>
    /// <param name="appConfig">The application configuration</param>
    public InvoiceRepository(DravonixDbCentre dbCentre, DravonixAppConfig appConfig) : base(dbCentre, appConfig)
    {
    }

    /// <summary>
    /// Gets an invoice by its identifier
    /// </summary>
    /// <param name="invoiceId">The invoice identifier</param>
    /// <returns>The invoice if found, otherwise null</returns>
    public async Task<Invoice?> GetByIdAsync(DbObjectId invoiceId)
    {
        return await DbCentre.Invoices.Where(i => i.Id == invoiceId).FetchAsync();
    }

    /// <summary>
    /// Creates a new invoice
    /// </summary>
    public async Task<Invoice> CreateAsync(Invoice invoice)
    {
        // The Id is assigned only when empty, so an Id the caller supplies is kept. The same
        // instance is returned, so the caller sees the new Id on the object it passed in.
        if (invoice.Id.IsNullOrEmpty())
        {
            invoice.Id = DbObjectId.NewId();
        }

        // The only difference from UpdateAsync is the true flag passed to ReplaceAsync; keep the
        // two calls distinct when changing either.
        await DbCentre.Invoices.ReplaceAsync(invoice, true);
        return invoice;
    }

    /// <summary>
    /// Updates an existing invoice
    /// </summary>
    public async Task<Invoice> UpdateAsync(Invoice invoice)
    {
        await DbCentre.Invoices.ReplaceAsync(invoice, false);
        return invoice;
    }

    /// <summary>
    /// Gets all invoices for a specific tenant
    /// </summary>
    /// <param name="tenantId">The tenant identifier</param>
    /// <returns>Collection of invoices for the tenant</returns>
    public async Task<InvoiceCollection> GetByTenantAsync(string tenantId)
    {
        // The tenant string is converted to a DbObjectId because OwnerTenantId is stored as one.
        // Results are ordered by IssueDate descending, newest first.
        return await DbCentre.Invoices
            .Where(i => i.OwnerTenantId == new DbObjectId(tenantId))
            .OrderByDescending(i => i.IssueDate)
            .FetchAsync<Invoice, InvoiceCollection>(false);
    }
}
