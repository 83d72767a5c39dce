/*
 * Builds and runs a rescue contract. Generate picks a target body by prestige, creates an unowned
 * kerbal, and adds a boarding parameter and a recovery parameter with rewards and deadlines. Only
 * on acceptance is the kerbal handed to both parameters and placed in a one-part EVA vessel on an
 * orbit around the target body. If the offer fails, is withdrawn, is declined or expires, the
 * kerbal is removed from the roster again. The target body and the kerbal's name are the saved
 * state, and completing the recovery parameter completes the contract.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Contracts;
using Contracts.Parameters;
using FinePrint;
using FinePrint.Utilities;
using FinePrint.Contracts.Parameters;

namespace Contracts.Templates
{
    [System.Serializable]
    public class RescueKerbal : Contract
    {
        [SerializeField]
        protected CelestialBody targetBody;

        /// <summary>
        /// Set in Generate and in OnLoad. Every text method and event handler reads its name, so it
        /// must be set before any of them runs.
        /// </summary>
        ProtoCrewMember crewMember;


        #region props

        public CelestialBody TargetBody { get { return targetBody; } }

        #endregion

        #region requirements

        public override bool MeetRequirements()
        {
            // Offered only once the orbit progress node named by these two types is complete.
            // OrbitKerbin makes the same call with the opposite result, so at most one of the two
            // passes its requirements at a time.
            if (!ProgressTracking.Instance.NodeComplete(typeof(Progress.Progress_Orbit_Sun).Name, typeof(Progress.Progress_Orbit_Kerbin).Name))
                return false;

            //Rescue missions are too dificult without orbits
            if (GameVariables.Instance.GetOrbitDisplayMode(ScenarioUpgradeableFacilities.GetFacilityLevel(SpaceCenterFacility.TrackingStation)) < GameVariables.OrbitDisplayMode.AllOrbits)
                return false;

            return true;
        }

        #endregion

        #region generation

        protected override string GetDescription()
        {
            return TextGen.GenerateBackStories(Agent.Name, Agent.GetMindsetString(),
                crewMember.name, "a prospectors claim", "a known likely motherlode", MissionSeed);
        }

        protected override string GetSynopsys()
        {
            if (Prestige == ContractPrestige.Significant)
                return "Rescue " + crewMember.name + " stranded in orbit around " + targetBody.GetName() +" and return them to " + Planetarium.fetch.Home.theName + ".";

            return "Rescue " + crewMember.name + " stranded on the surface of " + targetBody.theName + " and return them safely to " + Planetarium.fetch.Home.theName + ".";
        }

        protected override string GetTitle()
        {
            return "Rescue " + crewMember.name + " from " + targetBody.theName + ".";
        }

        protected override string MessageCompleted()
        {
            return "Good news! " + crewMember.name + " has been rescued.  Thanks to the efforts of our team we think we will be able to keep " + crewMember.name + " safe from harm until we return to resume operations. Once more, the company is thankful for your efforts.";
        }

        protected override string MessageFailed()
        {
            return crewMember.name + " is stranded at the mercy of bad fortune.";
        }

        protected override string MessageCancelled()
        {
            return "We have taken matters into our own hands and so you no longer need to retrieve " + crewMember.name + ".";
        }

        protected override string MessageDeadlineExpired()
        {
            return "The limited time specified to rescue " + crewMember.name + " has expired.  Finding another way out on their own is now their only hope for survival.";
        }


        protected override void OnLoad(ConfigNode node)
        {
            // The body is saved as its flightGlobalsIndex and looked up by position, so the bodies
            // list must have the same order as when it was saved.
            if (node.HasValue("targetBody"))
                targetBody = FlightGlobals.fetch.bodies[int.Parse(node.GetValue("targetBody"))];

            if (node.HasValue("crewMember"))
                crewMember = HighLogic.CurrentGame.CrewRoster[node.GetValue("crewMember")];
        }

        protected override void OnSave(ConfigNode node)
        {
            node.AddValue("targetBody", targetBody.flightGlobalsIndex);
            node.AddValue("crewMember", crewMember.name);
        }

        protected override bool Generate()
        {
            // Fails before any kerbal is created when the count of current rescue contracts has
            // reached the configured maximum.
            if (ContractSystem.Instance.GetCurrentContracts<RescueKerbal>().Count() >= ContractDefs.Rescue.MaximumExistent)
                return false;

            // Only Significant and Exceptional prestige can generate. Significant always targets
            // the body at index 1 of FlightGlobals.Bodies, and any other prestige returns false.
            if (prestige == ContractPrestige.Significant)
            {
                targetBody = FlightGlobals.Bodies[1];
            }
            else if (prestige == ContractPrestige.Exceptional)
            {
                List<CelestialBody> bodyList = GetBodies(typeof(Progress.Progress_Orbit_Kerbin).Name);

                // Exclude the sun and the home world.
                bodyList.Remove(Planetarium.fetch.Sun);
                bodyList.Remove(Planetarium.fetch.Home);
                if (bodyList.Count == 0)
                    return false;

                // Random.Range with int arguments excludes the upper bound, so the index runs from
                // 0 to Count - 1. With three candidates it yields 0, 1 or 2.
                targetBody = bodyList[UnityEngine.Random.Range(0, bodyList.Count)];
                if (targetBody == null)
                    targetBody = PSystemManager.Instance.localBodies[1];
            }
            else
                return false;

            // The kerbal is created unowned and marked Assigned with no seat. The four removal
            // handlers below delete it again if the offer never becomes active.
            crewMember = HighLogic.CurrentGame.CrewRoster.GetNewKerbal(ProtoCrewMember.KerbalType.Unowned);
            crewMember.rosterStatus = ProtoCrewMember.RosterStatus.Assigned;
            crewMember.seat = null;
            crewMember.seatIdx = -1;


            // The IDs "BoardAnyKerbal" and "RecoverKerbal" are the ones OnParameterStateChange
            // matches. Renaming either stops its message or the contract's completion.
            BoardAnyVessel board = (BoardAnyVessel) AddParameter(new BoardAnyVessel("Board the " + crewMember.name + "'s vessel", BoardAnyVessel.CompleteCondition.All, BoardAnyVessel.CompleteCondition.Any), "BoardAnyKerbal");
            
            board.SetFunds(5000f, targetBody);
            board.SetReputation(10f, targetBody);

            AddParameter(new RecoverKerbal("Transport " + crewMember.name, RecoverKerbal.CompleteCondition.All, RecoverKerbal.CompleteCondition.All), "RecoverKerbal");


            // Expiry, deadline and the contract-level rewards all come from ContractDefs.Rescue,
            // and all but the expiry are also given the target body.
            SetExpiry(ContractDefs.Rescue.Expire.MinimumExpireDays, ContractDefs.Rescue.Expire.MaximumExpireDays);
            SetDeadlineDays(ContractDefs.Rescue.Expire.DeadlineDays, targetBody);
            SetFunds(ContractDefs.Rescue.Funds.BaseAdvance, ContractDefs.Rescue.Funds.BaseReward, ContractDefs.Rescue.Funds.BaseFailure, targetBody);
            SetReputation(ContractDefs.Rescue.Reputation.BaseReward, ContractDefs.Rescue.Reputation.BaseFailure, targetBody);
            SetScience(ContractDefs.Rescue.Science.BaseReward, targetBody);

            return true;
        }


        #endregion

        #region events

        protected override void OnAccepted()
        {
            uint missionFlightControlledPartId = ShipConstruction.GetUniqueFlightID(HighLogic.CurrentGame.flightState);

            // The kerbal is added to both parameters here, on acceptance, not in Generate.
            BoardAnyVessel boardAnyVessel = GetParameter<BoardAnyVessel>();
            boardAnyVessel.AddKerbal(crewMember.name);

            RecoverKerbal recoverKerbal = GetParameter<RecoverKerbal>();
            recoverKerbal.AddKerbal(crewMember.name);

            Orbit orbit;
            // Significant rescues get a random orbit in a band above the atmosphere. All others
            // get a TUNDRA orbit seeded by MissionSeed, so the same contract always yields the
            // same orbit.
            if (Prestige == ContractPrestige.Significant)
            {
                // Both bounds are radii from the body's centre, each the larger of a fraction of
                // the radius and a multiple of the atmosphere height above the surface. For radius
                // 600000 and atmosphere 70000: min = max(690000, 677000) = 690000 and max =
                // max(720000, 687500) = 720000.
                double minAltitude = Math.Max(targetBody.Radius + (targetBody.Radius * 0.15), targetBody.Radius + (targetBody.maxAtmosphereAltitude * 1.1));
                double maxAltitude = Math.Max(targetBody.Radius + (targetBody.Radius * 0.2), targetBody.Radius + (targetBody.maxAtmosphereAltitude * 1.25));

                orbit = Orbit.CreateRandomOrbitAround(targetBody, minAltitude, maxAltitude);
            }
            else
                orbit = CelestialUtilities.GenerateOrbit(OrbitType.TUNDRA, MissionSeed, targetBody, ContractDefs.Rescue.HighOrbitDifficulty, 0);

            ConfigNode[] parts = new ConfigNode[]
            {
                ProtoVessel.CreatePartNode("mk1pod.v2", missionFlightControlledPartId, new ProtoCrewMember[]
                {
                    crewMember
                })
            };
            ConfigNode[] situations = new ConfigNode[]
            {
                ProtoVessel.CreateDiscoveryNode(DiscoveryLevels.Unowned, UntrackedObjectClass.A, TimeDeadline * 2, TimeDeadline * 2)
            };
            ConfigNode node = ProtoVessel.CreateVesselNode(crewMember.name, VesselType.EVA, orbit, 0, parts, situations);

            HighLogic.CurrentGame.AddVessel(node);
        }

        protected override void OnGenerateFailed()
        {
            // Deletes the kerbal made in Generate, so an offer that never becomes active leaves no
            // extra roster entry. The withdrawn, declined and offer-expired handlers do the same.
            // When Generate fails before a kerbal is made there is none to delete.
            if (crewMember != null)
                HighLogic.CurrentGame.CrewRoster.Remove(crewMember.name);
        }

        protected override void OnWithdrawn()
        {
            HighLogic.CurrentGame.CrewRoster.Remove(crewMember.name);
        }

        protected override void OnDeclined()
        {
            HighLogic.CurrentGame.CrewRoster.Remove(crewMember.name);
        }

        protected override void OnOfferExpired()
        {
            HighLogic.CurrentGame.CrewRoster.Remove(crewMember.name);
        }

        protected override void OnParameterStateChange(ContractParameter p)
        {
            if (p.State == ParameterState.Complete)
            {
                crewMember.type = ProtoCrewMember.KerbalType.Crew;

                if (p.ID == "BoardAnyKerbal")
                    SendStateMessage(crewMember.name + " has been located", crewMember.name + " has been located and rescue ships are inbound.  Follow the course they set...", MessageSystemButton.MessageButtonColor.GREEN, MessageSystemButton.ButtonIcons.MESSAGE);

                // Completing the recovery parameter completes the whole contract, while boarding
                // only sends a message. Either completion turns the kerbal into regular crew.
                if (p.ID == "RecoverKerbal")
                {
                    Complete();
                }

            }
            base.OnParameterStateChange(p);
        }

        protected override string GetHashString()
        {
            // The hash depends only on the target body's name, so two rescues at the same body
            // give the same string.
            return targetBody.name;
        }

        #endregion

    }
}
