namespace IDEA.CommonModels
{
	/// <summary>
	/// A tracked element with its change state and its original values (null for a new element).
	/// </summary>
	public class ElementTracker<TEntity>
		where TEntity : class
	{
		public TEntity Element { get; }

		public ElementState State { get; }

		public TEntity OriginalElement { get; }

		public ElementTracker(TEntity element, ElementState state, TEntity originalElement)
		{
			Element = element;
			State = state;
			OriginalElement = originalElement;
		}
	}
}
