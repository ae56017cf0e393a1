/*
 * Kinds of session message: a login or a logout that succeeded.
 */
namespace Onboard.UI.Messages
{
    public enum SessionMessageType
    {
        LoginSucceeded,
        LogoutSucceeded
    }
}
