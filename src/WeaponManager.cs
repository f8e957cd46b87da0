/*
 * Runs weapon attacks between player planets. A request checks the weapon, the players and the
 * target planet, picks a rocket silo on the attacker's planet and takes one rocket from it. The
 * server then simulates the projectile's flight and applies area damage to tiles around the
 * target. Clients are told through RPCs to spawn a projectile, move it along the same arc using
 * the shared server clock, and destroy it with impact effects on hit or cancel. Two dictionaries
 * keyed by attack id link these steps, and a bypass flag set by console commands skips the
 * own-planet and silo checks.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZenleVia.Logging;
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using ZenleVia.UnityUtils.Runtime;
using ZenleVia.Util.UniTerminal;
using Unity.Netcode;
using UnityEngine;


namespace ZenleVia.PlanetFactory
{
    public class WeaponManager : NetworkBehaviour
    {
        public static readonly DLogCategory LogCategory = new ("WeaponManager", Color.cyan);
        /// <summary>
        /// Set by the first Awake; later instances leave it unchanged.
        /// </summary>
        public static WeaponManager Instance { get; private set; }
        public static event AttackDelegate OnAttackStarted;
        public static event AttackDelegate OnAttackHit;
        public static event AttackDelegate OnAttackCancelled;

        public delegate void AttackDelegate(AttackArguments args, WeaponItemData weaponData);
        /// <summary>
        /// Per-attack state shared by the server's flight loop and the client RPC handlers;
        /// isCancelled is the only field changed after creation, and it decides both loop exit and
        /// which sound plays.
        /// </summary>
        public class OngoingAttack
        {
            public bool isCancelled = false;
            public AttackArguments args;
            public WeaponItemData weaponData;
        }

        /// <summary>
        /// Keyed by attack id. On the server the attack coroutine adds and removes entries; a
        /// client adds one with the visual and ClientDestroyVisual removes it. On a host,
        /// ClientDestroyVisual reads the server's entry, so the order of the hit RPC and the
        /// server's own removal matters.
        /// </summary>
        private readonly Dictionary<ulong, OngoingAttack> ongoingAttacks = new();
        /// <summary>
        /// Projectile objects spawned by RunVisualClientRpc, keyed by attack id; an existing entry
        /// also stops that RPC from spawning a second visual for the same id.
        /// </summary>
        private readonly Dictionary<ulong, GameObject> attackVisuals = new();
        /// <summary>
        /// Attack id counter on this instance, starting at 1 and taken once per request that gets
        /// past rocket removal.
        /// </summary>
        private ulong nextAttackId = 1;
        /// <summary>
        /// When true, RequestAttack skips the own-planet check and the silo lookup and uses tile 0
        /// of the attacker's planet as the source.
        /// </summary>
        private bool bypassValidation = false;

        private void Awake()
        {
            // A second instance destroys only this component, not its GameObject, and the first
            // stays as Instance.
            if (Instance != null)
            {
                Debug.LogError("Multiple instances of WeaponManager detected! This should never happen.");
                Destroy(this);
                return;
            }
            Instance = this;
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure returns with no side effects; a rocket
        /// is removed and an id taken only after every check passes. Success is returned once the
        /// rocket is gone, whatever InitiateAttackOnTile then does.
        /// </summary>
        public AttackResult RequestAttack(ulong senderPlayerId, ItemID weaponId, NetworkPlanet targetPlanet, int targetTileId, out System.Action<AttackResult> attackUpdate)
        {
            attackUpdate = null;
            if (!IsServer && !IsOwner)
                return AttackResult.InvalidWeapon;

            // The cast gives null for an item that exists but is not a weapon, so an unknown item
            // and a non-weapon both return InvalidWeapon.
            WeaponItemData weaponData = ItemDatabase.Instance.GetData(weaponId) as WeaponItemData;
            if (weaponData == null)
            {
                return AttackResult.InvalidWeapon;
            }
            
            var sourcePlayerObjs = PlayerManager.Instance.GetPlayerObjects(senderPlayerId);
            if (sourcePlayerObjs == null)
            {
                return AttackResult.InvalidWeapon;
            }

            //Make sure the target player has a planet loaded, and that it is that player's own planet (the hub is not)
            var targetPlayerObjs = PlayerManager.Instance.GetPlayerObjects(targetPlanet.OwnerClientId);
            // The owner's registered planet must be this very planet object, so a planet that is
            // not the owner's registered planet fails here.
            if (targetPlayerObjs == null || targetPlayerObjs.Value.planet != targetPlanet)
            {
                return AttackResult.InvalidTargetPlayer;
            }

            // Compared against the sender's own registered planet; bypass lets a player target
            // themselves.
            if (!bypassValidation && targetPlanet == PlayerManager.Instance.GetPlayerPlanet(senderPlayerId))
            {
                return AttackResult.CannotAttackOwnPlanet;
            }

            RocketSilo rocketSilo = null;
            HexTile resolvedSourceTile = null;
            if (!bypassValidation)
            {
                //Resolve source tile (include rocket silo)
                resolvedSourceTile = ResolveSourceTile(weaponId, sourcePlayerObjs.Value.planet, targetPlanet, out rocketSilo);
            }
            else
            {
                //If bypassing validation, just use the first tile on the source planet
                resolvedSourceTile = sourcePlayerObjs.Value.planet.HexSphere.GetTile(0);
            }
            // With bypass on, a null tile means tile 0 was not found; otherwise it means no silo
            // holds this weapon.
            if (resolvedSourceTile == null)
            {
                return bypassValidation ? AttackResult.InvalidTile : AttackResult.NoRockets;
            }
            int resolvedSourceTileId = resolvedSourceTile.Data.ID;

            //Immediately remove rockets from the silo.
            if (!bypassValidation)
            {
                // The chosen silo is asked again right before removal, so a rocket is only taken
                // from a silo that still reports a stack.
                if (rocketSilo == null || !rocketSilo.TryGetRockets(weaponId, out ItemStack _))
                {
                    return AttackResult.NoRockets;
                }
            }
            if (!bypassValidation)
            {
                rocketSilo.RemoveRockets(weaponId, 1);
            }

            // Post-increment: the first attack gets id 1, the next 2.
            ulong attackId = nextAttackId++;

            //If we are the server, we can directly call InitiateAttackOnTile.
            InitiateAttackOnTile(sourcePlayerObjs.Value.player.OwnerClientId, weaponData.ItemID, targetPlanet, targetTileId, resolvedSourceTileId, attackId, attackUpdate);

            return AttackResult.Success;
        }

        /// <summary>
        /// Server only. Rebuilds the arguments, resolves weapon and players again through
        /// ValidateAttack, then starts the flight coroutine before raising OnAttackStarted.
        /// StartCoroutine runs the coroutine up to its first yield, so the visual RPC and tracking
        /// entry already exist when listeners are told.
        /// </summary>
        private void InitiateAttackOnTile(ulong senderPlayerId, ItemID weaponId, NetworkPlanet targetPlanet, int targetTileId, int sourceTileId, ulong attackId, System.Action<AttackResult> attackUpdate)
        {
            if (!IsServer)
            {
                return;
            }

            ulong targetPlayerId = targetPlanet.OwnerClientId;
            // DamageAmount stays 0 here; each tile's amount is filled in later by
            // DealDamageToTiles.
            AttackArguments args = new()
            {
                AttackId = attackId,
                WeaponItemID = weaponId,
                SourcePlayerId = senderPlayerId,
                SourceTileId = sourceTileId,
                TargetPlayerId = targetPlayerId,
                TargetTileId = targetTileId
            };

            if (!ValidateAttack(args, out var weapon, out var sourcePlayerObjs, out var targetPlayerObjs))
                return;

            StartCoroutine(ProcessAttackCoroutine(args, weapon, sourcePlayerObjs, targetPlayerObjs, attackUpdate));

            OnAttackStarted?.Invoke(args, weapon);
        }

        /// <summary>
        /// Among silos holding a non-empty stack of this weapon, picks the one whose forward axis
        /// points most toward the target planet. Example: a silo facing the target scores 1 and
        /// beats one at right angles (0) or facing away (-1). Returns null, with rocketSilo null,
        /// when no silo qualifies.
        /// </summary>
        private HexTile ResolveSourceTile(ItemID weaponItemId, NetworkPlanet sourcePlanet, NetworkPlanet targetPlanet, out RocketSilo rocketSilo)
        {
            rocketSilo = null;
            HexTile origin = null;
            var silos = sourcePlanet.StateSystem.GetContentsOfType<RocketSilo>();

            Vector3 dirToTarget = (targetPlanet.transform.position - sourcePlanet.transform.position).normalized;
            float bestDot = float.NegativeInfinity;

            foreach (var silo in silos)
            {
                Vector3 siloDir = silo.transform.forward; // Loads outward
                float dot = Vector3.Dot(siloDir, dirToTarget);
                // The cheap dot comparison runs first, so TryGetRockets is only asked of silos
                // that would beat the current best.
                if (dot > bestDot && silo.TryGetRockets(weaponItemId, out var stack) && !stack.IsEmpty)
                {
                    bestDot = dot;
                    origin = silo.OriginTile;
                    rocketSilo = silo;
                }
            }
            return origin;
        }

        /// <summary>
        /// Server-side flight: builds the path, starts client visuals, tracks the attack, waits out
        /// the travel time while watching for cancellation, then applies damage and tells clients
        /// of the hit. If either tile is missing it ends before any RPC or tracking entry is made.
        /// </summary>
        private IEnumerator ProcessAttackCoroutine(AttackArguments args, WeaponItemData weaponData, (NetworkPlayer player, NetworkPlanet planet) sourcePlayerObjs, (NetworkPlayer player, NetworkPlanet planet) targetPlayerObjs, System.Action<AttackResult> attackUpdate)
        {
            if (!IsServer)
                yield break;

            NetworkPlanet sourcePlanet = sourcePlayerObjs.planet;
            NetworkPlanet targetPlanet = targetPlayerObjs.planet;

            //Resolve tiles
            if (!sourcePlanet.HexSphere.TryGetTile(args.SourceTileId, out HexTile sourceTile) || !targetPlanet.HexSphere.TryGetTile(args.TargetTileId, out HexTile targetTile))
                yield break;

            // Subdivisions and arc height match the values RunVisualClientRpc uses, so server and
            // clients follow the same arc.
            var projectilePath = new ProjectilePath(sourcePlanet, sourceTile, targetPlanet, targetTile).WithSubdivisions(15).WithArcHeight(7.5f);
            float totalLen = projectilePath.Length;
            // Example: a 30-unit path at ProjectileSpeed 10 gives 3 seconds of flight.
            float travelTime = totalLen / weaponData.ProjectileSpeed;

            //Start visual on clients (projectile, trail, etc.)
            float serverStartTime = NetworkManager.Singleton.ServerTime.TimeAsFloat;
            // Clients get the server start time so each can place the projectile from the shared
            // server clock rather than from when the RPC arrived.
            RunVisualClientRpc(args, travelTime, 15, 7.5f, serverStartTime);

            //Track
            ongoingAttacks[args.AttackId] = new OngoingAttack { args = args, weaponData = weaponData };
            
            // The finally block removes the tracking entry when the coroutine ends by hit or by
            // cancellation.
            try
            {
                //Simulate travel on server
                float t = 0f;
                // Flight time is summed from frame deltas, and the cancel flag is read once per
                // frame, so a cancellation takes effect on the next frame.
                while (t < travelTime)
                {
                    if (ongoingAttacks[args.AttackId].isCancelled)
                    {
                        OnAttackCancelledClientRpc(args);
                        attackUpdate?.Invoke(AttackResult.Canceled);
                        yield break;
                    }
                    t += Time.deltaTime;
                    projectilePath.UpdatePath();
                    yield return null;
                }

                //Apply damage, do not delete tiles
                DealDamageToTiles(args, weaponData, targetPlanet);

                //Notify clients so they can play impact visuals
                OnAttackHitClientRpc(args);
                attackUpdate?.Invoke(AttackResult.Hit);
            }
            finally
            {
                // Clean up the attack regardless of outcome
                ongoingAttacks.Remove(args.AttackId);
            }
        }

        /// <summary>
        /// On false the out tuples stay default while weapon may already hold a value; callers must
        /// check the result before using any of them.
        /// </summary>
        private bool ValidateAttack(AttackArguments args, out WeaponItemData weapon, out (NetworkPlayer player, NetworkPlanet planet) sourcePlayerObjs, out (NetworkPlayer player, NetworkPlanet planet) targetPlayerObjs)
        {
            weapon = ItemDatabase.Instance.GetData(args.WeaponItemID) as WeaponItemData;
            sourcePlayerObjs = default;
            targetPlayerObjs = default;

            if (weapon == null)
                return false;

            var source = PlayerManager.Instance.GetPlayerObjects(args.SourcePlayerId);
            var target = PlayerManager.Instance.GetPlayerObjects(args.TargetPlayerId);

            if (source == null || target == null)
                return false;

            sourcePlayerObjs = (source.Value.player, source.Value.planet);
            targetPlayerObjs = (target.Value.player, target.Value.planet);
            return true;
        }

        /// <summary>
        /// Damages the target tile and every tile within WeaponAOE steps of it, one
        /// ApplyDamageToTile call per tile carrying that tile's own id and amount.
        /// </summary>
        private void DealDamageToTiles(AttackArguments args, WeaponItemData weaponData, NetworkPlanet targetPlanet)
        {
            if (!targetPlanet.HexSphere.TryGetTile(args.TargetTileId, out var targetTile))
                return;


            int aoe = weaponData.WeaponAOE;
            var neighborsWithDepth = targetPlanet.HexSphere.GetNeighborsWithinDepth(targetTile, aoe);
            // The target goes in at depth 0, so under falloff it takes the weapon's full damage.
            neighborsWithDepth.Add(targetTile, 0); // Include the target tile itself

            foreach (var neighborWithDepth in neighborsWithDepth)
            {
                //Base initial damage value from weapon stat
                int initialDamage = weaponData.Damage;

                //Apply damage falloff over distance
                if (weaponData.DamageFalloff)
                {
                    // Depth is divided by aoe + 1, so the outermost ring still gets a share.
                    // Example: aoe 2, FalloffStrength 2, Damage 100: depth 1 gives (1 - 1/3)^2 =
                    // 0.444, rounded to 44; depth 2 gives (1/3)^2 = 0.111, rounded to 11.
                    float normalizedDepth = 1f - ((float)neighborWithDepth.Value / (aoe + 1));
                    normalizedDepth = Mathf.Pow(normalizedDepth, weaponData.FalloffStrength);
                    initialDamage = Mathf.RoundToInt(initialDamage * normalizedDepth);
                }

                AttackArguments damageArgs = new AttackArguments
                {
                    AttackId = args.AttackId,
                    WeaponItemID = args.WeaponItemID,
                    SourcePlayerId = args.SourcePlayerId,
                    SourceTileId = args.SourceTileId,
                    TargetPlayerId = args.TargetPlayerId,
                    TargetTileId = neighborWithDepth.Key.Data.ID,
                    DamageAmount = initialDamage
                };

                targetPlanet.DamageManager.ApplyDamageToTile(damageArgs);
            }
        }
        /// <summary>
        /// Plays the fire sound at the path start, then each frame places the visual at the
        /// fraction of the path given by server time elapsed over travel time. It stops when the
        /// visual is destroyed or time runs out, and never destroys the visual itself; that is left
        /// to the hit or cancel RPC.
        /// </summary>
        private IEnumerator ClientRunVisualCoroutine(AttackArguments args, WeaponItemData weaponData, GameObject visual, ProjectilePath pPath, float travelTime, float serverStartTime)
        {
            AudioManager.Instance.PlayAudioAtPoint(weaponData.GetAudioResource(WeaponItemData.WeaponAudioType.Fire), pPath.SamplePoint(0f), AudioManager.AudioType.SFX);

            while (visual != null)
            {
                float localElapsed = (float)NetworkManager.Singleton.ServerTime.Time - serverStartTime;
                if (localElapsed > travelTime)
                    yield break; // Done

                // Example: travelTime 3 and 1.5 s elapsed give t = 0.5, the path midpoint; the
                // clamp keeps frames before the start time at 0.
                float t = Mathf.Clamp01(localElapsed / travelTime);
                Vector3 pos = pPath.SamplePoint(t);

                //Optional direction update
                Vector3 forward = pPath.SamplePoint(t + 0.01f) - pos;
                if (forward != Vector3.zero)
                    visual.transform.SetPositionAndRotation(pos, Quaternion.LookRotation(forward));
                pPath.UpdatePath();
                yield return null;
            }
        }

        /// <summary>
        /// Reads the ongoingAttacks entry that RunVisualClientRpc or the server made with the visual.
        /// </summary>
        private void ClientDestroyVisual(ulong attackId)
        {
            // With no visual on this peer there is nothing to clean up, and the ongoingAttacks
            // entry is left as it is.
            if (!attackVisuals.TryGetValue(attackId, out GameObject visual))
                return;

            //Spawn an "impact" particle system if it exists on the visual
            if (ongoingAttacks[attackId].weaponData.HitFXPrefab.TryGetComponent<ParticleSystem>(out var fx))
            {
                Vector3 fxPos = visual.transform.position;
                HexTile hexTile = PlayerManager.Instance.GetPlayerPlanet(ongoingAttacks[attackId].args.TargetPlayerId).HexSphere.GetTile(ongoingAttacks[attackId].args.TargetTileId);
                // The effect's up axis is turned to the target tile's normal, so it points out of
                // the surface of the target player's registered planet.
                Quaternion fxRot = Quaternion.FromToRotation(Vector3.up, hexTile.Normal);
                ParticleManager.Instance.Play(fx, fxPos, fxRot);
            }
            // A cancelled attack plays the Cancel sound; otherwise the Hit sound plays.
            WeaponItemData.WeaponAudioType destructionAudioType = ongoingAttacks[attackId].isCancelled ? WeaponItemData.WeaponAudioType.Cancel : WeaponItemData.WeaponAudioType.Hit;
            // The sound is placed at the visual's position, so it must play before the visual is
            // destroyed.
            AudioManager.Instance.PlayAudioAtPoint(ongoingAttacks[attackId].weaponData.GetAudioResource(destructionAudioType), visual.transform.position, AudioManager.AudioType.SFX);
            Destroy(visual);
            // Both entries go together, so a later RPC for this id finds no visual and returns
            // early.
            attackVisuals.Remove(attackId);
            ongoingAttacks.Remove(attackId);
        }

        #region RPCs
        /// <summary>
        /// Runs on every client and the host: builds the projectile from the weapon's prefab,
        /// checks players and tiles, records the attack and starts the movement coroutine.
        /// </summary>
        [Rpc(SendTo.ClientsAndHost)]
        private void RunVisualClientRpc(AttackArguments args, float travelTime, int projResolution, float projArcHeight, float serverStartTime)
        {
            // Don’t double-run on host
            if (attackVisuals.ContainsKey(args.AttackId))
                return;

            WeaponItemData weaponData = ItemDatabase.Instance.GetData(args.WeaponItemID) as WeaponItemData;
            if (weaponData == null)
                return;


            // The prefab is instantiated before the checks, so each failure path below destroys it
            // to leave no stray projectile.
            GameObject projectileGO = Instantiate(weaponData.ProjectilePrefab);
            if (!PlayerManager.Instance.GetPlayerObjects(args.SourcePlayerId).HasValue || !PlayerManager.Instance.GetPlayerObjects(args.TargetPlayerId).HasValue)
            {
                Destroy(projectileGO);
                return;
            }


            var (sourcePlayer, sourcePlanet) = PlayerManager.Instance.GetPlayerObjects(args.SourcePlayerId).Value;
            var (targetPlayer, targetPlanet) = PlayerManager.Instance.GetPlayerObjects(args.TargetPlayerId).Value;

            //Resolve start tile
            if (!sourcePlanet.HexSphere.TryGetTile(args.SourceTileId, out HexTile sourceTile))
            {
                Destroy(projectileGO);
                return;
            }

            //Resolve target tile
            if (!targetPlanet.HexSphere.TryGetTile(args.TargetTileId, out HexTile targetTile))
            {
                Destroy(projectileGO);
                return;
            }

            attackVisuals.Add(args.AttackId, projectileGO); //Track for cleanup later
            // A client keeps the attack as well, for ClientDestroyVisual; on a host the server's
            // own entry stands.
            ongoingAttacks.TryAdd(args.AttackId, new OngoingAttack { args = args, weaponData = weaponData });
            // Uses the same fixed 15 subdivisions and 7.5 arc height as the server path.
            ProjectilePath pPath = new ProjectilePath(sourcePlanet, sourceTile, targetPlanet, targetTile)
                .WithSubdivisions(15)
                .WithArcHeight(7.5f);
            StartCoroutine(ClientRunVisualCoroutine(args, weaponData, projectileGO, pPath, travelTime, serverStartTime));
        }

        [Rpc(SendTo.ClientsAndHost)]
        private void OnAttackHitClientRpc(AttackArguments args)
        {
            // isCancelled is still false on this path, so ClientDestroyVisual plays the Hit sound.
            ClientDestroyVisual(args.AttackId);
        }

        [Rpc(SendTo.ClientsAndHost)]
        private void OnAttackCancelledClientRpc(AttackArguments args)
        {
            // The flag is set before cleanup so ClientDestroyVisual picks the Cancel sound; a peer
            // with no entry skips it.
            if (ongoingAttacks.TryGetValue(args.AttackId, out OngoingAttack attack))
                attack.isCancelled = true;
            ClientDestroyVisual(args.AttackId);
        }
        #endregion

        #region Commands

        /// <summary>
        /// Resolves the weapon by name and the target by username, then requests an attack from the
        /// local client with bypass forced on. On a peer that is neither server nor owner,
        /// RequestAttack returns InvalidWeapon.
        /// </summary>
        [ConsoleCommand("test_attack", "Tests an attack from the local player to a target player on a specified tile.", AutoCompleteProvider = nameof(TestAttackAutoComplete), Flags = CommandFlags.Local)]
        private void TestAttackCommand(CommandResponseDelegate response, string weaponName, string targetPlayerName, int targetTileId)
        {
            WeaponItemData weapon = ItemDatabase.Instance.GetItemByName(weaponName) as WeaponItemData;
            if (weapon == null)
            {
                response($"Weapon '{weaponName}' not found.", false);
                return;
            }

            // Usernames match ignoring case.
            PlayerInfo? targetPlayer = PlayerManager.Instance.GetPlayerInfoByName(targetPlayerName);
            if (targetPlayer == null)
            {
                response($"Player '{targetPlayerName}' not found.", false);
                return;
            }

            ulong targetClientId = targetPlayer.Value.ClientId;
            NetworkPlanet targetPlanet = PlayerManager.Instance.GetPlayerPlanet(targetClientId);
            if (targetPlanet == null)
            {
                response($"Target player '{targetPlayerName}' has no planet loaded.", false);
                return;
            }

            // The earlier value is saved so a bypass turned on by the toggle command survives this
            // test.
            bool bypassBefore = bypassValidation;
            bypassValidation = true;

            // Bypass is only read inside RequestAttack, so restoring the flag right after this
            // call covers every check it affects.
            var result = RequestAttack(NetworkManager.Singleton.LocalClientId, weapon.ItemID, targetPlanet, targetTileId, out var attackUpdate);
            response(result.Message, result.IsSuccess);

            bypassValidation = bypassBefore;
        }

        /// <summary>
        /// Server only; unlike test_attack, the change holds for every later request until toggled
        /// again.
        /// </summary>
        [ConsoleCommand("weaponmanager_toggle_bypass_validation", "Toggles bypassing attack validation for testing purposes.", Flags = CommandFlags.Local)]
        private void ToggleBypassValidationCommand(CommandResponseDelegate response)
        {
            if (!IsServer)
            {
                response("Only the server can toggle bypass validation.", false);
                return;
            }

            bypassValidation = !bypassValidation;
            response($"Bypass validation is now {(bypassValidation ? "enabled" : "disabled")}.", true);
        }

        /// <summary>
        /// Argument 0 offers internal names of weapon items and argument 1 player usernames; the
        /// tile id gets no suggestions.
        /// </summary>
        private static IEnumerable<string> TestAttackAutoComplete(int argIndex) => argIndex switch
        {
            0 => ItemDatabase.Instance.AllData.Where(i => i is WeaponItemData).Select(i => i.InternalItemName),
            1 => PlayerManager.Instance.GetAllPlayerInfo().Select(p => p.Username.ToString()),
            _ => Enumerable.Empty<string>()
        };

        private static IEnumerable<string> NukeAutoComplete(int argIndex) => argIndex switch
        {
            0 => ItemDatabase.Instance.AllData.Where(i => i is WeaponItemData).Select(i => i.InternalItemName),
            1 => PlayerManager.Instance.GetAllPlayerInfo().Select(p => p.Username.ToString()),
            _ => Enumerable.Empty<string>()
        };

        #endregion
    }
}
