// Stand-in for JalroLix.AbsurdServer (the app's backend SDK): the data classes, error codes and
// exception that its calls answer with. Shapes follow how the app reads them.
using System;
using System.Collections.Generic;
using System.Net;

namespace JalroLix.AbsurdServer
{
    public class User
    {
        public uint userId;
        public string emailAddress;
        public string authToken;
    }

    // A struct: the app compares instances by value (dictionary key) and reads fields of `default`.
    public struct Server
    {
        public uint serverId;
        public string name;
        public string description;
        public string uuid;
    }

    public enum MembershipType
    {
        SERVER_MEMBER,
        SERVER_ADMIN,
        SERVER_OWNER,
    }

    // A struct: `default` (empty name, userId 0) stands for "no membership" at the call sites.
    public struct Membership
    {
        public uint userId;
        public uint serverId;
        public string name;
        public string description;
        public string uuid;
        public MembershipType type;
    }

    public class MembershipProfile<T>
    {
        public uint userId;
        public string updatedAt;
        public T data;
    }

    public class PaginationLinks
    {
        // Empty on the last page; otherwise the link to pass to GetPaginationLink.
        public string next;
    }

    public class Pagination<T>
    {
        public List<T> data;
        public PaginationLinks links;
    }

    public class PaginationOptions
    {
    }

    public struct BatchRequestError
    {
        public ErrorCode code;
    }

    public class BatchRequest
    {
        public string method;
        public string path;
        public BatchRequestError error;
    }

    public class BatchRequest<T> : BatchRequest
    {
        public T body;
    }

    public class Upload
    {
        public uint uploadId;
        public string hashedFilename;
        public string originalFilename;
    }

    public class Info
    {
    }

    public enum SubscriptionRemoteStatus
    {
        NONE, // no paid subscription: what the stand-in answers unless a test sets one
        VALID,
        ARGHYLE_MEMBERSHIP,
        trialing,
    }

    public class Subscription
    {
        public SubscriptionRemoteStatus remoteStatus;
        public string nextBillingAt;
    }

    public struct UnfurlImage
    {
        public string url;
    }

    // A struct: the app stores `default(Unfurl)` / `new Unfurl()` and reads `image.url` from it.
    public struct Unfurl
    {
        public string url;
        public string title;
        public string description;
        public UnfurlImage image;
    }

    public static class Channel
    {
        public const uint TextChannelID = 1;
    }

    public enum ErrorCode
    {
        Success,
        NotAuthorized,
        UnauthorizedError,
        AUTH_TOKEN_INVALID,
        AuthTokenExpired,
        INVALID_EMAIL_AND_PASSWORD,
        WrongPassword,
        UserAccountDoesNotExist,
        UserAccountUnknown,
        EMAIL_ALREADY_IN_USE,
        PASSWORD_TOKEN_INVALID,
        PASSWORD_TOKEN_EXPIRED,
        MemberNotFound,
        ALREADY_MEMBER_OF_SERVER,
        NotFound,
        JalroLix_AbsurdServer_DataError_Mongo_NotFound,
        HTTP_BAD_VERSION,
        ServiceUnavailable,
        TooManyRequests,
        Frozen,
    }

    public class MessageException : Exception
    {
        public readonly ErrorCode code;
        public readonly HttpStatusCode statusCode;
        public readonly string responseBody;

        public MessageException(string message, ErrorCode code, HttpStatusCode statusCode, string responseBody = null, Exception innerException = null)
            : base(message, innerException)
        {
            this.code = code;
            this.statusCode = statusCode;
            this.responseBody = responseBody;
        }
    }
}
