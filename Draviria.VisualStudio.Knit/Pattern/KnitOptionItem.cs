using System;
using System.Xml.Serialization;

namespace Draviria.VisualStudio.Knit.Pattern
{
	/// <summary>
	/// Can be used to provide label/value pair that are of the same type as a <see cref="KnitProperty"/> with a <see cref="KnitOption"/>.
	/// </summary>
	[Serializable]
	public class KnitOptionItem : KnitProperty
	{
	}
}
