/*
 * One loyalty reward tied to a membership id, with its label, type, optional value, item list,
 * applied flag and display details.
 */
using System.Collections.Generic;

namespace MibeRex.Entities
{
	public class LoyaltyReward
	{
		public long MembershipId { get; set; }
		public string Reference { get; set; }
		public string Label { get; set; }
		public string Type { get; set; }
		public decimal? Value { get; set; }
		public IList<int> Items { get; set; }
		public bool Applied { get; set; }
		public long? RewardId { get; set; }
		public string Description { get; set; }
		public string ImageUrl { get; set; }
		/// <summary>
		/// Nullable, so it can be absent when no duration is supplied.
		/// </summary>
		public int? ValidMinutes { get; set; }
		public string FinePrint { get; set; }
		public bool AvailableOnline { get; set; }
		public bool AvailableOffline { get; set; }
		public float? QuantityAvailable { get; set; }
	}
}
