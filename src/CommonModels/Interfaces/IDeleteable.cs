namespace IDEA.CommonModels.Interfaces
{
	/// <summary>
	/// An item that can be marked as deleted without being removed.
	/// </summary>
	public interface IDeleteable
	{
		bool IsDeleted { get; }
	}
}
