/*
 * A plain stand-in for the host game's API outside its contract system: the bodies of a small
 * star system, the game with its crew roster and vessels, config nodes, orbits, progress
 * tracking and facility levels. Only what the contract templates, the example and the tests
 * call; not the real host game.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Contracts;
using KSPAchievements;

#region bodies

public class CelestialBody
{
    public string name;
    public string theName;
    public double Radius;
    public double maxAtmosphereAltitude;
    public int flightGlobalsIndex;

    public CelestialBody(string name, string theName, double radius, double atmosphere, int index)
    {
        this.name = name;
        this.theName = theName;
        Radius = radius;
        maxAtmosphereAltitude = atmosphere;
        flightGlobalsIndex = index;
    }

    public string GetName()
    {
        return name;
    }
}

public class FlightGlobals
{
    public static FlightGlobals fetch = new FlightGlobals();

    /// <summary>Index 0 the Sun, 1 the home world; each body's index is its flightGlobalsIndex.</summary>
    public List<CelestialBody> bodies = new List<CelestialBody>
    {
        new CelestialBody("Sun", "the Sun", 261600000, 600000, 0),
        new CelestialBody("Kerbin", "Kerbin", 600000, 70000, 1),
        new CelestialBody("Mira", "Mira", 200000, 0, 2),
        new CelestialBody("Rhoa", "Rhoa", 320000, 50000, 3)
    };

    public static List<CelestialBody> Bodies { get { return fetch.bodies; } }
}

public class Planetarium
{
    public static Planetarium fetch = new Planetarium();

    public CelestialBody Sun { get { return FlightGlobals.Bodies[0]; } }
    public CelestialBody Home { get { return FlightGlobals.Bodies[1]; } }
}

public class PSystemManager
{
    public static PSystemManager Instance = new PSystemManager();

    public List<CelestialBody> localBodies { get { return FlightGlobals.Bodies; } }
}

#endregion

#region game

public static class HighLogic
{
    public static Game CurrentGame;

    /// <summary>Starts a new game: empty roster, no vessels, no progress, facilities at the top level, no contracts.</summary>
    public static Game NewGame()
    {
        CurrentGame = new Game();
        ProgressTracking.Instance = new ProgressTracking();
        ContractSystem.Instance = new ContractSystem();
        return CurrentGame;
    }
}

public class Game
{
    public KerbalRoster CrewRoster = new KerbalRoster();
    public FlightState flightState = new FlightState();
    public Dictionary<SpaceCenterFacility, float> facilityLevels = new Dictionary<SpaceCenterFacility, float>();

    public void AddVessel(ConfigNode node)
    {
        flightState.protoVessels.Add(new ProtoVessel(node, this));
    }
}

public class FlightState
{
    public List<ProtoVessel> protoVessels = new List<ProtoVessel>();
}

public class KerbalRoster
{
    public List<ProtoCrewMember> Crew = new List<ProtoCrewMember>();
    int made;

    public ProtoCrewMember this[string name]
    {
        get { return Crew.Find(delegate (ProtoCrewMember c) { return c.name == name; }); }
    }

    /// <summary>
    /// Names come from a counter here ("Kerbal 1", "Kerbal 2"), unlike the host game, which
    /// generates kerbal names.
    /// </summary>
    public ProtoCrewMember GetNewKerbal(ProtoCrewMember.KerbalType type)
    {
        made++;
        ProtoCrewMember kerbal = new ProtoCrewMember();
        kerbal.name = "Kerbal " + made;
        kerbal.type = type;
        Crew.Add(kerbal);
        return kerbal;
    }

    public void Remove(string name)
    {
        Crew.Remove(this[name]);
    }
}

public class ProtoCrewMember
{
    public enum KerbalType { Crew, Unowned }
    public enum RosterStatus { Available, Assigned }

    public string name;
    public KerbalType type;
    public RosterStatus rosterStatus;
    public object seat;
    public int seatIdx;
}

#endregion

#region vessels

public class ConfigNode
{
    public string name;
    public List<KeyValuePair<string, string>> values = new List<KeyValuePair<string, string>>();
    public List<ConfigNode> nodes = new List<ConfigNode>();

    public ConfigNode(string name)
    {
        this.name = name;
    }

    public void AddValue(string key, object value)
    {
        values.Add(new KeyValuePair<string, string>(key, value.ToString()));
    }

    public bool HasValue(string key)
    {
        return GetValue(key) != null;
    }

    public string GetValue(string key)
    {
        List<string> found = GetValues(key);
        return found.Count > 0 ? found[0] : null;
    }

    public List<string> GetValues(string key)
    {
        List<string> found = new List<string>();
        foreach (KeyValuePair<string, string> v in values)
        {
            if (v.Key == key)
                found.Add(v.Value);
        }
        return found;
    }

    public List<ConfigNode> GetNodes(string nodeName)
    {
        return nodes.FindAll(delegate (ConfigNode n) { return n.name == nodeName; });
    }

    public override string ToString()
    {
        StringBuilder text = new StringBuilder(name + "\n{\n");
        foreach (KeyValuePair<string, string> v in values)
            text.Append("    " + v.Key + " = " + v.Value + "\n");
        foreach (ConfigNode n in nodes)
            text.Append("    " + n.ToString().Replace("\n", "\n    ").TrimEnd() + "\n");
        return text.Append("}\n").ToString();
    }
}

public enum VesselType { EVA }
public enum DiscoveryLevels { Unowned }
public enum UntrackedObjectClass { A }

public static class ShipConstruction
{
    public static uint GetUniqueFlightID(FlightState state)
    {
        uint id = 1;
        foreach (ProtoVessel v in state.protoVessels)
        {
            foreach (uint used in v.flightIds)
            {
                if (used >= id)
                    id = used + 1;
            }
        }
        return id;
    }
}

public class ProtoVessel
{
    public string vesselName;
    public VesselType vesselType;
    public Orbit orbit;
    public List<ProtoCrewMember> crew = new List<ProtoCrewMember>();
    public List<uint> flightIds = new List<uint>();

    public ProtoVessel(ConfigNode node, Game game)
    {
        vesselName = node.GetValue("name");
        vesselType = (VesselType)Enum.Parse(typeof(VesselType), node.GetValue("type"));
        ConfigNode o = node.GetNodes("ORBIT")[0];
        orbit = new Orbit(double.Parse(o.GetValue("INC")), double.Parse(o.GetValue("ECC")), double.Parse(o.GetValue("SMA")), FlightGlobals.Bodies[int.Parse(o.GetValue("REF"))]);
        foreach (ConfigNode part in node.GetNodes("PART"))
        {
            flightIds.Add(uint.Parse(part.GetValue("uid")));
            foreach (string kerbal in part.GetValues("crew"))
                crew.Add(game.CrewRoster[kerbal]);
        }
    }

    public static ConfigNode CreatePartNode(string partName, uint flightId, ProtoCrewMember[] partCrew)
    {
        ConfigNode node = new ConfigNode("PART");
        node.AddValue("name", partName);
        node.AddValue("uid", flightId);
        foreach (ProtoCrewMember c in partCrew)
            node.AddValue("crew", c.name);
        return node;
    }

    public static ConfigNode CreateDiscoveryNode(DiscoveryLevels level, UntrackedObjectClass size, double lastObservedTime, double lifetime)
    {
        ConfigNode node = new ConfigNode("DISCOVERY");
        node.AddValue("state", level);
        node.AddValue("size", size);
        node.AddValue("lastObservedTime", lastObservedTime);
        node.AddValue("lifetime", lifetime);
        return node;
    }

    public static ConfigNode CreateVesselNode(string vesselName, VesselType type, Orbit orbit, int stage, ConfigNode[] parts, ConfigNode[] additionalNodes)
    {
        ConfigNode node = new ConfigNode("VESSEL");
        node.AddValue("name", vesselName);
        node.AddValue("type", type);
        node.AddValue("stg", stage);
        ConfigNode o = new ConfigNode("ORBIT");
        o.AddValue("SMA", orbit.semiMajorAxis);
        o.AddValue("ECC", orbit.eccentricity);
        o.AddValue("INC", orbit.inclination);
        o.AddValue("REF", orbit.referenceBody.flightGlobalsIndex);
        node.nodes.Add(o);
        node.nodes.AddRange(parts);
        node.nodes.AddRange(additionalNodes);
        return node;
    }
}

public class Orbit
{
    static System.Random random = new System.Random();

    public double inclination;
    public double eccentricity;
    public double semiMajorAxis;
    public CelestialBody referenceBody;

    public Orbit(double inc, double e, double sma, CelestialBody body)
    {
        inclination = inc;
        eccentricity = e;
        semiMajorAxis = sma;
        referenceBody = body;
    }

    /// <summary>A circular orbit whose radius is drawn between the two radii.</summary>
    public static Orbit CreateRandomOrbitAround(CelestialBody body, double minRadius, double maxRadius)
    {
        return new Orbit(0, 0, minRadius + random.NextDouble() * (maxRadius - minRadius), body);
    }
}

#endregion

#region progress and facilities

public class ProgressNode
{
    public bool complete;
    public List<CelestialBody> bodies = new List<CelestialBody>();
}

public class ProgressTracking
{
    public static ProgressTracking Instance;

    Dictionary<string, ProgressNode> nodes = new Dictionary<string, ProgressNode>();

    public ProgressNode FindNode(string id)
    {
        ProgressNode node;
        nodes.TryGetValue(id, out node);
        return node;
    }

    public bool NodeComplete(params string[] ids)
    {
        foreach (string id in ids)
        {
            ProgressNode node = FindNode(id);
            if (node == null || !node.complete)
                return false;
        }
        return true;
    }

    ProgressNode Node(string id)
    {
        if (!nodes.ContainsKey(id))
            nodes[id] = new ProgressNode();
        return nodes[id];
    }

    public void Complete(string id)
    {
        Node(id).complete = true;
    }

    public void Reach(string id, CelestialBody body)
    {
        Node(id).bodies.Add(body);
    }

    public void SetRecord(double metres)
    {
        RecordsAltitude node = new RecordsAltitude();
        node.record = metres;
        nodes[typeof(RecordsAltitude).Name] = node;
    }
}

public enum SpaceCenterFacility { TrackingStation }

public static class ScenarioUpgradeableFacilities
{
    /// <summary>The level the game holds, from 0 to 1; the top level, 1, unless set.</summary>
    public static float GetFacilityLevel(SpaceCenterFacility facility)
    {
        float level;
        if (HighLogic.CurrentGame.facilityLevels.TryGetValue(facility, out level))
            return level;
        return 1f;
    }
}

public class GameVariables
{
    public enum OrbitDisplayMode { PatchedConics, AllOrbits }

    public static GameVariables Instance = new GameVariables();

    public OrbitDisplayMode GetOrbitDisplayMode(float level)
    {
        return level >= 1f ? OrbitDisplayMode.AllOrbits : OrbitDisplayMode.PatchedConics;
    }
}

public class MessageSystemButton
{
    public enum MessageButtonColor { GREEN }
    public enum ButtonIcons { MESSAGE }
}

#endregion

namespace Progress
{
    public class Progress_Orbit_Sun { }
    public class Progress_Orbit_Kerbin { }
    public class Progress_ReachAltitude_Space { }
    public class Progress_Launch { }
}

namespace KSPAchievements
{
    public class RecordsAltitude : ProgressNode
    {
        public double record;
    }
}
