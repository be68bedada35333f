namespace IDEA.CommonModels.Interfaces
{
	/// <summary>
	/// Marks a data context.
	/// </summary>
	public interface IBasicContext
	{
	}
}
