/*
 * Stores accounts as files under ApplicationFilePath/LoginUIDs, one "<loginName>.uid" per account,
 * each holding a LosFormatter-serialized three-element array: the TripleDes-encrypted password
 * bytes, the IV used for them, and the Logon object. logOn and FindLogon both go through
 * LoadLogonFromFile, which deserializes the file and sets Vertifyed only when a password is given
 * and matches the decrypted one. ChangePassword and SaveLogon both go through SaveLogonToFile,
 * which rewrites the whole file and then applies LoginManager.SetRoles to the in-memory Logon.
 * SaveLogon keeps an existing stored password by decrypting it first, so a resave changes only the
 * profile and roles.
 */
using System;
using System.IO;
using System.Collections;
using System.Web.UI;
using Fetch.Common.Encryption;
using Salary.Purview;
using Salary.SystemFramework;
namespace Salary.Login
{
	/// <summary>
	/// 系统缺省的登录类.
	/// </summary>
	public class LocalLogin:ILogin 
	{
		/// <summary>
		/// 构造函数.
		/// </summary>
		public LocalLogin()
		{
		}

		#region ILogin 成员

		/// <summary>
		/// 登录类的类名.
		/// </summary>
		public string LoginClassName
		{
			get
			{
				return "Local";
			}
		}

		/// <summary>
		/// 登录类的描述.
		/// </summary>
		public string LoginClassDesc
		{
			get
			{
				return "本地登录类";
			}
		}

		/// <summary>
		/// 初始化
		/// </summary>
		public void Init()
		{
		}

		/// <summary>
		/// 登录.
		/// </summary>
		/// <param name="userName">登录名.</param>
		/// <param name="password">密码.</param>
		/// <returns></returns>
		public Logon logOn(string userName, string password)
		{

			// Returns null when no file exists for userName; otherwise the stored Logon, with
			// Vertifyed true only if the password decrypts to exactly this string. An empty or
			// null password leaves Vertifyed false.
			return LoadLogonFromFile(userName,password);
		
		}

		/// <summary>
		/// 退出登录.
		/// </summary>
		/// <param name="logon"></param>
		/// <returns></returns>
		public bool LogOff(Logon logon)
		{
			logon=null;
			return true;
		}

		/// <summary>
		/// 修改密码.
		/// </summary>
		/// <param name="logon">被修改密码户口.</param>
		/// <param name="newPassword">新密码.</param>
		/// <returns></returns>
		public bool ChangePassword(Logon logon, string newPassword)
		{
			// Rewrites the entire file, so the passed logon replaces whatever profile was stored.
			// True is returned whenever no exception is thrown.
			SaveLogonToFile(logon,newPassword);
			return true;
		}

		/// <summary>
		/// 根据登录名,获取登录账户.
		/// </summary>
		/// <param name="userName">登录名.</param>
		/// <returns></returns>
		public Logon GetLogon(string userName)
		{
			// Exact-name lookup; null unless exactly one file matched.
			Logon[] logons=FindLogon(userName,false);
			if (logons==null || logons.Length!=1)
				return null;

			return logons[0];
		}

		/// <summary>
		/// 根据登录名,获取登录账户数组.
		/// </summary>
		/// <param name="userName">登录名.</param>
		/// <param name="like">模糊匹配.</param>
		/// <returns></returns>
		public Logon[] FindLogon(string userName, bool like)
		{
			// The file-name search pattern. For example, like=true with "ab" gives "*ab*.uid",
			// like=false with "ab" gives "ab.uid", like=true with an empty name gives "*.uid"
			// (every account), and like=false with an empty name returns an empty array at once.
			string fileName="*.uid";
			
			if (like)
			{
				if (userName!="" && userName!=null)
					fileName="*"+userName+"*.uid";
			}
			else
			{
				if (userName!="" && userName!=null)
					fileName=userName+".uid";
				else
					return new Logon[0];
			}

			string path = ApplicationConfiguration.ApplicationFilePath+"/LoginUIDs";
			ArrayList al=new ArrayList();
			if (Directory.Exists(path))
			{
				string[] fileNames= Directory.GetFiles(path,fileName);
				foreach (string f in fileNames)
				{
					// Turns a full path back into the login name, e.g. ".../LoginUIDs/ab.uid"
					// becomes "ab", so LoadLogonFromFile can rebuild the same path.
					string name=f.Replace(".uid","");
					name=Path.GetFileName(name);
					// No password is passed, so these accounts are loaded with Vertifyed false;
					// LoginClass is set here because LoadLogonFromFile sets it only when checking
					// a password.
					Logon logon=LoadLogonFromFile(name,null);
					if (logon!=null)
					{
						logon.LoginClass=this;
						al.Add(logon);
					}
			
				}

			}
			// Empty, not null, when the directory is missing or nothing matched.
			return (Logon[])al.ToArray(typeof(Logon));
		}

		/// <summary>
		/// 列出所有的 Logon.
		/// </summary>
		/// <returns></returns>
		public Logon[] ListLogon()
		{
			
			return FindLogon("",true);
		}




		#endregion
		private void SaveLogonToFile(Logon logon,string pwd)
		{
			LosFormatter formatter=new LosFormatter();

			// The encryptor's IV is read after Encrypt and stored next to the ciphertext, because
			// LoadLogonFromFile and SaveLogon must set the same IV before decrypting.
			Encryptor encryptor=new Encryptor(Fetch.Common.Encryption.EncryptionAlgorithm.TripleDes);
			
			byte[] bytPwd=System.Text.Encoding.ASCII.GetBytes(pwd);
			byte[] bytKey=System.Text.Encoding.ASCII.GetBytes("KEY-PLACEHOLDER!");
			byte[] bytPwdEnc=encryptor.Encrypt(bytPwd,bytKey);
			byte[] vect=encryptor.IV;

			string path = ApplicationConfiguration.ApplicationFilePath+"/LoginUIDs";

			// The directory is created on the first save, so reads before that find nothing and
			// return null or empty.
			if (!Directory.Exists(path))
				Directory.CreateDirectory(path);

			using (StreamWriter stream=new StreamWriter(
					 path +"/"+logon.LoginName+".uid"
					 ))
			{
				// The element order (ciphertext, IV, Logon) is the format both readers rely on;
				// they reject any array whose length is not 3.
				formatter.Serialize(stream,
									new object[] {
													 bytPwdEnc,
													 vect,
													 logon
												 });

			}

			// Roles are normalized only after writing, so the file keeps the roles the Logon had
			// when passed in.
			LoginManager.SetRoles(logon,this);

		}

		private Logon LoadLogonFromFile(string userName,string pwd)
		{
			Logon logon=null;
			string path = ApplicationConfiguration.ApplicationFilePath+"/LoginUIDs";
			if (!Directory.Exists(path))
			{
				return null;
			}

			if (!File.Exists(path+"/"+userName+".uid"))
			{
				return null;
			}

			using (StreamReader stream=new StreamReader(path+"/"+userName+".uid") )
			{
				LosFormatter formatter=new LosFormatter();

				object[] info=formatter.Deserialize(stream) as object[];

				if (info!=null && info.Length==3)
				{
					byte[] pwdEnc=info[0] as byte[];
					byte[] bytVect=info[1] as byte[];
					logon=info[2] as Logon;
					// Clears any Vertifyed value that was serialized with the object, so a loaded
					// account is unverified until the password check below passes.
					if (logon!=null)
						logon.Vertifyed=false;

					if (pwd!="" && pwd !=null)
					{
						if (pwdEnc!=null || bytVect!=null || logon!=null)
						{
							logon.LoginClass=this;

							Decryptor decryptor=new Decryptor(Fetch.Common.Encryption.EncryptionAlgorithm.TripleDes);
							// The IV must be set before Decrypt so it matches the one stored at
							// encryption time.
							decryptor.IV=bytVect;
							byte[] bytKey=System.Text.Encoding.ASCII.GetBytes("KEY-PLACEHOLDER!");
							byte[] bytPwd=decryptor.Decrypt(pwdEnc,bytKey);
							if (System.Text.Encoding.ASCII.GetString(bytPwd)==pwd)
							{
								logon.Vertifyed=true;
							}
							else
							{
								logon.Vertifyed=false;
							}
							
						}
					}
				}

			}

			return logon;

		}
		#region ILogin 成员


		/// <summary>
		/// 是否可以管理 Logon.
		/// </summary>
		public bool ManageAble
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// 删除 Logon.
		/// </summary>
		/// <param name="logon"></param>
		/// <returns></returns>
		public bool RemoveLogon(Logon logon)
		{
			// Returns false when the directory or file is missing, or when File.Delete throws.
			string path = ApplicationConfiguration.ApplicationFilePath+"/LoginUIDs";
			if (!Directory.Exists(path))
			{
				return false;
			}

			if (!File.Exists(path+"/"+logon.LoginName+".uid"))
			{
				return false;
			}

			try
			{
				File.Delete(path+"/"+logon.LoginName+".uid");
				return true;
			}
			catch
			{
				return false;
			}

		}



		/// <summary>
		/// 保存 Logon.
		/// </summary>
		/// <param name="logon"></param>
		/// <returns></returns>
		public bool SaveLogon(Logon logon)
		{
			string userName=logon.LoginName;
			// A new GUID string becomes the password for an account that has no file yet.
			string pwd=Guid.NewGuid().ToString();
			

			string path = ApplicationConfiguration.ApplicationFilePath+"/LoginUIDs";
			// For an existing account, the stored password is decrypted and written back
			// unchanged, e.g. a stored "x" is saved again as "x".
			if ( File.Exists(path+"/"+userName+".uid") )
			{
				using (StreamReader stream=new StreamReader(path+"/"+userName+".uid") )
				{
					LosFormatter formatter=new LosFormatter();

					object[] info=formatter.Deserialize(stream) as object[];

					if (info!=null && info.Length==3)
					{
						byte[] pwdEnc=info[0] as byte[];
						byte[] bytVect=info[1] as byte[];
						

						if (pwdEnc!=null || bytVect!=null || logon!=null)
						{
							Decryptor decryptor=new Decryptor(Fetch.Common.Encryption.EncryptionAlgorithm.TripleDes);
							decryptor.IV=bytVect;
							byte[] bytKey=System.Text.Encoding.ASCII.GetBytes("KEY-PLACEHOLDER!");
							byte[] bytPwd=decryptor.Decrypt(pwdEnc,bytKey);
							pwd=System.Text.Encoding.ASCII.GetString(bytPwd);
						}
					}

				}
				
			}

			SaveLogonToFile(logon,pwd);

			return true;
		}

		#endregion
	}
}
