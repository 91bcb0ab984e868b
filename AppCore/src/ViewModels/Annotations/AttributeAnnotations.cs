/*
 * Declares three marker attributes for classes, each allowed once per class. They carry no data:
 * only their presence on a class matters.
 */
using System;

namespace AppCore.ViewModels.Annotations
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class UserRequiredAttribute : Attribute
    {
		public UserRequiredAttribute() { }
    }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public class BasketRequiredAttribute : Attribute
	{
		public BasketRequiredAttribute() { }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public class DoesNotRequireLoadingAttribute : Attribute
	{
		public DoesNotRequireLoadingAttribute() { }
	}
}
