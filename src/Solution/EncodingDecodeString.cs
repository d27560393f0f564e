/*
 * Converts strings to and from Base64 text over their UTF-8 bytes, and packs strings into a GZip
 * payload prefixed with the original byte count, then Base64-encoded. Compress and DeCompress work
 * as a pair: DeCompress reads the 4-byte length written by Compress to size its output buffer, so
 * it expects text in exactly that layout. DecodeFrom64 accepts spaces and missing padding, and
 * returns an empty string instead of throwing.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Telritor.Solution
{
    public static class EncodingDecodeString
    {
        public static string DecodeFrom64(string encodedData)
        {
            // Null or empty input returns an empty string without calling the decoder.
            if (string.IsNullOrEmpty(encodedData))
            {
                return string.Empty;
            }

            // Turns spaces back into plus signs, since form or query-string decoding changes '+'
            // into a space.
            encodedData = encodedData.Replace(" ", "+");

            if (encodedData.Length % 4 != 0)
            {
                for (var i = 1; i <= (encodedData.Length % 4); i++)
                {
                    encodedData += "=";
                }
            }

            // Stays empty if the text is still not valid Base64, because the exception is
            // swallowed.
            var decodedString = string.Empty;
            try
            {
                var toDecodeByte = Convert.FromBase64String(encodedData);
                decodedString = Encoding.UTF8.GetString(toDecodeByte);
            }
            catch (Exception)
            {
            }

            return decodedString;
        }

        public static string EncodeTo64(string toEncodeData)
        {
            var toEncodeAsBytes = Encoding.UTF8.GetBytes(toEncodeData);
            var returnValue = Convert.ToBase64String(toEncodeAsBytes);
            return returnValue;
        }

        public static string Compress(string text)
        {
            var buffer = Encoding.UTF8.GetBytes(text);

            using (var memory = new MemoryStream())
            {
                try
                {
                    // Setting leaveOpen to true keeps memory usable after the GZip stream is
                    // disposed, and disposing is what flushes the final compressed block.
                    using (var gz = new GZipStream(memory, CompressionMode.Compress, true))
                    {
                        gz.Write(buffer, 0, buffer.Length);
                    }
                }
                catch
                {
                }

                memory.Position = 0;

                var compressedData = new byte[memory.Length];
                memory.Read(compressedData, 0, compressedData.Length);

                var gZipBuffer = new byte[compressedData.Length + 4];
                Buffer.BlockCopy(compressedData, 0, gZipBuffer, 4, compressedData.Length);
                // The first 4 bytes hold the uncompressed UTF-8 length in machine byte order (for
                // "abc", the value 3), followed by the GZip data.
                Buffer.BlockCopy(BitConverter.GetBytes(buffer.Length), 0, gZipBuffer, 0, 4);
                return Convert.ToBase64String(gZipBuffer);
            }
        }

        public static string DeCompress(string compressedText)
        {
            var gzBuffer = Convert.FromBase64String(compressedText);
            using (var memory = new MemoryStream())
            {
                var msgLength = BitConverter.ToInt32(gzBuffer, 0);
                memory.Write(gzBuffer, 4, gzBuffer.Length - 4);

                // Sized from the stored prefix, so the result has exactly the original byte count.
                var buffer = new byte[msgLength];

                memory.Position = 0;
                try
                {
                    using (var gz = new GZipStream(memory, CompressionMode.Decompress))
                    {
                        var offset = 0;
                        int read;
                        // Read may return fewer bytes than requested, so the loop runs until the
                        // buffer is full or the stream ends.
                        while (offset < buffer.Length && (read = gz.Read(buffer, offset, buffer.Length - offset)) > 0)
                        {
                            offset += read;
                        }
                    }
                }
                catch
                {

                }
                return Encoding.UTF8.GetString(buffer);
            }
        }

    }


}
