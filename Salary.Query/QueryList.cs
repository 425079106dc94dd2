using System;
using System.Collections;

namespace Salary.Query {
	/// <summary>
	/// QueryList 的摘要说明（多记录的访问）。
	/// </summary>
	[Serializable]
	public class QueryList:CollectionBase {
		public QueryList() {
		}

		public Query this[int index] {
			get{return (Query)List[index];}
			set{List[index] = value;}
		}

		/// <summary>
		/// A null query matches a null entry, and otherwise entries are matched by ID. When nothing
		/// matches, -1 is returned; Add, Remove and Insert all test against this value.
		/// </summary>
		public int Find(Query query) {
			for (int i = 0; i < List.Count; i++){
				if(query == null && List[i] == null)
					return i;
				else if(query == null || List[i] == null) {
					
				}
				else if(query.ID == ((Query)List[i]).ID)
					return i;
			}
			return -1;
		}
		public int Add(Query query) {
			if (Find(query)<0)
				return List.Add(query);
			else return 0;
		}
		public void Remove(Query query) {
			if (Find(query)>=0)
				List.Remove(query);
		}
		public void Insert(int index,Query query) {
			if (Find(query)<0)
				List.Insert(index,query);
		}
	
	}
}
