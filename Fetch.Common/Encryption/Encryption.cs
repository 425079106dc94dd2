/*
 * Wraps TripleDES to encrypt and decrypt byte arrays. Encryptor makes a fresh random IV on each
 * call and exposes it afterwards. To decrypt, the caller must give that same IV to a Decryptor's
 * IV setter before Decrypt, along with the same key.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Fetch.Common.Encryption
{
	public enum EncryptionAlgorithm
	{
		TripleDes
	}

	/// <summary>
	/// 对称加密; 每次加密生成新的 IV.
	/// </summary>
	public class Encryptor
	{
		private byte[] _IV;

		public Encryptor(EncryptionAlgorithm algorithm)
		{
		}

		public byte[] IV
		{
			get { return _IV; }
		}

		public byte[] Encrypt(byte[] bytesData, byte[] bytesKey)
		{
			using (SymmetricAlgorithm alg = TripleDES.Create())
			{
				alg.Key = bytesKey;
				// Because the IV is generated here, the IV property holds only the value from the
				// most recent Encrypt, so read it after each call.
				alg.GenerateIV();
				_IV = alg.IV;
				using (ICryptoTransform t = alg.CreateEncryptor())
					return t.TransformFinalBlock(bytesData, 0, bytesData.Length);
			}
		}
	}

	/// <summary>
	/// 对称解密; 先设置加密时的 IV.
	/// </summary>
	public class Decryptor
	{
		private byte[] _IV;

		public Decryptor(EncryptionAlgorithm algorithm)
		{
		}

		public byte[] IV
		{
			set { _IV = value; }
		}

		public byte[] Decrypt(byte[] bytesData, byte[] bytesKey)
		{
			using (SymmetricAlgorithm alg = TripleDES.Create())
			{
				alg.Key = bytesKey;
				// _IV holds only what the setter was given, so the setter must be called before
				// Decrypt.
				alg.IV = _IV;
				using (ICryptoTransform t = alg.CreateDecryptor())
					return t.TransformFinalBlock(bytesData, 0, bytesData.Length);
			}
		}
	}
}
