/*
 * Defines an attribute that can be applied repeatedly to classes, structs or interfaces, is not
 * inherited, and stores a type name. A null name is rejected.
 */
using System;

namespace System.Runtime.CompilerServices
{
	[AttributeUsage(AttributeTargets.Class |
	                AttributeTargets.Struct |
	                AttributeTargets.Interface,
	                AllowMultiple = true, Inherited = false)]
	sealed class TypeDependencyAttribute : Attribute
	{
		private string typeName;

		public TypeDependencyAttribute(string typeName)
		{
			if (typeName == null) throw new ArgumentNullException("typeName");
			this.typeName = typeName;
		}
	}
}
