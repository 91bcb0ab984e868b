/*
 * A customer's membership in a loyalty scheme: id, description, membership number, current balance
 * and rewards.
 */
using System.Collections.Generic;


namespace MibeRex.Entities
{
	public class LoyaltyMembership
	{
		public long Id { get; set; }
		public string Description { get; set; }
		public string MembershipNumber { get; set; }
		public LoyaltyBalance Balance { get; set; }
		public IList<LoyaltyReward> Rewards { get; set; }
	}
}
