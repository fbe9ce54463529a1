namespace GaldaLor.DataProtection.BuildingBlocks.Contracts
{
    /// <summary>
    /// The body that the RBAC service's /authorize endpoint takes.
    /// </summary>
    public class AuthorizationRequest
    {
        public UserOperationContext UserOperationContext { get; set; } = new UserOperationContext();
    }

    public class UserOperationContext
    {
        public User User { get; set; } = new User();
    }

    public class User
    {
        public string? Token { get; set; }
    }

    /// <summary>
    /// The RBAC service's answer; its Result fails unless the token was accepted.
    /// </summary>
    public class AuthorizationResponse
    {
        public Result? Result { get; set; }
    }

    public class Result
    {
        public bool Success { get; set; }

        public bool Failed()
        {
            return !Success;
        }
    }
}
