/*
 * Defines four milestone contracts that need unmanned vessels: first launch, reaching space,
 * entering orbit and an altitude record. Each is offered only while its progress node is
 * incomplete. In Generate, each adds a single parameter, tags itself with the Unmanned keyword and
 * sets neither an expiry nor a deadline. Only AltitudeRecord derives its prestige and target from
 * the current altitude record and keeps state, the target altitude, which it saves and loads; the
 * others use fixed prestige and rewards. None of the four can be cancelled or declined.
 */
using System;
using System.Linq;
using UnityEngine;
using Contracts;
using Contracts.Parameters;
using FinePrint;
using FinePrint.Utilities;
using FinePrint.Contracts.Parameters;

namespace Contracts.Templates
{
    /// <summary>
    /// The target is fixed once generated, so after the record passes it, MeetRequirements rejects
    /// this contract.
    /// </summary>
    [System.Serializable]
    public class AltitudeRecord : Contract
    {
        [SerializeField]
        protected double targetAltitude;

        #region props

        public double TargetAltitude { get { return targetAltitude; } }

        #endregion

        #region requirements

        public override bool MeetRequirements()
        {
            // Record contracts stop once the space altitude node is complete, the same node that
            // ends ReachSpace offers.
            if (ProgressTracking.Instance.NodeComplete(typeof(Progress.Progress_ReachAltitude_Space).Name))
                return false;

            KSPAchievements.RecordsAltitude altitudeRecord = ProgressTracking.Instance.FindNode(typeof(KSPAchievements.RecordsAltitude).Name) as KSPAchievements.RecordsAltitude;
            // A stored target of 0 means Generate has not set one yet, so the record check applies
            // only afterwards. For example, a target of 9000 with a record of 9500 returns false.
            if (altitudeRecord != null)
                if (targetAltitude > 0 && altitudeRecord.record > targetAltitude)
                    return false;

            // A contract that is not active is rejected while any current record contract has a
            // higher target. An active contract skips this check.
            if (ContractState != State.Active)
            {
                foreach (var c in ContractSystem.Instance.GetCurrentContracts<AltitudeRecord>())
                {
                    if (c.TargetAltitude > TargetAltitude)
                        return false;
                }
            }
            return true;
        }

        #endregion

        #region generation

        protected override string GetDescription()
        {
            return TextGen.GenerateBackStories(Agent.Name, Agent.GetMindsetString(),
                "To set an altitude record", "a known likely motherlode", "a known likely motherlode", MissionSeed);
        }

        protected override string GetSynopsys()
        {
            return "Launch a vessel to a high altitude of more than " + targetAltitude.ToString("N0") + "m.";
        }

        protected override string GetTitle()
        {
            return "High Altitude " + targetAltitude + "m.";
        }

        protected override string MessageCompleted()
        {
            return "Your vessel has reached a new altitude record.  Thanks to your efforts, the Kerbals continue to learn more and more about space...";
        }

        protected override void OnLoad(ConfigNode node)
        {
            if (node.HasValue("targetAltitude"))
                targetAltitude = double.Parse(node.GetValue("targetAltitude"));
        }

        protected override void OnSave(ConfigNode node)
        {
            // Stored as text and read back with double.Parse in OnLoad. If the key is missing, the
            // field stays 0, which MeetRequirements treats as unset.
            node.AddValue("targetAltitude", targetAltitude.ToString());
        }

        protected override bool Generate()
        {
            // With no altitude record node found, the target is computed from 1000.
            double startingAltitude = 1000;

            KSPAchievements.RecordsAltitude altitudeRecord = ProgressTracking.Instance.FindNode(typeof(KSPAchievements.RecordsAltitude).Name) as KSPAchievements.RecordsAltitude;
            if (altitudeRecord != null)
                startingAltitude = altitudeRecord.record;

            // The record picks the band: below 10000 it adds 5000, below 25000 it adds 10000, and
            // the sum is rounded up to a multiple of 1000. A record of 3200 gives ceil(8200 /
            // 1000) * 1000 = 9000 (Trivial), and 15000 gives 25000 (Significant).
            if (startingAltitude < 10000)
            {
                prestige = ContractPrestige.Trivial;
                targetAltitude = (Mathf.Ceil((float)(startingAltitude + 5000) / 1000) * 1000);
            }
            else if (startingAltitude < 25000)
            {
                prestige = ContractPrestige.Significant;
                targetAltitude = (Mathf.Ceil((float)(startingAltitude + 10000) / 1000) * 1000);
            }
            else
            {
                // 80% of Kerbin's atmosphere
                prestige = ContractPrestige.Exceptional;
                targetAltitude = (Mathf.Ceil((float)(FlightGlobals.Bodies[1].maxAtmosphereAltitude * 0.8) / 1000) * 1000);

                // The Exceptional target is a fixed height, so generation fails once the record
                // exceeds it. With an atmosphere of 70000 the target is 56000.
                if (startingAltitude > targetAltitude)
                    return false;
            }

            // The parameter type is fully qualified because the enclosing class has the same
            // simple name; ReachSpace below does the same.
            AddParameter(new Contracts.Parameters.AltitudeRecord(targetAltitude));

            AddKeywordsRequired(new string[] { ContractKeywords.Unmanned });

            // Neither an offer expiry nor a completion deadline applies.
            expiryType = DeadlineType.None;
            deadlineType = DeadlineType.None;

            // Rewards scale with target / 10000, truncated to two decimals. A target of 9000 gives
            // 0.9, so funds of 900 and 4500 and reputation 18. A target of 56000 gives 5.6, so
            // 5600, 28000 and 112.
            float multiplier = Mathf.Floor((float)(targetAltitude / 10000) * 100) / 100;

            SetFunds(multiplier * 1000, multiplier * 5000);
            SetReputation(multiplier * 20);

            return true;
        }


        #endregion

        #region events

        public override bool CanBeCancelled()
        {
            return false;
        }

        public override bool CanBeDeclined()
        {
            return false;
        }

        #endregion
    }

    [System.Serializable]
    public class FirstLaunch : Contract
    {
        [SerializeField]
        protected double targetAltitude;

        #region props

        public double TargetAltitude { get { return targetAltitude; } }

        #endregion

        #region requirements

        public override bool MeetRequirements()
        {
            // Stops being offered once the launch progress node is complete.
            if (ProgressTracking.Instance.NodeComplete(typeof(Progress.Progress_Launch).Name))
                return false;

            return true;
        }

        #endregion

        #region generation

        protected override string GetDescription()
        {
            return TextGen.GenerateBackStories(Agent.Name, Agent.GetMindsetString(),
                "To launch a rocket!", "a known likely motherlode", "a known likely motherlode", MissionSeed);
        }

        protected override string GetSynopsys()
        {
            return "Launch a rocket from the Space Centre to prove we can fly.";
        }

        protected override string GetTitle()
        {
            return "First launch";
        }

        protected override string MessageCompleted()
        {
            return "Your rocket flew!  Great success, knowledge increased and all is good.";
        }

        protected override bool Generate()
        {
            prestige = ContractPrestige.Trivial;
            // Completion rests on the LaunchVessel parameter alone.
            AddParameter(new LaunchVessel());

            AddKeywordsRequired(new string[] { ContractKeywords.Unmanned });

            expiryType = DeadlineType.None;
            deadlineType = DeadlineType.None;

            SetFunds(2000, 5000);
            SetReputation(10);

            SetScience(5);

            return true;
        }
        #endregion

        #region events

        public override bool CanBeCancelled()
        {
            return false;
        }

        public override bool CanBeDeclined()
        {
            return false;
        }

        #endregion
    }

    [System.Serializable]
    public class OrbitKerbin : Contract
    {
        #region requirements

        public override bool MeetRequirements()
        {
            // Uses the same two-name node check as RescueKerbal but inverted: this is offered
            // until that orbit node is complete, and the rescue only after it.
            if (ProgressTracking.Instance.NodeComplete(typeof(Progress.Progress_Orbit_Sun).Name, typeof(Progress.Progress_Orbit_Kerbin).Name))
                return false;

            return true;
        }

        #endregion

        #region generation

        protected override string GetDescription()
        {
            return TextGen.GenerateBackStories(Agent.Name, Agent.GetMindsetString(), "To send a rocket to space",
                "To send a rocket to space", "a known likely motherlode", MissionSeed);
        }

        protected override string GetSynopsys()
        {
            return "Launch an unmanned vessel and reach an orbit of Kerbin.";
        }

        protected override string GetTitle()
        {
            return "Orbit Kerbin";
        }

        protected override string MessageCompleted()
        {
            return "Your vessel has successfully entered orbit around Kerbin.";
        }

        protected override string GetNotes()
        {
            return "An orbit is an elliptical path around a celestial body. Getting into orbit is the first step to most spaceflight missions.";
        }

        protected override bool Generate()
        {
            prestige = ContractPrestige.Exceptional;
            // The orbit parameter is tied to the body at index 1 of FlightGlobals.Bodies.
            AddParameter(new EnterOrbit(FlightGlobals.Bodies[1]));

            AddKeywordsRequired(new string[] { ContractKeywords.Unmanned });

            expiryType = DeadlineType.None;
            deadlineType = DeadlineType.None;

            SetFunds(12500f, 50000f);
            SetReputation(75f);
            SetScience(20f);

            return true;
        }
        #endregion

        #region events

        public override bool CanBeCancelled()
        {
            return false;
        }

        public override bool CanBeDeclined()
        {
            return false;
        }

        #endregion
    }

    [System.Serializable]
    public class ReachSpace : Contract
    {
        #region requirements

        public override bool MeetRequirements()
        {
            // Offered until the space altitude node is complete, the same node that ends
            // AltitudeRecord offers.
            if (ProgressTracking.Instance.NodeComplete(typeof(Progress.Progress_ReachAltitude_Space).Name))
                return false;

            return true;
        }

        #endregion

        #region generation

        protected override string GetDescription()
        {
            return TextGen.GenerateBackStories(Agent.Name, Agent.GetMindsetString(), "To reach space",
                "To reach space", "a known likely motherlode", MissionSeed);
        }

        protected override string GetSynopsys()
        {
            return "Launch an unmanned vessel and attain an altitude of more than 70km.";
        }

        protected override string GetTitle()
        {
            return "Reach space";
        }

        protected override string MessageCompleted()
        {
            return "Your vessel has successfully reached space!";
        }

        protected override bool Generate()
        {
            prestige = ContractPrestige.Exceptional;
            AddParameter(new Contracts.Parameters.ReachSpace());

            AddKeywordsRequired(new string[] { ContractKeywords.Unmanned });

            expiryType = DeadlineType.None;
            deadlineType = DeadlineType.None;

            SetFunds(8000f, 25000f);
            SetReputation(50f);
            SetScience(10f);

            return true;
        }
        #endregion

        #region events

        public override bool CanBeCancelled()
        {
            return false;
        }

        public override bool CanBeDeclined()
        {
            return false;
        }

        #endregion
    }
}
