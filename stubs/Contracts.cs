/*
 * A plain stand-in for the host game's contract system: the Contract base class with the
 * lifecycle that the host drives (generate, accept, decline, withdraw, expire, cancel, complete,
 * save and load), the contract system's list of current contracts, the parameters, the rescue
 * settings, the back-story text and the orbit generator. Not the real host game.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Contracts;

namespace Contracts
{
    public enum ContractPrestige { Trivial, Significant, Exceptional }
    public enum ParameterState { Incomplete, Complete }
    public enum DeadlineType { None, Floating }

    public static class ContractKeywords
    {
        public const string Unmanned = "Unmanned";
    }

    public class Agent
    {
        public string Name;
        string mindset;

        public Agent(string name, string mindset)
        {
            Name = name;
            this.mindset = mindset;
        }

        public string GetMindsetString()
        {
            return mindset;
        }
    }

    /// <summary>Holds the current contracts: those offered or active.</summary>
    public class ContractSystem
    {
        public static ContractSystem Instance;

        public List<Contract> Contracts = new List<Contract>();

        public List<T> GetCurrentContracts<T>() where T : Contract
        {
            return Contracts.OfType<T>().ToList();
        }
    }

    public class Contract
    {
        public enum State { Generated, Offered, Active, Completed, Declined, Withdrawn, OfferExpired, Cancelled }

        static Agent[] agents = new Agent[]
        {
            new Agent("Orbital Research Bureau", "Scientific"),
            new Agent("Skyward Launch Works", "Commercial")
        };

        protected ContractPrestige prestige;
        State state;

        public int MissionSeed;
        public Agent Agent;
        public double TimeDeadline;
        public DeadlineType expiryType;
        public DeadlineType deadlineType;
        public float ExpiryMinDays, ExpiryMaxDays, DeadlineDays;
        public float FundsAdvance, FundsCompletion, FundsFailure;
        public float ReputationCompletion, ReputationFailure, ScienceCompletion;
        public List<ContractParameter> Parameters = new List<ContractParameter>();
        public List<string> KeywordsRequired = new List<string>();
        /// <summary>The state messages sent, each as its title and text.</summary>
        public List<string> Messages = new List<string>();

        #region public reads

        public ContractPrestige Prestige { get { return prestige; } }
        public State ContractState { get { return state; } }
        public string Title { get { return GetTitle(); } }
        public string Synopsis { get { return GetSynopsys(); } }
        public string Description { get { return GetDescription(); } }
        public string Notes { get { return GetNotes(); } }
        public string CompletedText { get { return MessageCompleted(); } }
        public string FailedText { get { return MessageFailed(); } }
        public string CancelledText { get { return MessageCancelled(); } }
        public string DeadlineExpiredText { get { return MessageDeadlineExpired(); } }
        public string HashString { get { return GetHashString(); } }

        #endregion

        #region lifecycle

        /// <summary>
        /// Makes a contract of the type and calls its Generate. When Generate fails or a current
        /// contract of the same type has the same hash string, calls OnGenerateFailed and returns
        /// null; otherwise the contract is offered and joins the current contracts.
        /// </summary>
        public static Contract Generate(Type type, ContractPrestige prestige, int seed)
        {
            Contract contract = (Contract)Activator.CreateInstance(type);
            contract.prestige = prestige;
            contract.MissionSeed = seed;
            contract.Agent = agents[new System.Random(seed).Next(agents.Length)];
            if (!contract.Generate())
            {
                contract.OnGenerateFailed();
                return null;
            }
            foreach (Contract other in ContractSystem.Instance.Contracts)
            {
                if (other.GetType() == type && other.GetHashString() == contract.GetHashString())
                {
                    contract.OnGenerateFailed();
                    return null;
                }
            }
            contract.state = State.Offered;
            ContractSystem.Instance.Contracts.Add(contract);
            return contract;
        }

        /// <summary>
        /// Unlike the host game, which pays the funds advance when a contract is accepted, this
        /// stub only sets the state and the deadline.
        /// </summary>
        public void Accept()
        {
            state = State.Active;
            if (deadlineType != DeadlineType.None)
                TimeDeadline = DeadlineDays * 86400.0;
            OnAccepted();
        }

        public bool Decline()
        {
            if (!CanBeDeclined())
                return false;
            End(State.Declined);
            OnDeclined();
            return true;
        }

        public void Withdraw()
        {
            End(State.Withdrawn);
            OnWithdrawn();
        }

        public void ExpireOffer()
        {
            End(State.OfferExpired);
            OnOfferExpired();
        }

        public bool Cancel()
        {
            if (!CanBeCancelled())
                return false;
            End(State.Cancelled);
            return true;
        }

        public void Complete()
        {
            if (state != State.Completed)
                End(State.Completed);
        }

        void End(State final)
        {
            state = final;
            ContractSystem.Instance.Contracts.Remove(this);
        }

        public void Save(ConfigNode node)
        {
            OnSave(node);
        }

        public void Load(ConfigNode node)
        {
            OnLoad(node);
        }

        #endregion

        #region for the templates

        protected ContractParameter AddParameter(ContractParameter parameter, string id = null)
        {
            parameter.ID = id;
            parameter.Root = this;
            Parameters.Add(parameter);
            return parameter;
        }

        protected T GetParameter<T>() where T : ContractParameter
        {
            return Parameters.OfType<T>().FirstOrDefault();
        }

        protected void AddKeywordsRequired(params string[] keywords)
        {
            foreach (string k in keywords)
            {
                if (!KeywordsRequired.Contains(k))
                    KeywordsRequired.Add(k);
            }
        }

        protected void SetExpiry(float minDays, float maxDays)
        {
            expiryType = DeadlineType.Floating;
            ExpiryMinDays = minDays;
            ExpiryMaxDays = maxDays;
        }

        protected void SetDeadlineDays(float days, CelestialBody body)
        {
            deadlineType = DeadlineType.Floating;
            DeadlineDays = days;
        }

        protected void SetFunds(float advance, float completion, float failure = 0f, CelestialBody body = null)
        {
            FundsAdvance = advance;
            FundsCompletion = completion;
            FundsFailure = failure;
        }

        protected void SetReputation(float completion, float failure = 0f, CelestialBody body = null)
        {
            ReputationCompletion = completion;
            ReputationFailure = failure;
        }

        protected void SetScience(float completion, CelestialBody body = null)
        {
            ScienceCompletion = completion;
        }

        protected List<CelestialBody> GetBodies(string nodeName)
        {
            ProgressNode node = ProgressTracking.Instance.FindNode(nodeName);
            return node == null ? new List<CelestialBody>() : new List<CelestialBody>(node.bodies);
        }

        /// <summary>
        /// This stub only records the title and text in Messages and ignores the color and icon,
        /// whereas the host game posts the message to its message system.
        /// </summary>
        protected void SendStateMessage(string title, string message, MessageSystemButton.MessageButtonColor color, MessageSystemButton.ButtonIcons icon)
        {
            Messages.Add(title + ": " + message);
        }

        #endregion

        #region virtuals

        public virtual bool MeetRequirements() { return true; }
        public virtual bool CanBeCancelled() { return true; }
        public virtual bool CanBeDeclined() { return true; }
        protected virtual bool Generate() { return false; }
        protected virtual string GetTitle() { return ""; }
        protected virtual string GetSynopsys() { return ""; }
        protected virtual string GetDescription() { return ""; }
        protected virtual string GetNotes() { return ""; }
        protected virtual string MessageCompleted() { return ""; }
        protected virtual string MessageFailed() { return ""; }
        protected virtual string MessageCancelled() { return ""; }
        protected virtual string MessageDeadlineExpired() { return ""; }
        protected virtual string GetHashString() { return GetTitle(); }
        protected virtual void OnSave(ConfigNode node) { }
        protected virtual void OnLoad(ConfigNode node) { }
        protected virtual void OnAccepted() { }
        protected virtual void OnGenerateFailed() { }
        protected virtual void OnDeclined() { }
        protected virtual void OnWithdrawn() { }
        protected virtual void OnOfferExpired() { }

        /// <summary>Completes the contract once all of its parameters are complete.</summary>
        protected internal virtual void OnParameterStateChange(ContractParameter p)
        {
            foreach (ContractParameter other in Parameters)
            {
                if (other.State != ParameterState.Complete)
                    return;
            }
            Complete();
        }

        #endregion
    }

    public class ContractParameter
    {
        public string ID;
        public string Title;
        public Contract Root;
        public ParameterState State;
        public float FundsCompletion, ReputationCompletion;

        public void SetFunds(float completion, CelestialBody body)
        {
            FundsCompletion = completion;
        }

        public void SetReputation(float completion, CelestialBody body)
        {
            ReputationCompletion = completion;
        }

        public void SetComplete()
        {
            State = ParameterState.Complete;
            Root.OnParameterStateChange(this);
        }
    }
}

namespace Contracts.Parameters
{
    public class AltitudeRecord : ContractParameter
    {
        public double goal;

        public AltitudeRecord(double goal)
        {
            this.goal = goal;
            Title = "Reach an altitude of " + goal + "m";
        }
    }

    public class LaunchVessel : ContractParameter
    {
        public LaunchVessel()
        {
            Title = "Launch a vessel";
        }
    }

    public class EnterOrbit : ContractParameter
    {
        public CelestialBody targetBody;

        public EnterOrbit(CelestialBody body)
        {
            targetBody = body;
            Title = "Enter orbit around " + body.theName;
        }
    }

    public class ReachSpace : ContractParameter
    {
        public ReachSpace()
        {
            Title = "Reach space";
        }
    }
}

namespace FinePrint.Contracts.Parameters
{
    /// <summary>A parameter that keeps the names of the kerbals it is about.</summary>
    public class KerbalParameter : ContractParameter
    {
        public enum CompleteCondition { All, Any }

        public List<string> kerbals = new List<string>();

        public KerbalParameter(string title, CompleteCondition vesselCondition, CompleteCondition kerbalCondition)
        {
            Title = title;
        }

        public void AddKerbal(string name)
        {
            kerbals.Add(name);
        }
    }

    public class BoardAnyVessel : KerbalParameter
    {
        public BoardAnyVessel(string title, CompleteCondition vesselCondition, CompleteCondition kerbalCondition)
            : base(title, vesselCondition, kerbalCondition)
        {
        }
    }

    public class RecoverKerbal : KerbalParameter
    {
        public RecoverKerbal(string title, CompleteCondition vesselCondition, CompleteCondition kerbalCondition)
            : base(title, vesselCondition, kerbalCondition)
        {
        }
    }
}

namespace FinePrint
{
    /// <summary>The rescue settings, each a value of the stand-in's own choosing.</summary>
    public static class ContractDefs
    {
        public static class Rescue
        {
            public static int MaximumExistent = 2;
            public static float HighOrbitDifficulty = 0.8f;

            public static class Expire
            {
                public static float MinimumExpireDays = 3, MaximumExpireDays = 12, DeadlineDays = 200;
            }

            public static class Funds
            {
                public static float BaseAdvance = 15000, BaseReward = 60000, BaseFailure = 20000;
            }

            public static class Reputation
            {
                public static float BaseReward = 25, BaseFailure = 12;
            }

            public static class Science
            {
                public static float BaseReward = 8;
            }
        }
    }

    public static class TextGen
    {
        static string[] stories = new string[]
        {
            "{0}, ever {1}, asks for help with {2}. It concerns {3}, and {4} is at stake.",
            "A word from {0} ({1}): {2} needs our attention, for {3} and for {4}."
        };

        public static string GenerateBackStories(string agentName, string mindset, string topic, string subject, string motive, int seed)
        {
            string story = stories[new System.Random(seed).Next(stories.Length)];
            return string.Format(story, agentName, mindset.ToLower(), topic, subject, motive);
        }
    }
}

namespace FinePrint.Utilities
{
    public enum OrbitType { TUNDRA }

    public static class CelestialUtilities
    {
        /// <summary>
        /// A high, inclined, eccentric orbit around the body, computed from the seed: the same seed
        /// gives the same orbit, and a higher difficulty a wider and more eccentric one. The periapsis
        /// stays above the atmosphere.
        /// </summary>
        public static Orbit GenerateOrbit(OrbitType type, int seed, CelestialBody body, double difficulty, double eccentricityOverride)
        {
            System.Random random = new System.Random(seed);
            double e = eccentricityOverride > 0 ? eccentricityOverride : 0.3 + 0.3 * difficulty * random.NextDouble();
            double periapsis = (body.Radius + body.maxAtmosphereAltitude) * (1.1 + difficulty * random.NextDouble());
            return new Orbit(63.4, e, periapsis / (1 - e), body);
        }
    }
}
