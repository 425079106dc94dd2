// Stand-in for Jordao.MasterPages (not the real library): only the member its callers use.
namespace Jordao.MasterPages
{
	/// <summary>
	/// 页面是否套用母版(布局).
	/// </summary>
	public interface IMasteredPage
	{
		bool IsMastered();
	}
}
