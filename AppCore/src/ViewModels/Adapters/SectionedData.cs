/*
 * A SectionData over plain objects with no members of its own, kept as a deprecated alias.
 */
using System;

namespace AppCore.ViewModels.Adapters
{
	[Obsolete ("Use SectionData<T> instead")]
	public class SectionedData : SectionData<object>
	{

	}
}
