/*
 * Encrypts strings to Base64 with TripleDES and decrypts them back, deriving an 8-byte IV and a
 * 16-byte key from an 8-character code. The code is either given through the constructor or the
 * CodeEncode setter, space-padded, or taken from the current date as ddyyyyMM, so two default
 * instances agree only when created on the same day. Plaintext gets its length as five digits in
 * front before encryption, and decryption uses that prefix to cut the result. Any failure goes to
 * an ErrorHolder and yields null.
 */
using System;
using System.Text;
using System.Security;
using System.Security.Cryptography;
using System.IO;

namespace Fendevan.Common
{
	/// <summary>
	/// Summary description for Security.
	/// </summary>
	public class SecurityEncript
	{
		#region VARIABLES
		/// <summary>
		/// 16 bytes is a two-key TripleDES key; 8 bytes matches the 64-bit block size, as the IV
		/// must.
		/// </summary>
		private byte[]	m_Key;
		private byte[]	m_Code;
		private ASCIIEncoding m_aEnc ;
		#endregion
		
		#region CONTRUSTORS 
		/// <summary>
		/// Security constructor, init with current month
		/// </summary>
		public SecurityEncript()
		{
			m_Key = new byte[16];
			m_Code = new byte[8];
			m_aEnc = new ASCIIEncoding();
			FillData(DateTime.Now.ToString("ddyyyyMM"));
		}

		/// <summary>
		/// constructor with give key
		/// </summary>
		/// <param name="key"></param>
		public SecurityEncript(string key)
		{
			m_Key = new byte[16];
			m_Code = new byte[8];
			m_aEnc = new ASCIIEncoding();
			CodeEncode = key;
		}
		#endregion

		#region PRIVATE METHODES
		private void FillData(string pCodeEncode)
		{
			// Only the first 8 characters count: they become the IV, and the key is the 8 bytes of
			// "KEYSEED " followed by those same 8 characters, so the key's second half equals the
			// IV. A string under 8 characters throws here, which is why CodeEncode pads.
			m_aEnc.GetBytes(pCodeEncode, 0, 8, m_Code, 0);
			m_aEnc.GetBytes("KEYSEED " + pCodeEncode, 0, 16, m_Key, 0);
		}
		#endregion

		#region MEMBERS
		/// <summary>
		/// Code to encript(and decript) data, padded with space
		/// </summary>
		public string CodeEncode
		{
			set
			{
				if(value == null) value = "";
				value = value.PadRight(8,' ');
				FillData(value);
			}
		}
		#endregion

		#region PUBLIC METHODES
		/// <summary>
		/// Encrypte a data
		/// </summary>
		/// <param name="pString"></param>
		/// <returns></returns>
		public string EncryptString(string pString)
		{
            try
            {
                // To prevent random size encoding, we precede string with is length over 5 bytes -> 0000123Test.....
                pString = string.Format("{0,5:00000}", pString.Length) + pString;
                // Encode data
                byte[] rgbInput = Encoding.UTF8.GetBytes(pString);
                // Crypt data
                TripleDESCryptoServiceProvider DES = new TripleDESCryptoServiceProvider();
                KeySizes[] aKeySize = DES.LegalKeySizes  ; 
                DES.Key = m_Key;
                DES.IV = m_Code;
                int iInSize = DES.IV.Length; // Key and Initialization vector have same length
                ICryptoTransform trans = DES.CreateEncryptor();
                MemoryStream rg = new MemoryStream(rgbInput);
                // In Read mode the stream pulls plaintext from rg and yields ciphertext, drained
                // in 1024-byte chunks; with the default PKCS7 padding the 9 bytes of "00004Test"
                // come out as 16 bytes, 24 Base64 characters.
                CryptoStream encstream = new CryptoStream(rg, trans, CryptoStreamMode.Read);
                MemoryStream outMStream = new MemoryStream();
				byte[] buffer = new byte[1024] ;
				int len;
				do
				{
                    len = encstream.Read(buffer, 0, 1024);
					if(len!=0) outMStream.Write(buffer, 0, len);
				}while(len>0);
                encstream.Close();
                trans.Dispose();
                DES.Clear();
				if(outMStream.Length == 0) pString = "";
				else pString = Convert.ToBase64String(outMStream.GetBuffer(), 0, (int) outMStream.Length);
                return pString;
            }
            catch (Exception e)
            {
                ErrorHolder err = new ErrorHolder();
                err.FillWithException(e);
                return null;
            }
		}

		/// <summary>
		/// Decrypte a data
		/// </summary>
		/// <param name="pString"></param>
		/// <returns>the data, null when it cannot be decrypted</returns>
		public string DecryptString(string pString)
		{
            try
            {
                string sReturn = "";
                int i = 0;
                TripleDESCryptoServiceProvider DES = new TripleDESCryptoServiceProvider();
                DES.Key = m_Key;
                DES.IV = m_Code;
                ICryptoTransform trans = DES.CreateDecryptor();
                MemoryStream rg = new MemoryStream();
                CryptoStream decrStream = new CryptoStream(rg, trans, CryptoStreamMode.Write);
                byte[] rgbInput = new byte[pString.Length];
                // Decode data
                try
                {
                    // Malformed Base64 ends here with null.
                    rgbInput = Convert.FromBase64CharArray(pString.ToCharArray(), 0, pString.Length);
                }
                catch (Exception e)
                {
                    new ErrorHolder().FillWithException(e);
                    return null;
                }

                long iDebMS = 0;
                long iSrcLen	= pString.Length;
                try
                {
                    while (iSrcLen >= iDebMS)
                    {
                        decrStream.Write(rgbInput, 0, rgbInput.Length);
                        iDebMS = rg.Length + Convert.ToUInt32(rgbInput.Length / DES.BlockSize * DES.BlockSize);
                    }
                    // Decrypts the held-back last block and strips padding; a wrong key or altered
                    // data usually fails the padding check and returns null through the catch.
                    decrStream.FlushFinalBlock();
                    sReturn = Encoding.UTF8.GetString(rg.GetBuffer(), 0, (int)rg.Length);
                    // The five-digit prefix gives the exact plaintext length, so only that many
                    // characters after it are returned and anything later in rg is ignored; a
                    // non-numeric prefix or too-short text throws and gives null.
                    string sLenStr = sReturn.Substring(0, 5);
                    int iLen = Convert.ToInt32(sLenStr);
                    sReturn = sReturn.Substring(5, iLen);
                    i = (int)rg.Length;
                    decrStream.Close();
                    trans.Dispose();
                    DES.Clear();
                    return sReturn;
                }
                catch (Exception e)
                {
                    new ErrorHolder().FillWithException(e);
                    return null;
                }
            }
            catch (Exception e)
            {
                new ErrorHolder().FillWithException(e);
                return null;
            }
		}
		#endregion
	}
}
