/*
 * Defines two request state codes, numbered 0 and 1 by default.
 */
namespace RalbeTec.Reshare.Models.Enumerations
{
    public enum StateCode
    {
        RequestComplete,
        RequestUnfilled,
    }
}
