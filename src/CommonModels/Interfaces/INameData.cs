namespace IDEA.CommonModels.Interfaces
{
	/// <summary>
	/// An item with a name.
	/// </summary>
	public interface INameData
	{
		string Name { get; set; }
	}
}
