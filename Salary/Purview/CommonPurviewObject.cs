/*
 * A single named permission object that acts as both the permission record and the object it
 * guards. The constructor passes null to the ObjectPurview base and then points _IPO at itself, so
 * IPO returns this instance. The key becomes PurviewObjectID, and the name serves as both the
 * display type and the sole attribute entry. The factory members CreateObjectPurview,
 * CreatePurviewObject and AllObject each build a fresh instance that reuses the current name, and
 * AllObject always returns a one-element array.
 */
using Salary.Common;
using Salary.Common.Context ;

namespace Salary.Purview
{

	public class CommonPurviewObject:ObjectPurview,IPurviewObject
	{
		private string key;
		private string name;
		public CommonPurviewObject(string Key,string Name):base(null)
		{
			key = Key;
			name = Name;
			// This is assigned after base(null) runs because the instance cannot be passed in the
			// base initializer; without it IPO would stay null.
			_IPO = this;
		}

		#region IPurviewObject 成员

		public string PurviewObjectIDFiled
		{
			get
			{
				return "id";
			}
		}

		public bool PurviewScopeEnabled
		{
			get
			{
				return true;
			}
		}

		public Salary.Purview.ObjectPurview CreateObjectPurview()
		{
			return new CommonPurviewObject(this.key,this.name);
		}

		public bool GetPurviewObjectDetail(Salary.Common.Context.Context context)
		{
			return true;
		}
		public IPurviewObject[] AllObject(Context conthext)
		{
			CommonPurviewObject[] pos = new CommonPurviewObject[1];
			pos[0] = new CommonPurviewObject(key,name);
						
			return pos;
		}

		public string PurviewObjectTypeInZH
		{
			get
			{
				return name;
			}
		}

		public string PurviewTableName
		{
			get
			{
				return "CommonPurview";
			}
		}

		/// <summary>
		/// 对象值
		/// </summary>
		public Fetch.Common.NameValueCollection PurviewAttribute
		{
			get
			{
				Fetch.Common.NameValueCollection nvc = new Fetch.Common.NameValueCollection();
				// The attribute collection always holds exactly one entry, pairing the object's
				// name with the fixed value p1.
				Fetch.Common.NameValue nv = new Fetch.Common.NameValue(name,"p1");
				nvc.Add(nv);
				return nvc;
			}
		}

		public string PurviewObjectDisp
		{
			get
			{
				return "";
			}
		}

		public object PurviewObjectID
		{
			get
			{
				return key;
			}
		}

		public IPurviewObject CreatePurviewObject(object id)
		{
			// The id is converted with Convert.ToString, so a null id yields an empty key while
			// the name is kept from this instance.
			return new CommonPurviewObject(System.Convert.ToString(id),name);
		}

		#endregion
	}
}
