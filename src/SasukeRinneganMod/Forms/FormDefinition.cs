using System;
using BepInEx.Configuration;
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace SasukeRinneganMod.Forms
{
    // A transformation fed by a gauge: entered from the loadout choice with the key, drained while held,
    // with its own buff, four skills, renderers, pose, scale and camera.
    public class FormDefinition
    {
        public string bodyName;
        public SkillDef choice;
        public BuffDef formBuff;
        public BuffDef gaugeBuff;
        public float gaugeMax;
        public float enterThreshold;
        public float drainPerSecond;
        public ConfigEntry<KeyboardShortcut> key;

        public SkillDef primary;
        public SkillDef secondary;
        public SkillDef utility;
        public SkillDef special;

        public string[] formRenderers;
        public string[] normalRenderers;
        public string animatorParameter;
        public float modelScale;
        public Vector3 cameraPosition;
        public float cameraPivotOffset;

        public string nameToken;
        public string descriptionToken;
        public Sprite icon;
        public Color color;

        public Func<EntityState> enterState;
        public Func<EntityState> exitState;
        public Action<CharacterBody> onServerRanDry;
        public Action<CharacterBody, float> onServerLeftover;
    }
}
