/*
 * Tests ModuleBigBoom by loading it from BigBoom.cfg in the working directory and detonating it
 * among vessels placed along the x axis, each carrying one part. The constructor resets the static
 * scene before every test, and helpers build craft, buildings and started bombs. A part that is
 * gone from its craft's list counts as destroyed, and a building counts as destroyed when
 * IsDestroyed is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TordaRex;
using Xunit;
using Object = UnityEngine.Object;

public class ModuleBigBoomTests
{
    private static readonly CelestialBody Kerbin = new CelestialBody { bodyName = "Kerbin" };

    // Every test starts from an empty scene on Kerbin.
    public ModuleBigBoomTests()
    {
        // Destroying every live object drops earlier tests' buildings and modules from
        // FindObjectsOfType and runs their OnDestroy; vessels are not objects, so they are cleared
        // separately.
        Array.ForEach(Object.FindObjectsOfType<Object>(), Object.Destroy);
        FlightGlobals.Vessels.Clear();
        FlightGlobals.Bodies = new List<CelestialBody> { Kerbin };
        FlightGlobals.currentMainBody = Kerbin;
    }

    private static Vessel Craft(double x, bool packed = false)
    {
        var craft = new Vessel { position = new Vector3d { x = x }, packed = packed };
        craft.parts.Add(new Part { vessel = craft });
        return craft;
    }

    private static DestructibleBuilding Building(double x)
    {
        var building = new DestructibleBuilding();
        building.transform.position.x = x;
        return building;
    }

    // Loads the bomb from its .cfg onto the vessel and starts it in flight, as the game does.
    private static ModuleBigBoom Bomb(Vessel vessel, string cfg = "BigBoom.cfg")
    {
        var bomb = (ModuleBigBoom)Part.Load(cfg, vessel).modules[0];
        bomb.OnStart(PartModule.StartState.Flying);
        return bomb;
    }

    [Fact]
    public void MenuDetonationHitsUnpackedCraftInRangeAndTheSpaceCenterOnce()
    {
        var near = Craft(1000);
        var packed = Craft(1000, true);
        var buildings = new[] { Building(40000), Building(90000) };
        var bomb = Bomb(Craft(0));
        // Captured before detonating, because explode removes each part from its vessel's list;
        // index 0 is the carrier craft's own part and the bomb part follows it.
        var expected = new[] { near.parts[0], bomb.vessel.parts[0], bomb.part };
        var dead = new List<Part>();
        // onPartDie is static and the constructor does not clear it, so the handler is removed
        // right after use; the same method group compares equal, so Remove finds it.
        GameEvents.onPartDie.Add(dead.Add);
        bomb.DetonateManual();
        GameEvents.onPartDie.Remove(dead.Add);
        Assert.Equal(expected, dead);
        Assert.Single(packed.parts);
        // The building at 90000 lies beyond the default radius of 50000 yet still falls, so the
        // space center goes down as a whole.
        Assert.All(buildings, b => Assert.True(b.IsDestroyed));
        var later = Craft(1000);
        // A second detonation must not reach a craft created after the first.
        bomb.DetonateManual();
        Assert.Single(later.parts);
    }

    [Fact]
    public void OwnPartDeathDetonatesUntilTheModuleIsDestroyed()
    {
        var near = Craft(1000);
        var bomb = Bomb(Craft(0));
        // The death of an unrelated part must not set off the bomb.
        Craft(90000).parts[0].explode();
        Assert.Single(near.parts);
        bomb.part.explode();
        Assert.Empty(near.parts);
        var unloaded = Bomb(Craft(0));
        // Once the module is destroyed, its part's death no longer detonates.
        Object.Destroy(unloaded);
        var later = Craft(1000);
        unloaded.part.explode();
        Assert.Single(later.parts);
    }

    [Fact]
    public void BlastRadiusComesFromTheCfgOrStaysAtTheDefault()
    {
        var cfg = Path.GetTempFileName();
        // An empty line removes the setting, so the radius stays at 50000.
        foreach (var (line, radius) in new[] { ("blastRadius = 1000", 1000), ("", 50000) })
        {
            File.WriteAllText(cfg, File.ReadAllText("BigBoom.cfg").Replace("blastRadius = 50000", line));
            // For a radius of 1000 these sit at 999 and 1001.
            var inside = Craft(radius - 1);
            var beyond = Craft(radius + 1);
            Bomb(Craft(0), cfg).DetonateManual();
            Assert.Empty(inside.parts);
            Assert.Single(beyond.parts);
        }
    }

    [Fact]
    public void WithoutAVesselNothingExplodesAndLaterCallsStayBlocked()
    {
        var near = Craft(1000);
        // With a null vessel, Part.Load adds the part to no vessel.
        var bomb = Bomb(null);
        bomb.DetonateManual();
        bomb.part.vessel = Craft(0);
        bomb.DetonateManual();
        Assert.Single(near.parts);
    }

    [Fact]
    public void SpaceCenterFallsOnlyOnKerbinWhenItsFirstBuildingIsInRange()
    {
        // The first building by creation order sits at 60000, outside the radius, so the one at
        // 1000 must not fall either.
        var buildings = new[] { Building(60000), Building(1000) };
        Bomb(Craft(0)).DetonateManual();
        Object.Destroy(buildings[0]);
        // This unnamed body is not Kerbin, so even an in-range first building stays.
        FlightGlobals.currentMainBody = new CelestialBody();
        Bomb(Craft(0)).DetonateManual();
        Assert.DoesNotContain(buildings, b => b.IsDestroyed);
    }
}
