/*
 * Holds QueryExecutorInstance objects and behaves as one query object. Execute runs every instance
 * over the same row range and keeps their non-null results. PurviewLack merges the instances'
 * lists into a cached array. _RuntimeInfo comes from the first instance.
 */
using System;
using System.Collections;

namespace Salary.Query {
	/// <summary>
	/// 执行器数组类
	/// </summary>
	[Serializable]
	public class QueryExecutorInstanceList:CollectionBase,IQueryObject {
		public QueryExecutorInstanceList() {
		}

		public QueryExecutorInstance this[int index] {
			get{return (QueryExecutorInstance)List[index];}
			set{List[index] = value;}
		}

		public int Find(QueryExecutorInstance queryinst) {
			return List.IndexOf(queryinst);
		}

		/// <summary>
		/// Returns the new index, or 0 when List.IndexOf already finds the instance.
		/// </summary>
		public int Add(QueryExecutorInstance queryExecutorInstance) {
			if (Find(queryExecutorInstance) < 0)
				return List.Add(queryExecutorInstance);
			else return 0;
		}
		public void Remove(QueryExecutorInstance queryExecutorInstance) {
			if (Find(queryExecutorInstance)>=0)
				List.Remove(queryExecutorInstance);
		}

		public QueryExecutorInstance[] ToArray(){
			return (QueryExecutorInstance[])InnerList.ToArray(Type.GetType("Salary.Query.QueryExecutorInstance"));
		}
		
		#region IQueryObject 成员

		/// <summary>
		/// Resets the cached PurviewLack so the next read reflects this run's instances.
		/// </summary>
		public QueryResultCollection Execute(Salary.Common.Context.Context context,int from,int to) {
			_PurviewLack = null;
			QueryResultCollection result = new QueryResultCollection();
			for (int i=0;i<Count;i++) {
				QueryResult res = this[i].ExecuteSingle(context,from,to);
				if (res!=null)
					result.AddItem(res);
			}
			return result;
		}

		private string[] _PurviewLack;
		public string[] PurviewLack {
			get {
				// Built on first read after construction or Execute; instances with a null or
				// empty list add nothing.
				if (_PurviewLack == null) {
					ArrayList purviewlack = new ArrayList();
					for (int i=0;i<Count;i++) {
						if (this[i].PurviewLack!=null && this[i].PurviewLack.Length > 0) {
							purviewlack.AddRange(this[i].PurviewLack);
						}
					}
					_PurviewLack = (string[])purviewlack.ToArray(typeof(string));
				}
				return _PurviewLack;
			}
		}

		#endregion
		#region IQueryObject 成员



		/// <summary>
		/// Null when the list is empty.
		/// </summary>
		public Salary.DataAccess.RuntimeInfo _RuntimeInfo {
			get {
				if (Count > 0) 
					return this[0]._RuntimeInfo;
				else  
					return null;
			}
		}

		#endregion
	}
}
