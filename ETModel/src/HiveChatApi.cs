/*
 * Encrypts JSON or text with AES in ECB mode and PKCS7 padding, keyed by the UTF-8 bytes of the
 * app secret, and returns Base64 text. Two byte buffers are kept between calls and grown when a
 * message does not fit.
 */
using ETModel;
using System;
using System.Security.Cryptography;
using System.Text;

namespace ETModel
{
    /// <summary>
	/// 天使聊天
	/// </summary>
    public class HiveChatApi
    {
        public readonly string Url;
        public readonly string AppId;
        public readonly string AppSecret;

        private readonly Aes _aes;
        /// <summary>
        /// These buffers are reused across calls, so one instance must not run Encrypt on two
        /// threads at once.
        /// </summary>
        private byte[] _plainBuffer;
        private byte[] _cipherBuffer;

        /// <summary>
        /// 构造聊天加密器
        /// </summary>
        /// <param name="appId">目标应用ID，如：导航AppId</param>
        /// <param name="appSecret">目标应用AppKey，如：导航AppKey</param>
        public HiveChatApi(string url, string appId, string appSecret)
        {
			Url = url;
            AppId = appId;
            AppSecret = appSecret;

            _aes = Aes.Create();
            // Aes accepts only 16, 24 or 32-byte keys, so the UTF-8 length of the secret must be
            // one of these or this setter throws.
            _aes.Key = Encoding.UTF8.GetBytes(AppSecret);
            _aes.Mode = CipherMode.ECB;
            _aes.Padding = PaddingMode.PKCS7;
            _plainBuffer = new byte[1024];
            _cipherBuffer = new byte[1024];
        }

        /// <summary>
        /// 加密批量数据
        /// </summary>
        public string Encrypt(DData data)
        {
            return Encrypt(Serializer.JsonText.Serialize(data));
        }

        /// <summary>
        /// 加密单个数据
        /// </summary>
        public string Encrypt(string plainText)
        {
            // Null or empty input gives an empty string, not the encryption of an empty block.
            if (string.IsNullOrEmpty(plainText))
            {
                return string.Empty;
            }

            int srcCount = Encoding.UTF8.GetByteCount(plainText);
            if (srcCount > _plainBuffer.Length)
            {
                // Grows to twice the need: 1500 bytes gives a 3000-byte buffer, so slightly longer
                // texts later avoid another allocation.
                _plainBuffer = new byte[srcCount * 2];
            }

            // utf8编码到字节
            int encodeCount = Encoding.UTF8.GetBytes(plainText.AsSpan(), _plainBuffer.AsSpan());
            Span<byte> plainBytes = _plainBuffer.AsSpan(0, encodeCount);

            // aes加密
            int encryptCount = _aes.GetCiphertextLengthEcb(encodeCount, PaddingMode.PKCS7);
            if (encryptCount > _cipherBuffer.Length)
            {
                _cipherBuffer = new byte[encryptCount * 2];
            }
            Span<byte> cipherBytes = _cipherBuffer.AsSpan(0, encryptCount);
            int encryptedCount = _aes.EncryptEcb(plainBytes, cipherBytes, PaddingMode.PKCS7);

            // base64编码
            return Convert.ToBase64String(cipherBytes.Slice(0, encryptedCount));
        }
    }
}
