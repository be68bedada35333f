using IDEA.CommonModels.Interfaces;

using System;
using System.Collections.Generic;
using System.Linq;

namespace IDEA.CommonModels
{
	public static class NameDataExtensions
	{
		/// <summary>
		/// Keeps the element's name when no item of the set has it; otherwise gives the element the
		/// first free of "Name (2)", "Name (3)", ... Names compare ignoring case.
		/// </summary>
		public static void SetValidName<TNameData>(this IEnumerable<TNameData> set, TNameData element)
			where TNameData : INameData
		{
			var names = new HashSet<string>(set.Select(e => e.Name), StringComparer.OrdinalIgnoreCase);
			if (!names.Contains(element.Name))
				return;

			string baseName = element.Name;
			int suffix = 2;
			while (names.Contains($"{baseName} ({suffix})"))
				suffix++;

			element.Name = $"{baseName} ({suffix})";
		}
	}
}
