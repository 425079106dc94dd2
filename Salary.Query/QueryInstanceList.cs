/*
 * Holds QueryInstance objects kept unique by ID. Add and Remove only act after Find looks for a
 * matching ID.
 */
using System;
using System.Collections;

namespace Salary.Query {
	/// <summary>
	/// QueryInstanceList 的摘要说明（多记录的访问）。
	/// </summary>
	[Serializable]
	public class QueryInstanceList:CollectionBase {
		public QueryInstanceList() {
		}

		public QueryInstance this[int index] {
			get{return (QueryInstance)List[index];}
			set{List[index] = value;}
		}

		/// <summary>
		/// A null argument throws as soon as the list has an entry, because ID is read from it.
		/// </summary>
		public int Find(QueryInstance queryinst) {
			for (int i = 0; i < List.Count; i++){
				if(queryinst.ID == ((QueryInstance)List[i]).ID)
					return i;
			}
			// When nothing matches, -1 is returned. Add and Remove rely on this value.
			return -1;
		}
		public int Add(QueryInstance queryInstance) {
			if (Find(queryInstance)<0)
				return List.Add(queryInstance);
			else return 0;
		}
		public void Remove(QueryInstance queryInstance) {
			if (Find(queryInstance)>=0)
				List.Remove(queryInstance);
		}
		public QueryInstance[] ToArray(){
			return (QueryInstance[])InnerList.ToArray(Type.GetType("Salary.Query.QueryInstance"));
		}
	
	}
}
