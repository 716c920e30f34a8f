/*
 * Exception for ReShare failures. RequestId lets a catcher learn which created request a later
 * failure concerns.
 */
using System;

namespace RalbeTec.Reshare
{
    public class ReshareException : ApplicationException
    {
        public string RequestId { get; set; }

        public ReshareException(string message) : base(message)
        {
        }

        public ReshareException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
