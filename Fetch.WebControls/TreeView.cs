/*
 * Renders a Fetch.Common.Tree as an indented table of clickable, optionally draggable items, and
 * turns the browser's postbacks into tree operations. OnInit registers four hidden form fields.
 * Client script from treeview.js is wired to each item in CreateItem and is handed those fields;
 * the Command, SelectNode and SelectNodeKey properties read them back on the next request.
 * Expanded keys and the last selections persist in ViewState between requests. The tree is built
 * only in OnDataBinding, so DataSource, KeyField and TextField must be set and DataBind called on
 * every request that renders it. The Edit and Add methods record a pending edit in ViewState, and
 * AcceptEdit later turns it into an existing or blank node.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Fetch.Common;
using System.Xml.Serialization;
using TreeNode = Fetch.Common.TreeNode;
using Image = System.Web.UI.WebControls.Image;

namespace Fetch.WebControls
{
	/// <summary>
	/// 树形控件
	/// </summary>
	[DefaultProperty("Text"),
	ToolboxData("<{0}:TreeView runat=server></{0}:TreeView>")]
    public class TreeView : Panel
	{
        /// <summary>
        /// Property descriptors that GetNodeFieldString uses to read fields by name. Create fills
        /// them from the first data item; otherwise they are filled lazily from the first node
        /// asked about, then reused for every later node.
        /// </summary>
        public PropertyDescriptorCollection Properties;
        protected System.Web.UI.WebControls.Image DrageImage;

        #region 图像路径相应属性
        /// <summary>
        /// Default icon paths, appended to the application path. CreateItem uses openedImage for a
        /// collapsed node with children and closedImage for an expanded node or a leaf, when no
        /// field supplies an icon.
        /// </summary>
        string openedImage = "/images/on.gif";
        string closedImage = "/images/over.gif";
		/// <summary>
		/// Pixel offsets: top-level items sit at beginLeft and each level adds leftStep, so with 40
		/// and 40 a grandchild sits at 120px.
		/// </summary>
		int beginLeft = 40;
		int leftStep = 40;
        /// <summary>
        /// Name of the client-side menu object. When it is non-empty, clicking item text opens this
        /// menu instead of running ClientOnClick. It is written into script unescaped, so it has to
        /// be a valid script expression.
        /// </summary>
        string popMenuId = "PopMenu";


        [DefaultValue("")]
        [Category("Appearance"),
       Bindable(true)]
        public bool DragConfirm
        {
            get { return dragConfirm; }
            set { dragConfirm = value; }
        }
        /// <summary>
        /// Passed as the last argument of the client ondragend handler; this flag is the only
        /// difference between the two handler strings built in CreateItem.
        /// </summary>
        bool dragConfirm = true ;

        [Category("Appearance"),
       Bindable(true),
       DefaultValue("")]
        public string PopMenuId
        {
            get { return popMenuId; }
            set { popMenuId = value; }
        }

        /// <summary>
        /// 数据库中的记录没有背景图像，以此图为背景
        /// </summary>
		[DefaultValue(""),
		Category("Appearance"),
		Bindable(true)]
        public string OpenedImage
		{
            get { return openedImage; }
            set { openedImage = value; }
		}

        /// <summary>
        /// 数据库中的记录没有背景图像，以此图为背景
        /// </summary>
        [DefaultValue(""),
        Category("Appearance"),
        Bindable(true)]
        public string ClosedImage
        {
            get { return closedImage; }
            set { closedImage = value; }
        }

        /// <summary>
        /// 数据库中用于替代当前节点未展开时背景图像的字段
        /// </summary>
		[DefaultValue(""),
		Category("Appearance"),
		Bindable(true)]
        public string OpenedImageField
        {
            get { return openedImageField; }
            set { openedImageField = value; }
        }
        /// <summary>
        /// Name of a node field whose non-empty value overrides the icon of a collapsed node with
        /// children; ImageField is tried next and OpenedImage last.
        /// </summary>
        string openedImageField = "";

        /// <summary>
		/// 数据库中用于替代当前节点展开时背景图像的字段
		/// </summary>
		[DefaultValue(""),
		Category("Appearance"),
		Bindable(true)]
        public string ClosedImageField
		{
            get { return closedImageField; }
            set { closedImageField = value; }
		}
        /// <summary>
        /// Name of a node field whose non-empty value overrides the icon of an expanded node or a
        /// leaf; ImageField is tried next and ClosedImage last.
        /// </summary>
        string closedImageField = "";

        [DefaultValue(""),
        Category("Appearance"),
        Bindable(true)]
        public string ImageField
        {
            get { return imageField; }
            set { imageField = value; }
        }
        /// <summary>
        /// Fallback icon field for both states, used when the state-specific field is unset or
        /// empty.
        /// </summary>
        string imageField = "";

        /// <summary>
		/// 最左侧开始的位置
		/// </summary>
		[DefaultValue(""),
		Category("Appearance"),
		Bindable(true)]
        public int BeginLeft
        {
            get { return beginLeft; }
            set { beginLeft = value; }
		}

		/// <summary>
		/// 向右递进的位置差
		/// </summary>
		[DefaultValue(""),
		Category("Appearance"),
		Bindable(true)]
        public int LeftStep
        {
            get { return leftStep; }
            set { leftStep = value; }
        }
		#endregion

        #region 树形数据
        /// <summary>已展开节点的关键值列表</summary>
        public System.Collections.ArrayList OpenedNode
        {
            get
            {
                // The list is stored under a ClientID-prefixed key. On first access an empty list
                // is created and stored, so callers always get a list rather than null.
                object o = ViewState[this.ClientID + ".Opened"];
                if (o == null)
                {
                    System.Collections.ArrayList a = new System.Collections.ArrayList();
                    this.ViewState[this.ClientID + ".Opened"] =  a;
                    return a;
                }
                else
                    return (System.Collections.ArrayList)o;
            }
            set
            {
                this.ViewState[this.ClientID + ".Opened"] = value;
            }
        }


		/// <summary>数据源</summary>
		[Category("Appearance"),
		Bindable(true),
		DefaultValue("")]
		public Fetch.Common.Tree DataSource
		{
			get{return dataSource;}
			set{dataSource = value;}
		}
		Fetch.Common.Tree dataSource;

		/// <summary>数据源的关键值字段</summary>
		[DefaultValue(""),
		Bindable(true),
		Category("Appearance")]
		public string KeyField
		{
			get{return keyField;}
			set{keyField = value;}
		}
		/// <summary>
		/// Field whose string value serves as the node's key: it keys OpenedNode, the selections,
		/// the pending edit and the element IDs.
		/// </summary>
		string keyField;

		/// <summary>数据源的文本字段(用于显示)</summary>
		[DefaultValue(""),
		Bindable(true),
		Category("Appearance")]
		public string TextField
		{
			get{return textField;}
			set{textField = value;}
		}
		string textField;
		#endregion

		#region 属性
		/// <summary>节点是否可以拖动</summary>
		[Category("Appearance"),
       Bindable(true),
       DefaultValue("")]
		public bool DragAble
		{
			get{return dragAble;}
			set{dragAble = value;}
		}
		bool dragAble = true;

        /// <summary>
        /// Script run when item text is clicked and PopMenuId is empty; every "Command=" in it is
        /// rewritten to assign the hidden command field.
        /// </summary>
        public string ClientOnClick
        {
            get { return clientOnClick; }
            set { clientOnClick = value; }
        }
        string clientOnClick = "";

        /// <summary>节点显示项目的绘制器</summary>
        public ITreeItemDrawer Drawer
        {
            get { return _Drawer; }
            set
            {
                // Gives the drawer a back-reference to this tree before it draws any item.
                _Drawer = value;
                if (_Drawer != null)
                    _Drawer.Tv = this;
            }
        }
        ITreeItemDrawer _Drawer;

        /// <summary>客户端提交的命令</summary>
        public string Command
        {
            get
            {
                // Reads the hidden field registered in OnInit. A missing field yields an empty
                // string and any value is lowercased, so callers compare against lowercase command
                // names.
                object o = this.Page.Request.Form[this.ClientID + "_Command"];
                if (o == null)
                    return "";
                return ((string)o).ToLower();
            }
            set
            {
                // Setting the command only emits a startup script that fills the hidden field in
                // the browser; the getter still returns the posted value during this request. The
                // script addresses the form as Form1, and the value is escaped so it stays inside
                // the single-quoted literal.
                this.Page.RegisterStartupScript(this.ClientID + "SetCommand", "<script>Form1.all." + this.ClientID + "_Command.value='" + EscapeScriptString(value) + "'</script>");
            }
        }
		#endregion

        #region /* 展开与折叠 */
        /// <summary>节点是否已经展开</summary>
        private bool IsOpenedNode(string key)
        {
            // Keys are compared with string equality, so the match is case-sensitive.
            return this.OpenedNode.Contains(key);
        }

        /// <summary>节点展开</summary>
        public void OpenNode(string key)
        {
            if (key == "")
                return;

            // 设置该节点为展开
            if (!this.IsOpenedNode(key))
            {
                // The list is written back through the setter, so the ViewState entry is assigned
                // again after the in-place change.
                ArrayList arr = this.OpenedNode;
                arr.Add(key);
                this.OpenedNode = arr;
            }

            // 获取关键字追朔到根节点，保证根节点是展开的
            if (DataSource != null)
            {
                // Finds the node for the key and steps to its parent (Container.Root). The
                // recursive call opens that parent, which in turn opens its own parent, so the
                // ancestor chain becomes visible. The walk stops at a top-level node, whose Root
                // is null, or at the first ancestor already open. Example: opening C under B under
                // A opens C, then B, then A.
                Fetch.Common.TreeNode n = DataSource.HasChild(key);
                if (n != null)
                {
                    if (n.Container != null)
                    {
                        n = n.Container.Root;
                        if (n != null)
                        {
                            key = GetNodeFieldString(n, this.keyField);
                            if (!IsOpenedNode(key))
                                OpenNode(key);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 节点折叠
        /// </summary>
        /// <param name="key"></param>
        public void CloseNode(string key)
        {
            // Only this key is removed. Expanded descendants keep their keys, so they show as
            // expanded again when this node is reopened.
            if (key == "")
                return;

            if (this.IsOpenedNode(key))
            {
                ArrayList arr = this.OpenedNode;
                arr.Remove(key);
                this.OpenedNode = arr;
            }
        }

        public void ChangeNodeStatus()
        {
            // Toggles the node named by the posted Select1 field directly, without the ViewState
            // fallback; a missing or empty field does nothing.
            object o = this.Page.Request.Form[this.ClientID + "_Select1"];
            if (o == null) return;

            string key = (string)o;
            if (key == "") return;
            
            if (this.IsOpenedNode(key))
                this.CloseNode(key);
            else
                this.OpenNode(key);
        }

        //节点的当前选中和目标选中
        public TreeNode SelectNode1
        {
            get
            {
                // A posted key wins and is remembered in ViewState; when the browser posts none,
                // the last remembered key is used. The lookup goes through DataSource, which must
                // be set before this property is read.
                string key = this.Page.Request.Form[this.ClientID + "_Select1"];
                if (key == null || key == string.Empty )
                {
                    key = (string)this.ViewState[this.ClientID + "Select1"];
                }
                else
                {
                    this.ViewState[this.ClientID + "Select1"] = key;
                }

                if (key == null || key == string.Empty) 
                    return null;
                return this.DataSource.HasChild(key);
            }
            set
            {
                // Only writes the node's key into the hidden field through a startup script; the
                // getter keeps returning the posted or remembered selection for this request.
                this.Page.RegisterStartupScript(this.ClientID + "SetSelect1", "<script>Form1.all." + this.ClientID + "_Select1.value='" + EscapeScriptString(Convert.ToString(value.KEY())) + "'</script>");
            }
        }


        /// <summary>
        /// Uses the same posted-then-ViewState fallback as SelectNode1, but returns the raw key and
        /// does not touch DataSource.
        /// </summary>
        public string SelectNodeKey1
        {
            get
            {
                string key = this.Page.Request.Form[this.ClientID + "_Select1"];
                if (key == null || key == string.Empty)
                {
                    key = (string)this.ViewState[this.ClientID + "Select1"];
                }
                else
                {
                    this.ViewState[this.ClientID + "Select1"] = key;
                }

                if (key == null || key == string.Empty)
                    return null;
                return key;
            }
        }

        /// <summary>
        /// Second selection, read from the _Select2 field that is passed to the client ondragend
        /// handler, with the same fallback to ViewState.
        /// </summary>
        public string SelectNodeKey2
        {
            get
            {
                string key = this.Page.Request.Form[this.ClientID + "_Select2"];
                if (key == null || key == string.Empty)
                {
                    key = (string)this.ViewState[this.ClientID + "Select2"];
                }
                else
                {
                    this.ViewState[this.ClientID + "Select2"] = key;
                }

                if (key == null || key == string.Empty)
                    return null;
                return key;
            }
        }

        //节点的当前选中和目标选中
        public TreeNode SelectNode2
        {
            get
            {
                string key = this.Page.Request.Form[this.ClientID + "_Select2"];
                if (key == null || key == string.Empty)
                {
                    key = (string)this.ViewState[this.ClientID + "Select2"];
                }
                else
                {
                    this.ViewState[this.ClientID + "Select2"] = key;
                }

                if (key == null || key == string.Empty) 
                    return null;
                return this.DataSource.HasChild(key);
            }
            set
            {
                this.Page.RegisterStartupScript(this.ClientID + "SetSelect2", "<script>Form1.all." + this.ClientID + "_Select2.value='" + EscapeScriptString(Convert.ToString(value.KEY())) + "'</script>");
            }
        }

        public bool Move()
        {
            // Both selections must resolve to nodes; the move counts as done when TreeNode.Move
            // returns a non-null result.
            if (this.SelectNode1 == null || this.SelectNode2 == null) return false;
            if (SelectNode1.Move(SelectNode2) == null)
                return false;
            else
                return true;
        }

        public bool Remove()
        {
            // Refuses a node that has children. RemoveTotal and RemoveSelf make no such check;
            // they differ in the flag passed to RemoveNode and in whether the branch is deleted
            // too.
            if (SelectNode1.Branch != null)
                return false;

            TreeNode t = SelectNode1;
            // Delete is called only after RemoveNode returns true.
            if (t.Container.RemoveNode(t, true))
            {
                t.Delete();
                return true;
            }
            else
                return false;
        }

        public bool RemoveTotal()
        {
            TreeNode t = SelectNode1;
            // Removes with the flag false, then deletes the node's whole branch before the node
            // itself.
            if (!t.Container.RemoveNode(t,false))
                return false;

            if (t.Branch != null)
                t.Branch.Delete();
            t.Delete();
            return true;
        }

        public bool RemoveSelf()
        {
            TreeNode t = SelectNode1;
            // Removes with the flag true and deletes only the node, whether or not it has a
            // branch.
            if (!t.Container.RemoveNode(t, true))
                return false;

            t.Delete();
            return true;
        }

        /// <summary>编辑当前选中的节点，确认编辑状态设置成功</summary>
        public bool Edit()
        {
            // Unlike SelectNode1, this reads only the posted field, with no ViewState fallback;
            // only a missing field makes it return false.
            object o = this.Page.Request.Form[this.ClientID + "_Select1"];
            if (o == null) return false;

            string key = (string)o;

            // 用ViewState存储要编辑的节点
            // 对于【编辑】，保存其关键值
            this.ViewState["EditMode"] = "Edit";
            this.ViewState["EditWhich"] = key;
            return true;
        }

        /// <summary>取消编辑或添加</summary>
        public void CancelEdit()
        {
            // An empty EditMode falls to the default case of AcceptEdit, which returns null.
            this.ViewState["EditMode"] = "";
            this.ViewState["EditWhich"] = "";
        }

        /// <summary>添加当前选中的节点的字节点，确认添加状态是否设置成功</summary>
        public bool Add()
        {
            // With an empty tree there is nothing to select, so the new node is queued as the
            // first top-level node (null parent, sort 0).
            if (this.DataSource.Count == 0)
            {
                this.ViewState["EditMode"] = "Add";
                this.ViewState["AddParent"] = null;
                this.ViewState["AddSort"] = 0;
                return true;
            }
            TreeNode t = this.SelectNode1;
            if (t == null) return false;

            this.ViewState["EditMode"] = "Add";
            this.ViewState["AddParent"] = this.GetNodeFieldString(this.SelectNode1, this.keyField);

            // The new child's sort follows the existing children: a node with 3 children gives
            // sort 3, a leaf gives 0.
            if (t.Branch == null)
                this.ViewState["AddSort"] = 0;
            else
                this.ViewState["AddSort"] = t.Branch.Count ;
            return true;
        }

        /// <summary>添加当前选中节点的前置节点，确认添加状态设置成功</summary>
        public bool AddPre()
        {
            if( this.DataSource.Count ==0 )
            {
                this.ViewState["EditMode"] = "Add";
                this.ViewState["AddParent"] = null;
                this.ViewState["AddSort"] = 0;
                return true;
            }
            TreeNode t = this.SelectNode1;
            if (t == null) return false;

            this.ViewState["EditMode"] = "Add";
            // The new node becomes a sibling of the selection: its parent is the selection's
            // parent, or null at top level. It takes the selection's own Sort, so a selection with
            // Sort 2 queues sort 2.
            if (t.Container.Root != null )
                this.ViewState["AddParent"] = this.GetNodeFieldString(t.Container.Root, this.keyField);
            else
                this.ViewState["AddParent"] = null ;
            this.ViewState["AddSort"] = t.Sort;
            return true;
        }

        /// <summary>添加当前选中节点的后续节点，确认添加状态设置成功</summary>
        public bool AddNext()
        {
            if (this.DataSource.Count ==0 )
            {
                this.ViewState["EditMode"] = "Add";
                this.ViewState["AddParent"] = null;
                this.ViewState["AddSort"] = 0;
                return true;
            }
            TreeNode t = this.SelectNode1;
            if (t == null) return false;

            this.ViewState["EditMode"] = "Add";
            if (t.Container.Root != null)
                this.ViewState["AddParent"] = this.GetNodeFieldString(t.Container.Root, this.keyField);
            else
                this.ViewState["AddParent"] = null;
            // Queues the sort after the selection's; a selection with Sort 2 gives 3.
            this.ViewState["AddSort"] = t.Sort + 1;

            return true;
        }

        /// <summary>接受编辑或添加</summary>
        public TreeNode AcceptEdit()
        {
            object o = this.ViewState["EditMode"];
            // A null or empty EditMode reaches the default case. The pending state is not cleared
            // here; CancelEdit does that.
            switch ((string)o)
            {
                case "Edit":
                    // 编辑
                    o = this.ViewState["EditWhich"];
                    if (o == null) return null;
                    // Returns null when no node has the stored key.
                    return DataSource.HasChild(o.ToString());

                case "Add":
                    // 添加
                    o = this.ViewState["AddParent"];
                    // A null parent means a top-level slot, created on the tree itself.
                    if (o == null)
                        return DataSource.BlankTreeNode((int)this.ViewState["AddSort"]);

                    TreeNode n = DataSource.HasChild(o.ToString());
                    if (n != null)
                    {
                        // The blank child is created under the stored parent, and that parent is
                        // opened so the new node is drawn on the next bind. If the parent key no
                        // longer resolves, null is returned.
                        n = n.BlankTreeNode((int)this.ViewState["AddSort"]);
                        if( n.Container.Root != null )
                            this.OpenNode(n.Container.Root.KEY().ToString());
                        return n;
                    }
                    return null;

                default :
                    return null;
            }
        }
        #endregion

        private static string EscapeScriptString(string s)
        {
            if (s == null) return "";
            System.Text.StringBuilder sb = new System.Text.StringBuilder(s.Length);
            foreach (char ch in s)
            {
                if (char.IsLetterOrDigit(ch) || ch == '_' || ch == '-' || ch == '.' || ch == ' ')
                    sb.Append(ch);
                else
                    sb.AppendFormat("\\u{0:x4}", (int)ch);
            }
            return sb.ToString();
        }

        private string GetNodeFieldString(TreeNode node, string field)
        {
            // An unset field name yields an empty string, which the icon logic treats as no value.
            // A property of the node is tried first, matched ignoring case; otherwise the node's
            // string indexer is used. Null and DBNull both become empty strings.
            if (field == null || field == "")
                return "";

            // Once cached, this collection is used to look up fields on every later node.
            if (this.Properties == null)
                this.Properties = TypeDescriptor.GetProperties(node);
            object o ;
            System.ComponentModel.PropertyDescriptor p = this.Properties.Find(field, true);
            if (p != null)
                o = p.GetValue(node);
            else
                o = node[field];
            if (o == null || o is System.DBNull)
            {
                return "";
            }
            return o.ToString();
        }

        private void CreateItem(TreeNode node, int nodeLeft)
        {
            // 取得显示项目文本
            string menuId = this.GetNodeFieldString(node, keyField);

            string menuname = this.GetNodeFieldString(node, textField);

            // Each node gets its own table row, so nesting shows only through the Left offset;
            // children follow their parent as later rows.
            TableRow row = new TableRow();
            TableCell cell = new TableCell();
            row.Cells.Add(cell);
            this.table.Rows.Add(row);

            WebControl item = new WebControl(HtmlTextWriterTag.Span);
            // The key becomes the element ID suffix, the menuId attribute, the expand-script
            // argument and the open-state lookup.
            item.ID = "MenuItem_" + menuId;

            // 设置树标
            WebControl iconSpan = new WebControl(HtmlTextWriterTag.Span);
            iconSpan.Style.Add("position", "relative");
            iconSpan.Style.Add("float", "left");

            Image img = new Image();
            string imageurl = "";
            // A collapsed node with children takes OpenedImageField, then ImageField, then
            // OpenedImage; an expanded node or a leaf takes ClosedImageField, then ImageField,
            // then ClosedImage.
            if (node.Branch != null && !IsOpenedNode(menuId))
            {// 下级不为空
                if (this.GetNodeFieldString(node, openedImageField) != "")
                    imageurl = this.GetNodeFieldString(node, openedImageField);
                else if (this.GetNodeFieldString(node, imageField) != "")
                    imageurl = this.GetNodeFieldString(node, imageField);
                if (imageurl == "")
                    imageurl = this.OpenedImage;
            }
            else
            {// 下级为空
                if (this.GetNodeFieldString(node, closedImageField) != "")
                    imageurl = this.GetNodeFieldString(node, closedImageField);
                else if (this.GetNodeFieldString(node, imageField) != "")
                    imageurl = this.GetNodeFieldString(node, imageField);
                if (imageurl == "")
                    imageurl = this.ClosedImage;
            }
            // The icon path is appended to the application path: /app with /images/on.gif gives
            // /app/images/on.gif.
            img.ImageUrl = this.Page.Request.ApplicationPath + imageurl;
            iconSpan.Controls.Add( img);
            item.Controls.Add(iconSpan);

            // 显示项目
            WebControl textSpan = new WebControl(HtmlTextWriterTag.Span);
            textSpan.CssClass = "TextStyle";
            // Without a Drawer the text is the key and the display text joined by a colon and
            // HTML-encoded, such as 7:Home.
            if (this.Drawer == null)
            {
                Literal t = new Literal();
                t.Text = HttpUtility.HtmlEncode(menuId + ":" + menuname);
                textSpan.Controls.Add(t );
            }
            else
                this.Drawer.Draw(textSpan, node);

            // A Drawer can disable the text span; that disables the whole item, which then gets no
            // click, hover or drag handlers.
            if (!textSpan.Enabled)
                item.Enabled = false;
            item.Controls.Add( textSpan );
            item.Attributes.Add("menuId", menuId);
            item.Style.Add("cursor", "default");
            item.Style.Add("font-size", "x-small");
            item.Style.Add("padding", "3px");
            item.Style.Add("position", "relative");
            item.Style.Add("Left", nodeLeft.ToString() + "px");


            // Handlers are wired only when both the tree and the item are enabled. The icon click
            // passes the escaped key together with the hidden command and Select1 fields to
            // Fetch_TreeView_Expand.
            if (this.Enabled && item.Enabled )
            {
                img.Attributes.Add("onclick",
                    "return Fetch_TreeView_Expand('"
                    + EscapeScriptString(menuId) + "',Form1."
                    + this.ClientID + "_Command,Form1."
                    + this.ClientID + "_Select1);");
                // A pop-up menu takes precedence over ClientOnClick; only one of them is attached
                // to the text.
                if (PopMenuId != "")
                {
                    textSpan.Attributes.Add("onclick",
                        "return Fetch_TreeView_ShowPopMenu(this.parentNode,Form1."
                        + this.ClientID + "_Select1,"
                        + PopMenuId
                        + ");");
                }
                else if (this.ClientOnClick != "")
                {
                    // Example: with ClientID Tv1, a ClientOnClick of Command='edit' becomes
                    // Form1.Tv1_Command.value='edit', and Select1 is first set to this item's key.
                    string txt = this.ClientOnClick.Replace("Command=", "Form1." + this.ClientID + "_Command.value=");
                    textSpan.Attributes.Add("onclick",
                        "Form1." + this.ClientID + "_Select1.value='" + EscapeScriptString(menuId) + "';"
                        + txt);
                }

                item.Attributes.Add("onmouseover", "return Fetch_TreeView_SelectItem(this);");
                item.Attributes.Add("onmouseout", "return Fetch_TreeView_UnSelectItem(this);");

                // Dragging needs both an enabled text span and DragAble; the handlers use the
                // hidden drag image added in OnDataBinding.
                if (textSpan.Enabled && this.dragAble)
                {
                    item.Attributes.Add("ondragstart", string.Format("Form1.{0}_DragImage.src=event.srcElement.src;"
                        + "Fetch_TreeView_node_ondragstart(this,Form1.{0}_DragImage);return true;"
                        , this.ClientID));
                    if (dragConfirm)
                    {
                        item.Attributes.Add("ondragend", string.Format("Fetch_TreeView_node_ondragend(this, Form1.{0}_Command " +
                                     " , Form1.{0}_Select1 "
                                     + " , Form1.{0}_Select2 "
                                     + " , Form1.{0}_DragImage" 
                                     + " ,true);return true;" 
                                     , this.ClientID));
                    }
                    else
                    {
                        item.Attributes.Add("ondragend", string.Format("Fetch_TreeView_node_ondragend(this, Form1.{0}_Command " +
                                     " , Form1.{0}_Select1 "
                                     + " , Form1.{0}_Select2 "
                                     + " , Form1.{0}_DragImage" 
                                     + " ,false);return true;" 
                                     , this.ClientID));
                    }
                    item.Attributes.Add("ondragenter", "Fetch_TreeView_node_ondragenter(this);return true;");
                    item.Attributes.Add("ondragleave", "Fetch_TreeView_node_ondragleave(this);return true;");
                    item.Attributes.Add("ondrag", string.Format("return Fetch_TreeView_node_ondrag(this , Form1.{0}_DragImage );"
                                    , this.ClientID));
                }
            }
            cell.Controls.Add(item);

            // Children are drawn only when the node is expanded, each level indented by LeftStep:
            // with BeginLeft 40 and LeftStep 40 the levels sit at 40, 80 and 120px.
            if (node.Branch != null && IsOpenedNode(menuId))
            {
                for (int i = 0; i < node.Branch.Count; i++)
                {
                    CreateItem(node.Branch[i], nodeLeft + LeftStep);
                }
            }
        }

        private System.Web.UI.WebControls.Table table;
		/// <summary>根据数据源创建树形菜单</summary>
		private void Create()
		{
            // An empty data source adds no table, so only the drag image, if any, is rendered.
            if (this.DataSource.Count == 0)
                return;
            
            table = new Table();
            // The rows are rebuilt by every binding, so their state is not kept: Mono would load an
            // old row's state into the new row at the same position.
            table.EnableViewState = false;
            this.Controls.Add(table);
            // Resets the descriptor cache from the first top-level item on every bind.
            this.Properties = TypeDescriptor.GetProperties(this.DataSource[0]);
            for (int firstNodeCount = 0; firstNodeCount < this.DataSource.Count; firstNodeCount++)
            {
                {
                    CreateItem(this.DataSource[firstNodeCount], this.beginLeft);
                }
            }
        }
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // The item handlers built in CreateItem call functions from this script file.
            Fetch.Common.WebPowerTools.RegistScriptFile(this.Page,"/aspnet_client/fetch/treeview.js");

            //保护树视图的滚动条在客户端的值不丢失
            this.Attributes["onscroll"] = "Form1." + this.ClientID + "_Scroll.value=" + this.ClientID + ".scrollTop;";
            // The browser copies scrollTop into the hidden _Scroll field on each scroll. The
            // posted value is kept only if it parses as an invariant-culture number; otherwise it
            // becomes 0, so only a number reaches the restore script.
            string s = this.Page.Request.Form[this.ClientID + "_Scroll"];
            double scrollTop;
            if ( s == null || s =="" || !double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out scrollTop) ) s="0";

            // The startup script restores the scroll offset, addressing the panel element by its
            // ClientID.
            this.Page.RegisterStartupScript(this.ClientID + "GridScroll", "<script language=javascript>" + this.ClientID + ".scrollTop=" + s + ";</script>");
        }
		
		/// <summary>执行数据绑定</summary>
        protected override void OnDataBinding(EventArgs ev)
        {
            // All child controls are created here, so the tree exists only on requests that call
            // DataBind.
            base.Attributes.Add("MS_POSITIONING", "GridLayout");
            if (this.dragAble)
            {
                // Hidden, absolutely positioned image; the drag handlers set its source from the
                // dragged element and pass it to the client drag functions.
                Image dragImage = new Image();
                dragImage.ID = this.ID + "_DragImage";
                dragImage.Style.Add("visibility", "hidden");
                dragImage.Style.Add("position", "absolute");
                dragImage.Style.Add("z-index", "999");
                this.Controls.Add(dragImage);
            }
            this.Create();
        }

        protected override void OnInit(EventArgs e)
        {
            // The hidden fields are registered on every request before base.OnInit, so the browser
            // posts them back for Command, the selections and the scroll position to read.
            this.Page.RegisterHiddenField(this.ClientID + "_Command", "");
            this.Page.RegisterHiddenField(this.ClientID + "_Select1", "");
            this.Page.RegisterHiddenField(this.ClientID + "_Select2", "");
            this.Page.RegisterHiddenField(this.ClientID + "_Scroll", "");
            base.OnInit(e);
        }
    }
}
