/*
 * Property keys for analytics events. TransferConfirmationEvents uses them as dictionary keys, and
 * PendoEvent.CreateEvent stores each key under its ToString name, such as "Recurring".
 */
namespace Onboard.UI.Analytics
{
    public enum EventPropertyName
    {
        None,
        AppVersion,
        AppCP,
        ApiCP,
        Subdomain,
        PlanTrack,
        PlanType,
        DotNetVersion,
        OSVersion,
        Language,
        Schedule,
        Recurring,
        CreateRoot,
        SkipModified,
        SkipBefore,
        SkipAfter,
        Ownership,
        UserPermissions,
        GroupPermissions,
        ProvisionUsers,
    }
}
