/*
 * Converts between text, bytes and Base64 strings, always treating text as UTF-8; the string
 * overloads delegate to the byte ones, so Base64CodeToString undoes ToBase64Code, for example "hi"
 * becomes "aGk=" and back.
 */
using System;
using System.Text;
namespace SollaTra.Common.Utility
{
    internal static class CommonExtensions
    {
        /// <summary>
        /// 将字符串转换为Base64字符串
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public static string ToBase64Code(this string message)
        {
            return ToBase64Code(Encoding.GetEncoding("UTF-8").GetBytes(message));
        }

        /// <summary>
        /// 将字节数组转换为Base64的形式
        /// </summary>
        /// <param name="messageBytes"></param>
        /// <returns></returns>
        public static string ToBase64Code(this byte[] messageBytes)
        {
            return Convert.ToBase64String(messageBytes);
        }

        /// <summary>
        /// 根据Base64编码取得原先的信息
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public static string Base64CodeToString(this string message)
        {
            // Bytes that are not valid UTF-8 decode to replacement characters rather than failing.
            return Encoding.GetEncoding("UTF-8").GetString(message.Base64CodeToBytes());
        }

        /// <summary>
        /// 将Base64转换为字节数组
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public static byte[] Base64CodeToBytes(this string message)
        {
            // Input that is not valid Base64 makes Convert throw FormatException, which reaches
            // the caller.
            return Convert.FromBase64String(message);
        }
    }
}
