/*
 * Item template for DataGrid columns that puts a TextButton with the given command name into each
 * cell. On data binding, it sets the button's text from a named column of the row. Rows are read
 * through one lazily created IDataItem shared by every button of this template, which is repointed
 * at each row before the read. Subclasses can change the source by overriding _DataItem or
 * GetBtnText.
 */
using System;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.ComponentModel.Design;
using System.ComponentModel .Design .Serialization;

namespace Fetch.WebControls
{
	/// <summary>
	/// 用于 ItemTemplate 中的超链接按钮模板。
	/// </summary>
	public class TextButtonTemplate :ITemplate
	{
		protected Page page=null;
		private string colName;//绑定按钮的数据库字段
		private string cmdName;//绑定按钮的command
		private IDataItem __DataItem = null;
		

		public virtual IDataItem _DataItem 
		{ 
			get
			{ 
				// Created on first use; later calls reuse the same instance.
				if( this.__DataItem ==null)
				{
					__DataItem = new DataRowViewDataItem() ;
				}
				return this.__DataItem ; 
			}

		} 


		public TextButtonTemplate(string colname,string cmdname,System.Web.UI.Page _page) 
		{//构造函数，如果没有在父容器里，则设置page对象
			this.colName=colname;
			this.cmdName=cmdname;
			page=_page;
		}
		public void InstantiateIn(Control container) 
		{
			if(page==null)
				page=container.Page ;
			//创建按钮对象

			TextButton _btn=new TextButton();

			// Sets class "button", replacing TextButton's "buttonU" default.
			_btn.BackColor=Color.WhiteSmoke;
			_btn.CssClass="button";
			_btn.CommandName=cmdName;
			//绑定接口
			_btn.DataBinding+=new EventHandler(btn_DataBinding);
			container.Controls.Add(_btn);//添加为模板控件容器的子控件
			
		}
		private void btn_DataBinding(object sender, EventArgs e)
		{//控件绑定数据时进行scheme数据初始化

			//获取当前行内字段
			TextButton btn=(TextButton) sender;
			// The naming container must be a DataGridItem; in any other container this cast
			// throws.
			DataGridItem container=(DataGridItem)btn.NamingContainer ;
			_DataItem.SetContainer(container);
			btn.Text=GetBtnText(); //设定按钮的Text值
		}		
		protected virtual string GetBtnText()
		{	//对于自定义ITemplate类的按钮，实现本方法即可
			// Encoded because TextButton renders Text literally; a missing column yields an empty
			// label.
			return HttpUtility.HtmlEncode(_DataItem.GetValue(colName));
		}
	}	
}
