/*
 * Result of a return call, carrying only the shared code and error fields.
 */
namespace Clients.ZendeNix.Models
{
    public class ReturnResponse : ResponseBase
    {
    }
}
