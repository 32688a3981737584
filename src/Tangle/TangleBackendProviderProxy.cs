/*
 * Wraps another ITangleBackendProvider and forwards every call, argument and returned task to it
 * unchanged. A subclass can override just the virtual operations it needs to intercept and inherit
 * plain delegation for the rest. The wrapped provider is the only state; it is set once in the
 * constructor and every member reads it. Results, error unions and exceptions all come from the
 * wrapped provider, since the proxy adds no handling of its own.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using OneOf;
using JalroLix.AbsurdServer;
using Newtonsoft.Json.Linq;
using Tangle.PersistentData;

namespace Tangle
{
	public abstract class TangleBackendProviderProxy : ITangleBackendProvider
	{
		/// <summary>
		/// Set only by the constructor and readonly, so a subclass cannot swap targets after
		/// construction. A null value is not rejected here, so each forwarded call and event
		/// accessor would then throw NullReferenceException.
		/// </summary>
		private readonly ITangleBackendProvider _tangleBackendProvider;

		/// <summary>
		/// Has no handler list of its own: adding and removing go straight to the wrapped provider.
		/// Handlers therefore run whenever that provider raises the event, and removal needs the
		/// same delegate instance that was added.
		/// </summary>
		public event Action<IAuthorizationMonitor> AuthorizationInvalid
		{
			add => _tangleBackendProvider.AuthorizationInvalid += value;
			remove => _tangleBackendProvider.AuthorizationInvalid -= value;
		}

		public TangleBackendProviderProxy(ITangleBackendProvider tangleBackendProvider)
		{
			_tangleBackendProvider = tangleBackendProvider;
		}
		
		/// <summary>
		/// Returns the wrapped provider's task directly without awaiting it. An exception the
		/// wrapped method throws before producing its task therefore reaches the caller
		/// synchronously, and overrides that call base keep that behaviour.
		/// </summary>
		public virtual Task CheckEmail(string emailAddress, CancellationToken cancellationToken)
		{
			return _tangleBackendProvider.CheckEmail(emailAddress, cancellationToken);
		}

		public virtual Task<User> Login(string emailAddress, string password, CancellationToken cancellationToken)
		{
			return _tangleBackendProvider.Login(emailAddress, password, cancellationToken);
		}

		public virtual Task<User> Profile(string authToken, CancellationToken cancellationToken)
		{
			return _tangleBackendProvider.Profile(authToken, cancellationToken);
		}

		public virtual Task<Info> Info(CancellationToken cancellationToken)
		{
			return _tangleBackendProvider.Info(cancellationToken);
		}

		public virtual Task<Pagination<Upload>> ListUploads(string authToken, uint serverId, CancellationToken cancellationToken)
		{
			return _tangleBackendProvider.ListUploads(authToken, serverId, cancellationToken);
		}

		public virtual Task<Upload> UploadFile(string authToken, string attachmentPath, uint serverId, CancellationToken cancellationToken)
		{
			return _tangleBackendProvider.UploadFile(authToken, attachmentPath, serverId, cancellationToken);
		}

		public virtual Task DeleteUpload(string authToken, uint uploadId, CancellationToken cancellationToken)
		{
			return _tangleBackendProvider.DeleteUpload(authToken, uploadId, cancellationToken);
		}

		public virtual Task<Membership[]> GetAllOwnMemberships(string authToken, CancellationToken cancellationToken)
		{
			return _tangleBackendProvider.GetAllOwnMemberships(authToken, cancellationToken);
		}

		/// <summary>
		/// Arguments keep the wrapped call's order, including the cancellation token placed before
		/// paginationOptions.
		/// </summary>
		public virtual Task<Pagination<Membership>> GetMembershipsForServer(string authToken, uint serverId, CancellationToken cancellationToken,
			PaginationOptions paginationOptions)
		{
			return _tangleBackendProvider.GetMembershipsForServer(authToken, serverId, cancellationToken, paginationOptions);
		}

		public virtual Task<List<Membership>> GetAllMembershipsForServer(string authToken, uint serverId, CancellationToken cancellationToken,
			PaginationOptions paginationOptions)
		{
			return _tangleBackendProvider.GetAllMembershipsForServer(authToken, serverId, cancellationToken, paginationOptions);
		}

		public virtual Task<MembershipProfile<MemberProfileData>> GetOwnMemberProfile(string authToken, uint serverId, CancellationToken cancellationToken)
		{
			return _tangleBackendProvider.GetOwnMemberProfile(authToken, serverId, cancellationToken);
		}

		public virtual Task<MembershipProfile<MemberProfileData>> UpdateMemberProfile(string authToken, uint serverId, MemberProfileData profileData,
			CancellationToken cancellationToken)
		{
			return _tangleBackendProvider.UpdateMemberProfile(authToken, serverId, profileData, cancellationToken);
		}

		public virtual Task<List<MembershipProfile<MemberProfileData>>> GetAllMemberProfilesForServer(string authToken, uint serverId,
			CancellationToken cancellationToken,
			PaginationOptions paginationOptions)
		{
			return _tangleBackendProvider.GetAllMemberProfilesForServer(authToken, serverId, cancellationToken, paginationOptions);
		}

		public virtual Task<MembershipProfile<MemberProfileData>> GetMemberProfileWithUserId(string authToken, uint serverId, uint userId,
			CancellationToken cancellationToken)
		{
			return _tangleBackendProvider.GetMemberProfileWithUserId(authToken, serverId, userId, cancellationToken);
		}

		/// <summary>
		/// userIds is handed over as the same enumerable, so if it is lazily evaluated, the wrapped
		/// provider is what enumerates it.
		/// </summary>
		public virtual Task<BatchRequest<MembershipProfile<MemberProfileData>>[]> BatchGetMemberProfiles(string authToken, uint serverId, IEnumerable<uint> userIds,
			CancellationToken cancellationToken, PaginationOptions paginationOptions)
		{
			return _tangleBackendProvider.BatchGetMemberProfiles(authToken, serverId, userIds, cancellationToken, paginationOptions);
		}

		/// <summary>
		/// The OneOf result is passed back untouched, so callers must still handle the
		/// NotAuthorizedError case themselves.
		/// </summary>
		public virtual Task<OneOf<List<Bit<JObject>>, NotAuthorizedError>> GetAllServerBits(string authToken, uint serverId, string type, string since, CancellationToken cancellationToken, PaginationOptions paginationOptions)
		{
			return _tangleBackendProvider.GetAllServerBits(authToken, serverId, type, since, cancellationToken, paginationOptions);
		}

		public virtual Task<Pagination<Bit<JObject>>> GetAppBits(string authToken, uint appId, string type, CancellationToken cancellationToken,
			PaginationOptions paginationOptions)
		{
			return _tangleBackendProvider.GetAppBits(authToken, appId, type, cancellationToken, paginationOptions);
		}

		public virtual Task<Pagination<Bit<JObject>>> GetServerBits(string authToken, uint serverId, string type, string since, CancellationToken cancellationToken,
			PaginationOptions paginationOptions)
		{
			return _tangleBackendProvider.GetServerBits(authToken, serverId, type, since, cancellationToken, paginationOptions);
		}

		/// <summary>
		/// The payload type is given explicitly and must meet the same IBitModel constraint as the
		/// wrapped method.
		/// </summary>
		public virtual Task<Bit<TBitPayload>> CreateBit<TBitPayload>(string authToken, uint serverId, string bitType, TBitPayload bitPayload, CancellationToken cancellationToken) where TBitPayload : IBitModel
		{
			return _tangleBackendProvider.CreateBit<TBitPayload>(authToken, serverId, bitType, bitPayload, cancellationToken);
		}

		/// <summary>
		/// This overload and the AbstractBit one below are chosen at compile time by the static
		/// type of protoBits. Overriding one in a subclass does not affect calls resolved to the
		/// other.
		/// </summary>
		public virtual Task<BatchRequest<Bit<JObject>>[]> CreateBits(string authToken, IEnumerable<Bit<JObject>> protoBits, CancellationToken cancellationToken)
		{
			return _tangleBackendProvider.CreateBits(authToken, protoBits, cancellationToken);
		}

		public virtual Task<BatchRequest<AbstractBit>[]> CreateBits(string authToken, IEnumerable<AbstractBit> protoBits, CancellationToken cancellationToken)
		{
			return _tangleBackendProvider.CreateBits(authToken, protoBits, cancellationToken);
		}

		/// <summary>
		/// TBitPayload is inferred from protoBit, so the generic wrapped overload is the one
		/// called.
		/// </summary>
		public virtual Task<Bit<TBitPayload>> UpdateBit<TBitPayload>(string authToken, Bit<TBitPayload> protoBit, CancellationToken cancellationToken) where TBitPayload : IBitModel
		{
			return _tangleBackendProvider.UpdateBit(authToken, protoBit, cancellationToken);
		}

		public virtual Task<BatchRequest<Bit<TBitPayload>>[]> UpdateBits<TBitPayload>(string authToken, IEnumerable<Bit<TBitPayload>> protoBits, CancellationToken cancellationToken) where TBitPayload : IBitModel
		{
			return _tangleBackendProvider.UpdateBits(authToken, protoBits, cancellationToken);
		}

		public virtual Task<BatchRequest<AbstractBit>[]> UpdateBits(string authToken, IEnumerable<AbstractBit> protoBits, CancellationToken cancellationToken)
		{
			return _tangleBackendProvider.UpdateBits(authToken, protoBits, cancellationToken);
		}

		public virtual Task DeleteBit(string authToken, uint bitId, CancellationToken cancellationToken)
		{
			return _tangleBackendProvider.DeleteBit(authToken, bitId, cancellationToken);
		}

		public virtual Task<BatchRequest[]> DeleteBits(string authToken, IEnumerable<uint> bitIds, CancellationToken cancellationToken)
		{
			return _tangleBackendProvider.DeleteBits(authToken, bitIds, cancellationToken);
		}

		/// <summary>
		/// Unlike the other operations, this method is not virtual, so a subclass cannot override
		/// it. Calls made through this class type reach the wrapped provider, and a subclass method
		/// with the same signature would only hide it.
		/// </summary>
		public Task<OneOf<Subscription, JalroLix.AbsurdServer.ErrorCode>> GetSubscription(string authToken, uint serverId, CancellationToken cancellationToken)
		{
			return _tangleBackendProvider.GetSubscription(authToken, serverId, cancellationToken);
		}
	}
}
