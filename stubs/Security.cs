// Stand-in for the sign-in and rights service, which this component only calls. The host signs
// its user in and hands the credentials over; component credentials come from Authenticate.
// Nothing here is the real service: a user holds exactly the rights its credentials were made with.
using System;
using System.Collections.Generic;

using TrackIt.Core.Credential;
using TrackIt.Framework.ErrorHandling;
using TrackIt.Utility.Encryption;

namespace TrackIt.Core.Credential
{
    /// <summary>
    /// A signed-in user and the rights granted to it.
    /// </summary>
    public class SecurityCredentials
    {
        public SecurityCredentials(string userName, params string[] rights)
        {
            UserName = userName;
            Rights = new HashSet<string>(rights);
        }

        public string UserName { get; private set; }

        public ICollection<string> Rights { get; private set; }
    }

    public class CredentialsErrorCode : ErrorCode
    {
        public static readonly CredentialsErrorCode NoCredentialsInContext =
            new CredentialsErrorCode("NoCredentialsInContext", "No credentials are set for this call.");

        public CredentialsErrorCode(string name, string messageFormat)
            : base(name, messageFormat)
        {
        }
    }

    public class CredentialsNotInContextException : BaseException
    {
        public CredentialsNotInContextException(ErrorCode errorCode, params object[] arguments)
            : base(errorCode, arguments)
        {
        }
    }
}

namespace TrackIt.Core.Security
{
    public class ComponentName
    {
        public ComponentName(string name, string password)
        {
            Name = name;
            Password = password;
        }

        public string Name { get; private set; }

        public string Password { get; private set; }
    }

    public class SecurityErrorCode : ErrorCode
    {
        public static readonly SecurityErrorCode AuthenticationFailed =
            new SecurityErrorCode("AuthenticationFailed", "Component {0} could not be authenticated.");
        public static readonly SecurityErrorCode OperationNotGranted =
            new SecurityErrorCode("OperationNotGranted", "User {0} may not perform {1}.");

        public SecurityErrorCode(string name, string messageFormat)
            : base(name, messageFormat)
        {
        }
    }

    /// <summary>
    /// The refusal of the rights service.
    /// </summary>
    public class SecurityException : BaseException
    {
        public SecurityException(ErrorCode errorCode, params object[] arguments)
            : base(errorCode, arguments)
        {
        }
    }

    public static class SecurityFactory
    {
        public static Security GetInstance()
        {
            return new Security();
        }
    }

    public class Security : IDisposable
    {
        /// <summary>
        /// Credentials for a component whose password is the one derived from its name.
        /// </summary>
        public SecurityCredentials Authenticate(ComponentName componentName)
        {
            if (componentName.Password != ComponentEncryption.CreateComponentPassword(componentName.Name))
            {
                throw new SecurityException(SecurityErrorCode.AuthenticationFailed, componentName.Name);
            }
            return new SecurityCredentials(componentName.Name);
        }

        public void Dispose()
        {
        }
    }

    public static class UserSecurity
    {
        public static void AssertSecurableOperation(SecurityCredentials credentials, string operation)
        {
            if (credentials == null || !credentials.Rights.Contains(operation))
            {
                throw new SecurityException(SecurityErrorCode.OperationNotGranted,
                    credentials == null ? null : credentials.UserName, operation);
            }
        }
    }
}
