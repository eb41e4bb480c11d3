/*
 * Defines two exception types that attach a dispenser ID and a dispenser path to a failure. One
 * extends CommonException, keeping its level, code, log category and inner-exception
 * classification. The other extends ValidationException with a list of validation codes.
 */
using System;

namespace SollaTra.Common.Utility
{
    internal class DriverException : CommonException
    {
        public string DispenserID { get; set; }
        public string DispenserPath { get; set; }

        public DriverException(
            string dispenserID, string dispenserPath,
            ExceptionLevel levelEx,
            string codeEx,
            CategoryLog logLevel,
            Exception innerEx)
            : base(levelEx, codeEx, logLevel, innerEx)
        {
            this.DispenserID = dispenserID;
            this.DispenserPath = dispenserPath;
        }
    }

    internal class DriverValidationException : ValidationException
    {
        public string DispenserID { get; set; }
        public string DispenserPath { get; set; }

        /// <summary>
        /// The codes are passed unchanged to ValidationException, so the array holds exactly what
        /// the caller supplied.
        /// </summary>
        public DriverValidationException(string dispenserID, string dispenserPath, params string[] codes)
            : base(codes)
        {
            this.DispenserID = dispenserID;
            this.DispenserPath = dispenserPath;
        }
    }
}
