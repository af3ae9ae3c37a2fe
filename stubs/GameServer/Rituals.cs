// Stand-in of the game's server: rituals at the altar, and the spell effects they leave. A ritual
// costs its offering and is cast on the player or on another entity with health: its effect shows
// there, it heals or hurts it, and a blessing stays on it for a while as a spell effect (a player
// finds it in its StatsPacket until it wears off); the caster gains Ritual exp.
using System;
using System.Collections.Generic;
using System.Linq;
using VelteTo;
using VelteTo.Network;
using VelteTo.Network.Packets;

namespace GameServer
{
    /// <summary>A spell effect that stays on its target for a while; a buff or not.</summary>
    public record SpellEffect(long Id, string Name, string Description, uint Seconds, bool IsBuff);

    /// <summary>A ritual: its offering, the Ritual level it needs, the health it gives (or takes, when negative) and the effect it leaves, if any.</summary>
    public record Ritual(long Id, string Name, string Description, (long item, uint quantity)[] Offering, uint Level, int Health, SpellEffect Effect);

    public partial class ServerEntity
    {
        /// <summary>The spell effects on the entity, each with the ritual that left it and when it wears off.</summary>
        public List<(Ritual ritual, DateTime until)> SpellEffects { get; } = new List<(Ritual, DateTime)>();
    }

    public partial class Server
    {
        public List<Ritual> Rituals { get; } = new List<Ritual>
        {
            new Ritual(1, "Tide's Blessing", "The sea mends the target (5 health) and watches over it for 30 seconds.", new[] { (0L, 5u) }, 1, 5,
                new SpellEffect(1, "Blessed", "The sea watches over you.", 30, true)),
            new Ritual(2, "Salt Sting", "Stings the target with salt (2 damage).", new[] { (0L, 2u) }, 1, -2, null),
        };
    }

    public partial class Session
    {
        private const long RitualIcon = 1, RitualSpawnEffect = 2;
        private const uint RitualExp = 25;

        private ServerEntity _altar;

        private void OpenRituals(ServerEntity altar)
        {
            _altar = altar;
            Send(80, w =>
            {
                w.WriteUInt64(altar.NetId);
                w.WriteUInt64((ulong)_server.Rituals.Count);
                foreach (Ritual ritual in _server.Rituals)
                {
                    w.WriteInt64(ritual.Id);
                    w.WriteString(ritual.Name);
                    w.WriteString(ritual.Description);
                    w.WriteInt64(RitualIcon);
                    WriteMaterials(w, ritual.Offering, ritual.Level);
                }
            });
        }

        /// <summary>RitualCast (84) tells whether it was cast (0) or not (1); then everyone sees its effect, heal or damage.</summary>
        private void CastRitual(ulong targetNetId, long ritualId)
        {
            Ritual ritual = _server.Rituals.FirstOrDefault(r => r.Id == ritualId);
            ServerEntity target = _server.World.Find(targetNetId);
            bool cast = _altar != null && ritual != null && target?.Hp > 0 && Level(Skill.Ritual) >= ritual.Level && HasMaterials(ritual.Offering);
            Send(84, w => w.WriteUInt8((byte)(cast ? 0 : 1)));
            if (!cast) return;

            TakeMaterials(ritual.Offering);
            (float x, float z) = target.Position();
            ToWorld(s => s.Send(90, w =>
            {
                w.WriteInt64(RitualSpawnEffect);
                w.WriteFloat(x);
                w.WriteFloat(z);
            }));
            bool killed = ritual.Health < 0 && target.Hurt((uint)-ritual.Health);
            if (ritual.Health > 0) target.Hp = Math.Min(target.MaxHp, target.Hp.Value + (uint)ritual.Health);
            ToWorld(s => s.Send(ritual.Health > 0 ? (byte)28 : (byte)91, w =>
            {
                w.WriteUInt64(target.NetId);
                w.WriteUInt32((uint)Math.Abs(ritual.Health));
                w.WriteUInt8(ritual.Health > 0 ? (byte)HealType.Ritual : (byte)DamageType.None);
            }));
            if (ritual.Effect != null)
            {
                lock (target.SpellEffects)
                {
                    target.SpellEffects.RemoveAll(e => e.ritual == ritual);
                    target.SpellEffects.Add((ritual, DateTime.UtcNow.AddSeconds(ritual.Effect.Seconds)));
                }

                ToWorld(s => { if (s._entity == target) s.SendStats(); });
            }

            GainExp(Skill.Ritual, RitualExp);
            if (killed) Die(target);
        }

        private void CloseRituals()
        {
            _altar = null;
            Send(82, w => { });
        }

        /// <summary>The StatsPacket's spell effects: id, name, description, icon, the seconds left, the ritual's level and whether it is a buff.</summary>
        private void WriteSpellEffects(NetworkBufferWriter w)
        {
            List<(Ritual ritual, DateTime until)> effects;
            lock (_entity.SpellEffects) effects = _entity.SpellEffects.ToList();
            w.WriteUInt64((ulong)effects.Count);
            foreach ((Ritual ritual, DateTime until) in effects)
            {
                w.WriteInt64(ritual.Effect.Id);
                w.WriteString(ritual.Effect.Name);
                w.WriteString(ritual.Effect.Description);
                w.WriteInt64(RitualIcon);
                w.WriteUInt32((uint)Math.Ceiling(Math.Max(0, (until - DateTime.UtcNow).TotalSeconds)));
                w.WriteUInt32(ritual.Level);
                w.WriteUInt8((byte)(ritual.Effect.IsBuff ? 1 : 0));
            }
        }

        /// <summary>On the world's tick: the player's spell effects that have worn off leave, and the player gets its stats without them.</summary>
        private void TickSpellEffects()
        {
            ServerEntity me = _entity;
            if (me == null) return;
            int worn;
            lock (me.SpellEffects) worn = me.SpellEffects.RemoveAll(e => e.until <= DateTime.UtcNow);
            if (worn > 0) SendStats();
        }
    }
}
