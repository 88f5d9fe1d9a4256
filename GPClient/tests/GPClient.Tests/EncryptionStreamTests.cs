/*
 * Round-trips data through EncryptionStream with AES, RSA and no codec. It writes in 7-byte pieces
 * and reads in 5-byte pieces, so block edges fall inside calls. The same type wraps an output
 * stream to encrypt and an input stream to decrypt, and is given the plain length up front. The
 * tests check that the encrypted size matches the Function length helpers and that decryption
 * returns exactly the plain bytes.
 */
using System;
using System.IO;
using GPCommon;
using Xunit;

namespace GPClient.Tests
{
    public class EncryptionStreamTests
    {
        private static byte[] Encrypt(ICryptographyCodec codec, byte[] data)
        {
            MemoryStream output = new MemoryStream();
            EncryptionStream stream = new EncryptionStream(output, codec, data.Length);
            // Uneven writes so that blocks are filled across several calls.
            for (int i = 0; i < data.Length; i += 7) stream.Write(data, i, Math.Min(7, data.Length - i));
            stream.Flush();
            return output.ToArray();
        }

        private static byte[] Decrypt(ICryptographyCodec codec, byte[] data, int length)
        {
            EncryptionStream stream = new EncryptionStream(new MemoryStream(data), codec, length);
            // Ten spare bytes show that reading stops at the plain length instead of returning
            // padding.
            byte[] buffer = new byte[length + 10];
            int total = 0, readed;
            while ((readed = stream.Read(buffer, total, Math.Min(5, buffer.Length - total))) > 0) total += readed;
            Array.Resize(ref buffer, total);
            return buffer;
        }

        private static byte[] Data(int length)
        {
            byte[] data = new byte[length];
            // Seeding by the length makes each case repeatable.
            new Random(length).NextBytes(data);
            return data;
        }

        [Theory]
        [InlineData(0)]
        [InlineData(15)]
        [InlineData(16)]
        [InlineData(17)]
        [InlineData(5000)]
        public void AesRoundTripAcrossBlockEdges(int length)
        {
            byte[] data = Data(length);
            byte[] encrypted = Encrypt(new AesCodec("key"), data);

            Assert.Equal(Function.GetAesDataLength(length), encrypted.Length);
            // UnsafeAesCodec with the same key reads what AesCodec wrote.
            Assert.Equal(data, Decrypt(new UnsafeAesCodec("key"), encrypted, length));
            // Empty data is skipped, since every key decrypts it to the same nothing.
            if (length > 0) Assert.NotEqual(data, Decrypt(new AesCodec("other"), encrypted, length));
        }

        [Fact]
        public void RsaRoundTripAcrossBlockEdgesWithExportedKeys()
        {
            RsaCodec codec = new RsaCodec(DataCodecKeyLength.Length2048);
            // Public-only and private exports are loaded into separate codecs, so encryption uses
            // only the public key.
            RsaCodec publicKey = new RsaCodec(DataCodecKeyLength.Length2048, codec.ExportKey(false));
            RsaCodec privateKey = new RsaCodec(DataCodecKeyLength.Length2048, codec.ExportKey(true));
            // 245 and 246 fall on either side of a block edge for a 2048-bit key, and 600 spans
            // several blocks.
            foreach (int length in new[] { 245, 246, 600 })
            {
                byte[] data = Data(length);
                byte[] encrypted = Encrypt(publicKey, data);

                Assert.Equal(Function.GetRsaDataLength((ushort)length), encrypted.Length);
                Assert.Equal(data, Decrypt(privateKey, encrypted, length));
            }
        }

        [Fact]
        public void NullCodecPassesBytesThroughUpToTheLength()
        {
            byte[] data = Data(40);
            Assert.Equal(data, Encrypt(null, data));
            // With no codec the bytes pass through unchanged, and a length of 32 stops reading 8
            // bytes short of the data.
            Assert.Equal(data.Length - 8, Decrypt(null, data, data.Length - 8).Length);
        }
    }
}
