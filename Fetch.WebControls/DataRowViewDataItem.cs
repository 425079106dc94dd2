/*
 * Adapts a DataGrid row bound to a DataRowView to IDataItem, so templates can read column values
 * by name once SetContainer has captured the row.
 */
using System;
using System.Web.UI.WebControls ;

namespace Fetch.WebControls
{
	public class DataRowViewDataItem : IDataItem
	{
		public DataRowViewDataItem()
		{
		}

		#region Implementation of IDataItem
		private	System.Data.DataRowView  dataItem ;
		public void SetContainer(DataGridItem container) 
		{ //设定数据绑定时数据容行对象
			// The cast assumes the grid's source yields DataRowView rows; SetContainer must run
			// before GetValue or HasColumn.
			dataItem = (System.Data.DataRowView ) container.DataItem ;
		}
		
		public string GetValue(string colName) 
		{//获取指定列数据
			// A missing column gives an empty string rather than an exception.
			if(!HasColumn(colName) )
				return "" ;
			return dataItem[colName].ToString();
		}
		public bool HasColumn(string colName) 
		{
			return dataItem.Row.Table.Columns.Contains(colName);
		}
		#endregion
	}
}
