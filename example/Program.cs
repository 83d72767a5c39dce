/*
 * The start: plays the host game's part for one contract template. It starts a new game on the
 * stand-in's bodies, checks the contract's requirements, generates it, prints the offer and then
 * accepts it (completing its parameters, saving and loading it), declines it, withdraws it or
 * lets the offer expire. README.md lists its options.
 */
using System;
using Contracts;
using Contracts.Templates;
using FinePrint.Contracts.Parameters;

namespace Example
{
    class Program
    {
        /// <summary>
        /// Main reads the template name from args[0] and then option and value pairs. It returns 2
        /// through Fail on an unknown template, an unknown option or a bad value. It returns 0
        /// otherwise, including when the requirements fail or generation returns null.
        /// </summary>
        static int Main(string[] args)
        {
            // The name is looked up under Contracts.Templates in the assembly that holds
            // RescueKerbal, so "OrbitKerbin" becomes "Contracts.Templates.OrbitKerbin". GetType
            // returns null for a name not found there.
            Type type = args.Length > 0 ? typeof(RescueKerbal).Assembly.GetType("Contracts.Templates." + args[0]) : null;
            if (type == null)
                return Fail("unknown contract: use RescueKerbal, AltitudeRecord, FirstLaunch, OrbitKerbin or ReachSpace");

            // NewGame must run before the options are parsed. It replaces
            // ProgressTracking.Instance and ContractSystem.Instance, which --done, --reached and
            // --record write into, and --tracking writes into this game's facility levels.
            Game game = HighLogic.NewGame();
            ContractPrestige prestige = ContractPrestige.Trivial;
            int seed = 1;
            int offered = 0;
            string then = "accept";
            // Options are read in pairs: args[i] is the option and args[i + 1] its value. A
            // trailing option without a value gets an empty value.
            for (int i = 1; i < args.Length; i += 2)
            {
                string value = i + 1 < args.Length ? args[i + 1] : "";
                try
                {
                    switch (args[i])
                    {
                        // Besides the names, Enum.Parse also accepts a number, so "1" gives
                        // Significant.
                        case "--prestige": prestige = (ContractPrestige)Enum.Parse(typeof(ContractPrestige), value); break;
                        case "--seed": seed = int.Parse(value); break;
                        case "--done":
                            foreach (string id in value.Split(','))
                                ProgressTracking.Instance.Complete(id);
                            break;
                        case "--reached":
                            // Each named body is added to the progress node keyed by the
                            // Progress_Orbit_Kerbin type name, which templates read back through
                            // GetBodies. An unknown name makes Body throw, and that is reported as
                            // a bad value.
                            foreach (string name in value.Split(','))
                                ProgressTracking.Instance.Reach(typeof(Progress.Progress_Orbit_Kerbin).Name, Body(name));
                            break;
                        case "--record": ProgressTracking.Instance.SetRecord(double.Parse(value)); break;
                        // Without this option, GetFacilityLevel falls back to 1 for the tracking
                        // station.
                        case "--tracking": game.facilityLevels[SpaceCenterFacility.TrackingStation] = float.Parse(value); break;
                        case "--offered": offered = int.Parse(value); break;
                        case "--then":
                            // Only the four listed actions pass; any other value throws
                            // FormatException, so the catch below reports it.
                            if (Array.IndexOf(new string[] { "accept", "decline", "withdraw", "expire" }, value) < 0)
                                throw new FormatException();
                            then = value;
                            break;
                        default: return Fail("unknown option: " + args[i]);
                    }
                }
                catch (Exception)
                {
                    // Every parse failure, including one thrown from Body, ends with exit code 2.
                    return Fail("bad value for " + args[i] + ": " + value);
                }
            }

            // These earlier offers use the same prestige and seed, and they stay in
            // ContractSystem.Instance.Contracts. A repeat with the same hash string is refused by
            // Contract.Generate, and each later requirement check sees the offers made before it.
            for (int n = 0; n < offered; n++)
            {
                if (((Contract)Activator.CreateInstance(type)).MeetRequirements())
                    Contract.Generate(type, prestige, seed);
            }

            // A fresh instance is used only to check the requirements; Contract.Generate makes its
            // own instance.
            bool meets = ((Contract)Activator.CreateInstance(type)).MeetRequirements();
            Console.WriteLine("Meets requirements: " + meets);
            if (!meets)
                return 0;
            // Null means the template's Generate returned false or a current contract of the same
            // type had the same hash string.
            Contract contract = Contract.Generate(type, prestige, seed);
            Console.WriteLine("Generated: " + (contract != null));
            if (contract == null)
            {
                PrintRoster(game);
                return 0;
            }
            PrintOffer(contract, game);

            if (then == "accept")
                Accept(contract, game);
            else
            {
                // Decline returns false without changing anything when CanBeDeclined is false, so
                // the contract stays Offered.
                if (then == "decline" && !contract.Decline())
                    Console.WriteLine("It can't be declined and stays offered.");
                // Withdraw and ExpireOffer have no guard: each ends the contract and removes it
                // from the current contracts.
                if (then == "withdraw")
                    contract.Withdraw();
                if (then == "expire")
                    contract.ExpireOffer();
                Console.WriteLine("State: " + contract.ContractState);
                PrintRoster(game);
            }
            return 0;
        }

        static int Fail(string message)
        {
            Console.WriteLine(message);
            return 2;
        }

        /// <summary>
        /// Matches the internal name, not theName, by a linear search over FlightGlobals.Bodies.
        /// </summary>
        static CelestialBody Body(string name)
        {
            foreach (CelestialBody body in FlightGlobals.Bodies)
            {
                if (body.name == name)
                    return body;
            }
            throw new ArgumentException(name);
        }

        static void PrintText(string label, string text)
        {
            // Empty text is skipped, which is what the base Contract returns for any text a
            // template does not override.
            if (text != "")
                Console.WriteLine(label + ": " + text);
        }

        static void PrintOffer(Contract c, Game game)
        {
            PrintText("Title", c.Title);
            PrintText("Synopsis", c.Synopsis);
            PrintText("Description", c.Description);
            PrintText("Notes", c.Notes);
            PrintText("Message completed", c.CompletedText);
            PrintText("Message failed", c.FailedText);
            PrintText("Message cancelled", c.CancelledText);
            PrintText("Message deadline expired", c.DeadlineExpiredText);
            Console.WriteLine("Prestige: " + c.Prestige);
            Console.WriteLine("Funds: advance {0}, completion {1}, failure {2}", c.FundsAdvance, c.FundsCompletion, c.FundsFailure);
            Console.WriteLine("Reputation: completion {0}, failure {1}; science: {2}", c.ReputationCompletion, c.ReputationFailure, c.ScienceCompletion);
            Console.WriteLine("Expiry: " + (c.expiryType == DeadlineType.None ? "none" : c.ExpiryMinDays + " to " + c.ExpiryMaxDays + " days"));
            Console.WriteLine("Deadline: " + (c.deadlineType == DeadlineType.None ? "none" : c.DeadlineDays + " days"));
            foreach (ContractParameter p in c.Parameters)
                Console.WriteLine("Parameter {0} ({1}): {2}; funds {3}, reputation {4}", p.ID, p.GetType().Name, p.Title, p.FundsCompletion, p.ReputationCompletion);
            Console.WriteLine("Keywords required: " + string.Join(", ", c.KeywordsRequired));
            Console.WriteLine("Can be cancelled: " + c.CanBeCancelled() + "; can be declined: " + c.CanBeDeclined());
            Console.WriteLine("Hash string: " + c.HashString);
            PrintRoster(game);
        }

        static void PrintRoster(Game game)
        {
            Console.WriteLine("Roster:");
            foreach (ProtoCrewMember k in game.CrewRoster.Crew)
                Console.WriteLine("  " + k.name + ": " + k.type + ", " + k.rosterStatus);
        }

        static void Accept(Contract contract, Game game)
        {
            // The vessel count is taken before Accept, so any vessels that OnAccepted adds through
            // Game.AddVessel are exactly the ones listed from that index on.
            int before = game.flightState.protoVessels.Count;
            contract.Accept();
            Console.WriteLine("Accepted; state: " + contract.ContractState);
            for (int i = before; i < game.flightState.protoVessels.Count; i++)
            {
                ProtoVessel v = game.flightState.protoVessels[i];
                Console.WriteLine("Vessel added: {0} ({1}) around {2}, semi-major axis {3:F0} m, crew {4}", v.vesselName, v.vesselType,
                    v.orbit.referenceBody.name, v.orbit.semiMajorAxis, string.Join(", ", v.crew.ConvertAll(delegate (ProtoCrewMember k) { return k.name; })));
            }
            // The kerbal names each KerbalParameter holds are shown before any parameter is
            // completed.
            foreach (ContractParameter p in contract.Parameters)
            {
                if (p is KerbalParameter)
                    Console.WriteLine("Parameter {0} holds: {1}", p.ID, string.Join(", ", ((KerbalParameter)p).kerbals));
            }
            // Parameters are completed one at a time in list order. Completing the last one makes
            // OnParameterStateChange complete the contract and remove it from the current
            // contracts, so the printed state turns Completed.
            foreach (ContractParameter p in contract.Parameters)
            {
                // Only the messages added by this step are printed, starting from the count taken
                // before SetComplete.
                int sent = contract.Messages.Count;
                p.SetComplete();
                // ID is null when a template adds a parameter without one, so the type name is
                // printed instead.
                Console.WriteLine("Completed parameter " + (p.ID ?? p.GetType().Name));
                for (int i = sent; i < contract.Messages.Count; i++)
                    Console.WriteLine("  Message: " + contract.Messages[i]);
                foreach (ProtoCrewMember k in game.CrewRoster.Crew)
                    Console.WriteLine("  " + k.name + " is " + k.type);
                Console.WriteLine("  State: " + contract.ContractState);
            }

            ConfigNode node = new ConfigNode("CONTRACT");
            contract.Save(node);
            Console.Write("Saved:\n" + node);
            // Loading into a fresh instance goes only through OnLoad. Comparing its title and hash
            // string with the offer's shows whether the save keeps what they depend on.
            Contract loaded = (Contract)Activator.CreateInstance(contract.GetType());
            loaded.Load(node);
            Console.WriteLine("Loaded: " + loaded.Title + "; hash string: " + loaded.HashString);
        }
    }
}
