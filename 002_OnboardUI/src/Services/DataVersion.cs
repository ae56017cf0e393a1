/*
 * Versions of stored data; NotSet is 0, the default of an unset field.
 */
namespace Onboard.UI.Services
{
    public enum DataVersion
    {
        NotSet,
        Version3_4
    }
}
