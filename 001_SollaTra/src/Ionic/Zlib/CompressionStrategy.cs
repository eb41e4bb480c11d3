/*
 * Deflate strategy codes 0 to 2, matching zlib's default, filtered and Huffman-only strategies.
 */
namespace Ionic.Zlib
{
    internal enum CompressionStrategy
    {
        Default = 0,
        Filtered = 1,
        HuffmanOnly = 2,
    }

}
