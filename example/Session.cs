// The host's part: loads the mod as the game's mod loader does, plays one session from typed commands and prints what happens.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using RoR2;
using StandIn;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Example
{
    /// <summary>
    /// Plays one game session from text commands. Run feeds each line to Do, which tokenizes it and
    /// hands it to Command. Whatever the game logs in Events.lines during that command is then
    /// echoed indented under the command's own "&gt; " replies. Bodies the script creates are kept
    /// under its ids, and "player" always names the latest player spawn.
    /// </summary>
    public class Session
    {
        public const string Survivor = "SasukeRinneganBody";
        public readonly TextWriter output;
        // Bodies spawned by the script, by the name it gave them.
        public readonly Dictionary<string, CharacterBody> bodies = new Dictionary<string, CharacterBody>();

        /// <summary>
        /// Events.print is turned off before the world and event log are reset, and Do turns it off
        /// again on every command. Events are therefore gathered in Events.lines and written out by
        /// Do, not printed as they happen.
        /// </summary>
        public Session(TextWriter output)
        {
            this.output = output;
            Events.print = false;
            World.Reset();
            Events.Clear();
        }

        /// <summary>
        /// It can be null or a destroyed object, which is why callers test it with Unity's bool
        /// conversion, as respawn and Hud do.
        /// </summary>
        public CharacterBody Player => Game.Player.body;

        // The game loads the mods, builds its catalogs, starts a run and spawns the player's survivor.
        public void Start(float difficulty = 1f)
        {
            Game.LoadContent();
            Game.StartRun(difficulty);
            SpawnPlayer(Vector3.zero);
        }

        public CharacterBody SpawnPlayer(Vector3 at)
        {
            // This is the only Spawn call that passes true; script spawns pass false. The new body
            // replaces the "player" entry, so later ids resolve to it.
            var body = Game.Spawn(Survivor, at, TeamIndex.Player, true);
            bodies["player"] = body;
            return body;
        }

        /// <summary>
        /// Stops when ReadLine returns null, meaning the file has ended or stdin was closed.
        /// </summary>
        public void Run(TextReader script)
        {
            string line;
            while ((line = script.ReadLine()) != null) Do(line);
        }

        // One command a line; '#' starts a comment.
        public void Do(string line)
        {
            // The comment is cut off before splitting, so "aim 1 0 0 # up" gives the tokens aim,
            // 1, 0 and 0.
            int hash = line.IndexOf('#');
            if (hash >= 0) line = line.Substring(0, hash);
            // A null separator splits on whitespace, and RemoveEmptyEntries drops runs of spaces.
            // A blank or comment-only line leaves no tokens and is skipped.
            var a = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (a.Length == 0) return;
            // The log length is noted before the command runs so only the new lines are echoed. If
            // 12 lines exist and the command logs 3, Skip(12) prints just those 3. Lines logged
            // before an exception are still printed after the "!" message.
            int start = Events.lines.Count;
            Events.print = false;
            try { Command(a); }
            catch (Exception e) { output.WriteLine($"! {a[0]}: {e.Message}"); }
            foreach (var l in Events.lines.Skip(start)) output.WriteLine("  " + l);
        }

        /// <summary>
        /// The invariant culture makes "0.5" parse the same on any system locale.
        /// </summary>
        private static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        private void Command(string[] a)
        {
            var p = Game.Player;
            switch (a[0])
            {
                case "start": Start(a.Length > 1 ? F(a[1]) : 1f); output.WriteLine($"> run started, {Survivor} spawned"); break;
                case "spawn":
                    // spawn <id> <body or master name> <x> <z> [player|monster]
                    var team = a.Length > 5 && a[5] == "player" ? TeamIndex.Player : TeamIndex.Monster;
                    var spawned = Game.Spawn(a[2], new Vector3(F(a[3]), 0f, F(a[4])), team, false);
                    // A failed spawn leaves any earlier body under that id in place.
                    if (spawned) bodies[a[1]] = spawned;
                    output.WriteLine(spawned ? $"> {a[1]}: {spawned.name} at {spawned.footPosition}" : $"> no body named {a[2]}");
                    break;
                case "aim": p.aim = new Vector3(F(a[1]), F(a[2]), F(a[3])).normalized; break;
                case "aimat":
                    // Aims from the player's aim origin to the named body's core. An unknown id
                    // throws, and Do reports it.
                    p.aim = (bodies[a[1]].corePosition - Player.inputBank.aimOrigin).normalized;
                    break;
                case "move": p.move = new Vector3(F(a[1]), 0f, F(a[2])); break;
                // The button is down for exactly one World.Step. Use hold and release to keep it
                // down across several commands.
                case "press": Hold(a[1], true); World.Step(); Hold(a[1], false); break;
                case "hold": Hold(a[1], true); break;
                // With no button named, every input is released through ReleaseAll.
                case "release": if (a.Length > 1) Hold(a[1], false); else p.ReleaseAll(); break;
                case "key":
                    // The name must match a KeyCode member. An unknown name throws and is reported
                    // by Do.
                    var key = (KeyCode)Enum.Parse(typeof(KeyCode), a[1]);
                    Keys.Press(key); World.Step(); Keys.Release(key);
                    break;
                case "skin": output.WriteLine($"> skin {a[1]}: {(Game.ChooseSkin(Survivor, int.Parse(a[1])) ? "chosen" : "locked")}"); break;
                case "choose": output.WriteLine($"> {a[1]} {a[2]}: {(Game.ChooseSkill(Survivor, a[1], int.Parse(a[2])) ? "chosen" : "locked")}"); break;
                // Respawns where the current player stands, or at the origin when there is no live
                // player body.
                case "respawn": SpawnPlayer(Player ? Player.footPosition : Vector3.zero); break;
                case "wall":
                    // wall <x> <z> <width> <height>: a wall facing the z axis
                    var wall = new GameObject("Wall") { layer = Layers.World };
                    // The centre sits at half the height so the base rests at y 0. A height of 4
                    // puts the centre at y 2. The box is width wide on x and 1 deep on z.
                    wall.transform.position = new Vector3(F(a[1]), F(a[4]) / 2f, F(a[2]));
                    wall.AddComponent<BoxCollider>().size = new Vector3(F(a[3]), F(a[4]), 1f);
                    break;
                case "lobby":
                    // The character select shows his display model on a mannequin slot.
                    var display = SurvivorCatalog.FindSurvivorDefFromBody(BodyCatalog.FindBodyPrefab(Survivor)).displayPrefab;
                    var slot = new GameObject("MannequinSlot").AddComponent<RoR2.SurvivorMannequins.SurvivorMannequinSlotController>();
                    slot.networkUser = Game.Player.networkUser;
                    Object.Instantiate(display, slot.transform);
                    World.Run(0.5f);
                    break;
                case "damage":
                    // damage <id> <amount> [attacker id]: the world (a fall, a trap), or another body's plain hit, hurts a body
                    bodies[a[1]].healthComponent.TakeDamage(new DamageInfo { damage = F(a[2]), position = bodies[a[1]].corePosition, procCoefficient = 0f,
                        attacker = a.Length > 3 ? bodies[a[3]].gameObject : null });
                    World.Step();
                    break;
                case "stage": Game.NextStage(); break;
                case "console": RoR2.Console.instance.SubmitCmd(Game.Player.networkUser, string.Join(" ", a.Skip(1))); break;
                case "config":
                    // config <section>/<key> = <value>: edits the mod's config file and reloads it
                    var setting = string.Join(" ", a.Skip(1)).Split('=');
                    var path = setting[0].Trim().Split('/');
                    var file = Game.plugins[0].Config;
                    var text = File.ReadAllLines(file.ConfigFilePath).ToList();
                    // The search starts on the line after "[General]", so a matching key in an
                    // earlier section is not touched. If that header is missing, IndexOf gives -1
                    // and the search starts at the top of the file.
                    int line = text.FindIndex(text.IndexOf("[" + path[0] + "]") + 1, l => l.StartsWith(path[1] + " ="));
                    text[line] = path[1] + " = " + setting[1].Trim();
                    File.WriteAllLines(file.ConfigFilePath, text);
                    // Only the first loaded plugin's config file is edited and reloaded.
                    file.Reload();
                    output.WriteLine($"> {setting[0].Trim()} = {setting[1].Trim()}");
                    break;
                case "boss":
                    // boss <x> <z>: the companion library brings in the rival registered as "SixPaths"
                    var at = new Vector3(F(a[1]), 0f, F(a[2]));
                    var boss = KizunaMod.KizunaRivals.Spawn("SixPaths", at);
                    // "boss" is overwritten only when a rival actually spawned.
                    if (boss) bodies["boss"] = boss;
                    output.WriteLine(boss ? $"> boss: {boss.name} at {at}" : "> no rival registered");
                    break;
                case "give":
                    // give <id> <item> [count]
                    var item = ItemCatalog.GetItemDef(ItemCatalog.FindItemIndex(a[2]));
                    // The count defaults to 1. A name that resolves to no item definition prints a
                    // message instead.
                    if (item) bodies[a[1]].inventory.GiveItem(item, a.Length > 3 ? int.Parse(a[3]) : 1);
                    else output.WriteLine($"> no item named {a[2]}");
                    break;
                case "wait": World.Run(F(a[1])); break;
                case "endrun": Game.EndRun(a.Length > 1 && a[1] == "win"); output.WriteLine("> run ended"); break;
                case "status": foreach (var body in Live()) output.WriteLine(Status(body)); break;
                case "hud": output.WriteLine(Hud(Player)); break;
                case "combo":
                    // combo <name> <partner id|-> <target id>: the companion library starts a duo combo on the target
                    var mate = bodies.TryGetValue(a[2], out var mateBody) ? mateBody : null;
                    output.WriteLine($"> combo {a[1]}: {(KizunaMod.Kizuna.StartCombo(a[1], Player, mate, bodies[a[3]].footPosition) ? "started" : "not started")}");
                    break;
                case "signal":
                    // signal <name> <source id> [value]: a partner's mod raises a bond signal
                    var source = bodies[a[2]];
                    // The signal point is the source's core, and the value defaults to 0.
                    KizunaMod.Kizuna.Raise(a[1], new KizunaMod.Kizuna.Signal { source = source, point = source.corePosition, value = a.Length > 3 ? F(a[3]) : 0f });
                    break;
                case "check":
                    // check <key> <id>: a partner's mod's named check now holds for that body (and no other)
                    var holds = bodies[a[2]];
                    // The lambda keeps this body and compares by reference, so the check holds for
                    // it alone.
                    KizunaMod.Kizuna.RegisterCheck(a[1], b => b == holds);
                    break;
                case "place": KizunaMod.Kizuna.Place(a[1], bodies[a[2]], new Vector3(F(a[3]), F(a[4]), F(a[5]))); break; // place <key> <owner id> <x> <y> <z>
                case "together":
                    // together <id> <partner body> <x> <z>: he respawns with a bonded partner; their shared entrance is awaited
                    KizunaMod.KizunaEntrance.Expect(Survivor);
                    SpawnPlayer(Player ? Player.footPosition : Vector3.zero);
                    Command(new[] { "spawn", a[1], a[2], a[3], a[4], "player" });
                    break;
                // After the valley starts, the world runs for 4.5 seconds.
                case "valley": KizunaMod.KizunaValley.Play(a[1], a.Length > 2 && a[2] == "right", Vector3.zero); World.Run(4.5f); break; // valley <key> [right]
                default: output.WriteLine($"! unknown command {a[0]}"); break;
            }
        }

        /// <summary>
        /// Sets or clears one input flag on the player. An unknown name throws, and Do prints it as
        /// "! press: no button x".
        /// </summary>
        private void Hold(string button, bool down)
        {
            var p = Game.Player;
            switch (button)
            {
                case "primary": p.skill1 = down; break;
                case "secondary": p.skill2 = down; break;
                case "utility": p.skill3 = down; break;
                case "special": p.skill4 = down; break;
                case "jump": p.jump = down; break;
                case "sprint": p.sprint = down; break;
                default: throw new ArgumentException("no button " + button);
            }
        }

        /// <summary>
        /// ToArray takes a snapshot, so bodies spawned or destroyed while the caller loops do not
        /// change it. Destroyed entries are filtered out by the bool test.
        /// </summary>
        public IEnumerable<CharacterBody> Live() => CharacterBody.readOnlyInstancesList.Where(b => b).ToArray();

        /// <summary>
        /// Stacking buffs print as name x count, such as "Burnx3", and other buffs print their name
        /// alone. Each state machine prints as customName:StateType, or "-" when it has no state.
        /// Health uses "0.#", so 120 shows as "120" and 97.5 as "97.5".
        /// </summary>
        public static string Status(CharacterBody body)
        {
            var health = body.healthComponent;
            var buffs = string.Join(",", Enumerable.Range(0, BuffCatalog.buffCount)
                .Select(i => BuffCatalog.GetBuffDef((BuffIndex)i))
                .Where(d => d && body.GetBuffCount(d) > 0)
                .Select(d => d.canStack ? $"{d.name}x{body.GetBuffCount(d)}" : d.name));
            var machines = string.Join(" ", body.GetComponents<EntityStateMachine>()
                .Select(m => $"{m.customName}:{(m.state != null ? m.state.GetType().Name : "-")}"));
            return $"> {body.name} hp {health.health:0.#}/{health.fullHealth:0.#}{(health.alive ? "" : " dead")} at {body.footPosition} [{buffs}] {machines}";
        }

        public static string Hud(CharacterBody body)
        {
            // A missing or destroyed body gives "> no body" instead of reading the mod's HUD text.
            if (!body) return "> no body";
            return $"> HUD {body.name}: pips {SasukeRinneganMod.Modules.PipHud.Text(body)} | {SasukeRinneganMod.Ogi.OgiHud.Text(body)}";
        }
    }
}
