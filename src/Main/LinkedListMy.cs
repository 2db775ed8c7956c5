/*
 * Intrusive singly linked list: each node stores its own Next link, so a node can sit in only one
 * list at a time, and the list keeps head, tail and a separate count. Add appends at the tail,
 * AppendFirst prepends, Remove and Contains walk from the head, and TakeFirst pops the head for
 * queue use. Clear and ClearAndCopyDataTo reset every node's Next so the nodes can be added again
 * later.
 */
using UnityEngine;
using System.Collections.Generic;

public class LinkedListMyNode
{
	public LinkedListMyNode Next { get; set; }
}

public class LinkedListMy<T> where T:LinkedListMyNode
{
	internal LinkedListMyNode head;
	LinkedListMyNode tail;
	int count;
	internal T firstItem{get{ return head as T;}}

	public void Add(LinkedListMyNode linkedListMyNode)
	{
		// A non-null Next means the node is still linked elsewhere, so it is logged and detached
		// first; otherwise appending it would splice in a foreign chain.
		if (linkedListMyNode.Next != null) 
		{
			Debug.LogError("LinkedListMy Add fail, already have Next");
			linkedListMyNode.Next = null;
		}

		if (head==null) 
		{
			head = linkedListMyNode;
		}
		else
		{
			tail.Next = linkedListMyNode;
		}
		tail = linkedListMyNode;
		count++;
	}

	public bool Remove(LinkedListMyNode data) 
	{
		LinkedListMyNode current = head;

		LinkedListMyNode prev = null;
		while (current != null) {
			if (current == data) {
				if (prev != null) {

					prev.Next = current.Next;

					// When the last node is removed, tail moves back to its predecessor so later
					// Add calls link from the right node.
					if (current.Next == null) {
						tail = prev;
					}
				} else {

					head = head.Next;

					if (head == null) {
						tail = null;
					}
				}
				data.Next = null;

				count--;
				return true;
			}
			prev = current;
			current = current.Next;
		}
		return false;
	}

	public T TakeFirst()
	{
		LinkedListMyNode r = head;
		if (r!=null) 
		{
			Remove (r);
		}

		return r as T;
	}

	public int Count{get{ return count;}}

	public bool IsEmpty{get{ return count == 0;}}
	public bool NotEmpty{get{ return count > 0;}}

	public void Clear()
	{
		LinkedListMyNode d = head;
		while (d != null) 
		{
			LinkedListMyNode b = d;
			d = d.Next;
			b.Next = null;
		}

		head = null;
		tail = null;
		count = 0;
	}

	public void ClearAndCopyDataTo(LinkedListMy<T> to)
	{		
		if (to == null) 
		{
			Clear ();
			return;
		}

		LinkedListMyNode current = head;

		while (current != null) 
		{
			LinkedListMyNode b = current;
			current = current.Next;
			b.Next = null;

			to.Add (b);
		}

		head = null;
		tail = null;
		count = 0;
	}

	public bool Contains(LinkedListMyNode data)
	{	
		LinkedListMyNode current = head;

		while (current != null) {
			if (current == data) {
				return true;
			}
			current = current.Next;
		}

		return false;
	}

	public void AppendFirst(LinkedListMyNode linkedListMyNode)
	{
		linkedListMyNode.Next = head;
		head = linkedListMyNode;

		if (count==0) 
		{
			tail = head;
		}

		count++;
	}

	internal List<T> ToList()
	{
		List<T> r = new List<T> (count);
		for (T i = firstItem; i!=null; i=i.Next as T) 
		{
			r.Add (i);
		}

		return r;
	}
}
