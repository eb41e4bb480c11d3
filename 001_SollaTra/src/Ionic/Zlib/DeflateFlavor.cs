/*
 * Deflate modes: store without compression, fast, or slow, numbered 0 to 2.
 */
namespace Ionic.Zlib
{
    internal enum DeflateFlavor
    {
        Store,
        Fast,
        Slow
    }
}
