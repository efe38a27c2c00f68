/*
 * Serializable node of a singly linked path: position, next node, and how to move on to it.
 */
using UnityEngine;
using System;

[Serializable()]
public class PathingNode
{
	public Vector2 LocalPosition;
	public Vector2 Position;
	public PathingNode Next;
	public Transitions Transition;

	public enum Transitions
	{
		Walk = 0,
		Jump = 1,
	}
}
