/*
 * Keeps game states in an ArrayList used as a stack, with the top at the last index; pop and top
 * cast items back to URStateBasic.
 */
using System.Collections;
using UnityEngine;

class CStack
{
	private ArrayList _stack;
	public CStack()
	{
		_stack = new ArrayList();
	}
	
	public void push(object o_)
	{
		_stack.Add(o_);
	}
	
	public URStateBasic pop()
	{
		URStateBasic tmp = (URStateBasic)_stack[_stack.Count-1];
		_stack.RemoveAt(_stack.Count-1);
		return tmp;
	}

	public URStateBasic top()
	{
		return (URStateBasic)_stack[_stack.Count-1];
	}
	
	/**
	 * remove top item without regard to 
	 * correct reference counting
	 */
	public void removeTop()
	{
		// Never removes the last remaining item, so the stack keeps its bottom entry.
		if(_stack.Count > 1)
			_stack.RemoveAt(_stack.Count-1);
	}
	
	public bool empty()
	{
		return _stack.Count == 0;
	}
	
	public int height()
	{
		return _stack.Count;
	}
}
