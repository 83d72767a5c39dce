/*
 * Tests of the four unmanned milestone contracts, driven through the host stand-in's calls as the
 * example drives them, then the altitude record's bands and requirement checks.
 */
using System;
using Contracts;
using Contracts.Templates;
using Xunit;

public class UnmannedMissionsTests
{
    /// <summary>
    /// Every contract is requested at Trivial prestige with seed 1. OrbitKerbin and ReachSpace
    /// still report Exceptional, so the prestige asserted below is the contract's own choice.
    /// </summary>
    static Contract Generate(Type type)
    {
        return Contract.Generate(type, ContractPrestige.Trivial, 1);
    }

    /// <summary>
    /// Compares the four rewards as one array, so a failure shows all of them together.
    /// </summary>
    static void AssertRewards(Contract c, ContractPrestige prestige, float advance, float completion, float reputation, float science)
    {
        Assert.Equal(prestige, c.Prestige);
        Assert.Equal(new float[] { advance, completion, reputation, science }, new float[] { c.FundsAdvance, c.FundsCompletion, c.ReputationCompletion, c.ScienceCompletion });
    }

    #region jobs

    [Theory]
    [InlineData(typeof(AltitudeRecord))]
    [InlineData(typeof(FirstLaunch))]
    [InlineData(typeof(OrbitKerbin))]
    [InlineData(typeof(ReachSpace))]
    public void EachHasOneUnmannedParameterNoTimeLimitAndStaysOnceOffered(Type type)
    {
        HighLogic.NewGame();
        Contract c = Generate(type);
        Assert.Single(c.Parameters);
        Assert.Equal(new string[] { ContractKeywords.Unmanned }, c.KeywordsRequired);
        Assert.Equal(DeadlineType.None, c.expiryType);
        Assert.Equal(DeadlineType.None, c.deadlineType);
        // These contracts refuse to be declined and stay Offered. Once accepted they refuse
        // cancelling, and completing their single parameter completes the contract.
        Assert.False(c.Decline());
        Assert.Equal(Contract.State.Offered, c.ContractState);

        c.Accept();
        Assert.False(c.Cancel());
        c.Parameters[0].SetComplete();
        Assert.Equal(Contract.State.Completed, c.ContractState);
    }

    [Fact]
    public void AltitudeRecordTargetsTheNextBandAndKeepsItThroughSaveAndLoad()
    {
        HighLogic.NewGame();
        // A record of 3200 m gives the 9000 m target. The asserted rewards are a tenth, a half and
        // a five-hundredth of the target: 900 advance, 4500 on completion and 18 reputation.
        ProgressTracking.Instance.SetRecord(3200);
        AltitudeRecord record = (AltitudeRecord)Generate(typeof(AltitudeRecord));
        Assert.Equal(9000, ((Contracts.Parameters.AltitudeRecord)record.Parameters[0]).goal);
        Assert.Equal("High Altitude 9000m.", record.Title);
        AssertRewards(record, ContractPrestige.Trivial, 900, 4500, 18, 0);

        ConfigNode node = new ConfigNode("CONTRACT");
        record.Save(node);
        AltitudeRecord loaded = new AltitudeRecord();
        loaded.Load(node);
        // The target altitude must survive the save and load round trip.
        Assert.Equal(9000, loaded.TargetAltitude);
    }

    [Fact]
    public void FirstLaunchIsOfferedUntilTheLaunchNode()
    {
        HighLogic.NewGame();
        Assert.True(new FirstLaunch().MeetRequirements());
        Contract c = Generate(typeof(FirstLaunch));
        Assert.IsType<Contracts.Parameters.LaunchVessel>(c.Parameters[0]);
        AssertRewards(c, ContractPrestige.Trivial, 2000, 5000, 10, 5);

        ProgressTracking.Instance.Complete("Progress_Launch");
        // Completing the launch node withdraws FirstLaunch from being offered.
        Assert.False(new FirstLaunch().MeetRequirements());
    }

    [Fact]
    public void OrbitKerbinIsOfferedUntilTheOrbitNodeThatTheRescueNeeds()
    {
        HighLogic.NewGame();
        Assert.True(new OrbitKerbin().MeetRequirements());
        Assert.False(new RescueKerbal().MeetRequirements());
        Contract c = Generate(typeof(OrbitKerbin));
        Assert.Same(FlightGlobals.Bodies[1], ((Contracts.Parameters.EnterOrbit)c.Parameters[0]).targetBody);
        // Kerbin orbit pays 12500 in advance, 50000 on completion, 75 reputation and 5 science.
        // Completing both orbit nodes switches the offer over from OrbitKerbin to the rescue.
        AssertRewards(c, ContractPrestige.Exceptional, 12500, 50000, 75, 20);
        Assert.NotEmpty(c.Notes);

        ProgressTracking.Instance.Complete("Progress_Orbit_Sun");
        ProgressTracking.Instance.Complete("Progress_Orbit_Kerbin");
        Assert.False(new OrbitKerbin().MeetRequirements());
        Assert.True(new RescueKerbal().MeetRequirements());
    }

    [Fact]
    public void ReachSpaceIsOfferedUntilTheSpaceNode()
    {
        HighLogic.NewGame();
        Contract c = Generate(typeof(ReachSpace));
        Assert.IsType<Contracts.Parameters.ReachSpace>(c.Parameters[0]);
        AssertRewards(c, ContractPrestige.Exceptional, 8000, 25000, 50, 10);

        ProgressTracking.Instance.Complete("Progress_ReachAltitude_Space");
        // Once the space altitude node is complete, ReachSpace no longer meets its requirements.
        Assert.False(new ReachSpace().MeetRequirements());
    }

    #endregion

    #region altitude record rules

    /// <summary>
    /// The rows work as follows: no record (-1) gives 6000 at Trivial, 15000 gives 25000 at
    /// Significant, and 30000 gives 56000 at Exceptional. At 60000 no contract is made, which the
    /// row marks with a target of 0.
    /// </summary>
    [Theory]
    [InlineData(-1, 6000, ContractPrestige.Trivial)]
    [InlineData(15000, 25000, ContractPrestige.Significant)]
    [InlineData(30000, 56000, ContractPrestige.Exceptional)]
    [InlineData(60000, 0, ContractPrestige.Exceptional)]
    public void TheRecordPicksTheBand(double record, double target, ContractPrestige prestige)
    {
        HighLogic.NewGame();
        if (record >= 0)
            ProgressTracking.Instance.SetRecord(record);
        AltitudeRecord c = (AltitudeRecord)Generate(typeof(AltitudeRecord));
        if (target == 0)
        {
            Assert.Null(c);
            return;
        }
        Assert.Equal(target, c.TargetAltitude);
        Assert.Equal(prestige, c.Prestige);
        // Only the Exceptional row checks rewards: for 56000, that is 5600 in advance, 28000 on
        // completion and 112 reputation.
        if (prestige == ContractPrestige.Exceptional)
            AssertRewards(c, prestige, 5600, 28000, 112, 0);
    }

    [Fact]
    public void RequirementsCheckTheSpaceNodeTheRecordAndHigherTargets()
    {
        HighLogic.NewGame();
        AltitudeRecord first = (AltitudeRecord)Generate(typeof(AltitudeRecord));
        // With first already on offer at 6000 and no record yet, a fresh instance fails its
        // requirements.
        Assert.False(new AltitudeRecord().MeetRequirements());
        ProgressTracking.Instance.SetRecord(5000);
        Assert.NotNull(Generate(typeof(AltitudeRecord)));
        // After a record of 5000 allows a higher offer, the still-offered first fails its
        // requirements. Accepting it lets it pass again.
        Assert.False(first.MeetRequirements());
        first.Accept();
        Assert.True(first.MeetRequirements());

        ConfigNode node = new ConfigNode("CONTRACT");
        first.Save(node);
        AltitudeRecord loaded = new AltitudeRecord();
        loaded.Load(node);
        ProgressTracking.Instance.SetRecord(6500);
        // A record of 6500 lies above the loaded 6000 target, so the loaded contract fails its
        // requirements.
        Assert.False(loaded.MeetRequirements());

        HighLogic.NewGame();
        ProgressTracking.Instance.Complete("Progress_ReachAltitude_Space");
        // A completed space altitude node alone is enough to fail the requirements.
        Assert.False(new AltitudeRecord().MeetRequirements());
    }

    #endregion
}
