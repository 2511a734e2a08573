using System.Collections.Generic;
using KSP.UI.Screens;
using UnityEngine;

namespace TordaRex
{
    public class ModuleBigBoom : PartModule
    {
        // Allow configuration of the blast radius in the part .cfg
        [KSPField(isPersistant = true)]
        public float blastRadius = 50000f;

        private bool hasExploded = false;

        public override void OnStart(StartState state)
        {
            base.OnStart(state);
            // Subscribe to part destruction events
            GameEvents.onPartDie.Add(OnPartDieTrigger);
        }

        private void OnDestroy()
        {
            // Always clean up event subscriptions when the part is unloaded or destroyed
            GameEvents.onPartDie.Remove(OnPartDieTrigger);
        }

        /// <summary>
        /// Triggers when the part explodes naturally (radial or accidental damage).
        /// </summary>
        private void OnPartDieTrigger(Part p)
        {
            // onPartDie fires for every part in the game, so only this module's own part may set
            // off the blast.
            if (p == part)
            {
                TriggerExplosion();
            }
        }

        /// <summary>
        /// Allows manual detonation via a right-click context menu entry in flight view.
        /// </summary>
        [KSPEvent(guiActive = true, guiActiveEditor = false, guiName = "Detonate Nuke", active = true)]
        public void DetonateManual()
        {
            TriggerExplosion();
        }

        private void TriggerExplosion()
        {
            if (hasExploded)
            {
                return; // Prevent multiple calls
            }
            // The flag is set before anything else, so a part death raised by the explode calls
            // below re-enters and returns at once.
            hasExploded = true;

            // Without a vessel there is no position to measure from, so nothing explodes, and the
            // flag still blocks any later attempt.
            if (vessel == null)
            {
                return;
            }

            // World position of the nuke vessel
            Vector3d explosionPos = vessel.GetWorldPos3D();
            
            Debug.Log(
                $"[SuperBomb] Massive detonation initiated at 3D Pos: {explosionPos} with Radius: {blastRadius}m");
            
            // Display on-screen warning message
            ScreenMessages.PostScreenMessage("NUCLEAR DETONATION DETECTED!", 5f, ScreenMessageStyle.UPPER_LEFT);

            // 1. Destroy all other vessels/parts within the blast radius
            ExplodeAllObjectsInRange(explosionPos);

            // 2. Check for Kerbin KSC Structures within radius and demolish them
            DestroyKSCStructures(explosionPos);

            // 3. Explode this part itself
            if (part != null)
            {
                part.explode();
            }
        }

        private void ExplodeAllObjectsInRange(Vector3d explosionPos)
        {
            if (FlightGlobals.Vessels == null)
            {
                return;
            }

            // Use a temporary list copy to avoid collection modification errors during loop
            var activeVessels = new List<Vessel>(FlightGlobals.Vessels);

            foreach (var v in activeVessels)
            {
                // Packed vessels are on rails and are skipped, so only craft loaded near the
                // active vessel can be hit.
                if (v == null || v.packed)
                {
                    continue;
                }

                double dist = Vector3d.Distance(explosionPos, v.GetWorldPos3D());
                // The radius is compared in metres against the vessel's world position; with the
                // default 50000, a craft 49,999 m away is destroyed.
                if (dist <= blastRadius)
                {
                    Debug.Log(
                        $"[SuperBomb] Detonating vessel: {v.vesselName} (Type: {v.vesselType}) at distance: {dist:F0}m");

                    // Explode all parts on the vessel
                    if (v.parts != null)
                    {
                        // The parts are copied first, because exploding a part can change v.parts
                        // while the loop is still running.
                        var parts = new List<Part>(v.parts);
                        foreach (var p in parts)
                        {
                            // This part is excluded here because it explodes last, after the
                            // space-center check.
                            if (p != null && p != part)
                            {
                                p.explode();
                            }
                        }
                    }
                }
            }
        }

        private void DestroyKSCStructures(Vector3d explosionPos)
        {
            CelestialBody kerbin = FlightGlobals.GetBodyByName("Kerbin");
            // Buildings are only demolished while the current main body is the one named "Kerbin";
            // the lookup is by name, so a missing or renamed body leaves every building intact.
            if (kerbin == null || FlightGlobals.currentMainBody != kerbin)
            {
                return;
            }

            // Find all destructible buildings in the scene
            var buildings = Object.FindObjectsOfType<DestructibleBuilding>();
            if (buildings == null || buildings.Length == 0)
            {
                return;
            }

            // We use the first building as a representative anchor for the KSC center
            Vector3d kscAnchor = buildings[0].transform.position;
            // Only the first building found is measured, so the whole space center falls or stands
            // on one distance check, whatever the order Unity returns them in.
            double dist = Vector3d.Distance(explosionPos, kscAnchor);

            if (dist <= blastRadius)
            {
                Debug.Log($"[SuperBomb] KSC within blast zone ({dist:F0}m)! Obliterating structures.");
                foreach (var b in buildings)
                {
                    if (b != null)
                    {
                        b.Demolish();
                    }
                }
            }
        }
    }
}
