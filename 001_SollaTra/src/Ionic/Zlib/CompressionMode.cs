/*
 * Sets the direction by implicit numbering: Compress is 0 and Decompress is 1.
 */
namespace Ionic.Zlib
{
    internal enum CompressionMode
    {
        Compress,
        Decompress,
    }

}
