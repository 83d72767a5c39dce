/*
 * Tests of the rescue contract's jobs, driven through the host stand-in's calls as the example
 * drives them: offer, acceptance, lapse, progress, save and load, then the rules they rest on.
 */
using System.Collections.Generic;
using Contracts;
using Contracts.Templates;
using FinePrint;
using FinePrint.Contracts.Parameters;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class RescueKerbalTests
{
    /// <summary>
    /// Builds the state the rescue offers rely on: a fresh game with the Sun and Kerbin orbit nodes
    /// complete, and then, for each name given, that body recorded as reached on the Kerbin orbit
    /// node. A name with no matching body passes null.
    /// </summary>
    static Game NewGame(params string[] reached)
    {
        Game game = HighLogic.NewGame();
        ProgressTracking.Instance.Complete("Progress_Orbit_Sun");
        ProgressTracking.Instance.Complete("Progress_Orbit_Kerbin");
        foreach (string name in reached)
            ProgressTracking.Instance.Reach("Progress_Orbit_Kerbin", FlightGlobals.Bodies.Find(delegate (CelestialBody b) { return b.name == name; }));
        return game;
    }

    /// <summary>
    /// Casts the generated contract. A rejected offer comes back as null and stays null through the
    /// cast, which the rule tests check with Assert.Null.
    /// </summary>
    static RescueKerbal Generate(ContractPrestige prestige, int seed = 1)
    {
        return (RescueKerbal)Contract.Generate(typeof(RescueKerbal), prestige, seed);
    }

    #region jobs

    [Fact]
    public void OfferMakesAnAssignedUnownedKerbalAndTheParameters()
    {
        Game game = NewGame();
        Assert.True(new RescueKerbal().MeetRequirements());
        // With only the two orbit nodes done, a Significant offer targets Bodies[1], the body the
        // title names as Kerbin. The kerbal it creates is the only roster entry: Unowned, Assigned
        // and with no seat.
        RescueKerbal rescue = Generate(ContractPrestige.Significant);

        Assert.Same(FlightGlobals.Bodies[1], rescue.TargetBody);
        ProtoCrewMember kerbal = Assert.Single(game.CrewRoster.Crew);
        Assert.Equal(ProtoCrewMember.KerbalType.Unowned, kerbal.type);
        Assert.Equal(ProtoCrewMember.RosterStatus.Assigned, kerbal.rosterStatus);
        Assert.Null(kerbal.seat);
        Assert.Equal(new string[] { "BoardAnyKerbal", "RecoverKerbal" }, rescue.Parameters.ConvertAll(delegate (ContractParameter p) { return p.ID; }));
        // The boarding parameter carries its own reward of 5000 funds and 10 reputation, separate
        // from the contract's base rewards.
        Assert.Equal(5000f, rescue.Parameters[0].FundsCompletion);
        Assert.Equal(10f, rescue.Parameters[0].ReputationCompletion);
        Assert.IsType<RecoverKerbal>(rescue.Parameters[1]);
        Assert.Equal(ContractDefs.Rescue.Expire.MaximumExpireDays, rescue.ExpiryMaxDays);
        Assert.Equal(ContractDefs.Rescue.Funds.BaseReward, rescue.FundsCompletion);
        Assert.Equal(ContractDefs.Rescue.Science.BaseReward, rescue.ScienceCompletion);
        Assert.Contains(kerbal.name, rescue.Title + rescue.Synopsis + rescue.Description);
        Assert.Contains("Kerbin", rescue.Title + rescue.Synopsis);
    }

    [Fact]
    public void AcceptancePutsTheKerbalInAnEvaVesselAroundTheTarget()
    {
        Game game = NewGame();
        RescueKerbal rescue = Generate(ContractPrestige.Significant);
        string name = game.CrewRoster.Crew[0].name;
        // Acceptance hands the offered kerbal's name to both parameters and spawns one EVA vessel
        // holding that kerbal, with a semi-major axis inside the asserted range of 690000 to
        // 720000 around the target.
        rescue.Accept();

        Assert.Equal(new string[] { name }, ((BoardAnyVessel)rescue.Parameters[0]).kerbals);
        Assert.Equal(new string[] { name }, ((RecoverKerbal)rescue.Parameters[1]).kerbals);
        ProtoVessel vessel = Assert.Single(game.flightState.protoVessels);
        Assert.Equal(name, vessel.vesselName);
        Assert.Equal(VesselType.EVA, vessel.vesselType);
        Assert.Equal(name, Assert.Single(vessel.crew).name);
        Assert.Same(FlightGlobals.Bodies[1], vessel.orbit.referenceBody);
        Assert.InRange(vessel.orbit.semiMajorAxis, 690000, 720000);
    }

    /// <summary>
    /// An offer can lapse in three ways: declined, withdrawn or expired. Each must empty the
    /// roster, so no unowned kerbal outlives the offer that created it.
    /// </summary>
    [Theory]
    [InlineData("decline")]
    [InlineData("withdraw")]
    [InlineData("expire")]
    public void ALapsedOfferRemovesTheKerbal(string how)
    {
        Game game = NewGame();
        RescueKerbal rescue = Generate(ContractPrestige.Significant);
        if (how == "decline")
            Assert.True(rescue.Decline());
        if (how == "withdraw")
            rescue.Withdraw();
        if (how == "expire")
            rescue.ExpireOffer();
        Assert.Empty(game.CrewRoster.Crew);
    }

    [Fact]
    public void ASecondRescueAtTheSameBodyIsRejectedAndItsKerbalRemoved()
    {
        Game game = NewGame();
        Generate(ContractPrestige.Significant);
        // A second Significant offer, even with a different seed, would target Kerbin again. It
        // must come back null, and the roster must still hold only the first kerbal.
        Assert.Null(Generate(ContractPrestige.Significant, 2));
        Assert.Single(game.CrewRoster.Crew);
    }

    [Fact]
    public void BoardingMakesTheKerbalCrewAndRecoveryCompletes()
    {
        Game game = NewGame();
        RescueKerbal rescue = Generate(ContractPrestige.Significant);
        rescue.Accept();

        // Boarding alone posts one message, turns the kerbal into Crew and leaves the contract
        // Active. Only completing recovery as well finishes it.
        rescue.Parameters[0].SetComplete();
        Assert.Contains("has been located", Assert.Single(rescue.Messages));
        Assert.Equal(ProtoCrewMember.KerbalType.Crew, game.CrewRoster.Crew[0].type);
        Assert.Equal(Contract.State.Active, rescue.ContractState);

        rescue.Parameters[1].SetComplete();
        Assert.Equal(Contract.State.Completed, rescue.ContractState);
    }

    [Fact]
    public void SaveAndLoadKeepTheBodyAndTheKerbal()
    {
        Game game = NewGame("Mira");
        RescueKerbal rescue = Generate(ContractPrestige.Exceptional);
        ConfigNode node = new ConfigNode("CONTRACT");
        rescue.Save(node);
        // The body is saved as the string "2", not by name, and the kerbal by name. Loading must
        // resolve the very same body object and rebuild an identical title and hash string.
        Assert.Equal("2", node.GetValue("targetBody"));
        Assert.Equal(game.CrewRoster.Crew[0].name, node.GetValue("crewMember"));

        RescueKerbal loaded = new RescueKerbal();
        loaded.Load(node);
        Assert.Same(rescue.TargetBody, loaded.TargetBody);
        Assert.Equal(rescue.Title, loaded.Title);
        Assert.Equal(rescue.HashString, loaded.HashString);
    }

    #endregion

    #region rules

    [Fact]
    public void PrestigePicksTheTarget()
    {
        NewGame();
        // With only Kerbin reached, the Trivial and Exceptional offers both fail. Significant is
        // the only prestige that yields an offer here.
        Assert.Null(Generate(ContractPrestige.Trivial));
        Assert.Null(Generate(ContractPrestige.Exceptional));

        List<double> axes = new List<double>();
        // Two fresh games with the same seed, 5, must both pick Mira and give equal semi-major
        // axes, so the orbit has to be reproducible from the seed.
        for (int run = 0; run < 2; run++)
        {
            NewGame("Sun", "Kerbin", "Mira");
            RescueKerbal rescue = Generate(ContractPrestige.Exceptional, 5);
            Assert.Equal("Mira", rescue.TargetBody.name);
            rescue.Accept();
            Orbit orbit = HighLogic.CurrentGame.flightState.protoVessels[0].orbit;
            Assert.Same(rescue.TargetBody, orbit.referenceBody);
            axes.Add(orbit.semiMajorAxis);
        }
        Assert.Equal(axes[0], axes[1]);
    }

    [Fact]
    public void NoKerbalIsMadeOnceTheMaximumIsOffered()
    {
        Game game = NewGame("Mira");
        Assert.NotNull(Generate(ContractPrestige.Significant));
        Assert.NotNull(Generate(ContractPrestige.Exceptional));
        // Replacing the tracker with one that has reached only Bodies[3] gives an Exceptional
        // offer a new body to aim at. It must still fail, and the roster must keep its two
        // kerbals.
        ProgressTracking.Instance = new ProgressTracking();
        ProgressTracking.Instance.Reach("Progress_Orbit_Kerbin", FlightGlobals.Bodies[3]);
        Assert.Null(Generate(ContractPrestige.Exceptional));
        Assert.Equal(2, game.CrewRoster.Crew.Count);
    }

    [Fact]
    public void RequirementsNeedTheOrbitNodeAndTheTopTrackingLevel()
    {
        HighLogic.NewGame();
        ProgressTracking.Instance.Complete("Progress_Orbit_Sun");
        // With the Sun node done but not the Kerbin orbit node, the requirements fail.
        Assert.False(new RescueKerbal().MeetRequirements());

        // Here every node is in place, but a tracking station level of 0.5 still fails the
        // requirements.
        NewGame().facilityLevels[SpaceCenterFacility.TrackingStation] = 0.5f;
        Assert.False(new RescueKerbal().MeetRequirements());
    }

    #endregion
}
