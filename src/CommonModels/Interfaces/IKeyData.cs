namespace IDEA.CommonModels.Interfaces
{
	/// <summary>
	/// An item identified by an integer key.
	/// </summary>
	public interface IKeyData
	{
		int Id { get; }
	}
}
