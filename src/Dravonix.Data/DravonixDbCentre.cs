/*
 * Names the MongoDB database and its collections for the data layer. The base MongoDbCentre is
 * built from the configured connection string and database name, and each property maps one entity
 * type to one fixed collection name, with no two properties sharing a name. The repositories shown
 * read a property and chain their filters, ordering and limits onto it, then fetch, count, delete
 * or replace through it.
 */
using Dravonix.Common.ApiClients;
using Dravonix.Common.Applications;
using Dravonix.Common.Audit;
using Dravonix.Common.Authentication;
using Dravonix.Common.Billing;
using Dravonix.Common.Infrastructure;
using Dravonix.Common.Jobs;
using Dravonix.Common.Monitoring;
using Dravonix.Common.Namespaces;
using Dravonix.Common.Processes;
using Dravonix.Common.Telemetry;
using Dravonix.Common.Tenants;
using Dravonix.Common.Users;
using Dravonix.Common.Workflows;
using OElite.Restme.MongoDb;

namespace Dravonix.Data;

/// <summary>
/// The Dravonix database: one query per collection, each a new query on every use
/// </summary>
public class DravonixDbCentre(DravonixAppConfig appConfig)
    : MongoDbCentre(appConfig.MongoConnectionString, appConfig.DatabaseName)
{
    /// <summary>
    /// Collection names are fixed strings, so renaming one points the code at a different
    /// collection while existing documents stay in the old one.
    /// </summary>
    public IMongoQuery<DravonixJob> Jobs => Query<DravonixJob>("jobs");
    public IMongoQuery<ApiKey> ApiKeys => Query<ApiKey>("apiKeys");
    public IMongoQuery<DravonixApiClient> ApiClients => Query<DravonixApiClient>("apiClients");
    public IMongoQuery<DravonixAuditLog> AuditLogs => Query<DravonixAuditLog>("auditLogs");
    public IMongoQuery<Invoice> Invoices => Query<Invoice>("invoices");
    public IMongoQuery<Subscription> Subscriptions => Query<Subscription>("subscriptions");
    public IMongoQuery<UptimeMonitor> UptimeMonitors => Query<UptimeMonitor>("uptimeMonitors");
    public IMongoQuery<UptimeCheckResult> UptimeCheckResults => Query<UptimeCheckResult>("uptimeCheckResults");
    public IMongoQuery<Incident> Incidents => Query<Incident>("incidents");
    public IMongoQuery<NotificationChannel> NotificationChannels => Query<NotificationChannel>("notificationChannels");
    public IMongoQuery<NotificationTemplate> NotificationTemplates => Query<NotificationTemplate>("notificationTemplates");
    public IMongoQuery<NotificationSubscription> NotificationSubscriptions => Query<NotificationSubscription>("notificationSubscriptions");
    public IMongoQuery<NotificationLog> NotificationLogs => Query<NotificationLog>("notificationLogs");
    public IMongoQuery<StatusPage> StatusPages => Query<StatusPage>("statusPages");
    public IMongoQuery<DravonixProcess> Processes => Query<DravonixProcess>("processes");
    public IMongoQuery<DravonixWorkflow> Workflows => Query<DravonixWorkflow>("workflows");
    public IMongoQuery<WorkflowExecutionTrace> WorkflowExecutionTraces => Query<WorkflowExecutionTrace>("workflowExecutionTraces");
    public IMongoQuery<WorkflowMetrics> WorkflowMetrics => Query<WorkflowMetrics>("workflowMetrics");
    public IMongoQuery<DravonixUser> Users => Query<DravonixUser>("users");
    public IMongoQuery<DravonixTenant> Tenants => Query<DravonixTenant>("tenants");
    /// <summary>
    /// ApplicationRepository reads and writes applications through this property.
    /// </summary>
    public IMongoQuery<DravonixApplication> Applications => Query<DravonixApplication>("applications");
    /// <summary>
    /// NamespaceRepository reads and writes namespaces through this property.
    /// </summary>
    public IMongoQuery<DravonixNamespace> Namespaces => Query<DravonixNamespace>("namespaces");
    public IMongoQuery<ApprovalGate> ApprovalGates => Query<ApprovalGate>("approvalGates");
    public IMongoQuery<WorkflowDefinition> WorkflowDefinitions => Query<WorkflowDefinition>("workflowDefinitions");
}
