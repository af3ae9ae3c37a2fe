// Stand-in of the game's server: one client's connection. Frames are a u16 big-endian payload
// length, a u8 packet id and the payload; client packets are read by the layout of their
// Serialize, server packets written by the layout of the client's Deserialize.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using VelteTo.Network;
using VelteTo.Network.Packets;

namespace GameServer
{
    public partial class Session
    {
        private const int DownloadPartSize = 16000;

        private readonly Server _server;
        private readonly TcpClient _client;
        private readonly NetworkStream _stream;
        private readonly NetworkBuffer _in = new NetworkBuffer();
        private readonly NetworkBuffer _out = new NetworkBuffer();
        private readonly Queue<ClientDownloadType> _downloads = new Queue<ClientDownloadType>();
        private byte[] _download;
        /// <summary>Held while a packet or a delayed action of this session runs.</summary>
        private readonly object _gate = new object();

        public Session(Server server, TcpClient client)
        {
            _server = server;
            _client = client;
            _stream = client.GetStream();
        }

        public Account Account { get; private set; }

        public void Start() => new Thread(Run) { IsBackground = true, Name = "session" }.Start();

        public void Close()
        {
            _client.Close();
        }

        private void Run()
        {
            try
            {
                var header = new byte[3];
                while (true)
                {
                    if (!ReadExactly(header, 3)) break;
                    int length = header[0] << 8 | header[1];
                    if (!ReadExactly(_in.Data, length)) break;
                    lock (_gate) Handle(header[2], new NetworkBufferReader(_in));
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            finally
            {
                if (Account != null) Server.Log($"{Account.Email} left");
                LeaveWorld();
                _server.Remove(this);
                _client.Close();
            }
        }

        private bool ReadExactly(byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = _stream.Read(buffer, read, count - read);
                if (n == 0) return false;
                read += n;
            }
            return true;
        }

        private void Send(byte packetId, Action<NetworkBufferWriter> write)
        {
            lock (_out)
            {
                var writer = new NetworkBufferWriter(_out);
                write(writer);
                var frame = new byte[3 + writer.Offset];
                frame[0] = (byte)(writer.Offset >> 8);
                frame[1] = (byte)writer.Offset;
                frame[2] = packetId;
                Array.Copy(_out.Data, 0, frame, 3, writer.Offset);
                _stream.Write(frame, 0, frame.Length);
            }
        }

        private void Handle(byte packetId, NetworkBufferReader reader)
        {
            switch (packetId)
            {
                case 0: HandleHandshake(reader); break;
                case 1: HandleLogin(reader); break;
                case 48: HandleCharacterCreation(reader); break;
                case 50: HandleClassInfo(reader); break;
                case 52: HandleStatInfo(reader); break;
                case 63: HandleDownloadStatus(reader); break;
                default:
                    if (!HandleGame(packetId, reader)) Server.Log($"packet {packetId} is not handled");
                    break;
            }
        }

        private partial bool HandleGame(byte packetId, NetworkBufferReader reader);

        private void HandleHandshake(NetworkBufferReader reader)
        {
            ushort protocol = reader.ReadUInt16();
            uint worldVersion = reader.ReadUInt32();
            ulong itemVersion = reader.ReadUInt64();
            ulong enchantmentVersion = reader.ReadUInt64();

            if (protocol != _server.ProtocolVersion)
            {
                Server.Log($"rejected a client of protocol {protocol}");
                SendHandshakeResponse(HandshakeResponseStatus.Rejected, "");
                return;
            }

            if (worldVersion != WorldContent.MapVersion) _downloads.Enqueue(ClientDownloadType.World);
            if (itemVersion != WorldContent.ItemsVersion) _downloads.Enqueue(ClientDownloadType.ItemCache);
            if (enchantmentVersion != WorldContent.EnchantmentsVersion) _downloads.Enqueue(ClientDownloadType.Enchantments);

            string key = Convert.ToBase64String(Encoding.UTF8.GetBytes(_server.Rsa.ToXmlString(false)));
            SendHandshakeResponse(_downloads.Count > 0 ? HandshakeResponseStatus.AcceptedNeedsDownload : HandshakeResponseStatus.AcceptedResourcesOk, key);
            StartNextDownload();
        }

        private void SendHandshakeResponse(HandshakeResponseStatus status, string key) => Send(0, w =>
        {
            w.WriteUInt8((byte)status);
            w.WriteUInt32(_server.PlayerCount);
            w.WriteString(key);
            w.WriteString(status == HandshakeResponseStatus.Rejected ? "" : _server.News);
        });

        private void StartNextDownload()
        {
            if (_downloads.Count == 0)
            {
                if (_download != null) Send(64, w => { });
                _download = null;
                return;
            }

            ClientDownloadType type = _downloads.Dequeue();
            _download = type switch
            {
                ClientDownloadType.World => _server.Content.MapBytes,
                ClientDownloadType.ItemCache => _server.Content.ItemBytes,
                _ => _server.Content.EnchantmentBytes,
            };
            Server.Log($"sending {type}: {_download.Length} bytes");
            Send(61, w =>
            {
                w.WriteUInt8((byte)type);
                w.WriteUInt64((ulong)_download.Length);
            });
        }

        private void HandleDownloadStatus(NetworkBufferReader reader)
        {
            var status = (DownloadStatus)reader.ReadUInt8();
            if (_download == null) return;
            if (status == DownloadStatus.Completed)
            {
                StartNextDownload();
                return;
            }

            for (int start = 0; start < _download.Length; start += DownloadPartSize)
            {
                int count = Math.Min(DownloadPartSize, _download.Length - start);
                Send(62, w =>
                {
                    w.WriteUInt64((ulong)count);
                    for (int i = 0; i < count; i++) w.WriteUInt8(_download[start + i]);
                });
            }
        }

        private void HandleLogin(NetworkBufferReader reader)
        {
            string email = reader.ReadString();
            string encrypted = reader.ReadString();
            string password;
            try
            {
                password = Encoding.UTF8.GetString(_server.Rsa.Decrypt(Convert.FromBase64String(encrypted), RSAEncryptionPadding.Pkcs1));
            }
            catch (Exception e) when (e is FormatException || e is CryptographicException)
            {
                SendLoginResponse(LoginResponseStatus.IllegalInput, 0);
                return;
            }

            Account account = _server.Accounts.Find(email);
            if (account == null || account.Password != password)
            {
                Server.Log($"wrong credentials for {email}");
                SendLoginResponse(LoginResponseStatus.WrongCredentials, 0);
            }
            else if (_server.IsLoggedIn(account))
            {
                SendLoginResponse(LoginResponseStatus.AlreadyLoggedIn, 0);
            }
            else
            {
                Account = account;
                Server.Log($"{email} logged in as player {account.PlayerId}");
                SendLoginResponse(account.Character == null ? LoginResponseStatus.AcceptedNeedsCharacterCreation : LoginResponseStatus.Accepted, account.PlayerId);
            }
        }

        private void SendLoginResponse(LoginResponseStatus status, ulong playerId) => Send(1, w =>
        {
            w.WriteUInt8((byte)status);
            w.WriteUInt64(playerId);
        });
    }
}
