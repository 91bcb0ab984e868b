/*
 * A login option: its display name, provider identifier and provider type.
 */
using System.Runtime.Serialization;

namespace MibeRex.Entities
{
	[DataContract]
	public class LoginProvider
	{
		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public LoginProviderSlug Provider { get; set; }

		[DataMember]
		public LoginProviderType Type { get; set; }
	}
}
