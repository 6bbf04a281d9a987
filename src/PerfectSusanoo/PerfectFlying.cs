/*
 * Declares an entity state with no members of its own, so entering, updating and leaving it run
 * only what BaseState provides.
 */
using EntityStates;
using KizunaMod.Survivors.Sasuke.Content;
using RoR2;
using RoR2.CharacterAI;
using RoR2.Projectile;
using SasukeRinneganMod.Forms;
using SasukeRinneganMod.Modules;
using SasukeRinneganMod.Overlays;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Components;
using UnityEngine;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.PerfectSusanoo {
    public class PerfectFlying : BaseState {
    }
}
