/*
 * Defines a login provider that is identified by LoginClassName, turns a user name and password
 * into a Logon, and lists, finds, saves or removes the stored logons.
 */
using Salary.Common;
using Salary.Purview;
using Salary.Common.Context;
using Salary.Login;
namespace Salary.Login
{
	public interface ILogin
	{
		string LoginClassName {get;}       //登陆优先级标识符
		string LoginClassDesc {get;}		 //优先级描述
		void Init();
		Logon logOn(string userName,string password);
		bool LogOff(Logon logon);
		bool ChangePassword(Logon logon,string newPassword); 
		Logon[] FindLogon(string userName,bool like);
		Logon[] ListLogon();
		Logon GetLogon(string userName);
		bool ManageAble{ get ;}
		bool RemoveLogon(Logon logon);
		bool SaveLogon(Logon logon);
	}
}
