/*
 * The stored entity of the example: an integer key, a required name and a deletion flag.
 */
using IDEA.CommonModels.Interfaces;

using System.ComponentModel.DataAnnotations;

namespace IDEA.Databases.Example
{
	public class Item : IKeyData, INameData, IDeleteable
	{
		public int Id { get; set; }

		[Required]
		public string Name { get; set; }

		public bool IsDeleted { get; set; }
	}
}
