namespace Fetch.Common
{
	/// <summary>
	/// 可以整体禁用的控件
	/// </summary>
	public interface ICanDisableControl
	{
	}
}
