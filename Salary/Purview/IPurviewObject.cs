/*
 * Describes a kind of object that permissions attach to: its key value, key field and table,
 * display text, whether scopes apply and its extra attributes, plus methods that create an
 * instance by id, load its details and list all objects.
 */
using Salary.Common.Context;
using Salary.Common;

namespace Salary.Purview  
{
	public interface IPurviewObject   //权限对象
	{		
		string PurviewObjectTypeInZH    //权限对象类型中文描述（人员、单位、工种...）
		{
			get;
		}
		object PurviewObjectID      //权限对象ID
		{
			get;
		}
		string PurviewObjectIDFiled   //权限对象ID字段名称
		{
			get;
		}
		string PurviewObjectDisp      //权限对象描述（主要用于显示）
		{
			get;
		}
		bool PurviewScopeEnabled		//权限类型下是否启用范围
		{
			get;
		}
		Fetch.Common.NameValueCollection PurviewAttribute //权限类型下需要用的属性
		{
			get;
		}
		string PurviewTableName	      //权限类型对应的数据表名
		{
			get;
		}
		IPurviewObject CreatePurviewObject(object id);    //根据id创建权限对象
		bool GetPurviewObjectDetail(Context context);		//创建权限对象信息
		ObjectPurview CreateObjectPurview(); //创建权限对象权限
		IPurviewObject[] AllObject(Context conthext);  //满足条件的权限对象列表
	}



}
