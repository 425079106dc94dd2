/*
 * Builds a cascading client-side menu as a tree: WebMenuItem children become entries, and an entry
 * may hold one nested WebMenu as its sub-menu. AddedControl sorts the children as the markup is
 * parsed and keeps a separator only where it falls between two entries. OnPreRender pushes IDs,
 * orientation, z-index and the stylesheet down to each item, and each item passes them on to its
 * sub-menu. The root menu also registers the client script and CSS. Render writes the menu box
 * with the items' own markup inside it, then writes each sub-menu after the box, where the client
 * script shows and hides it.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections;
using Fetch.Common;
namespace Fetch.WebControls.WebMenu
{
	public class WebMenu:Control,ICanDisableControl
	{
        /// <summary>
        /// Stored in view state under a ClientID-prefixed key and reads as false until set. When it
        /// is true, WebMenuItem.RenderScript emits no mouse or click handlers.
        /// </summary>
        public bool Disabled
        {
            get {
                bool b = false;
                object o = this.ViewState[this.ClientID+"Disabled"];
                if (o != null) b = (bool)o;
                return b;
            }
            set
            {
                this.ViewState[this.ClientID+"Disabled"] = value;
            }
        }
				#region 属性
				private string _cssFile;
				private string _cssId;
				/// <summary>
				/// Also derives the CSS prefix used by ClassName and the item style attributes,
				/// taken from between the last '/' and the last '.'. For example,
				/// "/css/c1menus_WinXP.css" gives "c1menus_WinXP". The value needs a '.' after its
				/// last '/', or Substring throws.
				/// </summary>
				public string CssFile
				{
					get{return _cssFile;}
					set
					{
						_cssFile=value;
						_cssId=_cssFile;
						int pos=_cssId.LastIndexOf("/");
						_cssId=_cssId.Substring(pos+1,_cssId.LastIndexOf(".")-1-pos);
					}
				}
				private int _zIndex=0;
				/// <summary>
				/// 初始菜单的z-index,菜单源的z-index=2000,点击后的菜单z-index会增加
				/// </summary>
				public int ZIndex {
					get{return _zIndex;}
					set{_zIndex=value;}
				}
				private ArrayList _items = new ArrayList();
				public ArrayList Items{get{return _items;}}
				/// <summary>
				/// Reading outside 0..Count-1 returns null, and writing outside that range appends.
				/// Neither path touches Controls, so RenderChildren never writes an item added
				/// here.
				/// </summary>
				public WebMenuItem this[int index]
				{
					get{return index>=0 && index < _items.Count ? (WebMenuItem)_items[index] :null;}
					set{if (index>=0 && index < _items.Count)_items[index]=value;else _items.Add(value);}
				}
				private bool _isRootMenu=false;
				public bool IsRootMenu
				{
					get{return _isRootMenu;}
					// Clearing the root flag also forces vertical layout.
					set{_isRootMenu=value;if (value==false) _isHorz=false;}
				}
				private string _baseID;
				public string BaseID {
					get{return _baseID;}
					set{_baseID=value;}
				}
				private string _className;
				/// <summary>
				/// The getter falls back to c1_rootmenu and switches a popup root menu (CssVisible
				/// false) to c1_submenu, storing the change back into the field. It then prefixes
				/// the CSS id, e.g. "c1menus_WinXP_c1_submenu". The setter accepts only these two
				/// names and maps anything else to c1_rootmenu.
				/// </summary>
				public string ClassName 
				{
					get{
						if (_className==null || _className==string.Empty) _className="c1_rootmenu";
                        if (_isRootMenu && !CssVisible)_className="c1_submenu";
						return _cssId+"_"+_className;
                        
					}
					set{_className=value;if (_className!="c1_rootmenu" && _className!="c1_submenu") _className="c1_rootmenu";}
				}
				private bool _isHorz;
				public bool IsHorz{get{return _isHorz;}set{_isHorz=value;}}
				public string Top{get{return ViewState["Top"]==null ? "0":(string)ViewState["Top"];}set{ViewState["Top"]=value;}}
                /// <summary>
                /// True shows a root menu in place on the page, and false (the default) makes it a
                /// hidden popup. RenderVert, OnPreRender and WebMenuItem.RenderScript all branch on
                /// this value.
                /// </summary>
                public bool CssVisible { get { return ViewState["Visible"] == null ? false : (bool)ViewState["Visible"]; } set { ViewState["Visible"] = value; } }
				public string Left{get{return ViewState["Left"]==null ? "0" : (string)ViewState["Left"];}set{ViewState["Left"]=value;}}
				private Unit _width;
				public Unit Width{get{return _width;}set{_width=value;}}
				private Unit _height;
				public Unit Height {get{return _height;}set{_height=value;}}
				#endregion
				#region 保留字段
				/// <summary>
				/// WebMenuItem.AddedControl sets this on a sub-menu to point at its owning item. It
				/// stays null on the top menu, which is where TopMenu stops.
				/// </summary>
				public WebMenuItem BaseMenuItem=null;
				#endregion
				#region 重载方法
        
				/// <summary>
				/// Separator waiting for the next real entry; null means none is pending.
				/// </summary>
				WebMenuItem preHr=null;
				/// <summary>
				/// Separators stay out of Controls until a real entry follows them. For the markup
				/// A, H1, H2, B: A goes into Items, H1 is remembered and removed, then H2 replaces
				/// H1 and is removed. When B arrives, H2 joins Items and is re-inserted at B's
				/// index, which re-enters this method with H2 already pending, so that call only
				/// resets preHr. B then lands after it. Leading and trailing separators are
				/// dropped.
				/// </summary>
				protected override void AddedControl(Control control, int index)
				{
					base.AddedControl(control, index);

					if (control.GetType().Name=="WebMenuItem")
					{
						WebMenuItem newControl=(WebMenuItem)control;
						if (newControl.MenuItemStyle==ItemStyle.Hr)
						{
							//状态一：未设置hr
							if (preHr==null)
							{
								if (_items.Count >0) preHr=newControl;
								Controls.Remove(control);//隔离hr，是为了不产生控件（菜单项）；
								return;
							}
                            //状态二：设置了hr
							if (preHr!=newControl)
							{
								//有新项目
								preHr=newControl;
								Controls.Remove(control);//隔离hr，是为了不产生控件（菜单项）；
								return;
							}
							//状态三：一条分界线结束，复位hr处理器
							preHr=null;
						}
						//如果有处理，就不用管状态一了，只需要在当前项目渲染之前增加hr
						if (newControl.MenuItemStyle!=ItemStyle.Hr && preHr!=null && _items.Count > 0)
						{
							Items.Add(preHr);//把分割线加入菜单项集合
							Controls.AddAt(index,preHr);
						}
						//只有非hr项可以被放到菜单项集合中
						if (newControl.MenuItemStyle!=ItemStyle.Hr) _items.Add(newControl);
						// RenderScript reads this back-link for Disabled and CssVisible, and
						// TopMenu climbs through it.
						newControl.baseMenu=this;
					}
				}

				#endregion
				#region 内部方法
				/// <summary>
				/// Climbs BaseMenuItem.baseMenu links until it reaches a menu with no owning item.
				/// An owning item whose baseMenu is null throws.
				/// </summary>
				private WebMenu TopMenu()
				{
					WebMenu m = this;
					while (m.BaseMenuItem != null)
					{
						m=m.BaseMenuItem.baseMenu;
						if (m==null) throw new Exception("请联系技术人员：菜单项没有被包含在菜单中。");
					}
					return m;
				}
				public void RenderHorz(HtmlTextWriter writer)
				{
					// Render calls RenderHorz and RenderVert back to back, and their opposite
					// guards let only one of them write.
					if (!_isHorz) return;
					WebMenu m=TopMenu();
					if (m!=null && m.IsRootMenu && m.CssVisible==false)
					{
						writer.AddAttribute("TopMenu", m.ClientID);
					}
					writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
					writer.AddAttribute(HtmlTextWriterAttribute.Class, ClassName);
					writer.AddAttribute("c1_horz","true");
					writer.AddStyleAttribute("DISPLAY","block");
					writer.AddStyleAttribute("Z-INDEX", string.Format("{0}",_zIndex));
					writer.AddStyleAttribute("LEFT", Left);
					writer.AddStyleAttribute("WIDTH", Width.ToString());
					if (Height!=Unit.Empty) writer.AddStyleAttribute("HEIGHT", Height.ToString());
					writer.AddStyleAttribute("TOP", Top);
					writer.AddStyleAttribute("POSITION", "static");
					// In a horizontal menu the item classes use the rootmenu names whatever
					// IsRootMenu says.
					writer.AddAttribute("c1_item_styles",string.Format("className:{0}_c1_rootmenu_item;",_cssId));
					writer.AddAttribute("c1_sel_item_styles",string.Format("className:{0}_c1_rootmenu_selected_item;",_cssId));
					writer.RenderBeginTag(HtmlTextWriterTag.Span);

					writer.RenderBeginTag(HtmlTextWriterTag.Span);
					EnsureChildControls();
					base.RenderChildren(writer);
					writer.RenderEndTag();//span
					writer.RenderEndTag();//span
				}

				public void RenderVert(HtmlTextWriter writer)
				{
					if (_isHorz) return;
					WebMenu m=TopMenu();
					if (m!=null && m.IsRootMenu && m.CssVisible==false)
					{
						writer.AddAttribute("TopMenu", m.ClientID);
					}
					// Like RenderHorz, writes the ClientID: WebMenuItem's "c1_submenu_id" and TopMenu
					// refer to it.
					writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
					writer.AddStyleAttribute("Z-INDEX", string.Format("{0}",_zIndex));
					writer.AddStyleAttribute("background-color","transparent");
					writer.AddStyleAttribute("LEFT", Left);
					writer.AddStyleAttribute("WIDTH", Width.ToString());
					if (Height!=Unit.Empty) writer.AddStyleAttribute("HEIGHT", Height.ToString());
					writer.AddStyleAttribute("TOP", Top);
                    // An inline root menu stays in the page flow. Popups and sub-menus are placed
                    // absolutely from Left and Top and stay hidden while CssVisible is false.
                    if (IsRootMenu && CssVisible)
                    {
                        writer.AddStyleAttribute("POSITION", "static");
                    }
                    else
                    {
                        writer.AddStyleAttribute("POSITION", "absolute");
                    }
					if(CssVisible==false) writer.AddStyleAttribute("VISIBILITY","hidden");
					if (IsRootMenu && CssVisible==false) writer.AddAttribute("PopMenu","yes");

					// Only an inline root menu's items take rootmenu classes. Every other menu
					// uses submenu classes and closes through onmouseout.
					if (IsRootMenu && CssVisible)
					{
						writer.AddAttribute("c1_item_styles",string.Format("className:{0}_c1_rootmenu_item;",_cssId));
						writer.AddAttribute("c1_sel_item_styles",string.Format("className:{0}_c1_rootmenu_selected_item;",_cssId));
					}
					else
					{
						writer.AddStyleAttribute("DISPLAY", "block");
						writer.AddAttribute("c1_item_styles",string.Format("className:{0}_c1_submenu_item;",_cssId));
						writer.AddAttribute("c1_sel_item_styles",string.Format("className:{0}_c1_submenu_selected_item;",_cssId));
						writer.AddAttribute("onmouseout","c1c_onmouseout_submenu(event,this);");
					}
					writer.RenderBeginTag(HtmlTextWriterTag.Div);
					writer.AddAttribute(HtmlTextWriterAttribute.Class,ClassName);
					writer.RenderBeginTag(HtmlTextWriterTag.Div);
					EnsureChildControls();
					base.RenderChildren(writer);
					writer.RenderEndTag();//div
					writer.RenderEndTag();//div
				}
				#endregion
				#region 重载渲染及预渲染事件
				/// <summary>
				/// 渲染主要依靠由WebMenuItem创建的子控件，因为__doPostBack只能响应<input type=submit>控件。为了满足事件的要求，才创建了菜单项组件。
				/// </summary>
				protected override void Render(HtmlTextWriter writer)
				{
					// A menu with no entries writes nothing, not even its sub-menus.
					if (_items.Count==0) return;
					RenderHorz(writer);
					RenderVert(writer);
					// Sub-menus are written after this menu's closing tags, because an item's
					// Render never writes its children.
					foreach (WebMenuItem item in _items)
						item.RenderSubMenu(writer);
				}
				protected override void OnPreRender(EventArgs e)
				{
					base.OnPreRender(e);
					// Items are named from this menu's ClientID plus their position, e.g.
					// "Menu1_0", "Menu1_1", with separators numbered too. This runs before the
					// items' OnPreRender, which builds each sub-menu ID from the item ID.
					for(int i=0;i<_items.Count;i++)
					{
						WebMenuItem item=(WebMenuItem)_items[i];
						if (item!=null)
						{
							item.ID=this.ClientID + string.Format("_{0}",i);
							item.IsRootItem=IsRootMenu;
							item.IsHorz=IsHorz;
							// Each level adds one: a root at 0 gives items and the first sub-menu
							// 1, and that sub-menu's items 2.
							item.ZIndex=_zIndex+1;
							item.CssFile=CssFile;
							// Outside an inline root menu, Root and RootDisable styles become Sub
							// and SubDisable.
							if (!IsRootMenu ||  (IsRootMenu && this.CssVisible==false))//防止将Item设置为rootmenu或submenu之后
							{
								if (item.MenuItemStyle==ItemStyle.Root)
									item.MenuItemStyle=ItemStyle.Sub;
								if (item.MenuItemStyle==ItemStyle.RootDisable)
									item.MenuItemStyle=ItemStyle.SubDisable;
							}
						}
					}
					if (IsRootMenu)
					{
                        // Only a root menu registers the script and stylesheet, and sub-menus
                        // depend on that registration.
                        WebPowerTools.RegistScriptFile(Page, "/aspnet_client/salary.net/c1menu.js");
						WebPowerTools.RegistCssFile(Page, _cssFile);
					}
					else
					{
						// A sub-menu with no entries clears its owning item's HasSubMenu before
						// that item renders, so the item shows no sub-menu attribute or marker.
						if (BaseMenuItem!=null && Items.Count==0) 
							BaseMenuItem.HasSubMenu=false;
					}
				}
	}
				#endregion
}
