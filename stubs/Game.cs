// Stand-in for the game's API, which ships only with the game: what the mod calls, and part loading.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

/// <summary>
/// Imitates the game's types that the mod uses. Vessels register in FlightGlobals.Vessels when
/// constructed, and Part.Load builds modules from a .cfg by reflection. Part.explode removes the
/// part from its vessel, fires onPartDie, then destroys its modules.
/// </summary>
public struct Vector3d
{
    public double x, y, z;

    public static double Distance(Vector3d a, Vector3d b) =>
        Math.Sqrt(Math.Pow(a.x - b.x, 2) + Math.Pow(a.y - b.y, 2) + Math.Pow(a.z - b.z, 2));

    public override string ToString() => $"({x}, {y}, {z})";
}

public class KSPField : Attribute
{
    public bool isPersistant;
}

public class KSPEvent : Attribute
{
    public bool guiActive, guiActiveEditor, active;
    public string guiName;
}

public class EventData<T> : List<Action<T>>
{
    // A copy is walked: a handler may destroy modules, which unsubscribe.
    public void Fire(T data)
    {
        foreach (var handler in ToArray())
        {
            handler(data);
        }
    }
}

public static class GameEvents
{
    public static EventData<Part> onPartDie = new EventData<Part>();
}

public class PartModule : UnityEngine.MonoBehaviour
{
    public enum StartState { Flying }

    public Part part;

    public Vessel vessel => part.vessel;

    public virtual void OnStart(StartState state)
    {
    }
}

public class Part
{
    public Vessel vessel;
    public List<PartModule> modules = new List<PartModule>();

    public void explode()
    {
        vessel?.parts.Remove(this);
        GameEvents.onPartDie.Fire(this);
        modules.ForEach(UnityEngine.Object.Destroy);
    }

    // As the game does, each MODULE's class is found by its name and its [KSPField]s set from the .cfg.
    public static Part Load(string cfg, Vessel vessel)
    {
        var part = new Part { vessel = vessel };
        vessel?.parts.Add(part);
        string node = null;
        foreach (var line in File.ReadAllLines(cfg))
        {
            var pair = line.Split('=').Select(s => s.Trim()).ToArray();
            if (pair.Length == 1)
            {
                // A node's name or its closing brace says which node the values below are in.
                node = pair[0] == "{" || pair[0] == "" ? node : pair[0];
            }
            else if (node == "MODULE" && pair[0] == "name")
            {
                var type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                    .First(t => t.Name == pair[1]);
                part.modules.Add((PartModule)Activator.CreateInstance(type));
                part.modules.Last().part = part;
            }
            else if (node == "MODULE")
            {
                var field = part.modules.Last().GetType().GetField(pair[0]);
                if (field != null && field.IsDefined(typeof(KSPField), true))
                {
                    var value = Convert.ChangeType(pair[1], field.FieldType, CultureInfo.InvariantCulture);
                    field.SetValue(part.modules.Last(), value);
                }
            }
        }
        return part;
    }
}

public enum VesselType { Ship }

public class Vessel
{
    public string vesselName;
    public VesselType vesselType;
    public bool packed;
    public Vector3d position;
    public List<Part> parts = new List<Part>();

    // A vessel is in the scene from its creation.
    public Vessel() => FlightGlobals.Vessels.Add(this);

    public Vector3d GetWorldPos3D() => position;
}

public class CelestialBody
{
    public string bodyName;
}

public static class FlightGlobals
{
    public static List<Vessel> Vessels = new List<Vessel>();
    public static List<CelestialBody> Bodies = new List<CelestialBody>();
    public static CelestialBody currentMainBody;

    public static CelestialBody GetBodyByName(string name) => Bodies.Find(b => b.bodyName == name);
}

public class DestructibleBuilding : UnityEngine.MonoBehaviour
{
    public bool IsDestroyed;

    public void Demolish() => IsDestroyed = true;
}

namespace KSP.UI.Screens
{
    public enum ScreenMessageStyle { UPPER_LEFT }

    public static class ScreenMessages
    {
        /// <summary>
        /// Only writes the text to the console and ignores duration and style, unlike the game,
        /// which shows the message on screen for that time.
        /// </summary>
        public static void PostScreenMessage(string text, float duration, ScreenMessageStyle style) =>
            Console.WriteLine(text);
    }
}
