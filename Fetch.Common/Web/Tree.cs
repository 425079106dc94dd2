/*
 * Models one level of an in-memory tree as an ArrayList of TreeNode. Each node's Branch is another
 * Tree whose Root points back to that node. Nodes are created through BlankTreeNode, which also
 * sets their Container. RemoveNode and Delete keep Container, Branch and Root consistent, and they
 * turn an emptied child level back into a null Branch.
 */
using System;
using System.Collections;

namespace Fetch.Common
{
	/// <summary>
	/// 内存中的树：一层节点的集合，也是TreeView的数据源.
	/// 顶层集合的Root为null，下级集合的Root为拥有它的节点.
	/// </summary>
	public class Tree : ArrayList
	{
		private string _KeyField;
		private TreeNode _Root;

		/// <summary>
		/// 建一棵空树，keyField为节点中作为关键值的字段
		/// </summary>
		public Tree(string keyField)
		{
			_KeyField = keyField;
		}

		internal Tree(string keyField, TreeNode root)
		{
			_KeyField = keyField;
			_Root = root;
		}

		public new TreeNode this[int index]
		{
			get { return (TreeNode)base[index]; }
		}

		/// <summary>
		/// 拥有本集合的节点，顶层为null
		/// </summary>
		public TreeNode Root
		{
			get { return _Root; }
		}

		/// <summary>
		/// 在本集合及所有下级中按关键值查找节点，找不到返回null
		/// </summary>
		public TreeNode HasChild(string key)
		{
			foreach (TreeNode n in this)
			{
				// Keys are compared as strings, and Convert.ToString turns a missing key into "",
				// so such a node matches the key "". The search is depth-first, so a node's whole
				// subtree is searched before its next sibling.
				if (Convert.ToString(n.KEY()) == key)
					return n;
				if (n.Branch != null)
				{
					TreeNode c = n.Branch.HasChild(key);
					if (c != null)
						return c;
				}
			}
			return null;
		}

		/// <summary>
		/// 在位置sort处加一个空节点
		/// </summary>
		public TreeNode BlankTreeNode(int sort)
		{
			TreeNode n = new TreeNode(_KeyField);
			Insert(sort, n);
			n.SetContainer(this);
			return n;
		}

		/// <summary>
		/// 从本集合中摘下节点．keepChildren为true时，其下级节点留在树中，顶替它的位置；
		/// 为false时，下级随节点一起摘下．节点不在本集合中返回false
		/// </summary>
		public bool RemoveNode(TreeNode node, bool keepChildren)
		{
			int pos = IndexOf(node);
			if (pos < 0)
				return false;

			RemoveAt(pos);
			if (keepChildren && node.Branch != null)
			{
				foreach (TreeNode c in node.Branch)
					c.SetContainer(this);
				// Children are spliced in at the removed node's position in their old order. For
				// example, removing B from [A,B,C] when B has children [x,y] gives [A,x,y,C].
				InsertRange(pos, node.Branch);
				node.SetBranch(null);
			}
			node.SetContainer(null);
			// 没有下级时Branch为null
			if (Count == 0 && _Root != null)
				_Root.SetBranch(null);
			return true;
		}

		/// <summary>
		/// 删除本集合的全部节点
		/// </summary>
		public void Delete()
		{
			// Deleting from the end keeps the indexes valid. Each node's Delete removes it from
			// this list, so the loop ends at zero.
			while (Count > 0)
				this[Count - 1].Delete();
		}
	}
}
