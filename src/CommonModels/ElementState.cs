namespace IDEA.CommonModels
{
	/// <summary>
	/// The change state of a tracked element.
	/// </summary>
	public enum ElementState
	{
		New,
		Modified,
		Deleted,
		Unchanged,
	}
}
