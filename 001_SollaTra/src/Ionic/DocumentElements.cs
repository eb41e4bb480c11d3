using System;
using System.IO;
using System.ComponentModel;

namespace Ionic
{
    internal enum WhichTime
    {
        atime,
        mtime,
        ctime,
    }

    internal enum ComparisonOperator
    {
        /// <summary>
        /// Each Description holds the operator's symbol text.
        /// </summary>
        [Description(">")]
        GreaterThan,
        [Description(">=")]
        GreaterThanOrEqualTo,
        [Description("<")]
        LesserThan,
        [Description("<=")]
        LesserThanOrEqualTo,
        [Description("=")]
        EqualTo,
        [Description("!=")]
        NotEqualTo
    }

    internal enum LogicalConjunction
    {
        NONE,
        AND,
        OR,
        XOR
    }
}

namespace Ionic.Zip
{
    internal delegate void WriteDelegate(string entryName, Stream stream);

    internal enum ExtractExistingFileAction
    {
        Throw,
        OverwriteSilently,
        DoNotOverwrite,
        InvokeExtractProgressEvent,
    }

    /// <summary>
    /// A flags type, so values can be combined. For example, DOS | Unix is 0x05. None (0) means no
    /// timestamp format is chosen.
    /// </summary>
    [Flags]
    internal enum ZipEntryTimestamp
    {
        None = 0x00,
        DOS = 0x01,
        Windows = 0x02,
        Unix = 0x04,
        InfoZip1 = 0x08,
    }

    internal enum SelfExtractorFlavor
    {
        ConsoleApplication,
        WinFormsApplication
    };

    /// <summary>
    /// Default and Never share the value 0, so they are the same value and compare equal.
    /// </summary>
    internal enum Zip64Option
    {
        Default = 0,
        Never = 0,
        AsNecessary = 1,
        Always = 2
    }

    /// <summary>
    /// Returns the compression level to use for one file, given its local name and its name inside
    /// the archive.
    /// </summary>
    internal delegate Ionic.Zlib.CompressionLevel SetCompressionCallback(string localFileName, string fileNameInArchive);

    internal enum ZipErrorAction
    {
        Throw,
        Skip,
        Retry,
        InvokeErrorEvent,
    }

    internal delegate void CloseDelegate(string entryName, Stream stream);

    internal delegate Stream OpenDelegate(string entryName);

    /// <summary>
    /// The values are the method numbers used by the ZIP format: 0 for stored, 8 for Deflate, 12
    /// for BZip2.
    /// </summary>
    internal enum CompressionMethod
    {
        /// <summary>
        /// A constant indicating the None compression method.
        /// </summary>
        None = 0x00,
        /// <summary>
        /// A constant indicating the Deflate compression method.
        /// </summary>
        Deflate = 0x08,
        /// <summary>
        /// A constant indicating the BZip2 compression method.
        /// </summary>
        BZip2 = 0x0c,
    }

    internal enum ZipEntrySource
    {
        None,
        FileSystem,
        Stream,
        ZipFile,
        WriteDelegate,
        JitStream,
        ZipOutputStream,
    }

    internal enum AddOrUpdateAction
    {
        AddOnly,
        AddOrUpdate
    }

    /// <summary>
    /// Default and Never share 0 here as well.
    /// </summary>
    internal enum ZipOption
    {
        Default = 0,
        Never = 0,
        AsNecessary = 1,
        Always = 2
    }

    /// <summary>
    /// PkzipWeak, WinZipAes128 and WinZipAes256 take the implicit values 1 to 3. Unsupported is
    /// pinned to 4, just after them.
    /// </summary>
    internal enum EncryptionAlgorithm
    {
        /// <summary>
        /// Indicates that no encryption is to be used.
        /// </summary>
        None = 0,
        /// <summary>
        /// Indicates PKWARE's Zip 2.0 ("weak") encryption.
        /// </summary>
        PkzipWeak,
        /// <summary>
        /// Indicates WinZip's AES encryption with 128-bit encryption.
        /// </summary>
        WinZipAes128,
        /// <summary>
        /// Indicates WinZip's AES encryption with 256-bit encryption.
        /// </summary>
        WinZipAes256,
        /// <summary>
        /// Indicates an encryption method that is not supported.
        /// </summary>
        Unsupported = 4,
    }

    internal enum CryptoMode
    {
        Encrypt,
        Decrypt,
    }
}
