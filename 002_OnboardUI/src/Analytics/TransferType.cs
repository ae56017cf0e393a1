/*
 * The transfer kinds named in NewTransfer event paths; Unknown catches unmapped migration types.
 */
namespace Onboard.UI.Analytics
{
    public enum TransferType
    {
        Unknown,
        Data,
        DataPersonal,
        DataShared
    }
}
