/*
 * Lets a page supply the list bar's groups and the handler that runs when one of its items is
 * clicked.
 */
using System;
using Infragistics.WebUI.UltraWebListbar;

namespace Salary.Common.InfragisticsCom
{
	/// <summary>
	/// 页面向布局中的列表栏提供的内容: 各组及点击项的处理.
	/// </summary>
	public interface IListBarContenetProvider
	{
		Group[] ListbarGroups { get; }
		ItemClickedEventHandler ItemClickedEventHandler { get; }
	}
}
