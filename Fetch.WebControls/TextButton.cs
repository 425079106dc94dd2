/*
 * A LinkButton rendered as a span instead of an anchor. Its click comes from an onclick that runs
 * the optional ClientScript and then posts back for this control. Entries from the style
 * attribute, Width, Height and ToolTip are copied onto the span, and CssClass defaults to
 * "buttonU". The CssFile stylesheet is registered with the page during OnPreRender, and
 * TxtBtnDesigner supplies the design-time markup.
 */
using System;
using System.Web.UI; 
using System.Web.UI.WebControls;
using System.ComponentModel; 
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Web.UI.Design;
using System.Drawing ; 
using Microsoft.Win32 ;


namespace Fetch.WebControls
{
	[Designer(typeof(TxtBtnDesigner), typeof(IDesigner))] 
	public class TextButton : LinkButton 
	{
		private string _clientScript ;
		private string _cssFile="/css/button.css";

		public string  ClientScript
		{
			get
			{
				return _clientScript;
			}
			set
			{
				 _clientScript = value;
			}
		}
		public string CssFile
		{
			get
			{
				return _cssFile;
			}
			set
			{
				_cssFile = value;
			}
		}
		public override string CssClass 
		{ 
			get 
			{ 
				// An empty class falls back to "buttonU", so the span's class attribute is never
				// empty.
				if ( base.CssClass != "" ) 
					return base.CssClass ; 
				return "buttonU" ; 
			} 
			set 
			{ 
				base.CssClass = value ; 
			} 
		} 
		public override System.Drawing.Color BackColor
		{
			get 
			{
				return base.BackColor ;
			}
			set 
			{
				base.BackColor = value ;
			}
		}
		protected override void OnDataBinding(EventArgs ev) {
			EnsureChildControls();
			base.OnDataBinding(ev);
		}

		public void RaisePostBackEvent(string eventArgument) 
		{
			// The postback argument is ignored and Click is raised with empty EventArgs.
			base.OnClick(new EventArgs());
		}


		protected override void OnPreRender(EventArgs e)
		{ 
			Fetch.Common.WebPowerTools.RegistCssFile(this.Page,this.CssFile);
			base.OnPreRender (e);
		} 

		protected override void Render(HtmlTextWriter output) 
		{ 
			WebControl span=new WebControl(HtmlTextWriterTag.Span);
			string style=base.Attributes["style"];//获取样式属性内容
			if(style!=null)
			{
				//设置于<span>标签内
				string[] arr,styles; 
				// Splits "a:b;c:d" into pairs; a segment that doesn't split into exactly two parts
				// is skipped. That covers an empty trailing segment or a value containing another
				// colon.
				styles=style.Split(';');
				for(int i=0;i<styles.Length;i++)
				{
					arr=styles[i].Split(':');
					if(arr.Length==2)
						span.Style[arr[0].Trim()]=arr[1].Trim();
				}
			}
			if(!Width.IsEmpty) span.Style["width"]=Width.ToString() ;
			if(!Height.IsEmpty) span.Style["Height"] = Height.ToString() ;
			if (ToolTip!="") span.Attributes.Add("title",ToolTip);
			// A disabled button gets no onclick, so it neither runs script nor posts back; a null
			// ClientScript leaves "javascript:;" before the postback reference.
			if(Enabled)
				span.Attributes.Add("onclick","javascript:"+ClientScript+";"+base.Page.GetPostBackEventReference(this) + ";" ) ;
			
			span.Attributes["class"] = CssClass;
			
			//获取<a></a>间的html

			LiteralControl lc=new LiteralControl(base.Text);
			// Text is written as-is inside the span, which is why TextButtonTemplate HTML-encodes
			// it first.
			span.Controls.Add(lc);
			span.RenderControl(output); 
		} 
	} 	
}
