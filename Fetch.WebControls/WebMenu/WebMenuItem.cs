/*
 * Represents one entry in the WebMenu tree. It renders as a span in a horizontal bar, as a row of
 * divs in a vertical menu, or as a thin div for a separator, and it wires mouse and click handlers
 * to the client menu script. A WebMenu nested inside it becomes its sub-menu. The owning menu's
 * OnPreRender sets this item's ID, ZIndex and stylesheet. This item's OnPreRender then passes them
 * to the sub-menu, which the owning menu writes later through RenderSubMenu.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text;

namespace Fetch.WebControls.WebMenu
{
	public class WebMenuItem:Control
	{
      #region 属性
    /// <summary>
    /// Set by WebMenu.AddedControl. RenderScript reads Disabled and CssVisible through it, so it
    /// must be set before rendering.
    /// </summary>
    public WebMenu baseMenu=null;//就算是子菜单创建的菜单项，也要指向子菜单的基本菜单
    /// <summary>
    /// Set by the owning menu to its own z-index plus one and handed unchanged to the sub-menu.
    /// </summary>
    internal int ZIndex=0;
    private string _cssFile="/css/c1menus_WinXP.css";
    private string _cssId="c1menus_WinXP";
    /// <summary>
    /// Uses the same prefix derivation as WebMenu.CssFile. The defaults above hold until the owning
    /// menu's OnPreRender copies its CssFile here.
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
    private WebMenu _subMenu=null;
    public WebMenu SubMenu{get{return _subMenu;}}
    private ItemStyle _menuItemStyle;
    public ItemStyle MenuItemStyle
    {
      get{return _menuItemStyle;}
      set{_menuItemStyle=value;}
    }
    private string _text="";
    public string Text
    {
      get{return _text;}
      set{_text=value;}
    }
    public int Index=0;
    public int MenuID;
		private string _baseID;
		public string BaseID {
			get{return _baseID;}
			set{_baseID=value;}
		}
    private string _clientScript;
    public string ClientScript
    {
      get{return _clientScript;}
      set{_clientScript=value;}
    }
    private string _url;
    public string Url
    {
      get{return _url;}
      set{_url=value;}
    }
    private string _target;
    public string Target
    {
      get
      {
        if (_target==string.Empty || _target=="" || _target==null) _target="_self";
        return _target;
      }
      set
      {
        _target=value;
        if (_target==null) _target="_self";
        // Only these frame names are kept. Null, empty or any other value, such as a named frame,
        // becomes "_self".
        if (_target!="_self" && _target!="_media" && _target!="_blank" && _target!="_parent" && _target!="_search" && _target!="_top")
        {
          _target="_self";
        }
      }
    }
    private string _image;
    public string Image
    {
      get{return _image;}
      set{_image=value;}
    }
    private bool _isRootItem;
    public bool IsRootItem
    {
      get{return _isRootItem;}
      set {_isRootItem=value;}
    }
    private bool _isHorz=false;
    public bool IsHorz
    {
      get{return _isHorz;}
      set{_isHorz=value;}
    }
		private string _className;
		public string ClassName
    {
      get
      {
        // Maps the style to a class and prefixes the CSS id. For example, Sub with Selected "true"
        // gives "c1menus_WinXP_c1_submenu_selected_item". Hr maps to the submenu item class, and
        // RenderHR appends "_hr" to it.
        switch(MenuItemStyle)
        {
          case ItemStyle.Hr://只在菜单前操作hr标识，实际为菜单项编码
            _className="c1_submenu_item";
            break;
          case ItemStyle.Root:
            if (Selected=="true")
              _className="c1_rootmenu_selected_item";
            else
              _className="c1_rootmenu_item";
            break;
          case ItemStyle.RootDisable:
            _className="c1_rootmenu_disabled_item";
            break;
          case ItemStyle.SubDisable:
            _className="c1_submenu_disabled_item";
            break;
          case ItemStyle.Sub:
            if (Selected=="true") _className="c1_submenu_selected_item";else _className="c1_submenu_item";
            break;
          case ItemStyle.Caption:
            _className="c1_rootmenu_caption1_item";
            break;
          case ItemStyle.Caption2:
            _className="c1_rootmenu_caption2_item";
            break;
          default:
            _className="c1_rootmenu_item";
            break;
        }
        return _cssId+"_"+_className;
      }
    }
		/// <summary>
		/// Kept in view state as text. The getter returns "false" when the value is missing or
		/// unexpected. The setter stores "true" for anything but exactly "false", including null.
		/// </summary>
		public string Selected
		{
			get{
				object v=ViewState["Selected"];
				if (v==null) return "false";
				if ((string)v!="true" && (string)v!="false") return "false";
				return (string)v;
			}
			set
			{
				if (value=="false")
					ViewState["Selected"]="false";
				else
					ViewState["Selected"]="true";
			}
		}
    #endregion
      #region 重载Control方法

		/// <summary>
		/// A second WebMenu child throws. The child is made a vertical, non-root sub-menu linked
		/// back to this item, and HasSubMenu makes the item render the sub-menu attributes.
		/// </summary>
		protected override void AddedControl(Control control, int index)
		{
			base.AddedControl(control, index);
			if (control.GetType().Name=="WebMenu")
			{
				if (_subMenu!=null) throw new Exception("一个菜单项子只能有一个子菜单");
				_subMenu=(WebMenu)control;
				_subMenu.IsRootMenu=false;
				_subMenu.IsHorz=false;
				_subMenu.ClassName="c1_submenu";
				_subMenu.BaseMenuItem=this;
				HasSubMenu=true;

			}
		}
      #endregion
    public int Chekced=0;
    #region 保留字
    /// <summary>
    /// The sub-menu's OnPreRender clears this again when the sub-menu has no entries.
    /// </summary>
    public bool HasSubMenu=false;
    #endregion
#region 渲染
    /// <summary>
    /// Only Root and Sub items of an enabled menu get handlers, so disabled and separator items get
    /// none.
    /// </summary>
    public void RenderScript(HtmlTextWriter writer)
    {
			if (baseMenu.Disabled) return;
      if (MenuItemStyle!=ItemStyle.Root && MenuItemStyle!=ItemStyle.Sub) return;
      writer.AddAttribute("onmouseout", "if (!c1c_mnu_check_mouse_out(event, this)) return false;c1c_onmouseout(event,this);");
      // Items of an inline root menu use a separate hover handler and also open on mouse down.
      // Every other item opens on hover.
      if (!IsRootItem || !baseMenu.CssVisible)
        writer.AddAttribute("onmouseover", "c1c_onmouseover(event,this);");
      else
      {
        writer.AddAttribute("onmouseover", "c1c_onmouseover1(event, this);");
        writer.AddAttribute("onmousedown", "AutoShowMenu=true;c1c_onmouseover(event,this);");
      }
      writer.AddAttribute("onfocus","if (event.altKey) this.click();");
      // Builds the handler as the menu call, then ClientScript, then window.open. For ClientScript
      // alert("x"), Url "a.aspx" and no Target, the result is
      // c1c_onclick(event,this);alert('x');window.open('a.aspx','_self');. Double quotes become
      // single quotes because the value goes unencoded into a double-quoted attribute.
      StringBuilder stringBuilder = new StringBuilder("c1c_onclick(event,this);");
      if (ClientScript!=string.Empty && ClientScript!=null)
      {
        stringBuilder.Append(ClientScript.Replace("\"","'"));
        if (stringBuilder[stringBuilder.Length-1]!=';')
          stringBuilder.Append(';');
      }
      if (Url!=string.Empty && Url!=null)
      {
        stringBuilder.Append("window.open('");
        stringBuilder.Append(Url);
        stringBuilder.Append("','");
        stringBuilder.Append(Target);
        stringBuilder.Append("');");
      }
      writer.AddAttribute("onclick", stringBuilder.ToString(),false);
    }

    public void RenderHorz(HtmlTextWriter writer)
    {
      // Only Root and RootDisable items appear in a horizontal bar, so every other style,
      // separators included, writes nothing.
      if (!_isHorz) return;
      if (MenuItemStyle!=ItemStyle.Root && MenuItemStyle!=ItemStyle.RootDisable) return;
      writer.AddAttribute(HtmlTextWriterAttribute.Id, base.ID);
      writer.AddAttribute(HtmlTextWriterAttribute.Class, ClassName);
      if (HasSubMenu)
      {
        // The client script finds the sub-menu by this ID. It matches the ClientID of the
        // sub-menu, whose ID OnPreRender builds from this item's ID.
        writer.AddAttribute("c1_submenu_id", ClientID+"_SUBMENU");
        // Horizontal items open their sub-menu on click, while RenderVert uses "over".
        writer.AddAttribute("c1_submenu_open", "click");
      }
        RenderScript(writer);
      writer.AddStyleAttribute("CURSOR", "hand");
      writer.AddStyleAttribute("POSITION", "static");
      writer.AddStyleAttribute("HEIGHT", "100%");
      writer.RenderBeginTag(HtmlTextWriterTag.Span);
      writer.AddStyleAttribute("PADDING-RIGHT", "1ex");
      writer.AddStyleAttribute("PADDING-LEFT", "1ex");
      writer.RenderBeginTag(HtmlTextWriterTag.Span);
      writer.Write("&nbsp;&nbsp;");
      writer.Write(Text);
      writer.Write("&nbsp;&nbsp;");
      writer.RenderEndTag();

      writer.RenderEndTag();

    }

    /// <summary>
    /// Writes a row of three floated divs: a left gutter (4px for root styles, 2px otherwise), a
    /// right cell that holds a Webdings mark only when there is a sub-menu, and the text.
    /// </summary>
    public void RenderVert(HtmlTextWriter writer)
    {
      if (_isHorz) return;
      if (MenuItemStyle==ItemStyle.Hr) return;
      writer.AddAttribute(HtmlTextWriterAttribute.Id, base.ID);
      writer.AddAttribute(HtmlTextWriterAttribute.Class, ClassName);
      if (HasSubMenu)
      {
        writer.AddAttribute("c1_submenu_id", ClientID+"_SUBMENU");
        writer.AddAttribute("c1_submenu_open", "over");
      }
      RenderScript(writer);
      if (MenuItemStyle==ItemStyle.Root || MenuItemStyle==ItemStyle.Sub)
        writer.AddStyleAttribute("CURSOR", "hand");
      writer.AddStyleAttribute("POSITION", "static");
      writer.AddStyleAttribute("WIDTH", "100%");
      writer.RenderBeginTag(HtmlTextWriterTag.Div);
      writer.AddStyleAttribute("position","static");
      writer.AddStyleAttribute("float", "left");
      if (MenuItemStyle==ItemStyle.Root || MenuItemStyle==ItemStyle.RootDisable)
        writer.AddStyleAttribute("width", "4px");
      else
        writer.AddStyleAttribute("width", "2px");

      writer.RenderBeginTag(HtmlTextWriterTag.Div);
      writer.Write("&nbsp;");
      writer.RenderEndTag();

      writer.AddStyleAttribute("position", "static");
      writer.AddStyleAttribute("float", "right");
      writer.AddStyleAttribute("width", "10%");
      writer.AddStyleAttribute("font-family", "webdings");
      writer.RenderBeginTag(HtmlTextWriterTag.Div);
      if (HasSubMenu)
        writer.Write(4);
      writer.RenderEndTag();

      writer.AddStyleAttribute("position","static");	
      writer.RenderBeginTag(HtmlTextWriterTag.Div);
      if (MenuItemStyle==ItemStyle.Root || MenuItemStyle==ItemStyle.RootDisable)
        writer.Write("&nbsp;&nbsp;");
      writer.Write(Text);
      writer.RenderEndTag();

      writer.RenderEndTag();

    }

    /// <summary>
    /// Separators render only in vertical menus, as a 1px full-width div.
    /// </summary>
    public void RenderHR(HtmlTextWriter writer)
    {
      if (_isHorz) return;
      if (_menuItemStyle!=ItemStyle.Hr) return;
      writer.AddAttribute(HtmlTextWriterAttribute.Id, base.ID);
      writer.AddAttribute(HtmlTextWriterAttribute.Class, ClassName+"_hr");
      writer.AddStyleAttribute("POSITION", "static");
      writer.AddStyleAttribute("WIDTH", "100%");
      writer.AddStyleAttribute("HEIGHT", "1px");
      writer.RenderBeginTag(HtmlTextWriterTag.Div);
      writer.RenderEndTag();


    }

    /// <summary>
    /// The three guards exclude each other, so at most one method writes output for an item.
    /// </summary>
    protected override void Render(System.Web.UI.HtmlTextWriter writer)
    {
      RenderHorz(writer);
      RenderVert(writer);
      RenderHR(writer);
    }
    /// <summary>
    /// Writes only the child controls, that is the sub-menu. The owning WebMenu calls this after
    /// closing its own markup.
    /// </summary>
    public void RenderSubMenu(HtmlTextWriter writer)
    {
      base.RenderChildren(writer);
    }
#endregion

    /// <summary>
    /// Runs after the owning menu has set this item's ID and ZIndex, so the sub-menu gets an ID
    /// like "Menu1_0_SUBMENU". IsRootMenu and IsHorz are forced again in case they were changed
    /// after AddedControl.
    /// </summary>
    protected override void OnPreRender(EventArgs e)
    {
      base.OnPreRender(e);
      if (_subMenu!=null)
      {
        _subMenu.ID=this.ID+"_SUBMENU";
        _subMenu.IsRootMenu=false;
        _subMenu.IsHorz=false;
        _subMenu.ZIndex=ZIndex;
        _subMenu.CssFile=this.CssFile;
      }
    }
	}
}
