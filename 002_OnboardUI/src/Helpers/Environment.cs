/*
 * Deployment environments; Live has the explicit value 10, while Test is 0 and Stage is 1.
 */
namespace Onboard.UI.Helpers
{
    public enum Environment
    {
        Test,
        Stage,
        Live = 10
    }
}
