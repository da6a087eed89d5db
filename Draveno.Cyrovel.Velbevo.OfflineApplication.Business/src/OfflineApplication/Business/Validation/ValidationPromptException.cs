/*
 * An exception with no message or data; only its type sets it apart.
 */
using System;

namespace OfflineApplication.Business.Validation
{
    public class ValidationPromptException : Exception
    {
        public ValidationPromptException() : base() { }
    }
}
