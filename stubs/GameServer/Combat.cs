// Stand-in of the game's server: fights. Attack walks the player next to its target and starts a
// fight; on the world's ticks the two exchange blows, each one a second, from the fighters' numbers
// (a player's as its StatsPacket tells them, an NPC's own). At 0 HP a fighter dies and the fight
// ends; a dead NPC leaves the world and comes back later.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using VelteTo.Network.Packets;
using VelteTo.Resources;

namespace GameServer
{
    /// <summary>What a fighter brings to a blow: its damage and armour, and its chances to hit, dodge, block and poison.</summary>
    public record Fighter(uint Damage, uint Armor, float Hit, float Dodge, float Block, float Poison = 0f)
    {
        /// <summary>
        /// A character's numbers: strength and the equipped items' damage, their armour, a hit chance,
        /// a dodge chance that grows with speed, and a block chance.
        /// </summary>
        public static Fighter Of(Character c, ItemCache items)
        {
            ItemResource.ItemAttributes[] gear = c.Equipped.Values.Select(e => items.GetItem(e.Item).Attributes).ToArray();
            return new Fighter(gear.Aggregate(1u + c.Stats[1], (sum, a) => sum + a.Damage), gear.Aggregate(0u, (sum, a) => sum + a.Armor),
                0.8f, 0.05f + c.Stats[3] * 0.01f, 0.1f);
        }
    }

    public partial class ServerEntity
    {
        /// <summary>The animator bool (of the characters' controller) that is on while the character fights.</summary>
        public const string CombatFlag = "IsInCombat";

        /// <summary>An NPC's fighting numbers; a player's come from its character.</summary>
        public Fighter Fighter { get; set; }

        /// <summary>Takes the damage off the HP (down to 0); true when this blow killed.</summary>
        public bool Hurt(uint damage)
        {
            lock (this)
            {
                if (Hp == 0) return false;
                Hp = Hp > damage ? Hp - damage : 0;
                return Hp == 0;
            }
        }
    }

    public partial class Session
    {
        private const int TicksPerBlow = 4;
        private const float Reach = Movement.TileSize * 1.5f;
        private const long HitEffect = 1;
        private const int DespawnMilliseconds = 5000, RespawnMilliseconds = 10000;

        private readonly object _combatLock = new object();
        private ServerEntity _combatTarget;
        private int _combatTicks;

        private void StartCombat(ServerEntity target)
        {
            lock (_combatLock)
            {
                if (target.Hp == 0 || _entity.Hp == 0) return;
                if (target != _combatTarget)
                {
                    _combatTarget = target;
                    _combatTicks = 0;
                    Send(56, w => w.WriteUInt64(target.NetId));
                    SetCombatFlag(true);
                }
            }

            WalkThen(target, false, null);
        }

        private void StopCombat()
        {
            lock (_combatLock)
            {
                if (_combatTarget == null) return;
                ulong target = _combatTarget.NetId;
                _combatTarget = null;
                Send(57, w => w.WriteUInt64(target));
                SetCombatFlag(false);
            }
        }

        private void SetCombatFlag(bool value) => ToWorld(s => s.Send(96, w =>
        {
            w.WriteUInt64(_entity.NetId);
            w.WriteString(ServerEntity.CombatFlag);
            w.WriteUInt8((byte)(value ? 1 : 0));
        }));

        private bool IsInReach(ServerEntity target) => DistanceTo(target) <= Reach;

        /// <summary>Once the player stands next to its target, it strikes every second and the target strikes back half a second later.</summary>
        private void TickCombat()
        {
            lock (_combatLock)
            {
                ServerEntity target = _combatTarget;
                if (target == null) return;
                if (target.Hp == 0 || _entity.Hp == 0)
                {
                    StopCombat();
                    return;
                }

                if (_entity.IsMoving || !IsInReach(target)) return;
                switch (_combatTicks++ % TicksPerBlow)
                {
                    case 0: Blow(_entity, target); break;
                    case 2: Blow(target, _entity); break;
                }
            }
        }

        private Fighter FighterOf(ServerEntity e) => e.Character != null ? Fighter.Of(e.Character, _server.Content.Items) : e.Fighter;

        /// <summary>
        /// A blow misses by the attacker's hit chance or is dodged by the defender's dodge chance;
        /// else it deals up to the attacker's damage, of which a block (the defender's block chance)
        /// stops one more than the defender's armour. A hit shows an effect, and a poisonous
        /// attacker's hit may poison for one more.
        /// </summary>
        private void Blow(ServerEntity attacker, ServerEntity defender)
        {
            Fighter a = FighterOf(attacker), d = FighterOf(defender);
            bool missed = Random.Shared.NextSingle() >= a.Hit;
            bool dodged = !missed && Random.Shared.NextSingle() < d.Dodge;
            uint damage = missed || dodged ? 0u : (uint)Random.Shared.Next((int)a.Damage + 1);
            uint blocked = damage > 0 && Random.Shared.NextSingle() < d.Block ? Math.Min(damage, d.Armor + 1) : 0u;
            damage -= blocked;
            bool killed = defender.Hurt(damage);
            ToWorld(s => s.Send(11, w =>
            {
                w.WriteUInt64(attacker.NetId);
                w.WriteUInt64(defender.NetId);
                w.WriteUInt32(damage);
                w.WriteUInt32(blocked);
                w.WriteUInt8((byte)(dodged ? 1 : 0));
                w.WriteUInt8((byte)(missed ? 1 : 0));
            }));
            if (damage == 0) return;

            (float x, float z) = defender.Position();
            ToWorld(s => s.Send(90, w =>
            {
                w.WriteInt64(HitEffect);
                w.WriteFloat(x);
                w.WriteFloat(z);
            }));
            if (!killed && Random.Shared.NextSingle() < a.Poison)
            {
                killed = defender.Hurt(1);
                ToWorld(s => s.Send(91, w =>
                {
                    w.WriteUInt64(defender.NetId);
                    w.WriteUInt32(1);
                    w.WriteUInt8((byte)DamageType.Poison);
                }));
            }

            ToWorld(s => s.Send(27, w => defender.WriteState(w, 3)));
            if (killed) Die(defender);
        }

        /// <summary>The fight ends; a dead NPC leaves the world a little later and comes back whole later still.</summary>
        private void Die(ServerEntity dead)
        {
            Server.Log($"{dead.Name} dies");
            StopCombat();
            if (!dead.IsNpc) return;
            Task.Delay(DespawnMilliseconds).ContinueWith(_ =>
            {
                _server.World.Remove(dead);
                ToWorld(s => s.SendDespawn(dead));
            });
            Task.Delay(RespawnMilliseconds).ContinueWith(_ =>
            {
                dead.Hp = dead.MaxHp;
                _server.World.Add(dead);
                ToWorld(s => s.SendEntity(8, dead));
            });
        }

        /// <summary>Runs the action for every session whose player is in the world, this one included; a session that is closing is passed over.</summary>
        private void ToWorld(Action<Session> action)
        {
            foreach (Session s in _server.Sessions.Where(s => s.IsInWorld))
            {
                try { action(s); }
                catch (IOException) { }
                catch (ObjectDisposedException) { }
            }
        }
    }
}
