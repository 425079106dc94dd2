/*
 * Stores one tree node's field values in a Hashtable keyed by field name. The key field is fixed
 * when the node is created and is passed to every child level it creates. Container is the list
 * holding the node and Branch is the list of its children. Tree and TreeNode update these links
 * together through the internal setters.
 */
using System;
using System.Collections;

namespace Fetch.Common
{
	/// <summary>
	/// 树的一个节点，字段值按名存取.
	/// </summary>
	public class TreeNode
	{
		private string _KeyField;
		private Hashtable _Values = new Hashtable();
		private Tree _Container;
		private Tree _Branch;

		internal TreeNode(string keyField)
		{
			_KeyField = keyField;
		}

		/// <summary>
		/// 字段值，没有的字段为null
		/// </summary>
		public object this[string field]
		{
			get { return _Values[field]; }
			set { _Values[field] = value; }
		}

		/// <summary>
		/// 关键值
		/// </summary>
		public object KEY()
		{
			return this[_KeyField];
		}

		/// <summary>
		/// 所在的集合
		/// </summary>
		public Tree Container
		{
			get { return _Container; }
		}

		/// <summary>
		/// 下级集合，没有下级为null
		/// </summary>
		public Tree Branch
		{
			get { return _Branch; }
		}

		/// <summary>
		/// 在所在集合中的位置
		/// </summary>
		public int Sort
		{
			// A detached node reports 0, the same value as a node in the first position.
			get { return _Container == null ? 0 : _Container.IndexOf(this); }
		}

		internal void SetContainer(Tree container)
		{
			_Container = container;
		}

		internal void SetBranch(Tree branch)
		{
			_Branch = branch;
		}

		/// <summary>
		/// 在下级的位置sort处加一个空节点
		/// </summary>
		public TreeNode BlankTreeNode(int sort)
		{
			if (_Branch == null)
				_Branch = new Tree(_KeyField, this);
			return _Branch.BlankTreeNode(sort);
		}

		/// <summary>
		/// 移到target下，作为其最后一个下级．target为自己或自己的下级时不能移动，返回null
		/// </summary>
		public TreeNode Move(TreeNode target)
		{
			if (target == null || _Container == null)
				return null;
			// Walks from target up through each level's Root to the top. Meeting this node on the
			// way means target is this node or lies inside its subtree, and moving it there would
			// create a cycle.
			for (TreeNode n = target; n != null; n = n.Container == null ? null : n.Container.Root)
			{
				if (n == this)
					return null;
			}

			// Removing first can set the old parent's Branch to null if that level empties. The
			// node keeps its own Branch, so its whole subtree moves with it.
			_Container.RemoveNode(this, false);
			if (target._Branch == null)
				target._Branch = new Tree(_KeyField, target);
			// The node is added directly rather than through BlankTreeNode, so Container must be
			// set by hand on the next line.
			target._Branch.Add(this);
			_Container = target._Branch;
			return this;
		}

		/// <summary>
		/// 删除节点及其下级
		/// </summary>
		public void Delete()
		{
			if (_Container != null)
				_Container.RemoveNode(this, false);
			if (_Branch != null)
				_Branch.Delete();
			_Branch = null;
		}
	}
}
