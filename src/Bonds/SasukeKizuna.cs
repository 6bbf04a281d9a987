/*
 * Wires Sasuke Rinnegan into the Kizuna bond system: Init registers the character, its combo parts
 * and their entity states, shared checks and prefabs, and subscribes to partner signals and two
 * global RoR2 events. Partner signals turn into Susanoo manifestations, tomoe or Ogi gauge for
 * bonded Sasukes in range. Each payout also draws a thread between the pair. The public static
 * methods are called from Sasuke's own skills to raise Kizuna signals or query partners such as
 * Minato's kunai and Zabuza's demon form. Several handlers only act while NetworkServer.active, so
 * their payouts happen on the server alone.
 */
using KizunaMod;
using R2API;
using RoR2;
using SasukeRinneganMod.Survivors.SasukeRinnegan;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Bonds
{
    internal static partial class SasukeKizuna
    {
        /// <summary>
        /// Payout tuning. With these values a Kirin signal carrying 9 bolts grants 1 + floor(9 / 4)
        /// = 3 manifestations.
        /// </summary>
        const int manifestationsPerKirin = 1, kirinBoltsPerManifestation = 4, manifestationsPerSageArt = 2;
        /// <summary>
        /// Ranges are in world units and are compared squared, so a 40 range tests sqrMagnitude
        /// against 1600.
        /// </summary>
        const float ogiRange = 40f, ogiShare = 0.5f, itachiRange = 40f,
            tomoePerDeath = 1f, demonRange = 40f, demonLifesteal = 0.1f, kunaiRange = 60f, kunaiAngle = 8f;

        public static void Init()
        {
            // The predicate counts Sasuke as charged only while the Indra buff asset is loaded and
            // the body carries it; the charge effect may be null if the swap effect asset is
            // missing.
            Kizuna.RegisterCharacter("SasukeRinneganBody", body =>
                SasukeBuffs.indraBuff && body.HasBuff(SasukeBuffs.indraBuff),
                CreateChargeEffect());
            // Ogi mastery levels are added through the Rivals registry.
            KizunaRivals.RegisterMastery("SasukeRinneganBody", false, SasukeRinneganMod.Ogi.OgiMastery.AddLevels);
            Kizuna.RegisterPart<IndraAshuraSasuke>("IndraAshura", "SasukeRinneganBody");
            Kizuna.RegisterPart<ChibakuKirinSasuke>("ChibakuKirin", "SasukeRinneganBody");
            Kizuna.RegisterPart<KagutsuchiBladeSasuke>("KagutsuchiBlade", "SasukeRinneganBody");
            Kizuna.RegisterPart<ShadowSwapSasuke>("ShadowSwap", "SasukeRinneganBody");
            Kizuna.RegisterPart<SwapShurikenSasuke>("SwapShuriken", "SasukeRinneganBody");
            Kizuna.RegisterPart<OutOfTimeSasuke>("OutOfTime", "SasukeRinneganBody");
            Kizuna.RegisterPart<IceMoonSasuke>("IceMoon", "SasukeRinneganBody");
            // Each registered part class is also added as an entity state, so the state machine
            // can enter it when the combo plays.
            Modules.Content.AddEntityState(typeof(IceMoonSasuke));
            Kizuna.RegisterPart<ExecutionSwapSasuke>("ExecutionSwap", "SasukeRinneganBody");
            Modules.Content.AddEntityState(typeof(ExecutionSwapSasuke));

            Modules.Content.AddEntityState(typeof(IndraAshuraSasuke));
            Modules.Content.AddEntityState(typeof(ChibakuKirinSasuke));
            Modules.Content.AddEntityState(typeof(KagutsuchiBladeSasuke));
            Modules.Content.AddEntityState(typeof(ShadowSwapSasuke));
            Modules.Content.AddEntityState(typeof(SwapShurikenSasuke));
            Modules.Content.AddEntityState(typeof(OutOfTimeSasuke));

            Kizuna.RegisterCheck("SasukeRinnegan.Burning", body =>
                SasukeBuffs.amaterasuBuff && body.HasBuff(SasukeBuffs.amaterasuBuff));
            // Other characters fetch the Amaterasu burn prefab under this key.
            Kizuna.Share("SasukeRinnegan.BlackFlames", SasukeAssets.amaterasuBurnPrefab);

            RinneganValley.Register();
            RinneganGift.Init();

            Kizuna.On("NarutoSixPaths.Ogi", OnSixPathsOgi);

            // one manifestation per Kirin, plus one for every four bolts
            Kizuna.On("SasukeShippuden.Kirin", signal => Manifest(signal.source, manifestationsPerKirin + Mathf.FloorToInt(signal.value / kirinBoltsPerManifestation)));
            // Each Rasengan signal grants one manifestation, while a Sage Art hit grants two.
            Kizuna.On("NarutoShippuden.Rasengan", signal => Manifest(signal.source, 1));
            Kizuna.On("NarutoSage.ArtHit", signal => Manifest(signal.source, manifestationsPerSageArt));

            // a burning body dying near a bonded Sasuke lends him a tomoe
            GlobalEventManager.onCharacterDeathGlobal += OnCharacterDeath;
            Kizuna.RegisterCheck("SasukeRinnegan.ChibakuHeld", ChibakuField.Holds);

            // Zabuza's demon: harm dealt by Sasuke's arm pays back as health
            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;

            InitArrivals();
        }

        // true while a bonded Zabuza in demon form stands within range
        public static bool OniFury(CharacterBody sasuke)
        {
            // AnyPair is a cheap early-out before walking partners when no Sasuke–Zabuza bond
            // exists.
            if (!sasuke || !Kizuna.AnyPair("SasukeRinneganBody", "ZabuzaBody")) return false;
            foreach (var zabuza in Kizuna.Partners(sasuke, "ZabuzaBody"))
                if (Kizuna.Check("Zabuza.Demon", zabuza)
                    && (zabuza.corePosition - sasuke.corePosition).sqrMagnitude <= demonRange * demonRange)
                    return true;
            return false;
        }

        // a share of the arm's damage returns as health while a bonded demon
        // Zabuza is near, and the thread pulses between them
        static void OnServerDamageDealt(DamageReport report)
        {
            // Runs only on the server, and ignores hits that dealt no damage or had no attacker
            // body.
            if (!NetworkServer.active || report?.damageInfo == null
                || !report.attackerBody || report.damageDealt <= 0f) return;
            var sasuke = report.attackerBody;
            if (!SasukeDamage.IsArm(report.damageInfo)
                || !Kizuna.Is(sasuke, "SasukeRinneganBody")) return;
            // The method returns after the first demon Zabuza in range, so one hit heals once even
            // with several qualifying partners. Example: 200 arm damage heals 200 × 0.1 = 20.
            foreach (var zabuza in Kizuna.Partners(sasuke, "ZabuzaBody"))
            {
                if (!Kizuna.Check("Zabuza.Demon", zabuza)
                    || (zabuza.corePosition - sasuke.corePosition).sqrMagnitude > demonRange * demonRange) continue;
                if (sasuke.healthComponent)
                    sasuke.healthComponent.Heal(report.damageDealt * demonLifesteal,
                        report.damageInfo.procChainMask, true);
                Kizuna.Thread(zabuza, sasuke);
                return;
            }
        }

        // a partner's Six Paths Ogi lends Ogi gauge to every bonded Sasuke in range
        static void OnSixPathsOgi(Kizuna.Signal signal)
        {
            if (!signal.source) return;
            // Unlike the lifesteal, every bonded Sasuke within 40 units of the Ogi caster gets 0.5
            // gauge, a flare and a thread.
            foreach (var sasuke in Kizuna.Partners(signal.source, "SasukeRinneganBody"))
            {
                if ((sasuke.corePosition - signal.source.corePosition).sqrMagnitude > ogiRange * ogiRange) continue;
                Ogi.OgiGauge.Lend(sasuke, ogiShare);
                Kizuna.Flare(sasuke);
                Kizuna.Thread(signal.source, sasuke);
            }
        }


        /// <summary>
        /// A null body raises the signal at the world origin instead of throwing.
        /// </summary>
        public static void OgiCast(CharacterBody sasuke) =>
            Kizuna.Raise("SasukeRinnegan.Ogi", sasuke, sasuke ? sasuke.corePosition : Vector3.zero);

        // a burning body died: the first bonded Mangekyou's Rinnegan partners
        // in range each get a tomoe
        static void OnCharacterDeath(DamageReport report)
        {
            var victim = report?.victimBody;
            if (!NetworkServer.active || !victim || !Kizuna.Check("SasukeMangekyou.Burning", victim)) return;
            // Scans all masters for a Mangekyou body; the return after the first match means later
            // Mangekyou bodies are never considered, even if none of the first one's partners were
            // in range.
            foreach (var master in CharacterMaster.readOnlyInstancesList)
            {
                var body = master ? master.GetBody() : null;
                if (!Kizuna.Is(body, "SasukeMangekyouBody")) continue;
                foreach (var sasuke in Kizuna.Partners(body, "SasukeRinneganBody"))
                {
                    // Distance is measured from the victim, not from the Mangekyou partner.
                    if ((sasuke.corePosition - victim.corePosition).sqrMagnitude > itachiRange * itachiRange) continue;
                    LatentSusanoo.Lend(sasuke, tomoePerDeath);
                    Kizuna.Thread(body, sasuke);
                }
                return;
            }
        }

        static GameObject CreateChargeEffect()
        {
            // Without the swap effect asset no charge effect exists and null is handed to
            // RegisterCharacter.
            if (!SasukeAssets.swapEffect) return null;
            // The false argument skips network registration for the clone.
            var clone = PrefabAPI.InstantiateClone(SasukeAssets.swapEffect, "KizunaChargeSasukeRinnegan", false);
            var effect = clone.GetComponent<EffectComponent>();
            // The effect follows its referenced transform rather than being placed at it, at a
            // fixed 1.6 scale and a 1.2 s lifetime.
            effect.parentToReferencedTransform = true;
            effect.positionAtReferencedTransform = false;
            effect.applyScale = false;
            clone.transform.localScale = Vector3.one * 1.6f;
            var timer = clone.GetComponent<DestroyOnTimer>();
            if (timer) timer.duration = 1.2f;
            Modules.Content.CreateAndAddEffectDef(clone);
            return clone;
        }

        /// <summary>
        /// Every Sasuke bonded to the partner gets the full points; none are split.
        /// </summary>
        static void Manifest(CharacterBody partner, int points)
        {
            foreach (var sasuke in Kizuna.Partners(partner, "SasukeRinneganBody"))
            {
                LatentSusanoo.Grant(sasuke, points);
                Kizuna.Thread(partner, sasuke);
            }
        }

        // the bonded Minato's kunai nearest the crosshair, within range and angle
        public static bool KunaiUnderCrosshair(CharacterBody sasuke, Ray aim, out Vector3 kunai, out CharacterBody minato)
        {
            kunai = Vector3.zero;
            minato = null;
            // The best cosine starts at cos 8° ≈ 0.990, so only kunai inside that cone qualify,
            // and each later candidate must beat the best so far; the winner is the smallest angle
            // across all bonded Minatos. Example: a kunai 30 units away and 5° off aim has cosine
            // ≈ 0.996 and replaces the starting bound.
            float best = Mathf.Cos(kunaiAngle * Mathf.Deg2Rad);
            foreach (var maybe in Kizuna.Partners(sasuke, "MinatoBody"))
                foreach (var point in Kizuna.Places("Minato.Kunai", maybe))
                {
                    var to = point - aim.origin;
                    float range = to.magnitude;
                    // Kunai nearer than 1 unit are skipped, which also keeps the division below
                    // away from zero.
                    if (range > kunaiRange || range < 1f) continue;
                    float cosine = Vector3.Dot(to / range, aim.direction);
                    if (cosine <= best) continue;
                    best = cosine;
                    kunai = point;
                    minato = maybe;
                }
            // Unity's implicit bool on the body yields true only when some kunai was picked.
            return minato;
        }

        // what the swap makes: Minato's flash at the kunai, and the thread
        // between the pair
        public static void SwappedWithKunai(CharacterBody sasuke, CharacterBody minato, Vector3 kunai)
        {
            if (!NetworkServer.active || !sasuke) return;
            // The flash is looked up from what Minato shared; if absent, only the thread is drawn.
            var flash = Kizuna.Shared("Minato.Flash");
            if (flash)
                EffectManager.SpawnEffect(flash, new EffectData { origin = kunai, scale = 2f }, true);
            if (minato) Kizuna.Thread(minato, sasuke);
        }

        public static void SusanooBlowLanded(CharacterBody sasuke, Vector3 point) =>
            Kizuna.Raise("SasukeRinnegan.SusanooBlow", sasuke, point);

        public static void ChibakuCast(CharacterBody sasuke, Vector3 core) =>
            Kizuna.Raise("SasukeRinnegan.Chibaku", sasuke, core);

        public static void ChibakuCaught(CharacterBody sasuke, CharacterBody enemy) =>
            Kizuna.Raise("SasukeRinnegan.ChibakuCaught",
                new Kizuna.Signal { source = sasuke, other = enemy, point = enemy ? enemy.corePosition : Vector3.zero });

        public static void AmaterasuLanded(DamageReport report)
        {
            // only foes count
            if (report.attackerTeamIndex == report.victimTeamIndex) return;
            // The signal value marks whether the hit came from the utility skill: 1 if the Utility
            // damage-source flag is set, else 0.
            bool fromUtility = (report.damageInfo.damageType.damageSource & DamageSource.Utility) != 0;
            Kizuna.Raise("SasukeRinnegan.AmaterasuHit",
                new Kizuna.Signal { source = report.attackerBody, other = report.victimBody,
                    point = report.victimBody.corePosition, value = fromUtility ? 1f : 0f });
        }
    }
}
