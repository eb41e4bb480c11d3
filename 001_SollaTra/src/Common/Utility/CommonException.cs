/*
 * Wraps a failure in an exception that carries a caller-given code, a severity level and a log
 * category, and sorts any inner exception into a four-digit kind code. The constructor stores the
 * three caller values and then, only when an inner exception is present, runs AnalyseException.
 * AnalyseException tests the inner exception against a fixed chain of framework exception types
 * and records the first match. The message comes from the inner exception when there is one,
 * otherwise from the code itself. All state is set during construction and is exposed only through
 * read-only properties.
 */
using System;

namespace SollaTra.Common.Utility
{
    /// <summary>
    /// Most kind codes are a two-digit family followed by a two-digit subtype, where 00 marks the
    /// family's base type. For example, ArithmeticException gives 0300 and its
    /// DivideByZeroException subtype gives 0301.
    /// </summary>
    internal class CommonException : Exception
    {
        /// <summary>
        /// The constructor always assigns this from codeEx, so it holds whatever the caller passed,
        /// including null.
        /// </summary>
        public string CodeException
        {
            get { return this.codeException; }
        }
        /// <summary>
        /// Holds the code that AnalyseException chose, or the field default when no inner exception
        /// was given. A value of 8000 means no listed type matched.
        /// </summary>
        public string CodeExceptionKind
        {
            get { return this.codeExceptionKind; }
        }
        public ExceptionLevel LevelException
        {
            get { return this.levelException; }
        }
        /// <summary>
        /// Returns the CategoryLog value passed to the constructor as logLevel.
        /// </summary>
        public CategoryLog LevelLog
        {
            get { return this.levelLog; }
        }

        private string codeException = "000000";
        /// <summary>
        /// Stays 0000 only when the constructor received a null inner exception, because
        /// AnalyseException assigns a code on every path.
        /// </summary>
        private string codeExceptionKind = "0000";

        private ExceptionLevel levelException;
        private CategoryLog levelLog;

        /// <summary>
        /// The base message is chosen before the body runs. With a null innerEx, the code string
        /// becomes Message, so codeEx "E01" gives Message "E01". Otherwise the inner exception's
        /// message is reused and the inner exception is kept as InnerException.
        /// </summary>
        public CommonException(ExceptionLevel levelEx, string codeEx, CategoryLog logLevel, Exception innerEx)
            : base(innerEx == null ? codeEx : innerEx.Message, innerEx)
        {
            this.levelException = levelEx;
            this.codeException = codeEx;
            this.levelLog = logLevel;
            // Classification runs after the caller's fields are set. It is skipped for a null
            // inner exception, so the kind keeps its default.
            if (innerEx != null) this.AnalyseException(innerEx);
        }

        /// <summary>
        /// Tests ex against framework types in a fixed order and stops at the first match. Because
        /// "is" also matches derived types, a more specific type has to be tested before any base
        /// type it derives from. Subtypes are therefore checked inside their base-type branch
        /// before the base code is assigned. Only ex itself is inspected, not its own
        /// InnerException chain.
        /// </summary>
        private void AnalyseException(Exception ex)
        {
            if (ex is AccessViolationException)
            {
                this.codeExceptionKind = "0100";
                return;
            }
            // ArgumentNullException and ArgumentOutOfRangeException derive from ArgumentException,
            // so they are told apart inside this branch. Any other argument error, such as a plain
            // ArgumentException, gets 0200.
            if (ex is ArgumentException)
            {
                if (ex is ArgumentNullException)
                {
                    this.codeExceptionKind = "0201";
                    return;
                }
                else if (ex is ArgumentOutOfRangeException)
                {
                    this.codeExceptionKind = "0202";
                    return;
                }
                this.codeExceptionKind = "0200";
                return;
            }
            // DivideByZeroException, NotFiniteNumberException and OverflowException get 0301 to
            // 0303. Any other ArithmeticException falls through to 0300.
            if (ex is ArithmeticException)
            {
                if (ex is DivideByZeroException)
                {
                    this.codeExceptionKind = "0301";
                    return;
                }
                if (ex is NotFiniteNumberException)
                {
                    this.codeExceptionKind = "0302";
                    return;
                }
                if (ex is OverflowException)
                {
                    this.codeExceptionKind = "0303";
                    return;
                }
                this.codeExceptionKind = "0300";
                return;
            }
            if (ex is ArrayTypeMismatchException)
            {
                this.codeExceptionKind = "0400";
                return;
            }
            if (ex is BadImageFormatException)
            {
                this.codeExceptionKind = "0500";
                return;
            }
            // Each of these System.Data types has its own family code with no subtypes tested.
            if (ex is System.Data.DataException)
            {
                this.codeExceptionKind = "0600";
                return;
            }
            if (ex is System.Data.DBConcurrencyException)
            {
                this.codeExceptionKind = "0700";
                return;
            }
            if (ex is System.Data.OperationAbortedException)
            {
                this.codeExceptionKind = "0800";
                return;
            }
            // The four SqlTypes subtypes get 0901 to 0904 in the order listed, and any other
            // SqlTypeException gets 0900.
            if (ex is System.Data.SqlTypes.SqlTypeException)
            {
                if (ex is System.Data.SqlTypes.SqlAlreadyFilledException)
                {
                    this.codeExceptionKind = "0901";
                    return;
                }
                else if (ex is System.Data.SqlTypes.SqlNotFilledException)
                {
                    this.codeExceptionKind = "0902";
                    return;
                }
                else if (ex is System.Data.SqlTypes.SqlNullValueException)
                {
                    this.codeExceptionKind = "0903";
                    return;
                }
                else if (ex is System.Data.SqlTypes.SqlTruncateException)
                {
                    this.codeExceptionKind = "0904";
                    return;
                }
                this.codeExceptionKind = "0900";
                return;
            }
            // FileFormatException derives from FormatException, so an exception of that type is
            // coded 1001 here before the IOException branch further down is checked. A
            // UriFormatException gets 1002 and other format errors get 1000.
            if (ex is FormatException)
            {
                if (ex is System.IO.FileFormatException)
                {
                    this.codeExceptionKind = "1001";
                    return;
                }
                if (ex is System.UriFormatException)
                {
                    this.codeExceptionKind = "1002";
                    return;
                }
                this.codeExceptionKind = "1000";
                return;
            }
            if (ex is IndexOutOfRangeException)
            {
                this.codeExceptionKind = "1100";
                return;
            }
            if (ex is InvalidCastException)
            {
                this.codeExceptionKind = "1200";
                return;
            }
            // No subtypes are tested here, so InvalidOperationException subclasses such as
            // ObjectDisposedException also end up as 1300.
            if (ex is InvalidOperationException)
            {
                this.codeExceptionKind = "1300";
                return;
            }
            if (ex is InvalidProgramException)
            {
                this.codeExceptionKind = "1400";
                return;
            }
            if (ex is System.IO.InternalBufferOverflowException)
            {
                this.codeExceptionKind = "1500";
                return;
            }
            if (ex is System.IO.InvalidDataException)
            {
                this.codeExceptionKind = "1600";
                return;
            }
            // IOException subtypes are tested in order, so a FileNotFoundException yields 1701 and
            // a DirectoryNotFoundException yields 1710. Any other IOException gets 1700.
            if (ex is System.IO.IOException)
            {
                if (ex is System.IO.FileNotFoundException)
                {
                    this.codeExceptionKind = "1701";
                    return;
                }
                if (ex is System.IO.FileFormatException)
                {
                    this.codeExceptionKind = "1702";
                    return;
                }
                if (ex is System.IO.FileLoadException)
                {
                    this.codeExceptionKind = "1703";
                    return;
                }
                if (ex is System.IO.PathTooLongException)
                {
                    this.codeExceptionKind = "1704";
                    return;
                }
                if (ex is System.IO.EndOfStreamException)
                {
                    this.codeExceptionKind = "1705";
                    return;
                }
                if (ex is System.IO.DirectoryNotFoundException)
                {
                    this.codeExceptionKind = "1710";
                    return;
                }
                if (ex is System.IO.DriveNotFoundException)
                {
                    this.codeExceptionKind = "1720";
                    return;
                }
                this.codeExceptionKind = "1700";
                return;
            }
            if (ex is NullReferenceException)
            {
                this.codeExceptionKind = "1800";
                return;
            }
            // The subtype InsufficientMemoryException gets 1900 and a plain OutOfMemoryException
            // gets 1901. This is the reverse of the base-is-00 pattern used by the other families.
            if (ex is OutOfMemoryException)
            {
                if (ex is InsufficientMemoryException)
                {
                    this.codeExceptionKind = "1900";
                    return;
                }
                this.codeExceptionKind = "1901";
                return;
            }
            if (ex is RankException)
            {
                this.codeExceptionKind = "2000";
                return;
            }
            if (ex is System.Reflection.AmbiguousMatchException)
            {
                this.codeExceptionKind = "2100";
                return;
            }
            if (ex is System.Reflection.ReflectionTypeLoadException)
            {
                this.codeExceptionKind = "2200";
                return;
            }
            if (ex is System.Resources.MissingManifestResourceException)
            {
                this.codeExceptionKind = "2300";
                return;
            }
            if (ex is System.Resources.MissingSatelliteAssemblyException)
            {
                this.codeExceptionKind = "2400";
                return;
            }
            // A RemotingTimeoutException gives 2501, and every other RemotingException gives 2500.
            if (ex is System.Runtime.Remoting.RemotingException)
            {
                if (ex is System.Runtime.Remoting.RemotingTimeoutException)
                {
                    this.codeExceptionKind = "2501";
                    return;
                }
                this.codeExceptionKind = "2500";
                return;
            }
            if (ex is System.Runtime.Remoting.ServerException)
            {
                this.codeExceptionKind = "2600";
                return;
            }
            if (ex is System.Runtime.Serialization.SerializationException)
            {
                this.codeExceptionKind = "2700";
                return;
            }
            // CryptographicUnexpectedOperationException derives from CryptographicException, so it
            // is separated here as 2801. Other cryptographic errors get 2800.
            if (ex is System.Security.Cryptography.CryptographicException)
            {
                if (ex is System.Security.Cryptography.CryptographicUnexpectedOperationException)
                {
                    this.codeExceptionKind = "2801";
                    return;
                }
                this.codeExceptionKind = "2800";
                return;
            }
            if (ex is System.Security.Policy.PolicyException)
            {
                this.codeExceptionKind = "2900";
                return;
            }
            if (ex is System.Security.XmlSyntaxException)
            {
                this.codeExceptionKind = "3000";
                return;
            }
            // This is the System.ServiceProcess timeout type, tested separately from
            // System.TimeoutException further down.
            if (ex is System.ServiceProcess.TimeoutException)
            {
                this.codeExceptionKind = "3100";
                return;
            }
            if (ex is System.StackOverflowException)
            {
                this.codeExceptionKind = "3200";
                return;
            }
            // The threading exception types get 3100 through 3106, one code each, in the order
            // listed.
            if (ex is System.Threading.AbandonedMutexException)
            {
                this.codeExceptionKind = "3100";
                return;
            }
            if (ex is System.Threading.SemaphoreFullException)
            {
                this.codeExceptionKind = "3101";
                return;
            }
            if (ex is System.Threading.SynchronizationLockException)
            {
                this.codeExceptionKind = "3102";
                return;
            }
            if (ex is System.Threading.ThreadAbortException)
            {
                this.codeExceptionKind = "3103";
                return;
            }
            if (ex is System.Threading.ThreadInterruptedException)
            {
                this.codeExceptionKind = "3104";
                return;
            }
            if (ex is System.Threading.ThreadStartException)
            {
                this.codeExceptionKind = "3105";
                return;
            }
            if (ex is System.Threading.ThreadStateException)
            {
                this.codeExceptionKind = "3106";
                return;
            }
            if (ex is System.TimeoutException)
            {
                this.codeExceptionKind = "3200";
                return;
            }
            // PrivilegeNotHeldException derives from UnauthorizedAccessException and gets 3301.
            // Any other access-denied error gets 3300.
            if (ex is UnauthorizedAccessException)
            {
                if (ex is System.Security.AccessControl.PrivilegeNotHeldException)
                {
                    this.codeExceptionKind = "3301";
                    return;
                }
                this.codeExceptionKind = "3300";
                return;
            }
            // The aborted, in-doubt, manager-communication and promotion subtypes get 3401 to 3404
            // in turn. Any other TransactionException gets 3400.
            if (ex is System.Transactions.TransactionException)
            {
                if (ex is System.Transactions.TransactionAbortedException)
                {
                    this.codeExceptionKind = "3401";
                    return;
                }
                if (ex is System.Transactions.TransactionInDoubtException)
                {
                    this.codeExceptionKind = "3402";
                    return;
                }
                if (ex is System.Transactions.TransactionManagerCommunicationException)
                {
                    this.codeExceptionKind = "3403";
                    return;
                }
                if (ex is System.Transactions.TransactionPromotionException)
                {
                    this.codeExceptionKind = "3404";
                    return;
                }
                this.codeExceptionKind = "3400";
                return;
            }
            // XmlSchemaInferenceException and XmlSchemaValidationException derive from
            // XmlSchemaException, so a schema validation error is coded 3502 in this branch.
            if (ex is System.Xml.Schema.XmlSchemaException)
            {
                if (ex is System.Xml.Schema.XmlSchemaInferenceException)
                {
                    this.codeExceptionKind = "3501";
                    return;
                }
                if (ex is System.Xml.Schema.XmlSchemaValidationException)
                {
                    this.codeExceptionKind = "3502";
                    return;
                }
                this.codeExceptionKind = "3500";
                return;
            }
            if (ex is System.Xml.XmlException)
            {
                this.codeExceptionKind = "3600";
                return;
            }
            // An XPathException gets 3700 unless it is also the schema validation type.
            if (ex is System.Xml.XPath.XPathException)
            {
                if (ex is System.Xml.Schema.XmlSchemaValidationException)
                {
                    this.codeExceptionKind = "3701";
                    return;
                }
                this.codeExceptionKind = "3700";
                return;
            }
            // This is the fallback for any type not matched above, such as a plain Exception or an
            // application-defined exception. Because of it, a non-null inner exception never
            // leaves the kind at 0000.
            this.codeExceptionKind = "8000";
        }
    }
}
