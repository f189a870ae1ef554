/*
 * Pops one item from a stack in the data context and stores it under the output key, failing on a
 * missing or empty stack.
 */
using System;
using System.Collections.Generic;
using BehaviourTree;


public class PopFromStackAction<T> : Node {

	private string inStack;
	private string outObject;

	public PopFromStackAction(string inStack, string outObject) {
		this.inStack = inStack;
		this.outObject = outObject;
	}

	protected override Result run(float deltaTime, DataContext dataContext) {

		// The stack is read on every run, not cached, so a replaced stack is picked up at once.
		Stack<T> stack = dataContext.get<Stack<T>>(inStack);

		if (stack == null || stack.Count <= 0){
			return Result.FAILED;
		}

		dataContext.set(outObject, stack.Pop());
		return Result.SUCCESS;
	}
}
