// Stand-in for KizunaMod's bond hub: character/part/check registries, shared assets, signal bus, partner lookup.
using System;
using System.Collections.Generic;
using RoR2;
using StandIn;
using UnityEngine;

namespace KizunaMod
{
    public static class Kizuna
    {
        public class Signal
        {
            public CharacterBody source, other;
            public Vector3 point;
            public float value;
        }

        static readonly Dictionary<string, (Func<CharacterBody, bool> charged, GameObject effect)> characters = new Dictionary<string, (Func<CharacterBody, bool>, GameObject)>();
        static readonly Dictionary<(string combo, string body), Func<KizunaPart>> parts = new Dictionary<(string, string), Func<KizunaPart>>();
        static readonly Dictionary<string, Func<CharacterBody, bool>> checks = new Dictionary<string, Func<CharacterBody, bool>>();
        static readonly Dictionary<string, GameObject> shared = new Dictionary<string, GameObject>();
        static readonly Dictionary<string, List<Action<Signal>>> handlers = new Dictionary<string, List<Action<Signal>>>();
        static readonly Dictionary<(string key, CharacterBody owner), List<Vector3>> places = new Dictionary<(string, CharacterBody), List<Vector3>>();

        // The body name of a live clone or a prefab ("SasukeRinneganBody(Clone)" -> "SasukeRinneganBody").
        internal static string NameOf(CharacterBody body)
        {
            if (!body) return null;
            string name = body.gameObject.name;
            int clone = name.IndexOf("(Clone)", StringComparison.Ordinal);
            return clone >= 0 ? name.Substring(0, clone).Trim() : name;
        }

        internal static TeamIndex TeamOf(CharacterBody body) =>
            body && body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.None;

        public static void RegisterCharacter(string bodyName, Func<CharacterBody, bool> isCharged, GameObject chargeEffect) =>
            characters[bodyName] = (isCharged, chargeEffect);

        public static void RegisterPart<T>(string comboName, string bodyName) where T : KizunaPart, new() =>
            parts[(comboName, bodyName)] = () => new T();

        public static void RegisterCheck(string key, Func<CharacterBody, bool> check) => checks[key] = check;

        public static bool Check(string key, CharacterBody body) =>
            body && key != null && checks.TryGetValue(key, out var check) && check != null && check(body);

        public static void Share(string key, GameObject prefab) => shared[key] = prefab;

        public static GameObject Shared(string key) => key != null && shared.TryGetValue(key, out var prefab) && prefab ? prefab : null;

        public static void On(string signal, Action<Signal> handler)
        {
            if (!handlers.TryGetValue(signal, out var list)) handlers[signal] = list = new List<Action<Signal>>();
            list.Add(handler);
        }

        public static void Raise(string signal, CharacterBody source, Vector3 point) =>
            Raise(signal, new Signal { source = source, point = point });

        // Host entry for partner signals too: Kizuna.Raise("NarutoShippuden.Rasengan", naruto, point).
        public static void Raise(string name, Signal signal)
        {
            signal = signal ?? new Signal();
            Events.Log("kizuna", $"signal {name} from {NameOf(signal.source) ?? "none"} value {signal.value}");
            if (!handlers.TryGetValue(name, out var list)) return;
            foreach (var handler in list.ToArray()) handler(signal);
        }

        // Live bodies named partnerBodyName on body's team, other than body, at any range.
        public static List<CharacterBody> Partners(CharacterBody body, string partnerBodyName)
        {
            var found = new List<CharacterBody>();
            if (!body) return found;
            TeamIndex team = TeamOf(body);
            foreach (CharacterBody other in CharacterBody.readOnlyInstancesList)
                if (other && other != body && KizunaKit.Alive(other) && TeamOf(other) == team && NameOf(other) == partnerBodyName)
                    found.Add(other);
            return found;
        }

        public static bool Is(CharacterBody body, string bodyName) => body && NameOf(body) == bodyName;

        public static bool AnyPair(string bodyA, string bodyB)
        {
            foreach (CharacterBody body in CharacterBody.readOnlyInstancesList)
                if (Is(body, bodyA) && KizunaKit.Alive(body) && Partners(body, bodyB).Count > 0) return true;
            return false;
        }

        public static void Thread(CharacterBody from, CharacterBody to) =>
            Events.Log("kizuna", $"thread {NameOf(from) ?? "none"} -> {NameOf(to) ?? "none"}");

        public static void Flare(CharacterBody body) => Events.Log("kizuna", $"flare on {NameOf(body) ?? "none"}");

        public static IEnumerable<Vector3> Places(string key, CharacterBody owner) =>
            owner && places.TryGetValue((key, owner), out var list) ? list.ToArray() : Array.Empty<Vector3>();

        // Host entry: a partner mod publishing a point (e.g. a Minato kunai) for Places.
        public static void Place(string key, CharacterBody owner, Vector3 point)
        {
            if (!places.TryGetValue((key, owner), out var list)) places[(key, owner)] = list = new List<Vector3>();
            list.Add(point);
        }

        public static void Publish(GameObject owner, string key, Transform t) =>
            Events.Log("kizuna", $"publish {key} by {(owner ? owner.name : "none")}");

        public static Vector3 Ground(Vector3 point, float above, float below) =>
            Physics.Raycast(point + Vector3.up * above, Vector3.down, out RaycastHit hit, above + below,
                LayerIndex.world.mask, QueryTriggerInteraction.Ignore) ? hit.point : point;

        public static Vector3 Level(Vector3 dir, Vector3 fallback)
        {
            dir.y = 0f;
            return dir.sqrMagnitude > 1e-4f ? dir.normalized : fallback;
        }

        // Host entry: starts the named combo as KizunaMod would once both partners are charged. Each
        // of body and partner with a registered part for the combo enters it on its "Body" machine,
        // with the combo table and a shared frame (forward = from the pair toward the target).
        public static bool StartCombo(string comboName, CharacterBody body, CharacterBody partner, Vector3 target)
        {
            KizunaCombo combo = KizunaCombo.Table(comboName);
            if (!body || combo == null) return false;
            Vector3 from = partner ? (body.footPosition + partner.footPosition) * 0.5f : body.footPosition;
            Vector3 forward = Level(target - from, Level(body.transform.forward, Vector3.forward));
            Vector3 right = Vector3.Cross(Vector3.up, forward).normalized;
            Events.Log("kizuna", $"combo {comboName}: {NameOf(body)} with {NameOf(partner) ?? "none"}");
            bool started = Enter(comboName, combo, body, target, forward, right);
            if (partner) Enter(comboName, combo, partner, target, forward, right);
            return started;
        }

        static bool Enter(string comboName, KizunaCombo combo, CharacterBody body, Vector3 target, Vector3 forward, Vector3 right)
        {
            if (!parts.TryGetValue((comboName, NameOf(body)), out var make)) return false;
            EntityStateMachine machine = EntityStateMachine.FindByCustomName(body.gameObject, "Body");
            if (!machine) return false;
            if (characters.TryGetValue(NameOf(body), out var character))
            {
                Events.Log("kizuna", $"{NameOf(body)} charged: {character.charged != null && character.charged(body)}");
                if (character.effect)
                    EffectManager.SpawnEffect(character.effect, new EffectData { origin = body.corePosition, rootObject = body.gameObject }, true);
            }
            KizunaPart part = make();
            part.combo = combo;
            part.target = target;
            part.forward = forward;
            part.right = right;
            machine.SetNextState(part);
            return true;
        }
    }

    // A combo's data table (KizunaMod owns the numbers): times in seconds from the start, geometry and
    // damage coefficients. The state ends once the last time has passed.
    public class KizunaCombo
    {
        public float radius;
        internal string name;
        internal float end;
        readonly Dictionary<string, float> values = new Dictionary<string, float>();

        public float this[string key] => values.TryGetValue(key, out float v) ? v : 0f;

        static readonly Dictionary<string, KizunaCombo> tables = new Dictionary<string, KizunaCombo>();

        internal static KizunaCombo Table(string name) => name != null && tables.TryGetValue(name, out var c) ? c : null;

        // values: "key=value ..." (geometry, counts, damage coefficients; "damage" is the finisher's);
        // times: "key=seconds ..." in increasing order, the last one ends the combo.
        static void Add(string name, float radius, string values, string times)
        {
            var c = new KizunaCombo { name = name, radius = radius };
            foreach (var (k, v) in Parse(values)) c.values[k] = v;
            foreach (var (k, v) in Parse(times)) { c.values[k] = v; c.end = Mathf.Max(c.end, v); }
            tables[name] = c;
        }

        static IEnumerable<(string, float)> Parse(string spec)
        {
            foreach (string pair in spec.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] kv = pair.Split('=');
                yield return (kv[0], float.Parse(kv[1], System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        static KizunaCombo()
        {
            Add("ChibakuKirin", 9f, "standSide=6 standDistance=10 coreHeight=8 fieldRadius=12 crushDamage=8 damage=12",
                "cast=0.6 strike=2.6 burst=3.2");
            Add("IndraAshura", 10f, "giantScale=1.6 standSide=4 standDistance=14 giantSide=-3 giantBack=6 shurikenRadius=8 arrowDamage=10 damage=15",
                "call=0.4 rise=0.9 charge=2.0 loose=2.6 impact=2.9 burst=3.6");
            Add("KagutsuchiBlade", 9f, "sasukeSide=5 standDistance=8 cutRadius=6 cutDelay=0.15 cutDamage=6 stakeCount=6 stakeRing=4 stakeDamage=5 damage=12",
                "ribs=0.4 slash1=1.0 slash2=1.6 stakes=2.3 burst=3.0");
            Add("OutOfTime", 8f, "rounds=3 standSide=5 standDistance=9 flashInterval=0.25 echoInterval=0.2 echoRadius=4 echoDamage=4 thrustDistance=4 damage=12",
                "flash=0.8 away=1.8 echoes=2.2 burst=3.4");
            Add("ShadowSwap", 8f, "ticks=4 tickRadius=5 tickDamage=2 standSide=5 standDistance=9 behindDistance=12 overHeight=6 damage=12",
                "chidori=0.3 eye=0.9 swap=1.4 clash=1.8 burst=2.8");
            Add("SwapShuriken", 9f, "skyHeight=18 sphereHeight=9 damage=14",
                "ribs=0.3 eye=0.8 swap=1.3 dive=2.0 explode=2.5");
            Add("IceMoon", 12f, "sasukeSide=-5 standDistance=12 fieldRadius=16 moonSize=6 moonHeight=12 damage=16",
                "cast=0.6 fall=3.0 impact=3.6");
            Add("ExecutionSwap", 8f, "sasukeSide=5 zabuzaSide=-5 standDistance=10 swaps=4 swapRing=7 behindDistance=12 damage=14",
                "eye=0.4 chidori=1.8 last=2.3 hit=2.8");
        }
    }
}
