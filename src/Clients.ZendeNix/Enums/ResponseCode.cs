/*
 * Outcome flag of each service response: 0 means error, 1 means success.
 */
namespace Clients.ZendeNix.Enums
{
    public enum ResponseCode
    {
        Error = 0,
        Ok = 1
    }
}
