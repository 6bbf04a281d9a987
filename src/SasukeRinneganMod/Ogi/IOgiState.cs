using EntityStates;
using RoR2;
using R2API;
using UnityEngine;
using UnityEngine.Networking;
using SasukeRinneganMod.Survivors.SasukeRinnegan;
using SasukeRinneganMod.Modules;
using RoR2.Projectile;
using Rewired;
using Random = UnityEngine.Random;
namespace SasukeRinneganMod.Ogi
{
    public interface IOgiState
    {
        void Again();
    }
}
