/*
 * Steps through a fixed list of island builders, generating one island per Generate call after a
 * random horizontal gap. Virtual hooks let subclasses react before and after each island.
 */
using UnityEngine;

public class Sequence : MonoBehaviour {
	[System.Serializable]
	public class Element {
		public IslandBuilder Builder;
	}

	private Composer composer;

	public Element[] Elements;
	public int CurrentElementIndex = 0;
	public int GapMin;
	public int GapMax;
	public int InteriorGapModifier = 0;

	/// <summary>
	/// Null once the index leaves the array, which IsDone reports; Generate needs IsDone to be
	/// false.
	/// </summary>
	public Element CurrentElement
	{
		get {
			return
				(CurrentElementIndex >= 0 && CurrentElementIndex < Elements.Length)
				? Elements[CurrentElementIndex] : null;
		}
	}

	protected void Awake()
	{
		// Expects the parent object to hold a Composer.
		composer = this.transform.parent.GetComponent<Composer>();
	}

	public void Activate()
	{
		this.CurrentElementIndex = 0;
	}

	public void Deactivate()
	{

	}

	public bool IsDone()
	{
		return this.CurrentElementIndex < 0 || this.CurrentElementIndex >= Elements.Length;
	}

	public IslandBuilder.Result Generate(int y, Vector2 position)
	{
		Element el = this.CurrentElement;
		IslandBuilder builder = el.Builder;

		// Prepare an offset
		builder.AutoSurfaceYStart = y;
		// Uniform in GapMin..GapMax, plus InteriorGapModifier after the first element, at least 1.
		// Example: GapMin 2, GapMax 6, value .5, modifier -5 on element 1: 4 - 5 = -1, raised to
		// 1.
		float gap = GapMin + Random.value * (GapMax - GapMin);
		if (this.CurrentElementIndex > 0) {
			gap += InteriorGapModifier;
		}
		gap = Mathf.Max(gap, 1);

		// Notify start of generation
		this.OnWillGenerate(el);

		// Generate this element
		builder.AutoGenerateSurface();
		// Finish clears the builder, so the same element's builder can be reused.
		var res = builder.Finish(position + new Vector2(gap, 0));

		// Notify end of generation
		this.OnGenerated(res);

		// Move to next element
		++CurrentElementIndex;

		return res;
	}

	protected virtual void OnWillGenerate(Element el) {}
	protected virtual void OnGenerated(IslandBuilder.Result res) {}
}
