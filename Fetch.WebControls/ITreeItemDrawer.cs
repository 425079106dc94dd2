using Fetch.Common;
using System.Web.UI;

namespace Fetch.WebControls
{
    /// <summary>
    /// TreeView器件某一条节点的样式接口，由外部程序实现外观绘制部分
    /// </summary>
    public interface ITreeItemDrawer
    {
        /// <summary>
        /// 访问器件
        /// </summary>
        TreeView Tv
        {
            // Implementations need a setter as well as a getter, because this contract lets the
            // TreeView be assigned to the drawer from outside.
            get;
            set;
        }

        /// <summary>
        /// 绘制某行节点
        /// </summary>
        /// <param name="Container">器件容器</param>
        /// <param name="node">节点内容</param>
        void  Draw(System.Web.UI.WebControls.WebControl  Container, TreeNode node);
    }
}
