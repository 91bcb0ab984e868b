/*
 * A loyalty scheme's id, name, label and membership.
 */
namespace MibeRex.Entities
{
	public class LoyaltyScheme
	{
		public long Id { get; set; }
		public string Name { get; set; }
		public string Label { get; set; }
		public LoyaltyMembership Membership { get; set; }
	}
}
