using System;
using BepInEx.Configuration;
using EntityStates;
using RoR2;
using UnityEngine;

namespace SasukeRinneganMod.Ogi
{
    // A gauge-charged Ogi: which body, the buff whose stacks hold the gauge, what a cast costs, the key,
    // and which state goes on which machine.
    public class OgiDefinition
    {
        public string bodyName;
        public BuffDef gaugeBuff;
        public float gaugeMax;
        public float castThreshold;
        public ConfigEntry<KeyboardShortcut> key;
        public Func<EntityState> castState;
        public string machineName;
        public InterruptPriority priority;

        public string nameToken;
        public string descriptionToken;
        public Sprite icon;
        public Color color;
    }
}
