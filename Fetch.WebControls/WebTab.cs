/*
 * Provides a tab strip: WebTab is a Panel whose WebTabItem children are the tab headers. Clicking
 * an enabled header posts back to WebTab with that header's index, and RaisePostBackEvent stores
 * it as ActiveTab in view state and raises TabIndexChanged. During rendering, each header compares
 * its index with ActiveTab to choose active or inactive classes and stacking order. WebTab pads
 * the strip with a leading spacer and a trailing tail span, and an optional startup script
 * reorders headers on resize.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Runtime.CompilerServices;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Web.UI.Design;
using Fetch.Common;
namespace Fetch.WebControls
{
	/// <summary>
	/// Tab控件.
	/// 使用方式
	///			只考虑WebControl的Attribues.同时attributes不能够和有效的web属性冲突。
	///	Tab ,父容器，包含TabItem,TabItem必须是在Tab中.
	///	TabItem，选项卡，用Style属性设置样式.可以动态更改ActiveStyle,InActiveStyle属性
	///	还有一个TailItem,为了显示Tab的右边框.而设置的.
	/// 目前缺陷:就是当Tab的长宽设置不合理的时候,长时间显示不出来.出现极
	///	慢的状况.不过是可以通过重新设置长宽的方式来迫使TabItem显示出来的
	///	
	/// </summary>
	[
		ToolboxData("<{0}:WebTab runat=server></{0}:WebTab>"),
		ParseChildren(false),
		PersistChildren(true),
		Designer(typeof(System.Web.UI.Design.ReadWriteControlDesigner))
	]
	public class WebTab : System.Web.UI.WebControls.Panel,System.Web.UI.IPostBackEventHandler
	{
		
		private bool dynamicTabPos=false;
		private string _cssFile="/css/DefaultTab.css";
		/// <summary>
		/// 是否动态将激活的TabItem移至最底部
		/// </summary>
		public bool DynamicTabPos
		{
			get{return dynamicTabPos;}
			set{dynamicTabPos=value;}
		}
		public string CssFile
		{
			get{return _cssFile;}
			set{_cssFile=value;}
		}
		/// <summary>
		/// -1 means the value has not been read yet. The first read loads the stored value, or 0
		/// when none is stored, and caches it.
		/// </summary>
		private int _ActiveTab=-1;//当前激活的TabItem的索引，此索引要与Tab里面TabItem的个数比较同时与Tab自身的集合成员个数比较。
		//当TabItem大于Tab集合中的个数时，取Tab集合数为最大激活索引。
		public int ActiveTab
		{
			get
			{
				if (_ActiveTab==-1)
				{	
					object s=this.ViewState[this.UniqueID+"ActiveTab"];
					_ActiveTab=(s==null)?0:(int)s;
				}
				return _ActiveTab;
			}
			set
			{
				this.ViewState[this.UniqueID+"ActiveTab"]=value;
				_ActiveTab=value;
			}
		}
		private int _ZIndex=200;
		public int ZIndex
		{
			get{return _ZIndex;}
			// Also written into the inline style. WebTabItem appends digits to this value to build
			// its own z-index.
			set{_ZIndex=value;this.Style["z-index"]=value.ToString();}
		}
		private string _ActiveStyle="ActiveTab";
		public string ActiveStyle
		{
			get{return _ActiveStyle;}
			set{_ActiveStyle=value;}
		}
		private string _InActiveStyle="InActiveTab";
		public string InActiveStyle
		{
			get{return _InActiveStyle;}
			set{_InActiveStyle=value;}
		}
		public WebTab()
		{
		}

		/// <summary>
		/// Literal whitespace between items is removed as it arrives, so an item's Index equals its
		/// position among the non-literal children. For " &lt;A/&gt; &lt;B/&gt;", A gets 0 and B
		/// gets 1.
		/// </summary>
		protected override void AddedControl(Control control, int index)
		{
			base.AddedControl(control, index);
            if (control.GetType().Name == "WebTabItem")
            {
                WebTabItem _item = (WebTabItem)control;
                _item.Container = this;
                _item.Index = this.Controls.Count - 1;
            }
			//把TabItem的容器指定为this，同时在TabItem中得到索引
			if (control is LiteralControl)
				this.Controls.Remove(control);
		}

		#region TabInIndex事件
		private EventHandler TabIndexChangedHandler=null;

		public event EventHandler TabIndexChanged
		{
			// Synchronized accessors lock the instance while the delegate field changes.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				TabIndexChangedHandler+=value;
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				TabIndexChangedHandler-=value;
			}

		}
		
		protected virtual void OnTabIndexChanged(EventArgs e)
		{
			if (this.TabIndexChangedHandler!=null)
			{
				this.TabIndexChangedHandler(this,e);
			}
		}


		/// <summary>
		/// The argument is the clicked item's Index as written by WebTabItem.Render. A non-numeric
		/// value makes int.Parse throw, and a null argument raises the event without changing
		/// ActiveTab.
		/// </summary>
		public void RaisePostBackEvent(string eventArgument)
		{
			if (eventArgument != null)
				this.ActiveTab=int.Parse(eventArgument);
			OnTabIndexChanged (new EventArgs());
		}
		#endregion
		protected override void Render(HtmlTextWriter writer)
		{
			this.Style["scroll"]="hidden";
			// The spacer and tail are added on every render, after the items' indexes were
			// assigned, so the indexes are unchanged; the items only see a larger Controls.Count.
			WebControl spacer=new WebControl(HtmlTextWriterTag.Span);
			spacer.Width=new Unit("3px");
			this.Controls.AddAt(0,spacer);
			WebControl tabTail=new WebControl(HtmlTextWriterTag.Span);
			tabTail.CssClass="TabTail";
			Literal tt=new Literal();
			tt.Text="&nbsp;";
			tabTail.Controls.Add(tt);
			this.Controls.Add(tabTail);

			base.Render (writer);
		}
		/// <summary>
		/// 在Render之前，首先给模块增加相关的属性和对象方法，首先判断Tab中的TabItem的数目
		/// 然后更正它的环境变量._active,并且设置他们在Tab中的索引.增加图片控件，
		/// 使用TabItem中设计的ActiveStyle,InActiveStyle来设置图片控件和Span的样式.同时增加相应的Onclick属性
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
			// The stylesheet is registered for every tab, whether or not DynamicTabPos is set.
			WebPowerTools.RegistCssFile(this.Page, _cssFile);
			if (dynamicTabPos)
			{
				// Each tab gets its own copy of the client script, which takes the control's ClientID
				// as a global element reference. On resize it moves the active tab right after the
				// last inactive tab when the active tab ends more than 10px above the strip's bottom.
				this.Page.RegisterStartupScript("DynamicTabPos"+this.ClientID,@"<script>(function(tabControl){
			DynamicTabItemPostion();
			window.attachEvent(""onresize"",DynamicTabItemPostion);
			function DynamicTabItemPostion()
			{
				window.setTimeout(DynamicTabItemPostion_2,100);
			}
			function DynamicTabItemPostion_2()
			{
				var activeItem;
				var lastInactiveItem;
				for(var i=0;i<tabControl.childNodes.length;i++)
				{
					if(tabControl.childNodes[i].className==""ActiveTabItem"")
					{
						activeItem=tabControl.childNodes[i]
					}
					if(tabControl.childNodes[i].className==""InActiveTabItem"")
					{
						lastInactiveItem=tabControl.childNodes[i]
					}
					
				}
				if(lastInactiveItem&&activeItem&&getPosition(tabControl,""offsetTop"")+tabControl.offsetHeight-(getPosition(activeItem,""offsetTop"")+activeItem.offsetHeight)>10)
				{
					var ls = tabControl.innerHTML;
					var ls1= activeItem.outerHTML;
					var ls2= lastInactiveItem.outerHTML;
					ls=ls.replace(ls1,"""");
					ls=ls.replace(ls2,ls2+ls1);
					tabControl.innerHTML=ls;
				}
			}
			function getPosition(obj,pos){
				if(!obj)return 0;
				var t=eval(""obj.""+pos);
				while(obj=obj.offsetParent){
					t+=eval(""obj.""+pos);
				}
				return t;
			}
		})("+this.ClientID+@");</script>

");
			}
			base.OnPreRender(e);
		}

	}
	/// <summary>
	/// Tab子模块.选项卡的抬头.内部存储一个span属性
	///	通过它设置ActiveStyle,BorderInactiveStyle属性.前提是Tab存在和正确设置.
	/// </summary>
	[Designer(typeof(WebTabItemDesigner), typeof(IDesigner))]
	public class WebTabItem : WebControl 
	{
		private string _key="";
		/// <summary>
		/// 主键
		/// </summary>
		[DefaultValue("")]
		public string Key
		{
			get{return _key;}
			set{_key=value;}
		}

	   
		private Image image;
		private WebControl span;
		private Literal content;
		public int Index;//当前的TabItem的索引，方便提供ActiveTabIndex.
		public WebTab Container;
		private string _text="";
		public string Text
		{
			get{return _text;}
			set{_text=value;}
		}
		private string _imageUrl="";
		public string ImageUrl
		{
			get{return _imageUrl;}
			set{_imageUrl=value;}
		}
		/// <summary>
		/// Falls back to the container's value, so WebTab.AddedControl must have set Container
		/// before this is read.
		/// </summary>
		private string _ActiveStyle=null;
		public string ActiveStyle
		{
			get
			{
				if(_ActiveStyle==null)
				{
					return Container.ActiveStyle;
				}
				return _ActiveStyle;
			}
			set{_ActiveStyle=value;}
		}
		private string _ClientScript=null;
		public string ClientScript
		{
			get{
				if(_ClientScript==null)
					return "";
				return _ClientScript;
			}
			set{_ClientScript=value;}
		}

		private string _InActiveStyle=null;
		public string InActiveStyle
		{
			get
			{
				if(_InActiveStyle==null)
				{
					return Container.InActiveStyle;
				}
				return _InActiveStyle;
			}
			set{_InActiveStyle=value;}
		}

		/// <summary>
		/// The image, text span and literal are created here but only attached as children during
		/// Render.
		/// </summary>
		public WebTabItem()
			: base()
		{
			image=new Image();
			content=new Literal();
			span=new WebControl(System.Web.UI.HtmlTextWriterTag.Span);
			span.Controls.Add(content);
		}
		/// <summary>
		/// 把TabItem中的Attribue值分配到style中去.
		/// 再设置样式类.通过父容器Tab的方法得到ActiveTab值，判断是否是激活，设置样式
		/// </summary>
		protected override void Render(HtmlTextWriter writer)
		{
			// Copies inline style text into Style one declaration at a time: "color:red;
			// width:10px" sets color and width. A declaration without exactly one colon, such as
			// one holding a URL, is skipped.
			string s=Attributes["style"];
			if (s!=null)
			{
				foreach(string subs in s.Split(';'))
				{
					string[] kv=subs.Split(':');
					if (kv.Length==2)
						Style[kv[0].Trim()]=kv[1].Trim();
				}
			}
			if (Container.ActiveTab==Index)
			{
				//激活状态
				span.CssClass=this.ActiveStyle+"ItemContent";
				// ZIndex is an int joined to a string, so the digits are appended. With ZIndex 200
				// and five children (three items, spacer and tail), the active tab gets "2005",
				// while inactive tabs get "2000" to "2002" from their Index.
				Style["z-index"]=Container.ZIndex+this.Container.Controls.Count.ToString();
				// The outer class comes from the container's styles, e.g. "ActiveTabItem", which
				// is the class the dynamic-position script searches for. Only the inner span uses
				// the item's own override.
				this.CssClass=Container.ActiveStyle+"Item";
			}
			else
			{
				//没激活
				span.CssClass=InActiveStyle+"ItemContent";
				this.Style["z-index"]=Container.ZIndex+Index.ToString();
				this.CssClass=Container.InActiveStyle+"Item";
			}
			// A disabled item or disabled tab strip gets no onclick. Otherwise ClientScript runs
			// before the postback, which sends Index as its argument.
			if (this.Enabled && Container.Enabled)
				this.Attributes.Add("onclick", "javascript:" + ClientScript + ";" + 
					this.Container.Page.GetPostBackEventReference(this.Container,Index.ToString())+ ";" );
			if(ImageUrl!=null && ImageUrl!="")
			{
				// ImageUrl is resolved against the application root, and with an image the text
				// span switches to the imgText class.
				image.ImageUrl=this.Page.Request.ApplicationPath+ImageUrl;
				// Adding the image before the span places it ahead of the text.
				this.Controls.Add(image);
				span.CssClass="imgText";			
			}
			content.Text="&nbsp;&nbsp;"+Text+"&nbsp;&nbsp;";
			this.Controls.Add(span);
			image.ToolTip=this.ToolTip;
			base.Render (writer);
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender (e);
		}
		protected override void OnInit(EventArgs e)
		{
			base.OnInit (e);
		}
	}
	/// <summary>
	/// Tab模块
	/// </summary>
	public class WebTabItemDesigner : ControlDesigner
	{
		/// <summary>
		/// Shows the designer a fixed inactive tab with the item's text, without consulting any
		/// container.
		/// </summary>
		public override string GetDesignTimeHtml()
		{
			WebTabItem wt=(WebTabItem)this.Component;
			return @"<span class=InActiveTabItem><span class=InActiveTabItemContent style='z-index:3000;'>&nbsp;&nbsp;"+wt.Text+@"&nbsp;&nbsp;</span></span>";
		}
	}
}
