/*
 * Sets up two on-kill items, a boss drop table offering them at equal weight, their English and
 * Spanish text, and two global hooks. On any inventory change each body gets an item behavior
 * sized by its stack, and on a death the server hands the victim's position to the killer's
 * behaviors. ChibakuBehavior, at most once per 5 s, spawns a Core object that drags non-boss
 * enemies toward it every physics tick and crushes at set times. DevastationBehavior picks the
 * strongest enemy near the kill and schedules meteors, each a delayed blast on the ground under
 * it. The firing flag is raised only while these item blasts fire.
 */
using System;
using KizunaMod.Ichiraku;
using R2API;
using RoR2;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Bonds;
using SasukeRinneganMod.Survivors.SasukeRinnegan.PerfectSusanoo;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Boss
{
    /// <summary>Two items set off by kills: Chibaku Tensei and Planetary Devastation.</summary>
    public static class RinneganItems
    {
        /// <summary>
        /// Prefix for every language key; CreateItem and AddTokens both append the item key and a
        /// suffix to it.
        /// </summary>
        public const string TOKEN = "QUANENIA_SASUKERINNEGAN_ITEM_";

        public static ItemDef chibaku;
        public static ItemDef devastation;
        public static ExplicitPickupDropTable dropTable;
        /// <summary>
        /// True only while an item blast fires; each try/finally puts it back even if Fire throws.
        /// </summary>
        internal static bool firing;

        // chibaku tensei: kill an enemy and a core of gravity forms where it died: it pulls enemies in and crushes them
        private const float chibakuEvery = 5f;
        private static readonly float[] chibakuDamage = { 8f, 12f, 12f };
        private static readonly float[] chibakuPull = { 15f, 20f, 20f };
        /// <summary>
        /// Crush radius, also used in Core as the gap between crushes: 8 / 4 = 2 s.
        /// </summary>
        private const float chibakuCrush = 8f;
        private const float chibakuHold = 2f;
        private const float chibakuHoldLong = 4f; // III: the core lasts twice as long and crushes twice
        /// <summary>
        /// Base of the per-tick pull force in Core.Pull.
        /// </summary>
        private const float pullSpeed = 14f;

        // planetary devastation: kill an enemy and a meteor falls on the strongest enemy near by
        private const float devastationEvery = 5f;
        /// <summary>
        /// Search radius for the meteor target, and the reach given to the ground probe under it.
        /// </summary>
        private const float devastationReach = 30f;
        private const float meteorRadius = 11f;
        private const float meteorDamage = 7f;
        private const float bigRadius = 16f;
        private const float bigDamage = 25f;
        private const float bigStun = 2f;
        /// <summary>
        /// Seconds from a meteor's launch to its blast; the flying rock uses the same time, so the
        /// two line up.
        /// </summary>
        private const float meteorFall = 0.6f;
        /// <summary>
        /// Delay between meteors in one volley: three launch at 0, 0.25 and 0.5 s and land at 0.6,
        /// 0.85 and 1.1 s.
        /// </summary>
        private const float meteorGap = 0.25f;

        /// <summary>Sets both items up: their defs with a rock pickup, the boss's drop table, their words and the kill hooks.</summary>
        public static void Init(AssetBundle bundle)
        {
            // Each icon falls back to another bundle sprite; the two pickup rocks differ only in
            // size, 1 against 1.4.
            chibaku = CreateItem("SasukeRinneganChibakuTensei", "CHIBAKU", Icon(bundle, "texSasukeRinneganSpecialIcon", "texSasukeRinneganPassiveIcon"),
                RockPickup("SasukeRinneganChibakuPickup", 1f), ItemTag.Damage, ItemTag.OnKillEffect);
            devastation = CreateItem("SasukeRinneganPlanetaryDevastation", "DEVASTATION", Icon(bundle, "texSasukeRinneganPerfectSpecialIcon", "texSasukeRinneganSpecialIcon"),
                RockPickup("SasukeRinneganDevastationPickup", 1.4f), ItemTag.Damage, ItemTag.OnKillEffect);
            // Built after both items, since the table holds their defs.
            dropTable = Table("SasukeRinneganBossDropTable", chibaku, devastation);
            AddTokens();
            // The handlers are added here, so Init must run once or every inventory change and
            // kill would be handled twice.
            CharacterBody.onInventoryChangedGlobal += OnInventoryChanged;
            GlobalEventManager.onCharacterDeathGlobal += OnCharacterDeath;
        }

        // -- the art --------------------------------------------------------------------------

        private static Sprite Icon(AssetBundle bundle, string name, string fallback)
        {
            Sprite icon = bundle.LoadAsset<Sprite>(name);
            // A missing sprite takes the fallback; if both are missing the result is null, which
            // CreateItem warns about.
            return icon != null ? icon : bundle.LoadAsset<Sprite>(fallback);
        }

        private static ExplicitPickupDropTable Table(string name, ItemDef one, ItemDef other)
        {
            ExplicitPickupDropTable table = ScriptableObject.CreateInstance<ExplicitPickupDropTable>();
            table.name = name;
            // DontUnloadUnusedAsset keeps the runtime-made table from being unloaded as unused.
            table.hideFlags = HideFlags.DontUnloadUnusedAsset;
            table.canDropBeReplaced = false;
            // Two entries of weight 1, so each item gets half the rolls.
            table.pickupEntries = new[]
            {
                new ExplicitPickupDropTable.PickupDefEntry { pickupDef = one, pickupWeight = 1f },
                new ExplicitPickupDropTable.PickupDefEntry { pickupDef = other, pickupWeight = 1f }
            };
            return table;
        }

        // ---------------------------------------------------------------------------------- the two powers

        private static void OnInventoryChanged(CharacterBody body)
        {
            if (body == null || body.inventory == null) return;
            // Runs for every body on any inventory change; the effective count sets the stack, and
            // a count of zero removes the behavior.
            body.AddItemBehavior<ChibakuBehavior>(body.inventory.GetItemCountEffective(chibaku));
            body.AddItemBehavior<DevastationBehavior>(body.inventory.GetItemCountEffective(devastation));
        }

        private static void OnCharacterDeath(DamageReport report)
        {
            // Server only, and only when both attacker and victim bodies are known.
            if (!NetworkServer.active || report == null || report.attackerBody == null || report.victimBody == null) return;
            // A self-kill triggers nothing.
            if (report.attackerBody == report.victimBody) return;

            ChibakuBehavior chibakuAb = report.attackerBody.GetComponent<ChibakuBehavior>();
            // Both behaviors can fire on the same kill, each with its own cooldown.
            if (chibakuAb != null) chibakuAb.Killed(report.victimBody.corePosition);

            DevastationBehavior devAb = report.attackerBody.GetComponent<DevastationBehavior>();
            if (devAb != null) devAb.Killed(report.victimBody.corePosition);
        }

        private static ItemDef CreateItem(string name, string token, Sprite icon, GameObject model, params ItemTag[] tags)
        {
            ItemDef def = ScriptableObject.CreateInstance<ItemDef>();
            def.name = name;
            // Keys are TOKEN + the item key + a suffix, e.g. TOKEN + CHIBAKU_NAME, matching what
            // AddTokens writes.
            def.nameToken = TOKEN + token + "_NAME";
            def.pickupToken = TOKEN + token + "_PICKUP";
            def.descriptionToken = TOKEN + token + "_DESC";
            def.loreToken = TOKEN + token + "_LORE";
            KizunaTier.Assign(def);
            def.pickupIconSprite = icon;
            def.pickupModelPrefab = model;
            def.canRemove = true;
            def.hidden = false;
            def.tags = tags;
            // Both items require the Kizuna expansion.
            def.requiredExpansion = KizunaMod.KizunaExpansion.def;

            if (icon == null) Log.Warning("item " + name + ": no icon in the bundle");
            // Registered with the content even when the icon is missing.
            Modules.Content.AddItemDef(def);
            return def;
        }

        private static GameObject RockPickup(string name, float across)
        {
            var holder = new GameObject(name + "Holder");
            // The holder is inactive first, so the rock, camera points and panel parameters are
            // built under an inactive parent; the tree is then cloned into a prefab and the holder
            // with its original tree destroyed.
            holder.SetActive(false);
            var root = new GameObject(name);
            root.transform.SetParent(holder.transform, false);
            RgVfx.Rock(root.transform, across);

            var focus = new GameObject("FocusPoint");
            focus.transform.SetParent(root.transform, false);
            var cam = new GameObject("CameraPosition");
            cam.transform.SetParent(root.transform, false);
            // The preview camera sits 2.2 behind and 0.35 above the focus point at the origin.
            cam.transform.localPosition = new Vector3(0f, 0.35f, -2.2f);

            ModelPanelParameters panel = root.AddComponent<ModelPanelParameters>();
            panel.focusPointTransform = focus.transform;
            panel.cameraPositionTransform = cam.transform;
            panel.modelRotation = Quaternion.identity;
            panel.minDistance = 1.2f;
            panel.maxDistance = 4f;

            // The false argument leaves the clone unregistered for networking.
            GameObject pickup = R2API.PrefabAPI.InstantiateClone(root, name, false);
            UnityEngine.Object.Destroy(holder);
            return pickup;
        }

        // one meteor: a rock falls on the target and strikes where it lands; the big one also stuns
        private static void Fall(CharacterBody owner, CharacterBody aim, bool big)
        {
            if (owner == null || owner.teamComponent == null || aim == null) return;
            // The point is fixed at launch from the ground near the target's feet, so a target
            // that moves during the 0.6 s fall can leave it.
            Vector3 point = RgStrike.Ground(aim.footPosition, 2f, devastationReach);

            // The rock starts 50 up plus a random offset within 10 m and ends 1 above the point in
            // meteorFall seconds; big ones are drawn at 12 instead of 6.
            RgVfx.Fly(RgVfx.Look.Rock, point + Vector3.up * 50f + UnityEngine.Random.insideUnitSphere * 10f,
                      point + Vector3.up, meteorFall, big ? 12f : 6f, 0f);

            RgStrike.After(meteorFall, () =>
            {
                // Checked again in the callback, since the owner can be destroyed during the fall.
                if (owner == null || owner.teamComponent == null) return;

                // Example: owner damage 12 gives 84 in 11 m for a meteor and 300 in 16 m for the
                // big one, with no falloff across the radius.
                float radius = big ? bigRadius : meteorRadius;
                var flags = DamageTypeCombo.Generic;
                if (big) flags.damageType |= DamageType.Stun1s; // the third one and only the third
                // Raised for this Fire only.
                firing = true;

                try
                {
                    var attack = new BlastAttack
                    {
                        attacker = owner.gameObject,
                        inflictor = owner.gameObject,
                        teamIndex = owner.teamComponent.teamIndex,
                        position = point,
                        radius = radius,
                        baseDamage = owner.damage * (big ? bigDamage : meteorDamage),
                        procCoefficient = 1f,
                        crit = owner.RollCrit(),
                        falloffModel = BlastAttack.FalloffModel.None,
                        attackerFiltering = AttackerFiltering.NeverHitSelf,
                        damageColorIndex = DamageColorIndex.Item,
                        damageType = flags,
                        baseForce = big ? 2000f : 900f
                    };
                    attack.Fire();
                }
                finally { firing = false; }

                // The crash effect is scaled to the blast radius and sent to clients.
                if (PerfectContent.meteorCrashEffect != null)
                    EffectManager.SpawnEffect(PerfectContent.meteorCrashEffect, new EffectData { origin = point, scale = radius }, transmit: true);

                // On top of the stun damage type, the big meteor stuns for bigStun seconds every
                // body in the circle that is not on the owner's team.
                if (big)
                {
                    foreach (CharacterBody body in CharacterBody.readOnlyInstancesList)
                    {
                        if (body == null || body.teamComponent == null) continue;
                        if (body.teamComponent.teamIndex == owner.teamComponent.teamIndex) continue;
                        if (RgStrike.InCircle(point, radius, body, radius, radius)) RgStrike.Stun(body, bigStun);
                    }
                }
            });
        }

        // -- the words --------------------------------------------------------------------------

        private static void AddTokens()
        {
            // The numbers in these texts are written out, not read from the constants, so changing
            // a value above means changing the English and both Spanish texts too.
            string chibakuPre = TOKEN + "CHIBAKU_";
            string devastationPre = TOKEN + "DEVASTATION_";

            Modules.Language.Add(chibakuPre + "NAME", "Chibaku Tensei");
            Modules.Language.Add(chibakuPre + "PICKUP", "Killing an enemy leaves a core of gravity that pulls enemies in and crushes them.");
            Modules.Language.Add(chibakuPre + "DESC", "Every <style=cIsUtility>5s</style>, killing an enemy leaves a <style=cIsUtility>core of gravity</style> where it died: it pulls enemies within <style=cIsUtility>15m</style> for <style=cIsUtility>2s</style> and crushes them for <style=cIsDamage>800%</style> base damage in <style=cIsDamage>8m</style>." +
                             "\n<style=cStack>Level II:</style> <style=cIsDamage>1200%</style>, pulling from <style=cIsUtility>20m</style>." +
                             "\n<style=cStack>Level III:</style> the core lasts <style=cIsUtility>4s</style> and crushes <style=cIsDamage>twice</style>.");
            Modules.Language.Add(chibakuPre + "LORE", "The Rinnegan's gravity, bound to a single point: everything near is dragged to it and pressed into stone. He used it to make a moon once. Whoever carries this only makes small ones.");

            Modules.Language.Add(devastationPre + "NAME", "Planetary Devastation");
            Modules.Language.Add(devastationPre + "PICKUP", "Killing an enemy brings a meteor down on the strongest enemy nearby.");
            Modules.Language.Add(devastationPre + "DESC", "Every <style=cIsUtility>5s</style>, killing an enemy brings a <style=cIsDamage>meteor</style> down on the strongest enemy within <style=cIsUtility>30m</style> (a boss before an elite before anyone): <style=cIsDamage>700%</style> base damage in <style=cIsDamage>11m</style>." +
                             "\n<style=cStack>Level II:</style> <style=cIsDamage>2 meteors</style>." +
                             "\n<style=cStack>Level III:</style> <style=cIsDamage>3</style>, the third a huge one: <style=cIsDamage>2500%</style> in <style=cIsDamage>16m</style>, <style=cIsUtility>stunning</style>.");
            Modules.Language.Add(devastationPre + "LORE", "The Perfect Susanoo raised its hand and the sky came down in pieces. The rocks that fell into the river at the Valley of the End are still there, steaming.");

            // The same four keys per item again for two Spanish locales.
            foreach (string lang in new[] { "es-419", "es-ES" })
            {
                Modules.Language.Add(chibakuPre + "NAME", "Chibaku Tensei", lang);
                Modules.Language.Add(chibakuPre + "PICKUP", "Matar a un enemigo deja un núcleo de gravedad que atrae a los enemigos y los aplasta.", lang);
                Modules.Language.Add(chibakuPre + "DESC", "Cada <style=cIsUtility>5 s</style>, matar a un enemigo deja un <style=cIsUtility>núcleo de gravedad</style> donde murió: atrae a los enemigos a <style=cIsUtility>15 m</style> durante <style=cIsUtility>2 s</style> y los aplasta con un <style=cIsDamage>800 %</style> de daño base en <style=cIsDamage>8 m</style>." +
                                 "\n<style=cStack>Nivel II:</style> <style=cIsDamage>1200 %</style>, y atrae desde <style=cIsUtility>20 m</style>." +
                                 "\n<style=cStack>Nivel III:</style> el núcleo dura <style=cIsUtility>4 s</style> y aplasta <style=cIsDamage>dos veces</style>.", lang);
                Modules.Language.Add(chibakuPre + "LORE", "La gravedad del Rinnegan atada a un solo punto: todo lo cercano es arrastrado hacia él y prensado en piedra. Él hizo una luna así una vez. Quien lleve esto solo hace lunas pequeñas.", lang);

                Modules.Language.Add(devastationPre + "NAME", "Devastación planetaria", lang);
                Modules.Language.Add(devastationPre + "PICKUP", "Matar a un enemigo hace caer un meteorito sobre el enemigo más fuerte cercano.", lang);
                Modules.Language.Add(devastationPre + "DESC", "Cada <style=cIsUtility>5 s</style>, matar a un enemigo hace caer un <style=cIsDamage>meteorito</style> sobre el enemigo más fuerte a <style=cIsUtility>30 m</style> (un jefe antes que un élite, y este antes que cualquiera): <style=cIsDamage>700 %</style> de daño base en <style=cIsDamage>11 m</style>." +
                                 "\n<style=cStack>Nivel II:</style> <style=cIsDamage>2 meteoritos</style>." +
                                 "\n<style=cStack>Nivel III:</style> <style=cIsDamage>3</style>, el tercero enorme: <style=cIsDamage>2500 %</style> en <style=cIsDamage>16 m</style>, y <style=cIsUtility>aturde</style>.", lang);
                Modules.Language.Add(devastationPre + "LORE", "El Susanoo perfecto alzó la mano y el cielo cayó a pedazos. Las rocas que cayeron al río del Valle del Fin siguen allí, humeando.", lang);
            }
        }

        /// <summary>Levels I / II / III: a harder crush and a wider pull, then a core that lasts 4 s and crushes twice.</summary>
        public class ChibakuBehavior : CharacterBody.ItemBehavior
        {
            /// <summary>
            /// fixedTime before which kills are ignored; it starts at 0, so the first kill fires.
            /// </summary>
            private float readyAt;

            public void Killed(Vector3 at)
            {
                if (Time.fixedTime < readyAt) return;
                // The cooldown starts on every accepted kill.
                readyAt = Time.fixedTime + chibakuEvery;
                // A stack above 3 counts as level III, and the clamp keeps level - 1 inside the
                // arrays.
                Core.Begin(body, at, Mathf.Clamp(stack, 1, 3));
            }
        }

        /// <summary>The core itself: pulls, waits, crushes.</summary>
        private class Core : MonoBehaviour
        {
            private CharacterBody owner;
            private int level;
            private float age;
            /// <summary>
            /// Age at the next crush; moved on 2 s after each crush.
            /// </summary>
            private float next;
            /// <summary>
            /// Age at which the core removes itself.
            /// </summary>
            private float hold;
            private int crushes;

            public static void Begin(CharacterBody owner, Vector3 at, int level)
            {
                var go = new GameObject("SasukeRinneganChibakuCore");
                go.transform.position = at;
                Core core = go.AddComponent<Core>();
                core.owner = owner;
                core.level = level;
                core.hold = level >= 3 ? chibakuHoldLong : chibakuHold;
                core.next = level >= 3 ? 2f : core.hold; // III crushes twice, two seconds apart

                // The pull effect is scaled to half the pull range: 7.5 at level I, 10 at II and
                // III.
                if (SasukeAssets.chibakuPullEffect != null)
                    EffectManager.SpawnEffect(SasukeAssets.chibakuPullEffect, new EffectData { origin = at, scale = chibakuPull[level - 1] * 0.5f }, transmit: true);
            }

            private void FixedUpdate()
            {
                // Age advances before the checks, so timings count from the first physics tick.
                age += Time.fixedDeltaTime;
                // A lost owner or team ends the core at once, before Pull or Crush read them.
                if (owner == null || owner.teamComponent == null) { Destroy(gameObject); return; }

                Pull();
                // Crush comes before the hold check so the last crush lands on the tick the core
                // ends.
                if (age >= next)
                {
                    Crush();
                    crushes++;
                    next += chibakuCrush / 4f;
                }

                if (age >= hold) Destroy(gameObject);
            }

            private void Pull()
            {
                float range = chibakuPull[level - 1];
                TeamIndex ally = owner.teamComponent.teamIndex;

                foreach (CharacterBody body in CharacterBody.readOnlyInstancesList)
                {
                    // Bosses are never pulled; dead bodies and the owner's team are skipped too.
                    if (body == null || body.isBoss) continue;
                    if (body.healthComponent == null || !body.healthComponent.alive) continue;
                    if (body.teamComponent == null || body.teamComponent.teamIndex == ally) continue;

                    Vector3 toCore = transform.position - body.corePosition;
                    // Out of range, or within 1 m of the core, is skipped; the inner cut spares
                    // bodies already at the centre and avoids normalizing a near-zero vector.
                    if (toCore.sqrMagnitude > range * range || toCore.sqrMagnitude < 1f) continue;

                    // Mass comes from the motor, else the rigidbody, else 100.
                    float mass = body.characterMotor != null ? body.characterMotor.mass : body.rigidbody != null ? body.rigidbody.mass : 100f;
                    // Force is direction × 14 × mass × tick × 4: mass 100 with a 0.02 s tick gives
                    // 112 per tick; scaling by mass keeps the pull alike for light and heavy
                    // bodies.
                    body.healthComponent.TakeDamageForce(toCore.normalized * pullSpeed * mass * Time.fixedDeltaTime * 4f, alwaysApply: true);
                }
            }

            private void Crush()
            {
                firing = true;
                try
                {
                    // Full damage across 8 m with no falloff: owner damage times 8 at level I,
                    // times 12 at II and III.
                    new BlastAttack
                    {
                        attacker = owner.gameObject,
                        inflictor = owner.gameObject,
                        teamIndex = owner.teamComponent.teamIndex,
                        position = transform.position,
                        radius = chibakuCrush,
                        baseDamage = owner.damage * chibakuDamage[level - 1],
                        procCoefficient = 1f,
                        crit = owner.RollCrit(),
                        falloffModel = BlastAttack.FalloffModel.None,
                        attackerFiltering = AttackerFiltering.NeverHitSelf,
                        damageColorIndex = DamageColorIndex.Item,
                        damageType = DamageTypeCombo.Generic,
                        baseForce = 600f
                    }.Fire();
                }
                finally { firing = false; }

                // Crush effect scaled to the 8 m radius and sent to clients.
                if (SasukeAssets.chibakuCrushEffect != null)
                    EffectManager.SpawnEffect(SasukeAssets.chibakuCrushEffect, new EffectData { origin = transform.position, scale = chibakuCrush }, transmit: true);
            }
        }

        /// <summary>Levels I / II / III: 1 meteor, 2, then one of them huge. On a kill, the strongest enemy in 30 m.</summary>
        public class DevastationBehavior : CharacterBody.ItemBehavior
        {
            private float readyAt;

            public void Killed(Vector3 at)
            {
                // A kill with no enemy in reach neither fires nor starts the cooldown.
                if (Time.fixedTime < readyAt) return;
                CharacterBody aim = Strongest(at);
                if (aim == null) return;

                readyAt = Time.fixedTime + devastationEvery;
                // One meteor per stack, capped at 3.
                int meteors = Mathf.Clamp(stack, 1, 3);

                for (int i = 0; i < meteors; i++)
                {
                    // Only with three meteors, and only the last, is big.
                    bool big = meteors >= 3 && i == meteors - 1;
                    // The delayed call captures these locals rather than the behavior's own
                    // fields.
                    CharacterBody owner = body;
                    CharacterBody struck = aim;
                    // Meteor i launches after i × 0.25 s.
                    RgStrike.After(i * meteorGap, () => RinneganItems.Fall(owner, struck, big));
                }
            }

            /// <summary>The strongest enemy in reach: a boss before an elite before anyone, then the most health.</summary>
            private CharacterBody Strongest(Vector3 at)
            {
                // Read before the loop, because inside it body names the candidate and hides the
                // field; without a team the owner counts as Player.
                TeamIndex ally = body.teamComponent != null ? body.teamComponent.teamIndex : TeamIndex.Player;
                CharacterBody pick = null;
                // Starts below every rank, so the first valid enemy is taken.
                int worth = -1;
                float hp = 0f;

                foreach (CharacterBody body in CharacterBody.readOnlyInstancesList)
                {
                    if (body == null || body.healthComponent == null || !body.healthComponent.alive) continue;
                    if (body.teamComponent == null) continue;
                    // Allies and neutral bodies are never picked.
                    if (body.teamComponent.teamIndex == ally || body.teamComponent.teamIndex == TeamIndex.Neutral) continue;
                    if ((body.corePosition - at).sqrMagnitude > devastationReach * devastationReach) continue;

                    // Boss 2, elite 1, other 0; a higher rank wins outright and equal ranks go to
                    // more combined health, so a nearly dead boss beats a full-health elite.
                    int value = body.isBoss ? 2 : body.isElite ? 1 : 0;
                    float combined = body.healthComponent.combinedHealth;
                    if (value > worth || (value == worth && combined > hp))
                    {
                        pick = body;
                        worth = value;
                        hp = combined;
                    }
                }
                return pick;
            }
        }
    }
}
