/*
 * Reward points summary: the current balance as an int and its amount as text, plus a history
 * list, empty at first, whose entries record points, a balance, a message and a time.
 */
using System;
using System.Collections.Generic;

namespace fenveVan.Models
{
    public class GetRewardPointsModel
    {
        public GetRewardPointsModel()
        {
            RewardPoints = new List<RewardPointsModel>();
        }
        public int RewardPointsBalance { get; set; }
        public string RewardPointsAmount { get; set; }
        public IList<RewardPointsModel> RewardPoints { get; set; }

        public class RewardPointsModel
        {
            public int Points { get; set; }
            public int PointsBalance { get; set; }
            public string Message { get; set; }
            public DateTime CreatedOn { get; set; }
        }
    }
}
