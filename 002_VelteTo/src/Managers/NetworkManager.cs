/*
 * Connects the client to a game server over TCP, frames and exchanges packets, and runs the
 * handshake, login and resource download steps. Socket work runs through asynchronous Begin/End
 * callbacks on other threads. Those callbacks never handle packets themselves: they push decoded
 * packets and error strings into locked queues, and Unity's Update drains those queues on the main
 * thread and then sends the outgoing queue. A session goes Connect, connect callback, handshake
 * request, handshake response (which sets up password encryption), optional download cycles, then
 * Login. Each incoming packet goes first to static handlers registered by id, then to the
 * instance's attribute-marked handlers through the packet handler object.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using VelteTo.Network;
using VelteTo.Network.Packets;
using VelteTo.Attributes;
using VelteTo.Components;
using VelteTo.Utility;
using VelteTo.Events;

namespace VelteTo.Managers
{
    /// <summary>
    /// Manages communication with the server over the network
    /// Handles packet serialization/deserialization
    /// </summary>
    [UnitySingleton(UnitySingletonAttribute.Type.LoadedFromResources)]
    public class NetworkManager : UnitySingleton<NetworkManager>
    {
        /// <summary>
        /// Delegate used as a callback which is triggered when the handshake has completed successfully
        /// </summary>
        public delegate void HandshakeCallback(HandshakeResponsePacket packet);
        /// <summary>
        /// Delegate used as a callback which is triggered when there was an error in the handshake
        /// </summary>
        public delegate void HandshakeErrorCallback(string errorMessage);
        /// <summary>
        /// Delegate used as a callback which is triggered when the server responds with a login packet
        /// </summary>
        public delegate void LoginCallback(LoginResponsePacket packet);
        /// <summary>
        /// The protocol version sent to the server during the handshake
        /// </summary>
        public const ushort ProtocolVersion = 12;
        [SerializeField]
        private string _defaultHostname = "localhost";
        /// <summary>
        /// The default hostname configured in the inspector
        /// </summary>
        public string DefaultHostname { get { return _defaultHostname; } }
        /// <summary>
        /// Used by ParseHostname when the input has no port, or when it can't be split into host
        /// and port.
        /// </summary>
        [SerializeField]
        private int _defaultPort = 7667;
        /// <summary>
        /// The default port configured in the inspector
        /// </summary>
        public int DefaultPort { get { return _defaultPort; } }
        /// <summary>
        /// Created in Initialize. HandlePacket passes every packet to it after the static handlers,
        /// so it must exist before Update processes a packet.
        /// </summary>
        private PacketHandler<NetworkManager> _packetHandler;
        /// <summary>
        /// Replaced on each Connect and set to null by DestroySocket. Callers check it for null
        /// before calling DestroySocket, because DestroySocket dereferences it.
        /// </summary>
        private Socket _socket;
        /// <summary>
        /// The current connection state of the client
        /// </summary>
        public ConnectionState State { get; private set; }
        /// <summary>
        /// The current dowonload state of the client
        /// </summary>
        public DownloadState DownloadState { get; private set; }
        /// <summary>
        /// The most recent number of connected players received by the client
        /// </summary>
        public uint PlayerCount { get; private set; }
        /// <summary>
        /// Receive buffer. BeginReceive writes after Offset, so Offset counts the bytes held that
        /// have not yet been taken off as frames. Only the receive callback path touches it.
        /// </summary>
        private NetworkBuffer _buffer = new NetworkBuffer();
        private string _token;
        /// <summary>
        /// Built from the key in an accepted handshake response. Login uses it, so it stays null
        /// until that response has been handled.
        /// </summary>
        private EncryptionHelper _encryptionHelper;
        /// <summary>
        /// Stored by Connect. Both handshake callbacks are cleared after an accepted handshake, so
        /// later socket errors no longer reach the connect-time error callback.
        /// </summary>
        private HandshakeCallback _successCallback;
        private HandshakeErrorCallback _errorCallback;
        /// <summary>
        /// Set by Login and invoked for every login response status, not only for success.
        /// </summary>
        private LoginCallback _loginCallback;
        /// <summary>
        /// Whether there is currently an error state as indicated by the server
        /// </summary>
        public bool IsError { get; private set; }
        /// <summary>
        /// Whether the client is connected to a server
        /// </summary>
        public bool IsConnected { get; private set; }
        /// <summary>
        /// If the session is logged in, this is the id of the client's player entity
        /// </summary>
        public ulong LocalPlayerId { get; private set; }
        /// <summary>
        /// Which download type the client is receiving currently
        /// </summary>
        private ClientDownloadType _currentDownloadType;
        /// <summary>
        /// The total size in bytes that is currently being downloaded
        /// </summary>
        private ulong _currentDownloadSizeBytes;
        /// <summary>
        /// The current number of bytes that have been downloaded
        /// </summary>
        public float CurrentDownloadBytes { get { return _currentDownloadData.Count; } }
        /// <summary>
        /// The current total size of the download in bytes
        /// </summary>
        public float CurrentDownloadSizeBytes { get { return _currentDownloadSizeBytes; } }
        /// <summary>
        /// Which download type the client is receiving currently
        /// </summary>
        public ClientDownloadType CurrentDownloadType { get { return _currentDownloadType; } }
        /// <summary>
        /// Queue of critical errors which occurred on the socket and need to be handled
        /// </summary>
        private Queue<string> _socketCriticalErrorQueue = new Queue<string>();
        /// <summary>
        /// Filled by the receive thread and drained by Update. Every access locks the queue.
        /// </summary>
        private Queue<NetworkPacket> _incomingPacketQueue = new Queue<NetworkPacket>();
        /// <summary>
        /// Filled through QueueOutgoingPacket from any thread. Update sends it only while
        /// IsConnected, and Stop clears it.
        /// </summary>
        private Queue<NetworkPacket> _outgoingPacketQueue = new Queue<NetworkPacket>();
        /// <summary>
        /// Function for binding packet handler events for a given packet type
        /// </summary>
        /// <param name="id">The packet id</param>
        /// <param name="handler">The handler to register</param>
        public static void RegisterPacketHandler(byte id, PacketHandlerEvent handler)
        {
            // A handler registered twice is kept twice and invoked twice per packet. The list for
            // an id is created on its first registration.
            if (s_PacketHandlers.ContainsKey(id))
            {
                s_PacketHandlers[id].Add(handler);
            }
            else
            {
                s_PacketHandlers.Add(id, new List<PacketHandlerEvent>());
                s_PacketHandlers[id].Add(handler);
            }
        }
        /// <summary>
        /// Function for unbinding packet handler event for a given packet type
        /// </summary>
        /// <param name="id">The packet id</param>
        /// <param name="handler">The handler to deregister</param>
        public static void DeregisterPacketHandler(byte id, PacketHandlerEvent handler)
        {
            if (!s_PacketHandlers.ContainsKey(id))
            {
                Debug.LogWarning($"Failed to deregister packet handler for packet {id} because it wasn't registered!");
                return;
            }
            // List.Remove drops only the first matching entry, so a handler added twice needs two
            // calls. The id's list stays in the dictionary even when it becomes empty.
            s_PacketHandlers[id].Remove(handler);
        }
        /// <summary>
        /// Static, so registrations are shared by every NetworkManager and survive connects and
        /// disconnects. HandlePacket reads it from Update.
        /// </summary>
        private static Dictionary<byte, List<PacketHandlerEvent>> s_PacketHandlers = new Dictionary<byte, List<PacketHandlerEvent>>();
        /// <summary>
        /// Collects DownloadDataPacket payloads until their count reaches
        /// _currentDownloadSizeBytes. It is cleared when a download completes.
        /// </summary>
        private List<byte> _currentDownloadData = new List<byte>();
        /// <summary>
        /// Buffers the given packet in the outgoing queue for sending over the network
        /// </summary>
        /// <param name="packet"></param>
        public void QueueOutgoingPacket(NetworkPacket packet)
        {
            // The lock is needed because packets are queued both from the main thread and from
            // ConnectCallback through BeginHandshake, while Update dequeues them.
            lock (_outgoingPacketQueue)
            {
                _outgoingPacketQueue.Enqueue(packet);
            }
        }
        public override void Initialize()
        {
            _packetHandler = new PacketHandler<NetworkManager>(this);
        }
        /// <summary>
        /// Sends a handshake request to the server
        /// </summary>
        /// <param name="callback">The callback to trigger when the handshake has completed</param>
        public void Connect(string hostname, HandshakeCallback callback = null, HandshakeErrorCallback errorCallback = null)
        {
            // Reconnecting shuts down and closes any previous socket before a new one is created.
            if (_socket != null)
            {
                DestroySocket();
            }
            _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            string hostAddress = DefaultHostname;
            int hostPort = DefaultPort;
            // The callbacks are stored before parsing so that HandleSocketError can still report
            // errors that come from the asynchronous connect.
            _successCallback = callback;
            _errorCallback = errorCallback;
            try
            {
                // Only the FormatException from a non-numeric port is caught here. For example,
                // "host:abc" ends the attempt and is reported through the error callback.
                ParseHostname(hostname.Trim(), out hostAddress, out hostPort);
            }
            catch (FormatException)
            {
                DestroySocket();
                if (errorCallback != null)
                {
                    errorCallback("Failed to parse hostname");
                }
                return;
            }
            CurrentServerAddress = $"{hostAddress}:{hostPort}";
            try
            {
                // Dns.GetHostEntry blocks the calling thread until resolution finishes, and only
                // the first resolved address is tried.
                var entry = Dns.GetHostEntry(hostAddress);
                if (entry.AddressList.Length == 0)
                {
                    State = ConnectionState.NotConnected;
                    DestroySocket();
                    if (errorCallback != null)
                    {
                        errorCallback("Hostname did not resolve to any ip address");
                    }
                    return;
                }
                var ipEndPoint = new IPEndPoint(entry.AddressList[0], hostPort);
                // Connecting must be set before BeginConnect, because BeginHandshake sends nothing
                // unless State is still Connecting. DownloadState stays DownloadComplete unless
                // the handshake response asks for a download.
                State = ConnectionState.Connecting;
                DownloadState = DownloadState.DownloadComplete;
                // The socket is passed as the async state, so ConnectCallback ends the connect on
                // the same object.
                _socket.BeginConnect(ipEndPoint, ConnectCallback, _socket);
            }
            catch (SocketException e)
            {
                // Socket failures go through the critical error queue. Update's HandleSocketError
                // then closes the socket, reports the error and raises the disconnect event,
                // instead of this method doing it.
                QueueCriticalSocketError(e.Message);
                return;
            }
            catch (Exception e)
            {
                // Any other exception tears down the socket here and calls the error callback
                // directly, without raising a disconnect event.
                State = ConnectionState.NotConnected;
                DestroySocket();
                if (errorCallback != null)
                {
                    errorCallback(e.Message ?? "");
                }
                return;
            }
        }
        /// <summary>Sets the current login request to be sent with the given callback for success response</summary>
        /// <param name="email">The email to login with</param>
        /// <param name="password">The password to encrypt and send</param>
        /// <param name="callback">The callback to trigger when a successful login response has been received</param>
        public void Login(string email, string password, LoginCallback callback)
        {
            // _encryptionHelper exists only after an accepted handshake response has been handled,
            // so Login must follow one. The plain password never goes into the packet.
            string encryptedPassword = _encryptionHelper.Encrypt(password);
            var loginPacket = new LoginPacket()
            {
                Email = email,
                EncryptedPassword = encryptedPassword
            };
            _loginCallback = callback;
            QueueOutgoingPacket(loginPacket);
            // HandleLoginResponsePacket checks for this state and stops the session if a login
            // response arrives without it.
            State = ConnectionState.LoggingIn;
        }
        /// <summary>Notifies the server that loading is complete on the client so the gameplay can start</summary>
        public void LoadComplete()
        {
            var loadCompletePacket = new LoadCompletePacket();
            QueueOutgoingPacket(loadCompletePacket);
        }
        /// <summary>Sends chat message to server which will be broadcast to other connected users</summary>
        /// <param name="msg">The chat msg to send</param>
        public void Chat(string msg)
        {
            var chatReqPacket = new ChatRequestPacket()
            {
                Message = msg
            };
            QueueOutgoingPacket(chatReqPacket);
        }
        /// <summary>
        /// Like the request methods around it, this only enqueues. Nothing is written until the
        /// next Update that runs while IsConnected, and Stop discards anything still queued.
        /// </summary>
        public void Move(float x, float y)
        {
            var moveReqPacket = new MoveRequestPacket()
            {
                X = x,
                Y = y
            };
            QueueOutgoingPacket(moveReqPacket);
        }

        public void Interact(ulong targetNetEntId, InteractionType interactionType)
        {
            var interactReqPacket = new InteractRequestPacket()
            {
                TargetEntNetId = targetNetEntId,
                interactionType = interactionType
            };
            QueueOutgoingPacket(interactReqPacket);
        }

        public void ItemExamine(long itemResId)
        {
            var packet = new ItemExamineRequestPacket()
            {
                ItemResId = itemResId
            };
            QueueOutgoingPacket(packet);
        }

        public void InventoryUse(byte itemIndex)
        {
            var packet = new InventoryUseRequestPacket()
            {
                ItemIndex = itemIndex
            };
            QueueOutgoingPacket(packet);
        }
        
        public void InventoryUnequip(ItemSlot equipmentSlotType)
        {
            // The slot enum is narrowed to a byte for the packet field.
            var packet = new InventoryUnequipRequestPacket()
            {
                EquipmentSlot = (byte)equipmentSlotType
            };
            QueueOutgoingPacket(packet);
        }
        
        public void InventoryDrop(byte itemIndex, uint quantity)
        {
            var packet = new InventoryDropRequestPacket()
            {
                ItemIndex = itemIndex,
                Quantity = quantity
            };
            QueueOutgoingPacket(packet);
        }

        /// <summary>
        /// Closes the connection to the server, if any
        /// </summary>
        public void Disconnect()
        {
            // Stop runs first and sets IsConnected to false, so send and receive callbacks that
            // fire during the close return early instead of queuing errors.
            Stop();
            if (_socket != null)
            {
                DestroySocket();
            }
            Debug.Log($"Disconnected.");
        }
        /// <summary>
        /// Assumes _socket is not null. Shutdown runs only on a connected socket, while Close
        /// releases it in either case, and the field is cleared so later null checks see no socket.
        /// </summary>
        private void DestroySocket()
        {
            if (_socket.Connected)
            {
                _socket.Shutdown(SocketShutdown.Both);
            }
            _socket.Close();
            _socket = null;
        }
        /// <summary>
        /// Frames a packet as a UInt16 payload length, then a UInt8 id, then the payload, which is
        /// the layout DeserializePacket reads back. For example, a 5-byte payload gives a length
        /// field of 5 and an array of the header bytes plus 5.
        /// </summary>
        private void Send(NetworkPacket packet)
        {
            if (!IsConnected)
            {
                return;
            }
            byte[] packetBuffer = SerializePacket(packet);
            // The header is written into its own NetworkBuffer, and only the first Offset bytes
            // are copied, so any spare capacity in that buffer is left out.
            NetworkBufferWriter frameHeaderWriter = new NetworkBufferWriter(new NetworkBuffer());
            frameHeaderWriter.WriteUInt16((ushort)packetBuffer.Length);
            frameHeaderWriter.WriteUInt8(packet.PacketId);
            byte[] data = new byte[frameHeaderWriter.Offset + packetBuffer.Length];
            Array.Copy(frameHeaderWriter.Buffer.Data, data, frameHeaderWriter.Offset);
            Array.Copy(packetBuffer, 0, data, frameHeaderWriter.Offset, packetBuffer.Length);
            Send(data);
        }
        /// <summary>
        /// BeginSend returns at once. Completion or failure arrives later in SendCallback on
        /// another thread.
        /// </summary>
        private void Send(byte[] data)
        {
            if (!IsConnected)
            {
                return;
            }
            _socket.BeginSend(data, 0, data.Length, SocketFlags.None, new AsyncCallback(SendCallback), _socket);
        }
        private void SendCallback(IAsyncResult ar)
        {
            if (!IsConnected)
            {
                return;
            }
            try
            {
                // EndSend raises any send error. A failure is queued instead of handled here
                // because this code runs off the main thread.
                Socket s = (Socket)ar.AsyncState;
                s.EndSend(ar);
            }
            catch (Exception e)
            {
                QueueCriticalSocketError(e.Message);
            }
        }
        /// <summary>
        /// Reads into the free space after the bytes already buffered, so the next read completes a
        /// partial frame left by the previous one.
        /// </summary>
        private void BeginReceive(Socket s)
        {
            if (!IsConnected)
            {
                return;
            }
            try
            {
                s.BeginReceive(_buffer.Data, _buffer.Offset, _buffer.SizeRemaining, SocketFlags.None, new AsyncCallback(ReceiveCallback), s);
            }
            catch (Exception e)
            {
                QueueCriticalSocketError(e.Message);
            }
        }
        /// <summary>
        /// Adds each read to _buffer, takes off every complete frame, queues the decoded packets
        /// and then starts the next read, so reads are chained one after another.
        /// </summary>
        private void ReceiveCallback(IAsyncResult ar)
        {
            if (!IsConnected)
            {
                return;
            }
            try
            {
                Socket s = (Socket)ar.AsyncState;
                SocketError socketError;
                int received = s.EndReceive(ar, out socketError);
                // A zero-byte read means the peer closed the connection. No further receive is
                // started after it, which ends the read chain.
                if (socketError != SocketError.Success || received == 0)
                {
                    QueueCriticalSocketError("Disconnected by host");
                    return;
                }
                // Offset grows by the bytes just read, and DeserializePacket compares it against
                // the header and frame sizes.
                _buffer.Offset += received;
                int offset;
                // Example: if the buffer holds two whole frames and part of a third, two passes
                // each take off one frame. The third pass returns null with Offset unchanged,
                // which ends the loop, and the partial frame waits for the next read.
                do
                {
                    // A frame whose id is ignored gives no packet but is taken off, and the frames after it are read too
                    offset = _buffer.Offset;
                    NetworkPacket packet = DeserializePacket(_buffer);
                    if (packet != null)
                    {
                        QueueIncomingPacket(packet);
                    }
                } while (_buffer.Offset != offset);
                BeginReceive(s);
            }
            catch (Exception e)
            {
                QueueCriticalSocketError(e.Message);
            }
        }
        private void ConnectCallback(IAsyncResult ar)
        {
            try
            {
                // IsConnected is set before BeginReceive, which returns early without it. It is
                // also set before the handshake packet is queued, so the next Update sends that
                // packet.
                Socket s = ar.AsyncState as Socket;
                s.EndConnect(ar);
                IsConnected = true;
                BeginReceive(s);
                BeginHandshake();
            }
            catch (SocketException se)
            {
                // A failed connect is queued like any other socket error, and a timeout gets its
                // own message.
                if (se.SocketErrorCode == SocketError.TimedOut)
                {
                    QueueCriticalSocketError("Connection timed out.");
                }
                else
                {
                    QueueCriticalSocketError(se.Message);
                }
            }
        }
        private void QueueIncomingPacket(NetworkPacket packet)
        {
            // The receive thread enqueues here while Update dequeues on the main thread, so both
            // sides take this lock.
            lock (_incomingPacketQueue)
            {
                _incomingPacketQueue.Enqueue(packet);
            }
        }
        private void QueueCriticalSocketError(string error)
        {
            // Errors from any thread are handed to Update, which runs HandleSocketError on the
            // main thread.
            lock (_socketCriticalErrorQueue)
            {
                _socketCriticalErrorQueue.Enqueue(error);
            }
        }
        /// <summary>
        /// Decodes at most one frame from the start of the buffer. It returns null without changing
        /// the buffer when the header or payload is still incomplete. Otherwise it takes the whole
        /// frame off, even when the id yields no packet.
        /// </summary>
        private NetworkPacket DeserializePacket(NetworkBuffer buffer)
        {
            if (buffer.Offset < NetworkPacket.PacketHeaderSize) // this means whatever we've recieved so far contains fewer bytes than the header
            {
                return null; // nothing to handle yet
            }
            NetworkBufferReader reader = new NetworkBufferReader(buffer);
            ushort payloadSize = reader.ReadUInt16(); // payload size (size of header not counted)
            // For example, a payload size of 20 needs PacketHeaderSize + 20 bytes buffered before
            // the id is read.
            int frameSize = NetworkPacket.PacketHeaderSize + payloadSize; // including our 3 byte header
            if (buffer.Offset < frameSize)
            {
                return null; // nothing to handle yet, haven't received enough bytes to complete the full payload
            }
            byte id = reader.ReadUInt8();
            NetworkPacket packet = null;
            // Ids 3, 6, 7 and 14 produce no packet, and unlisted ids only log a warning. In both
            // cases the frame is still removed below, so the stream stays aligned to frame
            // boundaries.
            switch (id)
            {
                case 0: packet = HandshakeResponsePacket.Deserialize(reader); break;
                case 1: packet = LoginResponsePacket.Deserialize(reader); break;
                case 3: break;
                case 4: packet = MovePacket.Deserialize(reader); break;
                case 5: packet = ChatPacket.Deserialize(reader); break;
                case 6: break;
                case 7: break;
                case 8: packet = SpawnEntityPacket.Deserialize(reader); break;
                case 9: packet = DespawnEntityPacket.Deserialize(reader); break;
                case 10: packet = SpeakPacket.Deserialize(reader); break;
                case 11: packet = AttackPacket.Deserialize(reader); break;
                case 13: packet = HaltPacket.Deserialize(reader); break;
                case 14: break;
                case 15: packet = ExpPacket.Deserialize(reader); break;
                case 16: packet = LvlUpPacket.Deserialize(reader); break;
                case 17: packet = SkillsPacket.Deserialize(reader); break;
                case 18: packet = StatsPacket.Deserialize(reader); break;
                case 19: packet = InventoryPacket.Deserialize(reader); break;
                case 20: packet = InventoryAddPacket.Deserialize(reader); break;
                case 21: packet = InventoryRemovePacket.Deserialize(reader); break;
                case 26: packet = InventoryUnequipPacket.Deserialize(reader); break;
                case 27: packet = EntityStatePacket.Deserialize(reader); break;
                case 28: packet = HealPacket.Deserialize(reader); break;
                case 29: packet = WorldEntitiesPacket.Deserialize(reader); break;
                case 30: packet = CookingOpenPacket.Deserialize(reader); break;
                case 32: packet = CookingClosePacket.Deserialize(reader); break;
                case 35: packet = CookingAddItemPacket.Deserialize(reader); break;
                case 36: packet = CookingRemoveItemPacket.Deserialize(reader); break;
                case 38: packet = CookingBeginPacket.Deserialize(reader); break;
                case 39: packet = CookingFinishPacket.Deserialize(reader); break;
                case 41: packet = SkillGuideOpenPacket.Deserialize(reader); break;
                case 43: packet = BarterOpenPacket.Deserialize(reader); break;
                case 45: packet = BarterClosePacket.Deserialize(reader); break;
                case 47: packet = BarterMoveItemPacket.Deserialize(reader); break;
                case 49: packet = CharacterCreationResponsePacket.Deserialize(reader); break;
                case 51: packet = CharacterCreationClassInfoResponsePacket.Deserialize(reader); break;
                case 53: packet = CharacterCreationStatInfoResponsePacket.Deserialize(reader); break;
                case 54: packet = FishingStartPacket.Deserialize(reader); break;
                case 55: packet = FishingStopPacket.Deserialize(reader); break;
                case 56: packet = CombatStartPacket.Deserialize(reader); break;
                case 57: packet = CombatStopPacket.Deserialize(reader); break;
                case 58: packet = DialogPacket.Deserialize(reader); break;
                case 60: packet = DialogEndPacket.Deserialize(reader); break;
                case 61: packet = DownloadInfoPacket.Deserialize(reader); break;
                case 62: packet = DownloadDataPacket.Deserialize(reader); break;
                case 64: packet = DownloadDonePacket.Deserialize(reader); break;
                case 65: packet = BankInventoryOpenPacket.Deserialize(reader); break;
                case 66: packet = BankInventoryClosePacket.Deserialize(reader); break;
                case 68: packet = BankInventoryDepositPacket.Deserialize(reader); break;
                case 70: packet = BankInventoryWithdrawPacket.Deserialize(reader); break;
                case 73: packet = CraftingOpenPacket.Deserialize(reader); break;
                case 75: packet = CraftingClosePacket.Deserialize(reader); break;
                case 77: packet = CraftingCraftPacket.Deserialize(reader); break;
                case 80: packet = RitualOpenPacket.Deserialize(reader); break;
                case 82: packet = RitualClosePacket.Deserialize(reader); break;
                case 84: packet = RitualCastPacket.Deserialize(reader); break;
                case 85: packet = MovementFailedPacket.Deserialize(reader); break;
                case 89: packet = MapOpenPacket.Deserialize(reader); break;
                case 90: packet = SpawnEffectPacket.Deserialize(reader); break;
                case 91: packet = DamagePacket.Deserialize(reader); break;
                case 92: packet = ItemPropertyBagDeltaPacket.Deserialize(reader); break;
                case 93: packet = QuestLogPacket.Deserialize(reader); break;
                case 95: packet = QuestPacket.Deserialize(reader); break;
                case 96: packet = AnimatorSetBoolPacket.Deserialize(reader); break;
                default: Debug.LogWarning($"Failed to deserialize unknown packet with id {id}"); break;
            }
            // Removal uses frameSize from the header, not the number of bytes the packet's
            // Deserialize read, so a frame is always skipped whole.
            buffer.RemovePacket(frameSize);
            return packet;
        }
        private byte[] SerializePacket(NetworkPacket packet)
        {
            // Serializes into a fresh buffer and copies only the Offset bytes that were written,
            // so the result is exactly the payload.
            var writer = new NetworkBufferWriter(new NetworkBuffer());
            packet.Serialize(writer);
            byte[] packetData = new byte[writer.Offset];
            Array.Copy(writer.Buffer.Data, packetData, writer.Offset);
            return packetData;
        }
        /// <summary>
        /// Runs on the main thread from Update. It stops the session, closes the socket, reports to
        /// any pending error callback, broadcasts DisconnectedEvent and returns to the menu scene.
        /// One failure can queue several errors; the _socket null check and the menu-scene check
        /// stop the repeats from closing twice or reloading the menu.
        /// </summary>
        private void HandleSocketError(string error)
        {
            Debug.LogError($"[NetworkManager] Socket error: {error}");
            Stop();
            if (_socket != null)
            {
                DestroySocket();
            }
            _errorCallback?.Invoke(error);
            UnitySingleton<EventManager>.Instance.TriggerEvent(new DisconnectedEvent());
            var sceneManager = UnitySingleton<SceneManager>.Instance;
            if (!sceneManager.IsInMenuScene())
            {
                sceneManager.LoadMenuScene();
            }
        }
        /// <summary>
        /// Static handlers for the id run first, in registration order, and then the instance's
        /// handler object. A handler that throws stops the handlers after it, and the exception
        /// propagates out of Update.
        /// </summary>
        private void HandlePacket(NetworkPacket packet)
        {
            if (s_PacketHandlers.ContainsKey(packet.PacketId))
            {
                var handlerList = s_PacketHandlers[packet.PacketId];
                for (int i = 0; i < handlerList.Count; i++)
                {
                    handlerList[i].Invoke(packet);
                }
            }
            _packetHandler.HandlePacket(packet);
        }
        [PacketHandler]
        private void HandleHandshakeResponsePacket(HandshakeResponsePacket packet)
        {
            // On rejection the callbacks are kept, so a later socket error still reaches the same
            // error callback.
            if (packet.Status == HandshakeResponseStatus.Rejected)
            {
                string errorMessage = "Connection rejected. Your client may be out of date.";
                Debug.LogWarning(errorMessage);
                State = ConnectionState.Rejected;
                _errorCallback?.Invoke(errorMessage);
                return;
            }
            Debug.Log($"Handshake successful.");
            // The key arrives as Base64 of UTF-8 text. It is decoded to bytes and then to the
            // string that EncryptionHelper takes.
            byte[] encryptionKeyBytes = Convert.FromBase64String(packet.EncryptionKey);
            string encryptionKeyString = Encoding.UTF8.GetString(encryptionKeyBytes);
            _encryptionHelper = new EncryptionHelper(encryptionKeyString);
            PlayerCount = packet.PlayerCount;
            // AcceptedNeedsDownload moves to AcceptedDownloading and waits for a
            // DownloadInfoPacket. Any status other than the three checked leaves State as it was.
            if (packet.Status == HandshakeResponseStatus.AcceptedNeedsDownload) // handshake accepted, world/items invalid
            {
                Debug.Log("Resources must be downloaded!");
                State = ConnectionState.AcceptedDownloading;
                DownloadState = DownloadState.WaitingForInfo;
            }
            else if (packet.Status == HandshakeResponseStatus.AcceptedResourcesOk) // handshake accepted, world/items valid
            {
                State = ConnectionState.Accepted;
            }
            // The callbacks are cleared after use, so a later socket error is not reported as a
            // handshake error.
            _successCallback?.Invoke(packet);
            _successCallback = null;
            _errorCallback = null;
        }
        [PacketHandler]
        private void HandleLoginResponsePacket(LoginResponsePacket packet)
        {
            // Guards against a response that no Login call preceded. Stop resets the session state
            // and sets IsConnected to false, which halts outgoing sends.
            if (State != ConnectionState.LoggingIn)
            {
                Debug.LogError($"Received login response while not in LoggingIn state!");
                Stop();
                return;
            }
            // Only Accepted and AcceptedNeedsCharacterCreation log in. WrongCredentials returns
            // State to Accepted so Login can be called again on the same connection. ErrorOccured
            // and IllegalInput stop the session, and AlreadyLoggedIn disconnects.
            bool loggedInStatus = false;
            bool isCharacterCreationNeeded = false;
            if (packet.Status == LoginResponseStatus.Accepted)
            {
                loggedInStatus = true;
            }
            else if (packet.Status == LoginResponseStatus.AcceptedNeedsCharacterCreation)
            {
                loggedInStatus = true;
                isCharacterCreationNeeded = true;
            }
            else if (packet.Status == LoginResponseStatus.ErrorOccured)
            {
                Debug.LogError("There was an error logging in!");
                Stop();
            }
            else if (packet.Status == LoginResponseStatus.WrongCredentials)
            {
                State = ConnectionState.Accepted;
                Debug.LogWarning($"Incorrect email or password.");
            }
            else if (packet.Status == LoginResponseStatus.IllegalInput)
            {
                Debug.LogError($"Server rejected invalid login data!");
                Stop();
            }
            else if (packet.Status == LoginResponseStatus.AlreadyLoggedIn)
            {
                Debug.LogWarning($"That account is already logged in.");
                Disconnect();
            }
            // The callback runs for every status, after any Stop or Disconnect above, so it sees
            // the updated State.
            _loginCallback?.Invoke(packet);
            if (!loggedInStatus)
            {
                return;
            }
            // LocalPlayerId is set only on success, and before LoggedInEvent is raised, so
            // listeners can read it.
            LocalPlayerId = packet.PlayerId;
            State = ConnectionState.LoggedIn;
            Debug.Log($"Login successful. LocalPlayerId = {LocalPlayerId}, isCharacterCreationNeeded: {isCharacterCreationNeeded}");
            UnitySingleton<EventManager>.Instance.TriggerEvent(new LoggedInEvent()
            {
                IsCharacterCreationNeeded = isCharacterCreationNeeded
            });
        }
        [PacketHandler]
        private void HandleDownloadInfoPacket(DownloadInfoPacket packet)
        {
            // Each download starts with this packet. It records the type and size, switches to
            // Downloading and tells the server Accepted. Nothing here checks the current state, so
            // another download can begin after one completes.
            Debug.Log($"Incoming download. type: {packet.DownloadType} size: {packet.DownloadSizeBytes}");
            _currentDownloadType = packet.DownloadType;
            _currentDownloadSizeBytes = packet.DownloadSizeBytes;
            DownloadState = DownloadState.Downloading;
            QueueOutgoingPacket(new DownloadUpdateStatusRequestPacket()
            {
                Status = DownloadStatus.Accepted
            });
        }
        [PacketHandler]
        private void HandleDownloadDataPacket(DownloadDataPacket packet)
        {
            if (DownloadState != DownloadState.Downloading)
            {
                Debug.LogError($"Failed to handle DownloadDataPacket. Our DownloadState is not Downloading.");
                return;
            }
            // Payloads are appended in arrival order. Completion is checked only when data
            // arrives, so a size of 0 completes on the first data packet.
            _currentDownloadData.AddRange(packet.Payload);
            Debug.Log($"Downloading: {_currentDownloadData.Count} / {_currentDownloadSizeBytes} bytes");
            // For example, with a size of 1000 and chunks of 400, 400 and 200, the count reaches
            // 1000 after the third chunk and the bytes go to the matching ResourceManager loader.
            if ((ulong)_currentDownloadData.Count >= _currentDownloadSizeBytes)
            {
                if (_currentDownloadType == ClientDownloadType.World)
                {
                    UnitySingleton<ResourceManager>.Instance.LoadWorldFromBytes(_currentDownloadData.ToArray());
                    Debug.Log($"World download complete. Version: {UnitySingleton<ResourceManager>.Instance.WorldData.Version}");
                    UnitySingleton<ResourceManager>.Instance.SaveWorldCacheToDisc();
                    UnitySingleton<EventManager>.Instance.TriggerEvent(new WorldResourceLoadedEvent());
                }
                else if (_currentDownloadType == ClientDownloadType.ItemCache)
                {
                    UnitySingleton<ResourceManager>.Instance.LoadItemDataFromBytes(_currentDownloadData.ToArray());
                    Debug.Log($"Item data download complete. Version: {UnitySingleton<ResourceManager>.Instance.ItemCache.Version}");
                    UnitySingleton<ResourceManager>.Instance.SaveItemCacheToDisc();
                    UnitySingleton<EventManager>.Instance.TriggerEvent(new ItemCacheLoadedEvent());
                }
                else if (_currentDownloadType == ClientDownloadType.Enchantments)
                {
                    UnitySingleton<ResourceManager>.Instance.LoadEnchantmentCacheFromBytes(_currentDownloadData.ToArray());
                    Debug.Log($"Enchantment cache download complete. Version: {UnitySingleton<ResourceManager>.Instance.EnchantmentCache.Version}");
                    UnitySingleton<ResourceManager>.Instance.SaveEnchantmentCacheToDisc();
                }
                Debug.Log($"{_currentDownloadType} download completed");
                // The buffer and size are reset ready for the next DownloadInfoPacket.
                // AcceptedDownloadingDone is the state HandleDownloadDonePacket requires.
                _currentDownloadData.Clear();
                _currentDownloadSizeBytes = 0;
                DownloadState = DownloadState.DownloadComplete;
                State = ConnectionState.AcceptedDownloadingDone;
                QueueOutgoingPacket(new DownloadUpdateStatusRequestPacket()
                {
                    Status = DownloadStatus.Completed
                });
            }
        }
        [PacketHandler]
        private void HandleDownloadDonePacket(DownloadDonePacket packet)
        {
            // The final DownloadDonePacket is honoured only after the last download has finished,
            // meaning both checks pass. It then returns to Accepted, the same state reached
            // directly when the resources were current.
            if (DownloadState != DownloadState.DownloadComplete)
            {
                Debug.LogError($"Failed to handle DownloadDonePacket. Our DownloadState is not DownloadComplete.");
                return;
            }
            if (State != ConnectionState.AcceptedDownloadingDone)
            {
                Debug.LogError($"Failed to handle DownloadDonePacket. Our ConnectionState is not AcceptedDownloadingDone.");
                return;
            }
            DownloadState = DownloadState.NotDownloading;
            State = ConnectionState.Accepted;
            UnitySingleton<EventManager>.Instance.TriggerEvent(new DownloadDoneEvent());
        }
        private void BeginHandshake()
        {
            // Runs from ConnectCallback, and the guard ignores a connect that finished after State
            // had moved on. Each cached resource version is sent, or 0 when that resource isn't
            // loaded, and the response status then selects the download path.
            if (State != ConnectionState.Connecting)
            {
                return;
            }
            uint worldVersion = 0;
            ResourceManager rm = UnitySingleton<ResourceManager>.Instance;
            if (rm.WorldData != null)
            {
                worldVersion = rm.WorldData.Version;
            }
            ulong itemCacheVersion = 0;
            if (rm.ItemCache != null)
            {
                itemCacheVersion = rm.ItemCache.Version;
            }
            ulong enchantmentCacheVersion = 0;
            if (rm.EnchantmentCache != null)
            {
                enchantmentCacheVersion = rm.EnchantmentCache.Version;
            }
            var packet = new HandshakePacket()
            {
                ProtocolVersion = ProtocolVersion,
                WorldVersion = worldVersion,
                ItemCacheVersion = itemCacheVersion,
                EnchantmentCacheVersion = enchantmentCacheVersion
            };
            // Queued rather than sent directly, so Update sends it on the main thread.
            QueueOutgoingPacket(packet);
            Debug.Log($"Connecting to server...");
        }
        private void Update()
        {
            // Errors are handled before packets so a failed connection is torn down first.
            // Handlers run while the incoming lock is held, so the receive thread waits in
            // QueueIncomingPacket until the queue has been drained.
            lock (_socketCriticalErrorQueue)
            {
                while (_socketCriticalErrorQueue.Count > 0)
                {
                    string error = _socketCriticalErrorQueue.Dequeue();
                    HandleSocketError(error);
                }
            }
            lock (_incomingPacketQueue)
            {
                while (_incomingPacketQueue.Count > 0)
                {
                    NetworkPacket packet = _incomingPacketQueue.Dequeue();
                    HandlePacket(packet);
                }
            }
            if (!IsConnected)
            {
                return;
            }
            // Sent only while still connected. This includes packets that the handlers queued a
            // moment ago in this same Update.
            lock (_outgoingPacketQueue)
            {
                while (_outgoingPacketQueue.Count > 0)
                {
                    NetworkPacket packet = _outgoingPacketQueue.Dequeue();
                    Send(packet);
                }
            }
        }
        private void Stop()
        {
            // Resets the session state without touching the socket. With IsConnected false, the
            // send and receive callbacks return early and Update stops sending.
            IsConnected = false;
            _outgoingPacketQueue.Clear();
            State = ConnectionState.NotConnected;
            IsError = false;
        }
        private void OnApplicationQuit()
        {
            // Unity calls this on quit, so the socket is shut down and closed before the
            // application exits.
            Disconnect();
        }
        private void ParseHostname(string hostname, out string hostAddress, out int hostPort)
        {
            string[] hostParts = hostname.Split(':');
            if (hostParts.Length == 1)
            {
                hostAddress = hostParts[0];
                hostPort = _defaultPort;
            }
            else if (hostParts.Length == 2)
            {
                hostAddress = hostParts[0];
                // int.Parse throws FormatException for a non-numeric port, and Connect catches it.
                hostPort = int.Parse(hostParts[1]);
            }
            else
            {
                Debug.LogWarning($"Failed to parse hostname {hostname}! Using localhost:{_defaultPort}");
                hostAddress = "127.0.0.1";
                hostPort = _defaultPort;
            }
            if (hostAddress == "localhost")
            {
                hostAddress = "127.0.0.1";
            }
        }
        /// <summary>
        /// The server's world ticks per second
        /// </summary>
        public const int ServerWorldTicksPerSecond = 4;
        /// <summary>
        /// Our current, most recently given host / ip address
        /// </summary>
        public string CurrentServerAddress { get; private set; }
    }
}
