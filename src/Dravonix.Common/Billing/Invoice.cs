/*
 * Holds an invoice's id, owner tenant and issue date; the empty collection type lists invoices.
 */
using OElite;
using OElite.Data.Entities;

namespace Dravonix.Common.Billing;

public class Invoice
{
    public DbObjectId Id { get; set; }
    public DbObjectId OwnerTenantId { get; set; }
    public DateTime IssueDate { get; set; }
}

public class InvoiceCollection : EntityCollection<Invoice>
{
}
