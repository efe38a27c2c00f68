/*
 * Picks one of its sequences uniformly at random; Sequences must be non-empty.
 */
using System;
using UnityEngine;

public class SequenceTable : MonoBehaviour {
	public Sequence[] Sequences;

	public Sequence GetRandomSequence()
	{
		return Sequences[UnityEngine.Random.Range(0, Sequences.Length)];
	}
}
