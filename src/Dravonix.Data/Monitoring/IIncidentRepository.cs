using Dravonix.Common.Interfaces;
using Dravonix.Common.Monitoring;
using Dravonix.Common.Monitoring.Enums;
using OElite.Data;

namespace Dravonix.Data.Monitoring;

/// <summary>
/// Repository interface for incident data access operations.
/// </summary>
public interface IIncidentRepository : IDataRepository<DravonixDbCentre>
{
	/// <summary>
	/// Gets an incident by its unique identifier.
	/// </summary>
	/// <param name="id">The unique identifier.</param>
	/// <returns>The incident if found, otherwise null.</returns>
	Task<Incident?> GetByIdAsync(OElite.DbObjectId id);

	/// <summary>
	/// Creates a new incident in the repository.
	/// </summary>
	/// <param name="entity">The incident to create.</param>
	/// <returns>The created incident.</returns>
	Task<Incident> AddAsync(Incident entity);

	/// <summary>
	/// Updates an existing incident in the repository.
	/// </summary>
	/// <param name="entity">The incident to update.</param>
	/// <returns>The updated incident.</returns>
	Task<Incident> UpdateAsync(Incident entity);

	/// <summary>
	/// Deletes an incident from the repository.
	/// </summary>
	/// <param name="id">The ID of the incident to delete.</param>
	/// <returns>True if the incident was deleted successfully, otherwise false.</returns>
	Task<bool> DeleteAsync(OElite.DbObjectId id);

	/// <summary>
	/// Checks if an incident exists in the repository.
	/// </summary>
	/// <param name="id">The ID to check.</param>
	/// <returns>True if the incident exists, false otherwise.</returns>
	Task<bool> ExistsAsync(OElite.DbObjectId id);

	/// <summary>
	/// Gets all open incidents for a tenant.
	/// </summary>
	/// <param name="tenantContext">The tenant context.</param>
	/// <param name="maxResults">Maximum number of results to return.</param>
	/// <returns>List of open incidents.</returns>
	Task<IncidentCollection> GetOpenIncidentsAsync(ITenantContext tenantContext, int maxResults = 1000);

	/// <summary>
	/// Gets incidents for a specific monitor.
	/// </summary>
	/// <param name="monitorId">The monitor ID.</param>
	/// <param name="tenantContext">The tenant context.</param>
	/// <param name="maxResults">Maximum number of results to return.</param>
	/// <returns>List of incidents for the monitor.</returns>
	Task<IncidentCollection> GetIncidentsForMonitorAsync(OElite.DbObjectId monitorId, ITenantContext tenantContext, int maxResults = 1000);

	/// <summary>
	/// Gets incidents by status.
	/// </summary>
	/// <param name="status">The incident status.</param>
	/// <param name="tenantContext">The tenant context.</param>
	/// <param name="maxResults">Maximum number of results to return.</param>
	/// <returns>List of incidents with the specified status.</returns>
	Task<IncidentCollection> GetIncidentsByStatusAsync(IncidentStatus status, ITenantContext tenantContext, int maxResults = 1000);

	/// <summary>
	/// Updates incident status.
	/// </summary>
	/// <param name="incidentId">The incident ID.</param>
	/// <param name="status">The new status.</param>
	/// <returns>True if updated successfully.</returns>
	Task<bool> UpdateIncidentStatusAsync(OElite.DbObjectId incidentId, IncidentStatus status);

	/// <summary>
	/// Resolves an incident.
	/// </summary>
	/// <param name="incidentId">The incident ID.</param>
	/// <param name="resolutionNotes">Resolution notes.</param>
	/// <returns>True if resolved successfully.</returns>
	Task<bool> ResolveIncidentAsync(OElite.DbObjectId incidentId, string resolutionNotes);

	/// <summary>
	/// Gets incidents by monitor ID.
	/// </summary>
	/// <param name="monitorId">The monitor ID.</param>
	/// <param name="tenantContext">The tenant context.</param>
	/// <param name="maxResults">Maximum number of results to return.</param>
	/// <returns>List of incidents for the monitor.</returns>
	Task<IncidentCollection> GetByMonitorIdAsync(OElite.DbObjectId monitorId, ITenantContext tenantContext, int maxResults = 1000);

	/// <summary>
	/// Gets open incidents for a tenant.
	/// </summary>
	/// <param name="tenantContext">The tenant context.</param>
	/// <param name="maxResults">Maximum number of results to return.</param>
	/// <returns>List of open incidents.</returns>
	Task<IncidentCollection> GetActiveIncidentsAsync(ITenantContext tenantContext, int maxResults = 1000);

	/// <summary>
	/// Gets incidents by severity.
	/// </summary>
	/// <param name="severity">The incident severity.</param>
	/// <param name="tenantContext">The tenant context.</param>
	/// <param name="maxResults">Maximum number of results to return.</param>
	/// <returns>List of incidents with the specified severity.</returns>
	Task<IncidentCollection> GetBySeverityAsync(IncidentSeverity severity, ITenantContext tenantContext, int maxResults = 1000);

	/// <summary>
	/// Gets incidents within a date range.
	/// </summary>
	/// <param name="startDate">The start date.</param>
	/// <param name="endDate">The end date.</param>
	/// <param name="tenantContext">The tenant context.</param>
	/// <param name="maxResults">Maximum number of results to return.</param>
	/// <returns>List of incidents within the date range.</returns>
	Task<IncidentCollection> GetByDateRangeAsync(DateTime startDate, DateTime endDate, ITenantContext tenantContext, int maxResults = 1000);
}
