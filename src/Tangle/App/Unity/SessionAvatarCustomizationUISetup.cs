/*
 * Loadable step for a session that gets or generates the local member profile and passes it, with
 * the session's server info, to the avatar customization UI setup.
 */
using System.Threading;
using JalroLix.AbsurdServer;
using Cysharp.Threading.Tasks;
using Tangle.PersistentData;

namespace Tangle.App.Unity
{
  public class SessionAvatarCustomizationUISetup : ILoadable
  {
    private readonly SessionContext _sessionContext;
    private readonly AvatarCustomizationUI _avatarCustomizationUI;
    private readonly MemberProfileDirectory _memberProfiles;
    private readonly ITangleLogger _logger;

    public SessionAvatarCustomizationUISetup(SessionContext sessionContext, AvatarCustomizationUI avatarCustomizationUI, MemberProfileDirectory memberProfiles,ITangleLogger logger)
    {
      _sessionContext = sessionContext;
      _avatarCustomizationUI = avatarCustomizationUI;
      _memberProfiles = memberProfiles;
      _logger = logger;
    }

    public async UniTask Load(CancellationToken cancellationToken)
    {
      var result = _memberProfiles.GetOrGenerateLocalMemberProfile(out var generating);

      // A result other than the first case only logs a warning; setup still runs with whatever
      // value TryPickT0 left in memberProfile.
      if (!result.TryPickT0(out var memberProfile, out _))
      {
        _logger.Warning("MembershipProfileDirectory is not connected");
      }
      
      await _avatarCustomizationUI.Setup(_sessionContext.ServerInfo, memberProfile, cancellationToken);
    }
    
  }
}
