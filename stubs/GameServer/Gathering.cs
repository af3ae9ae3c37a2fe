// Stand-in of the game's server: gathering. Casting at a fishing spot with a fishing rod in the main
// hand walks the player to the shore nearest the spot, where a fish bites after a while; mining the
// copper rock gives copper ore and Mining exp, after which the rock rests a while; foraging the berry
// bush gives berries; opening the chest opens its lid and gives what it holds, once. Fishing and
// mining show in the player's FisherState and MinerState; a move or another interaction stops them,
// and so ends a dialog.
using System;
using System.Collections.Generic;
using System.Linq;
using VelteTo;
using VelteTo.Network;

namespace GameServer
{
    public partial class ServerEntity
    {
        /// <summary>For a player: the fishing spot it fishes at (its bobber floats on the spot), or null.</summary>
        public ServerEntity FishingSpot { get; set; }
        /// <summary>For a player: the rock it mines, or null.</summary>
        public ServerEntity MiningRock { get; set; }
        /// <summary>For a rock: until when it has no ore.</summary>
        public DateTime RestsUntil { get; set; }
        /// <summary>For a chest: what it holds, and whether its lid is open.</summary>
        public List<ItemStack> Contents { get; set; }
        public bool IsOpen { get; set; }

        /// <summary>A player's FisherState (9) and MinerState (12).</summary>
        private IEnumerable<(uint type, Action<NetworkBufferWriter> body)> GathererStates()
        {
            yield return (9, b =>
            {
                ServerEntity spot = FishingSpot;
                b.WriteUInt8((byte)(spot != null ? 1 : 0));
                b.WriteUInt64(spot?.NetId ?? 0);
                b.WriteFloat(spot?.X ?? 0f);
                b.WriteFloat(spot?.Z ?? 0f);
            });
            yield return (12, b =>
            {
                ServerEntity rock = MiningRock;
                b.WriteUInt8((byte)(rock != null ? 1 : 0));
                b.WriteUInt64(rock?.NetId ?? 0);
            });
        }
    }

    public partial class Session
    {
        private const float FishSeconds = 4f, MineSeconds = 3f, RockRestSeconds = 6f;
        private const uint MiningExp = 60;
        private const long RawFish = 3, CopperOre = 7, Berries = 20;
        /// <summary>How far from a fishing spot a line reaches.</summary>
        private const float CastReach = Movement.TileSize * 2.5f;

        /// <summary>Casts at the spot with the rod in the main hand, from the nearest shore; a fish bites after a while.</summary>
        private void Fish(ServerEntity spot)
        {
            if (!Account.Character.Equipped.TryGetValue(ItemSlot.MainHand, out ItemStack held) || !ItemOf(held.Item).Attributes.CanFish)
            {
                SendSystemChat("You need a fishing rod in your main hand to fish.");
                return;
            }

            void Cast()
            {
                _entity.FishingSpot = spot;
                ToWorld(s => s.Send(54, w =>
                {
                    w.WriteUInt64(spot.NetId);
                    w.WriteUInt64(_entity.NetId);
                    w.WriteFloat(spot.X);
                    w.WriteFloat(spot.Z);
                }));
                After(FishSeconds, () =>
                {
                    AddToBag(new ItemStack { Item = RawFish });
                    StopGathering();
                });
            }

            if (DistanceTo(spot) <= CastReach) Cast();
            else WalkThen(Shore(spot), Cast);
        }

        /// <summary>The centre of the walkable tile nearest the spot (of those as near, the nearest to the player).</summary>
        private (float x, float z) Shore(ServerEntity spot)
        {
            (float fromX, float fromZ) = _entity.Position();
            int tileX = (int)(spot.X / Movement.TileSize), tileZ = (int)(spot.Z / Movement.TileSize);
            return Enumerable.Range(-3, 7).SelectMany(dx => Enumerable.Range(-3, 7).Select(dz => (x: tileX + dx, z: tileZ + dz)))
                .Where(t => Movement.IsWalkable(_server.Content.Map, t.x, t.z))
                .Select(t => (x: (t.x + 0.5f) * Movement.TileSize, z: (t.z + 0.5f) * Movement.TileSize))
                .OrderBy(p => Math.Round(Math.Pow(p.x - spot.X, 2) + Math.Pow(p.z - spot.Z, 2), 3)).ThenBy(p => Math.Pow(p.x - fromX, 2) + Math.Pow(p.z - fromZ, 2))
                .FirstOrDefault((spot.X, spot.Z));
        }

        /// <summary>Mines the rock unless it rests: after a while the ore comes into the bag with Mining exp, and the rock rests.</summary>
        private void Mine(ServerEntity rock)
        {
            if (DateTime.UtcNow < rock.RestsUntil)
            {
                SendSystemChat($"The {rock.Name.ToLowerInvariant()} is bare; its ore comes back soon.");
                return;
            }

            SetMining(rock);
            After(MineSeconds, () =>
            {
                SetMining(null);
                if (DateTime.UtcNow < rock.RestsUntil) return;
                rock.RestsUntil = DateTime.UtcNow.AddSeconds(RockRestSeconds);
                if (AddToBag(new ItemStack { Item = CopperOre })) GainExp(Skill.Mining, MiningExp);
            });
        }

        private void SetMining(ServerEntity rock)
        {
            _entity.MiningRock = rock;
            ToWorld(s => s.Send(27, w => _entity.WriteState(w, 12)));
        }

        private void Forage() => AddToBag(new ItemStack { Item = Berries, Quantity = 3 });

        /// <summary>Opens the chest's lid for everyone and gives what it holds; an emptied chest gives nothing more.</summary>
        private void OpenChest(ServerEntity chest)
        {
            if (!chest.IsOpen)
            {
                chest.IsOpen = true;
                ToWorld(s => s.Send(96, w =>
                {
                    w.WriteUInt64(chest.NetId);
                    w.WriteString("IsOpen");
                    w.WriteUInt8(1);
                }));
            }

            lock (chest.Contents)
            {
                if (chest.Contents.Count == 0) SendSystemChat($"The {chest.Name.ToLowerInvariant()} is empty.");
                chest.Contents.RemoveAll(items => AddToBag(items));
            }
        }

        /// <summary>Ends the player's fishing, mining and dialog, telling the client (and the world) so.</summary>
        private void StopGathering()
        {
            if (_entity.FishingSpot != null)
            {
                _entity.FishingSpot = null;
                ToWorld(s => s.Send(55, w => w.WriteUInt64(_entity.NetId)));
            }

            if (_entity.MiningRock != null) SetMining(null);
            EndDialog();
        }
    }
}
