/*
 * A serializable record that ties one data field and one employee type to a scope, with optional
 * read and write permissions. Each relation is held twice: as an integer ID loaded from storage
 * and as a detail object. Setting Scope, Read or Write to a non-null value copies its ID across,
 * but setting only an ID leaves the object untouched, so the two can differ until details are
 * loaded. The name properties return an empty string when the related object is null.
 */
using System;
using System.Runtime.Serialization.Formatters.Soap;

using Salary.Common ;
using Salary.Common.Field;
using Salary.Common.Context;
using Salary.Common.Etype;


namespace Salary.Purview
{
	[Serializable()]
	public class FieldPurview
	{
		private int _ScopeID;
		private Scope _Scope;
		private int _ReadID ;
		private int _WriteID ;
		/// <summary>
		/// Field and Etype start as empty objects so row-loading code can assign FieldName and ID
		/// into them directly.
		/// </summary>
		private Salary.Common.Field.DataField _Field = new DataField();
		private Salary.Common.Etype.EtypeData   _Etype = new EtypeData();
		private Purview _Read = new Purview();
		private Purview _Write = new Purview();
		
		public EtypeData Etype
		{
			get{return _Etype;}
			set{_Etype = value;}
		}
			
		public Salary.Common.Field.DataField Field
		{
			get{return _Field;}
			set{_Field = value;}
		}
		public int ScopeID
		{
			get{return this._ScopeID;}
			set{this._ScopeID = value;}
		}

		public Scope Scope
		{
			get{return this._Scope;}
			set
			{
				this._Scope = value;
				// Assigning null keeps the previous _ScopeID, so the stored key survives when only
				// the object is cleared.
				if(value != null)
				{
					this._ScopeID = value.ID;
				}
			}
		}
		public Purview Read 
		{
			get{return _Read;}
			set
			{
				_Read = value;
				// A null assignment leaves ReadID unchanged; the same applies to Write and WriteID
				// below.
				if(value != null) ReadID = value.ID;
			}
		}
		public string ReadName
		{
			get
			{
				if(_Read == null) return "" ;
				return _Read.Name ;
			}
		}
		public string WriteName
		{
			get
			{
				if(_Write == null) return "" ;
				return _Write.Name ;
			}
		}
		public int ReadID
		{
			get{return _ReadID;}
			set{_ReadID = value;}
		}
		public int WriteID
		{
			get{return _WriteID;}
			set{_WriteID = value;}
		}
		public Purview Write
		{
			get{return _Write;}
			set
			{
				_Write = value;
				if(value != null) WriteID = value.ID;
			}
		}

		public FieldPurview()
		{
		}
		public string FieldName
		{
			// A null Field gives an empty name, which the matching loops in the data access code
			// then compare as a name like any other.
			get{if(Field == null) return ""; return Field.FieldName;}
		}
		public string FieldDesc
		{
			get{if(Field == null) return ""; return Field.FieldDesc;}
		}
		public string ScopeName
		{
			get
			{
				if(this.Scope == null)
				{
					return "";
				}
				return Scope.Name;
			}
		}
		public string ReadPurviewName
		{
			get
			{
				if(Read == null)
				{
					return "";
				}
				return Read.Name;
			}
		}
		public string WritePurviewName
		{
			get
			{
				if(Write == null)
				{
					return "";
				}
				return Write.Name;
			}
		}
	}
}
