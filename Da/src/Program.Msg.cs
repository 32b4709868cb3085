/*
 * Declares the serializable Msg type, whose instances carry an integer case tag.
 */
#nullable enable
namespace Da
{
using System;
using System.Collections;

	public static partial class Program
	{
		[Serializable]
		public partial class Msg : IEquatable<Msg>, IStructuralEquatable
		{
			internal readonly int _tag;
		}
	}
}
