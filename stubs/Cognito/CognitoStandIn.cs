// STAND-IN for the AWS Cognito sign-in service (Amazon.Extensions.CognitoAuthentication and
// AWSSDK.CognitoIdentityProvider, which are not served here). Only the members that
// GARREVEL.SOLVEREXController calls. It signs anyone in: it issues a fresh token with an expiry
// and refuses nothing. The SOLVEREX stand-in server accepts any token.
using System;
using System.Threading.Tasks;
using Amazon.CognitoIdentityProvider;
using Amazon.CognitoIdentityProvider.Model;
using Amazon.Runtime;

namespace Amazon.CognitoIdentityProvider
{
    public class AmazonCognitoIdentityProviderClient
    {
        public AmazonCognitoIdentityProviderClient(AWSCredentials credentials, RegionEndpoint region) { }
    }
}

namespace Amazon.CognitoIdentityProvider.Model
{
    public class AuthenticationResultType
    {
        public string IdToken { get; set; }
        public int ExpiresIn { get; set; }
    }
}

namespace Amazon.Extensions.CognitoAuthentication
{
    public class CognitoUserPool
    {
        public CognitoUserPool(string poolID, string clientID, AmazonCognitoIdentityProviderClient provider) { }
    }

    public class InitiateSrpAuthRequest
    {
        public string Password { get; set; }
    }

    public class AuthFlowResponse
    {
        public AuthenticationResultType AuthenticationResult { get; set; }
    }

    public class CognitoUser
    {
        public CognitoUser(string userID, string clientID, CognitoUserPool pool, AmazonCognitoIdentityProviderClient provider) { }

        public Task<AuthFlowResponse> StartWithSrpAuthAsync(InitiateSrpAuthRequest srpRequest)
        {
            var result = new AuthenticationResultType { IdToken = Guid.NewGuid().ToString("N"), ExpiresIn = 3600 };
            return Task.FromResult(new AuthFlowResponse { AuthenticationResult = result });
        }
    }
}
