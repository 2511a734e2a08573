// Plays the game's part, run from the project's root: args are the space center's distance from the
// bomb, then each craft's.
using System;
using System.Linq;
using TordaRex;

public static class Program
{
    public static void Main(string[] args)
    {
        FlightGlobals.Bodies.Add(FlightGlobals.currentMainBody = new CelestialBody { bodyName = "Kerbin" });
        var center = new DestructibleBuilding();
        center.transform.position.x = double.Parse(args[0]);
        var crafts = args.Skip(1)
            .Select(d => new Vessel { vesselName = $"Craft at {d} m", position = { x = double.Parse(d) } }).ToList();
        crafts.ForEach(c => c.parts.Add(new Part { vessel = c }));
        var part = Part.Load("GameData/TordaRex/Parts/BigBoom.cfg", new Vessel { vesselName = "Bomb" });
        var bomb = (ModuleBigBoom)part.modules[0];
        bomb.OnStart(PartModule.StartState.Flying);
        bomb.DetonateManual();
        crafts.ForEach(c => Console.WriteLine(c.vesselName + ": " + (c.parts.Any() ? "stands" : "destroyed")));
        Console.WriteLine("Space center: " + (center.IsDestroyed ? "destroyed" : "stands"));
    }
}
