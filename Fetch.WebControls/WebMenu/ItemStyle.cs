/*
 * Defines seven enum values, numbered zero to six in declaration order.
 */
namespace Fetch.WebControls.WebMenu
{
    /// <summary>
    /// 菜单样式
    /// </summary>
    public enum ItemStyle
    {
        Root,
        Sub,
        RootDisable,
        SubDisable,
        Hr,
        Caption,
        Caption2,
    }
}
