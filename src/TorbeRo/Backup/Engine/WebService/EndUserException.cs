using System;

namespace TorbeRo.Backup.Engine.WebService
{
    /// <summary>
    /// An error the web service reports for the end user, with its numeric code.
    /// </summary>
    public class EndUserException : Exception
    {
        public EndUserException()
        {
        }

        public EndUserException(int code, string message) : base(message)
        {
            Code = code;
        }

        public int Code { get; set; }

        /// <summary>
        /// Rethrows the error when it is one for the end user; other errors are left to the caller.
        /// </summary>
        public static void ThrowIfEndUser(Exception error)
        {
            var endUserError = error as EndUserException;
            if (endUserError != null)
            {
                throw endUserError;
            }
        }
    }
}
