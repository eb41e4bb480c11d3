/*
 * An exception that carries an array of validation codes, stored as passed. If no codes are given,
 * the params array is empty.
 */
using System;

namespace SollaTra.Common.Utility
{
    internal class ValidationException : Exception
    {
        private string[] validationCodes;

        public string[] ValidationCodes
        {
            get { return this.validationCodes; }
        }

        public ValidationException(params string[] codes) : base()
        {
            this.validationCodes = codes;
        }
    }
}
