#if UNITY_EDITOR || UNITY_URP || UMA_URP

using System;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using JalroLix.AbsurdServer;
using JalroLix.Core;
using JalroLix.Tasks;
using Cysharp.Threading.Tasks;
using Tangle.PersistentData;
using UnityEngine;
using IgnoreAttribute = SRDebugger.IgnoreAttribute;

namespace Tangle.App.Unity
{
    public class PuppetDebugGUI : IDisposable, INotifyPropertyChanged
    {
        private static readonly string NamesCSV =
"Alder,Alasia,Khole,Raylan,Pablo,Patrick,Grey,Jamari,Daksh,Harlowe,Ryli,Nayan,Rakan,Dale,Jasleen,Jaymeson,Hadlie,Noe,Harriet,Shad,Yadriel,Jayleigh,Mildred,Isha,Zahra,Hurley,Caeden,Alysson,Blaire,Kamden,Rishabh,Graci,Lujain,Kyra,Tinley,Ishan,Said,Lesly,Joud,Keaton,Renesmee,Ameena,Sonia,Eliel,Amberlyn,Kalea,Amarachi,Ethyn,Treyvon,Kirby";
        private static readonly string[] Names = NamesCSV.Split(',');
        
        private readonly PersistentDataStore _persistentData;
        private readonly PuppetInspectorDebugGUI _puppetInspector;
        private readonly ITangleLogger _logger;
        
        private static GUIStyle _headerStyle;
        
        private readonly Session _session;
        private readonly List<Puppet> _puppetDatas;

        private CancellationTokenSource _windowCancellationTokenSource;
        private bool _showWindow;

        public event PropertyChangedEventHandler PropertyChanged;

        public  PuppetDebugGUI(Session session, PersistentDataStore persistentData, PuppetInspectorDebugGUI puppetInspector, ITangleLogger logger)
        {
            _session = session;
            _persistentData = persistentData;
            _puppetInspector = puppetInspector;
            _logger = logger;
            
            _puppetDatas = new List<Puppet>();

            SRDebug.Instance.AddOptionContainer(this);
        }

        [Ignore]
        public void Dispose()
        {
            CancelWindow();
            SRDebug.Instance?.RemoveOptionContainer(this);
        }

        [Category("Puppeting")]
        [DisplayName("Show Controls")]
        public bool ShowWindow
        {
            get => _showWindow;
            set 
            {
                if (_showWindow == value) return;
                _showWindow = value;

                if (_showWindow)
                {
                    _windowCancellationTokenSource = new CancellationTokenSource();
                    var rect = new Rect(0, 0, 380, 480);
                    AsyncGUI.FromWindow(_ => OnGUI(_windowCancellationTokenSource.Token), "Puppet Controls".GetHashCode(), rect, "Puppet Controls", true, _windowCancellationTokenSource.Token).Forget();
                }
                else
                {
                    CancelWindow();
                }

                OnPropertyChanged();
            }
        }
        
        private void OnGUI(CancellationToken cancellationToken)
        {
            _headerStyle ??= new GUIStyle(GUI.skin.label) { fontStyle = FontStyle.Bold };

            using (new GUILayout.HorizontalScope())
            {
                GUILayout.FlexibleSpace();
                
                if (GUILayout.Button("X"))
                    ShowWindow = false;
            }
            
            using (new GUILayout.HorizontalScope())
            {
                using (new GUILayout.HorizontalScope())
                {
                    var puppetsInRoomsCount = _puppetDatas.Count(c => c.Selected);
                    var all = puppetsInRoomsCount == _puppetDatas.Count && puppetsInRoomsCount > 0;

                    if (_puppetDatas.Any(c => c.Session.ConnectionState == SessionConnectionState.Connected))
                    {
                        if (GUILayout.Button(all ? "Deselect All" : "Select All"))
                        {
                            var set = !all;

                            if (set) _puppetDatas.ForEach(c => c.Selected = true);
                            else _puppetDatas.ForEach(c => c.Selected = false);
                        }
                    }

                    GUILayout.FlexibleSpace();

                    if (puppetsInRoomsCount > 0)
                    {
                        var label = $"Kick x {puppetsInRoomsCount}";

                        if (GUILayout.Button(label))
                        {
                            for (int i = 0; i < _puppetDatas.Count; i++)
                            {
                                var puppet = _puppetDatas[i];
                                if (!puppet.Selected)
                                    continue;
                                
                                _puppetDatas.RemoveAt(i--);
                                puppet.Dispose();
                            }
                        }
                    }
                }
            }

            GUILayout.Space(5);

            var rooms = _persistentData.BitCache.GetBits<RoomBitModel>();

            foreach (var room in rooms)
            {
                var puppetsInRoom = _puppetDatas.Where(c =>
                {
                    var currentRoomId = c.Session.ConnectionState == SessionConnectionState.Connected
                        ? c.UserPanels.LocalUserPanel.CurrentRoomId
                        : c.InitialRoomId;

                    return currentRoomId == room.bitId;
                }).ToArray();
                
                DrawRoomGUI(room, puppetsInRoom, cancellationToken);
                GUILayout.Space(5);
            }

            GUI.enabled = true;
        }

        [SuppressMessage("ReSharper", "LoopCanBeConvertedToQuery")]
        private void DrawRoomGUI(Bit<RoomBitModel> roomBit, Puppet[] puppetsInRoom, CancellationToken cancellationToken)
        {
            using (new GUILayout.HorizontalScope())
            {
                var puppetsInRoomsCount = puppetsInRoom.Count(c => c.Selected);
                var all = puppetsInRoomsCount == puppetsInRoom.Length && puppetsInRoomsCount > 0;

                GUI.enabled = puppetsInRoom.Any(c => c.Session.ConnectionState == SessionConnectionState.Connected);
                var allToggled = GUILayout.Toggle(all, " " + roomBit.data.Name, _headerStyle);
                GUI.enabled = true;
                
                if (allToggled != all)
                {
                    foreach (var puppet in puppetsInRoom)
                    {
                        puppet.Selected = allToggled;
                    }
                }

                GUILayout.FlexibleSpace();

                if (_puppetDatas.Where(c => c.Selected).Any(c => !(c.UserPanels.LocalUserPanel.CurrentRoomId == roomBit.bitId)))
                {
                    if (GUILayout.Button("↓"))
                    {
                        foreach (var puppet in _puppetDatas.Where(c => c.Selected))
                            puppet.RoomOps.SudoJoinRoom(roomBit.bitId);
                    }
                }
                
                if (GUILayout.Button("Add"))
                {
                    AddPuppet(RandomName(), roomBit.bitId, cancellationToken);
                }
            }

            foreach (var puppet in puppetsInRoom)
            {
                DrawPuppetGUI(puppet, cancellationToken);
            }
            
            if (puppetsInRoom.Length == 0)
            {
                GUI.enabled = false;
                GUILayout.Label("   Empty");
                GUI.enabled = true;
            }
        }

        private void DrawPuppetGUI(Puppet puppet, CancellationToken cancellationToken)
        {
            var displayName = "Loading";

            if (puppet.Session.ConnectionState == SessionConnectionState.Connected)
            {
                var maybeMemberProfile = puppet.MemberProfiles.GetOrGenerateLocalMemberProfile(out _);
                if (!maybeMemberProfile.TryPickT0(out var localMemberProfileState, out var notConnected))
                {
                    _logger.Warning("MemberProfileDirectory notConnected");
                }
                else
                {
                    displayName = localMemberProfileState.data.DisplayName;
                }
            }
            
            using (new GUILayout.HorizontalScope())
            {
                GUI.enabled = puppet.Session.ConnectionState == SessionConnectionState.Connected;

                puppet.Selected = GUILayout.Toggle(puppet.Selected, $"   {displayName}");
                GUILayout.FlexibleSpace();

                if (GUILayout.Button("Edit"))
                    _puppetInspector.OpenFor(puppet, cancellationToken);

                GUI.enabled = false;
            }
        }

        private void CancelWindow()
        {
            CancellationTokenSourceUtility.Release(ref _windowCancellationTokenSource);
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private async void AddPuppet(string displayName, uint roomBitId, CancellationToken cancellationToken)
        {
            var puppet = await Puppet.Create(_session.Context.TangleEnvironmentSettings, cancellationToken);
            puppet.InitialRoomId = roomBitId;

            puppet.Client.ConnectionFailed += _ => _puppetDatas.Remove(puppet);
            puppet.Session.ConnectionFailed += _ => _puppetDatas.Remove(puppet);
            puppet.Session.Disconnected += _ => _puppetDatas.Remove(puppet);

            _puppetDatas.Add(puppet);

            var password = Utilities.RandomPassword(30, dashes: true);
            var username = $"{Guid.NewGuid()}@puppet-test.example";
            var user = await JalroLix.AbsurdServer.AbsurdServer.SignUp(_session.Context.TangleEnvironmentSettings.AbsurdServerUri, username, password, "", cancellationToken);
            var clientCtx = new ClientContext(user, _session.Context.TangleEnvironmentSettings);

            var clientConnectResult = await puppet.Client.Connect(clientCtx, cancellationToken);
            if (clientConnectResult.TryPickT1(out var clientError, out _))
            {
                Debug.LogError($"Puppet client failed to connect. {clientError}");
                return;
            }

            var memberProfile = MemberProfileParser.GenerateDefaultProfile(user.userId);
            memberProfile.data.DisplayName = displayName;
            var memberships = await puppet.Backend.GetAllOwnMemberships(user.authToken, cancellationToken);
            var membership = memberships[0];
            await puppet.Backend.UpdateMemberProfile(user.authToken, membership.serverId, memberProfile.data, cancellationToken);

            var sessionCtx = clientCtx.CreateSessionContext(membership.ExtractServerInfo(), Guid.NewGuid());
            var sessionConnectResult = await puppet.Session.Connect(sessionCtx, cancellationToken);
            if (sessionConnectResult.TryPickT1(out var sessionError, out _))
            {
                Debug.LogError($"Puppet session failed to connect. {sessionError}");
                return;
            }

            puppet.RoomOps.SudoJoinRoom(roomBitId);
        }

        private static string RandomName() => Names[UnityEngine.Random.Range(0, Names.Length)];
    }
}
#endif
