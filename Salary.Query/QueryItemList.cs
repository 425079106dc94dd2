using System;
using System.Collections;

namespace Salary.Query {
	/// <summary>
	/// QueryItemList 的摘要说明。
	/// </summary>
	[Serializable]
	public class QueryItemList:CollectionBase {
		public QueryItemList() {

		}

		/// <summary>
		/// 按照下标访问一个查询项目
		/// </summary>
		public QueryItem this[int i] {
			get {
				return (QueryItem)List[i];
			}
			set {
				List[i]=value;
			}
		}


		/// <summary>
		/// 增添一个查询项目
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		public int AddItem(QueryItem item) {
			return List.Add(item);
		}
		/// <summary>
		/// 删除一个项目
		/// </summary>
		/// <param name="item"></param>
		public void RemoveItem(QueryItem item) {
			if (List.Count >0 && List.IndexOf(item)>-1) {
				List.Remove(item);
			}
		}
		/// <summary>
		/// 上移一个项目
		/// </summary>
		/// <param name="item"></param>
		public void MoveItemPre(QueryItem item) {
			if (List.Count >0 && List.IndexOf(item)>0) {
				QueryItem temp = new QueryItem();
				temp.CopyFrom((QueryItem)List[List.IndexOf(item)-1]);
				((QueryItem)List[List.IndexOf(item)-1]).CopyFrom((QueryItem)List[List.IndexOf(item)]);
				((QueryItem)List[List.IndexOf(item)]).CopyFrom(temp);
			}
		}
		/// <summary>
		/// 下移一个项目
		/// </summary>
		/// <param name="item"></param>
		public void MoveItemNext(QueryItem item) {
			if (List.Count >0 && List.IndexOf(item)>-1 && List.IndexOf(item)<List.Count-1) {
				QueryItem temp = new QueryItem();
				temp.CopyFrom((QueryItem)List[List.IndexOf(item)+1]);
				((QueryItem)List[List.IndexOf(item)+1]).CopyFrom((QueryItem)List[List.IndexOf(item)]);
				((QueryItem)List[List.IndexOf(item)]).CopyFrom(temp);
			}
		}

		/// <summary>
		/// 插入一个项目
		/// </summary>
		/// <param name="index"></param>
		/// <param name="item"></param>
		/// <returns></returns>
		public void InsertItem(int index,QueryItem item) {
			List.Insert(index,item);
		}
		/// <summary>
		/// 转换为数组
		/// </summary>
		/// <returns></returns>
		public QueryItem[] ToArray() {
			QueryItem[] array = new QueryItem[List.Count];
			for (int i=0;i<List.Count;i++)
				array[i] = (QueryItem)List[i];
			return array;
		}

	}
}
