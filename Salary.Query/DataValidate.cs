/*
 * Keeps a named data-validation scheme as an XML file in the 数据验证 directory of the resource
 * folder, loaded into a typed DataSet whose Validator rows are each wrapped as a DataValidateItem
 * keyed by message. Instances come only from GetValidate, which returns null when the file is
 * absent, or from GetBlankValidate, which returns an empty scheme in that case. Edits to rows stay
 * in memory until Save writes the whole set back.
 */
using System;
using System.IO;
using Salary.SystemFramework;
using Salary.Query.DataAccess;

namespace Salary.Query
{
	/// <summary>
	/// 数据验证方案
	/// </summary>
	public class DataValidate
	{
		///<summary>
		///方案名
		///</summary>
		internal string name;

		///<summary>
		///读取数据验证方案
		///</summary>
		///<param name="_name">方案名</param>
		///<returns>查询到的方案</returns>
		public static DataValidate GetValidate(string _name)
		{
			string path=GetSchemePath(_name);
			if(path!=null && File.Exists(path))
				return new DataValidate(_name);
			else
				return null;
		}

		///<summary>
		///读取数据验证方案
		///</summary>
		///<param name="_name">方案名</param>
		///<returns>数据验证方案，文件不存在时为空方案</returns>
		public static DataValidate GetBlankValidate(string _name)
		{
			string path=ApplicationConfiguration.GetResourceFileName("数据验证"+@"\"+_name+".xml");
			return new DataValidate(_name);
		}

		///<summary>
		///数据验证的数据集
		///</summary>
		internal DataValidateDataSet ds=new DataValidateDataSet();
		
		///<summary>
		/// 构造函数，方法是私有的，只允许类内部创建此类的实例
		///</summary>
		///<param name="_name">方案名</param>
		private DataValidate(string _name)
		{
			name=_name;
			string path=GetSchemePath(_name);
			if(path!=null && File.Exists(path)) ds.ReadXml(path);
		}

		private static string GetSchemePath(string _name)
		{
			// Names that hold characters invalid in a file name, such as directory separators,
			// give null, which makes GetValidate return null and Save report failure.
			if(_name!=null && _name.IndexOfAny(Path.GetInvalidFileNameChars())>=0) return null;
			return ApplicationConfiguration.GetResourceFileName("数据验证"+@"\"+_name+".xml");
		}

		private static string EscapeFilterValue(string value)
		{
			// Doubles single quotes, so a message such as it's becomes the filter literal 'it''s'
			// in Select.
			return value==null ? null : value.Replace("'","''");
		}

		///<summary>
		///根据信息名称返回方案中的对象
		///</summary>
		///<param name="msg">信息名称</param>
		///<returns>数据验证的验证项</returns>
		public DataValidateItem FindItem(string msg)
		{
			DataValidateDataSet.ValidatorRow[] dvr=(DataValidateDataSet.ValidatorRow[])ds.Validator.Select("Message='"+EscapeFilterValue(msg)+"'");
			// Only an exactly single match counts; no match or duplicate messages yield null.
			if(dvr.Length==1)
				return new DataValidateItem(dvr[0]);
			else
				return null;
		}
		///<summary>
		///获取方案中的验证项
		///</summary>
		///<param name="msg">验证出错时消息</param>
		///<returns>方案中的对象</returns>
		public DataValidateItem GetItem(string msg)
		{
			return new DataValidateItem(this,msg);
		}
		///<summary>
		///删除方案中的对象
		///</summary>
		///<param name="msg">信息名称</param>
		public void RemoveItem(string msg)
		{
			DataValidateDataSet.ValidatorRow[] dvr=(DataValidateDataSet.ValidatorRow[])ds.Validator.Select("Message='"+EscapeFilterValue(msg)+"'");
			// The row is only marked deleted in memory; the file changes when Save runs.
			if(dvr.Length==1)
				dvr[0].Delete();
		}

		///<summary>
		///列出所有的验证项目
		///</summary>
		///<returns>返回数据验证项的列表</returns>
		public DataValidateItem[] ListItem()
		{
			DataValidateItem[] items=new DataValidateItem[ds.Validator.Rows.Count];
			for(int i=0;i<items.Length;i++)
				items[i]=new DataValidateItem((DataValidateDataSet.ValidatorRow)ds.Validator.Rows[i]);
			return items;
		}
		///<summary>
		///保存方案
		///</summary>
		///<returns>成功返回true，失败返回false</returns>
		public bool Save()
		{
			if(name.Trim()=="") return false;

			string path=GetSchemePath(name);
			if(path==null) return false;
			try
			{
				// Overwrites the existing file, and any write exception is caught and reported as
				// false.
				ds.WriteXml(path);
				return true;
			}
			catch
			{
				return false;
			}
		}
		///<summary>
		///删除方案
		///</summary>
		///<returns>成功返回true，失败返回false</returns>
		public bool Delete()
		{
			if(name.Trim()=="") return false;

			string path=GetSchemePath(name);
			// Removes only the file; the in-memory data set keeps its rows.
			if(path!=null && File.Exists(path))
			{
				try
				{
					File.Delete(path);
					return true;
				}
				catch
				{
					return false;
				}
			}
			else
				return false;
		}
	}
}
